/*
 * Singleton linking EasyMobile in-app purchasing to the game server. PurchaseWithId shows the
 * waiting view and starts a store purchase. The completion handler subscribed in Start hides that
 * view, maps the product name to a coin amount, records a transaction and calls BuyGold. BuyGold
 * adds the coins on the server, then raises onBalanceChanged, refreshes the info bar and plays a
 * sound. The special offer instead calls UpdateP1 and UpdateP2 with 5 and unlocks locations.
 */
using UnityEngine;
using UnityEngine.Events;
using EasyMobile;

public class PurchasingManager : Singleton<PurchasingManager>
{
    public Animator waitingView;

    public InfoBar infoBar;

    public AudioSource moneySound;

    protected PurchasingManager()
    {
    }

    /// <summary>
    /// Receives the new server balance after BuyGold succeeds; it is raised only when something has
    /// subscribed.
    /// </summary>
    public event UnityAction<int> onBalanceChanged;

    /// <summary>
    /// Asks the store, by product name, whether the special offer is owned; the query runs twice,
    /// once for the log.
    /// </summary>
    public bool IsSpecialOfferPurchased()
    {
        bool userHasReceipt = InAppPurchasing.IsProductOwned("Выгодное предложение");
        Debug.Log("ВЫГОДНОЕ ПРЕДЛОЖЕНИЕ HAS RECEIPT: " + userHasReceipt);
        return InAppPurchasing.IsProductOwned("Выгодное предложение");
    }

    /// <summary>
    /// Handlers are attached here, so purchase results arrive only after this component has
    /// started.
    /// </summary>
    private void Start()
    {
        // Subscribe to Easy Mobile events
        InAppPurchasing.PurchaseCompleted += OnPurchaseCompleted;
        InAppPurchasing.PurchaseFailed += OnPurchaseFailed;
        InAppPurchasing.RestoreCompleted += OnRestoreCompleted;
        InAppPurchasing.RestoreFailed += OnRestoreFailed;
        InAppPurchasing.InitializeSucceeded += InAppPurchasing_InitializeSucceeded;

    }

    private void InAppPurchasing_InitializeSucceeded()
    {
    }

    /// <summary>
    /// The waiting view stays up during the request. A missing or empty response makes BuyGold send
    /// the same request again, repeating until a valid answer arrives.
    /// </summary>
    public void BuyGold(int value)
    {
        waitingView.SetBool("show", true);
        Singleton<APIManager>.Instance.AddToBalance(value, (APIManager.UserInfoContainer response)=> 
        {
            waitingView.SetBool("show", false);      
            if (response == null || response.userInfo == null)
            {
                BuyGold(value);
                return;
            }

            if (onBalanceChanged != null)
            {
                onBalanceChanged(response.userInfo.balance);
            }

            infoBar.RefreshInfo();
            moneySound.Play();
        });
    }

    public void PurchaseWithId(string productId)
    {
        // Without an initialized store the call returns silently and the waiting view is not
        // shown.
        if (!InAppPurchasing.IsInitialized())
        {
            return;
        }

        waitingView.SetBool("show", true);

        // Buy the product
        InAppPurchasing.PurchaseWithId(productId);
    }

    public void RestorePurchases()
    {
        InAppPurchasing.RestorePurchases();
    }

    // A callback which is called when a purchase is completed
    void OnPurchaseCompleted(IAPProduct product)
    {
        waitingView.SetBool("show", false);

        
        // The product name selects the amount: "25 монет" records Transaction(1, 25, 3) and then
        // adds 25 through BuyGold. An unknown name grants nothing.
        switch (product.Name)
        {
            case "10 монет":
                Singleton<APIManager>.Instance.Transaction(1, 10, 3);
                BuyGold(10);
                break;
            case "25 монет":
                Singleton<APIManager>.Instance.Transaction(1, 25, 3);
                BuyGold(25);
                break;
            case "100 монет":
                Singleton<APIManager>.Instance.Transaction(1, 100, 3);
                BuyGold(100);
                break;
            case "20 монет":
                Singleton<APIManager>.Instance.Transaction(1, 20, 3);
                BuyGold(20);
                break;
            case "50 монет":
                Singleton<APIManager>.Instance.Transaction(1, 50, 3);
                BuyGold(50);
                break;
            case "150 монет":
                Singleton<APIManager>.Instance.Transaction(1, 150, 3);
                BuyGold(150);
                break;
            case "300 монет":
                Singleton<APIManager>.Instance.Transaction(1, 300, 3);
                BuyGold(300);
                break;
            case "Выгодное предложение":
                Debug.Log("SPECIAL OFFER КУПЛЕНО!!!!!!!!!!!!!!");
                // Both updates ignore their responses; the loop unlocks locations 1 through 5
                // because i stops before 6.
                Singleton<APIManager>.Instance.UpdateP1(5, (APIManager.UserInfoContainer callback)=>{});
                Singleton<APIManager>.Instance.UpdateP2(5, (APIManager.UserInfoContainer callback) => { });
                Singleton<APIManager>.Instance.Transaction(0, 1, 10);
                for (int i = 1; i < 6; i++)
                {
                    Singleton<LocationsManager>.Instance.UnlockLocation(i);
                }
                break;
            default:
                break;
        }
    }

    // A callback which is called when a purchase fails
    void OnPurchaseFailed(IAPProduct product)
    {
        waitingView.SetBool("show", false);

        // A null product only hides the waiting view; otherwise the alert shows a localized prefix
        // followed by the product name.
        if (product != null)
        {
            string message = Localization.Text("Не удалось купить: ", "Сould not buy: ", "买不起: ");
            NativeUI.Alert("", message + product.Name);
        }
    }

    // A callback which is called when the restore purchases method succeeds
    void OnRestoreCompleted()
    {
        // Restore only reports its result here; this handler grants nothing.
        NativeUI.Alert("Restore completed", "Restore completed");
    }

    // A callback which is called when the restore purchases method fails
    void OnRestoreFailed()
    {
        NativeUI.Alert("Restore failed", "Restore failed");
    }
}
