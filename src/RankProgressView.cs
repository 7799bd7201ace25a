/*
 * Post-match rank screen that animates the player's score from its pre-game value to the new total
 * and shows the current and next rank. Present clears the score texts, OnPresented starts the
 * two-second progressAnimation coroutine, and Instance_OnReceiveUserInfo writes the score change
 * and the total when it is called. All numbers come from the RankManager singleton's preGameScore,
 * TotalScore and rankTable, which are read again on every frame.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Photon.Structs;
using EasyMobile;
using UnityEngine.SocialPlatforms;

public class RankProgressView : MonoBehaviour, IView
{
    [SerializeField]
    private string viewID = "RankProgressView";
    [SerializeField]
    private bool isInitialView = true;
    [SerializeField]
    private bool isPresented = false;
    
    public Animation m_Animation;
    public RawImage playerAvatar;
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI leftRankSerialNumber;
    public TextMeshProUGUI leftRankName;
    public Image leftRankBackgroundImg;
    public TextMeshProUGUI rightRankSerialNumber;
    public TextMeshProUGUI rightRankName;
    public Image rightRankBackgroundImg;
    public TextMeshProUGUI progressBarText;
    public Image progressBar;
    public TextMeshProUGUI addPoints;
    /// <summary>
    /// Index and entry of the rank matching the score currently shown; progressAnimation updates
    /// both each frame.
    /// </summary>
    public int userRankIdx;
    public UserRank userRank;
    /// <summary>
    /// Set by progressAnimation, rising from 0 to TotalScore divided by the upper bound of the rank
    /// being shown.
    /// </summary>
    public float progressFillAmount = 0;
    public StarsPanel starsPanel;
    public TextMeshProUGUI playerPoints;
    public Color grey;
    public Color negativeScore;
    public Color positiveScore;



    public string ViewID { get { return viewID; } }

    public bool IsPresented { get { return isPresented; } }

    public bool IsInitialView { get { return isInitialView; } }

    public void Present()
    {
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");
        }
        addPoints.text = string.Empty;
        playerPoints.text = string.Empty;
    }

    public void Close()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }
        isPresented = false;
    }

    public void OnPresented()
    {
        isPresented = true;
        StartCoroutine(progressAnimation());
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

    private void Instance_OnReceiveUserInfo(APIManager.UserInfoContainer response)
    {
        // Score change over the match. For example, preGameScore 150 and TotalScore 120 give -30,
        // shown as is in the negativeScore colour. Any change of 0 or more gets a "+" prefix and
        // the positiveScore colour, so no change shows "+0".
        int difference = (Singleton<RankManager>.Instance.TotalScore - Singleton<RankManager>.Instance.preGameScore);
        if (difference < 0)
        {
            addPoints.text = difference.ToString() + " очков";
            addPoints.color = negativeScore;
        }
        else
        {
            addPoints.text = "+"+difference.ToString() + " очков";
            addPoints.color = positiveScore;
        }
        starsPanel.Animate();
        playerPoints.text = Singleton<RankManager>.Instance.TotalScore.ToString() + " очков";
    }

    void Start()
    {
    }

    void Update()
    {
        if (IsPresented)
        {
            // Refreshed every frame while presented, so the label follows any change to the stored
            // name.
            playerName.text = Singleton<APIManager>.Instance.GetUserName();
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The back key is left to the shop view while it is open.
                if(Singleton<GlobalContainer>.Instance.shopViewIsPresented)
                {
                    return;
                }
                Singleton<ViewsManager>.Instance.PresentView("StartScreenView");
            }
        }
    }

    private void Instance_PlayerAvatarLoaded()
    {
        // A jerryApply texture takes priority over the platform profile picture; with neither, the
        // avatar is left as it was.
        if (PhotonSingleton<PhotonManager>.Instance.jerryApply != null)
        {
            playerAvatar.enabled = true;
            playerAvatar.texture = PhotonSingleton<PhotonManager>.Instance.jerryApply;
        }
        else if (GameServices.LocalUser != null && GameServices.LocalUser.image != null)
        {
            playerAvatar.enabled = true;
            playerAvatar.texture = GameServices.LocalUser.image;
        }
    }

    /// <summary>
    /// Over duration seconds, t runs from 0 toward 1 and the score shown is interpolated and
    /// truncated to int; for example, preGameScore 100, TotalScore 200 and t 0.5 give 150. The rank
    /// is looked up for that interpolated score each frame, so the rank labels switch mid-animation
    /// when the score crosses a rank boundary.
    /// </summary>
    private IEnumerator progressAnimation()
    {
        float duration = 2.0f;
        float time = 0;
        float maxFillAmout = 0;
        while (time<=duration)
        {
            float t = Mathf.Clamp01(time / duration);


            int currentScore = (int)Mathf.Lerp(Singleton<RankManager>.Instance.preGameScore, Singleton<RankManager>.Instance.TotalScore, t);

            userRankIdx = Singleton<RankManager>.Instance.GetUserRankIdx(currentScore);

            userRank = Singleton<RankManager>.Instance.rankTable[userRankIdx];



            progressBarText.text = currentScore.ToString() + "/" + userRank.pointsRange.y;

            // Target fill is the final total over the upper bound of the rank currently shown,
            // then scaled by t. For example, a total of 200 and a pointsRange.y of 250 give 0.8,
            // which becomes 0.4 at t 0.5.
            maxFillAmout = (float)Singleton<RankManager>.Instance.TotalScore / (float)userRank.pointsRange.y;

            progressFillAmount = maxFillAmout * t;

            leftRankBackgroundImg.color = userRank.textColor;
            leftRankSerialNumber.text = userRank.serialNumber.ToString();
            leftRankName.text = userRank.displayedName;
            leftRankName.color = userRank.textColor;
            // The last rank has no next one, so the right side repeats the current rank in its
            // colours. Otherwise userRankIdx + 1 is in range, and the next rank is shown in grey.
            if (userRankIdx == Singleton<RankManager>.Instance.rankTable.Length - 1)
            {
                rightRankBackgroundImg.color = userRank.textColor;
                rightRankSerialNumber.text = userRank.serialNumber.ToString();
                rightRankName.text = userRank.displayedName;
                rightRankName.color = userRank.textColor;
            }
            else
            {
                UserRank nextRank = Singleton<RankManager>.Instance.rankTable[userRankIdx + 1];
                rightRankBackgroundImg.color = grey;
                rightRankSerialNumber.text = nextRank.serialNumber.ToString();
                rightRankName.text = nextRank.displayedName;
                rightRankName.color = grey;
            }

            time += Time.deltaTime;
            yield return null;
        }
        // The loop exits as soon as time passes duration, usually with t still below 1, so the
        // final values are set once more from the exact TotalScore.
        userRankIdx = Singleton<RankManager>.Instance.GetUserRankIdx(Singleton<RankManager>.Instance.TotalScore);

        userRank = Singleton<RankManager>.Instance.rankTable[userRankIdx];



        progressBarText.text = Singleton<RankManager>.Instance.TotalScore.ToString() + "/" + userRank.pointsRange.y;

        maxFillAmout = (float)Singleton<RankManager>.Instance.TotalScore / (float)userRank.pointsRange.y;

        progressFillAmount = maxFillAmout;


        leftRankBackgroundImg.color = userRank.textColor;
        leftRankSerialNumber.text = userRank.serialNumber.ToString();
        leftRankName.text = userRank.displayedName;
        leftRankName.color = userRank.textColor;

        if (userRankIdx == Singleton<RankManager>.Instance.rankTable.Length - 1)
        {
            rightRankBackgroundImg.color = userRank.textColor;
            rightRankSerialNumber.text = userRank.serialNumber.ToString();
            rightRankName.text = userRank.displayedName;
            rightRankName.color = userRank.textColor;
        }
        else
        {

            UserRank nextRank = Singleton<RankManager>.Instance.rankTable[userRankIdx + 1];
            rightRankBackgroundImg.color = grey;
            rightRankSerialNumber.text = nextRank.serialNumber.ToString();
            rightRankName.text = nextRank.displayedName;
            rightRankName.color = grey;
        }
    }
}
