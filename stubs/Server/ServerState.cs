// Stand-in for the game's HTTP server: the data it keeps (in memory, seeded from seed.json) and the
// rules that change it. Field names are the client's JSON keys (APIManager, LocationsManager,
// NotificationManager, UserTasksManager), so objects are written out as they are.
//
// Score rules (one call = one result for the user named in the call):
//   win    : wins + 1,    totalGames + 1, totalScore + 3
//   draw   : draws + 1,   totalGames + 1, totalScore + 1
//   defeat : defeats + 1, totalGames + 1, totalScore - 1 (never below 0)
//   catch  : catchedFixies + 1 (one call per character caught; the score does not change)
// Tasks: a task the user took (setPublic 1) stays on the user's list; once completed (status 1) it is
// retired (public 0) on the first getUserTasks of a later server day, so the next task of that
// complexity comes up; when every task of a complexity is retired, that complexity starts over.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Server
{
    public class Cfg
    {
        public int id;
        public string name;
        public int match_time;
        public int p1;
        public int p2;
        public int bot_time0;
        public int bot_time1;
        public int bot_time2;
        public int bot_caught1;
        public int bot_caught2;
        public int time_cover;
        public int time_p1;
        public int time_p2;
    }

    public class Rank
    {
        public int id;
        public string name;
        public int points_from;
        public int points_to;
        public int config_id;
        public Cfg config;
    }

    public class GameTask
    {
        public int id;
        public int complexity;
        public string description_ru;
        public string description_eng;
        public string description_chn;
        public int reward;
        public int @event;
        public int final_count;
    }

    public class UserTask
    {
        public int id;
        public string user_id;
        public int task_id;
        public int status;
        public int @public;
        public string public_date;
        public int count;
        [JsonIgnore] public DateTime publicAt;
    }

    public class Location
    {
        public int id;
        public string name;
        public int value;
    }

    public class UserLocations
    {
        public int id;
        public string user_id;
        public int location_1 = 1;
        public int location_2;
        public int location_3;
        public int location_4;
        public int location_5;

        public UserLocations Copy()
        {
            return (UserLocations)MemberwiseClone();
        }
    }

    public class Avatar
    {
        public int id;
        public string url;
        public int free;
    }

    public class AppVersion
    {
        public int id;
        public string version;
        public string ios;
    }

    public class UserInfo
    {
        public string user_id;
        public int isBot;
        public string nickName;
        public int totalGames;
        public int totalgames_real;
        public int catchedFixies;
        public int wins;
        public int defeats;
        public int draws;
        public int totalScore;
        public int avatar;
        public int balance;
        public int gyroscope;
        public int p1;
        public int p2;
        [JsonIgnore] public int os, timezone, lang;

        public UserInfo Copy()
        {
            return (UserInfo)MemberwiseClone();
        }
    }

    public class Push
    {
        public int id;
        public int day;
        public string title;
        public string title_eng;
        public string title_chn;
        public string text;
        public string text_eng;
        public string text_chn;
    }

    public class TransactionRecord
    {
        public string user_id;
        public int type, summ, purpose, location, task;
        public string date;
    }

    public class NewUser
    {
        public int avatar = 1;
        public int balance = 10;
        public int p1 = 5;
        public int p2 = 5;
    }

    /// <summary>The seed file's shape.</summary>
    public class Seed
    {
        public NewUser newUser = new NewUser();
        public Cfg[] configs = new Cfg[0];
        public Rank[] ranks = new Rank[0];
        public GameTask[] tasks = new GameTask[0];
        public Location[] locations = new Location[0];
        public Avatar[] avatars = new Avatar[0];
        public AppVersion[] versions = new AppVersion[0];
        public UserInfo[] users = new UserInfo[0];
        public Push[] pushes = new Push[0];
    }

    public class ServerState
    {
        public const string DateFormat = "dd.MM.yy HH:mm:ss";

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private readonly object gate = new object();
        private readonly Random random = new Random();
        private readonly List<UserInfo> users = new List<UserInfo>();
        private readonly Dictionary<string, UserLocations> userLocations = new Dictionary<string, UserLocations>();
        private readonly List<UserTask> userTasks = new List<UserTask>();
        private int nextId = 1;

        public readonly Seed Data;
        public readonly List<TransactionRecord> Transactions = new List<TransactionRecord>();
        public int Online;

        /// <summary>The server clock (local time); tests may replace it.</summary>
        public Func<DateTime> Now = () => DateTime.Now;

        public ServerState(Seed seed)
        {
            Data = seed;
            foreach (Rank rank in Data.ranks)
            {
                rank.config = Data.configs.FirstOrDefault(c => c.id == rank.config_id);
            }
            users.AddRange(Data.users);
        }

        public static ServerState Load(string path)
        {
            return new ServerState(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), Json));
        }

        public string Date()
        {
            return Now().ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        // ---- users ----

        private UserInfo Find(string userId)
        {
            return users.FirstOrDefault(u => u.user_id == userId);
        }

        public UserInfo GetUser(string userId)
        {
            lock (gate)
            {
                return Find(userId)?.Copy();
            }
        }

        public UserInfo[] AllUsers()
        {
            lock (gate)
            {
                return users.Select(u => u.Copy()).ToArray();
            }
        }

        public UserInfo RandomBot()
        {
            lock (gate)
            {
                var bots = users.Where(u => u.isBot == 1).ToList();
                return bots.Count == 0 ? null : bots[random.Next(bots.Count)].Copy();
            }
        }

        /// <summary>Creates the user if new (an existing user is returned unchanged).</summary>
        public UserInfo Register(string userId, string nickName, int os, int timezone, int lang)
        {
            lock (gate)
            {
                UserInfo user = Find(userId);
                if (user == null)
                {
                    user = new UserInfo
                    {
                        user_id = userId,
                        nickName = nickName,
                        avatar = Data.newUser.avatar,
                        balance = Data.newUser.balance,
                        p1 = Data.newUser.p1,
                        p2 = Data.newUser.p2,
                        os = os,
                        timezone = timezone,
                        lang = lang,
                    };
                    users.Add(user);
                }
                return user.Copy();
            }
        }

        /// <summary>Applies a change to a known user; null when the user is unknown.</summary>
        public UserInfo Change(string userId, Action<UserInfo> change)
        {
            lock (gate)
            {
                UserInfo user = Find(userId);
                if (user == null)
                {
                    return null;
                }
                change(user);
                return user.Copy();
            }
        }

        /// <summary>Renames the user unless another user has that nickname (taken = true then).</summary>
        public UserInfo Rename(string userId, string nickName, out bool taken)
        {
            lock (gate)
            {
                UserInfo user = Find(userId);
                taken = users.Any(u => u != user && u.nickName == nickName);
                if (user != null && !taken)
                {
                    user.nickName = nickName;
                }
                return user?.Copy();
            }
        }

        public static void Win(UserInfo u)
        {
            u.wins++;
            u.totalGames++;
            u.totalScore += 3;
        }

        public static void Draw(UserInfo u)
        {
            u.draws++;
            u.totalGames++;
            u.totalScore += 1;
        }

        public static void Defeat(UserInfo u)
        {
            u.defeats++;
            u.totalGames++;
            u.totalScore = Math.Max(0, u.totalScore - 1);
        }

        public static void Catch(UserInfo u)
        {
            u.catchedFixies++;
        }

        public void AddTransaction(TransactionRecord record)
        {
            lock (gate)
            {
                record.date = Date();
                Transactions.Add(record);
            }
        }

        // ---- locations ----

        private UserLocations LocationsOf(string userId)
        {
            if (!userLocations.TryGetValue(userId, out UserLocations locations))
            {
                locations = new UserLocations { id = nextId++, user_id = userId };
                userLocations[userId] = locations;
            }
            return locations;
        }

        public UserLocations GetUserLocations(string userId)
        {
            lock (gate)
            {
                return LocationsOf(userId).Copy();
            }
        }

        public void SetLocation(string userId, int locationId, int open)
        {
            lock (gate)
            {
                UserLocations l = LocationsOf(userId);
                switch (locationId)
                {
                    case 1: l.location_1 = open; break;
                    case 2: l.location_2 = open; break;
                    case 3: l.location_3 = open; break;
                    case 4: l.location_4 = open; break;
                    case 5: l.location_5 = open; break;
                }
            }
        }

        // ---- tasks ----

        public UserTask[] GetUserTasks(string userId)
        {
            lock (gate)
            {
                DateTime today = Now().Date;
                var mine = userTasks.Where(t => t.user_id == userId).ToList();
                foreach (UserTask t in mine)
                {
                    if (t.@public == 1 && t.status == 1 && t.publicAt.Date < today)
                    {
                        t.@public = 0;
                    }
                }
                foreach (var group in Data.tasks.GroupBy(t => t.complexity))
                {
                    bool allRetired = group.All(task => mine.Any(t => t.task_id == task.id && t.@public == 0));
                    if (allRetired)
                    {
                        userTasks.RemoveAll(t => t.user_id == userId && group.Any(task => task.id == t.task_id));
                    }
                }
                return userTasks.Where(t => t.user_id == userId)
                    .Select(t => new UserTask
                    {
                        id = t.id, user_id = t.user_id, task_id = t.task_id, status = t.status,
                        @public = t.@public, public_date = t.public_date, count = t.count,
                    })
                    .ToArray();
            }
        }

        /// <summary>Changes the user's record of a task, creating it (public 1) when missing;
        /// false for a task id the server does not have.</summary>
        public bool ChangeTask(string userId, int taskId, Action<UserTask> change)
        {
            lock (gate)
            {
                if (!Data.tasks.Any(t => t.id == taskId))
                {
                    return false;
                }
                UserTask record = userTasks.FirstOrDefault(t => t.user_id == userId && t.task_id == taskId);
                if (record == null)
                {
                    record = new UserTask { id = nextId++, user_id = userId, task_id = taskId, @public = 1 };
                    record.publicAt = Now();
                    record.public_date = Date();
                    userTasks.Add(record);
                }
                change(record);
                return true;
            }
        }

        /// <summary>Sets the public flag; making a task public stamps its date.</summary>
        public bool SetPublic(string userId, int taskId, int value)
        {
            return ChangeTask(userId, taskId, t =>
            {
                if (value == 1 && t.@public != 1)
                {
                    t.publicAt = Now();
                    t.public_date = Date();
                }
                t.@public = value;
            });
        }
    }
}
