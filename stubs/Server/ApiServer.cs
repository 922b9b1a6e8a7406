// Stands in for the school app's HTTP API (api.example / app.example): routes, tokens and per-user state over a data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace ServerStandIn
{
    public sealed class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly object _gate = new();
        private readonly JsonObject _data;
        private readonly string _filesDir;
        private readonly double _tokenLifetime;

        private readonly Dictionary<string, (JsonObject user, DateTime expires)> _tokens = new();
        private readonly Dictionary<(int user, int quiz), JsonObject> _responses = new();
        private readonly Dictionary<(int user, string mission), int> _botTimes = new();
        private readonly Dictionary<(int user, string challenge), int> _highScores = new();
        private readonly HashSet<(int user, int video)> _videosDone = new();
        private readonly HashSet<(int user, int activity)> _activitiesDone = new();

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        public string Version { get; set; }
        /// <summary>Whether the competition is open (`scratch/isScratch`); starts from the data file.</summary>
        public int IsScratch { get; set; }

        private ApiServer(int port, string dataFile, double tokenLifetimeSeconds)
        {
            dataFile ??= Path.Combine(Path.GetDirectoryName(typeof(ApiServer).Assembly.Location), "data.json");
            _data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            _filesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "files");
            _tokenLifetime = tokenLifetimeSeconds;
            Version = (string)_data["version"] ?? "1.0";
            IsScratch = Int(_data["isScratch"]);

            foreach (JsonObject user in Users)
            {
                int id = Int(user["id"]);
                foreach (var a in user["doneActivities"]?.AsArray() ?? new JsonArray()) _activitiesDone.Add((id, Int(a)));
                foreach (var v in user["doneVideos"]?.AsArray() ?? new JsonArray()) _videosDone.Add((id, Int(v)));
                foreach (var t in user["botTimes"]?.AsObject() ?? new JsonObject()) _botTimes[(id, t.Key)] = Int(t.Value);
            }

            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "ApiServer" }.Start();
        }

        public static ApiServer Start(int port = 0, string dataFile = null, double tokenLifetimeSeconds = 3600)
        {
            return new ApiServer(port, dataFile, tokenLifetimeSeconds);
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private JsonArray Users => _data["users"].AsArray();

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (_gate) Handle(ctx);
                }
                catch (Exception e)
                {
                    try { Send(ctx, 500, Fail(e.Message)); } catch (Exception) { }
                }
            }
        }

        // ---------- dispatch ----------

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string method = ctx.Request.HttpMethod;

            if (path.StartsWith("/files/") && method == "GET")
            {
                string file = Path.Combine(_filesDir, Path.GetFileName(Uri.UnescapeDataString(path.Substring(7))));
                if (File.Exists(file)) SendBytes(ctx, 200, File.ReadAllBytes(file), file.EndsWith(".png") ? "image/png" : "application/octet-stream");
                else SendBytes(ctx, 404, Encoding.UTF8.GetBytes("not found"), "text/plain");
                return;
            }

            if (path.StartsWith("/checkShort/") && method == "GET")
            {
                string url = (string)_data["shortLinks"]?[path.Substring(12).Trim('/')];
                if (url != null) SendBytes(ctx, 200, Encoding.UTF8.GetBytes(url), "text/plain");
                else SendBytes(ctx, 404, Encoding.UTF8.GetBytes("not found"), "text/plain");
                return;
            }

            if (!path.StartsWith("/api/unity/"))
            {
                Send(ctx, 404, Fail("unknown route"));
                return;
            }

            string[] seg = path.Substring(11).Trim('/').Split('/');
            string route = seg[0] + (seg.Length > 1 ? "/" + seg[1] : "");

            // Routes without a token.
            if (method == "POST" && route == "token") { Login(ctx, ReadBody(ctx)); return; }
            if (method == "POST" && route == "signup") { SignUp(ctx, ReadBody(ctx)); return; }
            if (method == "GET" && route == "cities") { Ok(ctx, _data["cities"].DeepClone()); return; }
            // Asked before an account exists, so a token is not required.
            if (method == "GET" && seg.Length == 2 && seg[0] == "verify_qr_signup") { VerifySignupCode(ctx, seg[1]); return; }

            JsonObject user = Authenticate(ctx, out string error);
            if (user == null)
            {
                Send(ctx, 401, Fail(error));
                return;
            }
            int uid = Int(user["id"]);
            string arg = seg.Length > 2 ? seg[2] : null;
            string arg2 = seg.Length > 3 ? seg[3] : null;

            if (method == "GET" && seg.Length == 2 && seg[0] == "verify_qr_video") { VerifyVideoCode(ctx, seg[1]); return; }

            switch (method + " " + route)
            {
                case "GET token/check": Ok(ctx, new JsonObject()); return;
                case "GET scratch/isScratch": Ok(ctx, new JsonObject { ["is_scratch"] = IsScratch }); return;
                case "GET pix": Ok(ctx, new JsonObject { ["pix"] = Int(user["pix"]) }); return;
                case "GET profile": Profile(ctx, user); return;
                case "GET activities/new": NewActivities(ctx, user); return;
                case "GET activities/list" when arg2 != null: ActivitiesList(ctx, uid, arg, arg2); return;
                case "GET activities/get" when arg != null: ActivityGet(ctx, arg); return;
                case "GET quizzes" when seg.Length == 1: QuizList(ctx); return;
                case "GET quizzes/get" when arg != null: QuizGet(ctx, uid, arg); return;
                case "POST quizzes/submit" when arg != null: QuizSubmit(ctx, uid, arg, ReadBody(ctx)); return;
                case "GET challenges/list" when arg != null: ChallengesList(ctx, arg); return;
                case "GET challenges/submit" when arg != null: ChallengeSubmit(ctx, user, arg, ctx.Request.QueryString["score"]); return;
                case "GET bot/missions" when arg2 != null: MissionsList(ctx, uid, arg, arg2); return;
                case "POST bot/response": BotResponse(ctx, uid, ReadBody(ctx)); return;
                case "GET scratch/videos": CompetitionVideos(ctx, uid); return;
                case "POST scratch/done" when arg != null: CompetitionDone(ctx, uid, arg); return;
                case "GET scratch/results": CompetitionResults(ctx, user); return;
            }
            Send(ctx, 404, Fail("unknown route"));
        }

        // ---------- accounts ----------

        private void Login(HttpListenerContext ctx, JsonObject body)
        {
            string login = (string)body?["email"];
            string password = (string)body?["password"];
            JsonObject user = Users.OfType<JsonObject>().FirstOrDefault(u =>
                !string.IsNullOrEmpty(login) &&
                (string.Equals((string)u["email"], login, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals((string)u["username"], login, StringComparison.OrdinalIgnoreCase)));
            if (user == null || (string)user["password"] != password)
            {
                Send(ctx, 401, Fail("invalid credentials"));
                return;
            }

            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            _tokens[token] = (user, DateTime.UtcNow.AddSeconds(_tokenLifetime));
            Ok(ctx, new JsonObject
            {
                ["token"] = token,
                ["grade"] = user["grade"]?.DeepClone(),
                ["activeGrade"] = Int(user["activeGrade"]),
                ["role"] = (string)user["role"],
                ["name"] = (string)user["firstName"],
                ["avatar"] = (string)user["avatar"]
            });
        }

        private void SignUp(HttpListenerContext ctx, JsonObject body)
        {
            if (body == null)
            {
                Send(ctx, 400, Fail("invalid body"));
                return;
            }
            if (body.ContainsKey("email") || body.ContainsKey("password"))
            {
                Login(ctx, body);
                return;
            }

            int cityId = Int(body["city_id"]), schoolId = Int(body["school_id"]), gradeId = Int(body["grade_id"]), groupId = Int(body["group_id"]);
            string first = ((string)body["first_name"] ?? "").Trim(), last = ((string)body["last_name"] ?? "").Trim();
            JsonNode city = _data["cities"].AsArray().FirstOrDefault(c => Int(c["id"]) == cityId);
            if (city == null || !city["schools"].AsArray().Any(s => Int(s["id"]) == schoolId))
            {
                Send(ctx, 400, Fail("unknown city or school"));
                return;
            }
            if (!_data["grades"].AsArray().Any(g => Int(g["id"]) == gradeId))
            {
                Send(ctx, 400, Fail("unknown grade"));
                return;
            }
            if (first == "" || last == "" || groupId <= 0)
            {
                Send(ctx, 400, Fail("missing name or group"));
                return;
            }

            int id = Users.Max(u => Int(u["id"])) + 1;
            string login = Slug(first) + "." + Slug(last) + id;
            const string alphabet = "abcdefghjkmnpqrstuvwxyz23456789";
            string password = new string(Enumerable.Range(0, 8).Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]).ToArray());
            Users.Add(new JsonObject
            {
                ["id"] = id, ["role"] = "student", ["email"] = "", ["username"] = login, ["password"] = password,
                ["firstName"] = first, ["lastName"] = last, ["phone"] = "",
                ["avatar"] = "https://app.example/files/avatar.png", ["pix"] = 0,
                ["grade"] = gradeId, ["activeGrade"] = gradeId, ["cityId"] = cityId, ["schoolId"] = schoolId, ["group"] = groupId
            });
            Ok(ctx, new JsonObject { ["login"] = login, ["password"] = password });
        }

        private JsonObject Authenticate(HttpListenerContext ctx, out string error)
        {
            string header = ctx.Request.Headers["Authorization"] ?? "";
            string token = header.StartsWith("Bearer ") ? header.Substring(7).Trim() : "";
            if (!_tokens.TryGetValue(token, out var entry))
            {
                error = "invalid token";
                return null;
            }
            if (DateTime.UtcNow >= entry.expires)
            {
                error = "token expired";
                return null;
            }
            error = null;
            return entry.user;
        }

        private void Profile(HttpListenerContext ctx, JsonObject user)
        {
            Ok(ctx, new JsonObject
            {
                ["username"] = (string)user["username"],
                ["firstName"] = (string)user["firstName"],
                ["lastName"] = (string)user["lastName"],
                ["phone"] = (string)user["phone"],
                ["email"] = (string)user["email"],
                ["avatar"] = (string)user["avatar"]
            });
        }

        // ---------- QR codes ----------

        private void VerifySignupCode(HttpListenerContext ctx, string code)
        {
            JsonNode entry = _data["qrSignup"]?[code];
            if (entry == null) Send(ctx, 404, Fail("unknown code"));
            else Ok(ctx, new JsonObject { ["gradeId"] = Int(entry["gradeId"]), ["gradeName"] = (string)entry["gradeName"] });
        }

        private void VerifyVideoCode(HttpListenerContext ctx, string code)
        {
            string url = (string)_data["qrVideo"]?[code];
            if (url == null) Send(ctx, 404, Fail("unknown code"));
            else Ok(ctx, new JsonObject { ["video"] = url });
        }

        // ---------- activities ----------

        private IEnumerable<JsonObject> Activities => _data["activities"].AsArray().OfType<JsonObject>();

        private void NewActivities(HttpListenerContext ctx, JsonObject user)
        {
            int uid = Int(user["id"]), grade = Int(user["activeGrade"]);
            var result = new JsonObject();
            foreach (string type in new[] { "discover", "guided", "production", "evaluation" })
                result[type] = Activities.Count(a => Int(a["grade"]) == grade && (string)a["type"] == type &&
                                                     Int(a["isActive"]) == 1 && !_activitiesDone.Contains((uid, Int(a["id"]))));
            Ok(ctx, result);
        }

        private void ActivitiesList(HttpListenerContext ctx, int uid, string grade, string type)
        {
            var list = new JsonArray();
            foreach (JsonObject a in Activities.Where(a => Int(a["grade"]).ToString() == grade && (string)a["type"] == type))
                list.Add(new JsonObject
                {
                    ["id"] = Int(a["id"]),
                    ["title"] = (string)a["title"], ["title_fr"] = (string)a["title_fr"], ["title_en"] = (string)a["title_en"],
                    ["icon"] = (string)a["icon"], ["color"] = (string)a["color"],
                    ["isDone"] = _activitiesDone.Contains((uid, Int(a["id"]))) ? 1 : 0,
                    ["isActive"] = Int(a["isActive"])
                });
            Ok(ctx, list);
        }

        private void ActivityGet(HttpListenerContext ctx, string id)
        {
            JsonObject a = Activities.FirstOrDefault(x => Int(x["id"]).ToString() == id);
            if (a == null)
            {
                Send(ctx, 404, Fail("unknown activity"));
                return;
            }
            var result = new JsonObject
            {
                ["id"] = Int(a["id"]),
                ["title"] = (string)a["title"], ["title_fr"] = (string)a["title_fr"], ["title_en"] = (string)a["title_en"],
                ["quiz_type"] = (string)a["type"],
                ["next"] = Int(a["next"])
            };
            if (a["quiz"] != null) result["quiz"] = Int(a["quiz"]);
            foreach (string key in new[] { "video", "video_fr", "video_en" })
                if (a[key] != null) result[key] = (string)a[key];
            Ok(ctx, result);
        }

        // ---------- quizzes ----------

        private JsonObject FindQuiz(string id) =>
            _data["quizzes"].AsArray().OfType<JsonObject>().FirstOrDefault(q => Int(q["id"]).ToString() == id);

        private void QuizList(HttpListenerContext ctx)
        {
            var list = new JsonArray();
            foreach (JsonObject q in _data["quizzes"].AsArray().OfType<JsonObject>())
                list.Add(new JsonObject { ["id"] = Int(q["id"]), ["name"] = (string)q["name"] });
            Ok(ctx, list);
        }

        private void QuizGet(HttpListenerContext ctx, int uid, string id)
        {
            JsonObject quiz = FindQuiz(id);
            if (quiz == null)
            {
                Send(ctx, 404, Fail("unknown quiz"));
                return;
            }
            int quizId = Int(quiz["id"]);
            _responses.TryGetValue((uid, quizId), out JsonObject responses);
            Ok(ctx, new JsonObject
            {
                ["id"] = quizId,
                ["name"] = (string)quiz["name"],
                ["quiz_type"] = (string)quiz["quiz_type"],
                ["isRandom"] = Int(quiz["isRandom"]),
                ["questions"] = quiz["questions"].DeepClone(),
                ["isDone"] = IsQuizDone(quiz, responses) ? 1 : 0,
                ["responses"] = responses?.ToJsonString(Relaxed) ?? ""
            });
        }

        // Done when every question has an answer.
        private static bool IsQuizDone(JsonObject quiz, JsonObject responses)
        {
            int count = quiz["questions"].AsArray().Count;
            return responses != null && Enumerable.Range(0, count).All(i => responses.ContainsKey("q_" + i));
        }

        private void QuizSubmit(HttpListenerContext ctx, int uid, string id, JsonObject body)
        {
            JsonObject quiz = FindQuiz(id);
            if (quiz == null)
            {
                Send(ctx, 404, Fail("unknown quiz"));
                return;
            }
            if (body?["options"] is not JsonObject options)
            {
                Send(ctx, 400, Fail("missing options"));
                return;
            }
            int quizId = Int(quiz["id"]);
            if (!_responses.TryGetValue((uid, quizId), out JsonObject kept)) _responses[(uid, quizId)] = kept = new JsonObject();
            foreach (var pair in options) kept[pair.Key] = pair.Value?.DeepClone();

            if (IsQuizDone(quiz, kept))
                foreach (JsonObject a in Activities.Where(a => a["quiz"] != null && Int(a["quiz"]) == quizId))
                    _activitiesDone.Add((uid, Int(a["id"])));
            Ok(ctx, new JsonObject());
        }

        // ---------- challenges ----------

        private IEnumerable<JsonObject> Challenges => _data["challenges"].AsArray().OfType<JsonObject>();

        private void ChallengesList(HttpListenerContext ctx, string grade)
        {
            var list = new JsonArray();
            foreach (JsonObject c in Challenges.Where(c => c["grades"].AsArray().Any(g => Int(g).ToString() == grade)))
            {
                var item = (JsonObject)c.DeepClone();
                item.Remove("grades");
                list.Add(item);
            }
            Ok(ctx, list);
        }

        // newPix = (new high score - old high score) * the challenge's pix, added to the user's pix.
        private void ChallengeSubmit(HttpListenerContext ctx, JsonObject user, string key, string scoreText)
        {
            JsonObject challenge = Challenges.FirstOrDefault(c => (string)c["challengeKey"] == key);
            if (challenge == null)
            {
                Send(ctx, 404, Fail("unknown challenge"));
                return;
            }
            if (!int.TryParse(scoreText, out int score) || score < 0)
            {
                Send(ctx, 400, Fail("invalid score"));
                return;
            }
            int uid = Int(user["id"]);
            int old = _highScores.GetValueOrDefault((uid, key), 0);
            int high = Math.Max(old, score);
            _highScores[(uid, key)] = high;
            int newPix = (int)Math.Round((high - old) * challenge["pix"].GetValue<double>());
            user["pix"] = Int(user["pix"]) + newPix;
            Ok(ctx, new JsonObject { ["highScore"] = high, ["newPix"] = newPix });
        }

        // ---------- bot ----------

        private void MissionsList(HttpListenerContext ctx, int uid, string grade, string type)
        {
            var list = new JsonArray();
            foreach (JsonObject m in _data["missions"].AsArray().OfType<JsonObject>()
                         .Where(m => Int(m["grade"]).ToString() == grade && (string)m["type"] == type))
            {
                string missionId = Int(m["mission_id"]).ToString();
                var levels = new JsonArray();
                foreach (JsonNode level in m["levels"].AsArray())
                    levels.Add(new JsonObject { ["level_package"] = level.ToJsonString(Relaxed) });
                list.Add(new JsonObject
                {
                    ["mission_id"] = Int(m["mission_id"]),
                    ["title"] = (string)m["title"], ["title_fr"] = (string)m["title_fr"], ["title_en"] = (string)m["title_en"],
                    ["isActive"] = Int(m["isActive"]),
                    ["time"] = _botTimes.GetValueOrDefault((uid, missionId), 0),
                    ["stars"] = m["stars"].DeepClone(),
                    ["levels"] = levels
                });
            }
            Ok(ctx, list);
        }

        // Keeps the best (lowest, above 0) time of a mission for the user.
        private void BotResponse(HttpListenerContext ctx, int uid, JsonObject body)
        {
            string missionId = Int(body?["mission"]).ToString();
            int time = Int(body?["time"]);
            if (!_data["missions"].AsArray().Any(m => Int(m["mission_id"]).ToString() == missionId))
            {
                Send(ctx, 404, Fail("unknown mission"));
                return;
            }
            if (time <= 0)
            {
                Send(ctx, 400, Fail("invalid time"));
                return;
            }
            if (!_botTimes.TryGetValue((uid, missionId), out int best) || time < best) _botTimes[(uid, missionId)] = time;
            Ok(ctx, new JsonObject { ["time"] = _botTimes[(uid, missionId)] });
        }

        // ---------- competition ----------

        private void CompetitionVideos(HttpListenerContext ctx, int uid)
        {
            var list = new JsonArray();
            foreach (JsonObject v in _data["competitionVideos"].AsArray().OfType<JsonObject>())
                list.Add(new JsonObject
                {
                    ["id"] = Int(v["id"]),
                    ["title"] = (string)v["title"], ["title_fr"] = (string)v["title_fr"], ["title_en"] = (string)v["title_en"],
                    ["url"] = (string)v["url"],
                    ["quiz"] = Int(v["quiz"]),
                    ["isDone"] = _videosDone.Contains((uid, Int(v["id"]))) ? 1 : 0,
                    ["isClosed"] = Int(v["isClosed"])
                });
            Ok(ctx, list);
        }

        private void CompetitionDone(HttpListenerContext ctx, int uid, string id)
        {
            JsonNode video = _data["competitionVideos"].AsArray().FirstOrDefault(v => Int(v["id"]).ToString() == id);
            if (video == null)
            {
                Send(ctx, 404, Fail("unknown video"));
                return;
            }
            if (Int(video["isClosed"]) == 1)
            {
                Send(ctx, 403, Fail("competition closed"));
                return;
            }
            _videosDone.Add((uid, Int(video["id"])));
            Ok(ctx, new JsonObject());
        }

        // Five marks out of 20 each; the total is their sum out of 100.
        private void CompetitionResults(HttpListenerContext ctx, JsonObject user)
        {
            var result = new JsonObject();
            int total = 0;
            foreach (string key in new[] { "originality", "code", "functionality", "design", "difficulty" })
            {
                int mark = Int(user["scratchResults"]?[key]);
                total += mark;
                result[key] = mark + "/20";
            }
            result["total"] = total + "/100";
            Ok(ctx, result);
        }

        // ---------- helpers ----------

        private static int Int(JsonNode node)
        {
            if (node is not JsonValue v) return 0;
            if (v.TryGetValue(out int i)) return i;
            if (v.TryGetValue(out double d)) return (int)d;
            if (v.TryGetValue(out string s) && int.TryParse(s, out i)) return i;
            return 0;
        }

        private static string Slug(string text)
        {
            string plain = new string(text.Normalize(NormalizationForm.FormD)
                .Where(ch => ch < 128 && char.IsLetterOrDigit(ch)).ToArray()).ToLowerInvariant();
            return plain == "" ? "user" : plain;
        }

        private static JsonObject ReadBody(HttpListenerContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
            try { return JsonNode.Parse(reader.ReadToEnd()) as JsonObject; }
            catch (JsonException) { return null; }
        }

        private void Ok(HttpListenerContext ctx, JsonNode data)
        {
            Send(ctx, 200, new JsonObject { ["success"] = true, ["version"] = Version, ["data"] = data });
        }

        // Plain UTF-8 text (accents, Arabic) rather than \u escapes.
        private static readonly JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static JsonObject Fail(string error) => new() { ["success"] = false, ["error"] = error };

        private static void Send(HttpListenerContext ctx, int status, JsonObject body)
        {
            SendBytes(ctx, status, Encoding.UTF8.GetBytes(body.ToJsonString(Relaxed)), "application/json; charset=utf-8");
        }

        private static void SendBytes(HttpListenerContext ctx, int status, byte[] bytes, string contentType)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
