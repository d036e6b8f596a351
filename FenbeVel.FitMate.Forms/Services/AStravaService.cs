/*
 * Connects the app to Strava: it signs the user in, exchanges the returned authorization code for
 * tokens, refreshes the access token when it has expired, and uploads finished workouts as
 * activities. Authenticate runs the login and hands the callback values to ProcessCallback.
 * ProcessCallback posts the code to the token endpoint and broadcasts the outcome on
 * MessagingCenter as "StravaAuthDone"; it stores nothing itself. CreateActivity reads the tokens
 * from the settings repository and calls EnsureAccessTokenIsValid first. Platform subclasses
 * supply the HTTP client, the native-app login and the install and launch checks.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.ServerModels;
using FenbeVel.FitMate.Forms.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Services
{
    public abstract class AStravaService : IStravaService
    {
        private const string AUTHORIZATION_HEADER = "Authorization";
        /// <summary>
        /// Token exchange endpoint, used both for the first code exchange and for refreshes; its
        /// base can be overridden by the FITMATE_SERVER_URL environment variable, which is read
        /// once when the type is initialized.
        /// </summary>
        private static readonly string TOKEN_URL = (Environment.GetEnvironmentVariable("FITMATE_SERVER_URL") ?? "https://api.workout-app.example") + "/strava/token";
        /// <summary>
        /// Asks for an authorization code (response_type=code) with the activity read and write
        /// scopes; built once from the same environment variable as TOKEN_URL.
        /// </summary>
        protected static readonly string AUTH_URL = (Environment.GetEnvironmentVariable("FITMATE_SERVER_URL") ?? "https://www.strava.com") + "/oauth/mobile/authorize" +
            "?client_id=YOUR_STRAVA_CLIENT_ID" +
            "&redirect_uri=fitmate%3A%2F%2Fworkout-app.example" +
            "&response_type=code" +
            "&approval_prompt=auto" +
            "&scope=activity%3Awrite%2Cread";
        /// <summary>
        /// Source of the stored Strava tokens, the expiry tick and the upload counter.
        /// </summary>
        private readonly ISettingsRepository settingsRepo;

        public AStravaService()
        {
            // Resolved through DependencyService at construction, so ISettingsRepository must be
            // registered before any subclass is created.
            settingsRepo = DependencyService.Get<ISettingsRepository>();
        }
        /// <summary>
        /// Returns true when a native app took over the login; on false Authenticate falls back to
        /// the browser flow.
        /// </summary>
        protected abstract bool TryAuthByNativeApp();
        /// <summary>
        /// Every caller wraps the result in a using block and disposes it, so each call must return
        /// a client that can be thrown away afterwards.
        /// </summary>
        protected abstract HttpClient GetHttpClient();

        public abstract bool IsInstalled();
        public abstract void Launch();

        /// <summary>
        /// On the browser path the callback's properties go straight to ProcessCallback. Any
        /// exception from either step is logged under "FailStravaAuthenticate" and swallowed, so
        /// the await completes normally and no "StravaAuthDone" message is sent on that path.
        /// </summary>
        public async Task Authenticate()
        {
            try
            {
                if (!TryAuthByNativeApp())
                {
                    var authResult = await WebAuthenticator.AuthenticateAsync(new Uri(AUTH_URL), new Uri("fitmate://workout-app.example"));

                    await ProcessCallback(authResult.Properties);
                }
            }
            catch (Exception e)
            {
                LogUtil.LogException("FailStravaAuthenticate", e);
            }
        }

        /// <summary>
        /// Every path that finishes sends exactly one "StravaAuthDone" message: the parsed token
        /// response on success, or a newly constructed PartnerResponse when the callback carried an
        /// "error" value or the token endpoint answered with a non-success status. A missing "code"
        /// key leaves code null and still posts the request. An exception from PostAsync propagates
        /// to the caller and sends no message.
        /// </summary>
        public async Task ProcessCallback(Dictionary<string, string> authResult)
        {
            authResult.TryGetValue("error", out string error);
            if (string.IsNullOrWhiteSpace(error))
            {
                authResult.TryGetValue("code", out string code);
                var accessTokenRequest = new PartnerRequest
                {
                    code = code,
                    grant_type = "authorization_code"
                };

                using (HttpClient client = GetHttpClient())
                {
                    // Removes any headers preset on the client, so the token request carries no
                    // Authorization header.
                    client.DefaultRequestHeaders.Clear();

                    HttpResponseMessage response = await client.PostAsync(TOKEN_URL,
                        new StringContent(JsonConvert.SerializeObject(accessTokenRequest), Encoding.UTF8, "application/json"));

                    if (response.IsSuccessStatusCode)
                    {
                        PartnerResponse tokenResponse = JsonConvert.DeserializeObject<PartnerResponse>(await response.Content.ReadAsStringAsync());
                        
                        MessagingCenter.Send(tokenResponse, "StravaAuthDone");
                    }
                    else
                    {
                        MessagingCenter.Send(new PartnerResponse(), "StravaAuthDone");
                    }
                }
            }
            else
            {
                MessagingCenter.Send(new PartnerResponse(), "StravaAuthDone");
            }
        }

        /// <summary>
        /// Returns an empty string on success and a user-facing message otherwise. The token check
        /// runs before the client is built, and a failed check clears the stored Strava info
        /// without calling the server.
        /// </summary>
        public async Task<string> CreateActivity(WorkoutHistory wh)
        {
            Settings settings = await settingsRepo.GetAsync();

            if (!await EnsureAccessTokenIsValid())
            {
                settings.ClearStravaInfo();
                return AppResources.StravaNotAuthorized;
            }

            using (HttpClient client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add(AUTHORIZATION_HEADER, $"Bearer {settings.StravaAccessToken}");

                // elapsed_time joins the total-clock digits into seconds, e.g. THour 1, TMin1 2,
                // TMin2 3, TSec1 4, TSec2 5 gives 3600 + 1200 + 180 + 40 + 5 = 5025.
                var parameters = new Dictionary<string, string>
                {
                    ["name"] = wh.WorkoutName,
                    ["type"] = "Workout",
                    ["start_date_local"] = new DateTime(wh.StartTime, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    ["elapsed_time"] = (wh.THour * 3600 + wh.TMin1 * 600 + wh.TMin2 * 60 + wh.TSec1 * 10 + wh.TSec2).ToString(),
                    ["description"] = $"{wh.GetSummary()} {AppResources.In} Fitmate",
                };

                // The activities endpoint receives form-encoded fields here, while the token
                // endpoint above receives JSON.
                var content = new FormUrlEncodedContent(parameters);

                HttpResponseMessage response = await client.PostAsync((Environment.GetEnvironmentVariable("FITMATE_SERVER_URL") ?? "https://www.strava.com") + "/api/v3/activities", content);
                // A 409 Conflict is handled like success: the upload counter is saved and the
                // history is flagged HasStrava.
                if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Conflict)
                {
                    settings.StravaCreateCount++;
                    await settingsRepo.SaveSettingsAsync();
                    wh.HasStrava = true;
                    return string.Empty;
                }
                else
                {
                    // Any other status clears the stored Strava info, so the next upload finds no
                    // tokens until the user authenticates again.
                    settings.ClearStravaInfo();
                    return $"HTTP {(int)response.StatusCode}: {response.ReasonPhrase}";
                }
            }
        }

        /// <summary>
        /// Returns false when there is no refresh token, or when a refresh is needed and the token
        /// endpoint rejects it. Returns true without a network call while the cached access token's
        /// expiry tick is still in the future. Otherwise it refreshes, stores the new token pair
        /// and expiry, and commits them.
        /// </summary>
        private async Task<bool> EnsureAccessTokenIsValid()
        {
            Settings settings = await settingsRepo.GetAsync();
            if (string.IsNullOrWhiteSpace(settings.StravaRefreshToken))
            {
                return false;
            }

            if ((!string.IsNullOrWhiteSpace(settings.StravaAccessToken)) && settings.StravaAccessTokenExpireTick >= DateTime.UtcNow.Ticks)
            {
                return true;
            }

            // The refresh token travels in the same code field as an authorization code; only
            // grant_type tells the two requests apart.
            var refreshTokenRequest = new PartnerRequest
            {
                code = settings.StravaRefreshToken,
                grant_type = "refresh_token"
            };

            using (HttpClient client = GetHttpClient())
            {
                client.DefaultRequestHeaders.Clear();

                HttpResponseMessage response = await client.PostAsync(TOKEN_URL,
                    new StringContent(JsonConvert.SerializeObject(refreshTokenRequest), Encoding.UTF8, "application/json"));

                if (response.IsSuccessStatusCode)
                {
                    PartnerResponse tokenResponse = JsonConvert.DeserializeObject<PartnerResponse>(await response.Content.ReadAsStringAsync());

                    settings.StravaRefreshToken = tokenResponse.refresh_token;
                    settings.StravaAccessToken = tokenResponse.access_token;
                    // The expiry is set 60 seconds before the server's stated lifetime, e.g.
                    // expires_in 21600 stores now plus 21540 seconds, so a token close to expiry
                    // is refreshed ahead of time.
                    settings.StravaAccessTokenExpireTick = DateTime.UtcNow.AddSeconds(tokenResponse.expires_in - 60).Ticks;
                    await settings.CommitStravaInfo();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
