// Stand-in for the Photon cloud (master server, lobbies and game servers in one): a loopback TCP relay.
// Wire format: one JSON object per line, field "op" names the message. All state is in memory.
// Clients say "hello" (nick, app version), then join lobbies, create/join/leave rooms, and send RPCs,
// network instantiations and observed-view streams, which the relay passes to the other players of the room.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Server
{
    /// <summary>
    /// A loopback TCP relay keeps every client, room and lobby in memory, guarded by one shared
    /// lock that each message handler runs under. For each connection, a reader thread parses one
    /// JSON object per line and passes it to Handle, which ignores everything until "hello" sets
    /// the client's version. Replies go through each client's Outbox queue, which a writer thread
    /// drains, so sends made under the lock never block on the socket. Rooms are keyed by version
    /// and name, and lobbies by version, lobby name and type, so clients of different versions
    /// never meet. Joins, leaves and creations push fresh room lists to that lobby's members and
    /// stats to every greeted client. Start calls Stop first, so a restart drops all clients and
    /// rooms.
    /// </summary>
    public static class PhotonRelay
    {
        // Error codes as the Photon client reports them in codeAndMsg[0].
        const short GameClosed = 32764, GameFull = 32765, GameIdAlreadyExists = 32766;
        const short GameDoesNotExist = 32758, NoRandomMatchFound = 32760;

        class Client
        {
            public int Id;
            public string Nick = "";
            public string Version;          // null until "hello"
            public TcpClient Tcp;
            public BlockingCollection<string> Outbox = new BlockingCollection<string>();
            public string LobbyKey;         // null when not inside a lobby
            public Room Room;
        }

        class Room
        {
            public string Key, Name, LobbyKey;
            public int MaxPlayers;
            public bool Open = true, Visible = true;
            public List<Client> Players = new List<Client>();
            public int MasterId;
            public List<(int from, JsonObject msg)> Buffer = new List<(int, JsonObject)>();
        }

        static readonly object gate = new object();
        static TcpListener listener;
        static readonly List<Client> clients = new List<Client>();
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        static int nextId;
        static Stopwatch clock;

        public static void Start(int port)
        {
            Stop();
            lock (gate)
            {
                clock = Stopwatch.StartNew();
                nextId = 0;
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                var l = listener;
                new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "PhotonRelay accept" }.Start();
            }
        }

        public static void Stop()
        {
            List<Client> all;
            lock (gate)
            {
                if (listener == null)
                {
                    return;
                }
                listener.Stop();
                listener = null;
                all = clients.ToList();
                clients.Clear();
                rooms.Clear();
            }
            foreach (var c in all)
            {
                c.Outbox.CompleteAdding();
                try { c.Tcp.Close(); } catch (Exception) { }
            }
        }

        static void AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = l.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                tcp.NoDelay = true;
                Client c;
                lock (gate)
                {
                    if (listener != l)
                    {
                        tcp.Close();
                        return;
                    }
                    c = new Client { Id = ++nextId, Tcp = tcp };
                    clients.Add(c);
                }
                new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "PhotonRelay read " + c.Id }.Start();
                new Thread(() => WriteLoop(c)) { IsBackground = true, Name = "PhotonRelay write " + c.Id }.Start();
            }
        }

        static void ReadLoop(Client c)
        {
            try
            {
                var reader = new StreamReader(c.Tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    JsonObject msg;
                    try
                    {
                        msg = JsonNode.Parse(line) as JsonObject;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (msg == null)
                    {
                        continue;
                    }
                    lock (gate)
                    {
                        if (!clients.Contains(c))
                        {
                            break;
                        }
                        Handle(c, msg);
                    }
                }
            }
            catch (Exception)
            {
                // connection dropped
            }
            lock (gate)
            {
                if (clients.Remove(c))
                {
                    Drop(c);
                }
            }
            c.Outbox.CompleteAdding();
            try { c.Tcp.Close(); } catch (Exception) { }
        }

        static void WriteLoop(Client c)
        {
            try
            {
                var stream = c.Tcp.GetStream();
                foreach (string line in c.Outbox.GetConsumingEnumerable())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception)
            {
                try { c.Tcp.Close(); } catch (Exception) { }
            }
        }

        static void Send(Client c, JsonObject msg)
        {
            try
            {
                c.Outbox.Add(msg.ToJsonString());
            }
            catch (InvalidOperationException)
            {
                // the client is gone
            }
        }

        static JsonObject Msg(string op)
        {
            return new JsonObject { ["op"] = op };
        }

        static string Str(JsonObject m, string key)
        {
            return m[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;
        }

        static int Int(JsonObject m, string key)
        {
            return m[key] is JsonValue v && v.TryGetValue(out int i) ? i : 0;
        }

        static bool Bool(JsonObject m, string key, bool fallback)
        {
            return m[key] is JsonValue v && v.TryGetValue(out bool b) ? b : fallback;
        }

        static string LobbyKey(Client c, JsonObject m)
        {
            return c.Version + "|" + (Str(m, "lobby") ?? "") + "|" + Int(m, "ltype");
        }

        static void Handle(Client c, JsonObject m)
        {
            string op = Str(m, "op");
            if (op == "hello")
            {
                c.Version = Str(m, "version") ?? "";
                c.Nick = Str(m, "nick") ?? "";
                BroadcastStats(); // counts first, so that they are known when the welcome arrives
                var w = Msg("welcome");
                w["id"] = c.Id;
                Send(c, w);
                return;
            }
            if (c.Version == null)
            {
                return; // nothing before hello
            }
            switch (op)
            {
                case "nick":
                    c.Nick = Str(m, "nick") ?? "";
                    if (c.Room != null)
                    {
                        var n = Msg("nick");
                        n["id"] = c.Id;
                        n["nick"] = c.Nick;
                        foreach (var p in c.Room.Players.Where(p => p != c))
                        {
                            Send(p, n.DeepClone().AsObject());
                        }
                    }
                    break;
                case "joinLobby":
                    c.LobbyKey = c.Room == null ? LobbyKey(c, m) : null;
                    if (c.LobbyKey != null)
                    {
                        Send(c, Msg("lobby"));
                        SendRoomList(c, c.LobbyKey);
                    }
                    break;
                case "roomList":
                    SendRoomList(c, LobbyKey(c, m));
                    break;
                case "create":
                    Create(c, m);
                    break;
                case "joinOrCreate":
                    Room existing;
                    rooms.TryGetValue(c.Version + "|" + Str(m, "room"), out existing);
                    if (existing == null)
                    {
                        Create(c, m);
                    }
                    else
                    {
                        Join(c, existing, "join");
                    }
                    break;
                case "join":
                    rooms.TryGetValue(c.Version + "|" + Str(m, "room"), out Room room);
                    Join(c, room, "join");
                    break;
                case "joinRandom":
                    string key = LobbyKey(c, m);
                    var found = rooms.Values.FirstOrDefault(r => r.LobbyKey == key && r.Open && r.Visible
                        && (r.MaxPlayers == 0 || r.Players.Count < r.MaxPlayers));
                    if (found == null)
                    {
                        Fail(c, "random", NoRandomMatchFound, "No match found");
                    }
                    else
                    {
                        Join(c, found, "random");
                    }
                    break;
                case "leave":
                    if (c.Room != null)
                    {
                        LeaveRoom(c);
                        Send(c, Msg("left"));
                        BroadcastStats();
                    }
                    break;
                case "rpc":
                case "inst":
                case "ser":
                    Relay(c, m, op);
                    break;
            }
        }

        // Passes a room event to its targets, stamped with the sender and the relay's time.
        static void Relay(Client c, JsonObject m, string op)
        {
            Room r = c.Room;
            if (r == null)
            {
                return;
            }
            string target = Str(m, "target") ?? "others";
            bool buffered = op == "inst" || Bool(m, "buffered", false);
            m.Remove("target");
            m.Remove("buffered");
            m["from"] = c.Id;
            m["t"] = clock.Elapsed.TotalSeconds;
            foreach (var p in r.Players)
            {
                bool to = target == "all" || (target == "others" && p != c) || (target == "master" && p.Id == r.MasterId)
                    || target == p.Id.ToString();
                if (to)
                {
                    Send(p, m.DeepClone().AsObject());
                }
            }
            if (buffered)
            {
                r.Buffer.Add((c.Id, m));
            }
        }

        static void Create(Client c, JsonObject m)
        {
            if (c.Room != null)
            {
                Fail(c, "create", GameIdAlreadyExists, "Already in a room");
                return;
            }
            string name = Str(m, "room");
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString("N").Substring(0, 12);
            }
            string key = c.Version + "|" + name;
            if (rooms.ContainsKey(key))
            {
                Fail(c, "create", GameIdAlreadyExists, "A game with the specified id already exist.");
                return;
            }
            var room = new Room
            {
                Key = key,
                Name = name,
                LobbyKey = LobbyKey(c, m),
                MaxPlayers = Int(m, "max"),
                Open = Bool(m, "open", true),
                Visible = Bool(m, "visible", true),
            };
            rooms[key] = room;
            Enter(c, room, true);
        }

        static void Join(Client c, Room room, string kind)
        {
            if (c.Room != null)
            {
                Fail(c, kind, GameDoesNotExist, "Already in a room");
            }
            else if (room == null)
            {
                Fail(c, kind, GameDoesNotExist, "Game does not exist");
            }
            else if (!room.Open)
            {
                Fail(c, kind, GameClosed, "Game closed");
            }
            else if (room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers)
            {
                Fail(c, kind, GameFull, "Game full");
            }
            else
            {
                Enter(c, room, false);
            }
        }

        static void Enter(Client c, Room room, bool created)
        {
            c.LobbyKey = null;
            c.Room = room;
            room.Players.Add(c);
            if (room.Players.Count == 1)
            {
                room.MasterId = c.Id;
            }
            var joined = Msg("joined");
            joined["created"] = created;
            joined["room"] = room.Name;
            joined["max"] = room.MaxPlayers;
            joined["open"] = room.Open;
            joined["visible"] = room.Visible;
            joined["master"] = room.MasterId;
            var players = new JsonArray();
            foreach (var p in room.Players)
            {
                players.Add(new JsonObject { ["id"] = p.Id, ["nick"] = p.Nick });
            }
            joined["players"] = players;
            Send(c, joined);
            foreach (var (from, msg) in room.Buffer)
            {
                Send(c, msg.DeepClone().AsObject());
            }
            var pj = Msg("playerJoined");
            pj["id"] = c.Id;
            pj["nick"] = c.Nick;
            foreach (var p in room.Players.Where(p => p != c))
            {
                Send(p, pj.DeepClone().AsObject());
            }
            LobbyChanged(room.LobbyKey);
            BroadcastStats();
        }

        static void Fail(Client c, string kind, short code, string text)
        {
            var f = Msg("failed");
            f["kind"] = kind;
            f["code"] = code;
            f["msg"] = text;
            f["inLobby"] = c.LobbyKey != null;
            Send(c, f);
        }

        // Takes the client out of its room: the others hear of it (and of a new master), its buffered events go.
        static void LeaveRoom(Client c)
        {
            Room room = c.Room;
            c.Room = null;
            room.Players.Remove(c);
            room.Buffer.RemoveAll(b => b.from == c.Id);
            if (room.Players.Count == 0)
            {
                rooms.Remove(room.Key);
            }
            else
            {
                if (room.MasterId == c.Id)
                {
                    room.MasterId = room.Players[0].Id;
                }
                var pl = Msg("playerLeft");
                pl["id"] = c.Id;
                pl["master"] = room.MasterId;
                foreach (var p in room.Players)
                {
                    Send(p, pl.DeepClone().AsObject());
                }
            }
            LobbyChanged(room.LobbyKey);
        }

        static void Drop(Client c)
        {
            if (c.Room != null)
            {
                LeaveRoom(c);
            }
            c.LobbyKey = null;
            BroadcastStats();
        }

        static void SendRoomList(Client c, string lobbyKey)
        {
            var list = new JsonArray();
            foreach (var r in rooms.Values.Where(r => r.LobbyKey == lobbyKey && r.Visible))
            {
                list.Add(new JsonObject
                {
                    ["name"] = r.Name,
                    ["count"] = r.Players.Count,
                    ["max"] = r.MaxPlayers,
                    ["open"] = r.Open,
                    ["visible"] = r.Visible,
                });
            }
            var msg = Msg("rooms");
            msg["rooms"] = list;
            Send(c, msg);
        }

        static void LobbyChanged(string lobbyKey)
        {
            foreach (var c in clients.Where(c => c.LobbyKey == lobbyKey))
            {
                SendRoomList(c, lobbyKey);
            }
        }

        static void BroadcastStats()
        {
            var stats = Msg("stats");
            stats["players"] = clients.Count(c => c.Version != null);
            stats["inRooms"] = clients.Count(c => c.Room != null);
            stats["rooms"] = rooms.Count;
            foreach (var c in clients.Where(c => c.Version != null))
            {
                Send(c, stats.DeepClone().AsObject());
            }
        }
    }
}
