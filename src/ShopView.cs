/*
 * Runs the shop screen. It shows and hides the screen with animations. It marks the location cards
 * as owned, buyable or out of reach, and spends the player's server-side coin balance to recharge
 * the two batteries shown in infoBar as p1 and p2. It also adds coins after rewarded ads or store
 * purchases. The isPresented flag is set only once the present animation has finished, in
 * OnPresented, and it gates the Escape key and the location-unlocked handler. Init must run first
 * so that unlock events reach the view. Most server calls show waitingView before the request and
 * hide it again in the callback.
 */
using EasyMobile;
using MagneticScrollView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.UI;

/// <summary>
/// Marked Serializable so that this UnityEvent subclass can be shown and wired in the Inspector.
/// </summary>
[Serializable]
public class LocationSwiped: UnityEvent { }

public class ShopView : MonoBehaviour, IView
{
    /// <summary>
    /// Key returned through ViewID for this view.
    /// </summary>
    [SerializeField] private string viewID = "ShopView";
    public string ViewID
    {
        get
        {
            return viewID;
        }
    }

    /// <summary>
    /// Becomes true only in OnPresented, after the present animation, and false at once in Close.
    /// The Escape handling and Instance_LocationUnlocked check it to stay inactive while the view
    /// is not fully on screen.
    /// </summary>
    [SerializeField] private bool isPresented;
    public bool IsPresented
    {
        get
        {
            return isPresented;
        }
    }

    [SerializeField] private bool isInitialView = true;
    public bool IsInitialView
    {
        get
        {
            return isInitialView;
        }
    }

    public Animation m_Animation;

    public UnityEvent onBackPressed;

    public InfoBar infoBar;

    public UILocationShopItem[] uiLocationItems;

    public NoInternetView buyLocationView;
    public NoInternetView buyBatteryView;
    public NoInternetView noMoneyView;

    public Animator waitingView;

    public AudioSource batteryChargeSound;
    public AudioSource moneySound;
    public AudioSource moneySound2;

    public MagneticScrollRect locationsList;

    /// <summary>
    /// Ad placement that waitForAd and ShowAds2 wait on and show; ShowAds3 uses a fixed "video"
    /// placement instead.
    /// </summary>
    public string rewardedAdsId = "rewardedVideo";

    /// <summary>
    /// Plays the present animation only when the view is not already up, so a repeated call does
    /// not restart it; the info bar is shown either way. isPresented stays false until OnPresented
    /// runs.
    /// </summary>
    public void Present()
    {        
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");
        }

