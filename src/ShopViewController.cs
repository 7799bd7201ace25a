/*
 * Drives the shop screen: it shows the player's coin balance, marks each location tile as owned or
 * for sale, and starts the shop tutorials and the battery-charge purchase. Handlers are subscribed
 * across CanvasWillAppear and CanvasDidAppear and removed together in CanvasWillDisappear, so the
 * shop reacts to purchases, balance changes and unlocks only while it is on screen. The balance
 * comes from APIManager.GetUserInfo. Whenever the balance or the purchases change, Pizda re-checks
 * which unowned locations the player can afford.
 */
using UnityEngine;
using UnityEngine.UI;
using EasyMobile;
using TMPro;
using P7.CanvasFlow;
using UnityEngine.Events;

public class ShopViewController : CanvasController 
{

    [Header("Main Content")]
    public RectTransform mainContent;

    public GameObject balanceLoader;

    /// <summary>
    /// Special-offer banner. It is hidden once the offer is bought, and the items in shopItems then
    /// move up by heightToUp to close the gap it leaves.
    /// </summary>
    public GameObject specOfferGO;
    public RectTransform[] shopItems;
    public float heightToUp;

    public TextMeshProUGUI balance;

    /// <summary>
    /// Location tiles in display order. Null entries are allowed, and every loop below skips them.
    /// </summary>
    public UILocationShopItem2[] locations;

    protected override void Start()
    {
        base.Start();
    }

