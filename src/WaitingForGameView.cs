using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Lobby screen before a match. The friend views present it inside their room; the random mode
/// presents it in the lobby, and it joins a random room or creates one. When a second player is
/// in the room, or the bot comes in after its wait, StartTimer counts down and the match starts
/// in CatchView on the master's location.
/// </summary>
public class WaitingForGameView : Photon.PunBehaviour, IView
{
    [SerializeField]
    private string viewID = "WaitingForGameView";
    [SerializeField]
    private bool isInitialView = false;
    [SerializeField]
    private bool isPresented = false;

    public Animation m_Animation;

    public float timer;
    public float netTimer;
    public bool showRoomName;

    public RawImage m_enemyAvatar;
    public NickNameField _enemyText;

    public TextMeshProUGUI roomNameText;
    public TextMeshProUGUI timerText;

    private const float countdownTime = 3f;

    private bool randomMode;
    private bool counting;
    private bool scenarioSet;
    private string requestedEnemyId = string.Empty;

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
        showRoomName = false;
        counting = false;
    }

    public void OnPresented()
    {
        isPresented = true;

        timer = countdownTime;
        netTimer = countdownTime;
        counting = false;
        requestedEnemyId = string.Empty;

        _enemyText.SetText(string.Empty);
        m_enemyAvatar.texture = null;

        CatchManager catchManager = PhotonSingleton<CatchManager>.Instance;

        // Values streamed in an earlier match are dropped while nobody else is in the room.
        if (PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount < 2)
        {
            catchManager.netLocation = string.Empty;
            catchManager.netEnemyId = string.Empty;
        }

        // The random mode comes here from the lobby; the friend views are already in their room.
        randomMode = PhotonNetwork.room == null;
        if (randomMode)
        {
            BotBehaviour botBehaviour = catchManager.botBehaviour;
            botBehaviour.waitTimer = 0f;
            botBehaviour.waitFinish = Random.Range(botBehaviour.timeToWait.x, botBehaviour.timeToWait.y);

            PhotonNetwork.JoinRandomRoom();
        }
    }

    public void OnPresent()
    {
        gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        gameObject.SetActive(false);
    }

    public void Init()
    {
    }

    /// <summary>
    /// Starts the countdown before the round; BotBehaviour.Initialize calls it for a bot match.
    /// </summary>
    public void StartTimer()
    {
        timer = countdownTime;
        counting = true;
        scenarioSet = false;
    }

    public void Back()
    {
        counting = false;

        BotBehaviour botBehaviour = PhotonSingleton<CatchManager>.Instance.botBehaviour;
        if (botBehaviour.isInitialized)
        {
            botBehaviour.Stop();
        }

        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }

        Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
    }

    private void Update()
    {
        if (!isPresented)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<GlobalContainer>.Instance.shopViewIsPresented)
        {
            Back();
            return;
        }

        CatchManager catchManager = PhotonSingleton<CatchManager>.Instance;
        BotBehaviour botBehaviour = catchManager.botBehaviour;
        Room room = PhotonNetwork.room;
        bool twoPlayers = room != null && room.PlayerCount >= 2;

        roomNameText.gameObject.SetActive(showRoomName && room != null);
        if (showRoomName && room != null)
        {
            roomNameText.text = room.Name;
        }

        if (twoPlayers && !botBehaviour.isInitialized)
        {
            RequestEnemyInfo(catchManager.netEnemyId);
        }

        if (!counting)
        {
            if (twoPlayers)
            {
                StartTimer();
            }
            else if (randomMode && botBehaviour.AllowInitialization && !botBehaviour.isInitialized)
            {
                botBehaviour.waitTimer += Time.deltaTime;
                if (botBehaviour.waitTimer >= botBehaviour.waitFinish)
                {
                    botBehaviour.Initialize();
                }
            }
        }
        else if (!botBehaviour.isInitialized && !twoPlayers)
        {
            // The other player left before the round began.
            counting = false;
            timer = countdownTime;
            if (room == null)
            {
                Back();
                return;
            }
        }

        timerText.gameObject.SetActive(counting);
        if (!counting)
        {
            return;
        }

        bool follower = room != null && !PhotonNetwork.isMasterClient;
        if (follower)
        {
            timer = netTimer;

            // The follower sets the master's scenario early, so the master's first respawn, sent
            // when its round starts, finds the same placers here.
            if (!scenarioSet && !string.IsNullOrEmpty(catchManager.netLocation))
            {
                catchManager.catchView.SetCatchScenario(catchManager.netLocation);
                scenarioSet = true;
            }
        }
        else
        {
            timer -= Time.deltaTime;
        }

        timerText.text = Mathf.CeilToInt(Mathf.Max(timer, 0f)).ToString();

        // A view change asked for during a view animation would be dropped, so it waits.
        if (timer <= 0f && !Singleton<ViewsManager>.Instance.IsPlaying())
        {
            counting = false;
            if (!scenarioSet)
            {
                catchManager.catchView.SetCatchScenario(catchManager.currentLocation);
            }
            Singleton<ViewsManager>.Instance.PresentView("CatchView");
        }
    }

    /// <summary>
    /// Shows the other player's name and avatar once their id has come with their stream.
    /// </summary>
    private void RequestEnemyInfo(string enemyId)
    {
        if (string.IsNullOrEmpty(enemyId) || enemyId == requestedEnemyId)
        {
            return;
        }
        requestedEnemyId = enemyId;

        Singleton<APIManager>.Instance.GetUserInfo(enemyId, response =>
        {
            if (response == null || response.userInfo == null)
            {
                // Asked again on the next frame.
                requestedEnemyId = string.Empty;
                return;
            }

            PhotonSingleton<PhotonManager>.Instance.lastEnemyName = response.userInfo.nickName;
            _enemyText.SetText(response.userInfo.nickName);

            Texture2D[] avatars = Singleton<APIManager>.Instance.intAvatars;
            int avatarIdx = Mathf.Clamp(response.userInfo.avatar - 1, 0, avatars.Length - 1);
            if (avatars[avatarIdx] != null)
            {
                m_enemyAvatar.texture = avatars[avatarIdx];
            }
        });
    }

    /// <summary>
    /// No open room to join: a new one is created, named by the server, for the next player.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        if (!isPresented || !randomMode || PhotonSingleton<CatchManager>.Instance.botBehaviour.isInitialized)
        {
            return;
        }

        RoomOptions roomOptions = new RoomOptions();
        roomOptions.MaxPlayers = 2;
        roomOptions.IsVisible = true;
        PhotonNetwork.CreateRoom(null, roomOptions, TypedLobby.Default);
    }
}
