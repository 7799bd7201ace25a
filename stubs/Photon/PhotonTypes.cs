// Stand-in for the small types of the Photon PUN classic client (global namespace): enums, lobby and room
// descriptions, players, the RPC attribute, the observed-view stream and its message info.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Fewer causes than PUN classic's DisconnectCause declares.
/// </summary>
public enum DisconnectCause
{
    ExceptionOnConnect,
    Exception,
    DisconnectByServerTimeout,
    DisconnectByServerLogic,
    DisconnectByClientTimeout,
    InternalReceiveException,
}

public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3,
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer,
}

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();

    public string Name;
    public LobbyType Type;

    public TypedLobby()
    {
        Name = string.Empty;
        Type = LobbyType.Default;
    }

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }

    public override string ToString()
    {
        return string.Format("lobby '{0}'[{1}]", Name, Type);
    }
}

public class RoomOptions
{
    /// <summary>
    /// PUN classic's RoomOptions also carries further settings, such as custom room properties,
    /// that this stub lacks.
    /// </summary>
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
}

/// <summary>A room as listed in a lobby.</summary>
public class RoomInfo
{
    protected string name;
    protected int playerCount;
    protected int maxPlayers;
    protected bool isOpen = true;
    protected bool isVisible = true;

    internal RoomInfo(string name, int playerCount, int maxPlayers, bool isOpen, bool isVisible)
    {
        this.name = name;
        this.playerCount = playerCount;
        this.maxPlayers = maxPlayers;
        this.isOpen = isOpen;
        this.isVisible = isVisible;
    }

    public string Name { get { return name; } }
    public virtual int PlayerCount { get { return playerCount; } }
    public int MaxPlayers { get { return maxPlayers; } }
    public bool IsOpen { get { return isOpen; } }
    public bool IsVisible { get { return isVisible; } }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1}/{2} open:{3} visible:{4}", name, PlayerCount, maxPlayers, isOpen, isVisible);
    }
}

/// <summary>The room this client is inside.</summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId;

    internal Room(string name, int maxPlayers, bool isOpen, bool isVisible)
        : base(name, 0, maxPlayers, isOpen, isVisible)
    {
    }

    public override int PlayerCount { get { return players.Count; } }

    internal PhotonPlayer Find(int id)
    {
        return players.FirstOrDefault(p => p.ID == id);
    }
}

public class PhotonPlayer
{
    string nickName = string.Empty;

    internal PhotonPlayer(int id, string nickName, bool isLocal)
    {
        ID = id;
        this.nickName = nickName ?? string.Empty;
        IsLocal = isLocal;
    }

    public int ID { get; internal set; }
    internal bool IsLocal { get; private set; }

    public string NickName
    {
        get { return nickName; }
        // This stub lets any player's name change and turns null into empty, while PUN classic
        // only logs a warning when a remote player's NickName is set.
        set
        {
            nickName = value ?? string.Empty;
            if (IsLocal)
            {
                PhotonNetwork.SendNickName(nickName);
            }
        }
    }

    internal void SetNickFromServer(string nick)
    {
        nickName = nick ?? string.Empty;
    }

    public override string ToString()
    {
        return string.Format("#{0:00} '{1}'", ID, nickName);
    }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }

    public override string ToString()
    {
        return string.Format("[PhotonMessageInfo: Sender='{0}' Senttime={1}]", sender, timestamp);
    }
}

/// <summary>The values of one observed view: written by the owner, read in the same order by the others.</summary>
public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int readPos;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    /// <summary>
    /// PUN classic's stream also offers isReading, PeekNext and Serialize, which this stub lacks.
    /// </summary>
    public bool isWriting { get { return write; } }
    internal int Count { get { return data.Count; } }

    public void SendNext(object obj)
    {
        if (!write)
        {
            UnityEngine.Debug.LogError("Error: you cannot write/send to a stream that is in reading mode");
            return;
        }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write)
        {
            UnityEngine.Debug.LogError("Error: you cannot read this stream for you are writing it");
            return null;
        }
        return readPos < data.Count ? data[readPos++] : null;
    }

    internal object[] ToArray()
    {
        return data.ToArray();
    }
}
