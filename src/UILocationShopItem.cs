/*
 * Shop entry for one location identified by apiId. It takes its price from LocationsManager data
 * once subscribed. When locked it calls the shop view's ScrollToUnlocked; otherwise it asks the
 * manager to unlock the location.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UILocationShopItem : MonoBehaviour
{
    public int apiId;
    public int cost;
    public TextMeshProUGUI costTxt;
    public Image lockImage;
    public Sprite lockSprite;
    public Sprite unlockSprite;
    public GameObject costObj;

    public ShopView shopView;

    public bool isLocked;

    public bool IsLocked { get => isLocked; set { isLocked = value;
        }
    }

    /// <summary>
    /// Init and DeInit must be paired; each Init adds one more subscription to SendDataToUIItems.
    /// </summary>
    public void Init()
    {
        Singleton<LocationsManager>.Instance.SendDataToUIItems += DataReceived;
    }
    public void DeInit()
    {
        Singleton<LocationsManager>.Instance.SendDataToUIItems -= DataReceived;
    }

    /// <summary>
    /// Reads the manager's Locations rather than the passed array; no match keeps the old cost, and
    /// with duplicate ids the last match wins.
    /// </summary>
    private void DataReceived(LocationsManager.LocationArray locations)
    {
        foreach (var item in Singleton<LocationsManager>.Instance.Locations)
        {
            if(item.id == apiId)
            {
                cost = item.value;
                costTxt.text = cost.ToString();
            }
        }
    }

    public void Buy()
    {
        if(isLocked)
        {
            shopView.ScrollToUnlocked();
            return;
        }

        // Passes the last cost received, which stays the inspector value until matching location
        // data arrives.
        Singleton<LocationsManager>.Instance.UnlockLocation(apiId, cost);
    }
}
