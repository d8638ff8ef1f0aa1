// Stand-in for the game's online server (not the real one): in-memory state and request handling.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Server
{
    /// <summary>
    /// Starts and stops the stand-in. Every POST is routed on the last path segment (the endpoint
    /// code from src/API.cs), whatever prefix comes before it. Replies are always status 200 JSON;
    /// application errors are {"Error": text}.
    /// </summary>
    public static class GameServer
    {
        public const int DefaultPort = 5080;

        /// <summary>
        /// Starts a server with fresh state on url, which must be http://127.0.0.1:PORT (port 0
        /// picks a free port; read the real address from app.Urls). Returns the started app.
        /// </summary>
        public static WebApplication Start(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.Scheme != "http" || uri.Host != "127.0.0.1")
                throw new ArgumentException("The stand-in server binds to http://127.0.0.1:PORT only, not " + url);

            var state = new GameState();
            state.LoadTutorials(Path.Combine(AppContext.BaseDirectory, "Tutorials.json"));

            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseKestrelCore();
            builder.WebHost.UseUrls("http://127.0.0.1:" + uri.Port);
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            app.Run(context => Handle(context, state));
            app.Start();
            return app;
        }

        /// <summary>Stops and disposes an app returned by Start.</summary>
        public static void Stop(WebApplication app)
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>The in-memory state of an app returned by Start (for tests).</summary>
        public static GameState State(WebApplication app) => app.Services.GetRequiredService<GameState>();

        static async Task Handle(HttpContext context, GameState state)
        {
            if (!HttpMethods.IsPost(context.Request.Method))
            {
                context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
                return;
            }
            string code = (context.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "";
            string body;
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            var reply = state.Handle(code, body);
            context.Response.StatusCode = StatusCodes.Status200OK;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonSerializer.Serialize(reply));
        }
    }

    /// <summary>All accounts, sessions, levels and scores of one running stand-in, behind one lock.</summary>
    public sealed class GameState
    {
        sealed class Account { public int UserID; public string Email, Password, Username; }

        sealed class Score { public int UserID, Gems; public double TimeElapsed; public string AddedOn; public long Seq; }

        sealed class Level
        {
            public int LevelID, UserID, Width, Height, TimeLimit, MagicWallTimeLimit, BeaconTimeLimit, GemsNeeded, Gravity, Version = 1;
            public string Title = "", Contents = "", AddedOn, UpdatedOn;
            public bool Public, Tutorial;
            public List<string> Tags = new List<string>();
            public Dictionary<string, List<Score>> Scores = NewScores();
        }

        static readonly string[] Difficulties = { "Easy", "Normal", "Hard" };
        static Dictionary<string, List<Score>> NewScores() => Difficulties.ToDictionary(d => d, d => new List<Score>());

        readonly object Lock = new object();
        readonly List<Account> Accounts = new List<Account>();
        readonly Dictionary<string, int> Sessions = new Dictionary<string, int>();
        readonly Dictionary<int, string> OneTimeCodes = new Dictionary<int, string>();
        readonly SortedDictionary<int, Level> Levels = new SortedDictionary<int, Level>();
        int NextUserID = 1, NextLevelID = 1, GeneratedPlays, Completions;
        long NextSeq = 1;

        public int GeneratedLevelPlays { get { lock (Lock) return GeneratedPlays; } }
        public int LevelCompletions { get { lock (Lock) return Completions; } }

        /// <summary>The pending one-time code for an email (the one printed on the console), or null.</summary>
        public string OneTimeCodeFor(string email)
        {
            lock (Lock)
            {
                var account = FindByEmail(email);
                return account != null && OneTimeCodes.TryGetValue(account.UserID, out string code) ? code : null;
            }
        }

        /// <summary>Loads the tutorial levels, and public created ones marked "Tutorial": false, owned by a user (default "Tutor") that cannot log in.</summary>
        public void LoadTutorials(string path)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var root = new Req(doc.RootElement);
            lock (Lock)
            {
                var tutor = new Account { UserID = NextUserID++, Email = "", Password = null, Username = root.Has("Username") ? root.Str("Username") : "Tutor" };
                Accounts.Add(tutor);
                foreach (JsonElement item in doc.RootElement.GetProperty("Levels").EnumerateArray())
                {
                    var r = new Req(item);
                    var level = new Level { LevelID = r.Has("LevelID") ? r.Int("LevelID") : NextLevelID, UserID = tutor.UserID, Tutorial = !(item.TryGetProperty("Tutorial", out JsonElement tutorial) && tutorial.ValueKind == JsonValueKind.False), Public = true };
                    SetFields(level, r);
                    level.AddedOn = level.UpdatedOn = r.Has("UpdatedOn") ? r.Str("UpdatedOn") : Now();
                    if (item.TryGetProperty("Tags", out JsonElement tags))
                        level.Tags = tags.EnumerateArray().Select(t => t.GetString()).ToList();
                    Levels[level.LevelID] = level;
                    NextLevelID = Math.Max(NextLevelID, level.LevelID + 1);
                }
            }
        }

        /// <summary>Answers one request: code is the endpoint code, body the raw JSON (or empty).</summary>
        public Dictionary<string, object> Handle(string code, string body)
        {
            Req req;
            try
            {
                if (string.IsNullOrWhiteSpace(body))
                    req = new Req(default);
                else
                {
                    using var doc = JsonDocument.Parse(body);
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                        return Error("Bad request.");
                    req = new Req(doc.RootElement.Clone());
                }
            }
            catch (JsonException)
            {
                return Error("Bad request.");
            }

            lock (Lock)
            {
                Account user = req.Has("SessionID") && Sessions.TryGetValue(req.Str("SessionID"), out int id) ? FindByID(id) : null;
                switch (code)
                {
                    case "YOUR_ACCOUNT_CREATE_CODE": return AccountCreate(req);
                    case "YOUR_LOG_IN_CODE": return LogIn(req);
                    case "YOUR_LOG_OUT_CODE": Sessions.Remove(req.Str("SessionID")); return Ok();
                    case "YOUR_SEND_ONE_TIME_CODE_CODE": return SendOneTimeCode(req);
                    case "YOUR_PASSWORD_CHANGE_CODE": return PasswordChange(req);
                    case "YOUR_LEVEL_LIST_CODE": return LevelList(user, false);
                    case "YOUR_LEVEL_LIST_TUTORIAL_CODE": return LevelList(user, true);
                    case "YOUR_LEVEL_GET_CODE": return LevelGet(req, user);
                    case "YOUR_LEVEL_LIST_MINE_CODE": return user == null ? NotLoggedIn() : Ok("Levels", MyLevels(user));
                    case "YOUR_LEVEL_GET_MINE_CODE": return LevelGetMine(req, user);
                    case "YOUR_LEVEL_SAVE_CODE": return LevelSave(req, user);
                    case "YOUR_LEVEL_PUBLISH_CODE": return LevelSetPublic(req, user, true);
                    case "YOUR_LEVEL_UNPUBLISH_CODE": return LevelSetPublic(req, user, false);
                    case "YOUR_HIGH_SCORE_SUBMIT_CODE": return HighScoreSubmit(req, user);
                    case "YOUR_GENERATED_LEVEL_PLAY_CODE": GeneratedPlays++; return Ok();
                    case "YOUR_LEVEL_COMPLETED_CODE": Completions++; return Ok();
                    default: return Error("Unknown request.");
                }
            }
        }

        Dictionary<string, object> AccountCreate(Req req)
        {
            string email = req.Str("Email").Trim(), password = req.Str("Password"), username = req.Str("Username").Trim();
            if (email == "") return Error("Please enter an email address.");
            if (password == "") return Error("Please enter a password.");
            if (username == "") return Error("Please enter a username.");
            if (FindByEmail(email) != null) return Error("That email address is already in use.");
            if (Accounts.Any(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase))) return Error("That username is already taken.");
            var account = new Account { UserID = NextUserID++, Email = email, Password = password, Username = username };
            Accounts.Add(account);
            return Ok("SessionID", NewSession(account), "Username", account.Username);
        }

        Dictionary<string, object> LogIn(Req req)
        {
            var account = FindByEmail(req.Str("Email"));
            if (account == null) return Error("Unknown email address.");
            if (account.Password != req.Str("Password")) return Error("Wrong password.");
            return SessionReply(account);
        }

        Dictionary<string, object> SendOneTimeCode(Req req)
        {
            var account = FindByEmail(req.Str("Email"));
            if (account == null) return Error("Unknown email address.");
            string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            OneTimeCodes[account.UserID] = code;
            Console.WriteLine("One-time code for " + account.Email + ": " + code);
            return Ok();
        }

        Dictionary<string, object> PasswordChange(Req req)
        {
            var account = FindByEmail(req.Str("Email"));
            if (account == null) return Error("Unknown email address.");
            if (!OneTimeCodes.TryGetValue(account.UserID, out string code) || code != req.Str("OneTimeCode").Trim()) return Error("Wrong one-time code.");
            if (req.Str("Password") == "") return Error("Please enter a password.");
            account.Password = req.Str("Password");
            OneTimeCodes.Remove(account.UserID);
            return SessionReply(account);
        }

        Dictionary<string, object> SessionReply(Account account)
        {
            var ranks = new Dictionary<string, object>();
            foreach (var level in Levels.Values)
            {
                int rank = RankOf(level, "Normal", account.UserID);
                if (rank > 0) ranks[level.LevelID.ToString(CultureInfo.InvariantCulture)] = rank;
            }
            return Ok("SessionID", NewSession(account), "Username", account.Username, "Ranks", ranks);
        }

        Dictionary<string, object> LevelList(Account user, bool tutorial)
        {
            var list = Levels.Values.Where(l => l.Tutorial == tutorial && (tutorial || l.Public)).Select(l => (object)new Dictionary<string, object>
            {
                ["LevelID"] = l.LevelID, ["Rank"] = user == null ? 0 : RankOf(l, "Normal", user.UserID), ["Title"] = l.Title,
                ["Tags"] = l.Tags.ToList(), ["Username"] = UsernameOf(l.UserID), ["UpdatedOn"] = l.UpdatedOn,
            }).ToList();
            return Ok("Levels", list);
        }

        Dictionary<string, object> LevelGet(Req req, Account user)
        {
            var level = FindLevel(req);
            if (level == null || !(level.Tutorial || level.Public || (user != null && level.UserID == user.UserID)))
                return Error("That level was not found.");
            return Ok("Level", new Dictionary<string, object>
            {
                ["LevelID"] = level.LevelID, ["Title"] = level.Title, ["UserID"] = level.UserID, ["Username"] = UsernameOf(level.UserID),
                ["Width"] = level.Width, ["Height"] = level.Height, ["TimeLimit"] = level.TimeLimit, ["MagicWallTimeLimit"] = level.MagicWallTimeLimit,
                ["BeaconTimeLimit"] = level.BeaconTimeLimit, ["GemsNeeded"] = level.GemsNeeded, ["Gravity"] = level.Gravity,
                ["AddedOn"] = level.AddedOn, ["Version"] = level.Version, ["Contents"] = level.Contents, ["HighScores"] = HighScores(level),
            });
        }

        Dictionary<string, object> LevelGetMine(Req req, Account user)
        {
            if (user == null) return NotLoggedIn();
            var level = FindLevel(req);
            if (level == null) return Error("That level was not found.");
            if (level.UserID != user.UserID) return Error("That level is not yours.");
            return Ok("Level", new Dictionary<string, object>
            {
                ["LevelID"] = level.LevelID, ["Title"] = level.Title, ["Width"] = level.Width, ["Height"] = level.Height,
                ["TimeLimit"] = level.TimeLimit, ["MagicWallTimeLimit"] = level.MagicWallTimeLimit, ["BeaconTimeLimit"] = level.BeaconTimeLimit,
                ["GemsNeeded"] = level.GemsNeeded, ["Gravity"] = level.Gravity, ["Public"] = level.Public, ["Contents"] = level.Contents,
            });
        }

        Dictionary<string, object> LevelSave(Req req, Account user)
        {
            if (user == null) return NotLoggedIn();
            int width = req.Int("Width"), height = req.Int("Height");
            if (width < 1 || height < 1) return Error("The level size is not valid.");
            byte[] raw;
            try { raw = Convert.FromBase64String(req.Str("Contents")); }
            catch (FormatException) { return Error("The level contents are not valid."); }
            if (raw.Length != width * height) return Error("The level contents do not match its size.");

            if (req.Has("LevelID") && req.Int("LevelID") > 0)
            {
                var level = FindLevel(req);
                if (level == null) return Error("That level was not found.");
                if (level.UserID != user.UserID) return Error("That level is not yours.");
                SetFields(level, req);
                level.Version++;
                level.Public = false;
                level.Scores = NewScores();
                level.UpdatedOn = Now();
                return Ok("Levels", MyLevels(user));
            }
            var created = new Level { LevelID = NextLevelID++, UserID = user.UserID };
            SetFields(created, req);
            created.AddedOn = created.UpdatedOn = Now();
            Levels[created.LevelID] = created;
            return Ok("LevelID", created.LevelID, "Levels", MyLevels(user));
        }

        Dictionary<string, object> LevelSetPublic(Req req, Account user, bool isPublic)
        {
            if (user == null) return NotLoggedIn();
            var level = FindLevel(req);
            if (level == null) return Error("That level was not found.");
            if (level.UserID != user.UserID) return Error("That level is not yours.");
            level.Public = isPublic;
            return Ok("Levels", MyLevels(user));
        }

        Dictionary<string, object> HighScoreSubmit(Req req, Account user)
        {
            if (user == null) return NotLoggedIn();
            var level = FindLevel(req);
            if (level == null || !(level.Tutorial || level.Public || level.UserID == user.UserID)) return Error("That level was not found.");
            if (!req.Has("Version") || req.Int("Version") != level.Version) return Error("The level has changed since you started playing.");
            string difficulty = req.Has("Difficulty") ? Difficulties.FirstOrDefault(d => string.Equals(d, req.Str("Difficulty").Trim(), StringComparison.OrdinalIgnoreCase)) : "Normal";
            if (difficulty == null) return Error("Unknown difficulty.");
            int gems = req.Int("Gems");
            double time = Math.Round(req.Num("TimeElapsed"), 3);
            if (double.IsNaN(time) || double.IsInfinity(time) || time < 0) return Error("The time is not valid.");

            var scores = level.Scores[difficulty];
            var old = scores.Find(s => s.UserID == user.UserID);
            int oldRank = RankOf(level, difficulty, user.UserID), gemsDifference = 0;
            double timeDifference = 0;
            string status;
            if (old == null)
            {
                scores.Add(new Score { UserID = user.UserID, Gems = gems, TimeElapsed = time, AddedOn = Now(), Seq = NextSeq++ });
                status = "New";
            }
            else
            {
                gemsDifference = gems - old.Gems;
                timeDifference = Math.Round(time - old.TimeElapsed, 3);
                if (time < old.TimeElapsed || (time == old.TimeElapsed && gems > old.Gems))
                {
                    old.Gems = gems; old.TimeElapsed = time; old.AddedOn = Now(); old.Seq = NextSeq++;
                    status = "Improved";
                }
                else
                    status = "NotImproved";
            }
            int newRank = RankOf(level, difficulty, user.UserID);
            return Ok("Status", status, "Rank", newRank, "OldRank", oldRank, "NewRank", newRank,
                "GemsDifference", gemsDifference, "TimeElapsedDifference", timeDifference, "HighScores", HighScores(level));
        }

        // Helpers (called with the lock held).

        static void SetFields(Level level, Req r)
        {
            level.Title = r.Str("Title");
            level.Width = r.Int("Width"); level.Height = r.Int("Height");
            level.Contents = Convert.ToBase64String(Convert.FromBase64String(r.Str("Contents")));
            level.TimeLimit = r.Int("TimeLimit"); level.MagicWallTimeLimit = r.Int("MagicWallTimeLimit");
            level.BeaconTimeLimit = r.Int("BeaconTimeLimit"); level.GemsNeeded = r.Int("GemsNeeded"); level.Gravity = r.Int("Gravity");
        }

        List<object> MyLevels(Account user) => Levels.Values.Where(l => l.UserID == user.UserID).Select(l => (object)new Dictionary<string, object>
        {
            ["LevelID"] = l.LevelID, ["Title"] = l.Title, ["AddedOn"] = l.AddedOn, ["UpdatedOn"] = l.UpdatedOn, ["Public"] = l.Public,
        }).ToList();

        Dictionary<string, object> HighScores(Level level) => Difficulties.ToDictionary(d => d, d => (object)Ranked(level, d).Select((s, i) => (object)new Dictionary<string, object>
        {
            ["Rank"] = i + 1, ["UserID"] = s.UserID, ["Username"] = UsernameOf(s.UserID), ["Gems"] = s.Gems,
            ["TimeElapsed"] = FormatTime(s.TimeElapsed), ["AddedOn"] = s.AddedOn,
        }).ToList());

        /// <summary>Fastest first; equal times rank more gems first, then the earlier score.</summary>
        static List<Score> Ranked(Level level, string difficulty) =>
            level.Scores[difficulty].OrderBy(s => s.TimeElapsed).ThenByDescending(s => s.Gems).ThenBy(s => s.Seq).ToList();

        static int RankOf(Level level, string difficulty, int userID) => Ranked(level, difficulty).FindIndex(s => s.UserID == userID) + 1;

        /// <summary>Seconds as m:ss.t, e.g. 75.4 becomes "1:15.4".</summary>
        public static string FormatTime(double seconds)
        {
            long tenths = (long)Math.Round(seconds * 10, MidpointRounding.AwayFromZero);
            return (tenths / 600).ToString(CultureInfo.InvariantCulture) + ":" + (tenths % 600 / 10).ToString("00", CultureInfo.InvariantCulture) + "." + (tenths % 10).ToString(CultureInfo.InvariantCulture);
        }

        Level FindLevel(Req req) => req.Has("LevelID") && Levels.TryGetValue(req.Int("LevelID"), out Level level) ? level : null;
        Account FindByID(int id) => Accounts.Find(a => a.UserID == id);
        Account FindByEmail(string email) => string.IsNullOrWhiteSpace(email) ? null : Accounts.Find(a => string.Equals(a.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        string UsernameOf(int id) => FindByID(id)?.Username ?? "";

        string NewSession(Account account)
        {
            string id = Guid.NewGuid().ToString("N");
            Sessions[id] = account.UserID;
            return id;
        }

        static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        static Dictionary<string, object> Error(string text) => Ok("Error", text);
        static Dictionary<string, object> NotLoggedIn() => Error("You are not logged in.");

        static Dictionary<string, object> Ok(params object[] pairs)
        {
            var reply = new Dictionary<string, object>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                reply[(string)pairs[i]] = pairs[i + 1];
            return reply;
        }

        /// <summary>Lenient reader of one JSON object: numbers may be numbers or numeric strings.</summary>
        sealed class Req
        {
            readonly JsonElement Root;
            public Req(JsonElement root) { Root = root; }

            bool TryGet(string key, out JsonElement value)
            {
                value = default;
                return Root.ValueKind == JsonValueKind.Object && Root.TryGetProperty(key, out value) && value.ValueKind != JsonValueKind.Null;
            }

            public bool Has(string key) => TryGet(key, out _);

            public string Str(string key)
            {
                if (!TryGet(key, out JsonElement v)) return "";
                switch (v.ValueKind)
                {
                    case JsonValueKind.String: return v.GetString();
                    case JsonValueKind.Number: return v.GetRawText();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return "";
                }
            }

            public double Num(string key)
            {
                if (!TryGet(key, out JsonElement v)) return 0;
                if (v.ValueKind == JsonValueKind.Number) return v.GetDouble();
                if (v.ValueKind == JsonValueKind.True) return 1;
                return double.TryParse(Str(key).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ? x : 0;
            }

            public int Int(string key)
            {
                double x = Num(key);
                return double.IsNaN(x) ? 0 : (int)Math.Round(Math.Clamp(x, int.MinValue, int.MaxValue));
            }
        }
    }
}
