// Stand-in for the Photon PUN classic client's PhotonNetwork: connection, lobbies, rooms, players, RPCs,
// network instantiation and the observed views' stream, over a TCP connection to the loopback relay
// (setting PHOTON_ADDRESS = host:port, default 127.0.0.1:5081). Everything the game sees happens on the main
// thread: network messages are handled at the start of each frame (UnityEngine.EngineLoop.FrameStarted),
// and callbacks go by name to every MonoBehaviour on an active GameObject that has a method of that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;

public static class PhotonNetwork
{
    enum State { Disconnected, Connecting, Authenticating, ConnectedToMaster, Joining, Joined, Leaving }

    /// <summary>Prefabs that Instantiate can create, by name; the start fills it.</summary>
    public static Dictionary<string, GameObject> PrefabPool = new Dictionary<string, GameObject>();

    /// <summary>Off as the game is set up: after connecting (and after leaving a room) OnConnectedToMaster runs and the game joins its lobby itself.</summary>
    public static bool autoJoinLobby = false;
    public static int sendRateOnSerialize = 10;

    static State state;
    static PhotonWire wire;
    static string appVersion = "";
    static bool inLobby;
    static TypedLobby currentLobby = TypedLobby.Default;
    static Room currentRoom;
    static RoomInfo[] roomList = new RoomInfo[0];
    static int statPlayers, statInRooms, statRooms;
    static double serverTime;
    static int lastViewNumber;
    static float nextSerializeTime;
    static readonly PhotonPlayer localPlayer = new PhotonPlayer(-1, "", true);
    static readonly List<Action> pendingCallbacks = new List<Action>();
    static readonly List<KeyValuePair<GameObject, int>> instantiated = new List<KeyValuePair<GameObject, int>>();
    static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

    static PhotonNetwork()
    {
        EngineLoop.Resetting += OnEngineReset;
    }

    // EngineLoop.Reset (tests): the connection and everything learned from it go, without callbacks.
    static void OnEngineReset()
    {
        Drop();
        pendingCallbacks.Clear();
        PhotonView.Forget();
        currentLobby = TypedLobby.Default;
        statPlayers = statInRooms = statRooms = 0;
        serverTime = 0;
        nextSerializeTime = 0;
    }

    // ---------------- state ----------------

    public static bool connected { get { return state >= State.ConnectedToMaster; } }
    public static bool connectedAndReady { get { return state == State.ConnectedToMaster || state == State.Joined; } }
    public static bool insideLobby { get { return state == State.ConnectedToMaster && inLobby; } }
    public static Room room { get { return state == State.Joined ? currentRoom : null; } }

    public static TypedLobby lobby
    {
        get { return currentLobby; }
        set { currentLobby = value ?? TypedLobby.Default; }
    }

    public static PhotonPlayer player { get { return localPlayer; } }

    public static string playerName
    {
        get { return localPlayer.NickName; }
        set { localPlayer.NickName = value; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return room != null ? currentRoom.players.ToArray() : new[] { localPlayer }; }
    }

    public static bool isMasterClient { get { return room != null && currentRoom.masterId == localPlayer.ID; } }

    public static int countOfPlayers { get { return statPlayers; } }
    public static int countOfPlayersInRooms { get { return statInRooms; } }
    public static int countOfRooms { get { return statRooms; } }

