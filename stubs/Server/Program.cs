// FitMate stand-in server: stands in for the app's backend (https://api.fitness.example: sync, highscore, feedback, home,
// premium/validate), the Strava partner (https://api.workout-app.example/strava/token), Strava itself (its OAuth authorize
// page and POST /api/v3/activities) and the Amazon Cognito user pool (POST /, see UserPool.cs).
// Start: dotnet FitMate.Server.dll --urls http://127.0.0.1:PORT [--AndroidVersion N] [--DataFile data.json]
//        [--CodeTtlSeconds 3600] [--PageSize 100]; each option may also come from an environment variable FITMATE_<Option>.
// The backend's authenticated paths take the raw Cognito ID token in Authorization and answer 401 without a valid one.
using System.Text.Json;
using System.Text.Json.Nodes;
using FitMate.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddEnvironmentVariables("FITMATE_");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var data = ServerData.Load(app.Configuration["DataFile"]);
var pool = new UserPool(data, app.Configuration.GetValue("CodeTtlSeconds", 3600));
var sync = new Sync(data, app.Configuration.GetValue("PageSize", 100));
var androidVersion = app.Configuration.GetValue("AndroidVersion", 0);
const int StravaTokenSeconds = 21600;

// The user pool of the Cognito stand-in.
app.MapPost("/", async (HttpRequest request) =>
{
    var target = request.Headers["X-Amz-Target"].ToString();
    var body = await ReadJson(request);
    lock (data)
    {
        try
        {
            var result = pool.Handle(target.Substring(target.IndexOf('.') + 1), body ?? new JsonObject());
            data.Save();
            return Results.Text(result.ToJsonString(), "application/x-amz-json-1.1");
        }
        catch (PoolException e)
        {
            var error = new JsonObject { ["__type"] = e.Type, ["message"] = e.Message };
            return Results.Text(error.ToJsonString(), "application/x-amz-json-1.1", statusCode: 400);
        }
    }
});

app.MapPost("/{kind}/sync", async (string kind, HttpRequest request) =>
{
    var body = await ReadJson(request);
    return Authenticated(request, user =>
    {
        if (!Sync.Kinds.ContainsKey(kind) || body == null)
        {
            return Results.BadRequest();
        }
        var result = sync.SyncDown(user, kind, body);
        data.Save();
        return Json(result);
    });
});

app.MapPut("/{kind}/sync", async (string kind, HttpRequest request) =>
{
    var body = await ReadJson(request);
    return Authenticated(request, user =>
    {
        if (!Sync.Kinds.ContainsKey(kind) || body == null)
        {
            return Results.BadRequest();
        }
        sync.SyncUp(user, kind, body);
        data.Save();
        return Results.Ok();
    });
});

app.MapGet("/highscore/get", (HttpRequest request) => Authenticated(request, user => Json(sync.HighScore(user))));

app.MapPut("/feedback", async (HttpRequest request) =>
{
    var body = await ReadJson(request);
    return Authenticated(request, user =>
    {
        var message = ServerData.Str(body, "Message");
        if (string.IsNullOrWhiteSpace(message))
        {
            return Results.BadRequest();
        }
        data.Feedback.Add(new FeedbackEntry { Email = user.Email, Message = message, Ticks = DateTime.UtcNow.Ticks });
        data.Save();
        Console.WriteLine($"[feedback] {user.Email}: {message.Replace("\n", "\\n")}");
        return Results.Ok();
    });
});

app.MapGet("/home", () => Json(new JsonObject { ["Version"] = androidVersion }));

// Stands for the store's receipt check: no receipt is valid here.
app.MapPost("/premium/validate", () =>
{
    Console.WriteLine("[premium] receipt refused");
    return Results.Text("receipt not valid", statusCode: 403);
});

// Strava's authorize page: approves at once and sends the browser back to redirect_uri with a one-time code.
app.MapGet("/oauth/authorize", StravaAuthorize);
app.MapGet("/oauth/mobile/authorize", StravaAuthorize);

