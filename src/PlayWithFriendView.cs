/*
 * Lets the player create a two-player room named by a random three-digit code, or go to the keypad
 * to join one. Create locks the three buttons and sets photonDoingSomething, which also blocks the
 * back key in Update. The create and join failure callbacks unlock them. Photon raises
 * OnJoinedRoom after a successful create; this view then flags the waiting view to show the room
 * name and presents it. OnPresented rejoins the custom lobby and resets the buttons and the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon;

public class PlayWithFriendView : PunBehaviour, IView
{
    [SerializeField]
    private string viewID = "PlayWithFriendView";
    [SerializeField]
    private bool isInitialView = true;
    [SerializeField]
    private bool isPresented = false;

    public Animation m_Animation;

    public Button buttonCreate;
    public Button buttonJoin;
    public Button buttonBack;

    private bool photonDoingSomething = false;
    public WaitingForGameView waitingForGameView;

    public GameObject locationSelect;

    #region IView
    public string ViewID
    {
        get
        {
            return viewID;
        }
    }

    public bool IsPresented
    {
        get
        {
            return isPresented;
        }
    }
    public bool IsInitialView
    {
        get
        {
            return isInitialView;
        }
    }
    public void Present()
    {
        if (IsPresented == false)
        {
            m_Animation.Play("ViewPresent");
        }
        
        locationSelect.SetActive(false);
    }

    public void Close()
    {
        if (IsPresented == true)
        {
            m_Animation.Play("ViewClose");
        }

        isPresented = false;
    }

    public void OnPresented()
    {
        isPresented = true;

        PhotonNetwork.JoinLobby(PhotonManager.CustomLobby());

        buttonCreate.interactable = true;
        buttonJoin.interactable = true;
        buttonBack.interactable = true;

        photonDoingSomething = false;
    }

    public void OnPresent()
    {
        this.gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        this.gameObject.SetActive(false);
    }

    #endregion

    public void Init()
    {
    }

    #region UI Buttons

    public void Join()
    {
        Singleton<ViewsManager>.Instance.PresentView("PlayWithFriendKeyboardView");
    }

    public void Create()
    {
        string digits = "0123456789";
        string roomCode = string.Empty;

        // Random.Range with int bounds excludes the upper bound, so each digit is 0 to 9. The code
        // stays a string, so 042 keeps its leading zero, which gives 1000 possible codes.
        for (int i = 0; i < 3; i++)
        {
            char digit = digits[Random.Range(0, digits.Length)];
            roomCode += digit.ToString();
        }

        var roomOps = new RoomOptions();
        // MaxPlayers 2 lets exactly one other player join with the code.
        roomOps.MaxPlayers = 2;
        roomOps.IsVisible = true;

        PhotonNetwork.CreateRoom(roomCode, roomOps, PhotonManager.CustomLobby());

        buttonCreate.interactable = false;
        buttonJoin.interactable = false;
        buttonBack.interactable = false;

        photonDoingSomething = true;
    }

    #endregion

    #region Photon Callbacks
    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        // Only the visible view re-enables its buttons. Other views that receive the same callback
        // are left to their own handlers.
        if (IsPresented == false) return;

        buttonCreate.interactable = true;
        buttonJoin.interactable = true;
        buttonBack.interactable = true;

        photonDoingSomething = false;
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        if (IsPresented == false) return;

        buttonCreate.interactable = true;
        buttonJoin.interactable = true;
        buttonBack.interactable = true;

        photonDoingSomething = false;
    }

    public override void OnJoinedRoom()
    {
        if (IsPresented == false) return;

        Debug.Log("RoomsListView: OnJoinedRoom");

        // The flag is set before PresentView, so the waiting view already has it when it is
        // presented.
        waitingForGameView.showRoomName = true;

        buttonCreate.interactable = false;
        buttonJoin.interactable = false;
        buttonBack.interactable = false;

        Singleton<ViewsManager>.Instance.PresentView("WaitingForGameView");
    }

    public override void OnCreatedRoom()
    {

    }

    #endregion

    public void Back()
    {
        Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
    }

    #region Android Back Button

    void Update()
    {
        if (IsPresented == true)
        {
            // While a create request is pending, the back key is ignored, so the view cannot be
            // left before Photon answers.
            if (photonDoingSomething == false)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    if (Singleton<GlobalContainer>.Instance.shopViewIsPresented == true)
                    {
                        return;
                    }

                    Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
                }
            }
        }
    }

    #endregion
}