        infoBar.Show();
    }

    /// <summary>
    /// Unlike Present, this clears isPresented at once rather than after the animation, so Escape
    /// and unlock events stop being handled as soon as closing starts.
    /// </summary>
    public void Close()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }
        isPresented = false;
        infoBar.backButton.SetBool(infoBar.backButtonState, false);
    }

    /// <summary>
    /// Marks the cards in array order, as OnPresented does, and also plays the lock animation on
    /// the one buyable card. Cards before the first not-yet-unlocked location are owned. That card
    /// is the only one that can be bought, and every card after it is out of reach. Note that
    /// IsLocked is true for both owned and out-of-reach cards and false only for the buyable one.
    /// </summary>
    public void ScrollToUnlocked()
    {
        bool alreadyNotSwipeable = false;
        for (int i = 0; i < uiLocationItems.Length; i++)
        {
            if (uiLocationItems[i] != null)
            {
                UILocationShopItem item = uiLocationItems[i];

                

                // Once a buyable card has been found, every later card shows the lock and its cost
                // but stays blocked from buying.
                if (alreadyNotSwipeable)
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.lockSprite;
                    item.costObj.SetActive(true);
                    item.IsLocked = true;
                    continue;
                }

                // Location 1 counts as not unlocked until tutorial_01 is finished, so it stays the
                // buyable card during that tutorial. Example: with cards A unlocked, B and C
                // locked, A gets the unlock sprite, B becomes buyable and the list scrolls to
                // index 1, and C stays blocked.
                if (!LocationsManager.Instance.GetIsUnlocked(item.apiId) || (item.apiId == 1 && !tutorial_01.isFinished()))
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.lockSprite;
                    item.costObj.SetActive(true);
                    alreadyNotSwipeable = true;

                    item.IsLocked = false;

                    locationsList.ScrollTo(i);
                    item.lockImage.GetComponent<Animator>().SetTrigger("play");
                    continue;
                }

                // Owned location: unlock sprite, cost hidden, and IsLocked set to true so that
                // BuyLocation will not offer it again.
                item.lockImage.enabled = true;
                item.lockImage.sprite = item.unlockSprite;
                item.costObj.SetActive(false);
                item.IsLocked = true;
            }
        }
    }
    /// <summary>
    /// Called when the present animation ends. It marks the view as presented, starts tutorial_01,
    /// enables the back button and starts store initialization if it has not happened yet. It then
    /// applies the same card marking as ScrollToUnlocked, without the lock animation.
    /// </summary>
    public void OnPresented()
    {
        isPresented = true;

        tutorial_01.Show();

        infoBar.backButton.SetBool(infoBar.backButtonState, true);
        if (!InAppPurchasing.IsInitialized())
            InAppPurchasing.InitializePurchasing();

        bool alreadyNotSwipeable = false;
        for (int i = 0; i < uiLocationItems.Length; i++)
        {

            if (uiLocationItems[i] != null)
            {
                UILocationShopItem item = uiLocationItems[i];

                if (alreadyNotSwipeable)
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.lockSprite;
                    item.costObj.SetActive(true);
                    item.IsLocked = true;                    
                    continue;
                }

                if (!LocationsManager.Instance.GetIsUnlocked(item.apiId) || (item.apiId == 1 && !tutorial_01.isFinished()))
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.lockSprite;
                    item.costObj.SetActive(true);
                    alreadyNotSwipeable = true;

                    item.IsLocked = false;

                    locationsList.ScrollTo(i);
                    continue;
                }

                item.lockImage.enabled = true;
                item.lockImage.sprite = item.unlockSprite;
                item.costObj.SetActive(false);
                item.IsLocked = true;
            }
        }
    }

    /// <summary>
    /// Activates the GameObject before the present animation plays; OnClosed deactivates it again
    /// after closing.
    /// </summary>
    public void OnPresent()
    {
        gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Subscribes to location unlocks and initializes each card. It should run once, because every
    /// further call adds another subscription.
    /// </summary>
    public void Init()
    {
        LocationsManager.Instance.LocationUnlocked += Instance_LocationUnlocked;
        foreach (var item in uiLocationItems)
        {
            item.Init();
        }
        APIManager.Instance.DebugProducts();
    }

    /// <summary>
    /// Handler for a promotional purchase that has been held back.
    /// </summary>
    private void OnPromotionalPurchaseIntercepted(IAPProduct product)
    {
        //continue the promotional purchases when the user is done with the payment form
        InAppPurchasing.ContinueApplePromotionalPurchases();
    }

    private void OnPurchaseDeferred(IAPProduct product)
    {
        Debug.Log("OnPurchaseDeferred: " + product.Name);
    }

    /// <summary>
    /// Shows a native alert when restoring purchases fails.
    /// </summary>
    private void OnRestoreFailed()
    {
        NativeUI.Alert("Restore failed", "Restore failed");
    }


    private void OnRestoreCompleted()
    {
        NativeUI.Alert("Restore completed", "Restore completed");
    }


    /// <summary>
    /// Re-marks the cards after a location is unlocked, but only while the view is fully presented.
    /// It shows tutorial_02 until that tutorial is finished. Unlike OnPresented, it checks only
    /// GetIsUnlocked and does not apply the tutorial_01 rule for location 1.
    /// </summary>
    private void Instance_LocationUnlocked(int locationId)
    {
        if (IsPresented == false)
        {
            return;
        }

        if (!tutorial_02.isFinished())
        {
            tutorial_02.Show();
        }

        bool alreadyNotSwipeable = false;
        for (int i = 0; i < uiLocationItems.Length; i++)
        {
            if (uiLocationItems[i] != null)
            {
                if (uiLocationItems[i] != null)
                {
                    UILocationShopItem item = uiLocationItems[i];

                    if (alreadyNotSwipeable)
                    {
                        item.lockImage.enabled = true;
                        item.lockImage.sprite = item.lockSprite;
                        item.costObj.SetActive(true);
                        item.IsLocked = true;
                        continue;
                    }

                    if (!LocationsManager.Instance.GetIsUnlocked(item.apiId))
                    {
                        item.lockImage.enabled = true;
                        item.lockImage.sprite = item.lockSprite;
                        item.costObj.SetActive(true);
                        alreadyNotSwipeable = true;

                        item.IsLocked = false;

                        locationsList.ScrollTo(i);

                        continue;
                    }

                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.unlockSprite;
                    item.costObj.SetActive(false);
                    item.IsLocked = true;
                }
            }
        }
    }

    /// <summary>
    /// Handles Escape, the Android back button, only while the view is presented.
    /// </summary>
    private void Update()
    {
        if (IsPresented && Input.GetKeyDown(KeyCode.Escape))
        {
            // While the global shopViewIsPresented flag is set, Escape is left to whatever set it,
            // and this view does not navigate away.
            if (Singleton<GlobalContainer>.Instance.shopViewIsPresented)
            {
                return;
            }

            onBackPressed.Invoke();
            Singleton<ViewsManager>.Instance.PresentView("StartScreenView");
        }
    }

    /// <summary>
    /// Fetches the current balance from the server, then charges both batteries through the private
    /// overload. If the reply has no user info, it just hides the spinner and stops.
    /// </summary>
    public void chargeBatteries()
    {        
        Singleton<GlobalContainer>.Instance.waitingView.SetBool("show", true);
        APIManager.Instance.GetUserInfo(Singleton<APIManager>.Instance.GetUserId(), (APIManager.UserInfoContainer callback) => {

            Singleton<GlobalContainer>.Instance.waitingView.SetBool("show", false);

            int balance = 0;
            if (callback != null && callback.userInfo != null)
            {
                balance = callback.userInfo.balance;
            }
            else
            {
                return;
            }

            chargeBatteries(balance);
        });
    }

    /// <summary>
    /// Charges both batteries for 10 coins. It needs at least 10 coins; otherwise the global
    /// no-money view opens. On success, for example, a balance of 23 is written back as 13. The new
    /// balance is computed from the balance fetched earlier, not from the reply to UpdateP1.
    /// </summary>
    private void chargeBatteries(int balance)
    {
        if (balance < 10)
        {
            Singleton<GlobalContainer>.Instance.noMoneyView.IsShow = true;
            return;
        }

        
        // Dismisses the global shop controller before the request so that the charge animation is
        // visible.
        if (Singleton<GlobalContainer>.Instance.shopViewController != null)
        {
            Singleton<GlobalContainer>.Instance.shopViewController.DismissCanvasController();
        }

        Singleton<GlobalContainer>.Instance.waitingView.SetBool("show", true);

        // The transactions, the balance update and the animations wait for UpdateP1 to succeed. If
        // it returns no user info, no coins are taken.
        Singleton<APIManager>.Instance.UpdateP1(5, (APIManager.UserInfoContainer callback) => {
        Singleton<GlobalContainer>.Instance.waitingView.SetBool("show", false);
        if (callback == null || callback.userInfo == null)
        {
            return;
        }
        Singleton<APIManager>.Instance.Transaction(0, 5, 6, 0, 0);//charge
        Singleton<APIManager>.Instance.Transaction(0, 5, 7, 0, 0);//charge
        Singleton<GlobalContainer>.Instance.moneySound2.Play();
        // The battery animations play only after the balance update returns, and the balance label
        // is refreshed only when that reply carries user info.
        Singleton<APIManager>.Instance.UpdateBalance(Singleton<APIManager>.Instance.GetUserId(), balance - 10, (APIManager.UserInfoContainer userInfo) => {
            ResetBatteryTriggers(Singleton<GlobalContainer>.Instance.infoBar.p1);
            ResetBatteryTriggers(Singleton<GlobalContainer>.Instance.infoBar.p2);

            Singleton<GlobalContainer>.Instance.infoBar.p1.SetTrigger("CHARGE");
            Singleton<GlobalContainer>.Instance.infoBar.p2.SetTrigger("CHARGE");

            Singleton<GlobalContainer>.Instance.batteryChargeSound.Play();
            Singleton<GlobalContainer>.Instance.infoBar.glassesImg.sprite = Singleton<GlobalContainer>.Instance.infoBar.glassesOnSprite;
            if (userInfo != null && userInfo.userInfo != null)
            {
                Singleton<GlobalContainer>.Instance.infoBar.playerBalance.text = userInfo.userInfo.balance.ToString();
            }
        });
        });

        // Sent right away, alongside UpdateP1 rather than after it, and its result is ignored.
        Singleton<APIManager>.Instance.UpdateP2(5, (APIManager.UserInfoContainer callback) => {});
    }

    /// <summary>
    /// Click handler for a location card. It does nothing if the object is null or has no
    /// UILocationShopItem. For a blocked or owned card it scrolls back to the buyable one instead
    /// of opening the purchase dialog.
    /// </summary>
    public void BuyLocation(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        UILocationShopItem item = obj.GetComponent<UILocationShopItem>();
        if (item == null)
        {
            return;
        }
        
        if (item.IsLocked)
        {
            ScrollToUnlocked();
            return;
        }
        

        // Passes the location id and price to the purchase dialog, which does the actual buying.
        buyLocationView.IsShow = true;
        buyLocationView.locationToBuy = item.apiId;
        buyLocationView.cost = item.cost;
        // The translations are passed in the same order the Localization.Text calls in this class
        // use, and the {0} placeholder is filled with the card's cost.
        string text = Localization.Text("будет списано {0} фиксимонет", "{0} fixiCoins will be charged", "{0}螺丝币将被扣除");
        buyLocationView.buyLocationTxt.text = string.Format(text, item.cost.ToString());
        // Refreshes the LocText component, if there is one, after the text has been set directly.
        LocText locText = buyLocationView.buyLocationTxt.GetComponent<LocText>();
        if (locText != null)
        {
            locText.ClearValues();
            locText.UpdateLang();
        }
    }

    /// <summary>
    /// Only opens the battery dialog with the p1 option visible; ChargeP1 does the charging. The
    /// same holds for chargeP2 and ChargeP2.
    /// </summary>
    public void chargeP1()
    {
        buyBatteryView.buyP1.SetActive(true);
        buyBatteryView.buyP2.SetActive(false);
        buyBatteryView.IsShow = true;
    }

    public void chargeP2()
    {
        buyBatteryView.buyP1.SetActive(false);
        buyBatteryView.buyP2.SetActive(true);
        buyBatteryView.IsShow = true;
    }

    /// <summary>
    /// Fetches the balance first, then charges battery p1 through chargeP1(int). A reply without
    /// user info hides the spinner and stops.
    /// </summary>
    public void ChargeP1()
    {
        waitingView.SetBool("show", true);
        APIManager.Instance.GetUserInfo(Singleton<APIManager>.Instance.GetUserId(), (APIManager.UserInfoContainer callback) => {

            waitingView.SetBool("show", false);

            int balance = 0;
            if (callback != null && callback.userInfo != null)
            {
                balance = callback.userInfo.balance;
            }
            else
            {
                return;
            }

            chargeP1(balance);
        });
    }

    /// <summary>
    /// Charges both batteries without touching the balance. The animations and sprites change at
    /// once on the device, and the two server updates are sent after that with their replies
    /// ignored.
    /// </summary>
    public void ChargeAllForFree()
    {
        batteryChargeSound.Play();

        ResetBatteryTriggers(infoBar.p1);
        ResetBatteryTriggers(infoBar.p2);

        infoBar.p1.SetTrigger("CHARGE");
        infoBar.p2.SetTrigger("CHARGE");

        infoBar.glassesImg.sprite = infoBar.glassesOnSprite;
        infoBar.indicatorsImg.sprite = infoBar.indicatorsOnSprite;

        Singleton<APIManager>.Instance.UpdateP1(5, (APIManager.UserInfoContainer callback) => { });
        Singleton<APIManager>.Instance.UpdateP2(5, (APIManager.UserInfoContainer callback) => { });

        if (Singleton<GlobalContainer>.Instance.shopViewController != null)
        {
            Singleton<GlobalContainer>.Instance.shopViewController.DismissCanvasController();
        }
    }

    /// <summary>
    /// Charges battery p1 for 5 coins: a balance of 7 is written back as 2, and a balance of 4
    /// opens noMoneyView. The balance is taken only after UpdateP1 succeeds.
    /// </summary>
    private void chargeP1(int balance)
    {
        if (balance < 5)
        {
            noMoneyView.IsShow = true;
            return;
        }

        waitingView.SetBool("show", true);

        Singleton<APIManager>.Instance.UpdateP1(5, (APIManager.UserInfoContainer callback) => {
            waitingView.SetBool("show", false);
            if (callback == null || callback.userInfo == null)
            {
                return;
            }
            Singleton<APIManager>.Instance.Transaction(0, 5, 6, 0, 0);//charge
            moneySound2.Play();
            // The balance label is updated only if this second reply has user info, but the
            // animation and sound play in either case.
            Singleton<APIManager>.Instance.UpdateBalance(Singleton<APIManager>.Instance.GetUserId(), balance - 5, (APIManager.UserInfoContainer userInfo) => {
                ResetBatteryTriggers(infoBar.p1);

                infoBar.p1.SetTrigger("CHARGE");
            
                batteryChargeSound.Play();
                infoBar.glassesImg.sprite = infoBar.glassesOnSprite;
                if (userInfo != null && userInfo.userInfo != null)
                {
                    infoBar.playerBalance.text = userInfo.userInfo.balance.ToString();
                }
            });
        });
    }

    public void ChargeP2()
    {
        waitingView.SetBool("show", true);
        APIManager.Instance.GetUserInfo(Singleton<APIManager>.Instance.GetUserId(), (APIManager.UserInfoContainer callback) => {

            waitingView.SetBool("show", false);
            int balance = 0;
            if (callback != null && callback.userInfo != null)
            {
                balance = callback.userInfo.balance;
            }
            else
            {
                return;
            }

            chargeP2(balance);
        });
    }

    /// <summary>
    /// Same flow as chargeP1, for battery p2. On success it also switches the indicators sprite
    /// rather than the glasses sprite.
    /// </summary>
    private void chargeP2(int balance)
    {
        if (balance < 5)
        {
            noMoneyView.IsShow = true;
            return;
        }

        waitingView.SetBool("show", true);

        Singleton<APIManager>.Instance.UpdateP2(5, (APIManager.UserInfoContainer callback) => {
            waitingView.SetBool("show", false);
            if (callback == null || callback.userInfo == null)
            {
                return;
            }
            Singleton<APIManager>.Instance.Transaction(0, 5, 7, 0, 0);//charge
            moneySound2.Play();
            Singleton<APIManager>.Instance.UpdateBalance(Singleton<APIManager>.Instance.GetUserId(), balance - 5, (APIManager.UserInfoContainer userInfo) => {
                ResetBatteryTriggers(infoBar.p2);
                infoBar.p2.SetTrigger("CHARGE");

                batteryChargeSound.Play();
                if (userInfo != null && userInfo.userInfo != null)
                {
                    infoBar.playerBalance.text = userInfo.userInfo.balance.ToString();
                }
                infoBar.indicatorsImg.sprite = infoBar.indicatorsOnSprite;
            });
        });
    }

    /// <summary>
    /// Adds coins to the server balance. On success it refreshes the info bar and plays the coin
    /// sound. A reply without user info calls BuyGold again with the same amount.
    /// </summary>
    public void BuyGold(int value)
    {
        waitingView.SetBool("show", true);
        APIManager.Instance.AddToBalance(value, (APIManager.UserInfoContainer response) => {
            waitingView.SetBool("show", false);

            if (response == null || response.userInfo == null)
            {
                BuyGold(value);
                return;
            }
            
            infoBar.RefreshInfo();
            moneySound.Play();
        });             
    }

    /// <summary>
    /// Clears the charge trigger and all level and blink triggers before CHARGE is set. An Animator
    /// trigger stays set until a transition uses it, so a pending level trigger could otherwise
    /// fire after the charge animation.
    /// </summary>
    public static void ResetBatteryTriggers(Animator animator)
    {
        animator.ResetTrigger("CHARGE");
        animator.ResetTrigger("0");
        animator.ResetTrigger("1");
        animator.ResetTrigger("2");
        animator.ResetTrigger("3");
        animator.ResetTrigger("4");
        animator.ResetTrigger("5");

        animator.ResetTrigger("0_blink");
        animator.ResetTrigger("1_blink");
        animator.ResetTrigger("2_blink");
        animator.ResetTrigger("3_blink");
        animator.ResetTrigger("4_blink");
        animator.ResetTrigger("5_blink");
    }

    /// <summary>
    /// Adds coins earned from a rewarded ad. Only after the server confirms does it refresh the
    /// info bar, play the sound and log the ad transaction, so a failed call records nothing. The
    /// attempt count goes up with each resend through APIManager.Retry.
    /// </summary>
    public void BuyGoldAds(int value, int attempt = 0)
    {
        waitingView.SetBool("show", true);
        APIManager.Instance.AddToBalance(value, (APIManager.UserInfoContainer response) => {
            waitingView.SetBool("show", false);

            if (response == null || response.userInfo == null)
            {
                // Only a failed request is sent again: a server that answered may have added the coins already.
                if (response == null)
                {
                    APIManager.Instance.Retry(this, attempt, () => BuyGoldAds(value, attempt + 1));
                }
                return;
            }



            infoBar.RefreshInfo();
            moneySound.Play();


            Singleton<APIManager>.Instance.Transaction(1, value, 2, 0, 0);//ads
        });
    }

    /// <summary>
    /// Does nothing once the special offer has been bought. Otherwise it shows the spinner and lets
    /// waitForAd wait for the ad without blocking the frame.
    /// </summary>
    public void ShowAds()
    {
        if (Singleton<PurchasingManager>.Instance.IsSpecialOfferPurchased())
        {
            return;
        }
        waitingView.SetBool("show", true);
        StartCoroutine(waitForAd());
    }

    /// <summary>
    /// Rewards the ad in the same way as ShowAds, through AdFinishedShit1, but checks readiness in
    /// a loop of at most 61 checks in the same frame rather than over time.
    /// </summary>
    public void ShowAds2()
    {
        if (Singleton<PurchasingManager>.Instance.IsSpecialOfferPurchased())
        {
            return;
        }

        int counter = 0;
        while (!Advertisement.IsReady(rewardedAdsId))
        {
            counter++;
            if (counter > 60)
            {
                break;
            }
        }
        Debug.Log(counter);
        waitingView.SetBool("show", false);
        ShowOptions options = new ShowOptions();
        options.resultCallback = AdFinishedShit1;
        Advertisement.Show(rewardedAdsId, options);
    }

    /// <summary>
    /// Shows the "video" ad only when at least 24 hours have passed since the stored first-start
    /// date. With no stored date the default is now, so the difference is about zero and no ad
    /// shows. If the stored text does not match the format, TryParseExact sets aDate to
    /// DateTime.MinValue, and the difference is then far above 24 hours.
    /// </summary>
    public void ShowAds3()
    {
        if (Singleton<PurchasingManager>.Instance.IsSpecialOfferPurchased())
        {
            return;
        }

        string testdate = PlayerPrefs.GetString("PREFS_FIRST_START_DATE", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
        Debug.Log("ShopView:ShowAds3:sdate:" + testdate);
        DateTime aDate = DateTime.Now;
        DateTime.TryParseExact(testdate, "dd.MM.yyyy HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out aDate);
        TimeSpan difference = DateTime.Now - aDate;
        Debug.Log("ShopView:ShowAds3:difference:" + difference);
        if (difference.TotalHours >= 24)
        {

            int counter = 0;
            while (!Advertisement.IsReady("video"))
            {
                counter++;
                if (counter > 60)
                {
                    break;
                }
            }
            Debug.Log(counter);
            waitingView.SetBool("show", false);
            ShowOptions options = new ShowOptions();
            options.resultCallback = AdFinishedShit2;
            Advertisement.Show("video", options);
        }
    }

    /// <summary>
    /// Checks once per frame for up to 10 seconds of real time. realtimeSinceStartup is not
    /// affected by Time.timeScale, so a paused game does not stretch the wait. The spinner is
    /// hidden either way, and if the ad is still not ready it gives up quietly.
    /// </summary>
    IEnumerator waitForAd()
    {
        float giveUpTime = Time.realtimeSinceStartup + 10f;
        while (!Advertisement.IsReady(rewardedAdsId) && Time.realtimeSinceStartup < giveUpTime)
            yield return null;

        waitingView.SetBool("show", false);
        if (!Advertisement.IsReady(rewardedAdsId))
            yield break;
        ShowOptions options = new ShowOptions();
        options.resultCallback = AdFinished;
        Advertisement.Show(rewardedAdsId, options);
    }

    /// <summary>
    /// Grants 2 coins only when the ad was watched to the end; a skipped or failed ad gives
    /// nothing.
    /// </summary>
    private void AdFinished(ShowResult result)
    {
        if (result == ShowResult.Finished)
            BuyGoldAds(2);
    }

    private void AdFinishedShit1(ShowResult result)
    {
        if (result == ShowResult.Finished)
            BuyGoldAds(2);
    }

    /// <summary>
    /// Opens specialShitView whatever the ad result was.
    /// </summary>
    private void AdFinishedShit2(ShowResult result)
    {
        specialShitView.IsShow = true;
    }

    /// <summary>
    /// Hides the spinner shown by the Buy*Golds methods and alerts the player with the localized
    /// prefix and the product name.
    /// </summary>
    private void OnPurchaseFailed(IAPProduct product)
    {
        
        waitingView.SetBool("show", false);
        if (product != null)
        {
            string text = Localization.Text("Не удалось купить: ", "Сould not buy: ", "买不起: ");
            NativeUI.Alert("", text + product.Name);
        }
    }

    /// <summary>
    /// Matches the product by its name and gives the same number of coins: it logs a purchase
    /// transaction, then credits the server balance through BuyGold. Any other name only hides the
    /// spinner.
    /// </summary>
    private void OnPurchaseCompleted(IAPProduct product)
    {

        waitingView.SetBool("show", false);
        switch (product.Name)
        {
            case "10 монет":
                
                Singleton<APIManager>.Instance.Transaction(1, 10, 3, 0, 0);//purchase
                BuyGold(10);

                return;
            case "25 монет":
                Singleton<APIManager>.Instance.Transaction(1, 25, 3, 0, 0);//purchase
                BuyGold(25);


                return;
            case "100 монет":
                Singleton<APIManager>.Instance.Transaction(1, 100, 3, 0, 0);//purchase
                BuyGold(100);

                return;
            default:


                return;
        }
    }

    /// <summary>
    /// Does nothing until the store is initialized, so the spinner is never shown without a
    /// purchase under way. OnPurchaseCompleted and OnPurchaseFailed each hide it. Buy25Golds and
    /// Buy100Golds follow the same pattern.
    /// </summary>
    public void Buy10Golds()
    {
        if (!InAppPurchasing.IsInitialized())
            return;

        waitingView.SetBool("show", true);
        InAppPurchasing.PurchaseWithId("com.cylezo.world.fixieshide.golds_10");
    }

    /// <summary>
    /// Quits the application whichever alert button was pressed.
    /// </summary>
    private void LoginFailedAlert_OnComplete(int buttonIdx)
    {
        Application.Quit();
    }

    public void Buy25Golds()
    {
        if (!InAppPurchasing.IsInitialized())
            return;

        waitingView.SetBool("show", true);
        InAppPurchasing.PurchaseWithId("com.cylezo.world.fixieshide.golds_25");
    }

    public void Buy100Golds()
    {
        if (!InAppPurchasing.IsInitialized())
            return;
        waitingView.SetBool("show", true);
        InAppPurchasing.PurchaseWithId("com.cylezo.world.fixieshide.golds_100");
    }

    /// <summary>
    /// The outcome is reported through OnRestoreCompleted or OnRestoreFailed, which each show a
    /// native alert.
    /// </summary>
    public void RestorePurchases()
    {
        InAppPurchasing.RestorePurchases();
    }

    /// <summary>
    /// Tutorials shown by this view: tutorial_01 on presenting, which also gates location 1, and
    /// tutorial_02 after a location is unlocked.
    /// </summary>
    [SpaceAttribute()]
    [HeaderAttribute("Tutorials")]
    public TutorialCanvas tutorial_01;
    public TutorialCanvas tutorial_02;

    /// <summary>
    /// Dialog opened by AdFinishedShit2 after the ShowAds3 video.
    /// </summary>
    public NoInternetView specialShitView;
}