    // ---------------- connection ----------------

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + state);
            return false;
        }
        appVersion = gameVersion ?? "";
        // The host and port come from PHOTON_ADDRESS rather than from the PhotonServerSettings
        // asset that PUN classic reads for ConnectUsingSettings; gameVersion is only passed on in
        // the hello message.
        string address = Environment.GetEnvironmentVariable("PHOTON_ADDRESS");
        if (string.IsNullOrEmpty(address))
        {
            address = "127.0.0.1:5081";
        }
        int colon = address.LastIndexOf(':');
        string host = colon > 0 ? address.Substring(0, colon) : address;
        int port;
        if (colon < 0 || !int.TryParse(address.Substring(colon + 1), out port))
        {
            port = 5081;
        }
        Listen();
        state = State.Connecting;
        wire = new PhotonWire(host, port);
        return true;
    }

    public static void Disconnect()
    {
        if (state == State.Disconnected)
        {
            return;
        }
        Listen();
        Drop();
        pendingCallbacks.Add(() => Callback("OnDisconnectedFromPhoton"));
    }

    static void Listen()
    {
        EngineLoop.FrameStarted -= OnFrame;
        EngineLoop.FrameStarted += OnFrame;
    }

    // Local end of a connection: closed at once, so that a new ConnectUsingSettings can follow right away.
    static void Drop()
    {
        if (wire != null)
        {
            wire.Close();
            wire = null;
        }
        LeaveRoomLocally();
        state = State.Disconnected;
        inLobby = false;
        roomList = new RoomInfo[0];
        localPlayer.ID = -1;
    }

    // ---------------- lobbies and rooms ----------------

    public static bool JoinLobby()
    {
        return JoinLobby(null);
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!Ready("JoinLobby"))
        {
            return false;
        }
        lobby = typedLobby;
        Send(LobbyFields(Msg("joinLobby"), currentLobby));
        return true;
    }

    public static RoomInfo[] GetRoomList()
    {
        return (RoomInfo[])roomList.Clone();
    }

    /// <summary>Asks the relay for the rooms of that lobby; OnReceivedRoomListUpdate follows.</summary>
    public static bool GetCustomRoomList(TypedLobby typedLobby, string sqlLobbyFilter)
    {
        if (!Ready("GetCustomRoomList"))
        {
            return false;
        }
        // The sqlLobbyFilter argument is ignored and no filter is sent, unlike PUN, where it
        // narrows the rooms listed from an SQL lobby.
        Send(LobbyFields(Msg("roomList"), typedLobby ?? currentLobby));
        return true;
    }

    /// <summary>A null name lets the relay pick one; a null lobby means the current one.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!Ready("CreateRoom"))
        {
            return false;
        }
        Send(RoomFields(Msg("create"), roomName, roomOptions, typedLobby));
        state = State.Joining;
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!Ready("JoinRoom"))
        {
            return false;
        }
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed. A roomname is required.");
            return false;
        }
        var msg = Msg("join");
        msg["room"] = roomName;
        Send(msg);
        state = State.Joining;
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!Ready("JoinOrCreateRoom"))
        {
            return false;
        }
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinOrCreateRoom failed. A roomname is required.");
            return false;
        }
        Send(RoomFields(Msg("joinOrCreate"), roomName, roomOptions, typedLobby));
        state = State.Joining;
        return true;
    }

    /// <summary>Joins the first open, visible room of the current lobby that has space; else OnPhotonRandomJoinFailed.</summary>
    public static bool JoinRandomRoom()
    {
        if (!Ready("JoinRandomRoom"))
        {
            return false;
        }
        Send(LobbyFields(Msg("joinRandom"), inLobby ? currentLobby : TypedLobby.Default));
        state = State.Joining;
        return true;
    }

    /// <summary>
    /// becomeInactive is ignored: the leave message carries no such flag, whereas PUN can keep the
    /// player as inactive in the room.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (state != State.Joined)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + state);
            return false;
        }
        LeaveRoomLocally();
        state = State.Leaving;
        Send(Msg("leave"));
        return true;
    }

    // Destroys what PhotonNetwork.Instantiate made and forgets the room.
    static void LeaveRoomLocally()
    {
        foreach (var pair in instantiated)
        {
            if (pair.Key != null)
            {
                UnityEngine.Object.Destroy(pair.Key);
            }
        }
        instantiated.Clear();
        currentRoom = null;
    }

    static bool Ready(string operation)
    {
        if (state == State.ConnectedToMaster)
        {
            return true;
        }
        Debug.LogError(operation + " failed. Client is not on the master server or not yet ready to call operations. State: " + state);
        return false;
    }

    internal static void SendNickName(string nick)
    {
        if (state >= State.Authenticating)
        {
            var msg = Msg("nick");
            msg["nick"] = nick;
            Send(msg);
        }
    }

    // ---------------- RPC ----------------

    internal static void SendRpc(PhotonView view, string method, PhotonTargets target, object[] args)
    {
        if (state != State.Joined)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" is not sent.");
            return;
        }
        if (view.viewID == 0)
        {
            Debug.LogError("Illegal view ID 0 for RPC \"" + method + "\" on " + view.gameObject.name);
            return;
        }
        args = args ?? new object[0];
        string to = null;
        bool local = false, buffered = false;
        switch (target)
        {
            case PhotonTargets.All: local = true; to = "others"; break;
            case PhotonTargets.Others: to = "others"; break;
            case PhotonTargets.MasterClient: if (isMasterClient) { local = true; } else { to = "master"; } break;
            case PhotonTargets.AllBuffered: local = true; to = "others"; buffered = true; break;
            case PhotonTargets.OthersBuffered: to = "others"; buffered = true; break;
            case PhotonTargets.AllViaServer: to = "all"; break;
            case PhotonTargets.AllBufferedViaServer: to = "all"; buffered = true; break;
        }
        if (to != null)
        {
            var msg = Msg("rpc");
            msg["view"] = view.viewID;
            msg["method"] = method;
            msg["args"] = PhotonWire.Encode(args);
            msg["target"] = to;
            msg["buffered"] = buffered;
            Send(msg);
        }
        if (local)
        {
            ExecuteRpc(view, method, args, localPlayer);
        }
    }

    static void ExecuteRpc(PhotonView view, string method, object[] args, PhotonPlayer sender)
    {
        bool found = false;
        foreach (var mb in view.GetComponents<MonoBehaviour>())
        {
            if (mb == null)
            {
                continue;
            }
            MethodInfo m = FindMethod(mb.GetType(), method, args.Length, true);
            if (m == null)
            {
                continue;
            }
            found = true;
            ParameterInfo[] ps = m.GetParameters();
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (i < args.Length)
                {
                    call[i] = Convert(args[i], ps[i].ParameterType);
                }
                else
                {
                    call[i] = new PhotonMessageInfo(sender, serverTime, view);
                }
            }
            Invoke(mb, m, call);
        }
        if (!found)
        {
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + method + "\" marked with the [PunRPC] attribute taking " + args.Length + " arguments.");
        }
    }

    static object Convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value) || !(value is IConvertible) || !typeof(IConvertible).IsAssignableFrom(type))
        {
            return value;
        }
        return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    // ---------------- instantiation ----------------

    /// <summary>Creates PrefabPool[prefabName] here and on the other players of the room (also on those who join later).</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (state != State.Joined)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. State: " + state);
            return null;
        }
        GameObject prefab;
        // Prefabs come only from this dictionary, whereas PUN's default prefab pool loads them
        // from Resources by name.
        if (prefabName == null || !PrefabPool.TryGetValue(prefabName, out prefab) || prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It is not in PhotonNetwork.PrefabPool.");
            return null;
        }
        int count = Math.Max(1, prefab.GetComponentsInChildren<PhotonView>(true).Length);
        var ids = new int[count];
        for (int i = 0; i < count; i++)
        {
            ids[i] = AllocateViewID();
        }
        // The group argument is neither sent nor stored, so interest groups play no part here,
        // unlike in PUN.
        var msg = Msg("inst");
        msg["prefab"] = prefabName;
        msg["ids"] = PhotonWire.Encode(ids.Cast<object>().ToArray());
        msg["args"] = PhotonWire.Encode(new object[] { position, rotation });
        Send(msg);
        return Spawn(prefab, ids, localPlayer, position, rotation);
    }

    static int AllocateViewID()
    {
        for (int n = 0; n < 999; n++)
        {
            lastViewNumber = lastViewNumber % 999 + 1;
            int id = localPlayer.ID * 1000 + lastViewNumber;
            if (PhotonView.Find(id) == null)
            {
                return id;
            }
        }
        throw new InvalidOperationException("Photon: no free view id left for player " + localPlayer.ID);
    }

    static GameObject Spawn(GameObject prefab, int[] ids, PhotonPlayer owner, Vector3 position, Quaternion rotation)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        PhotonView[] templates = prefab.GetComponentsInChildren<PhotonView>(true);
        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < views.Length && i < ids.Length; i++)
        {
            views[i].ownerId = owner.ID;
            views[i].viewID = ids[i];
            // Observed components of the prefab become the clone's components of the same types.
            var observed = new List<Component>();
            if (i < templates.Length)
            {
                foreach (var c in templates[i].ObservedComponents)
                {
                    Component mine = c != null ? views[i].GetComponent(c.GetType()) : null;
                    if (mine != null)
                    {
                        observed.Add(mine);
                    }
                }
            }
            views[i].ObservedComponents = observed;
        }
        instantiated.Add(new KeyValuePair<GameObject, int>(go, owner.ID));
        return go;
    }

    // ---------------- observed views ----------------

    static void SerializeViews()
    {
        float now = Time.realtimeSinceStartup;
        if (currentRoom.PlayerCount < 2 || now < nextSerializeTime)
        {
            return;
        }
        nextSerializeTime = now + 1f / Math.Max(1, sendRateOnSerialize);
        var list = new JsonArray();
        foreach (PhotonView view in PhotonView.All())
        {
            if (!view.isMine || !view.gameObject.activeInHierarchy)
            {
                continue;
            }
            var stream = new PhotonStream(true, null);
            var info = new PhotonMessageInfo(localPlayer, serverTime, view);
            foreach (Component c in view.Observed())
            {
                Serialize(c, stream, info);
            }
            if (stream.Count > 0)
            {
                list.Add(new JsonObject { ["id"] = view.viewID, ["d"] = PhotonWire.Encode(stream.ToArray()) });
            }
        }
        if (list.Count > 0)
        {
            var msg = Msg("ser");
            msg["views"] = list;
            Send(msg);
        }
    }

    static void Serialize(Component c, PhotonStream stream, PhotonMessageInfo info)
    {
        if (c is IPunObservable observable)
        {
            try
            {
                observable.OnPhotonSerializeView(stream, info);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return;
        }
        MethodInfo m = FindMethod(c.GetType(), "OnPhotonSerializeView", 2, false);
        if (m != null)
        {
            Invoke(c, m, new object[] { stream, info });
        }
    }

    // ---------------- main-thread message handling ----------------

    static void OnFrame()
    {
        while (pendingCallbacks.Count > 0)
        {
            Action a = pendingCallbacks[0];
            pendingCallbacks.RemoveAt(0);
            a();
        }
        PhotonWire w = wire;
        JsonObject msg;
        while (w != null && w == wire && w.Inbox.TryDequeue(out msg))
        {
            if (msg["t"] is JsonValue t)
            {
                serverTime = t.GetValue<double>();
            }
            Handle((string)msg["op"], msg);
        }
        if (state == State.Joined)
        {
            SerializeViews();
        }
    }

    static void Handle(string op, JsonObject msg)
    {
        switch (op)
        {
            case "$up":
                state = State.Authenticating;
                var hello = Msg("hello");
                hello["nick"] = localPlayer.NickName;
                hello["version"] = appVersion;
                Send(hello);
                Callback("OnConnectedToPhoton");
                return;
            case "$fail":
                Debug.LogWarning("Photon: cannot connect to the relay: " + (string)msg["error"]);
                Drop();
                // The cause is always ExceptionOnConnect here, whatever the relay reported,
                // whereas PUN passes the cause it met.
                Callback("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                Callback("OnDisconnectedFromPhoton");
                return;
            case "$lost":
                Drop();
                // Every lost connection is reported as DisconnectByServerLogic, a fixed value,
                // whereas PUN passes the actual cause, such as a timeout.
                Callback("OnConnectionFail", DisconnectCause.DisconnectByServerLogic);
                Callback("OnDisconnectedFromPhoton");
                return;
            case "welcome":
                localPlayer.ID = (int)msg["id"];
                lastViewNumber = 0;
                BackToMaster(false);
                return;
            case "stats":
                statPlayers = (int)msg["players"];
                statInRooms = (int)msg["inRooms"];
                statRooms = (int)msg["rooms"];
                return;
            case "lobby":
                inLobby = true;
                Callback("OnJoinedLobby");
                return;
            case "rooms":
                roomList = ((JsonArray)msg["rooms"]).Select(r => new RoomInfo((string)r["name"], (int)r["count"],
                    (int)r["max"], (bool)r["open"], (bool)r["visible"])).ToArray();
                Callback("OnReceivedRoomListUpdate");
                return;
            case "joined":
                Joined(msg);
                return;
            case "failed":
                state = State.ConnectedToMaster;
                inLobby = (bool)msg["inLobby"];
                var codeAndMsg = new object[] { (short)(int)msg["code"], (string)msg["msg"] };
                string kind = (string)msg["kind"];
                Callback(kind == "create" ? "OnPhotonCreateRoomFailed" : kind == "random" ? "OnPhotonRandomJoinFailed" : "OnPhotonJoinRoomFailed", (object)codeAndMsg);
                return;
            case "left":
                BackToMaster(true);
                return;
        }
        if (state != State.Joined)
        {
            return; // room events that arrive after leaving
        }
        switch (op)
        {
            case "playerJoined":
                var newPlayer = new PhotonPlayer((int)msg["id"], (string)msg["nick"], false);
                currentRoom.players.Add(newPlayer);
                Callback("OnPhotonPlayerConnected", newPlayer);
                break;
            case "playerLeft":
                PlayerLeft((int)msg["id"], (int)msg["master"]);
                break;
            case "nick":
                var named = currentRoom.Find((int)msg["id"]);
                if (named != null)
                {
                    named.SetNickFromServer((string)msg["nick"]);
                }
                break;
            case "rpc":
                var view = PhotonView.Find((int)msg["view"]);
                if (view == null)
                {
                    Debug.LogWarning("Received RPC \"" + (string)msg["method"] + "\" for view ID " + (int)msg["view"] + " but this view does not exist here.");
                    break;
                }
                ExecuteRpc(view, (string)msg["method"], PhotonWire.Decode(msg["args"]), Sender(msg));
                break;
            case "inst":
                RemoteInstantiate(msg);
                break;
            case "ser":
                foreach (JsonNode entry in (JsonArray)msg["views"])
                {
                    var target = PhotonView.Find((int)entry["id"]);
                    if (target == null || target.isMine)
                    {
                        continue;
                    }
                    var stream = new PhotonStream(false, PhotonWire.Decode(entry["d"]));
                    var info = new PhotonMessageInfo(Sender(msg), serverTime, target);
                    foreach (Component c in target.Observed())
                    {
                        Serialize(c, stream, info);
                    }
                }
                break;
        }
    }

    // After the welcome, and after leaving a room: on the master server again.
    static void BackToMaster(bool leftRoom)
    {
        state = State.ConnectedToMaster;
        inLobby = false;
        if (leftRoom)
        {
            Callback("OnLeftRoom");
            if (state != State.ConnectedToMaster)
            {
                return; // a callback already moved on
            }
        }
        // PUN classic defaults autoJoinLobby to true and then joins the lobby here instead of
        // calling OnConnectedToMaster; this stub starts with it false.
        if (autoJoinLobby)
        {
            JoinLobby(currentLobby);
        }
        else
        {
            Callback("OnConnectedToMaster");
        }
    }

    static void Joined(JsonObject msg)
    {
        state = State.Joined;
        inLobby = false;
        roomList = new RoomInfo[0];
        currentRoom = new Room((string)msg["room"], (int)msg["max"], (bool)msg["open"], (bool)msg["visible"]);
        currentRoom.masterId = (int)msg["master"];
        foreach (JsonNode p in (JsonArray)msg["players"])
        {
            int id = (int)p["id"];
            currentRoom.players.Add(id == localPlayer.ID ? localPlayer : new PhotonPlayer(id, (string)p["nick"], false));
        }
        if ((bool)msg["created"])
        {
            Callback("OnCreatedRoom");
        }
        if (state == State.Joined)
        {
            Callback("OnJoinedRoom");
        }
    }

    static void PlayerLeft(int id, int master)
    {
        PhotonPlayer gone = currentRoom.Find(id);
        if (gone == null)
        {
            return;
        }
        currentRoom.players.Remove(gone);
        for (int i = instantiated.Count - 1; i >= 0; i--)
        {
            if (instantiated[i].Value == id)
            {
                if (instantiated[i].Key != null)
                {
                    UnityEngine.Object.Destroy(instantiated[i].Key);
                }
                instantiated.RemoveAt(i);
            }
        }
        bool switched = currentRoom.masterId != master;
        currentRoom.masterId = master;
        Callback("OnPhotonPlayerDisconnected", gone);
        if (switched && room != null)
        {
            Callback("OnMasterClientSwitched", currentRoom.Find(master));
        }
    }

    static void RemoteInstantiate(JsonObject msg)
    {
        string name = (string)msg["prefab"];
        GameObject prefab;
        if (!PrefabPool.TryGetValue(name, out prefab) || prefab == null)
        {
            Debug.LogError("Photon: cannot instantiate \"" + name + "\" for another player: it is not in PhotonNetwork.PrefabPool.");
            return;
        }
        int[] ids = PhotonWire.Decode(msg["ids"]).Select(o => (int)o).ToArray();
        object[] args = PhotonWire.Decode(msg["args"]);
        Spawn(prefab, ids, Sender(msg), (Vector3)args[0], (Quaternion)args[1]);
    }

    static PhotonPlayer Sender(JsonObject msg)
    {
        int from = (int)msg["from"];
        return (currentRoom != null ? currentRoom.Find(from) : null) ?? new PhotonPlayer(from, "", false);
    }

    // ---------------- plumbing ----------------

    static JsonObject Msg(string op)
    {
        return new JsonObject { ["op"] = op };
    }

    static JsonObject LobbyFields(JsonObject msg, TypedLobby typedLobby)
    {
        msg["lobby"] = typedLobby.Name ?? "";
        msg["ltype"] = (int)typedLobby.Type;
        return msg;
    }

    static JsonObject RoomFields(JsonObject msg, string roomName, RoomOptions options, TypedLobby typedLobby)
    {
        options = options ?? new RoomOptions();
        msg["room"] = roomName;
        msg["max"] = (int)options.MaxPlayers;
        msg["open"] = options.IsOpen;
        msg["visible"] = options.IsVisible;
        return LobbyFields(msg, typedLobby ?? (inLobby ? currentLobby : TypedLobby.Default));
    }

    static void Send(JsonObject msg)
    {
        if (wire != null)
        {
            wire.Send(msg);
        }
    }

    /// <summary>Calls the named method on every MonoBehaviour of every active GameObject, as PUN's callbacks go.</summary>
    static void Callback(string name, params object[] args)
    {
        foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (mb == null || !mb.gameObject.activeInHierarchy)
            {
                continue;
            }
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length, false);
            if (m != null)
            {
                Invoke(mb, m, m.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    // A method by name, public or not, declared on the type or a base type: with argCount parameters, or with
    // one more PhotonMessageInfo (RPCs), or none (callbacks). RPCs must carry [PunRPC].
    static MethodInfo FindMethod(Type type, string name, int argCount, bool rpc)
    {
        string key = type.FullName + "|" + name + "|" + argCount + "|" + rpc;
        MethodInfo found;
        if (methodCache.TryGetValue(key, out found))
        {
            return found;
        }
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null && found == null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != name || (rpc && m.GetCustomAttribute<PunRPC>() == null))
                {
                    continue;
                }
                ParameterInfo[] ps = m.GetParameters();
                bool fits = ps.Length == argCount
                    || (rpc && ps.Length == argCount + 1 && ps[argCount].ParameterType == typeof(PhotonMessageInfo))
                    || (!rpc && ps.Length == 0);
                if (fits)
                {
                    found = m;
                    break;
                }
            }
        }
        methodCache[key] = found;
        return found;
    }

    static void Invoke(object target, MethodInfo m, object[] args)
    {
        try
        {
            m.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e);
        }
        catch (ArgumentException e)
        {
            Debug.LogException(e);
        }
    }
}
