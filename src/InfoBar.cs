/*
 * UI panel that shows the player's avatar, name, stars, coin balance, gadget charges and task
 * counts, plus popups for rewards, new tasks and the wait until the next day. OnShow first waits,
 * through a coroutine that polls each frame, until GameServices has a local user or FakePlayer
 * reports a failed login. It then calls RefreshInfo, whose server requests fill the fields as they
 * answer. The task-count handler registered in Awake sets the newTasks and messageTimeS flags that
 * OnShow turns into popups, and it calls OnShow itself while the bar is open. Update counts
 * timeToNextDay down while the time popup is shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using P7.CanvasFlow;
using UnityEngine.Events;
using System;
using System.Collections;
using EasyMobile;

public class InfoBar : MonoBehaviour
{
    [Header("Аватар игрока")]
    public RawImage playerAvatar;

    [Space]
    [Header("Имя игрока")]
    public TextMeshProUGUI playerName;
    public NickNameField _playerName;

    [Space]
    [Header("Звёзды игрока")]
    public StarsPanel playerStars;

    [Space]
    [Header("Баланс")]
    public TextMeshProUGUI playerBalance;

    [Space]
    [Header("Задания (кол-во)")]
    public TextMeshProUGUI playerTasksActive;
    public TextMeshProUGUI playerTasksActive2;

    [Space]
    [Header("Заряды помогаторов")]
    public Animator p1;
    public Animator p2;

    [Space]
    [Header("Аниматор открытия/закрытия")]
    public Animator animator;

    [Space]
    [Header("Всплывашка награждений")]
    public Animator messageRewardAnimator;
    public TextMeshProUGUI messageRewardText;
    public TextMeshProUGUI messageRewardCoins;

    [Space]
    [Header("Всплывашка есть новые задания")]
    public Animator messageNewTasksAnimator;

    [Space]
    [Header("Всплывашка время до новых заданий")]
    public Animator messageTime;
    public TextMeshProUGUI messageTime1;
    public TextMeshProUGUI messageTime2;

    [Space]
    [Header("Кнопка книжки с заданиями")]
    public Animator tasksAnimator;

    [Space]
    [Header("Анимация кнопка назад")]
    public Animator backButton;
    public string backButtonState = "back";

    [Space]
    [Header("Всплывашка когда гаджеты потрачены")]
    public NoInternetView noGadgetsView;

    /// <summary>
    /// Set by the task-count handler when a present task has user count 0. newTasksShowed limits
    /// the new-task popup to one showing for this component's lifetime, since nothing here resets
    /// it.
    /// </summary>
    bool newTasks = false;
    bool newTasksShowed = false;

    /// <summary>
    /// Set when all three present tasks have status 1; OnShow consumes it once to show the
    /// time-to-next-day popup.
    /// </summary>
    public bool messageTimeS = false;
    /// <summary>
    /// Seconds left until the next server midnight, counted down in Update.
    /// </summary>
    public float timeToNextDay = 0;

    public AudioSource taskCompleteSound;
    public Image glassesImg;
    public Image indicatorsImg;
    public Sprite glassesOnSprite;
    public Sprite glassesOffSprite;
    public Sprite indicatorsOnSprite;
    public Sprite indicatorsOffSprite;

    public ShopView shopView;
    public Storyboard shopStoryboard;
    public StartScreenView startScreenView;

    public int lastBalance;

    /// <summary>
    /// Hides the new-task and time popups and stops the task book loop, leaving the bar and the
    /// reward popup as they are.
    /// </summary>
    public void tasksAnimatorClose()
    {
        tasksAnimator.SetBool("loop", false);
        messageNewTasksAnimator.SetBool("show", false);
        messageTime.SetBool("show", false);
    }

    /// <summary>
    /// Holds the single waiting coroutine, so a new OnShow stops the previous one instead of
    /// stacking them.
    /// </summary>
    Coroutine onShowCoroutine;

    IEnumerator onShow()
    {
        while (GameServices.LocalUser == null && !FakePlayer.Instance.userLoginFailed)
        {
            yield return null;
        }
        // Once the wait ends, the check in OnShow passes, so this call does the real work.
        OnShow();
    }
    public void OnShow()
    {
        
        if (GameServices.LocalUser == null && !FakePlayer.Instance.userLoginFailed)
        {
            if (onShowCoroutine != null)
            {
                StopCoroutine(onShowCoroutine);
                onShowCoroutine = null;
            }
            onShowCoroutine = StartCoroutine(onShow());
            return;
        }

        RefreshInfo();
        if (newTasks && !newTasksShowed)
        {
            newTasks = false;
            newTasksShowed = true;
            messageNewTasksAnimator.SetBool("show", true);
            tasksAnimator.SetBool("loop", true);
        }

        // Runs only when no reward is pending; otherwise messageTimeS stays set and a later OnShow
        // retries it.
        if (messageTimeS && UserTasksManager.Instance.rewardReserve.count == 0)
        {
            messageTimeS = false;
            messageTime.SetBool("show", true);

            APIManager.Instance.GetServerTime((string response) => {
                Debug.Log("GET SERVER TIME:" + response);
                DateTime serverTime = DateTime.Now;
                // The server date must match this pattern in the current culture; otherwise
                // ParseExact throws inside the callback and timeToNextDay keeps its old value.
                serverTime = DateTime.ParseExact(JsonUtility.FromJson<APIManager.ServerTme>(response).date, "dd.MM.y HH:mm:ss", null);
                // Takes the midnight after the server time: at 18:30:00 the next midnight is 5.5
                // hours away, so timeToNextDay becomes 19800.
                DateTime nextDayTime = serverTime.AddDays(1).Date;
                Debug.Log("NEXT DATE TIME:" + nextDayTime.ToString("dd.MM.y HH:mm:ss"));
                timeToNextDay = (float)(nextDayTime - serverTime).TotalSeconds;
            });
        }

        // Each reserved reward is announced once, because the reserve is cleared right after its
        // amount is shown.
        if (UserTasksManager.Instance.rewardReserve.count > 0)
        {
            taskCompleteSound.Play();
            Localization.CustomText(messageRewardText, "Задание выполнено!", "Task completed!", "任务完成");
            messageRewardCoins.text = UserTasksManager.Instance.rewardReserve.reward.ToString();
            messageRewardAnimator.SetTrigger("open");
            tasksAnimator.SetBool("loop", true);
            UserTasksManager.Instance.rewardReserve.Clear();
        }
    }  

    public void OnCoinClick()
    {
        shopStoryboard.Present();
    }

    /// <summary>
    /// If both start counts are zero, shows the no-gadgets popup with its shop button and
    /// countdown; otherwise shows the battery info popup.
    /// </summary>
    public void OpenShopOrNoGadgetsView()
    {
        if (PhotonSingleton<CatchManager>.Instance.indicatorsStartCount == 0 && PhotonSingleton<CatchManager>.Instance.zoomStartCount == 0)
        {
            noGadgetsView.IsShow = true;
            noGadgetsView.chargeInShop_Button.SetActive(true);
            noGadgetsView.GetTimeToNextDay();
            noGadgetsView.playTimer = true;
        }
        else
        {
            GlobalContainer.Instance.batteriesInfo.IsShow = true;
        }
    }

    public void Show()
    {
        animator.SetBool("show", true);
    }

    /// <summary>
    /// Besides hiding the bar, closes every popup the bar can open and stops the task book loop.
    /// </summary>
    public void Close()
    {
        animator.SetBool("show", false);
        messageRewardAnimator.SetTrigger("close");
        tasksAnimator.SetBool("loop", false);
        messageNewTasksAnimator.SetBool("show", false);
        messageTime.SetBool("show", false);
    }

    /// <summary>
    /// Acts only while the shop view is presented, and then returns to the start screen.
    /// </summary>
    public void Back()
    {
        if (shopView.IsPresented)
        {
            ViewsManager.Instance.PresentView("StartScreenView");
        }
    }

    /// <summary>
    /// The parts fill in independently, in whatever order their answers arrive.
    /// </summary>
    public void RefreshInfo()
    {
        RefreshPlayerAvatarAndName();
        RefreshAvatar();
        OnRanksReceived();
        RefreshBalanceAndPomogators();
    }

    void RefreshAvatar(int attempt = 0)
    {
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), (APIManager.UserInfoContainer response) =>
        {
            if (response == null || response.userInfo == null)
            {
                // A missing answer goes to APIManager.Retry with the attempt count, which may call
                // this again with attempt + 1.
                APIManager.Instance.Retry(this, attempt, () => RefreshAvatar(attempt + 1));
                return;
            }
            // The server avatar number is 1-based and is clamped into the array: 3 gives index 2,
            // 0 or less gives 0, and values past the end give the last texture.
            int avatarId = Mathf.Clamp(response.userInfo.avatar - 1, 0, APIManager.Instance.intAvatars.Length - 1);

            playerAvatar.texture = APIManager.Instance.intAvatars[avatarId];
            PhotonSingleton<PhotonManager>.Instance.lastAvatar = response.userInfo.avatar;
        });
    }

    void RefreshPlayerAvatarAndName()
    {
        // When there is no local user after a failed login, the fake player's name is shown
        // instead.
        if (GameServices.LocalUser == null && FakePlayer.Instance.userLoginFailed)
        {
            _playerName.SetText(FakePlayer.Instance.GetFakePlayerInfo().userName);
            return;
        }

        // Only the name is used; if the avatar wait times out, the name is left unchanged.
        GameServicesGetAvatar.Instance.GetAvatar(delegate (Texture2D avatar, string name) {
            _playerName.SetText(name);
        });
    }

    void RefreshBalanceAndPomogators(int attempt = 0)
    {
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), (APIManager.UserInfoContainer userInfoContainer) =>
        {
            if (userInfoContainer == null || userInfoContainer.userInfo == null)
            {
                APIManager.Instance.Retry(this, attempt, () => RefreshBalanceAndPomogators(attempt + 1));
                return;
            }
            playerStars.Animate(userInfoContainer.userInfo.totalScore);
            playerBalance.text = userInfoContainer.userInfo.balance.ToString();
            lastBalance = userInfoContainer.userInfo.balance;

            // A charge below 5 shows tutorial 5, but only on the start screen and only after
            // tutorials 1 and 4 are finished.
            if (userInfoContainer.userInfo.p1 < 5 || userInfoContainer.userInfo.p2 < 5)
            {
                if (startScreenView.IsPresented && startScreenView.tutorial_01.isFinished() && startScreenView.tutorial_04.isFinished())
                {
                    startScreenView.tutorial_05.Show();
                }
            }

            // Triggers are reset before the one named by the count is set, so an older trigger
            // does not fire too. For example, p1 = 3 sets trigger "3".
            ShopView.ResetBatteryTriggers(p1);
            ShopView.ResetBatteryTriggers(p2);
            p1.SetTrigger(userInfoContainer.userInfo.p1.ToString());
            p2.SetTrigger(userInfoContainer.userInfo.p2.ToString());

            // p2 drives the indicators icon and p1 drives the glasses icon; each icon is off only
            // at zero.
            if (userInfoContainer.userInfo.p2 == 0)
            {
                indicatorsImg.sprite = indicatorsOffSprite;
            }
            else
            {
                indicatorsImg.sprite = indicatorsOnSprite;

            }

            if (userInfoContainer.userInfo.p1 == 0)
            {
                glassesImg.sprite = glassesOffSprite;
            }
            else
            {
                glassesImg.sprite = glassesOnSprite;

            }
        });
    }

    void OnRanksReceived()
    {
    }

    private void Awake()
    {
        // Both login success and login failure refresh the bar, since RefreshPlayerAvatarAndName
        // handles either case.
        GameServices.UserLoginSucceeded += () => RefreshInfo();
        GameServices.UserLoginFailed += () => RefreshInfo();

        UserTasksManager.Instance.onRewarded += Instance_onRewarded;
        // Runs on each task-count update: it shows the count on both labels, then derives the
        // popup flags. A task counts only when it exists with a nonzero id. For example, low and
        // middle with status 1 and hard with status 0 give 2, so messageTimeS is not set.
        UserTasksManager.Instance.onTasksCount += (count) => {
            playerTasksActive.text = count.ToString();
            playerTasksActive2.text = count.ToString();

            int newCount = 0;
            if (UserTasksManager.Instance.taskLow != null && UserTasksManager.Instance.taskLow.id != 0)
                if (UserTasksManager.Instance.userTaskLow.count == 0)
                {
                    newCount++;
                }

            if (UserTasksManager.Instance.taskMiddle != null && UserTasksManager.Instance.taskMiddle.id != 0)
                if (UserTasksManager.Instance.userTaskMiddle.count == 0)
                {
                    newCount++;
                }

            if (UserTasksManager.Instance.taskHard != null && UserTasksManager.Instance.taskHard.id != 0)
                if (UserTasksManager.Instance.userTaskHard.count == 0)
                {
                    newCount++;
                }

            // newTasks is raised only here; OnShow clears it.
            if (newCount > 0)
            {
                newTasks = true;
            }

            newCount = 0;
            if (UserTasksManager.Instance.taskLow != null && UserTasksManager.Instance.taskLow.id != 0)
                if (UserTasksManager.Instance.userTaskLow.status == 1)
                {
                    newCount++;
                }

            if (UserTasksManager.Instance.taskMiddle != null && UserTasksManager.Instance.taskMiddle.id != 0)
                if (UserTasksManager.Instance.userTaskMiddle.status == 1)
                {
                    newCount++;
                }

            if (UserTasksManager.Instance.taskHard != null && UserTasksManager.Instance.taskHard.id != 0)
                if (UserTasksManager.Instance.userTaskHard.status == 1)
                {
                    newCount++;
                }

            if (newCount == 3)
            {
                messageTimeS = true;
            }

            Debug.Log("COUNT " + newCount);

            // Applies the new flags at once only while the bar is open; otherwise the next OnShow
            // does.
            if (animator.GetBool("show"))
                OnShow();

        };
    }

    /// <summary>
    /// A reward changes the balance and the charges, so only that part is refreshed.
    /// </summary>
    private void Instance_onRewarded()
    {
        RefreshBalanceAndPomogators();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (messageTime.GetBool("show"))
        {
            // Counts down in frame time: 3725 seconds shows "01:02" and ":05".
            timeToNextDay -= Time.deltaTime;
            TimeSpan t = TimeSpan.FromSeconds(timeToNextDay);
            messageTime1.text = t.ToString(@"hh\:mm");
            messageTime2.text = t.ToString(@"\:ss");
        }
    }
}