	private void Update()
	{
        // The Escape key, which is also the Android back button, closes the shop the same way the
        // close event does.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            DismissCanvasController(true, null);
        }
	}

	protected override void CanvasWillAppear()
	{
        // The old balance is cleared and the loader is shown until RefreshBalance(int) or the
        // GetUserInfo callback fills the real value in.
        balance.text = string.Empty;

        balanceLoader.SetActive(true);
        InAppPurchasing.PurchaseCompleted += OnPurchaseCompleted;
        // This shift is applied each time the canvas appears, and OnPurchaseCompleted applies the
        // same shift when the offer is bought while the shop is open.
        if(PurchasingManager.Instance.IsSpecialOfferPurchased())
        {
            specOfferGO.SetActive(false);
            foreach(RectTransform item in shopItems)
            {
                item.anchoredPosition = new Vector2(item.anchoredPosition.x, item.anchoredPosition.y + heightToUp);
            }
        }
	}

    /// <summary>
    /// Gives a looping scale animation to each tile with IsLocked false whose cost is at most
    /// infoBar.lastBalance, and stops the loop on all other tiles. For example, with lastBalance
    /// 30, a 25-coin tile loops and a 40-coin tile does not. The value compared is lastBalance, not
    /// the balance fetched by this class.
    /// </summary>
    public void Pizda()
    {
        for(int i = 0; i < locations.Length; i++)
        {
            if(locations[i] != null)
            {
                UILocationShopItem2 item = locations[i];
                if(!item.IsLocked && item.cost <= GlobalContainer.Instance.infoBar.lastBalance)
                {
                    item.GetComponent<Animator>().SetBool("loop", true);
                    item.GetComponent<Animator>().Play("PlayButtonTutorialScale", 0, 0);
                }
                else
                {
                    item.GetComponent<Animator>().SetBool("loop", false);
                }
            }
        }
    }

	protected override void CanvasDidAppear()
	{
        // These three subscriptions, and the PurchaseCompleted one in CanvasWillAppear, must stay
        // paired with the removals in CanvasWillDisappear. If they are not, the singletons keep
        // calling a dismissed controller. The overload of RefreshBalance used here is chosen by
        // the delegate type of onBalanceChanged.
        PurchasingManager.Instance.onBalanceChanged += RefreshBalance;
        GlobalContainer.Instance.closeShopController += Instance_closeShopController;
        GlobalContainer.Instance.shopViewController = this;
        GlobalContainer.Instance.shop_tutorial_01.Show();
        RefreshBalance();
        GlobalContainer.Instance.shopViewIsPresented = true;

        LocationsManager.Instance.LocationUnlocked += Instance_LocationUnlocked;

        if (!InAppPurchasing.IsInitialized())
        {
            InAppPurchasing.InitializePurchasing();
        }

        // Sets the state of each tile. A location counts as not owned if LocationsManager says so,
        // or if it is location 1 and the first shop tutorial is not finished. IsLocked false marks
        // a tile that is still for sale, which is the flag Pizda and ScrollToUnlocked read.
        for (int i = 0; i < locations.Length; i++)
        {
            if (locations[i] != null)
            {
                UILocationShopItem2 item = locations[i];
                if (!LocationsManager.Instance.GetIsUnlocked(item.apiId) || (item.apiId == 1 && !GlobalContainer.Instance.shop_tutorial_01.isFinished()))
                {
                    item.lockImage.enabled = true;
                    // After the special offer is bought, unowned tiles show the unlock sprite and
                    // hide their price.
                    item.lockImage.sprite = PurchasingManager.Instance.IsSpecialOfferPurchased() ? item.unlockSprite : item.lockSprite;
                    item.costObj.SetActive(!PurchasingManager.Instance.IsSpecialOfferPurchased());
                    item.IsLocked = false;
                    if (item.cost <= GlobalContainer.Instance.infoBar.lastBalance)
                    {
                        item.GetComponent<Animator>().SetBool("loop", true);
                        item.GetComponent<Animator>().Play("PlayButtonTutorialScale", 0, 0);
                    }
                    else
                    {
                        item.GetComponent<Animator>().SetBool("loop", false);
                    }
                }
                else
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.unlockSprite;
                    item.costObj.SetActive(false);
                    item.IsLocked = true;
                }
            }
        }
    }


    void Instance_closeShopController()
    {
        DismissCanvasController(true, null);
    }

	protected override void CanvasWillDisappear()
	{
        // Every subscription made in CanvasWillAppear and CanvasDidAppear is removed here. The
        // back sound is played from every EventTriggerSound registered under backSoundTag.
        base.CanvasWillDisappear();
        InAppPurchasing.PurchaseCompleted -= OnPurchaseCompleted;
        GlobalContainer.Instance.shopViewIsPresented = false;
        PurchasingManager.Instance.onBalanceChanged -= RefreshBalance;
        GlobalContainer.Instance.closeShopController -= Instance_closeShopController;
        LocationsManager.Instance.LocationUnlocked -= Instance_LocationUnlocked;
        GlobalContainer.Instance.shopViewController = null;

        foreach (var item in EventTriggerSound.triggerSounds)
        {
            if(item != null && item.soundTag == backSoundTag)
            {
                item.Play();
            }
        }
    }

	private void OnPurchaseCompleted(IAPProduct obj)
	{
        // Affordability is re-checked after every purchase. Only the special-offer product,
        // matched by the name in the case label, also changes the layout.
        Pizda();
        switch (obj.Name)
        {
            case "Выгодное предложение":
                specOfferGO.SetActive(false);
                foreach (RectTransform item in shopItems)
                {
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x, item.anchoredPosition.y + heightToUp);
                }

                break;
        }
    }

    /// <summary>
    /// Shows a balance that is already known, with no server call, and hides the loader.
    /// </summary>
    public void RefreshBalance(int val)
    {
        balanceLoader.SetActive(false);
        balance.text = val.ToString();
    }

    /// <summary>
    /// Counts consecutive failed balance fetches. It goes up by one when APIManager.Retry returns
    /// true and back to 0 otherwise, and a successful fetch also resets it.
    /// </summary>
    private int refreshAttempt;

    public void RefreshBalance()
    {
        balanceLoader.SetActive(true);
        balance.text = string.Empty;

        // The result comes back asynchronously. The loader stays visible and the text stays empty
        // until a valid userInfo arrives, and only then is Pizda run against the new state.
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), delegate (APIManager.UserInfoContainer userInfoContainer)
        {
            if (userInfoContainer == null || userInfoContainer.userInfo == null) { refreshAttempt = APIManager.Instance.Retry(this, refreshAttempt, RefreshBalance) ? refreshAttempt + 1 : 0; return; }
            refreshAttempt = 0;
            balance.text = userInfoContainer.userInfo.balance.ToString();
            balanceLoader.SetActive(false);
            Pizda();
        });
    }

    /// <summary>
    /// Opens the battery purchase view on its first panel and plays the sound with tag "1". No
    /// server call is made here.
    /// </summary>
    public void ChargeBatteries()
    {
        GlobalContainer.Instance.buyBatteryView.buyP1.SetActive(true);
        GlobalContainer.Instance.buyBatteryView.buyP2.SetActive(false);
        GlobalContainer.Instance.buyBatteryView.IsShow = true;

        foreach (var item in EventTriggerSound.triggerSounds)
        {
            if (item != null && item.soundTag == "1")
            {
                item.Play();
            }
        }
    }

    /// <summary>
    /// Blocks the UI with the waiting view while the current balance is fetched. If the fetch
    /// fails, it returns silently without charging.
    /// </summary>
    public void chargeBatteries()
    {
        GlobalContainer.Instance.waitingView.SetBool("show", true);
        APIManager.Instance.GetUserInfo(APIManager.Instance.GetUserId(), delegate (APIManager.UserInfoContainer callback)
        {
            GlobalContainer.Instance.waitingView.SetBool("show", false);
            int num = 0;
            if (callback != null && callback.userInfo != null)
            {
                num = callback.userInfo.balance;
            }
            else
            {
                return;
            }
            chargeBatteries(num);
        });
    }

    private void chargeBatteries(int balance)
    {
        // The charge costs 10 coins. Any balance below 10 opens the no-money view and makes no
        // server calls.
        if (balance < 10)
        {
            GlobalContainer.Instance.noMoneyView.IsShow = true;
            return;
        }

        GlobalContainer.Instance.waitingView.SetBool("show", true);
        // UpdateP1 and UpdateP2 each add 5. The UpdateP2 request below is sent right away, without
        // waiting for this callback. The balance update happens only after UpdateP1 succeeds. For
        // example, with a balance of 25, the code sends 15 to UpdateBalance.
        APIManager.Instance.UpdateP1(5, delegate (APIManager.UserInfoContainer callback) 
        {
            GlobalContainer.Instance.waitingView.SetBool("show", false);
            if (callback == null || callback.userInfo == null)
            {
                return;
            }
            APIManager.Instance.Transaction(0, 5, 6, 0, 0);
            APIManager.Instance.Transaction(0, 5, 7, 0, 0);
            GlobalContainer.Instance.moneySound2.Play();
            APIManager.Instance.UpdateBalance(APIManager.Instance.GetUserId(), balance - 10, delegate(APIManager.UserInfoContainer userInfo)
            {
                // The battery animator triggers are reset before CHARGE is set on both bars. The
                // displayed balance changes only if the server returns a user.
                ShopView.ResetBatteryTriggers(GlobalContainer.Instance.infoBar.p1);
                ShopView.ResetBatteryTriggers(GlobalContainer.Instance.infoBar.p2);
                GlobalContainer.Instance.infoBar.p1.SetTrigger("CHARGE");
                GlobalContainer.Instance.infoBar.p2.SetTrigger("CHARGE");
                GlobalContainer.Instance.batteryChargeSound.Play();
                GlobalContainer.Instance.infoBar.glassesImg.sprite = GlobalContainer.Instance.infoBar.glassesOnSprite;
                if (userInfo != null && userInfo.userInfo != null)
                {
                    GlobalContainer.Instance.infoBar.playerBalance.text = userInfo.userInfo.balance.ToString();
                }
            });
        });
        APIManager.Instance.UpdateP2(5, delegate (APIManager.UserInfoContainer callback) { });
    }

    private void Instance_LocationUnlocked(int locationId)
    {
        // Each unlock shows the second shop tutorial until that tutorial is finished.
        if (!GlobalContainer.Instance.shop_tutorial_02.isFinished())
        {
            GlobalContainer.Instance.shop_tutorial_02.Show();
        }

        // Repeats the tile-state rules from CanvasDidAppear, but without the special case for
        // location 1 and the first tutorial.
        for (int i = 0; i < locations.Length; i++)
        {
            if (locations[i] != null)
            {
                if (locations[i] != null)
                {
                    UILocationShopItem2 item = locations[i];
                    if (!LocationsManager.Instance.GetIsUnlocked(item.apiId))
                    {
                        item.lockImage.enabled = true;
                        item.lockImage.sprite = PurchasingManager.Instance.IsSpecialOfferPurchased() ? item.unlockSprite : item.lockSprite;
                        item.costObj.SetActive(!PurchasingManager.Instance.IsSpecialOfferPurchased());
                        item.IsLocked = false;
                        if (item.cost <= GlobalContainer.Instance.infoBar.lastBalance)
                        {
                            item.GetComponent<Animator>().SetBool("loop", true);
                            item.GetComponent<Animator>().Play("PlayButtonTutorialScale", 0, 0);
                        }
                        else
                        {
                            item.GetComponent<Animator>().SetBool("loop", false);
                        }
                    }
                    else
                    {
                        item.lockImage.enabled = true;
                        item.lockImage.sprite = item.unlockSprite;
                        item.costObj.SetActive(false);
                        item.IsLocked = true;
                    }
                }
            }
        }
    }

    public void BuyLocation(GameObject obj)
    {
        foreach (var item in EventTriggerSound.triggerSounds)
        {
            if (item != null && item.soundTag == "1")
            {
                item.Play();
            }
        }

        // The click sound plays even when the clicked object is not a location that can be bought.
        if (obj == null)
            return;

        UILocationShopItem2 item1 = obj.GetComponent<UILocationShopItem2>();
        if (item1 == null)
            return;

        // Locations that are already owned do nothing. Otherwise the purchase dialog gets the
        // location id and cost, and its text is filled with the cost.
        if (LocationsManager.Instance.GetIsUnlocked(item1.apiId))
            return;

        GlobalContainer.Instance.buyLocationView.IsShow = true;
        GlobalContainer.Instance.buyLocationView.locationToBuy = item1.apiId;
        GlobalContainer.Instance.buyLocationView.cost = item1.cost;

        string text = Localization.Text("будет списано {0} фиксимонет", "{0} fixiCoins will be charged", "{0}螺丝币将被扣除");
        GlobalContainer.Instance.buyLocationView.buyLocationTxt.text = string.Format(text, item1.cost.ToString());
        // If a LocText component is present, its cached values are cleared and it is updated for
        // the current language.
        LocText locText = GlobalContainer.Instance.buyLocationView.buyLocationTxt.GetComponent<LocText>();
        if (locText != null)
        {
            locText.ClearValues();
            locText.UpdateLang();
        }
    }

    /// <summary>
    /// Walks the tiles in order. Owned tiles before the first unowned one show as unlocked. The
    /// first unowned tile shows its price, stays purchasable (IsLocked false), and gets the "play"
    /// trigger on its lock animator. Every tile after it shows the lock sprite with its price but
    /// gets IsLocked true, so Pizda will not animate it.
    /// </summary>
    public void ScrollToUnlocked()
    {
        bool found = false;
        for (int i = 0; i < locations.Length; i++)
        {
            if (locations[i] != null)
            {
                UILocationShopItem2 item = locations[i];
                if (found)
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.lockSprite;
                    item.costObj.SetActive(true);
                    item.IsLocked = true;
                }
                else if (!LocationsManager.Instance.GetIsUnlocked(item.apiId) || (item.apiId == 1 && !GlobalContainer.Instance.shop_tutorial_01.isFinished()))
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.lockSprite;
                    item.costObj.SetActive(true);
                    found = true;
                    item.IsLocked = false;
                    item.lockImage.GetComponent<Animator>().SetTrigger("play");
                }
                else
                {
                    item.lockImage.enabled = true;
                    item.lockImage.sprite = item.unlockSprite;
                    item.costObj.SetActive(false);
                    item.IsLocked = true;
                }
            }
        }
    }

    /// <summary>
    /// The sound tag that CanvasWillDisappear plays when the shop closes.
    /// </summary>
    public string backSoundTag = "2";
}
