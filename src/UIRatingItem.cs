/*
 * Displays one leaderboard row: place, player name, avatar, rank name, stars and a score that
 * counts up from zero. SetData fills the row once per loaded cycle, and MainRatingView clears
 * loaded before each refill. SetData first sets UserInfo, which shows the name and avatar and
 * highlights the row when the nickname equals the local user name. It then sets Points, which
 * looks up the rank, animates the stars and starts the count-up unless a tutorial slide is
 * showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;
using TMPro;
using Assets.Scripts.Photon.Structs;

public class UIRatingItem : MonoBehaviour
{
    public TextMeshProUGUI place;
    public RawImage avatar;
    public TextMeshProUGUI playerName;
    public NickNameField _playerName;
    public TextMeshProUGUI playerRank;
    public TextMeshProUGUI playerRating;

    private IUserProfile userProfile;
    private bool userProfileReceived = false;
    private bool isWaitingForCallback = false;
    private Coroutine loadingAvatarCoroutine = null;

    public StarsPanel starsPanel;
    private int points;

    [System.Serializable]
    public struct ColorSwitchableElement
    {
        public string name;
        public ColorKey[] colorKeys;
        public Color defaultColor;
        public Graphic targetGraphic;

        /// <summary>
        /// Keys are compared case-insensitively and the first match wins; with no match the default
        /// colour is used. The row setters pass string.Empty for other players, which picks an
        /// entry with an empty key if one exists.
        /// </summary>
        public void SetColor(string key)
        {
            if (targetGraphic == null)
            {
                Debug.Log("ColorSwitchableElement: targetGraphic is null");
                return;
            }

            foreach (ColorKey ck in colorKeys)
            {
                if (ck.key.ToLower() == key.ToLower())
                {
                    targetGraphic.color = ck.color;
                    return;
                }
            }

            targetGraphic.color = defaultColor;
            Debug.Log("ColorSwitchableElement: key is not found. Set default color;");
        }

        [System.Serializable]
        public struct ColorKey
        {
            public string key;
            public Color color;
        }
    }

    public ColorSwitchableElement[] colorSwitchableElements;
    public string isLocalUserColorKey;

    //PUBLIC
    public bool loaded = false;

    public bool imWaitingToStartLoadingAvatar = false;
    public int Points
    {
        get
        {
            return points;
        }
        set
        {
            points = value;

            // A null rank blanks the rank text and leaves its colour unchanged.
            UserRank userRank = Singleton<RankManager>.Instance.GetUserRank(points);

            if (userRank == null)
            {
                playerRank.text = string.Empty;
            }
            else
            {
                playerRank.text = userRank.displayedName + " " + userRank.serialNumber;
                playerRank.color = userRank.textColor;
            }

            starsPanel.Animate(points);

            // While the tutorial slide is active, the count-up is not started and SetData also
            // leaves the rating text empty, so the row shows no score.
            if (tutorialSlide != null)
            {
                if (tutorialSlide.activeInHierarchy == false)
                {
                    AnimatePoints();
                }
            }
            else
            {
                AnimatePoints();
            }
        }
    }

    public void AnimatePoints()
    {
        // Stopping the running count-up first keeps two coroutines from writing the same label.
        // StartCoroutine needs this GameObject to be active, and the rating view activates each
        // row it fills before calling SetData.
        if (animatePointsCoroutine != null)
        {
            StopCoroutine(animatePointsCoroutine);
            animatePointsCoroutine = null;
        }

        animatePointsCoroutine = StartCoroutine(animatePoints());
    }

    private Coroutine animatePointsCoroutine;

    public GameObject tutorialSlide;

    void OnEnable()
    {
    }

    private string userID;

    public string UserID
    {
        get
        {
            return userID;
        }
        set
        {
            userID = value;
            // Reads userInfo, so UserInfo must be set first. Unlike the UserInfo setter, this one
            // recognises the local player by id rather than by nickname.
            _playerName.SetText(userInfo.nickName);

            int avatarCount = Singleton<APIManager>.Instance.intAvatars.Length;
            int avatarIndex = Mathf.Clamp(userInfo.avatar - 1, 0, avatarCount - 1);

            Texture2D avatar = Singleton<APIManager>.Instance.intAvatars[avatarIndex];

            if (avatar != null)
            {
                this.avatar.texture = avatar;
            }

            if (Singleton<APIManager>.Instance.GetUserId() == userID)
            {
                foreach (ColorSwitchableElement css in colorSwitchableElements)
                {
                    css.SetColor(isLocalUserColorKey);
                }
            }
            else
            {
                foreach (ColorSwitchableElement css in colorSwitchableElements)
                {
                    css.SetColor(string.Empty);
                }
            }
        }
    }

    public APIManager.UserInfo userInfo;

    public APIManager.UserInfo UserInfo
    {
        get
        {
            return userInfo;
        }
        set
        {
            userInfo = value;
            _playerName.SetText(userInfo.nickName);

            int avatarCount = Singleton<APIManager>.Instance.intAvatars.Length;
            // Same one-based avatar mapping as in the rating view: with 5 avatars, a value of 7
            // maps to index 4.
            int avatarIndex = Mathf.Clamp(userInfo.avatar - 1, 0, avatarCount - 1);

            Texture2D avatar = Singleton<APIManager>.Instance.intAvatars[avatarIndex];

            if (avatar != null)
            {
                this.avatar.texture = avatar;
            }

            // The local player is recognised by nickname, the same way the rating view finds the
            // player in the sorted list.
            if (Singleton<APIManager>.Instance.GetUserName() == userInfo.nickName)
            {
                foreach (ColorSwitchableElement css in colorSwitchableElements)
                {
                    css.SetColor(isLocalUserColorKey);
                }
            }
            else
            {
                foreach (ColorSwitchableElement css in colorSwitchableElements)
                {
                    css.SetColor(string.Empty);
                }
            }
        }
    }

    void UserProfileReceived(IUserProfile[] users)
    {
    }

    private IEnumerator loadAvatar()
    {
        imWaitingToStartLoadingAvatar = false;

        // Polls once per frame until a profile exists and then until its image exists. Only then
        // does it set the avatar and activate the row.
        while (userProfile == null)
        {
            yield return null;
        }

        yield return null;

        while (userProfile.image == null)
        {
            yield return null;
        }

        avatar.texture = userProfile.image;

        GameObjectActivate.SetActive(this.gameObject, true);
    }

    private IEnumerator loadAvatarURL(string url)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
        yield return request.SendWebRequest();

        // A failed download only logs the error and leaves the current avatar texture in place.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            avatar.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
        }
    }

    public void SetData(string _placeText, string _playerRating, int _points, APIManager.UserInfo userData)
    {
        // Later calls are ignored until loaded is reset, so the first SetData after a reset
        // decides what the row shows.
        if (loaded) return;

        loaded = true;

        UserInfo = userData;
        place.text = _placeText;
        // The rating text is cleared before Points starts the count-up. The final string is
        // written afterwards only when no tutorial slide is active.
        playerRating.text = string.Empty;

        Points = _points;

        if (tutorialSlide != null)
        {
            if (tutorialSlide.activeInHierarchy == false)
            {
                playerRating.text = _playerRating;
            }
        }
        else
        {
            playerRating.text = _playerRating;
        }
    }

    IEnumerator animatePoints()
    {
        float time = 0f;
        float duration = 1.0f;

        while (time < duration)
        {
            // Lerps from 0 to Points by the elapsed fraction and truncates to int. With 500 points
            // at 0.5 seconds, the label reads 250.
            int animatedPoints = (int)Mathf.Lerp(0, Points, time / duration);
            playerRating.text = animatedPoints.ToString();

            time += Time.deltaTime;
            yield return null;
        }

        // The loop ends before the fraction reaches 1, and the cast truncates, so the exact total
        // is written last.
        playerRating.text = Points.ToString();
    }
}
