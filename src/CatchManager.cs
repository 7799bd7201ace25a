/*
 * Runs the catch round as a singleton: it places one character at a time, times the match, and
 * runs two timed gadgets (indicators and zoom), each of which spends a charge. Catch calls Reload
 * when offline or RemoteReload when online; both pick a random item index and placer index, and
 * the RPC form sends those indices so each receiving client places the same item. Update counts
 * the game timer down on whichever side owns it (offline solo, bot match, or the Photon master
 * client, with other clients copying netTimer) and ends the round. It also ends freezes, fades the
 * indicator canvas, expires gadgets after their timeout and raycasts touches onto CatchItem
 * colliders. The two gadget setters share activeBattery, the button alphas and the tutorial
 * animator, and each refuses to switch on while the other is on. CatchPlacer marks a spawn spot
 * with a placer type and an optional A-to-B pair of transforms.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class CatchManager : PhotonSingleton<CatchManager>
{
    /// <summary>
    /// Key sent with the clamped value through PropertyChanged on every CatchCount assignment.
    /// </summary>
    public const string CATCH_COUNT = "CATCH_COUNT";

    public Camera m_Camera;
    public Transform m_CameraContainer;

    /// <summary>
    /// Spawn spots for Reload and RemoteReload; when the array is empty, placement falls back to a
    /// random point over spawnArea.
    /// </summary>
    public Transform[] m_ItemPlacers;

    /// <summary>
    /// Pool of characters; placement hides all of them and shows one, and the gadgets and Freeze
    /// toggle particles, outlines and animator speed on every entry.
    /// </summary>
    public CatchItem[] m_CatchItems;
    public bool isRayOnItem = false;
    public CatchItem rayItem;
    public Transform m_CharactersParent;

    public Transform m_CatchCameraParent;

    public AudioSource m_CatchSound;


    //UI
    public CatchView catchView;

    public float randomSpawnRadius = 5;

    /// <summary>
    /// Its MeshFilter bounds, scaled by its transform, give the rectangle used for random placement
    /// when m_ItemPlacers is empty.
    /// </summary>
    public GameObject spawnArea;

    protected CatchManager() {}

    public GyroController gyroController;

    public Animator tutorialAnimator;

    public Glasses glasses;

    public UBNightVisionsPE nightVision;
    public UBTV70sPE nightVision2;

    public Image nightVisionGrid;

    public Camera nightVisionCamera;

    public MagneticCrosshair magneticCrosshair;

    public AudioSource pomogatorEndSound;

    public AudioSource matchEndSound;

    /// <summary>
    /// Plays matchEndSound each time the rounded match time changes to a value of 5 or less, so in
    /// the last seconds it plays about once per second; repeated calls with the same value do
    /// nothing. Update passes Mathf.RoundToInt(gameTimer): 5.4 gives 5 and plays, then 4.6 also
    /// gives 5 and stays silent.
    /// </summary>
    private void setMatchTime(int value) {
        if (matchTime != value) {
            matchTime = value;
            if (value <= 5) {
                matchEndSound.Play();
            }
        }
    }

    /// <summary>
    /// Same pattern for a running gadget: pomogatorEndSound plays when the rounded elapsed seconds
    /// change and are within 5 of the timeout, so with a 15 s timeout it plays on reaching 10, 11,
    /// 12, 13, 14 and 15. pomogatorTime is shared by both gadgets, which the setters never let run
    /// together.
    /// </summary>
    private void setPomogatorTime(int value, float time) {
        if (pomogatorTime != value) {
            pomogatorTime = value;
            if (value >= (time - 5)) {
                pomogatorEndSound.Play();
            }
        }
    }

    [Space]
    [Header("Всплывашка когда гаджеты потрачены")]
    public NoInternetView noGadgetsView;

    [Space]
    [Header("Active battery")]
    public Animator activeBattery;
    public CanvasGroup activeBatteryCanvas;

    /// <summary>
    /// Last rounded values seen by setMatchTime and setPomogatorTime; a sound plays only when the
    /// new rounded value differs from the stored one.
    /// </summary>
    public int matchTime = 0;
    public int pomogatorTime = 0;

    public AudioSource nightVisionSound;
    public AudioSource indicatorsSound;

    /////indicators
    [Space]
    [Header("Enemy activity checking")]
    public EnemyActivityChecking enemyActivityChecking;

    [Space]
    [Header("Индикаторы")]
    public Battery indicatorsBattery;

    public CanvasGroup indicatorsBtn;
    public CanvasGroup m_IndicatorCanvas;

    [Range(0, 1)]
    public float indicatorsDisabledAlpha = 0f;
    /// <summary>
    /// Target alpha that Update eases m_IndicatorCanvas toward each frame; IndicatorsEnabled sets
    /// it to the enabled or disabled value.
    /// </summary>
    [Range(0, 1)]
    public float indicatorsCurrentAlpha = 0f;

    [Range(0, 1)]
    public float indicatorsEnabledAplha = 1f;
    /// <summary>
    /// Seconds one indicator run lasts; Update switches the gadget off once its timer reaches this,
    /// blinks the battery in the last 5 seconds and shows the spent charge in the last 2.
    /// </summary>
    public float indicatorsTimeout = 15f;
    /// <summary>
    /// Counted down by one per indicator activation, floored at 0, and sent through UpdateP2;
    /// indicatorsCount, not this, decides whether activation is allowed.
    /// </summary>
    public int indicatorsStartCount = 3;
    public int indicatorsCount = 3;
    /// <summary>
    /// Backing flag for IndicatorsEnabled, also read directly by ZoomEnabled's guard so the two
    /// gadgets never run together.
    /// </summary>
    bool indicatorsEnabled = false;

    /// <summary>
    /// Seconds since the indicators were switched on; reset to 0 on every IndicatorsEnabled
    /// assignment that passes the guards.
    /// </summary>
    public float indicatorsTimer = 0;
    public Image indicatorsProgressImg;
    public TextMeshProUGUI indicatorsCountTxt;
    public Button indicatorsButton;
    public Animator uiBattery_indicators;
    public Image indicatorsImg;

    public Sprite indicatorsEnabledSprite;
    public Sprite indicatorsDisabledSprite;

    /////zoom
    [Header("Волны")]
    public Image zoomImg;

    public Sprite zoomEnabledSprite;
    public Sprite zoomDisabledSprite;

    public CanvasGroup zoomBtn;

    public Animator zoomBattery;

    public float zoomTimeout = 15f;
    /// <summary>
    /// Counted down per zoom activation, floored at 0, and sent through UpdateP1; zoomCount decides
    /// availability.
    /// </summary>
    public int zoomStartCount = 3;
    public int zoomCount = 5;

    /// <summary>
    /// Backing flag for ZoomEnabled, also read by IndicatorsEnabled's guard.
    /// </summary>
    bool zoomEnabled = false;

    public float zoomTimer = 0;
    public Image zoomProgressImg;

    public TextMeshProUGUI zoomCountTxt;
    public Button zoomButton;
    public Animator uiBattery_zoom;

    public string netEnemyId;

    public Transform cameraDefaultPosition;

    [Space]
    [Header("Bot")]
    public BotBehaviour botBehaviour;

    public NoInternetView catchedCountView;
    public TextMeshProUGUI catchedCountTxt;


    int catchCount = 0;

    [SerializeField]
    private float gameTimer = 0;

    /// <summary>
    /// Value that non-master clients in a Photon room copy into GameTimer every frame instead of
    /// counting down themselves.
    /// </summary>
    public float netTimer;
    /// <summary>
    /// Round length in seconds; GameTimer is reset to it when a round starts and when it ends.
    /// </summary>
    public float gameTime;
    public bool gameTimerIsOn = false;
    /// <summary>
    /// Starts with an empty delegate so GameFinished() can be invoked with no subscribers without a
    /// null check; PropertyChanged below is set up the same way.
    /// </summary>
    public event UnityAction GameFinished = new UnityAction(delegate { });

    public bool freeze;
    /// <summary>
    /// Seconds a freeze lasts before Update sets Freeze back to false.
    /// </summary>
    public float freezeDuration;
    public float freezeTimer = 0;

    public int lastEnemyScore;

    public event UnityAction<string, object> PropertyChanged = new UnityAction<string, object>((a, b) => { });

    /// <summary>
    /// Clamps negatives to 0 and raises PropertyChanged on every set, even when the value is
    /// unchanged; assigning -2 stores 0 and sends (CATCH_COUNT, 0).
    /// </summary>
    public int CatchCount
    {
        get => catchCount;
        set
        {
            if (value < 0) value = 0;

            catchCount = value;

            PropertyChanged(CATCH_COUNT, catchCount);
        }
    }
    public float GameTimer
    {
        get => gameTimer;
        set
        {
            gameTimer = value;
        }
    }

    /// <summary>
    /// Switching on is refused in three cases, checked in order: zoom is running, indicators
    /// already run, or no charges remain, in which case the no-gadgets popup is shown instead.
    /// Switching off always passes the guards, so it reruns the off branch even when already off.
    /// </summary>
    public bool IndicatorsEnabled
    {
        set
        {
            if (value && zoomEnabled)
            {
                return;
            }

            if (value && indicatorsEnabled)
            {
                return;
            }

            if (value && indicatorsCount < 1)
            {
                noGadgetsView.IsShow = true;
                noGadgetsView.chargeInShop_Button.SetActive(false);
                noGadgetsView.GetTimeToNextDay();
                noGadgetsView.playTimer = true;

                return;
            }

            // The off sound plays only on a real on-to-off change; the on sound is played in the
            // branch below.
            if (!value && indicatorsEnabled)
            {
                indicatorsSound.Play();
            }

            indicatorsEnabled = value;

            // Particles on every item follow the flag, including items that are currently
            // inactive.
            foreach (var item in m_CatchItems)
            {
                item.particles.SetActive(indicatorsEnabled);
            }

            // Only the target is set here; Update fades the canvas toward it.
            indicatorsCurrentAlpha = value ? indicatorsEnabledAplha : indicatorsDisabledAlpha;
            

            indicatorsTimer = 0;

            if (value)
            {
                indicatorsSound.Play();

                activeBatteryCanvas.alpha = 1;

                zoomBtn.alpha = 0;
                indicatorsBtn.alpha = 0;

                magneticCrosshair.show = 1f;

                // The active battery shows the count before this charge is spent: with 3 charges
                // it gets trigger "3" and indicatorsCount becomes 2. Update keeps showing
                // indicatorsCount + 1 until the last 2 seconds.
                ShopView.ResetBatteryTriggers(activeBattery);
                activeBattery.SetTrigger(indicatorsCount.ToString());

                // Goes through the IndicatorsCount setter so the clamp, count text, sprite and
                // small battery update together.
                IndicatorsCount = indicatorsCount - 1;

                indicatorsStartCount--;

                if (indicatorsStartCount < 0)
                {
                    indicatorsStartCount = 0;
                }

                // Transition is off while running so the button does not sprite-swap; the off
                // branch restores SpriteSwap.
                indicatorsButton.transition = Selectable.Transition.None;

                // Fired on each successful activation of either gadget.
                onHelperActivated.Invoke();

                // If the tutorial animator's current clip on layer 0 has a name ending in FadeIn,
                // loop or _1, it gets the exit trigger; with no clip, the empty name matches none
                // of these.
                string clipName = string.Empty;
                var clips = tutorialAnimator.GetCurrentAnimatorClipInfo(0);

                if (clips.Length > 0)
                {
                    clipName = clips[0].clip.name;
                }

                if (clipName.EndsWith("FadeIn") || clipName.EndsWith("loop"))
                {
                    tutorialAnimator.SetTrigger("exit");
                }

                if (clipName.EndsWith("_1"))
                {
                    tutorialAnimator.SetTrigger("exit");
                }

                // Reports the remaining start count unless the special offer is purchased; the
                // call retries on a null response.
                if (!PurchasingManager.Instance.IsSpecialOfferPurchased())
                {
                    UpdateP2(indicatorsStartCount);
                }
            }
            else
            {
                // Off state: hide the active battery, show both gadget buttons again and hide the
                // crosshair.
                activeBatteryCanvas.alpha = 0;

                zoomBtn.alpha = 1;
                indicatorsBtn.alpha = 1;

                magneticCrosshair.show = 0f;

                indicatorsButton.transition = Selectable.Transition.SpriteSwap;
            }
        }
        get
        {
            return indicatorsEnabled;
        }
    }

    /// <summary>
    /// Retries while the response or its userInfo is null, a few times after a delay.
    /// </summary>
    void UpdateP1(int count, int attempt = 0)
    {
        APIManager.Instance.UpdateP1(count, (response) => {
            if (response == null || response.userInfo == null)
            {
                APIManager.Instance.Retry(this, attempt, () => UpdateP1(count, attempt + 1));
            }
        });
    }

    /// <summary>
    /// Same retry shape as UpdateP1, for the indicator start count; each retry passes attempt + 1
    /// so APIManager.Retry sees how many tries have run.
    /// </summary>
    void UpdateP2(int count, int attempt = 0)
    {
        APIManager.Instance.UpdateP2(count, (response) => {
            if (response == null || response.userInfo == null)
            {
                APIManager.Instance.Retry(this, attempt, () => UpdateP2(count, attempt + 1));
            }
        });
    }


    /// <summary>
    /// Clamps negatives to 0, then updates the text (if assigned), the button sprite (disabled
    /// sprite at 0) and the small battery trigger; setting -1 stores 0 and fires trigger "0".
    /// </summary>
    public  int  IndicatorsCount
    {
        get 
        {
            return indicatorsCount;
        }

        set
        {
            int val = value;

            if (val < 0)
            {
                val = 0;
            }

            indicatorsCount = val;

            if (indicatorsCountTxt != null)
            {
                indicatorsCountTxt.text = val.ToString();
            }

            if (indicatorsCount == 0)
            {
                indicatorsImg.sprite = indicatorsDisabledSprite;
            }
            else
			{
                indicatorsImg.sprite = indicatorsEnabledSprite;
            }

            ShopView.ResetBatteryTriggers(uiBattery_indicators);
            uiBattery_indicators.SetTrigger(val.ToString());
        }
    }
    
    /// <summary>
    /// Zoom counterpart of IndicatorsEnabled with the first two guards swapped: refuse while
    /// indicators run, while zoom already runs, or with no charges left.
    /// </summary>
    public bool ZoomEnabled
    {
        set
        {
            if (value && indicatorsEnabled)
            {
                return;
            }

            if (value && zoomEnabled)
            {
                return;
            }
            
            if (value && zoomCount < 1)
            {
                noGadgetsView.IsShow = true;
                noGadgetsView.chargeInShop_Button.SetActive(false);
                noGadgetsView.GetTimeToNextDay();
                noGadgetsView.playTimer = true;

                return;
            }

            // glasses.Unplay runs only on a real on-to-off change, pairing with glasses.Play in
            // the on branch.
            if (!value && zoomEnabled)
            {
                glasses.Unplay();
            }

            zoomEnabled = value;
            zoomTimer = 0;

            if (value)
            {
                activeBatteryCanvas.alpha = 1;

                zoomBtn.alpha = 0;
                indicatorsBtn.alpha = 0;

                // Goes through the ZoomCount setter for the clamp and UI; this branch gives
                // activeBattery no trigger itself, so Update sets it while zoom runs.
                ZoomCount = zoomCount - 1;

                zoomStartCount--;

                if (zoomStartCount < 0)
                {
                    zoomStartCount = 0;
                }

                zoomButton.transition = Selectable.Transition.None;

                glasses.Play();

                onHelperActivated.Invoke();

                string clipName = string.Empty;
                var clips = tutorialAnimator.GetCurrentAnimatorClipInfo(0);

                if (clips.Length > 0)
                {
                    clipName = clips[0].clip.name;
                }

                if (clipName.EndsWith("FadeIn") || clipName.EndsWith("loop"))
                {
                    tutorialAnimator.SetTrigger("exit");
                }

                if (clipName.EndsWith("_1"))
                {
                    tutorialAnimator.SetTrigger("exit");
                }

                // Reports zoomStartCount through UpdateP1 unless the special offer is purchased.
                if (!PurchasingManager.Instance.IsSpecialOfferPurchased())
                {
                    UpdateP1(zoomStartCount);
                }
            }
            else
            {
                activeBatteryCanvas.alpha = 0;

                zoomBtn.alpha = 1;
                indicatorsBtn.alpha = 1;

                zoomButton.transition = Selectable.Transition.SpriteSwap;

                // Switching zoom off also disables both night-vision effects, their camera and
                // every item's outline; this class only ever switches these off.
                nightVision.enabled = false;
                nightVision2.enabled = false;
                nightVisionCamera.enabled = false;

                foreach (var item in m_CatchItems)
                {
                    item.outline.enabled = false;
                }
            }
        }
        get
        {
            return zoomEnabled;
        }
    }

    /// <summary>
    /// Clamps negatives to 0, updates the count text if assigned and the small battery trigger,
    /// then picks the disabled sprite at 0.
    /// </summary>
    public int ZoomCount
    {
        get => zoomCount;
        set
        {
            int val = value;

            if (val < 0)
            {
                val = 0;
            }

            zoomCount = val;

            if(zoomCountTxt != null)
            {
                zoomCountTxt.text = val.ToString();
            }

            ShopView.ResetBatteryTriggers(uiBattery_zoom);
            uiBattery_zoom.SetTrigger(val.ToString());

            if (zoomCount == 0)
			{
                zoomImg.sprite = zoomDisabledSprite;
            }
            else
			{
                zoomImg.sprite = zoomEnabledSprite;
            }
        }
    }

    /// <summary>
    /// Setting true restarts freezeTimer and stops every item's character animator at speed 0;
    /// setting false puts all of them back to speed 1.
    /// </summary>
    public bool Freeze
    {
        get { return freeze; }
        set
        {
            freeze = value;

            if (freeze)
            {
                freezeTimer = 0;

                foreach (var item in m_CatchItems)
                {
                    item.m_CharacterAnimator.speed = 0;
                }
            }
            else
            {
                foreach (var item in m_CatchItems)
                {
                    item.m_CharacterAnimator.speed = 1;
                }
            }
        }
    }

    private void Start() {}

    /// <summary>
    /// Resets the countdown to gameTime and lets Update start decrementing it.
    /// </summary>
    public void StartGameTimer()
    {
        GameTimer = gameTime;
        gameTimerIsOn = true;
    }

    /// <summary>
    /// The master client runs this on all clients through photonView.RPC, and bot matches call it
    /// directly; it resets and stops the timer before raising GameFinished.
    /// </summary>
    [PunRPC]
    public void RaiseGameFinished()
    {
        onGameOver.Invoke();

        GameTimer = gameTime;
        gameTimerIsOn = false;

        GameFinished();
    }

    /// <summary>
    /// Per frame: match-time sound, countdown by whichever side owns the timer, freeze expiry,
    /// indicator fade, gadget expiry and battery triggers, then touch catching.
    /// </summary>
    private void Update()
    {
        if (catchView.IsPresented)
        {
            setMatchTime(Mathf.RoundToInt(gameTimer));
        }

        if (catchView.IsPresented)
        {
            // Offline solo, with no room and no bot: when the local countdown expires, the round
            // ends by showing LocalTrainingView with the catch count and sending two task events.
            if (PhotonNetwork.room == null && !botBehaviour.isInitialized)
            {
                if (gameTimerIsOn)
                {
                    GameTimer -= Time.deltaTime;

                    // On expiry the timer is reset and stopped, so this block runs once per round.
                    if (GameTimer < 0)
                    {
                        GameTimer = gameTime;
                        gameTimerIsOn = false;

                        onGameOver.Invoke();

                        ViewsManager.Instance.PresentView("LocalTrainingView");

                        catchedCountView.IsShow = true;
                        catchedCountTxt.text = CatchCount.ToString();

                        UserTasksManager.Instance.SendEvent(1, 1);
                        UserTasksManager.Instance.SendEvent(4, CatchManager.Instance.CatchCount);
                    }
                }
            }
            else if (botBehaviour.isInitialized)
            {
                // Bot match: the timer pauses while enemyActivityChecking reports the enemy
                // inactive, and with no checker it always runs.
                if (gameTimerIsOn)
                {
                    if (enemyActivityChecking != null)
                    {
                        if (!enemyActivityChecking.EnemyIsNotActive)
                        {
                            GameTimer -= Time.deltaTime;
                        }
                    }
                    else
					{
                        GameTimer -= Time.deltaTime;
                    }

                    if (GameTimer < 0)
                    {
                        gameTimerIsOn = false;
                        GameTimer = gameTime;

                        RaiseGameFinished();
                    }
                }
            }
            else
            {
                // Online: only the master client counts down, with the same inactivity pause, and
                // it ends the round for everyone through an RPC to All, which includes the master.
                if (PhotonNetwork.isMasterClient)
                {
                    if (gameTimerIsOn)
                    {
                        if (enemyActivityChecking != null)
                        {
                            if (!enemyActivityChecking.EnemyIsNotActive)
                            {
                                GameTimer -= Time.deltaTime;
                            }
                        }
                        else
                        {
                            GameTimer -= Time.deltaTime;
                        }

                        if (GameTimer < 0)
                        {
                            gameTimerIsOn = false;
                            GameTimer = gameTime;

                            photonView.RPC("RaiseGameFinished", PhotonTargets.All);
                        }
                    }
                }
                else
                {
                    // Other clients mirror netTimer.
                    GameTimer = netTimer;
                }
            }
        }

        // Counts freeze time; when it reaches freezeDuration, the Freeze setter restores animator
        // speed 1.
        if (freeze)
        {
            freezeTimer += Time.deltaTime;

            if (freezeTimer >= freezeDuration)
            {
                Freeze = false;
            }
        }

        // Moves a quarter of the remaining gap each frame, so the fade speed depends on frame
        // rate: from 0 toward 1 the alpha goes 0.25, 0.4375, 0.578 and so on.
        m_IndicatorCanvas.alpha = Mathf.Lerp(m_IndicatorCanvas.alpha, indicatorsCurrentAlpha, .25f);

        // If the timeout switches the gadget off in this frame, the setter resets indicatorsTimer
        // to 0, so the trigger below is computed from 0.
        if (IndicatorsEnabled)
        {
            indicatorsTimer += Time.deltaTime;

            if (indicatorsTimer >= indicatorsTimeout)
            {
                IndicatorsEnabled = false;
            }

            // indicatorsCount is already decremented here: with timeout 15 and 2 charges left, the
            // trigger is "3" up to 10 s, "3_blink" after 10 s and "2" after 13 s.
            if (indicatorsTimer > indicatorsTimeout - 2f)
            {
                trigger = indicatorsCount.ToString();
            }
            else if (indicatorsTimer > indicatorsTimeout - 5f)
            {
                trigger = (indicatorsCount + 1).ToString() + "_blink";
            }
            else
            {
                trigger = (indicatorsCount + 1).ToString();
            }

            ShopView.ResetBatteryTriggers(activeBattery);
            activeBattery.SetTrigger(trigger);

            // Drives pomogatorEndSound in the last 5 seconds.
            setPomogatorTime(Mathf.RoundToInt(indicatorsTimer), indicatorsTimeout);
        }
        else
        {
            indicatorsProgressImg.enabled = false;
        }

        // Same timing and trigger rules as the indicators block, using zoomTimer, zoomTimeout and
        // zoomCount.
        if (ZoomEnabled)
        {
            zoomTimer += Time.deltaTime;

            if (zoomTimer >= zoomTimeout)
            {
                ZoomEnabled = false;
            }

            if (zoomTimer > zoomTimeout - 2f)
            {
                trigger = zoomCount.ToString();
            }
            else if (zoomTimer > zoomTimeout - 5f)
            {
                trigger = (zoomCount + 1).ToString() + "_blink";
            }
            else
            {
                trigger = (zoomCount + 1).ToString();
            }

            ShopView.ResetBatteryTriggers(activeBattery);
            activeBattery.SetTrigger(trigger);

            setPomogatorTime(Mathf.RoundToInt(zoomTimer), zoomTimeout);
        }
        else
        {
            zoomProgressImg.enabled = false;
        }

        // Catch input counts only while the enemy is active: the first touch, on the frame it
        // begins, is raycast from m_Camera, and a hit on a CatchItem collider starts its catch
        // animation and plays the catch sound.
        if(!enemyActivityChecking.EnemyIsNotActive && Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                if (Physics.Raycast(m_Camera.ScreenPointToRay(Input.GetTouch(0).position), out RaycastHit hit))
                {
                    CatchItem hitItem = hit.collider.GetComponent<CatchItem>();

                    if (hitItem != null)
                    {
                        hitItem.StartCatchAnimation();

                        m_CatchSound.Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Photon RPC form of Reload's placement; it runs from the given indices so every receiving
    /// client shows the same item at the same placer.
    /// </summary>
    [PunRPC]
    void RemoteReload(int targetCharacterIdx, int targetPlacerIdx)
    {
        CatchItem catchItem = m_CatchItems[targetCharacterIdx];
        magneticCrosshair.targetItem = catchItem;

        catchItem.transform.parent = m_CharactersParent;

        // Every item is hidden and its BoxCollider re-enabled before the chosen one is shown
        // again, so one item is active afterwards.
        foreach (var item in m_CatchItems)
        {
            item.gameObject.SetActive(false);

            item.GetComponent<BoxCollider>().enabled = true;
        }

        catchItem.gameObject.SetActive(true);

        // The item is reset to the "mask" pose and held at speed 0 on both animators, with the
        // board hidden, until a placer type starts an animation below.
        catchItem.transformedProceed = false;

        catchItem.m_CharacterAnimator.Play("mask", 0, 0f);
        catchItem.m_CharacterAnimator.speed = 0;

        catchItem.m_ScrewAnimator.Play("mask", 0, 0f);
        catchItem.m_ScrewAnimator.speed = 0;

        catchItem.board.SetActive(false);

        // With placers, the item takes the placer's transform, then _posA's if set, and the
        // CatchPlacer's type picks the opening animation.
        if (m_ItemPlacers.Length > 0)
        {
            Transform targetItemPlacer = m_ItemPlacers[targetPlacerIdx];

            catchItem.transform.position = targetItemPlacer.position;
            catchItem.transform.rotation = targetItemPlacer.rotation;
            catchItem.transform.localScale = targetItemPlacer.localScale;

            CatchPlacer catchPlacer = targetItemPlacer.GetComponent<CatchPlacer>();

            if (catchPlacer != null)
            {
                CatchPlacer.PlacerType placerType = catchPlacer.placerType;

                catchItem._placer = catchPlacer;

                if (catchPlacer._posA != null)
                {
                    catchItem.transform.position = catchPlacer._posA.position;
                    catchItem.transform.rotation = catchPlacer._posA.rotation;
                    catchItem.transform.localScale = catchPlacer._posA.localScale;
                }

                // standart plays the same peekout_left clip as peekout_left; run and fly also call
                // StartRun, with true only for fly.
                if (placerType == CatchPlacer.PlacerType.standart)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.peekout_left)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.peekout_right)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_right", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.peekout_up)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_up", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.run)
                {
                    catchItem.m_CharacterAnimator.Play("run", 0, 0f);
                    catchItem.StartRun(false);
                }
                else if (placerType == CatchPlacer.PlacerType.fly)
                {
                    catchItem.m_CharacterAnimator.Play("flyAB", 0, 0f);
                    catchItem.StartRun(true);
                }

                // Speed is restored only when the placer has a CatchPlacer; without one, the item
                // stays paused in the mask pose.
                catchItem.m_CharacterAnimator.speed = 1;
            }
        }
        else
        {
            // With no placers, the position is random inside the spawn area footprint, around the
            // area centre; e.g. centre x 5, scale 2, size 10 gives -5..15.
            Bounds bounds = spawnArea.GetComponent<MeshFilter>().mesh.bounds;

            float minX = spawnArea.transform.position.x - spawnArea.transform.localScale.x * bounds.size.x * .5f;
            float minZ = spawnArea.transform.position.z - spawnArea.transform.localScale.z * bounds.size.z * .5f;
            float maxX = spawnArea.transform.position.x + spawnArea.transform.localScale.x * bounds.size.x * .5f;
            float maxZ = spawnArea.transform.position.z + spawnArea.transform.localScale.z * bounds.size.z * .5f;

            // In this branch, position and placer type come from this client's own Random calls,
            // not from the RPC arguments.
            Vector3 spawnPosition = new Vector3(Random.Range(minX, maxX), spawnArea.transform.position.y, Random.Range(minZ, maxZ));
            catchItem.transform.position = spawnPosition;

            // LookAt and then zeroing pitch and roll keeps the item upright while its yaw faces
            // the camera.
            catchItem.transform.LookAt(m_Camera.transform);

            catchItem.transform.eulerAngles = new Vector3(0, catchItem.transform.rotation.eulerAngles.y, 0);

            // Picks one of the six PlacerType values uniformly, since Random.Range(0, 6) for ints
            // returns 0 to 5.
            System.Array values = System.Enum.GetValues(typeof(CatchPlacer.PlacerType));
            CatchPlacer.PlacerType placerType = (CatchPlacer.PlacerType)values.GetValue(Random.Range(0, values.Length));

            if (placerType == CatchPlacer.PlacerType.standart)
            {
                catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.peekout_left)
            {
                catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.peekout_right)
            {
                catchItem.m_CharacterAnimator.Play("peekout_right", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.peekout_up)
            {
                catchItem.m_CharacterAnimator.Play("peekout_up", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.run)
            {
                catchItem.m_CharacterAnimator.Play("run", 0, 0f);
                catchItem.StartRun(false);
            }
            else if (placerType == CatchPlacer.PlacerType.fly)
            {
                catchItem.m_CharacterAnimator.Play("flyAB", 0, 0f);
                catchItem.StartRun(true);
            }

            catchItem.m_CharacterAnimator.speed = 1;
        }
    }

    /// <summary>
    /// Chooses random indices and sends RemoteReload to all clients in the room, the caller
    /// included. Random.Range with ints excludes the upper bound, so an empty m_ItemPlacers gives
    /// placer index 0, which the receiver does not use.
    /// </summary>
    public void RemoteReload()
    {
        int targetCharacterIdx = Random.Range(0, m_CatchItems.Length);
        int targetPlacerIdx = Random.Range(0, m_ItemPlacers.Length);

        photonView.RPC("RemoteReload", PhotonTargets.All, targetCharacterIdx, targetPlacerIdx);
    }

    /// <summary>
    /// Local placement with the same steps as the RPC. In a room where this view is owned locally,
    /// the indices go to the other clients first, so they end on the same item and placer.
    /// </summary>
    public void Reload()
    {
        int targetCharacterIdx = Random.Range(0, m_CatchItems.Length);
        int targetPlacerIdx = Random.Range(0, m_ItemPlacers.Length);

        if (PhotonNetwork.room != null)
        {
            if (photonView.isMine)
            {
                photonView.RPC("RemoteReload", PhotonTargets.Others, targetCharacterIdx, targetPlacerIdx);
            }
        }

        CatchItem catchItem = m_CatchItems[targetCharacterIdx];
        magneticCrosshair.targetItem = catchItem;

        catchItem.transform.parent = m_CharactersParent;

        foreach (var item in m_CatchItems)
        {
            item.gameObject.SetActive(false);

            item.GetComponent<BoxCollider>().enabled = true;
        }

        catchItem.gameObject.SetActive(true);

        catchItem.transformedProceed = false;

        catchItem.m_CharacterAnimator.Play("mask", 0, 0f);
        catchItem.m_CharacterAnimator.speed = 0;

        catchItem.m_ScrewAnimator.Play("mask", 0, 0f);
        catchItem.m_ScrewAnimator.speed = 0;

        catchItem.board.SetActive(false);

        if (m_ItemPlacers.Length > 0)
        {
            Transform targetItemPlacer = m_ItemPlacers[targetPlacerIdx];

            catchItem.transform.position = targetItemPlacer.position;
            catchItem.transform.rotation = targetItemPlacer.rotation;
            catchItem.transform.localScale = targetItemPlacer.localScale;

            CatchPlacer catchPlacer = targetItemPlacer.GetComponent<CatchPlacer>();

            if (catchPlacer != null)
            {
                // _posA, when set, overrides the placer's own transform.
                if (catchPlacer._posA != null)
                {
                    catchItem.transform.position = catchPlacer._posA.position;
                    catchItem.transform.rotation = catchPlacer._posA.rotation;
                    catchItem.transform.localScale = catchPlacer._posA.localScale;
                }

                CatchPlacer.PlacerType placerType = catchPlacer.placerType;

                catchItem._placer = catchPlacer;

                if (placerType == CatchPlacer.PlacerType.standart)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.peekout_left)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.peekout_right)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_right", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.peekout_up)
                {
                    catchItem.m_CharacterAnimator.Play("peekout_up", 0, 0f);
                }
                else if (placerType == CatchPlacer.PlacerType.run)
                {
                    catchItem.m_CharacterAnimator.Play("run", 0, 0f);
                    catchItem.StartRun(false);
                }
                else if (placerType == CatchPlacer.PlacerType.fly)
                {
                    catchItem.m_CharacterAnimator.Play("flyAB", 0, 0f);
                    catchItem.StartRun(true);
                }

                catchItem.m_CharacterAnimator.speed = 1;
            }
        }
        else
        {
            // Same footprint calculation as in RemoteReload: the centre plus or minus half of
            // scale times mesh size on x and z, at the area's y.
            Bounds bounds = spawnArea.GetComponent<MeshFilter>().mesh.bounds;

            float minX = spawnArea.transform.position.x - spawnArea.transform.localScale.x * bounds.size.x * .5f;
            float minZ = spawnArea.transform.position.z - spawnArea.transform.localScale.z * bounds.size.z * .5f;
            float maxX = spawnArea.transform.position.x + spawnArea.transform.localScale.x * bounds.size.x * .5f;
            float maxZ = spawnArea.transform.position.z + spawnArea.transform.localScale.z * bounds.size.z * .5f;

            Vector3 spawnPosition = new Vector3(Random.Range(minX, maxX), spawnArea.transform.position.y, Random.Range(minZ, maxZ));
            catchItem.transform.position = spawnPosition;

            catchItem.transform.LookAt(m_Camera.transform);

            catchItem.transform.eulerAngles = new Vector3(0, catchItem.transform.rotation.eulerAngles.y, 0);

            System.Array values = System.Enum.GetValues(typeof(CatchPlacer.PlacerType));
            CatchPlacer.PlacerType placerType = (CatchPlacer.PlacerType)values.GetValue(Random.Range(0, values.Length));

            if (placerType == CatchPlacer.PlacerType.standart)
            {
                catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.peekout_left)
            {
                catchItem.m_CharacterAnimator.Play("peekout_left", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.peekout_right)
            {
                catchItem.m_CharacterAnimator.Play("peekout_right", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.peekout_up)
            {
                catchItem.m_CharacterAnimator.Play("peekout_up", 0, 0f);
            }
            else if (placerType == CatchPlacer.PlacerType.run)
            {
                catchItem.m_CharacterAnimator.Play("run", 0, 0f);
                catchItem.StartRun(false);
            }
            else if (placerType == CatchPlacer.PlacerType.fly)
            {
                catchItem.m_CharacterAnimator.Play("flyAB", 0, 0f);
                catchItem.StartRun(true);
            }

            catchItem.m_CharacterAnimator.speed = 1;
        }
    }

    /// <summary>
    /// Offline, the next item is placed with Reload and the stored totals are updated; online,
    /// RemoteReload places it on every client and the catch is reported with the user id.
    /// </summary>
    public void Catch(CatchItem catchItem) 
    {
        if (PhotonNetwork.room == null)
        {
            Reload();

            // Lifetime catch total in PlayerPrefs, incremented once per offline catch.
            PlayerPrefs.SetInt("catchedFixies", PlayerPrefs.GetInt("catchedFixies", 0) + 1);
            PlayerPrefs.Save();

            int scoreForLocalGame = PlayerPrefs.GetInt("scoreForLocalGame", 0);

            // Saves catchCount as the best local score only when it beats the stored one; stored 7
            // and current 9 saves 9, while stored 9 and current 9 leaves it alone.
            if (catchCount > scoreForLocalGame)
            {
                PlayerPrefs.SetInt("scoreForLocalGame", catchCount);
                PlayerPrefs.Save();
            }
        }
        else
        {
            RemoteReload();
        }

        if (PhotonNetwork.room != null)
        {
            APIManager.Instance.Catch(APIManager.Instance.GetUserId());
        }
    }

    public WaitingForGameView waitingForGameView;

    public Transform enemyCatchPlacer;

    public EnemyCatchTheFixiesEvent onEnemyCatch;
    public MeCatchTheFixiesEvent onCatch;
    public GameOverEvent onGameOver;

    public HelperActivatedEvent onHelperActivated;

    public string netLocation;

    public string currentLocation;

    public string DesiredLocation
    {
        set
        {
            currentLocation = value;
        }
        get
        {
            return currentLocation;
        }
    }


    /// <summary>
    /// Last battery trigger name that Update computed for the active gadget.
    /// </summary>
    public string trigger;

    public ShopView shopView;

    [Space]
    [Header("Tutorial")]

    public TutorialStage1 tutorialStage1;
}

/// <summary>
/// Spawn marker; with ExecuteInEditMode, OnEnable and Update also run in the editor, so the object
/// name and the A-to-B line appear while editing.
/// </summary>
[ExecuteInEditMode]
public class CatchPlacer : MonoBehaviour
{
    public enum PlacerType
    {
        standart,
        peekout_left,
        peekout_right,
        peekout_up,
        run,
        fly
    }

    public PlacerType placerType = PlacerType.standart;
    public Transform _posA;
    public Transform _posB;
    /// <summary>
    /// Renames the object to its placer type, e.g. "run", and turns _posA and _posB to face each
    /// other when both are set.
    /// </summary>
    private void OnEnable()
    {
        gameObject.name = placerType.ToString();

        if (_posA != null && _posB != null)
        {
            _posA.LookAt(_posB);
            _posB.LookAt(_posA);
        }
    }

    /// <summary>
    /// Draws the A-to-B line with Debug.DrawLine, visible in the Scene view.
    /// </summary>
    void Update()
    {
        if (_posA != null && _posB != null)
        {
            Debug.DrawLine(_posA.position, _posB.position);
        }
    }
}
