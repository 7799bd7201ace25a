/*
 * Drives the main menu screen as an IView: ViewsManager calls Init, Present and Close on it, and
 * OnPresented resets menu state, starts sign-in, music and the bot, shows tutorial hints and
 * disconnects from Photon. After presentation a coroutine waits for a game-services user or a
 * login failure, then loads user info from the API. An unknown user is registered, and the loaded
 * info decides whether a time-limited invite offer appears. Button handlers route to training,
 * random-opponent or friend-invite flows, and the task buttons choose among them by the task's
 * event_type. While presented, Update leaves any Photon room and handles Escape;
 * locationSelectMode is shared between SetupLocationSelectView, Back, Close and that Escape
 * handling.
 */
using System;
using System.Collections;
using System.Globalization;
using EasyMobile;
using P7.CanvasFlow;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class StartScreenView : MonoBehaviour, IView {

    /// <summary>
    /// ViewsManager.PresentView and GetView compare this ID with the requested one to find this
    /// view.
    /// </summary>
    [SerializeField] string viewID = "StartScreenView";

    /// <summary>
    /// Becomes true only in OnPresented and false only in Close. Present skips the present
    /// animation while it is true, and Update does nothing while it is false.
    /// </summary>
    [SerializeField] bool isPresented = false;
    /// <summary>
    /// ViewsManager.Init presents the first view in its list whose flag is true.
    /// </summary>
    [SerializeField] bool isInitialView = true;

    [Space]
    public string selectedGameMode = string.Empty;

    public string ViewID => viewID;

    public bool IsPresented => isPresented;

    public bool IsInitialView => isInitialView;

    public Animation m_Animation;
    public Image[] locationBackgroundImages;
    /// <summary>
    /// Present assigns layerMaskNothing to the CatchManager camera's cullingMask, so that camera
    /// renders no layers while the menu is up.
    /// </summary>
    public LayerMask layerMaskNothing;
    public LayerMask layerMaskEverything;

    public LocationSwiped OnLocationSwipe;

    public MenuMusic menuMusic;

    public NoInternetView noInternetView;
    public NoInternetView settingsView;
    public RandomOrFriendView randomOrFriendView;
    public TasksView tasksView;

    [Space, Header ("Tutorial")]
    public Animator tutorialAnimator;
    public TutorialCanvas tutorial_01;
    public TutorialCanvas tutorial_02;
    public TutorialCanvas tutorial_03;
    public TutorialCanvas tutorial_04;
    public TutorialCanvas tutorial_05;

    [Space]
    [Header("Хуйня ебаная инвайт окно блядь")]
    public InviteFriendView inviteFriendView;
    public GameObject inviteFriendButton;

    [Space]
    [Header("InfoBar")]
    public InfoBar infoBar;

    /// <summary>
    /// Replays the present animation only when the view is not already marked presented; the
    /// buttons and camera mask are applied on every call.
    /// </summary>
    public void Present ()
    {
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");
        }

        settingsButton.SetActive(true);
        ratingButton.SetActive(true);

        PhotonSingleton<CatchManager>.Instance.m_Camera.cullingMask = layerMaskNothing.value;
    }

    /// <summary>
    /// isPresented is cleared even when no close animation was played, so a later Present plays
    /// ViewPresent again.
    /// </summary>
    public void Close ()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }
        isPresented = false;

        infoBar.Close();

        // Leaving the view also leaves location select mode, so the next presentation starts in
        // the plain menu state.
        locationSelectMode = false;
    }
    
    public void OnPresented ()
    {
        isPresented = true;

        // The invite button and its timer start hidden; GetUserInfo turns them back on once the
        // user's data qualifies for the offer.
        inviteFriendButton.SetActive(false);
        inviteFriendView.playTimer = false;

        selectedGameMode = string.Empty;
        Singleton<GlobalContainer>.Instance.InAppPurchasing_InitializeSucceeded();

        locationSelectMode = false;

        PhotonSingleton<PhotonManager>.Instance.photonWaitingView.SetBool("show", false);

        // Both stored fake-player keys must exist. When they do, the user counts as login-failed,
        // which skips GameServices.Init below and lets getUserInfo stop waiting for a
        // game-services user.
        if (PlayerPrefs.HasKey("fake_id") && PlayerPrefs.HasKey("fake_name"))
        {
            Singleton<FakePlayer>.Instance.userLoginFailed = true;
        }

        // Starts game services only once, and never for a login-failed user.
        if (!EasyMobile.GameServices.IsInitialized() && !Singleton<FakePlayer>.Instance.userLoginFailed)
        {
            EasyMobile.GameServices.Init();
        }

        PhotonSingleton<PhotonManager>.Instance.LoadUserAvatar();
        menuMusic.Play();
        PhotonSingleton<CatchManager>.Instance.botBehaviour.AllowInitialization = true;
        PhotonSingleton<CatchManager>.Instance.botBehaviour.UpdateBot();
        // Disconnecting here means any Photon session from a previous match is dropped when the
        // menu returns.
        PhotonNetwork.Disconnect();

        // A pending wait for Photon in RandomOrFriendView is stopped and its handle cleared, so a
        // later check sees no running coroutine.
        if (randomOrFriendView.waitingForPhotonCoroutine != null)
        {
            StopCoroutine(randomOrFriendView.waitingForPhotonCoroutine);
            randomOrFriendView.waitingForPhotonCoroutine = null;
        }

        // User info is fetched through a coroutine so the request waits until a game-services user
        // exists or login has failed.
        StartCoroutine(getUserInfo());

        tutorial_01.Show();
        // The fourth tutorial hint is shown only after the second tutorial has finished.
        if (tutorial_02.isFinished()) tutorial_04.Show();

        PhotonNetwork.player.NickName = Singleton<APIManager>.Instance.GetUserName();

        infoBar.Show();
    }

    public void OnPresent ()
    {
        gameObject.SetActive(true);
    }

    public void OnClosed ()
    {
        gameObject.SetActive(false);
    }

    [Space]
    [Header("LocationSelectAnimation")]
    public GameObject settingsButton;
    public GameObject ratingButton;


    /// <summary>
    /// Read and write access to slide1_completed.
    /// </summary>
    public bool Slide1_completed
    {
        get => slide1_completed;
        set => slide1_completed = value;
    }

    public bool locationSelectMode = false;

    public bool slide1_completed;
    public bool slide4_completed;

    public void TutorialPlayButton (bool play)
    {
        tutorialPlayButton.SetBool("loop", play);
    }

    public AvatarSelectView avatarSelectView;
    public Storyboard shopStoryboard;

    /// <summary>
    /// Without initialized game services the button does nothing.
    /// </summary>
    public void Play ()
    {
        if (EasyMobile.GameServices.IsInitialized())
        {
            Singleton<ViewsManager>.Instance.PresentView("SelectGameView");
        }
    }

    /// <summary>
    /// A signed-in user opens the rating view; a login-failed user gets the avatar picker instead.
    /// </summary>
    public void OnPlayerNameClick ()
    {
        if (!Singleton<FakePlayer>.Instance.userLoginFailed)
        {
            Singleton<ViewsManager>.Instance.PresentView("MainRatingView");
        } else
        {
            avatarSelectView.GetComponent<SetAnimatorBool>().SetTrue("show");
        }
    }

    public Animator tutorialPlayButton;

    /// <summary>
    /// Button 0 retries game-services sign-in. Button 1 asks for confirmation before quitting.
    /// </summary>
    private void YouNotAuthorizedAlert_OnComplete (int buttonIdx)
    {
        switch (buttonIdx)
        {
            case 0:
                {
                    GameServices.Init();
                    break;
                }
            case 1:
                {
                    NativeUI.AlertPopup alertPopup = NativeUI.ShowTwoButtonAlert("Выход", "Хотите выйти из приложения?", "Да", "Нет");
                    // The handler is attached only when a popup object was returned.
                    if (alertPopup != null)
                    {
                        alertPopup.OnComplete += WantToLeaveApp_OnComplete;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Only the first button (index 0) quits; any other choice leaves the app running.
    /// </summary>
    private void WantToLeaveApp_OnComplete (int buttonIdx)
    {
        if (buttonIdx == 0)
        {
            Application.Quit();
        }
    }

    void Awake ()
    {
    }

    /// <summary>
    /// ViewsManager.Awake calls this on every view. It keeps the screen from sleeping, restricts
    /// input to a single touch and subscribes to purchase and location-unlock events.
    /// </summary>
    public void Init ()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Input.multiTouchEnabled = false;
        InAppPurchasing.PurchaseCompleted += InAppPurchasing_PurchaseCompleted;
        Singleton<LocationsManager>.Instance.LocationUnlocked += Instance_LocationUnlocked;
    }

    /// <summary>
    /// Completing the purchase whose product Name equals this string hides the invite-offer button.
    /// </summary>
    private void InAppPurchasing_PurchaseCompleted(IAPProduct obj) {
        if (obj.Name == "Выгодное предложение") inviteFriendButton.SetActive(false);
    }

    private void Instance_LocationUnlocked(int locationId) {
        if (!locationSelectMode) {
            return;
        }
    }

    /// <summary>
    /// Objects without a UILocationSelectItem are ignored. Otherwise every background image takes
    /// the item's sprite and CatchManager's current location becomes the item's name.
    /// OnLocationSwipe fires only while the view is presented.
    /// </summary>
    private void onLocationChange(GameObject selectedItem)
    {
        UILocationSelectItem uILocationSelectItem = selectedItem.GetComponent<UILocationSelectItem>();
        if (uILocationSelectItem == null)
        {
            return;
        }

        foreach (Image image in locationBackgroundImages)
        {
            image.sprite = uILocationSelectItem.sprite;
        }

        PhotonSingleton<CatchManager>.Instance.currentLocation = uILocationSelectItem.locationName;

        if (IsPresented)
        {
            OnLocationSwipe.Invoke();
        }
    }

    /// <summary>
    /// Enters location select mode. Back, or Escape in Update, plays ViewPresent to return from it.
    /// </summary>
    public void SetupLocationSelectView (string gameMode)
    {
        infoBar.Close();
        locationSelectMode = true;

        inviteFriendButton.SetActive(false);

        selectedGameMode = gameMode;
        m_Animation.Play("ToLocationSelect");
    }

    /// <summary>
    /// Only the exact string "training" starts training; every other value, empty included, goes to
    /// Compete.
    /// </summary>
    public void StartGame (string gameMode)
    {
        selectedGameMode = gameMode;

        if (selectedGameMode == "training")
        {
            Training();
        }
        else
        {
            Compete();
        }
    }

    /// <summary>
    /// event_type 1 or 4 starts training, 2, 5, 7 or 9 a random match, and 3, 6 or 8 a friend
    /// invite. Any other type, or a missing task, does nothing. ClickOnMidTask and ClickOnHardTask
    /// apply the same mapping to their tasks.
    /// </summary>
    public void ClickOnLowTask ()
    {
        if (Singleton<UserTasksManager>.Instance.taskLow != null)
        {
            if (Singleton<UserTasksManager>.Instance.taskLow.event_type == 1 || Singleton<UserTasksManager>.Instance.taskLow.event_type == 4)
            {
                Training();   
            }
            else if (Singleton<UserTasksManager>.Instance.taskLow.event_type == 2 || Singleton<UserTasksManager>.Instance.taskLow.event_type == 5 || Singleton<UserTasksManager>.Instance.taskLow.event_type == 7 || Singleton<UserTasksManager>.Instance.taskLow.event_type == 9)
            {
                Compete();
            }
            else if (Singleton<UserTasksManager>.Instance.taskLow.event_type == 3 || Singleton<UserTasksManager>.Instance.taskLow.event_type == 6 || Singleton<UserTasksManager>.Instance.taskLow.event_type == 8)
            {
                Invite();
            }
        }
    }

    public void ClickOnMidTask ()
    {
        if (Singleton<UserTasksManager>.Instance.taskMiddle != null)
        {
            if (Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 1 || Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 4)
            {
                Training();
            }
            else if (Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 2 || Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 5 || Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 7 || Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 9)
            {
                Compete();
            }
            else if (Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 3 || Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 6 || Singleton<UserTasksManager>.Instance.taskMiddle.event_type == 8)
            {
                Invite();
            }
        }
    }

    public void ClickOnHardTask ()
    {
        if (Singleton<UserTasksManager>.Instance.taskHard != null)
        {
            if (Singleton<UserTasksManager>.Instance.taskHard.event_type == 1 || Singleton<UserTasksManager>.Instance.taskHard.event_type == 4)
            {
                Training();
            }
            else if (Singleton<UserTasksManager>.Instance.taskHard.event_type == 2 || Singleton<UserTasksManager>.Instance.taskHard.event_type == 5 || Singleton<UserTasksManager>.Instance.taskHard.event_type == 7 || Singleton<UserTasksManager>.Instance.taskHard.event_type == 9)
            {
                Compete();
            }
            else if (Singleton<UserTasksManager>.Instance.taskHard.event_type == 3 || Singleton<UserTasksManager>.Instance.taskHard.event_type == 6 || Singleton<UserTasksManager>.Instance.taskHard.event_type == 8)
            {
                Invite();
            }
        }
    }

    /// <summary>
    /// Switches the task manager to training mode before presenting the local training view.
    /// </summary>
    public void Training ()
    {
        Singleton<UserTasksManager>.Instance.GameModeTraining();
        Singleton<ViewsManager>.Instance.PresentView("LocalTrainingView");
    }

    /// <summary>
    /// Sets the Photon nickname, puts the task manager in friend mode and configures
    /// RandomOrFriendView for inviting: invite image and button on, play button off and
    /// accept-invite panel shown. Then it presents that view.
    /// </summary>
    public void Invite ()
    {
        PhotonNetwork.player.NickName = Singleton<APIManager>.Instance.GetUserName();
        Singleton<UserTasksManager>.Instance.GameModeFriend();
        randomOrFriendView.gameModeInviteImage.SetActive(true);
        randomOrFriendView.gameModeRandomImage.SetActive(false);
        randomOrFriendView.playButton.SetActive(false);
        randomOrFriendView.inviteButton.SetActive(true);
        randomOrFriendView.acceptInviteView.SetBool("show", true);
        Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
    }

    /// <summary>
    /// The random-opponent counterpart of Invite: random image and play button on, invite button
    /// off and location select shown.
    /// </summary>
    public void Compete ()
    {
        PhotonNetwork.player.NickName = Singleton<APIManager>.Instance.GetUserName();
        Singleton<UserTasksManager>.Instance.GameModeRandom();
        randomOrFriendView.gameModeInviteImage.SetActive(false);
        randomOrFriendView.gameModeRandomImage.SetActive(true);
        randomOrFriendView.playButton.SetActive(true);
        randomOrFriendView.inviteButton.SetActive(false);
        randomOrFriendView.locationSelectView.IsShow = true;
        Singleton<ViewsManager>.Instance.PresentView("RandomOrFriendView");
    }

    /// <summary>
    /// Only acts in location select mode; it replays the menu animation and leaves that mode.
    /// </summary>
    public void Back ()
    {
        if (locationSelectMode)
        {
            m_Animation.Play("ViewPresent");

            locationSelectMode = false;

            return;
        }
    }

    private void Update ()
    {
        if (isPresented)
        {
            // Any room still joined is left on every frame the menu is presented.
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }

            // Each press of Escape closes the topmost open layer first: shop, settings, tasks,
            // location select, then the tutorial, and only then quits.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (Singleton<GlobalContainer>.Instance.shopViewIsPresented) return;

                if (settingsView.IsShow)
                {
                    settingsView.IsShow = false;
                    return;
                }

                if (tasksView.animator.GetBool("show"))
                {
                    tasksView.animator.SetBool("show", false);
                    return;
                }

                if (locationSelectMode)
                {
                    m_Animation.Play("ViewPresent");
                    return;
                }

                // With no clip on layer 0 the name stays empty, so none of the endings match and
                // Escape falls through to quitting.
                string animationName = string.Empty;
                AnimatorClipInfo[] currentClipInfo = tutorialAnimator.GetCurrentAnimatorClipInfo(0);
                if (currentClipInfo.Length != 0)
                {
                    animationName = currentClipInfo[0].clip.name;
                }

                // The tutorial counts as open when the current clip name ends in FadeIn, loop or
                // _1. The exit trigger then closes it instead of quitting.
                if (animationName.EndsWith("FadeIn") || animationName.EndsWith("loop") || animationName.EndsWith("_1"))
                {
                    tutorialAnimator.SetTrigger("exit");
                    return;
                }

                Application.Quit ();
            }
        }
    }

    /// <summary>
    /// Registers the user with the offset in whole hours between local and server time; a failed
    /// registration retries a few times after a delay.
    /// </summary>
    public void Registry(int attempt = 0) {
        Debug.Log("START_SCREEN_VIEW : REGISTRY() : GET_SERVER_TIME()");

        Singleton<APIManager>.Instance.GetServerTime(response => {
            Debug.Log("GET_SERVER_TIME() : RESPONSE : " + response);

            // If local time is 15:00 and the server reports 12:10, the difference is about 2.83
            // hours and roundHours is 3. Mathf.RoundToInt sends exact halves to the even integer.
            var localDate = DateTime.Now;
            var serverDate = localDate;
            DateTime.TryParseExact(JsonUtility.FromJson<APIManager.ServerTme>(response).date, "dd.MM.y HH:mm:ss", null, DateTimeStyles.None, out serverDate);
            var difference = (localDate - serverDate).TotalHours;
            int roundHours = Mathf.RoundToInt((float)difference);

            Debug.Log("DIFFERENCE: " + roundHours.ToString() + "(" + difference.ToString() + ")");

            // A null response, or one without userInfo, counts as a failure. The attempt count
            // goes to Retry, which schedules the next call with attempt + 1.
            Singleton<APIManager>.Instance.Registry(roundHours, registryResponse => {
                if (registryResponse == null || registryResponse.userInfo == null) {
                    Debug.Log("START_SCREEN_VIEW : REGISTRY() : ERROR : TRY_AGAIN()");

                    Singleton<APIManager>.Instance.Retry(this, attempt, () => Registry(attempt + 1));
                    return;
                }

                Debug.Log("START_SCREEN_VIEW : REGISTRY() : SUCCESS");

                // After a successful registration the server is told whether the device has a
                // gyroscope, as 1 or 0.
                Singleton<APIManager>.Instance.SetGyroscope(Singleton<APIManager>.Instance.GetUserId(), (SystemInfo.supportsGyroscope ? 1 : 0));
                return;
            });
        });
    }

    /// <summary>
    /// Loads the user's score and ranks, then decides whether to show the invite offer; an unknown
    /// user is registered and a failed request is retried a few times after a delay.
    /// </summary>
    public void GetUserInfo(int attempt = 0) {
        Singleton<APIManager>.Instance.GetUserInfo (Singleton<APIManager>.Instance.GetUserId (), response => {
            // A user counts as found only when the response has userInfo with a non-empty user_id.
            if (response != null && response.userInfo != null && !string.IsNullOrEmpty(response.userInfo.user_id)) {
                Debug.Log("START_SCREEN_VIEW : GET_USER_INFO() : SUCCESS");

                Singleton<RankManager>.Instance.TotalScore = response.userInfo.totalScore;

                Singleton<RankManager>.Instance.GetRanks ();

                // With this key stored, the score and ranks are still loaded but the invite-offer
                // logic is skipped.
                if (PlayerPrefs.HasKey("first_play_with_friend")) return;

                // When no first-start date is stored, the current time is used, so the first-day
                // check below passes.
                var firstDatetimeString = PlayerPrefs.GetString ("PREFS_FIRST_START_DATE", DateTime.Now.ToString ("dd.MM.yyyy HH:mm:ss"));
                var firstDatetime = DateTime.Now;
                var convertedFirstDt = DateTime.TryParseExact (firstDatetimeString, "dd.MM.yyyy HH:mm:ss", null, DateTimeStyles.None, out firstDatetime);

                var timeSpan = DateTime.Now - firstDatetime;
                var invitationTime = 24 * 60 * 60; // 24 hours

                // The offer needs both a first start less than 24 hours ago and at least two games
                // played.
                if (timeSpan.TotalHours < 24 && response.userInfo.totalGames >= 2) {
                    // The button appears only if the special offer is unbought and purchasing is
                    // initialized; the loop animation and timer are set either way.
                    if (!Singleton<PurchasingManager>.Instance.IsSpecialOfferPurchased () && EasyMobile.InAppPurchasing.IsInitialized ()) {
                        inviteFriendButton.SetActive (true);
                    }

                    var animator = inviteFriendButton.GetComponent<Animator>();
                    if (animator != null) animator.SetBool("loop", true);

                    inviteFriendView.playTimer = true;
                    // If the first start was 10 hours ago, the timer gets 86400 − 36000 = 50400
                    // seconds.
                    inviteFriendView.timerToNextDay = invitationTime - timeSpan.TotalSeconds;


                    return;
                }

                inviteFriendButton.SetActive(false);
                inviteFriendView.playTimer = false;

                return;
            }

            // A response without a usable user triggers registration, not a retry.
            if (response != null && (response.userInfo == null || string.IsNullOrEmpty(response.userInfo.user_id))) {
                Debug.Log("START_SCREEN_VIEW : GET_USER_INFO() : USER NOT FOUND : REGISTRY()");

                Registry();
                return;
            }

            Debug.Log("START_SCREEN_VIEW : GET_USER_INFO() : ERROR : TRY_AGAIN()");

            // Reached only when the response itself is null.
            Singleton<APIManager>.Instance.Retry(this, attempt, () => GetUserInfo(attempt + 1));
        });
    }

    /// <summary>
    /// Waits one frame, then keeps waiting each frame until game services have a local user or
    /// login has failed.
    /// </summary>
    IEnumerator getUserInfo()
    {
        yield return null;

        while (GameServices.LocalUser == null && !Singleton<FakePlayer>.Instance.userLoginFailed) yield return null;

        GetUserInfo();
    }
}
