// Stand-in for the game's HTTP server: a loopback HTTP listener answering every request that
// APIManager, LocationsManager, NotificationManager and InternetConnectionCheck make, in the JSON
// shapes their classes parse; it also starts and stops the Photon relay (PhotonRelay.cs).
//
// Paths, relative to the base URL (GAME_SERVER_URL, e.g. http://127.0.0.1:5080/); the start writes
// each into the URL field named on the left. GET requests read the query string, POST requests the
// form (application/x-www-form-urlencoded), with the parameter names the callers use.
//   APIManager.getUserInfoURL      -> getUserInfo       GET  userID
//   APIManager.getAllUsersURL      -> getAllUsers       GET
//   APIManager.getBotURL           -> getBot            GET
//   APIManager.registryURL         -> registry          POST userID, os, timezone, nickName, lang
//   APIManager.setAvatarURL        -> setAvatar         POST userID, avatar
//   APIManager.getAvatarsURL       -> getAvatars        GET
//   APIManager.getVersionURL       -> getVersion        GET
//   APIManager.transactionURL      -> transaction       POST userID, type, summ, purpose, location, task
//   APIManager.updateRealGamesURL  -> updateRealGames   POST userID, totalgames_real
//   APIManager.getServerTimeURL    -> getServerTime     GET
//   APIManager.setPublicURL        -> setPublic         POST user_id, task_id, public
//   APIManager.setTaskCountURL     -> setTaskCount      POST user_id, task_id, count   (also served as setCount)
//   APIManager.setStatusURL        -> setStatus         POST user_id, task_id, status
//   APIManager.updateP1URL         -> updateP1          POST userID, p1
//   APIManager.updateP2URL         -> updateP2          POST userID, p2
//   APIManager.getUserTasksURL     -> getUserTasks      GET  userID
//   APIManager.getTasksURL         -> getTasks          GET
//   APIManager.getRanksURL         -> getRanks          GET
//   APIManager.updateInfoURL       -> updateInfo        POST online
//   APIManager.updateBalanceURL    -> updateBalance     POST userID, balance   (sets)
//   APIManager.addToBalanceURL     -> addToBalance      POST userID, balance   (adds)
//   APIManager.updateNickNameURL   -> updateNickName    POST userID, nickName
//   APIManager.setGyroscopeURL     -> setGyroscope      POST userID, gyroscope
//   APIManager.getConfigsURL       -> getConfigs        GET
//   APIManager.catchURL            -> catch             POST userID
//   APIManager.winURL              -> win               POST userID
//   APIManager.defeatURL           -> defeat            POST userID
//   APIManager.drawURL             -> draw              POST userID
//   APIManager.setRecordURL        -> setRecord         POST userID, score   (no caller in src today)
//   APIManager.setCatchedFixiesURL, setWinsURL, setDefeatsURL, setDrawsURL, setTotalGamesURL: no caller; not served
//   LocationsManager.getLocationsURL     -> getLocations      GET
//   LocationsManager.getUserLocationsURL -> getUserLocations  GET  userID
//   LocationsManager.setLocationURL      -> setLocation/      POST userID, open  (the caller appends the
//                                           location id: setLocation/3; setLocation3 is accepted too)
//   NotificationManager.getNotificationsURL -> getNotifications GET
//   InternetConnectionCheck.serverURL / googleURL -> the base URL itself: any GET of an unknown path,
//                                           "/" included, answers 200 "ok".
// Score rules and task rotation: see ServerState.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace Server
{
    public static class StandInServer
    {
        private const string NicknameTaken = "Никнейм занят";

        private static HttpListener listener;
        private static Thread acceptThread;

        /// <summary>The seed file; by default seed.json next to the program.</summary>
        public static string SeedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");

        /// <summary>The running server's data (fresh from the seed on every Start).</summary>
        public static ServerState State { get; private set; }

        private static readonly Dictionary<string, Func<Request, object>> routes =
            new Dictionary<string, Func<Request, object>>(StringComparer.OrdinalIgnoreCase)
            {
                ["getUserInfo"] = r => Container(State.GetUser(r.S("userID"))),
                ["getAllUsers"] = r => new { users = State.AllUsers() },
                ["getBot"] = r =>
                {
                    UserInfo bot = State.RandomBot();
                    return new { bots = bot == null ? new UserInfo[0] : new[] { bot } };
                },
                ["registry"] = r => string.IsNullOrEmpty(r.S("userID"))
                    ? Error("userID is empty")
                    : Container(State.Register(r.S("userID"), r.S("nickName"), r.I("os"), r.I("timezone"), r.I("lang"))),
                ["setAvatar"] = r => Container(State.Change(r.S("userID"), u => u.avatar = Math.Max(1, r.I("avatar")))),
                ["getAvatars"] = r => new { avatars = State.Data.avatars },
                ["getVersion"] = r => new { versions = State.Data.versions },
                ["transaction"] = r =>
                {
                    State.AddTransaction(new TransactionRecord
                    {
                        user_id = r.S("userID"), type = r.I("type"), summ = r.I("summ"),
                        purpose = r.I("purpose"), location = r.I("location"), task = r.I("task"),
                    });
                    return Ok();
                },
                ["updateRealGames"] = r => Container(State.Change(r.S("userID"), u => u.totalgames_real = r.I("totalgames_real"))),
                ["getServerTime"] = r => new { date = State.Date() },
                ["setPublic"] = r => TaskAnswer(State.SetPublic(r.S("user_id"), r.I("task_id"), r.I("public"))),
                ["setTaskCount"] = SetCount,
                ["setCount"] = SetCount,
                ["setStatus"] = r => TaskAnswer(State.ChangeTask(r.S("user_id"), r.I("task_id"), t => t.status = r.I("status"))),
                ["updateP1"] = r => Container(State.Change(r.S("userID"), u => u.p1 = Math.Max(0, r.I("p1")))),
                ["updateP2"] = r => Container(State.Change(r.S("userID"), u => u.p2 = Math.Max(0, r.I("p2")))),
                ["getUserTasks"] = r => new { tasks = State.GetUserTasks(r.S("userID")) },
                ["getTasks"] = r => new { tasks = State.Data.tasks },
                ["getRanks"] = r => new { ranks = State.Data.ranks },
                ["updateInfo"] = r =>
                {
                    State.Online = r.I("online");
                    return new { status = "ok", message = "", online = State.Online };
                },
                ["updateBalance"] = r => Container(State.Change(r.S("userID"), u => u.balance = r.I("balance"))),
                ["addToBalance"] = r => Container(State.Change(r.S("userID"), u => u.balance += r.I("balance"))),
                ["updateNickName"] = UpdateNickName,
                ["setGyroscope"] = r => Container(State.Change(r.S("userID"), u => u.gyroscope = r.I("gyroscope"))),
                ["getConfigs"] = r => new { configs = State.Data.configs },
                ["catch"] = r => (object)State.Change(r.S("userID"), ServerState.Catch) ?? Error("User not found"),
                ["win"] = r => Container(State.Change(r.S("userID"), ServerState.Win)),
                ["defeat"] = r => Container(State.Change(r.S("userID"), ServerState.Defeat)),
                ["draw"] = r => Container(State.Change(r.S("userID"), ServerState.Draw)),
                ["setRecord"] = r => Container(State.Change(r.S("userID"), u => u.totalScore = Math.Max(0, r.I("score")))),
                ["getLocations"] = r => new { locations = State.Data.locations },
                ["getUserLocations"] = r => State.GetUserLocations(r.S("userID")),
                ["getNotifications"] = r => new { pushes = State.Data.pushes },
            };

        private static readonly Regex setLocationPath = new Regex(@"^setLocation/?(\d+)$", RegexOptions.IgnoreCase);

        public static void Start(int httpPort, int photonPort)
        {
            Stop();
            State = ServerState.Load(SeedPath);
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            listener.Prefixes.Add("http://localhost:" + httpPort + "/");
            listener.Start();
            HttpListener mine = listener;
            acceptThread = new Thread(() => Accept(mine)) { IsBackground = true, Name = "StandInServer" };
            acceptThread.Start();
            PhotonRelay.Start(photonPort);
        }

        public static void Stop()
        {
            PhotonRelay.Stop();
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                    listener.Close();
                }
                catch (ObjectDisposedException)
                {
                }
                listener = null;
            }
            acceptThread?.Join(2000);
            acceptThread = null;
        }

        private static void Accept(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            int code = 200;
            string text;
            string type = "application/json; charset=utf-8";
            try
            {
                var request = new Request(context.Request);
                string path = context.Request.Url.AbsolutePath.Trim('/');
                Match location = setLocationPath.Match(path);
                if (routes.TryGetValue(path, out Func<Request, object> route))
                {
                    text = JsonSerializer.Serialize(route(request), ServerState.Json);
                }
                else if (location.Success)
                {
                    int id = int.Parse(location.Groups[1].Value, CultureInfo.InvariantCulture);
                    string open = request.S("open");
                    State.SetLocation(request.S("userID"), id, string.IsNullOrEmpty(open) ? 1 : request.I("open"));
                    text = JsonSerializer.Serialize(Ok(), ServerState.Json);
                }
                else if (context.Request.HttpMethod == "GET" || context.Request.HttpMethod == "HEAD")
                {
                    text = "ok"; // the reachability ping
                    type = "text/plain; charset=utf-8";
                }
                else
                {
                    code = 404;
                    text = JsonSerializer.Serialize(Error("unknown endpoint " + path), ServerState.Json);
                }
            }
            catch (Exception e)
            {
                code = 500;
                text = JsonSerializer.Serialize(Error(e.Message), ServerState.Json);
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = code;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        // ---- answers ----

        private static object Ok()
        {
            return new { status = "ok", message = "" };
        }

        private static object Error(string message)
        {
            return new { status = "error", message };
        }

        /// <summary>UserInfoContainer; an unknown user answers without userInfo (the client then
        /// registers, or retries).</summary>
        private static object Container(UserInfo user, string status = "ok", string message = "")
        {
            if (user == null)
            {
                return Error("User not found");
            }
            return new { userInfo = user, status, message };
        }

        private static object TaskAnswer(bool known)
        {
            return known ? Ok() : Error("Task not found");
        }

        private static object SetCount(Request r)
        {
            return TaskAnswer(State.ChangeTask(r.S("user_id"), r.I("task_id"), t => t.count = r.I("count")));
        }

        /// <summary>A name another user has answers status "error" with the message AvatarSelectView
        /// compares, and still carries the caller's userInfo (the view retries on a missing one).</summary>
        private static object UpdateNickName(Request r)
        {
            string name = (r.S("nickName") ?? string.Empty).Trim();
            if (name.Length == 0)
            {
                return Container(State.GetUser(r.S("userID")), "error", "Empty nickname");
            }
            UserInfo user = State.Rename(r.S("userID"), name, out bool taken);
            return taken ? Container(user, "error", NicknameTaken) : Container(user);
        }

        /// <summary>The query string and the form body, as one set of parameters (form wins).</summary>
        private class Request
        {
            private readonly Dictionary<string, string> values = new Dictionary<string, string>();

            public Request(HttpListenerRequest request)
            {
                Parse(request.Url.Query.TrimStart('?'));
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        Parse(reader.ReadToEnd());
                    }
                }
            }

            private void Parse(string text)
            {
                foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    values[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }

            public string S(string name)
            {
                return values.TryGetValue(name, out string value) ? value : null;
            }

            public int I(string name)
            {
                return int.TryParse(S(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
            }
        }
    }
}
