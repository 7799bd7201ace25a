/*
 * Lists friend-game rooms from the custom lobby and lets the player create or join one.
 * OnPresented joins the custom lobby, and OnJoinedLobby asks for that lobby's room list. While the
 * view is shown, each list update rebuilds the items through LoadRooms, and joining any room moves
 * on to the waiting view.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomsListView : Photon.PunBehaviour, IView
{
    [SerializeField]
    private string viewID = "RoomsListView";
    [SerializeField]
    private bool isInitialView = true;
    [SerializeField]
    private bool isPresented = false;

    public Animation m_Animation;
    public GameObject m_uiRoomListItem;
    public RectTransform m_roomListContainer;

    public string ViewID { get { return viewID; } }

    public bool IsPresented { get { return isPresented; } }

    public bool IsInitialView { get { return isInitialView; } }

    public void Present()
    {
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");   
        }
    }

    public void Close()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }
        isPresented = false;
    }

    public void OnPresented()
    {
        isPresented = true;
        PhotonNetwork.JoinLobby(PhotonManager.CustomLobby());
    }

    public void OnPresent()
    {
        gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        gameObject.SetActive(false);
    }

    public void LoadRooms()
    {
        int childCount = m_roomListContainer.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay
            // valid while the old items are removed.
            Destroy(m_roomListContainer.GetChild(i).gameObject);
        }

        RoomInfo[] rooms = PhotonNetwork.GetRoomList();
        Debug.Log("Rooms: "+ rooms.Length);
        foreach (RoomInfo roomInfo in rooms)
        {
            // Only rooms holding exactly one player get an item; empty and full rooms are skipped.
            if (roomInfo.PlayerCount == 1)
            {
                GameObject roomListItem = Instantiate(m_uiRoomListItem, m_roomListContainer);
                roomListItem.GetComponent<UIRoomListItem_001>().RoomName = roomInfo.Name;
            }
        }
    }

    public override void OnReceivedRoomListUpdate()
    {
        if (IsPresented)
        {
            LoadRooms();
        }
    }

    public void CreateRoom()
    {
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.MaxPlayers = 2;
        roomOptions.IsVisible = true;
        // The room is named after the user, so creating it fails on the Photon side if a room with
        // that name already exists.
        PhotonNetwork.CreateRoom(Singleton<APIManager>.Instance.GetUserName(), roomOptions, PhotonManager.CustomLobby());
    }

    public override void OnJoinedRoom()
    {
        if (!IsPresented)
        {
            return;
        }
        Debug.Log("RoomsListView: OnJoinedRoom");
        Singleton<ViewsManager>.Instance.PresentView("WaitingForGameView");
    }

    public override void OnJoinedLobby()
    {
        // Asks for the custom lobby's room list with an empty filter; the result arrives through
        // OnReceivedRoomListUpdate.
        PhotonNetwork.GetCustomRoomList(PhotonManager.CustomLobby(),string.Empty);
    }

    public void Back()
    {
        Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
    }

    private void Update()
    {
        if (IsPresented)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
            }
        }
    }
    public void Init()
    {
    }
}
