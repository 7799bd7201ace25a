/*
 * Shows the player's own statistics and a four-row leaderboard each time the view is presented.
 * OnPresented starts a chain: GetUserInfo fetches the local user, fills the left panel and then
 * calls GetUsers, whose reply goes with that local user to CalculateRatingTable to fill the four
 * UIRatingItem rows. The right panel is activated only once that second reply arrives. Present,
 * OnPresented, Close and OnClosed follow the IView cycle. The isPresented flag, set in OnPresented
 * and cleared in Close, gates both Update and the table fill. Update also handles the back key and
 * lets an active tutorial clip consume it first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon;
using UnityEngine.Networking;
using TMPro;
using System.Linq;
using UnityEngine.Events;

public class MainRatingView : PunBehaviour, IView
{
    [SerializeField]
    private string viewID = "MainRatingView";
    [SerializeField]
    private bool isInitialView = true;
    /// <summary>
    /// True only between OnPresented and Close. Present does not set it, so while the view is still
    /// animating in, Update ignores input and CalculateRatingTable ignores replies.
    /// </summary>
    [SerializeField]
    private bool isPresented = false;

    public Animation m_Animation;

    //USER INFO
    public RawImage playerAvatar;
    public TextMeshProUGUI playerName;
    public NickNameField _playerName;
    public TextMeshProUGUI m_TotalGamesScore;
    public TextMeshProUGUI m_CatchedFixiesScore;
    public TextMeshProUGUI m_WinGamesScore;
    public TextMeshProUGUI m_DefeatGamesScore;
    public TextMeshProUGUI m_DrawGamesScore;

    //RATING TABLE ITEMS
    public UIRatingItem uiRatingItem01;
    public UIRatingItem uiRatingItem02;
    public UIRatingItem uiRatingItem03;
    public UIRatingItem uiRatingItem04;

    //STARS PANEL
    public StarsPanel starsPanel;

    //PANELS
    public GameObject leftPanel;
    public GameObject rightPanel;

    //INFO BAR
    public InfoBar infoBar;

    private int ebal_tvoy_rot;

    //DEBUG UI
    public int score = 0;

    [Space]
    [Header("Tutorial")]
    public Animator tutorialAnimator;
    /// <summary>
    /// Once true, OnPresented no longer plays the Slide3_FadeIn tutorial clip. OnPresented sets it
    /// after the first play, and it can also be set through Slide2_completed.
    /// </summary>
    public bool slide2_completed = false;

    //ANDROID BACK BUTTON
    [Space]
    public BackPressedByUser onBackPressed;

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
    /// <summary>
    /// Hides both panels so data from an earlier visit does not show while the view animates in.
    /// They come back only when the server replies arrive.
    /// </summary>
    public void Present()
    {
        if (IsPresented == false)
        {
            m_Animation.Play("ViewPresent");
        }

        rightPanel.SetActive(false);
        leftPanel.SetActive(false);
    }

    /// <summary>
    /// The close clip plays only if the view was fully presented, but the flag is cleared either
    /// way, so replies still pending stop filling the table.
    /// </summary>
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
        infoBar.Close();

        rightPanel.SetActive(false);
        leftPanel.SetActive(false);

        // Each presentation requests the data again, so the panels reflect the server state at
        // that moment.
        GetUserInfo();

        // The tutorial clip plays at most once while slide2_completed stays true, and only when
        // the API manager reports a first start.
        if (Singleton<APIManager>.Instance.isFirstInit == true && slide2_completed == false)
        {
            tutorialAnimator.Play("Slide3_FadeIn");
            slide2_completed = true;
        }
    }

    /// <summary>
    /// attempt is 0 on the first call from OnPresented and grows by one each time the request is
    /// re-issued. It is handed to Retry with every failure.
    /// </summary>
    public void GetUserInfo(int attempt = 0)
    {
        // A null reply or null userInfo re-issues the request a few times after a delay; the panel
        // stays hidden until the server answers.
        Singleton<APIManager>.Instance.GetUserInfo(Singleton<APIManager>.Instance.GetUserId(), delegate (APIManager.UserInfoContainer response)
        {
            if (response == null || response.userInfo == null)
            {
                Singleton<APIManager>.Instance.Retry(this, attempt, () => GetUserInfo(attempt + 1));
                return;
            }

            int avatarCount = Singleton<APIManager>.Instance.intAvatars.Length;
            // avatar is a one-based index into intAvatars, so it is shifted to zero-based and
            // clamped. With 5 avatars, a value of 3 picks index 2, 0 picks index 0 and 9 picks
            // index 4.
            int avatarIndex = Mathf.Clamp(response.userInfo.avatar - 1, 0, avatarCount - 1);

            Texture2D avatar = Singleton<APIManager>.Instance.intAvatars[avatarIndex];

            // A null slot keeps whatever texture the RawImage already had.
            if (avatar != null)
            {
                playerAvatar.texture = avatar;
            }

            m_TotalGamesScore.text = response.userInfo.totalGames.ToString();
            m_CatchedFixiesScore.text = response.userInfo.catchedFixies.ToString();
            m_WinGamesScore.text = response.userInfo.wins.ToString();
            m_DefeatGamesScore.text = response.userInfo.defeats.ToString();
            m_DrawGamesScore.text = response.userInfo.draws.ToString();

            // The left panel is revealed only after every stat label has its new text.
            leftPanel.SetActive(true);

            starsPanel.Animate(response.userInfo.totalScore);

            // The leaderboard request starts only after the local user is known, because
            // CalculateRatingTable needs that user's nickname and score.
            GetUsers(response);
        });
    }

    /// <summary>
    /// localUser is passed unchanged through each retry, so a re-issued request still compares
    /// against the same GetUserInfo reply.
    /// </summary>
    public void GetUsers(APIManager.UserInfoContainer localUser, int attempt = 0)
    {
        Singleton<APIManager>.Instance.GetAllUsersInfo(delegate (APIManager.UsersInfoContainer response)
        {
            // An empty user list counts as a failure and is requested again (a few times after a
            // delay), so the zero-user branches of CalculateRatingTable are not reached from here.
            if (response == null || response.users == null || response.users.Length == 0)
            {
                Singleton<APIManager>.Instance.Retry(this, attempt, () => GetUsers(localUser, attempt + 1));
                return;
            }

            // The right panel is activated before the rows are filled. CalculateRatingTable still
            // returns early if the view was closed in the meantime.
            rightPanel.SetActive(true);
            CalculateRatingTable(response, localUser);
        });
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

    public bool Slide2_completed
    {
        get
        {
            return slide2_completed;
        }
        set
        {
            slide2_completed = value;
        }
    }

    public void Init()
    {
    }

    /// <summary>
    /// Runs every frame but acts only while the view is presented.
    /// </summary>
    private void Update()
    {
        if (IsPresented == true)
        {
            // The name label is refreshed every frame from the API manager, so a name changed
            // elsewhere shows up without reopening the view.
            _playerName.SetText(Singleton<APIManager>.Instance.GetUserName());
                
            // GetKeyDown is true only on the frame the key goes down, so one press runs this
            // branch once.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // While the shop is open, this view leaves the back key alone.
                if (Singleton<GlobalContainer>.Instance.shopViewIsPresented == true)
                {
                    return;
                }

                string currentClipName = string.Empty;
                // Only layer 0 of the tutorial animator is read. With no clip playing, the name
                // stays empty, none of the suffixes match, and the key returns to the start
                // screen.
                AnimatorClipInfo[] currentClipInfo = tutorialAnimator.GetCurrentAnimatorClipInfo(0);

                if (currentClipInfo.Length > 0)
                {
                    currentClipName = currentClipInfo[0].clip.name;
                }

                // A tutorial clip whose name ends in FadeIn, loop or _1 is treated as being on
                // screen. In that case the key closes the clip through the exit trigger instead of
                // leaving the view.
                if (currentClipName.EndsWith("FadeIn") || currentClipName.EndsWith("loop") || currentClipName.EndsWith("_1"))
                {
                    tutorialAnimator.SetTrigger("exit");
                }
                else
                {
                    onBackPressed.Invoke();
                    Singleton<ViewsManager>.Instance.PresentView("StartScreenView");
                }
            }
        }
    }

    void Instance_PlayerAvatarLoaded()
    {

    }

    #region UIRatingView logic
    /// <summary>
    /// Расчитывает очки и размещает юзеров по наградам.
    /// </summary>
    void CalculateRatingTable(APIManager.UsersInfoContainer usersInfoContainer, APIManager.UserInfoContainer localUser)
    {
        // A reply that lands after Close must not touch the rows of a hidden view.
        if (IsPresented == false) return;

        Debug.Log("CalculateRatingTable()");

        // A null container or list is replaced by an empty one, so the code below treats it as
        // zero users.
        if (usersInfoContainer == null || usersInfoContainer.users == null)
        {
            usersInfoContainer = new APIManager.UsersInfoContainer();
            usersInfoContainer.users = new APIManager.UserInfo[0];
        }

        List<APIManager.UserInfo> allUsers = usersInfoContainer.users.ToList();
        // OrderByDescending is a stable sort, so users with equal scores keep the server's order
        // and get consecutive places in that order.
        allUsers = allUsers.OrderByDescending(u => u.totalScore).ToList();

        // SetData ignores any row whose loaded flag is set, so every row is reset here. Without
        // this reset, a second presentation would leave the rows showing the earlier data.
        uiRatingItem01.loaded = false;
        uiRatingItem02.loaded = false;
        uiRatingItem03.loaded = false;
        uiRatingItem04.loaded = false;

        // One row is shown per known user, up to four; in the not-found branch the extra row for
        // the local player is shown as well when there are fewer than four users.
        if (allUsers.Count >= 4)
        {
            uiRatingItem01.gameObject.SetActive(true);
            uiRatingItem02.gameObject.SetActive(true);
            uiRatingItem03.gameObject.SetActive(true);
            uiRatingItem04.gameObject.SetActive(true);
        }
        else if (allUsers.Count == 3)
        {
            uiRatingItem01.gameObject.SetActive(true);
            uiRatingItem02.gameObject.SetActive(true);
            uiRatingItem03.gameObject.SetActive(true);
            uiRatingItem04.gameObject.SetActive(false);
        }
        else if (allUsers.Count == 2)
        {
            uiRatingItem01.gameObject.SetActive(true);
            uiRatingItem02.gameObject.SetActive(true);
            uiRatingItem03.gameObject.SetActive(false);
            uiRatingItem04.gameObject.SetActive(false);
        }
        else if (allUsers.Count == 1)
        {
            uiRatingItem01.gameObject.SetActive(true);
            uiRatingItem02.gameObject.SetActive(false);
            uiRatingItem03.gameObject.SetActive(false);
            uiRatingItem04.gameObject.SetActive(false);
        }
        else if (allUsers.Count == 0)
        {
            uiRatingItem01.gameObject.SetActive(false);
            uiRatingItem02.gameObject.SetActive(false);
            uiRatingItem03.gameObject.SetActive(false);
            uiRatingItem04.gameObject.SetActive(false);
        }

        //ПРОВЕРЯЕМ ЕСТЬ ЛИ ТЕКУЩИЙ ПОЛЬЗОВАТЕЛЬ В ТАБЛИЦЕ ЛИДЕРОВ
        bool currentUserInRating = false;
        int userIndex = 0;

        // Users are matched by nickname, not by id. The loop does not stop at a match, so if a
        // nickname appears twice, the later position (equal or lower score) is used.
        for (int i = 0; i < allUsers.Count; i++)
        {
            if (allUsers[i].nickName == localUser.userInfo.nickName)
            {
                currentUserInRating = true;
                userIndex = i;
            }
        }

        //ЕСЛИ ПОЛЬЗОВАТЕЛЯ НЕТ В ТАБЛИЦЕ ЛИДЕРОВ
        if (currentUserInRating == false)
        {
            if (allUsers.Count == 0)
            {
                // When the player is not in the list, they are shown one place below the last
                // user, with their own total score. Example: 3 users puts the player at place 4.
                uiRatingItem01.gameObject.SetActive(true);
                uiRatingItem01.SetData((allUsers.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (allUsers.Count == 1)
            {
                uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);

                uiRatingItem02.gameObject.SetActive(true);
                uiRatingItem02.SetData((allUsers.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (allUsers.Count == 2)
            {
                uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);

                uiRatingItem03.gameObject.SetActive(true);
                uiRatingItem03.SetData((allUsers.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (allUsers.Count == 3)
            {
                uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);
                uiRatingItem03.SetData((3).ToString(), allUsers[2].totalScore.ToString(), allUsers[2].totalScore, allUsers[2]);

                uiRatingItem04.gameObject.SetActive(true);
                uiRatingItem04.SetData((allUsers.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
            else if (allUsers.Count > 3)
            {
                // With more than three users and no match, the rows show places 1 and 2, then the
                // last user, then the player one place below. With 10 users that gives places 1,
                // 2, 10 and 11.
                uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);

                uiRatingItem03.SetData((allUsers.Count).ToString(), allUsers[allUsers.Count - 1].totalScore.ToString(),
                    allUsers[allUsers.Count - 1].totalScore, allUsers[allUsers.Count - 1]);

                uiRatingItem04.SetData((allUsers.Count + 1).ToString(), localUser.userInfo.totalScore.ToString(), localUser.userInfo.totalScore, localUser.userInfo);
            }
        }
        //ЕСЛИ ПОЛЬЗОВАТЕЛЬ ЕСТЬ В ТАБЛИЦЕ ЛИДЕРОВ
        else
        {
            if (allUsers.Count == 1)
            {
                uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
            }
            else if (allUsers.Count == 2)
            {
                uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);
            }
            else if (allUsers.Count == 3)
            {
                uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);
                uiRatingItem03.SetData((3).ToString(), allUsers[2].totalScore.ToString(), allUsers[2].totalScore, allUsers[2]);
            }
            else if (allUsers.Count > 3)
            {
                //ЕСЛИ ПОЛЬЗОВАТЕЛЬ В ТОП3
                if (userIndex == 0 || userIndex == 1)
                {
                    // A player in first or second place already appears in the top rows, so the
                    // lower rows show the last two users. With 10 users the places are 1, 2, 9 and
                    // 10.
                    uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                    uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);

                    uiRatingItem03.SetData((allUsers.Count - 1).ToString(), allUsers[allUsers.Count - 2].totalScore.ToString(),
                        allUsers[allUsers.Count - 2].totalScore, allUsers[allUsers.Count - 2]);

                    uiRatingItem04.SetData((allUsers.Count).ToString(), allUsers[allUsers.Count - 1].totalScore.ToString(),
                        allUsers[allUsers.Count - 1].totalScore, allUsers[allUsers.Count - 1]);
                }
                //ЕСЛИ ПОЛЬЗОВАТЕЛЬ ПОСЛЕДНИЙ
                else if (userIndex == (allUsers.Count - 1))
                {
                    // A player in last place falls into the last row of the same 1, 2, Count-1,
                    // Count layout, so the rows match the top-two branch.
                    uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                    uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);

                    uiRatingItem03.SetData((allUsers.Count - 1).ToString(), allUsers[allUsers.Count - 2].totalScore.ToString(),
                        allUsers[allUsers.Count - 2].totalScore, allUsers[allUsers.Count - 2]);

                    uiRatingItem04.SetData((allUsers.Count).ToString(), allUsers[allUsers.Count - 1].totalScore.ToString(),
                        allUsers[allUsers.Count - 1].totalScore, allUsers[allUsers.Count - 1]);
                }
                //ЕСЛИ ПОЛЬЗОВАТЕЛЬ НЕ В ТОП3
                else
                {
                    // Otherwise the player's own row is followed by the user just below them:
                    // userIndex 4 of 10 shows places 1, 2, 5 and 6. In this branch userIndex is
                    // between 2 and Count-2, so userIndex + 1 stays inside the list.
                    uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
                    uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);

                    uiRatingItem03.SetData((userIndex + 1).ToString(), allUsers[userIndex].totalScore.ToString(),
                        allUsers[userIndex].totalScore, allUsers[userIndex]);

                    uiRatingItem04.SetData((userIndex + 2).ToString(), allUsers[userIndex + 1].totalScore.ToString(),
                        allUsers[userIndex + 1].totalScore, allUsers[userIndex + 1]);
                }
            }
        }

        if (allUsers.Count == 1)
        {
            uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
        }
        else if (allUsers.Count == 2)
        {
            uiRatingItem01.SetData((1).ToString(), allUsers[0].totalScore.ToString(), allUsers[0].totalScore, allUsers[0]);
            uiRatingItem02.SetData((2).ToString(), allUsers[1].totalScore.ToString(), allUsers[1].totalScore, allUsers[1]);
        }
    }
    #endregion
}
