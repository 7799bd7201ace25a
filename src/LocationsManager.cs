/*
 * Keeps the location catalogue and the current user's unlock flags, fetches both from the backend
 * and handles unlocking. The fetch methods start coroutines that join APIManager's baseURL with
 * the configured path fields. Each coroutine passes the parsed JSON to the caller's callback, or
 * null on a network or HTTP error, and the caller stores the result through the Locations and
 * LocationsUnlocked properties. GetIsUnlocked reads those flags. The UnlockLocation overloads set
 * them, raise LocationUnlocked, record a transaction and post the unlock through setLocation. The
 * paid paths fetch the live balance first and go ahead only when it covers the cost.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using TMPro;

public class LocationsManager : Singleton<LocationsManager>
{
    /// <summary>
    /// Catalogue as returned by the location fetch.
    /// </summary>
    [SerializeField] Location[] locations;
    public Location[] Locations
    {
        get { return locations; }
        set
        {
            // A null assignment is dropped and the previous array is kept, so an empty result
            // cannot clear the list.
            if (value != null)
            {
                locations = value;
            }
        }
    }

    /// <summary>
    /// One flag per location for the current user. Unlike Locations, the setter accepts null.
    /// GetIsUnlocked and the unlock methods read its fields directly, so it has to be assigned
    /// before they run.
    /// </summary>
    [SerializeField] UserLocations locationsUnlocked;
    public UserLocations LocationsUnlocked
    {
        get { return locationsUnlocked; }
        set
        {
            locationsUnlocked = value;
        }
    }

    /// <summary>
    /// Path suffixes appended to APIManager's baseURL. setLocationURL also gets the location id
    /// appended directly after it.
    /// </summary>
    public string getLocationsURL;
    public string getUserLocationsURL;
    public string setLocationURL;

    public NoInternetView noMoneyView;

    public AudioSource moneySound;

    public InfoBar infoBar;

    protected LocationsManager() { }

    public event UnityAction<LocationArray> SendDataToUIItems;
    /// <summary>
    /// Lets other code push a fresh LocationArray to subscribed UI items. The null check skips the
    /// call when there are no subscribers.
    /// </summary>
    public void RaiseSendDataToUIItems(LocationArray locationArray)
    {
        if (SendDataToUIItems != null)
        {
            SendDataToUIItems(locationArray);
        }
    }

    public void GetLocations(UnityAction<LocationArray> callback)
    {
        StartCoroutine(getLocations(callback));
    }

    /// <summary>
    /// The special offer purchase opens every location. Otherwise a location counts as open only
    /// when its flag is exactly 1, and ids outside 1 to 5 are always locked.
    /// </summary>
    public bool GetIsUnlocked(int locationId)
    {
        if (PurchasingManager.Instance.IsSpecialOfferPurchased())
        {
            return true;
        }
        switch (locationId)
        {
            case 1:
                return LocationsUnlocked.location_1 == 1;
            case 2:
                return LocationsUnlocked.location_2 == 1;
            case 3:
                return LocationsUnlocked.location_3 == 1;
            case 4:
                return LocationsUnlocked.location_4 == 1;
            case 5:
                return LocationsUnlocked.location_5 == 1;
        }
        return false;
    }

    IEnumerator getLocations(UnityAction<LocationArray> callback)
    {
        string url = APIManager.Instance.baseURL + getLocationsURL;
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            // On failure the callback gets null. Otherwise the body goes straight to JsonUtility.
            if (www.isNetworkError || www.isHttpError)
            {
                callback(null);
            }
            else
            {
                LocationArray json = JsonUtility.FromJson<LocationArray>(www.downloadHandler.text);
                callback(json);
            }
        }
    }

    public void GetUserLocations(UnityAction<UserLocations> callback)
    {
        StartCoroutine(getUserLocations(callback));
    }

    IEnumerator getUserLocations(UnityAction<UserLocations> callback)
    {
        string userID = APIManager.Instance.GetUserId();
        // The user id is passed as the userID query parameter.
        string url = APIManager.Instance.baseURL + getUserLocationsURL + "?userID=" + userID;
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
                string jsonText = www.downloadHandler.text;
                // An empty body means the user has no saved record. A default object with only
                // location 1 open is returned, and yield break ends the coroutine before any
                // parsing.
                if (string.IsNullOrEmpty(jsonText))
                {
                    callback(new UserLocations() { location_1 = 1, user_id = APIManager.Instance.GetUserId() });
                    yield break;
                }
                Debug.Log(jsonText);
                UserLocations json = JsonUtility.FromJson<UserLocations>(jsonText);
                callback(json);
            }
        }
    }

    /// <summary>
    /// Posts userID and open=1 as form fields to setLocationURL followed by the id; for example, id
    /// 3 gives baseURL + setLocationURL + "3". A failure is only logged, and flags the caller
    /// already set locally stay set.
    /// </summary>
    IEnumerator setLocation(string userID, int locationId)
    {
        WWWForm form = new WWWForm();
        form.AddField("userID", userID);
        form.AddField("open", 1);
        using (UnityWebRequest www = UnityWebRequest.Post(APIManager.Instance.baseURL + setLocationURL + locationId.ToString(), form))
        {
            Debug.Log(www.uri);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log("SET LOCATION FAILED:" + www.error);
            }
        }
    }

    /// <summary>
    /// Serializable so JsonUtility can fill it; the field names must match the JSON keys.
    /// </summary>
    [System.Serializable]
    public class Location
    {
        public int id;
        public string name;
        public int value;
    }

    [System.Serializable]
    public class LocationArray
    {
        public Location[] locations;
    }

    /// <summary>
    /// One int flag per location, where 1 means unlocked. These match the five cases handled in
    /// GetIsUnlocked and the unlock methods.
    /// </summary>
    [System.Serializable]
    public class UserLocations
    {
        public int id;
        public string user_id;
        public int location_1;
        public int location_2;
        public int location_3;
        public int location_4;
        public int location_5;
    }

    void Start()
    {

    }

    public event UnityAction<int> LocationUnlocked;

    /// <summary>
    /// Takes id and cost as one string, so it can be bound with a single argument; "3,500" gives
    /// location 3 at cost 500. int.Parse throws if the comma is missing or either part is not a
    /// number.
    /// </summary>
    public void UnlockLocation(string locIdcost)
    {
        string[] split = locIdcost.Split(',');

        int locationId = int.Parse(split[0]);
        int cost = int.Parse(split[1]);

        // The balance is fetched from the server at the moment of purchase. A null response or
        // missing userInfo makes the unlock do nothing.
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), (response) =>
        {
            if (response != null && response.userInfo != null)
            {
                if (response.userInfo.balance >= cost)
                {
                    switch (locationId)
                    {
                        case 1:
                            locationsUnlocked.location_1 = 1;
                            break;
                        case 2:
                            locationsUnlocked.location_2 = 1;
                            break;
                        case 3:
                            locationsUnlocked.location_3 = 1;
                            break;
                        case 4:
                            locationsUnlocked.location_4 = 1;
                            break;
                        case 5:
                            locationsUnlocked.location_5 = 1;
                            break;
                    }

                    if (LocationUnlocked != null)
                    {
                        LocationUnlocked(locationId);
                    }
                    
                    APIManager.Instance.Transaction(0, cost, 5, locationId);

                    moneySound.Play();
                    // The label shows balance minus cost right away; for example, 1200 - 500 =
                    // 700. The UpdateBalance callback is empty, so the server's reply is not used
                    // to refresh it here.
                    infoBar.playerBalance.text = (response.userInfo.balance - cost).ToString();
                    APIManager.Instance.UpdateBalance(response.userInfo.user_id, response.userInfo.balance - cost, (callback) =>
                    {
                    });

                    // The unlock is persisted on the server after the local flag, event,
                    // transaction and balance update have been issued.
                    StartCoroutine(setLocation(response.userInfo.user_id, locationId));
                }
                else
                {
                    // Balance too low: the no-money view is shown and no flag changes.
                    noMoneyView.IsShow = true;
                    Debug.Log("NOT ENOUPH MONEY FOR OPEN LOCATION");
                }
            }            
        });
    }

    // Free unlock (the special offer): opens the location without a balance check or payment.
    public void UnlockLocation(int locationId)
    {
        switch (locationId)
        {
            case 1: locationsUnlocked.location_1 = 1; break;
            case 2: locationsUnlocked.location_2 = 1; break;
            case 3: locationsUnlocked.location_3 = 1; break;
            case 4: locationsUnlocked.location_4 = 1; break;
            case 5: locationsUnlocked.location_5 = 1; break;
        }
        if (LocationUnlocked != null)
        {
            LocationUnlocked(locationId);
        }
        // The local user id is used because no user info is fetched on this path.
        StartCoroutine(setLocation(APIManager.Instance.GetUserId(), locationId));
    }

    /// <summary>
    /// For location 1 the method only raises LocationUnlocked, records a transaction and plays the
    /// sound. It skips the balance check, flag change, balance update and setLocation. Every other
    /// id goes through the same balance check as the string overload.
    /// </summary>
    public void UnlockLocation(int locationId, int cost)
    {
        if(locationId == 1)
        {
            if (LocationUnlocked != null)
            {
                LocationUnlocked(locationId);
            }

            // A cost of 0 is sent to Transaction as 1; any other cost is sent unchanged.
            APIManager.Instance.Transaction(0, cost == 0 ? 1 : cost, 5, locationId);

            moneySound.Play();
            return;
        }

        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), (response) =>
        {
            if (response != null && response.userInfo != null)
            {
                if (response.userInfo.balance >= cost)
                {
                    switch (locationId)
                    {
                        case 1:
                            locationsUnlocked.location_1 = 1;
                            break;
                        case 2:
                            locationsUnlocked.location_2 = 1;
                            break;
                        case 3:
                            locationsUnlocked.location_3 = 1;
                            break;
                        case 4:
                            locationsUnlocked.location_4 = 1;
                            break;
                        case 5:
                            locationsUnlocked.location_5 = 1;
                            break;
                    }

                    if (LocationUnlocked != null)
                    {
                        LocationUnlocked(locationId);
                    }

                    APIManager.Instance.Transaction(0, cost == 0 ? 1 : cost, 5, locationId);

                    moneySound.Play();

                    // Unlike the string overload, the label here is set from the server's reply.
                    // The shop view, if present, then refreshes its own balance.
                    APIManager.Instance.UpdateBalance(response.userInfo.user_id, response.userInfo.balance - cost, (callback) =>
                    {
                        if(callback != null && callback.userInfo != null)
                        {
                            infoBar.playerBalance.text = callback.userInfo.balance.ToString();

                            if(GlobalContainer.Instance.shopViewController != null)
                            {
                                GlobalContainer.Instance.shopViewController.RefreshBalance();
                            }
                        }
                    });

                    StartCoroutine(setLocation(response.userInfo.user_id, locationId));
                }
                else
                {
                    noMoneyView.IsShow = true;
                    Debug.Log("NOT ENOUPH MONEY FOR OPEN LOCATION");
                }
            }
        });
    }
}
