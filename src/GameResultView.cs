/*
 * Shows the end-of-match screen. When presentation finishes, OnPresented fills in the names and
 * score, leaves the network room and reports task events. It then picks Win, Defeat or Draw by
 * comparing the local catch count with the enemy's last score. Each outcome restyles the panels
 * and rating rows, bumps a RankManager counter and reports the result to the server. The reply
 * comes back through a callback that resends failed requests and passes user info to
 * OnReceiveUserInfo, which shows the points change and fills four rating rows through GetUsers and
 * CalculateRatingTable. Replies that arrive after Close are dropped, because OnReceiveUserInfo
 * checks isPresented.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Advertisements;

public class GameResultView : MonoBehaviour, IView
{
    public string ViewID { get { return viewID; } }
    public bool IsPresented { get { return isPresented; } }
    public bool IsInitialView { get { return isInitialView; } }

    /// <summary>
    /// Serialized, so the default ID can be replaced per instance in the inspector.
    /// </summary>
    [SerializeField]
    private string viewID = "GameResultView";
    [SerializeField]
    private bool isInitialView = true;

    /// <summary>
    /// Set true only in OnPresented and false only in Close; the server callbacks and Update check
    /// it before touching the UI.
    /// </summary>
    [SerializeField]
    private bool isPresented;

    public Animation m_Animation;
    public TextMeshProUGUI m_playerText;
    public NickNameField _playerText;
    public TextMeshProUGUI m_enemyText;
    public TextMeshProUGUI m_resultText;
    public TextMeshProUGUI m_resultText2;
    public RawImage m_playerAvatar;
    public RawImage m_enemyAvatar;
    public Image resultLabelContainer;
    public Sprite resultLabelContainerWin;
    public Sprite resultLabelContainerDefeat;
    public Image playerNameContainer;
    public Sprite playerNameContainerWin;
    public Sprite playerNameContainerDefeat;
    public Image gettedPointsContainer;
    public Sprite gettedPointsContainerWin;
    public Sprite gettedPointsContainerDefeat;
    /// <summary>
    /// The four leaderboard rows, top to bottom. Each outcome method recolours the first colour key
    /// of each row's first switchable element, so index 0 must exist on both lists.
    /// </summary>
    public UIRatingItem ratingItem0;
    public UIRatingItem ratingItem1;
    public UIRatingItem ratingItem2;
    public UIRatingItem ratingItem3;
    public Color ratingColorDefeat;
    public Color ratingColorWin;
    public StarsPanel starsPanel;
    /// <summary>
    /// Holds the signed score change. OnPresented clears it, and it stays empty until the server's
    /// reply reaches OnReceiveUserInfo.
    /// </summary>
    public TextMeshProUGUI addPoints;

    /// <summary>
    /// Only starts the animation. isPresented stays false until OnPresented runs, so this guard
    /// does not block a second call made while the animation is still running.
    /// </summary>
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
        // Cleared even when the view was not presented, so a second Close plays no animation.
        isPresented = false;
    }

    public void OnPresented()
    {
        // Set first, because the callbacks started below and in the outcome methods drop their
        // results while it is false.
        isPresented = true;

        // Asynchronous; the avatar texture is assigned later, when the reply arrives.
        GetPlayerInfo();

        _playerText.SetText(APIManager.Instance.GetUserName());

        m_enemyText.text = PhotonSingleton<PhotonManager>.Instance.lastEnemyName;
        // Formatted as "local - enemy"; for example, 5 catches against an enemy score of 3 gives
        // "5 - 3".
        m_resultText.text = PhotonSingleton<CatchManager>.Instance.CatchCount.ToString() + " - " + PhotonSingleton<CatchManager>.Instance.lastEnemyScore.ToString();

        addPoints.text = string.Empty;

        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }

        // Event ids are passed as plain numbers. Ids 5 and 6 receive the catch count, and ids 2
        // and 3 receive one per finished game.
        UserTasksManager.Instance.SendEvent(5, PhotonSingleton<CatchManager>.Instance.CatchCount);
        UserTasksManager.Instance.SendEvent(6, PhotonSingleton<CatchManager>.Instance.CatchCount);

        UserTasksManager.Instance.SendEvent(2, 1);
        UserTasksManager.Instance.SendEvent(3, 1);

        // forceWin is a one-shot flag. It is cleared before Win, so the next presentation compares
        // scores again. This branch also reports a defeat for netEnemyId and returns early, which
        // is why it adds its own TotalGamesScore increment.
        if (forceWin)
        {
            this.forceWin = false;
            Win();
            RankManager.Instance.TotalGamesScore += 1;
            APIManager.Instance.Defeat(PhotonSingleton<CatchManager>.Instance.netEnemyId, (response, id) => { });
            return;
        }
        else if (PhotonSingleton<CatchManager>.Instance.lastEnemyScore > PhotonSingleton<CatchManager>.Instance.CatchCount)
        {
            // Worked cases: 2 catches against an enemy score of 4 gives Defeat, 4 against 2 gives
            // Win, and 3 against 3 falls through to Draw.
            Defeat();
        }
        else if (PhotonSingleton<CatchManager>.Instance.lastEnemyScore < PhotonSingleton<CatchManager>.Instance.CatchCount)
        {
            Win();
        }
        else
        {
            Draw();
        }
        // Reached from all three score comparisons, so each non-forced game adds exactly one.
        RankManager.Instance.TotalGamesScore += 1;
    }

    /// <summary>
    /// Invoked by Update when Escape is pressed, before the view switches to StartScreenView.
    /// </summary>
    public UnityEvent onBackPressed;

    /// <summary>
    /// When the match was against an initialized bot, the bot's record receives a defeat and the
    /// bot is stopped. The screen then gets the win sprites and colours, WinGamesScore grows, and
    /// the local user's win goes to the server with win_callback handling the reply.
    /// </summary>
    public void Win()
    {
        Localization.CustomText(m_resultText2, "Ты выиграл!", "You won!", "你赢了！");

        UserTasksManager.Instance.SendEvent(7, 1);
        UserTasksManager.Instance.SendEvent(8, 1);

        if (PhotonSingleton<CatchManager>.Instance.botBehaviour.isInitialized)
        {
            APIManager.Instance.Defeat(PhotonSingleton<CatchManager>.Instance.botBehaviour.botId, (response, id) => { });
            PhotonSingleton<CatchManager>.Instance.botBehaviour.Stop();
        }

        resultLabelContainer.sprite = resultLabelContainerWin;
        playerNameContainer.sprite = playerNameContainerWin;
        gettedPointsContainer.sprite = gettedPointsContainerWin;

        // Only the first colour key of the first switchable element is changed; any other keys
        // keep their colours.
        ratingItem0.colorSwitchableElements[0].colorKeys[0].color = ratingColorWin;
        ratingItem1.colorSwitchableElements[0].colorKeys[0].color = ratingColorWin;
        ratingItem2.colorSwitchableElements[0].colorKeys[0].color = ratingColorWin;
        ratingItem3.colorSwitchableElements[0].colorKeys[0].color = ratingColorWin;
        RankManager.Instance.WinGamesScore += 1;
        APIManager.Instance.Win(APIManager.Instance.GetUserId(), win_callback);
    }

    /// <summary>
    /// One counter shared by win_callback, draw_callback and defeat_callback. It is set back to 0
    /// on success, or when Retry declines to send again.
    /// </summary>
    private int resultAttempt;

    /// <summary>
    /// A failed request resends the same win a few times after a delay (on APIManager, so the
    /// retries outlive this view); a reply without userInfo is not sent again.
    /// </summary>
    void win_callback(APIManager.UserInfoContainer response, string userID)
    {
        if (response == null || response.userInfo == null)
        {
            // Only a failed request is sent again: a server that answered has counted the game.
            if (response == null)
            {
                // Retry's boolean decides the count. True means another send was scheduled, so the
                // count moves from 0 to 1, then to 2, and so on. False means no more sends, and
                // the count returns to 0.
                resultAttempt = APIManager.Instance.Retry(APIManager.Instance, resultAttempt, () => APIManager.Instance.Win(userID, win_callback)) ? resultAttempt + 1 : 0;
            }
            return;
        }
        // Reset so that a later game's failures start again from attempt 0.
        resultAttempt = 0;
        OnReceiveUserInfo(response);
    }

    /// <summary>
    /// Sets the flag that the next OnPresented consumes to show a win regardless of score.
    /// </summary>
    public void forceWinFunc()
    {
        this.forceWin = true;
    }
    public bool forceWin;
    /// <summary>
    /// A draw uses the same sprites and rating colours as a defeat. An initialized bot receives a
    /// draw too, and is stopped.
    /// </summary>
    public void Draw()
    {
        Localization.CustomText(m_resultText2, "ничья!", "Draw!","平局" );

        if (PhotonSingleton<CatchManager>.Instance.botBehaviour.isInitialized)
        {
            APIManager.Instance.Draw(PhotonSingleton<CatchManager>.Instance.botBehaviour.botId, (response, id) => { });
            PhotonSingleton<CatchManager>.Instance.botBehaviour.Stop();
        }

        resultLabelContainer.sprite = resultLabelContainerDefeat;
        playerNameContainer.sprite = playerNameContainerDefeat;
        gettedPointsContainer.sprite = gettedPointsContainerDefeat;

        ratingItem0.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        ratingItem1.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        ratingItem2.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        ratingItem3.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        

        RankManager.Instance.DrawGamesScore += 1;
        // Retries in draw_callback on a failed request, like the win path.
        APIManager.Instance.Draw(APIManager.Instance.GetUserId(), draw_callback);
    }

    /// <summary>
    /// Same shape as win_callback, but a failed request resends Draw for the same userID.
    /// </summary>
    void draw_callback(APIManager.UserInfoContainer response, string userID)
    {
        if (response == null || response.userInfo == null)
        {
            // Only a failed request is sent again: a server that answered has counted the game.
            if (response == null)
            {
                resultAttempt = APIManager.Instance.Retry(APIManager.Instance, resultAttempt, () => APIManager.Instance.Draw(userID, draw_callback)) ? resultAttempt + 1 : 0;
            }
            return;
        }
        resultAttempt = 0;
        OnReceiveUserInfo(response);
    }

    /// <summary>
    /// Mirrors Win. An initialized bot is reported as winning and then stopped, and the local
    /// user's defeat goes to the server with defeat_callback.
    /// </summary>
    public void Defeat()
    {
        Localization.CustomText(m_resultText2, "Ты проиграл!", "You lose!","你输了" );
        if (PhotonSingleton<CatchManager>.Instance.botBehaviour.isInitialized)
        {
            APIManager.Instance.Win(PhotonSingleton<CatchManager>.Instance.botBehaviour.botId, (response, id) => { });
            PhotonSingleton<CatchManager>.Instance.botBehaviour.Stop();
        }
        resultLabelContainer.sprite = resultLabelContainerDefeat;
        playerNameContainer.sprite = playerNameContainerDefeat;
        gettedPointsContainer.sprite = gettedPointsContainerDefeat;

        ratingItem0.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        ratingItem1.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        ratingItem2.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        ratingItem3.colorSwitchableElements[0].colorKeys[0].color = ratingColorDefeat;
        RankManager.Instance.DefeatGamesScore += 1;
        // Retries in defeat_callback on a failed request.
        APIManager.Instance.Defeat(APIManager.Instance.GetUserId(), defeat_callback);
    }

    /// <summary>
    /// Same shape as win_callback, but a failed request resends Defeat for the same userID.
    /// </summary>
    void defeat_callback(APIManager.UserInfoContainer response, string userID)
    {
        if (response == null || response.userInfo == null)
        {
            // Only a failed request is sent again: a server that answered has counted the game.
            if (response == null)
            {
                resultAttempt = APIManager.Instance.Retry(APIManager.Instance, resultAttempt, () => APIManager.Instance.Defeat(userID, defeat_callback)) ? resultAttempt + 1 : 0;
            }
            return;
        }
        resultAttempt = 0;
        OnReceiveUserInfo(response);
    }

    public NoInternetView wantAds;

    public void ScoreReposted(bool callback)
    {
    }

    public void OnPresent()
    {
        // Activating the object first lets the present animation run. OnClosed deactivates it
        // again.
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
    /// Retries after a delay, a few times, until userInfo arrives. The avatar field is 1-based, so avatar 1 maps
    /// to intAvatars[0]. Out-of-range values are clamped, so 0 or a negative value shows the first
    /// avatar.
    /// </summary>
    public void GetPlayerInfo(int attempt = 0)
    {
        // Each retry calls this method again with attempt raised by one, and Retry receives this
        // view as its host. Example of the clamp at the top end: avatar 9 with five textures gives
        // index 4, the last texture.
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), response =>
        {
            if (response == null || response.userInfo == null)
            {
                APIManager.Instance.Retry(this, attempt, () => GetPlayerInfo(attempt + 1));
                return;
            }

            int avatarIndex = Mathf.Clamp(response.userInfo.avatar - 1, 0, APIManager.Instance.intAvatars.Length - 1);
            Texture2D avatar = APIManager.Instance.intAvatars[avatarIndex];

            // A null texture in the list leaves whatever avatar was shown before.
            if (avatar != null)
            {
                m_playerAvatar.texture = avatar;
            }
        });
    }

    private void OnReceiveUserInfo(APIManager.UserInfoContainer response)
    {
        // Late replies, arriving after Close, change nothing.
        if (!IsPresented)
        {
            return;
        }
        starsPanel.Animate(response.userInfo.totalScore);
        // The change is measured against the score recorded before the game. For example, 120
        // against 100 shows "+20", 90 against 100 shows "-10" (ToString supplies the minus sign),
        // and no change shows "0".
        int pointsDelta = response.userInfo.totalScore- RankManager.Instance.preGameScore;
        addPoints.text = pointsDelta.ToString();
        if (pointsDelta>0)
        {
            addPoints.text = "+" + addPoints.text;
        }
        Debug.Log("getallusers_05");
        // Asynchronous; the rating rows are filled only when the user list arrives.
        GetUsers(response);
        // The rank index starts at 0, so event 9 receives a 1-based rank.
        int userRankIdx = RankManager.Instance.GetUserRankIdx(response.userInfo.totalScore);
        UserTasksManager.Instance.SendEvent(9, userRankIdx + 1);
    }

    /// <summary>
    /// A reply with an empty list also counts as a failure, so this retries, a few times after a
    /// delay, until at least one user comes back.
    /// </summary>
    public void GetUsers(APIManager.UserInfoContainer localUser, int attempt = 0)
    {
        // localUser is carried through every retry, so the final table can still place the local
        // player.
        APIManager.Instance.GetAllUsersInfo(response =>
        {
            if (response == null || response.users==null || response.users.Length==0)
            {
                APIManager.Instance.Retry(this, attempt, () => GetUsers(localUser, attempt + 1));
                return;
            }
            CalculateRatingTable(response, localUser);
        });
    }

    private void Instance_EnemyAvatarLoaded()
    {
    }

    private void Instance_PlayerAvatarLoaded()
    {
    }

    private void Update()
    {
        // Escape is ignored while the view is not presented, and also while the shop is open.
        if (!IsPresented)
        {
            return;
        }

        // GetKeyDown fires once per press, so a single press invokes onBackPressed once.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (GlobalContainer.Instance.shopViewIsPresented)
            {
                return;
            }
            onBackPressed.Invoke();
            // The listeners run before the view switch, so they still see this view presented.
            ViewsManager.Instance.PresentView("StartScreenView");
        }
    }

    /// <summary>
    /// Sorts users by totalScore, highest first, and shows as many rows as there are users, up to
    /// four. The local player is matched by nickName; a player not in the list is added below
    /// everyone else. Lists longer than four show the top two followed by two rows near the player
    /// or at the bottom. Each rank label is the position plus one.
    /// </summary>
    private void CalculateRatingTable(APIManager.UsersInfoContainer usersInfo, APIManager.UserInfoContainer localUser)
    {
        APIManager.UsersInfoContainer userArray = usersInfo;
        if (userArray == null || userArray.users == null)
        {
            // A null container or list becomes an empty list, so it takes the zero-user path
            // below.
            userArray = new APIManager.UsersInfoContainer();
            userArray.users = new APIManager.UserInfo[0];
        }
        List<APIManager.UserInfo> users = userArray.users.ToList();
        // OrderByDescending is stable, so users with equal scores keep the server's order.
        users = users.OrderByDescending(u => u.totalScore).ToList();
        // Every row's loaded flag is reset before new data is written into it.
        ratingItem0.loaded = false;
        ratingItem1.loaded = false;
        ratingItem2.loaded = false;
        ratingItem3.loaded = false;
        if (users.Count >= 4)
        {
            ratingItem0.gameObject.SetActive(true);
            ratingItem1.gameObject.SetActive(true);
            ratingItem2.gameObject.SetActive(true);
            ratingItem3.gameObject.SetActive(true);
        }
        else if (users.Count == 3)
        {
            ratingItem0.gameObject.SetActive(true);
            ratingItem1.gameObject.SetActive(true);
            ratingItem2.gameObject.SetActive(true);
            ratingItem3.gameObject.SetActive(false);
        }
        else if (users.Count == 2)
        {
            ratingItem0.gameObject.SetActive(true);
            ratingItem1.gameObject.SetActive(true);
            ratingItem2.gameObject.SetActive(false);
            ratingItem3.gameObject.SetActive(false);
        }
        else if (users.Count == 1)
        {
            ratingItem0.gameObject.SetActive(true);
            ratingItem1.gameObject.SetActive(false);
            ratingItem2.gameObject.SetActive(false);
            ratingItem3.gameObject.SetActive(false);
        }
        else if (users.Count == 0)
        {
            ratingItem0.gameObject.SetActive(false);
            ratingItem1.gameObject.SetActive(false);
            ratingItem2.gameObject.SetActive(false);
            ratingItem3.gameObject.SetActive(false);
        }

        bool containLocalUser = false;
        int localIndex = 0;
        // The loop does not stop at the first match, so a nickname listed twice resolves to its
        // last position.
        for (int i=0;i<users.Count;i++)
        {
            if (users[i].nickName==localUser.userInfo.nickName)
            {
                containLocalUser = true;
                localIndex = i;
            }
        }

        // A local user not found in the list is shown after everyone else, with rank Count+1 and
        // its own total score. With three or fewer users, it takes the first free row, which is
        // activated for it.
        if (!containLocalUser)
        {
            if (users.Count == 0)
            {
                ratingItem0.gameObject.SetActive(true);
                ratingItem0.SetData((users.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (users.Count == 1)
            {
                ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);

                ratingItem1.gameObject.SetActive(true);
                ratingItem1.SetData((users.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (users.Count == 2)
            {
                ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
                ratingItem2.gameObject.SetActive(true);
                ratingItem2.SetData((users.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (users.Count == 3)
            {
                ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
                ratingItem2.SetData("3", users[2].totalScore.ToString(), users[2].totalScore, users[2]);
                ratingItem3.gameObject.SetActive(true);
                ratingItem3.SetData((users.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (users.Count > 3)
            {
                // The player is not in a list of more than three. The rows show ranks 1, 2, the
                // last user, and then the player at Count+1; for example, ten users give 1, 2, 10,
                // 11.
                ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
                ratingItem2.SetData(users.Count.ToString(),
                       users[users.Count - 1].totalScore.ToString(), users[users.Count - 1].totalScore, users[users.Count - 1]);
                ratingItem3.SetData((users.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }

        }
        else
        {
            if (users.Count == 1)
            {
                ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
            }
            else if (users.Count == 2)
            {
                ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
            }
            else if (users.Count == 3)
            {
                ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
                ratingItem2.SetData("3", users[2].totalScore.ToString(), users[2].totalScore, users[2]);
            }
            else if (users.Count > 3)
            {
                // The player is in the top two. The rows show ranks 1, 2, Count-1 and Count; for
                // example, ten users give 1, 2, 9, 10.
                if (localIndex == 0 || localIndex==1)
                {
                    //first user
                    ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                    ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
                    ratingItem2.SetData((users.Count-1).ToString(),
                        users[users.Count - 2].totalScore.ToString(), users[users.Count-2].totalScore, users[users.Count - 2]);
                    ratingItem3.SetData(users.Count.ToString(),
                        users[users.Count - 1].totalScore.ToString(), users[users.Count - 1].totalScore, users[users.Count - 1]);
                }
                else if (localIndex == users.Count - 1)
                {
                    //last user
                    ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                    ratingItem1.SetData("2",
                        users[1].totalScore.ToString(), users[1].totalScore, users[1]);
                    // The player is last, so the same four ranks as the top-two case put the
                    // player in the final row.
                    ratingItem2.SetData((users.Count-1).ToString(),
                        users[users.Count - 2].totalScore.ToString(), users[users.Count-2].totalScore, users[users.Count - 2]);
                    ratingItem3.SetData(users.Count.ToString(),
                        users[users.Count - 1].totalScore.ToString(), users[users.Count - 1].totalScore, users[users.Count - 1]);
                }
                else
                {
                    //anyOne user
                    ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
                    ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
                    // The player is in the middle, so rows three and four show the player and the
                    // next user below. For example, ten users with localIndex 4 give ranks 5 and
                    // 6. Index localIndex + 1 exists because the last-position case was handled
                    // above.
                    ratingItem2.SetData((localIndex + 1).ToString(), users[localIndex].totalScore.ToString(), users[localIndex].totalScore, users[localIndex]);
                    ratingItem3.SetData((localIndex + 2).ToString(),
                        users[localIndex + 1].totalScore.ToString(), users[localIndex + 1].totalScore, users[localIndex + 1]);
                }
            }
        }

        // For one or two users, the top rows are written again with the same entries as above. A
        // row holding an unlisted local player (row 1 or 2) is not touched.
        if (users.Count == 1)
        {
            ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
        }
        else if (users.Count == 2)
        {
            ratingItem0.SetData("1", users[0].totalScore.ToString(), users[0].totalScore, users[0]);
            ratingItem1.SetData("2", users[1].totalScore.ToString(), users[1].totalScore, users[1]);
        }

    }


}
