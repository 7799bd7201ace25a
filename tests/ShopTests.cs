using System.Linq;
using EasyMobile;
using UnityEngine;
using Xunit;
using H = GameHarness;

// The shop (the storyboard's ShopViewController and the ShopView view): locations, charges, coin packs,
// ads and the special offer; and the start screen's location carousel.
[Collection("engine")]
public class ShopTests
{
    static Server.UserInfo User => Server.StandInServer.State.GetUser(APIManager.Instance.GetUserId());

    static Server.UserLocations Owned => Server.StandInServer.State.GetUserLocations(APIManager.Instance.GetUserId());

    static GlobalContainer Global => GlobalContainer.Instance;

    /// <summary>
    /// Changes only the server's balance; the game shows it after its next request.
    /// </summary>
    static void SetBalance(int coins)
    {
        Server.StandInServer.State.Change(APIManager.Instance.GetUserId(), u => u.balance = coins);
    }

    /// <summary>
    /// Launches past the intro, waits for the starting balance of 10, and optionally opens the shop
    /// from the info bar's coin.
    /// </summary>
    static void Start(bool shop = true)
    {
        H.Launch();
        Assert.True(H.RunUntil(() => H.Screen().Contains("InfoBar/Balance: 10")), H.Screen());
        if (shop)
        {
            H.Do("click InfoBar.OnCoinClick");
            Assert.True(H.RunUntil(() => H.Screen().Contains("ShopViewController/Balance: 10")), H.Screen());
        }
    }

    [Fact]
    public void ShopOpensFromTheInfoBarWithTheBalanceAndClosesByEscapeAndByTheContainer()
    {
        Start();
        Assert.True(Global.shopViewIsPresented);
        Assert.NotNull(Global.shopViewController);
        UILocationShopItem2 kitchen = Global.shopViewController.locations[1];
        Assert.True(kitchen.costObj.activeSelf && !kitchen.IsLocked);
        Assert.Contains("panel ShopViewController", H.Screen());
        // Escape clears the presented flag and drops the controller reference at once, returning
        // to the start screen; the container's close does the same.
        H.Do("key Escape");
        Assert.False(Global.shopViewIsPresented);
        Assert.Null(Global.shopViewController);
        Assert.DoesNotContain("panel ShopViewController", H.Screen());
        Assert.Contains("view StartScreenView", H.Screen());
        H.Do("click InfoBar.OnCoinClick");
        Assert.True(H.RunUntil(() => Global.shopViewIsPresented));
        H.Do("click GlobalContainer.CloseShopController");
        Assert.False(Global.shopViewIsPresented);
        Assert.DoesNotContain("panel ShopViewController", H.Screen());
    }

    [Fact]
    public void LocationIsBoughtWithEnoughCoinsAndRefusedWithout()
    {
        Start();
        // Location2 costs 30, so with 10 coins the buy shows noMoneyView and neither ownership nor
        // the balance changes.
        H.Do("click ShopViewController.BuyLocation Location2");
        Assert.Contains("buyLocationView/Cost: 30 fixiCoins will be charged", H.Screen());
        H.Do("click buyLocationView.BuyLocation");
        Assert.True(H.RunUntil(() => Global.noMoneyView.IsShow), H.Screen());
        Assert.Equal(0, Owned.location_2);
        Assert.Equal(10, User.balance);

        // 35 coins cover the cost, leaving 5, with a purpose-5 transaction of 30 for location 2.
        SetBalance(35);
        // The no-money view is still shown from the refused attempt and is hidden before retrying.
        H.Do("click noMoneyView.IsShow false");
        H.Do("click buyLocationView.BuyLocation");
        Assert.True(H.RunUntil(() => Owned.location_2 == 1 && H.Screen().Contains("ShopViewController/Balance: 5")
            && Server.StandInServer.State.Transactions.ToArray().Any(t => t.user_id == User.user_id && t.purpose == 5 && t.location == 2 && t.summ == 30)), H.Screen());
        Assert.Equal(5, User.balance);
        Assert.Contains("InfoBar/Balance: 5", H.Screen());
        Assert.False(Global.noMoneyView.IsShow);
        Assert.True(LocationsManager.Instance.GetIsUnlocked(2));
    }

