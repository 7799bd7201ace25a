/*
 * Schedules local push notifications once, on the first start of the app on a device. Start checks
 * a PlayerPrefs key; if it is missing, waitForInit grants privacy consent, waits for the
 * notification service and then fetches the notification list from the backend. Each entry becomes
 * a localized notification scheduled that many days from now. The key and start date are saved so
 * later starts skip the whole sequence. An empty or failed fetch goes to APIManager.Retry with a
 * growing attempt number.
 */
using System.Collections;
using UnityEngine;
using EasyMobile;
using UnityEngine.Networking;
using UnityEngine.Events;
using System;

public class NotificationManager : MonoBehaviour
{
    /// <summary>
    /// Scheduling counts as done once PREFS_NOTIF_FIRST_START exists.
    /// </summary>
    public const string PREFS_NOTIF_FIRST_START = "PREFS_NOTIF_FIRST_START";
    public const string PREFS_FIRST_START_DATE = "PREFS_FIRST_START_DATE";

    /// <summary>
    /// Stores the first start date as day.month.year and a 24-hour time, with two-digit fields
    /// except the four-digit year.
    /// </summary>
    public const string PREFS_ENERGY_DATE_FORMAT = "dd.MM.yyyy HH:mm:ss";

    public bool isFirstStart;

    public string getNotificationsURL;

    [System.Serializable]
    public class Notification
    {
        public int id;
        public int day;
        public string title;
        public string title_eng;
        public string title_chn;
        public string text;
        public string text_eng;
        public string text_chn;
    }

    [System.Serializable]
    public class NotificationsCollection
    {
        public Notification[] pushes;
    }

    public void GetNotifications(int attempt = 0)
    {
        GetNotifications((response) =>
        {
            // The key and date are written only for a non-empty response, so a failed fetch leaves
            // the key absent and the next start tries again.
            if (response != null && response.pushes != null && response.pushes.Length != 0)
            {
                isFirstStart = true;

                DateTime firstStartDate = DateTime.Now;

                string firstStartDateString = firstStartDate.ToString(NotificationManager.PREFS_ENERGY_DATE_FORMAT);

                PlayerPrefs.SetString(NotificationManager.PREFS_FIRST_START_DATE, firstStartDateString);

                PlayerPrefs.SetInt(NotificationManager.PREFS_NOTIF_FIRST_START, 1);
                PlayerPrefs.Save();

                DateTime nextCycleTime = DateTime.Now;

                foreach (var notif in response.pushes)
                {
                    // notif.day is added in whole days to the current time. A value of 3 fires
                    // three days from now at the same clock time.
                    DateTime time = nextCycleTime.AddDays(notif.day);
                    Debug.Log("Shelude notification");
                    string body = Localization.Text(notif.text, notif.text_eng, notif.text_chn);
                    string title = Localization.Text(notif.title, notif.title_eng, notif.title_chn);
                    Notifications.ScheduleLocalNotification(time, GetNotificationContent(title, body));
                }
            }
            else
            {
                // Retry gets this component and a delegate that repeats the whole request with
                // attempt + 1.
                APIManager.Instance.Retry(this, attempt, () => GetNotifications(attempt + 1));
            }
        });
    }

    public void GetNotifications(UnityAction<NotificationsCollection> callback)
    {
        StartCoroutine(getNotifications(callback));
    }

    NotificationContent GetNotificationContent(string title, string body)
    {
        NotificationContent content = new NotificationContent();

        content.title = title;
        content.body = body;

        return content;
    }

    IEnumerator getNotifications(UnityAction<NotificationsCollection> callback)
    {
        string url = APIManager.Instance.baseURL + getNotificationsURL;
        Debug.Log(url);
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                callback(null);
            }
            else
            {
                NotificationsCollection json = JsonUtility.FromJson<NotificationsCollection>(www.downloadHandler.text);
                callback(json);
            }
        }
    }

    void Start()
    {
        if (!PlayerPrefs.HasKey(NotificationManager.PREFS_NOTIF_FIRST_START))
        {
            StartCoroutine(waitForInit());
        }

    }

    /// <summary>
    /// Consent is granted and then polled every frame until the service reports it. Init is then
    /// called and polled the same way, and both loops wait for as many frames as it takes.
    /// </summary>
    IEnumerator waitForInit()
    {
        Notifications.GrantDataPrivacyConsent();

        var consentStatus = Notifications.DataPrivacyConsent;

        while (consentStatus != ConsentStatus.Granted)
        {
            consentStatus = Notifications.DataPrivacyConsent;
            yield return null;
        }

        Notifications.Init();

        while (!Notifications.IsInitialized())
        {
            yield return null;
        }

        FirstStart();
    }

    void FirstStart()
    {
        GetNotifications();
    }
}