// The partner's token exchange: {code, grant_type: authorization_code | refresh_token (code = the refresh token)}.
app.MapPost("/strava/token", async (HttpRequest request) =>
{
    var body = await ReadJson(request);
    var code = ServerData.Str(body, "code") ?? string.Empty;
    var grantType = ServerData.Str(body, "grant_type");
    lock (data)
    {
        var refreshToken = code;
        if (grantType == "authorization_code" && data.StravaCodes.Remove(code, out var expires) && expires >= DateTime.UtcNow.Ticks)
        {
            refreshToken = NewToken();
            data.StravaRefreshTokens.Add(refreshToken);
        }
        else if (grantType != "refresh_token" || !data.StravaRefreshTokens.Contains(code))
        {
            data.Save();
            return Results.Json(new JsonObject { ["message"] = "Bad Request", ["errors"] = new JsonArray(new JsonObject { ["field"] = "code", ["code"] = "invalid" }) }, statusCode: 400);
        }
        var accessToken = NewToken();
        data.StravaAccessTokens[accessToken] = DateTime.UtcNow.AddSeconds(StravaTokenSeconds).Ticks;
        data.Save();
        return Json(new JsonObject
        {
            ["token_type"] = "Bearer",
            ["access_token"] = accessToken,
            ["refresh_token"] = refreshToken,
            ["expires_in"] = StravaTokenSeconds
        });
    }
});

// Strava's create-activity call (form fields name, type, start_date_local, elapsed_time, description).
app.MapPost("/api/v3/activities", async (HttpRequest request) =>
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    var authorization = request.Headers.Authorization.ToString();
    var token = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : string.Empty;
    lock (data)
    {
        // Only the token and its expiry are checked, not its scope; Strava requires the
        // activity:write scope to create an activity.
        if (!data.StravaAccessTokens.TryGetValue(token, out var expires) || expires < DateTime.UtcNow.Ticks)
        {
            return Results.Json(new JsonObject { ["message"] = "Authorization Error" }, statusCode: 401);
        }
        var missing = new[] { "name", "type", "start_date_local", "elapsed_time" }.Where(f => string.IsNullOrEmpty(form?[f])).ToList();
        if (missing.Count > 0)
        {
            return Results.Json(new JsonObject { ["message"] = "Bad Request", ["errors"] = new JsonArray(missing.Select(f => (JsonNode)new JsonObject { ["field"] = f, ["code"] = "missing" }).ToArray()) }, statusCode: 400);
        }
        var activity = new JsonObject
        {
            ["id"] = data.StravaActivities.Count + 1,
            ["name"] = form["name"].ToString(),
            ["type"] = form["type"].ToString(),
            ["start_date_local"] = form["start_date_local"].ToString(),
            ["elapsed_time"] = int.TryParse(form["elapsed_time"], out var seconds) ? seconds : 0,
            ["description"] = form["description"].ToString()
        };
        data.StravaActivities.Add(activity);
        data.Save();
        Console.WriteLine($"[strava] activity {activity["id"]}: {activity["name"]} {activity["start_date_local"]} {activity["elapsed_time"]}s");
        return Results.Text(activity.ToJsonString(), "application/json", statusCode: 201);
    }
});

app.Run();

IResult StravaAuthorize(HttpRequest request)
{
    // client_id is never read and any redirect_uri is accepted, whereas Strava checks the client
    // and that the redirect domain matches the app's callback domain.
    var redirectUri = request.Query["redirect_uri"].ToString();
    if (string.IsNullOrEmpty(redirectUri))
    {
        return Results.BadRequest();
    }
    var code = NewToken();
    lock (data)
    {
        data.StravaCodes[code] = DateTime.UtcNow.AddMinutes(10).Ticks;
        data.Save();
    }
    var state = request.Query["state"].ToString();
    return Results.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" : "?")
        + (string.IsNullOrEmpty(state) ? string.Empty : "state=" + Uri.EscapeDataString(state) + "&")
        + "code=" + code + "&scope=" + Uri.EscapeDataString(request.Query["scope"].ToString()));
}

IResult Authenticated(HttpRequest request, Func<PoolUser, IResult> handle)
{
    lock (data)
    {
        var user = pool.Authenticate(request.Headers.Authorization.ToString());
        return user == null ? Results.Unauthorized() : handle(user);
    }
}

static IResult Json(JsonNode node)
{
    return Results.Text(node.ToJsonString(), "application/json");
}

static string NewToken()
{
    return Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
}

static async Task<JsonObject> ReadJson(HttpRequest request)
{
    try
    {
        return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
    }
    catch (JsonException)
    {
        return null;
    }
}