    [Fact]
    public void CoinPackAndSpecialOfferAreRefusedAsUnpaidWithTheirAlerts()
    {
        Start();
        // The pack and the offer are each refused with an alert that answer 0 dismisses; restore
        // completes but grants nothing, so balance and unlocks stay as they were.
        H.Do("click Coins10.Click");
        Assert.True(H.RunUntil(() => H.Screen().Contains("alert : Сould not buy: 10 монет")), H.Screen());
        H.Do("answer 0");
        H.Do("click SpecialOffer.Click");
        Assert.True(H.RunUntil(() => H.Screen().Contains("alert : Сould not buy: Выгодное предложение")), H.Screen());
        H.Do("answer 0");
        H.Do("click PurchasingManager.RestorePurchases");
        Assert.True(H.RunUntil(() => H.Screen().Contains("alert Restore completed")), H.Screen());
        H.Do("wait 1");
        Assert.False(PurchasingManager.Instance.IsSpecialOfferPurchased());
        Assert.False(LocationsManager.Instance.GetIsUnlocked(3));
        Assert.Equal(10, User.balance);
        Assert.Contains("ShopViewController/Balance: 10", H.Screen());
    }

    [Fact]
    public void OwnedSpecialOfferUnlocksEveryLocationForFree()
    {
        Start(false);
        // Marking the offer owned lets the purchase by product id go through: all five locations
        // become owned and a purpose-10 transaction is logged with no coins spent.
        InAppPurchasing.TestMarkOwned("Выгодное предложение");
        H.Do("click PurchasingManager.PurchaseWithId com.cylezo.world.fixieshide.special_offer");
        // The pattern binds the record once per poll, so all five fields come from one read.
        Assert.True(H.RunUntil(() => Owned is var o && new[] { o.location_1, o.location_2, o.location_3, o.location_4, o.location_5 }.All(l => l == 1)
            && Server.StandInServer.State.Transactions.ToArray().Any(t => t.user_id == User.user_id && t.purpose == 10)), H.Screen());
        Assert.Equal(10, User.balance);
        Assert.True(PurchasingManager.Instance.IsSpecialOfferPurchased());
        Assert.All(Object.FindObjectOfType<LocationSelectView2>().locations, l => Assert.False(l.IsLocked));
    }

    [Fact]
    public void AdsAddTwoCoinsAndChargesSpendFiveOrShowNoMoney()
    {
        Start(false);
        // Both charges start at 2; an ad takes the balance from 10 to 12 and logs a purpose-2
        // transaction of 2.
        Server.StandInServer.State.Change(APIManager.Instance.GetUserId(), u => u.p1 = u.p2 = 2);
        H.Do("click ViewsManager.PresentView ShopView");
        Assert.True(H.RunUntil(() => H.Presented("ShopView")));
        H.Do("click ShopView.ShowAds");
        Assert.True(H.RunUntil(() => User.balance == 12 && H.Screen().Contains("InfoBar/Balance: 12") && H.Screen().Contains("InfoBar/Glasses: 2")
            && Server.StandInServer.State.Transactions.ToArray().Any(t => t.user_id == User.user_id && t.purpose == 2 && t.summ == 2)), H.Screen());
        // The lowercase handler only opens the battery view for p1; the capitalized ChargeP1 buys.
        H.Do("click ShopView.chargeP1");
        Assert.True(Global.buyBatteryView.IsShow && Global.buyBatteryView.buyP1.activeSelf && !Global.buyBatteryView.buyP2.activeSelf);
        H.Do("click ShopView.ChargeP1");
        // Each charge costs 5 and refills to 5: 12 to 7 after p1, 7 to 2 after p2; at 2 another
        // charge shows noMoneyView and leaves 2.
        Assert.True(H.RunUntil(() => H.Screen().Contains("InfoBar/Balance: 7") && H.Screen().Contains("InfoBar/Glasses: 5")), H.Screen());
        H.Do("click ShopView.ChargeP2");
        Assert.True(H.RunUntil(() => User.balance == 2 && User.p2 == 5 && User.p1 == 5), H.Screen());
        H.Do("click ShopView.ChargeP1");
        Assert.True(H.RunUntil(() => Global.noMoneyView.IsShow), H.Screen());
        Assert.Equal(2, User.balance);
    }

    [Fact]
    public void StartScreenCarouselSelectsTheLocationAndMarksLockedCards()
    {
        Start(false);
        // Opens location selection for training; one ScrollNext moves the current card to kitchen.
        H.Do("click StartScreenView.SetupLocationSelectView training");
        H.Do("click LocationCarousel.ScrollNext");
        H.Do("wait 1");
        Assert.Equal("kitchen", PhotonSingleton<CatchManager>.Instance.currentLocation);
        // Ordered by apiId the cards are previous unlocked, current locked, next locked; the info
        // bar stays hidden until Escape leaves select mode.
        UILocationSelectItem[] cards = Object.FindObjectsOfType<UILocationSelectItem>().OrderBy(c => c.apiId).ToArray();
        Assert.True(cards[0].animatedLayout.GetBool("PREV_UNLOCKED"));
        Assert.True(cards[1].animatedLayout.GetBool("CURRENT_LOCKED"));
        Assert.True(cards[2].animatedLayout.GetBool("NEXT_LOCKED"));
        Assert.DoesNotContain("panel InfoBar", H.Screen());
        H.Do("key Escape");
        Assert.True(H.RunUntil(() => H.Screen().Contains("panel InfoBar")), H.Screen());
        Assert.False(Object.FindObjectOfType<StartScreenView>().locationSelectMode);
    }

