/*
 * Shows the offline training screen. On presentation it reads three PlayerPrefs counters, shows
 * them, animates the stars, and loads the avatar and name. startCount chooses between the
 * first-start layout and the "again" layout. Play either starts a catch in the current location
 * or, when the location selector is hidden, reopens it first. So after a game, the first press
 * shows the selector and the second press starts. Escape returns to StartScreenView unless the
 * shop is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Marked serializable so the event's listeners can be set in the inspector.
/// </summary>
[Serializable]
public class BackPressedByUser : UnityEvent
{
    
}

public class LocalTrainingView : MonoBehaviour, IView
{
    public string ViewID { get { return viewID; } }
    public bool IsPresented { get { return isPresented; } }
    public bool IsInitialView { get { return isInitialView; } }

    [SerializeField]
    private string viewID = "LocalTrainingView";
    [SerializeField]
    private bool isInitialView = true;

    /// <summary>
    /// PlayerPrefs keys read in OnPresented. Of the three, only localTrainings is written here, in
    /// Play.
    /// </summary>
    public const string localTrainings = "localTrainings";
    public const string localCatchedFixies = "catchedFixies";
    public const string scoreForLocalGame = "scoreForLocalGame";

    [SerializeField]
    private bool isPresented;

    public Animation m_Animation;
    public CatchView catchView;
    public RawImage playerAvatar;
    public TextMeshProUGUI playerName;
    public NickNameField _playerName;
    public TextMeshProUGUI totalGames;
    public TextMeshProUGUI catchedFixies;
    public TextMeshProUGUI score;
    public StarsPanel starsPanel;
    public GameObject locationSelect;
    public Text startButton;
    /// <summary>
    /// Counts Play starts in this session and is not saved. At 0, the start layout is shown with
    /// the selector open.
    /// </summary>
    public int startCount = 0;

    public void Present()
    {
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");
        }
        // locationSelect is hidden on every Present, whatever the layout.
        locationSelect.SetActive(false);
    }

    public void Close()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }
        isPresented = false;
        // Closing also hides the right panel and the location selector, so the next OnPresented
        // decides their state.
        rightPanelAnimator.SetBool("show", false);
        locationSelectView.IsShow = false;
    }

    public void OnPresented()
    {
        isPresented = true;
        int totalGamesInt = PlayerPrefs.GetInt(localTrainings, 0);
        int catchedFixiesInt = PlayerPrefs.GetInt(localCatchedFixies, 0);
        int scoreInt = PlayerPrefs.GetInt(scoreForLocalGame, 0);
        totalGames.text = totalGamesInt.ToString();
        catchedFixies.text = catchedFixiesInt.ToString();
        score.text = scoreInt.ToString();
        starsPanel.Animate();
        if (startCount == 0)
        {
            Localization.CustomText(startButton,"Старт!", "Start!", "开始！");
            locationSelectView.IsShow = true;
            rightPanelAnimator.SetBool("show", false);
            playImage.sprite = playSprite;
        }
        else
        {
            Localization.CustomText(startButton,"Еще раз!", "Again!","再来一次！" );
            // After a game, the selector keeps its state from Play and the right panel is shown
            // with the "again" sprite.
            rightPanelAnimator.SetBool("show", true);
            playImage.sprite = againSprite;
        }

        GetPlayerInfo();

        _playerName.SetText(APIManager.Instance.GetUserName());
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

    private void Start()
    {
    }

    public BackPressedByUser onBackPressed;

    private void Update()
    {
        if (!IsPresented)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (GlobalContainer.Instance.shopViewIsPresented)
            {
                return;
            }
            onBackPressed.Invoke();
            Exit();
        }
    }

    public void Exit()
    {
        // Only switches views while presented, so a call made after Close does nothing.
        if (IsPresented)
        {
            ViewsManager.Instance.PresentView("StartScreenView");
        }
    }

    public LocationSelectView2 locationSelectView;
    public Animator rightPanelAnimator;
    public Image playImage;
    public Sprite playSprite;
    public Sprite againSprite;

    public void Play()
    {
        // With the selector showing, this starts a game and adds one to the saved training count.
        // Otherwise it only restores the start layout and opens the selector, so a second press is
        // needed to start.
        if (locationSelectView.IsShow)
        {
            catchView.SetCatchScenario(PhotonSingleton<CatchManager>.Instance.currentLocation);
            ViewsManager.Instance.PresentView("CatchView");
            PlayerPrefs.SetInt(localTrainings, PlayerPrefs.GetInt(localTrainings, 0) + 1);
            // Saved immediately, so the count is kept even if the app stops during the game.
            PlayerPrefs.Save();
            startCount++;
        }
        else
        {
            Localization.CustomText(startButton,"Старт!", "Start!","开始！");
            locationSelectView.IsShow = true;
            rightPanelAnimator.SetBool("show", false);
            playImage.sprite = playSprite;
        }

    }

    public void GetPlayerInfo(int attempt = 0)
    {
        // Works as in the result screen: a failed reply retries with attempt raised by one, and
        // the avatar number is 1-based and clamped into intAvatars.
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), response =>
        {
            if (response == null || response.userInfo == null)
            {
                APIManager.Instance.Retry(this, attempt, () => GetPlayerInfo(attempt + 1));
                return;
            }

            int avatarIndex = Mathf.Clamp(response.userInfo.avatar - 1, 0, APIManager.Instance.intAvatars.Length - 1);
            Texture2D avatar = APIManager.Instance.intAvatars[avatarIndex];

            if (avatar != null)
            {
                playerAvatar.texture = avatar;
            }
        });
    }

    private void Instance_PlayerAvatarLoaded()
    {
    }


}
