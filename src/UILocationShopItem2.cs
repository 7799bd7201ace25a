/*
 * Shop entry for one location that reads its price from LocationsManager in Start and unlocks it
 * by apiId. It does not check isLocked before buying.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UILocationShopItem2 : MonoBehaviour
{
    public int apiId;
    public int cost;
    public Text costTxt;
    public Image lockImage;
    public Sprite lockSprite;
    public Sprite unlockSprite;
    public GameObject costObj;

    public bool isLocked;

    public bool IsLocked { get => isLocked; set { isLocked = value;
        }
    }

    /// <summary>
    /// Same price lookup as Start, against the manager's Locations rather than the passed array; no
    /// match keeps the current cost.
    /// </summary>
    private void DataReceived(LocationsManager.LocationArray locations)
    {
        foreach (var item in Singleton<LocationsManager>.Instance.Locations)
        {
            if (item.id == apiId)
            {
                cost = item.value;
                costTxt.text = cost.ToString();
            }
        }
    }

    private void Start()
    {
        foreach (var item in Singleton<LocationsManager>.Instance.Locations)
        {
            if (item.id == apiId)
            {
                cost = item.value;
                costTxt.text = cost.ToString();
            }
        }
    }

    public void Buy()
    {
        // Uses the cost from the last lookup, or the inspector value if no location matched.
        Singleton<LocationsManager>.Instance.UnlockLocation(apiId, cost);
    }
}