    [Fact]
    public void ShopControllerChargesBothBatteriesAndLetsGoOfUnlocksWhenClosed()
    {
        string data = H.NewDataFolder();
        H.Launch(data);
        // Change returns a non-null record once the user exists, so this retries until p2 can be
        // set to 2; the relaunch then shows it on the indicators.
        Assert.True(H.RunUntil(() => Server.StandInServer.State.Change(APIManager.Instance.GetUserId(), u => u.p2 = 2) != null));
        H.Launch(data);
        Assert.True(H.RunUntil(() => H.Screen().Contains("battery Canvas/InfoBar/Indicators: 2")), H.Screen());
        H.Do("click InfoBar.OnCoinClick");
        Assert.True(H.RunUntil(() => Global.shopViewIsPresented));
        // Charging both batteries takes the balance from 10 to 0 and shows 5 on the indicators.
        H.Do("click ShopViewController.chargeBatteries");
        Assert.True(H.RunUntil(() => User.balance == 0 && H.Screen().Contains("battery Canvas/InfoBar/Indicators: 5")), H.Screen());
        H.Do("key Escape");
        // With the shop closed, unlocking a location must not show the second shop tutorial.
        LocationsManager.Instance.UnlockLocation(2);
        H.Do("wait 1");
        Assert.False(Global.shop_tutorial_02.isShowed);
    }

    [Fact]
    public void ChargesTheServerRefusesTakeNoCoinsAndShowNoCharge()
    {
        Start(false);
        Server.StandInServer.State.Change(APIManager.Instance.GetUserId(), u => u.p1 = u.p2 = 2);
        H.Do("click InfoBar.RefreshInfo");
        H.Do("click ViewsManager.PresentView ShopView");
        Assert.True(H.RunUntil(() => H.Presented("ShopView") && H.Screen().Contains("InfoBar/Glasses: 2")), H.Screen());
        // Pointing both update URLs at "missing" makes the server refuse every charge request.
        APIManager.Instance.updateP1URL = "missing";
        APIManager.Instance.updateP2URL = "missing";
        ShopView shop = Object.FindObjectOfType<ShopView>();
        foreach (string charge in new[] { "ShopView.ChargeP1", "ShopView.ChargeP2", "ShopView.chargeBatteries" })
        {
            H.Do("click " + charge);
            // Each refused attempt must hide both waiting views and, two seconds later, leave 10
            // coins, 2 charges and no type-0 transaction for the user.
            Assert.True(H.RunUntil(() => !shop.waitingView.GetBool("show") && !Global.waitingView.GetBool("show")), charge);
            H.Do("wait 2");
            Assert.Equal(10, User.balance);
            Assert.DoesNotContain(Server.StandInServer.State.Transactions.ToArray(), t => t.user_id == User.user_id && t.type == 0);
            Assert.Contains("InfoBar/Balance: 10", H.Screen());
            Assert.Contains("InfoBar/Glasses: 2", H.Screen());
        }
    }

    [Fact]
    public void RewardedAdThatNeverGetsReadyGivesUpAndHidesTheWaitingView()
    {
        Start(false);
        H.Do("click ViewsManager.PresentView ShopView");
        Assert.True(H.RunUntil(() => H.Presented("ShopView")));
        ShopView shop = Object.FindObjectOfType<ShopView>();
        // isShowing is static and set through reflection so the rewarded ad never gets ready;
        // finally resets it so later tests see no ad showing.
        var showing = typeof(UnityEngine.Advertisements.Advertisement).GetProperty("isShowing");
        showing.SetValue(null, true);
        try
        {
            H.Do("click ShopView.ShowAds");
            Assert.True(shop.waitingView.GetBool("show"));
            // Within 20 stepped seconds the view gives up, hides its waiting view and grants no
            // coins.
            Assert.True(H.RunUntil(() => !shop.waitingView.GetBool("show"), 20), H.Screen());
        }
        finally
        {
            showing.SetValue(null, false);
        }
        H.Do("wait 2");
        Assert.Equal(10, User.balance);
    }
}
