/*
 * Menu view that starts an online match against a random opponent or with a friend, by
 * reconnecting to Photon and then handing off to other views. Random, Invite and Join each cancel
 * any pending connection, show the shared Photon waiting overlay and start waitingForPhoton. That
 * coroutine disconnects, connects to the master server and joins a lobby, then runs a callback for
 * the chosen mode. Invite's callback creates a two-player room under a random code, and
 * OnJoinedRoom moves on to the waiting view only for that room. The Photon callbacks and Join do
 * nothing until OnPresented has set isPresented.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using EasyMobile;
using UnityEngine.SocialPlatforms;
using UnityEngine.EventSystems;

public class RandomOrFriendView : Photon.PunBehaviour, IView
{
    [SerializeField]
    private string viewID = "RandomOrFriendView";
    [SerializeField]
    private bool isInitialView = true;
    [SerializeField]
    private bool isPresented = false;

    public Animation m_Animation;
    /// <summary>
    /// Code of the room this view last created in Invite; OnJoinedRoom compares against it to tell
    /// its own room from any other.
    /// </summary>
    private string roomName;
    public WaitingForGameView waitingForGameView;
    public Button btnClose;
    public BackPressedByUser onBackPressed;
    public NoInternetView noInternetView;
    public LocationSelectView2 locationSelectView;
    public GameObject gameModeRandomImage;
    public GameObject gameModeInviteImage;
    public GameObject playButton;
    public GameObject inviteButton;

    public Animator acceptInviteView;

    public StartScreenView startScreenView;

    public Animator tutorialPlayButton;

    /// <summary>
    /// Handle of the connection sequence in flight. Random, Invite and Join stop it and disconnect
    /// before starting a new one, so two sequences from this view do not run at once.
    /// </summary>
    public Coroutine waitingForPhotonCoroutine;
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
        // The flag and the linked panels are reset whether or not the close animation played.
        isPresented = false;
        locationSelectView.IsShow = false;

        acceptInviteView.SetBool("show", false);
    }

    public void OnPresented()
    {
        isPresented = true;
        // Turns closing back on, which Invite turns off while its room is being created.
        btnClose.interactable = true;
        startScreenView.tutorial_03.Show();
    }

    public void OnPresent()
    {
        gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        gameObject.SetActive(false);
    }
    public void TutorialPlayButton(bool play)
    {
        tutorialPlayButton.SetBool("loop", play);
    }
    void Start()
    {
        TutorialPlayButton(true);
    }
    void Update()
    {
        if (IsPresented)
        {
            // GetKeyDown is true only on the frame the key goes down, so one press fires the back
            // action once.
            if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<GlobalContainer>.Instance.shopViewIsPresented)
            {
                onBackPressed.Invoke();
                Singleton<ViewsManager>.Instance.PresentView("StartScreenView");
            }

            // While this view is shown, any room the client is in is left, checked every frame.
            if(PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }
        }
    }
    public void Random()
    {
        Singleton<UserTasksManager>.Instance.GameModeRandom();
        // Random mode lets the bot initialize; Invite and Join set this to false.
        PhotonSingleton<CatchManager>.Instance.botBehaviour.AllowInitialization = true;
        // Abandon a sequence still in progress and drop the connection, so the new sequence starts
        // from a disconnected state.
        if (waitingForPhotonCoroutine != null)
        {
            StopCoroutine(waitingForPhotonCoroutine);
            waitingForPhotonCoroutine = null;
            PhotonNetwork.Disconnect();
        }

        PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show",true);

        waitingForPhotonCoroutine = StartCoroutine(waitingForPhoton(TypedLobby.Default, delegate
            {
                Singleton<ViewsManager>.Instance.PresentView("WaitingForGameView");
            }
        ));
    }

    /// <summary>
    /// Steps run in strict order, each polled once per frame: wait until fully disconnected,
    /// connect to the master server, wait for connectedAndReady, join the given lobby, wait for
    /// insideLobby, then hide the overlay and run callback. Disconnecting first makes every mode
    /// start from a fresh connection; a step that never completes leaves the coroutine waiting and
    /// the overlay shown.
    /// </summary>
    private IEnumerator waitingForPhoton(TypedLobby typedLobby, UnityEngine.Events.UnityAction callback)
    {
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }

        while (PhotonNetwork.connected)
        {
            yield return null;
        }

        PhotonSingleton<PhotonManager>.Instance.ConnectToMasterServer();
        while (!PhotonNetwork.connectedAndReady)
        {
            yield return null;
        }

        PhotonNetwork.JoinLobby(typedLobby);
        while (!PhotonNetwork.insideLobby)
        {
            yield return null;
        }

        PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", false);
        callback.Invoke();
    }
    
    public void WithFriend()
    {
        Singleton<UserTasksManager>.Instance.GameModeFriend();
        Singleton<ViewsManager>.Instance.PresentView("PlayWithFriendView");
    }
 
    public void Invite()
    {
        Singleton<UserTasksManager>.Instance.GameModeFriend();
        PhotonSingleton<CatchManager>.Instance.botBehaviour.AllowInitialization = false;
        if(waitingForPhotonCoroutine != null)
        {
            StopCoroutine(waitingForPhotonCoroutine);
            waitingForPhotonCoroutine = null;
            PhotonNetwork.Disconnect();
        }

        PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", true);

        waitingForPhotonCoroutine = StartCoroutine(waitingForPhoton(PhotonManager.CustomLobby(), delegate
            {
                // Builds a three-character code from these digits. The int overload of
                // Random.Range excludes its upper bound, so each pick is 0 to 9; for example,
                // picks 4, 0 and 7 give "407", one of 1000 possible codes.
                string digits = "0123456789";

                roomName = string.Empty;
                for (int i = 0; i < 3; i++)
                { 
                    roomName += digits[UnityEngine.Random.Range(0, digits.Length)];
                }
                RoomOptions roomOptions = new RoomOptions();
                roomOptions.MaxPlayers = 2;
                roomOptions.IsVisible = true;

                // Closing is blocked while the room is being created. OnPresented,
                // OnPhotonCreateRoomFailed and OnPhotonJoinRoomFailed turn it back on, for example
                // when the code is already taken.
                btnClose.interactable = false;
                PhotonNetwork.CreateRoom(roomName, roomOptions, PhotonManager.CustomLobby());
            }
        ));
    }

    public override void OnJoinedRoom()
    {
        if (!IsPresented)
        {
            return;
        }
        // Only the room created by Invite matches; in that case the waiting view is told to
        // display the room name.
        if (roomName == PhotonNetwork.room.Name)
        {
            waitingForGameView.showRoomName = true;
            Singleton<ViewsManager>.Instance.PresentView("WaitingForGameView");
        }
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        if (!IsPresented)
        {
            return;
        }
        btnClose.interactable = true;
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        if (!IsPresented)
        {
            return;
        }
        btnClose.interactable = true;
    }
    public void Join()
    {
        // Goes through the default lobby and then presents PlayWithFriendKeyboardView. roomName is
        // not set on this path, so OnJoinedRoom ignores any room joined afterwards unless its name
        // equals a code left over from an earlier Invite.
        if (!IsPresented)
        {
            return;
        }
        Singleton<UserTasksManager>.Instance.GameModeFriend();
        PhotonSingleton<CatchManager>.Instance.botBehaviour.AllowInitialization = false;
        if (waitingForPhotonCoroutine != null)
        {
            StopCoroutine(waitingForPhotonCoroutine);
            waitingForPhotonCoroutine = null;
            PhotonNetwork.Disconnect();
        }
        waitingForPhotonCoroutine = StartCoroutine(waitingForPhoton(TypedLobby.Default, delegate
            {
                Singleton<ViewsManager>.Instance.PresentView("PlayWithFriendKeyboardView");
            }
        ));

        PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", true);
    }
    public void Back()
    {
        Singleton<ViewsManager>.Instance.PresentView("StartScreenView");
    }
    public void Init()
    {
    }

    public override void OnJoinedLobby()
    {
    }
}
