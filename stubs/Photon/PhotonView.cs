// Stand-in for the Photon PUN classic client's PhotonView: a network id for a GameObject, its owner, the
// components whose state streams to the other players, and RPCs by method name.
// Scene views get fixed ids from the start (the same in every game); PhotonNetwork.Instantiate gives ids
// per player (player id * 1000 + n) and sets the owner.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

    int id;

    /// <summary>Player id of the owner; 0 for a scene view, which the master client controls.</summary>
    public int ownerId;

    /// <summary>Components whose OnPhotonSerializeView streams; empty means every IPunObservable on this object.</summary>
    public List<Component> ObservedComponents = new List<Component>();

    public int viewID
    {
        get { return id; }
        set
        {
            if (id != 0 && views.TryGetValue(id, out PhotonView old) && ReferenceEquals(old, this))
            {
                views.Remove(id);
            }
            id = value;
            if (id != 0)
            {
                views[id] = this;
            }
        }
    }

    public bool isSceneView { get { return ownerId == 0; } }

    public PhotonPlayer owner
    {
        get
        {
            Room room = PhotonNetwork.room;
            if (room == null)
            {
                return isSceneView || ownerId == PhotonNetwork.player.ID ? PhotonNetwork.player : null;
            }
            return room.Find(isSceneView ? room.masterId : ownerId);
        }
    }

    public bool isMine
    {
        get
        {
            return (ownerId != 0 && ownerId == PhotonNetwork.player.ID) || (isSceneView && PhotonNetwork.isMasterClient);
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.SendRpc(this, methodName, target, parameters);
    }

    internal static PhotonView Find(int viewID)
    {
        if (views.TryGetValue(viewID, out PhotonView view) && view != null)
        {
            return view;
        }
        views.Remove(viewID);
        return null;
    }

    internal static void Forget()
    {
        views.Clear();
    }

    internal static List<PhotonView> All()
    {
        var list = new List<PhotonView>();
        foreach (var pair in views)
        {
            if (pair.Value != null)
            {
                list.Add(pair.Value);
            }
        }
        return list;
    }

    // The components that stream: the listed ones, else every IPunObservable on this object.
    internal List<Component> Observed()
    {
        var list = new List<Component>();
        foreach (var c in ObservedComponents)
        {
            if (c != null)
            {
                list.Add(c);
            }
        }
        if (list.Count == 0)
        {
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                if (mb is IPunObservable)
                {
                    list.Add(mb);
                }
            }
        }
        return list;
    }

    public override string ToString()
    {
        return string.Format("View ({0}) {1} (owner {2})", id, gameObject != null ? gameObject.name : "null", ownerId);
    }
}
