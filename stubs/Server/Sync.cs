// Stand-in for FitMate's backend sync and highscore (POST/PUT /{workout|exercise|wohistory|exhistory}/sync, GET /highscore/get).
// Each user's records are keyed by GlobalId and versioned by L (the client's LastModifiedUTC ticks), last writer wins;
// a deletion is kept as a tombstone. POST answers what the client must upload (A, BClient, EClient), apply (BServer,
// EServer), insert (C) or delete (D), pages of --PageSize items chained by LastKey {"Offset": n}; PUT stores the bodies.
using System.Text.Json.Nodes;

namespace FitMate.Server
{
    public class Sync
    {
        // path segment -> prefix of the JSON lists
        public static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            ["workout"] = "Workout",
            ["exercise"] = "Exercise",
            ["wohistory"] = "WorkoutHistory",
            ["exhistory"] = "ExerciseHistory"
        };

        // One client's sync of one kind, over the chunks it splits it into ([StartUTCInclusive, EndUTCExclusive) by L).
        private class Session
        {
            public long? Since;
            public long? NextStart;
            public HashSet<string> Mentioned = new HashSet<string>();
        }

        private readonly ServerData data;
        private readonly int pageSize;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        public Sync(ServerData data, int pageSize)
        {
            this.data = data;
            this.pageSize = pageSize;
        }

        public JsonObject SyncDown(PoolUser user, string kind, JsonObject request)
        {
            var prefix = Kinds[kind];
            var records = data.RecordsOf(user, kind);
            var setOne = Statuses(request, prefix + "SetOne");
            var setThree = Statuses(request, prefix + "SetThree");
            var setOneThree = Statuses(request, prefix + "SetOneThree");
            var end = ServerData.Long(request, "EndUTCExclusive");
            var offset = (int)(ServerData.Long(request["LastKey"], "Offset") ?? 0);
            var session = SessionOf(user.Sub + "/" + kind, ServerData.Long(request, "StartUTCInclusive"), end, offset > 0,
                                    setOne.Concat(setThree).Concat(setOneThree).Select(s => s.G));
            var now = DateTime.UtcNow.Ticks;
            var output = new List<(string List, JsonNode Item)>();

            foreach (var (side, g, l) in setOne.Select(s => ("E", s.G, s.L)).Concat(setOneThree.Select(s => ("B", s.G, s.L))))
            {
                records.TryGetValue(g, out var record);
                if (record == null)
                {
                    output.Add(("A", Status(g, l)));
                }
                else if (record.Deleted)
                {
                    output.Add(record.L >= l ? ("D", Status(g, record.L)) : (side + "Client", Status(g, l)));
                }
                else if (record.L > l)
                {
                    output.Add((side + "Server", record.Body.DeepClone()));
                }
                else if (record.L < l)
                {
                    output.Add((side + "Client", Status(g, l)));
                }
            }
            foreach (var (g, l) in setThree)
            {
                if (records.TryGetValue(g, out var record) && !record.Deleted)
                {
                    if (record.L > l)
                    {
                        output.Add(("C", record.Body.DeepClone()));
                    }
                    else
                    {
                        record.Deleted = true;
                        record.L = l;
                        record.TouchedTicks = now;
                    }
                }
            }
            if (end == null)
            {
                foreach (var (g, record) in records.OrderBy(r => r.Key, StringComparer.Ordinal))
                {
                    if (session.Mentioned.Contains(g) || (session.Since != null && record.TouchedTicks < session.Since))
                    {
                        continue;
                    }
                    if (!record.Deleted)
                    {
                        output.Add((session.Since == null || record.FirstSeenTicks >= session.Since ? "C" : "BServer", record.Body.DeepClone()));
                    }
                    else if (session.Since != null)
                    {
                        output.Add(("D", Status(g, record.L)));
                    }
                }
            }

            var response = new JsonObject();
            foreach (var list in new[] { "A", "BServer", "BClient", "C", "D", "EServer", "EClient" })
            {
                response[prefix + list] = new JsonArray(output.Skip(offset).Take(pageSize).Where(o => o.List == list).Select(o => o.Item).ToArray());
            }
            response["LastKey"] = offset + pageSize < output.Count ? new JsonObject { ["Offset"] = offset + pageSize } : null;
            return response;
        }

        public void SyncUp(PoolUser user, string kind, JsonObject request)
        {
            var prefix = Kinds[kind];
            var records = data.RecordsOf(user, kind);
            var now = DateTime.UtcNow.Ticks;
            foreach (var list in new[] { "A", "BClient", "EClient" })
            {
                foreach (var body in (request[prefix + list] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var g = ServerData.Str(body, "GlobalId");
                    var l = ServerData.Long(body, "LastModifiedUTC") ?? 0;
                    records.TryGetValue(g ?? string.Empty, out var record);
                    if (string.IsNullOrEmpty(g) || record?.L > l)
                    {
                        continue;
                    }
                    if (record == null || record.Deleted)
                    {
                        // new, or brought back after a deletion: other clients get it as new (C)
                        record = new SyncRecord { FirstSeenTicks = now };
                        records[g] = record;
                    }
                    record.L = l;
                    record.Deleted = false;
                    record.TouchedTicks = now;
                    record.Body = (JsonObject)body.DeepClone();
                }
            }
        }

        // Points: one per completed workout run (a synced workout history that is not ongoing).
        public JsonObject HighScore(PoolUser me)
        {
            var scores = data.Users.Values.Where(u => u.Confirmed).Select(u => (User: u, Score: data.RecordsOf(u, "wohistory").Values
                    .Count(r => !r.Deleted && r.Body["IsOngoing"] is JsonValue ongoing && ongoing.TryGetValue<bool>(out var b) && !b)))
                .OrderByDescending(s => s.Score).ThenBy(s => s.User.Email, StringComparer.Ordinal).ToList();
            JsonObject Row(PoolUser user, int score) => new JsonObject
            {
                ["UserName"] = Mask(user.Email),
                ["Score"] = score,
                ["ScoreRank"] = 1 + scores.Count(s => s.Score > score)
            };
            return new JsonObject
            {
                ["Top"] = new JsonArray(scores.Where(s => s.Score > 0).Take(10).Select(s => (JsonNode)Row(s.User, s.Score)).ToArray()),
                ["Mine"] = Row(me, scores.First(s => s.User == me).Score)
            };
        }

        public static string Mask(string email)
        {
            var at = email.IndexOf('@');
            return email.Substring(0, at > 2 ? 2 : Math.Min(1, at)) + "***" + email.Substring(Math.Max(at, 0));
        }

        private Session SessionOf(string key, long? start, long? end, bool nextPage, IEnumerable<string> mentioned)
        {
            sessions.TryGetValue(key, out var session);
            if (nextPage && session != null)
            {
                return session;
            }
            if (session == null || start == null || start != session.NextStart)
            {
                session = new Session { Since = start };
                sessions[key] = session;
            }
            session.Mentioned.UnionWith(mentioned);
            session.NextStart = end;
            return session;
        }

        private static List<(string G, long L)> Statuses(JsonObject request, string name)
        {
            return (request[name] as JsonArray ?? new JsonArray()).Select(s => (ServerData.Str(s, "G"), ServerData.Long(s, "L") ?? 0))
                .Where(s => !string.IsNullOrEmpty(s.Item1)).ToList();
        }

        private static JsonObject Status(string g, long l)
        {
            return new JsonObject { ["G"] = g, ["L"] = l };
        }
    }
}
