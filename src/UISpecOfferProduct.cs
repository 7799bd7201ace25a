/*
 * Shop button for the special offer. Start sets priceText once from the localized price. Click
 * starts the purchase and plays the sounds tagged "1", unless the offer is already owned.
 */
using EasyMobile;
using UnityEngine;
using UnityEngine.UI;

public class UISpecOfferProduct : MonoBehaviour
{
    [Header("RU")]
    [Header("Google Play prices")]
    public string price_google_ru;
    [Header("ENG")]
    public string price_google_dollars;
    [Space]
    [Header("RU")]
    [Header("Apple Store prices")]
    public string price_apple_ru;
    [Header("ENG")]
    public string price_apple_dollars;
    [Header("CHN")]
    public string price_apple_china;
    
    [Space]
    [Header("Price text component")]
    public Text priceText;
    
    [Space]
    [Header("Product ID")]
    public string product_id;

    // Use this for initialization
    void Start()
    {
            setupGooglePlayStore();
    }

    private void setupAppleStore()
    {
        priceText.text = Localization.Text(price_apple_ru, price_apple_dollars, price_apple_china);
    }
    private void setupGooglePlayStore()
    {
        // The third language slot reuses the dollar price.
        priceText.text = Localization.Text(price_google_ru, price_google_dollars, price_google_dollars);
    }

    public void Click()
    {
        // When the store reports the offer as owned, the click does nothing, not even the sound.
        if (PurchasingManager.Instance.IsSpecialOfferPurchased()) 
        {
            return;
        }

        PurchasingManager.Instance.PurchaseWithId(product_id);
        // Iterates the static list of started EventTriggerSound instances, skipping entries equal
        // to null.
        foreach (EventTriggerSound soundTrigger in EventTriggerSound.triggerSounds)
        {
            if (soundTrigger != null)
            {
                if (soundTrigger.soundTag == "1")
                    soundTrigger.Play();
            }
        }
    }
}
