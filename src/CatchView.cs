/*
 * Runs the in-match catch screen as a view that is shown and hidden through Present, OnPresented
 * and Close. Present and Close only play the view animations. OnPresented resets the shared
 * CatchManager's timer, catch, zoom and indicator counts, applies the current scenario's objects
 * and loads both avatars. Close stops the timer, blanks the camera, restarts menu music and turns
 * VR off. While presented, Update mirrors the bot score and timer, handles Escape and drives the
 * VR gaze ray, and SetCatchScenario picks the scenario whose objects and VR flag these methods
 * read.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.SceneManagement;

/// <summary>
/// As a PunBehaviour the view also receives Photon callbacks, which it uses to react when the
/// opponent leaves during a match.
/// </summary>
public class CatchView : Photon.PunBehaviour, IView
{
    public string viewID = "CatchView";
    public string ViewID
    {
        get
        {
            return viewID;
        }
    }

    public bool isInitialView = true;
    public bool IsInitialView
    {
        get
        {
            return isInitialView;
        }
    }

    /// <summary>
    /// Set true only in OnPresented and false only in Close, so Present can start the show
    /// animation repeatedly until OnPresented has run.
    /// </summary>
    bool isPresented;
    public bool IsPresented
    {
        get
        {
            return isPresented;
        }
    }

    public GameObject indicators;
    public Sprite defaultArrow;

    public TextMeshProUGUI m_playerName;
    public NickNameField _playerName;

    public TextMeshProUGUI m_enemyName;
    public NickNameField _enemyName;

    public GameResultView gameResultView;
    public Animation m_Animation;
    public RecordManager m_RecordManager;

    public void Present()
    {
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");
        }
    }

    /// <summary>
    /// Only the close animation depends on isPresented; the reset steps below run on every call,
    /// even when the view was never presented.
    /// </summary>
    public void Close()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }

        tutorialStage2.animator.Play("entry");
        // The camera renders nothing once the view closes; OnPresented sets the mask back to
        // layerMaskEverything.
        PhotonSingleton<CatchManager>.Instance.m_Camera.cullingMask = layerMaskNothing;
        catchManager.GameTimer = catchManager.gameTime;
        catchManager.gameTimerIsOn = false;
        // Cleared so that the next OnPresented skips the two-player room check unless the flag is
        // set again.
        itMustBeAnotherPlayerConnected = false;
        isPresented = false;

        PhotonSingleton<CatchManager>.Instance.ZoomEnabled = false;
        PhotonSingleton<CatchManager>.Instance.IndicatorsEnabled = false;

        dcpSoundsManager.timer = 0;

        menuMusic.Play();
        // VR is turned off only when the current scenario used it, matching the scenarios whose
        // Update called OnVR.
        if (catchScenario.useVR)
        {
            DisableVR();
        }
    }
    public CatchScenario[] catchScenarios;
    /// <summary>
    /// Holds the settings for one play mode. Because it is a struct, SetCatchScenario copies the
    /// chosen entry into catchScenario, and later edits to the array do not affect it.
    /// </summary>
    [Serializable]
    public struct CatchScenario
    {
        public string name;
        public GameObject[] objectsToOff;
        public GameObject[] objectsToOn;
        public bool useDeviceCamera;
        public bool useVR;
        public Transform placers;
        public float defaultCameraFov;
        public float zoomInCameraFov;
        public float currentCameraFov;
        public float catchCameraFov;
        public float gyroSmooth;
        public bool useEllipsoidCamera;
        public float ellipsoidX;
        public float ellipsoidY;
        public bool loadScene;
        public int sceneIdx;
        public Material skyBox;
    }
    public CatchScenario catchScenario;
    public DcpSoundsManager dcpSoundsManager;
    public CatchManager catchManager;
    public GyroController gyroController;

    public void OnPresented()
    {
        isPresented = true;

        _playerName.SetText(APIManager.Instance.GetUserName());
        _enemyName.SetText(PhotonSingleton<PhotonManager>.Instance.lastEnemyName);
        // Without a gyroscope the camera follows touch rotation, so both target angles are zeroed
        // and every match starts from the same orientation.
        if (!Input.gyro.enabled)
        {
            PhotonSingleton<CatchManager>.Instance.gyroController.touchRotation.targetAngleX = 0;
            PhotonSingleton<CatchManager>.Instance.gyroController.touchRotation.targetAngleY = 0;
        }

        // The tutorial slide plays only once per run, because nothing shown resets slideCompleted.
        if (APIManager.Instance.isFirstInit)
        {
            if (!slideCompleted)
            {
                tutorialStage2.animator.Play("Slide6_FadeIn");
                slideCompleted = true;
            }
        }

        // Every indicator child that has an OffScreen/Image_Arrow image gets the default arrow
        // sprite back. Children without that path or Image component are skipped.
        int count = indicators.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            var offScreen = indicators.transform.GetChild(i).Find("OffScreen/Image_Arrow");
            if (offScreen != null)
            {
                var offScreenArrow = offScreen.GetComponent<Image>();
                if (offScreenArrow != null)
                {
                    offScreenArrow.sprite = defaultArrow;
                }
            }
        }

        menuMusic.Stop(1);

        if (botBehaviour.isInitialized && botBehaviour.botAvatar != null)
        {
            m_enemyAvatar.texture = botBehaviour.botAvatar;
        }

        PhotonSingleton<CatchManager>.Instance.m_Camera.cullingMask = layerMaskEverything;
        // When a human opponent is required and the room is missing or does not hold exactly two
        // players, the view returns to the start screen. It returns before the timer starts, but
        // after the camera mask has already been restored.
        if (itMustBeAnotherPlayerConnected)
        {
            if(PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount != 2)
            {
                ViewsManager.Instance.PresentView("StartScreenView");
                itMustBeAnotherPlayerConnected = false;
                return;
            }
        }

        // Only rooms with more than one player count as a real game, so a bot match with no room
        // is not counted.
        if (PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount > 1)
        {
            APIManager.Instance.UpdateRealGames(1);
        }
        catchManager.CatchCount = 0;

        catchManager.GameTimer = catchManager.gameTime;
        catchManager.gameTimerIsOn = true;
        // Keeps the score from before the match, so the result can be compared against it
        // afterwards.
        Singleton<RankManager>.Instance.preGameScore =
            Singleton<RankManager>.Instance.TotalScore;

        // objectsToOff is handled before objectsToOn, so an object listed in both ends up active.
        for (int i = 0; i < catchScenario.objectsToOff.Length; i++)
        {
            catchScenario.objectsToOff[i].SetActive(false);
        }
        for (int i = 0; i < catchScenario.objectsToOn.Length; i++)
        {
            catchScenario.objectsToOn[i].SetActive(true);
        }

        dcpSoundsManager.timer = 0;

        catchManager.ZoomEnabled = false;
        catchManager.IndicatorsEnabled = false;

        catchManager.ZoomCount = catchManager.zoomStartCount;
        catchManager.IndicatorsCount = catchManager.indicatorsStartCount;

        // Both avatar loads are asynchronous and may finish after this method returns.
        RefreshAvatar();
        RefreshEnemyAvatar();
    }

    public void OnPresent()
    {
        gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Init must run before the PhotonManager and CatchManager events fire, or the avatar and
    /// game-finished handlers will not run.
    /// </summary>
    public void Init()
    {
        PhotonSingleton<PhotonManager>.Instance.PlayerAvatarLoaded += Instance_PlayerAvatarLoaded;
        PhotonSingleton<PhotonManager>.Instance.EnemyAvatarLoaded += Instance_EnemyAvatarLoaded;

        PhotonSingleton<CatchManager>.Instance.GameFinished += Instance_GameFinished;
    }

    void Instance_GameFinished()
    {
        ViewsManager.Instance.PresentView("GameResultView");
    }

    /// <summary>
    /// Avatar numbers from the network are 1-based. For example, 3 maps to index 2, while 0 or a
    /// negative number clamps to 0, and any number past the array clamps to the last entry.
    /// </summary>
    void Instance_EnemyAvatarLoaded(int avatar)
    {
        int avatarIdx = Mathf.Clamp(avatar - 1, 0, APIManager.Instance.intAvatars.Length - 1);
        m_enemyAvatar.texture = APIManager.Instance.intAvatars[avatarIdx];
    }

    /// <summary>
    /// The player avatar changes only when PhotonManager has a jerryApply texture; otherwise
    /// nothing happens.
    /// </summary>
    void Instance_PlayerAvatarLoaded()
    {
        if(PhotonSingleton<PhotonManager>.Instance.jerryApply != null)
        {
            m_playerAvatar.enabled = true;
            m_playerAvatar.texture = PhotonSingleton<PhotonManager>.Instance.jerryApply;
            return;
        }        
    }

    /// <summary>
    /// This does nothing unless the room holds exactly two players. It then requests user info for
    /// CatchManager.netEnemyId and passes the attempt number to APIManager.Retry.
    /// </summary>
    public void RefreshEnemyAvatar(int attempt = 0)
    {
        if (PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount != 2)
        {
            return;
        }
        APIManager.Instance.GetUserInfo
            (PhotonSingleton<CatchManager>.Instance.netEnemyId, response =>
            {
                // A failed or empty reply makes the request again after a delay, a few times.
                if (response == null || response.userInfo == null)
                {
                    APIManager.Instance.Retry(this, attempt, () => RefreshEnemyAvatar(attempt + 1));
                    return;
                }
                // Same 1-based clamp as in Instance_EnemyAvatarLoaded; a null texture at the index
                // leaves the current avatar as it is.
                int avatarIdx = Mathf.Clamp(response.userInfo.avatar - 1, 0, APIManager.Instance.intAvatars.Length - 1);
                Texture2D avatar = APIManager.Instance.intAvatars[avatarIdx];
                if (avatar != null)
                {
                    m_enemyAvatar.enabled = true;
                    m_enemyAvatar.texture = avatar;
                }
            });
    }

    /// <summary>
    /// Loads the local player's avatar from the local user id. There is no room check, so it also
    /// runs in bot matches.
    /// </summary>
    public void RefreshAvatar(int attempt = 0)
    {
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(),
            response =>
            {
                if(response == null || response.userInfo == null)
                {
                    APIManager.Instance.Retry(this, attempt, () => RefreshAvatar(attempt + 1));
                    return;
                }
                int avatarIdx = Mathf.Clamp(response.userInfo.avatar - 1, 0, APIManager.Instance.intAvatars.Length - 1);
                Texture2D avatar = APIManager.Instance.intAvatars[avatarIdx];
                if (avatar != null)
                {
                    m_playerAvatar.enabled = true;
                    m_playerAvatar.texture = avatar;
                }
            });
    }

    void Start()
    {

    }

    public void OnAvatarClick()
    {
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), OnAvatarClick_Callback);
    }

    /// <summary>
    /// The name changes only when both the container and its userInfo are present.
    /// </summary>
    public void OnAvatarClick_Callback(APIManager.UserInfoContainer userInfo)
    {
        Debug.Log("OnAvatarClick_Callback");
        if(userInfo != null && userInfo.userInfo != null)
            _playerName.SetText(userInfo.userInfo.nickName);        
    }

    /// <summary>
    /// When set, OnPresented requires a two-player room. Close clears it again.
    /// </summary>
    public bool itMustBeAnotherPlayerConnected = false;

    [Space]
    [Header("Bot")]
    public BotBehaviour botBehaviour;

    public BackPressedByUser onBackPressed;
    public NoInternetView enemyLeftView;

    /// <summary>
    /// The presented block handles input, timers and VR. The enemy UI toggle at the end runs every
    /// frame, even while the view is hidden.
    /// </summary>
    void Update ()
    {
        if (isPresented)
        {
            if (botBehaviour.isInitialized)
            {
                enemyScore.text = botBehaviour.catchCount.ToString();
            }

            // Escape first dismisses the tutorial when its current clip name ends in FadeIn, loop
            // or _1. An empty clip list gives an empty name, which matches none of these.
            // Otherwise the view leaves for the start screen only when there is no bot and no
            // room.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                string currentClipName = string.Empty;
                var currentClip = tutorialStage2.animator.GetCurrentAnimatorClipInfo(0);
                if (currentClip.Length > 0)
                {
                    currentClipName = currentClip[0].clip.name;
                }

                if (currentClipName.EndsWith("FadeIn") ||
                    currentClipName.EndsWith("loop") ||
                    currentClipName.EndsWith("_1"))
                {
                    tutorialStage2.animator.SetTrigger("exit");
                }
                else if (!botBehaviour.isInitialized && PhotonNetwork.room == null)
                {
                    onBackPressed.Invoke();
                    botBehaviour.Stop();
                    ViewsManager.Instance.PresentView("StartScreenView");
                }
            }

            // Counts the seconds spent presented; OnPresented and Close reset it to 0.
            dcpSoundsManager.timer += Time.deltaTime;
            if (catchScenario.useVR)
            {
                OnVR();
            }

            // Shows whole seconds rounded down, so a timer of 12.7 displays as "12".
            gameTimer.text = Mathf.FloorToInt(catchManager.GameTimer).ToString();
        }

        // Enemy score and avatar show whenever there is an opponent, either a room or an
        // initialized bot.
        if (PhotonNetwork.room != null || botBehaviour.isInitialized)
        {
            enemyScore.enabled = true;
            m_enemyAvatar.enabled = true;
            m_enemyAvatarMask.enabled = true;
        }
        else
        {
            enemyScore.enabled = false;
            m_enemyAvatar.enabled = false;
            m_enemyAvatarMask.enabled = false;
        }
    }

    [Space]
    [Header("Tutorial")]
    public bool slideCompleted;
    public TutorialStage2 tutorialStage2;

    public TextMeshProUGUI gameTimer;
    public TextMeshProUGUI enemyScore;
    public Transform headDirectionTransform;

    public RawImage m_playerAvatar;
    public RawImage m_enemyAvatar;
    public Image m_playerAvatarMask;
    public Image m_enemyAvatarMask;

    public int localCatched = 0;

    public int lastFramePlayersCount = 0;
    /// <summary>
    /// A disconnect is ignored while the view is hidden. During a match it shows the enemy-left
    /// view, marks the result as a forced win and stops the timer.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (IsPresented)
        {
            enemyLeftView.IsShow = true;
            gameResultView.forceWin = true;
            catchManager.gameTimerIsOn = false;
        }
    }

    /// <summary>
    /// Close and OnPresented swap the catch camera's culling mask between these two values.
    /// </summary>
    public LayerMask layerMaskNothing;
    public LayerMask layerMaskEverything;

    public MenuMusic menuMusic;

    /// <summary>
    /// Casts a ray from the tracked head pose into the scene and records on CatchManager whether a
    /// CatchItem is under the gaze. A hit on any other collider is treated the same as a miss.
    /// headDirectionTransform is moved to the head pose on every call.
    /// </summary>
    public void OnVR()
    {
        RaycastHit hit;
        Vector3 headPosition = InputTracking.GetLocalPosition(XRNode.Head) + catchManager.m_CameraContainer.transform.position;
        Quaternion headRotation = InputTracking.GetLocalRotation(XRNode.Head);

        // The gaze ray runs along the head's forward axis rotated by the head pose. The ray starts
        // at the tracked head offset plus the camera container position.
        Vector3 headDirection = InputTracking.GetLocalRotation(XRNode.Head) * Vector3.forward;

        headDirectionTransform.position = headPosition;
        headDirectionTransform.rotation = headRotation;

        if (Physics.Raycast(new Ray(headPosition, headDirection), out hit))
        {
            CatchItem item = hit.collider.GetComponent<CatchItem>();
            if (item != null)
            {
                catchManager.isRayOnItem = true;
                catchManager.rayItem = item;
            }
            else
            {
                catchManager.isRayOnItem = false;
                catchManager.rayItem = null;
            }
        }
        else
        {
            catchManager.isRayOnItem = false;
            catchManager.rayItem = null;
        }
    }

    /// <summary>
    /// Walks every scenario. Each one whose name matches is copied in and applied, so with
    /// duplicate names the last one wins. Every non-matching scenario that loads a scene has that
    /// scene unloaded if it is loaded. If no name matches, catchScenario stays unchanged, but those
    /// scenes are still unloaded.
    /// </summary>
    public void SetCatchScenario(string name)
    {
        for (int i = 0; i < catchScenarios.Length; i++)
        {
            var scenario = catchScenarios[i];
            if (scenario.name == name)
            {
                catchScenario = scenario;
                catchManager.gyroController.lowPassFilterFactor = catchScenario.gyroSmooth;
                catchManager.gyroController.useEllipsoidPositioning = catchScenario.useEllipsoidCamera;

                catchManager.gyroController.ellipsoidX = catchScenario.ellipsoidX;
                catchManager.gyroController.ellipsoidY = catchScenario.ellipsoidY;

                catchManager.m_Camera.fieldOfView = catchScenario.defaultCameraFov;

                // With no placers, the manager reloads with its current item placers, and the
                // skybox and scene steps below are skipped for this scenario; the other scenarios'
                // scenes are still unloaded.
                if (catchScenario.placers == null)
                {
                    catchManager.Reload();
                    continue;
                }
                // Each child of placers becomes an item placer in child-index order. For example,
                // 4 children give an array of 4, which Reload then uses.
                catchManager.m_ItemPlacers = new Transform[catchScenario.placers.childCount];
                for (int j = 0; j < catchScenario.placers.childCount; j++)
                {
                    catchManager.m_ItemPlacers[j] = catchScenario.placers.GetChild(j);
                }
                catchManager.Reload();

                if (catchScenario.skyBox != null)
                {
                    RenderSettings.skybox = catchScenario.skyBox;
                }

                if (catchScenario.loadScene)
                {
                    // scenario and catchScenario are the same copy here, so either sceneIdx names
                    // the same build index.
                    var scene = SceneManager.GetSceneByBuildIndex(scenario.sceneIdx);
                    if (!scene.isLoaded)
                    {
                        // Additive mode keeps the current scene loaded and adds the scenario's
                        // scene beside it.
                        SceneManager.LoadScene(catchScenario.sceneIdx, LoadSceneMode.Additive);
                    }
                }

            }
            else if (scenario.loadScene)
            {
                var scene = SceneManager.GetSceneByBuildIndex(scenario.sceneIdx);
                if (scene.isLoaded)
                {
                    Debug.Log("UNLOAD SCENE: " + scenario.sceneIdx);
                    // The unload runs asynchronously, so the scene may still be loaded when this
                    // method returns.
                    SceneManager.UnloadSceneAsync(scenario.sceneIdx);
                }
            }
        }
    }

    public void EnableVR()
    {
        StartCoroutine(LoadVRDevice("Cardboard", true));
    }

    public void DisableVR()
    {
        StartCoroutine(LoadVRDevice("None", false));
    }

    /// <summary>
    /// XRSettings.LoadDeviceByName completes on the next frame, so the yield lets the device switch
    /// before XRSettings.enabled is set.
    /// </summary>
    IEnumerator LoadVRDevice(string device, bool enabled)
    {
        XRSettings.LoadDeviceByName(device);
        yield return null;
        XRSettings.enabled = enabled;
    }
}
