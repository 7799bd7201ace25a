/*
 * A UI view toggled through IsShow that sets an animator's show flag. Depending on inspector
 * flags, it also serves as a settings panel, a location-purchase prompt and a countdown to the
 * next server day. Setting IsShow can be silently refused by tutorial or special-offer checks;
 * otherwise it updates the animator, the version label and the settings widgets, and hiding may
 * trigger an ad. GetTimeToNextDay asks the server for its time and stores the seconds until
 * midnight, which Update counts down while the view is shown and playTimer is set. The file also
 * holds a gender attribute that builds profile updates and a user profile that collects them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityEngine.Events;

public class NoInternetView : MonoBehaviour
{
    bool show = false;
    public bool IsShow
    {
        get
        {
            return show;
        }
        // Returns without changing anything when the tutorial is required but unfinished, or when
        // the special offer is bought, so the flag and the animator keep their previous state.
        set
        {
            if (dontShowIfTutorialNotFinished && tutorial != null && !tutorial.isFinished())
                return;

            if (this.blockIfSpecialOfferPurchased && Singleton<PurchasingManager>.Instance.IsSpecialOfferPurchased())
                return;

            show = value;
            animator.SetBool("show", value);
            if (version != null)
                version.text = Application.version;

            if (this.isSettings)
                SetupSettings();

            // Runs on every assignment of false, not only on a change from shown to hidden,
            // because the previous value is not checked.
            if(!value && this.adsOnShow)
            {
                this.shopView.ShowAds3();
            }
        }
    }

    public void onShow()
    {
        

    }

    public bool blockIfSpecialOfferPurchased = false;


    /// <summary>
    /// Seconds left until the next server day; GetTimeToNextDay fills it and Update decrements it.
    /// </summary>
    public float timerToNextDay = 0f;
    public bool playTimer = false;

    public Animator animator;
    public TextMeshProUGUI buyLocationTxt;
    public int locationToBuy = 0;
    public int cost = 0;
    public GameObject buyP1;
    public GameObject buyP2;
    public GameObject chargeInShop_Button;
    public TextMeshProUGUI time1, time2;

    [HeaderAttribute("Settings")]
    [Space]
    public bool isSettings = false;
    public GameObject restorePurchases;
    public GameObject rusSelect;
    public GameObject chnSelect;
    public GameObject engSelect;
    public GameObject controlTypes;
    public GameObject controlTypeGyro;
    public GameObject controlTypeTouch;
    public Color activeColor;
    public Color noactiveColor;
    public Image controlTypeGyroImg;
    public Image controlTypeTouchImg;
    public Animator controlTypeGyroAnim;
    public Animator controlTypeTouchAnim;

    public Text version;

    //Show ads to player when the view is hidden
    public bool adsOnShow = false;
    public ShopView shopView;

    /// <summary>
    /// Reflects the stored language and the current control mode in the settings widgets, and
    /// always hides the restore-purchases button.
    /// </summary>
    public void SetupSettings()
    {
        restorePurchases.SetActive(false);

        // An unset key or any unrecognised code falls back to the Russian selector, the same as
        // ru.
        switch (PlayerPrefs.GetString("CUR_LOC", "ru"))
        {
            case "ru":
                rusSelect.SetActive(true);
                chnSelect.SetActive(false);
                engSelect.SetActive(false);
                break;
            case "eng":
                rusSelect.SetActive(false);
                chnSelect.SetActive(false);
                engSelect.SetActive(true);
                break;
            case "chn":
                rusSelect.SetActive(false);
                chnSelect.SetActive(true);
                engSelect.SetActive(false);
                break;
            default:
                rusSelect.SetActive(true);
                chnSelect.SetActive(false);
                engSelect.SetActive(false);
                break;
        }

        // Without a gyroscope the control-type choice is hidden entirely; with one, the active
        // mode gets the active colour and an animator speed of 1, while the other mode is frozen
        // at speed 0.
        if (SystemInfo.supportsGyroscope)
        {
            controlTypes.SetActive(true);

            if (Input.gyro.enabled == true)
            {
                controlTypeGyro.SetActive(true);
                controlTypeTouch.SetActive(false);

                controlTypeGyroImg.color = activeColor;
                controlTypeTouchImg.color = noactiveColor;

                controlTypeGyroAnim.speed = 1;
                controlTypeTouchAnim.speed = 0;
            }
            else
            {
                controlTypeGyro.SetActive(false);
                controlTypeTouch.SetActive(true);

                controlTypeGyroImg.color = noactiveColor;
                controlTypeTouchImg.color = activeColor;

                controlTypeGyroAnim.speed = 0;
                controlTypeTouchAnim.speed = 1;
            }
        }
        else
        {
            controlTypes.SetActive(false);
        }
    }

    /// <summary>
    /// Unlocks only when this is a location-purchase view and the target location is 1; for any
    /// other location, closing does nothing.
    /// </summary>
    public void Close()
    {
        if (isLocationBuy)
        {
            if(locationToBuy == 1)
            {
                Singleton<LocationsManager>.Instance.UnlockLocation(locationToBuy, cost);
            }
        }
    }


    public void BuyLocation()
    {
        Singleton<LocationsManager>.Instance.UnlockLocation(locationToBuy, cost);
    }

    /// <summary>
    /// Presents the result view only while the catch view is presented; otherwise the call has no
    /// effect.
    /// </summary>
    public void EnemyLeftView_GetWin()
    {
        if (PhotonSingleton<CatchManager>.Instance.catchView.IsPresented)
            Singleton<ViewsManager>.Instance.PresentView("GameResultView");
    }

    public bool isLocationBuy = false;

    public bool dontShowIfTutorialNotFinished = false;
    public TutorialCanvas tutorial;

    public void GetTimeToNextDay()
    {
        Singleton<APIManager>.Instance.GetServerTime((string response) => {
            Debug.Log("GET SERVER TIME:" + response);

            var dateTime = System.DateTime.Now;

            APIManager.ServerTme currentDate = JsonUtility.FromJson<APIManager.ServerTme>(response);
            // The date field must match day.month.year hour:minute:second; if it does not,
            // ParseExact throws and timerToNextDay keeps its old value.
            dateTime = System.DateTime.ParseExact(currentDate.date, "dd.MM.y HH:mm:ss", null);

            // Midnight at the start of the following day; for example, a server time of 22:30:00
            // gives 5400 seconds until then.
            var tomorrow = dateTime.AddDays(1).Date;

            Debug.Log("NEXT DATE TIME:" + tomorrow.ToString("dd.MM.y HH:mm:ss"));

            timerToNextDay = (float)(tomorrow - dateTime).TotalSeconds;
        });
    }

    private void Update()
    {
        // Counting pauses while hidden, so time spent hidden is not subtracted.
        if(this.playTimer && this.show)
        {
            timerToNextDay -= Time.deltaTime;

            // Split over two labels as hours:minutes and :seconds; for example, 5400.4 seconds
            // shows 01:30 and :00.
            System.TimeSpan tPrint = System.TimeSpan.FromSeconds(timerToNextDay);

            time1.text = tPrint.ToString(@"hh\:mm");
            time2.text = tPrint.ToString(@"\:ss");

            time1.gameObject.SetActive(false);
            time1.gameObject.SetActive(true);
        }
    }
}
/// <summary>
/// Builds profile updates for the attribute named gender.
/// </summary>
public class YandexAppMetricaGenderAttribute
{
    public enum Gender
    {
        MALE,
        FEMALE,
        OTHER
    }

    /// <summary>
    /// Sets the user's gender.
    /// </summary>
    /// <param name="value"></param>
    /// <returns>An update that executes the operation.</returns>
    public YandexAppMetricaUserProfileUpdate WithValue(Gender value)
    {
        // The enum name, such as MALE, is passed as the value string.
        return new YandexAppMetricaUserProfileUpdate(AttributeName, "withValue", null, value.ToString());
    }

    /// <summary>
    /// Removes the value of the attribute.
    /// </summary>
    /// <returns>An update that executes the operation.</returns>
    public YandexAppMetricaUserProfileUpdate WithValueReset()
    {
        return new YandexAppMetricaUserProfileUpdate(AttributeName, "withValueReset");
    }

    private const string AttributeName = "gender";
}

public class YandexAppMetricaUserProfile
{
    private readonly List<YandexAppMetricaUserProfileUpdate> Updates = new List<YandexAppMetricaUserProfileUpdate>();

    /// <summary>
    /// Returns 'UserProfileUpdate' list.
    /// </summary>
    /// <returns>'UserProfileUpdate' list.</returns>
    public List<YandexAppMetricaUserProfileUpdate> GetUserProfileUpdates()
    {
        // Returns a new list, so callers adding or removing entries do not alter the profile's own
        // list.
        return new List<YandexAppMetricaUserProfileUpdate>(Updates);
    }

    /// <summary>
    /// Applies operations to update user's profile attributes.
    /// </summary>
    /// <param name="update">Operations to update user's profile attributes.</param>
    /// <returns>The <see cref="YandexAppMetricaUserProfile" /> to which the method is applied.</returns>
    public YandexAppMetricaUserProfile Apply(YandexAppMetricaUserProfileUpdate update)
    {
        // Updates are kept in the order applied and are not merged, so applying the same update
        // twice stores it twice.
        Updates.Add(update);
        return this;
    }

    /// <summary>
    ///  Applies operations to update user's profile attributes.
    /// </summary>
    /// <param name="updates">Operations to update user's profile attributes.</param>
    /// <returns>The <see cref="YandexAppMetricaUserProfile" /> to which the method is applied.</returns>
    public YandexAppMetricaUserProfile ApplyFromArray(List<YandexAppMetricaUserProfileUpdate> updates)
    {
        Updates.AddRange(updates);
        return this;
    }
}
