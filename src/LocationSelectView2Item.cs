/*
 * Represents one entry in the location picker. Its property setters keep the lock flag and lock
 * icon, and the selection flag and border, in sync.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocationSelectView2Item : MonoBehaviour
{
    public GameObject lockImg;
    public GameObject selectBorder;
    public Sprite sprite;
    public int apiId;
    public string loc_name;
    public int cost;
    public bool isLocked;
    public bool isSelected;

    public bool IsLocked
    {
        get { return isLocked;}
        set 
        {
            // Once the special offer is purchased, the setter forces the item unlocked whatever
            // value is passed, so IsLocked = true still leaves it false.
            if(Singleton<PurchasingManager>.Instance.IsSpecialOfferPurchased())
            {
                isLocked = false;
                lockImg.SetActive(false);
            }
            else
            {
                isLocked = value; 
                lockImg.SetActive(value);
            }
        }
    }

    public bool IsSelected
    {
        get { return isSelected;}
        set 
        {
            isSelected = value; 
            selectBorder.SetActive(value);
        }
    }
}
