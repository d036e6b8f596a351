// All that the FitMate stand-in server keeps: the user pool's users, each user's synced records, feedback and the
// Strava stand-in's codes, tokens and activities. In memory, and written to the JSON file given by --DataFile if any.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace FitMate.Server
{
    public class PoolUser
    {
        public string Email { get; set; }
        public string Sub { get; set; }
        public string Salt { get; set; }
        public string PasswordHash { get; set; }
        public bool Confirmed { get; set; }
        public string Code { get; set; }
        public string CodePurpose { get; set; }
        public long CodeExpiresTicks { get; set; }
    }

    public class SyncRecord
    {
        public long L { get; set; }
        public bool Deleted { get; set; }
        public long FirstSeenTicks { get; set; }
        public long TouchedTicks { get; set; }
        public JsonObject Body { get; set; }
    }

    public class FeedbackEntry
    {
        public string Email { get; set; }
        public string Message { get; set; }
        public long Ticks { get; set; }
    }

    public class ServerData
    {
        [JsonIgnore]
        public string FilePath { get; set; }

        public string Secret { get; set; }
        public Dictionary<string, PoolUser> Users { get; set; } = new Dictionary<string, PoolUser>();
        // key "<user sub>/<kind>" (kind: workout, exercise, wohistory, exhistory), then GlobalId
        public Dictionary<string, Dictionary<string, SyncRecord>> Records { get; set; } = new Dictionary<string, Dictionary<string, SyncRecord>>();
        public List<FeedbackEntry> Feedback { get; set; } = new List<FeedbackEntry>();
        public Dictionary<string, long> StravaCodes { get; set; } = new Dictionary<string, long>();
        public Dictionary<string, long> StravaAccessTokens { get; set; } = new Dictionary<string, long>();
        public HashSet<string> StravaRefreshTokens { get; set; } = new HashSet<string>();
        public List<JsonObject> StravaActivities { get; set; } = new List<JsonObject>();

        public static ServerData Load(string path)
        {
            var data = !string.IsNullOrEmpty(path) && File.Exists(path)
                ? JsonSerializer.Deserialize<ServerData>(File.ReadAllText(path))
                : new ServerData();
            data.FilePath = path;
            data.Secret ??= Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            return data;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                return;
            }
            File.WriteAllText(FilePath + ".tmp", JsonSerializer.Serialize(this));
            File.Move(FilePath + ".tmp", FilePath, true);
        }

        public Dictionary<string, SyncRecord> RecordsOf(PoolUser user, string kind)
        {
            var key = user.Sub + "/" + kind;
            if (!Records.TryGetValue(key, out var records))
            {
                records = new Dictionary<string, SyncRecord>();
                Records[key] = records;
            }
            return records;
        }

        public static string Str(JsonNode node, string name)
        {
            return node?[name] is JsonValue value && value.TryGetValue<string>(out var s) ? s : null;
        }

        public static long? Long(JsonNode node, string name)
        {
            return node?[name] is JsonValue value && value.TryGetValue<long>(out var l) ? l : null;
        }
    }
}
