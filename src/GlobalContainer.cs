/*
 * Scene-wide singleton holding references to shared popups, sounds, tutorials, the info bar and
 * the shop controller, so other components reach them through Instance, as InfoBar does with
 * batteriesInfo.
 */
using UnityEngine;
using P7.CanvasFlow;
using UnityEngine.Events;
using UnityEngine.UI;

public class GlobalContainer : Singleton<GlobalContainer>
{
    public NoInternetView batteriesInfo;

    public bool shopViewIsPresented;
    public InfoBar infoBar;
    public ShopViewController shopViewController;
    public Animator waitingView;
    public NoInternetView noMoneyView;
    public NoInternetView buyBatteryView;
    public NoInternetView buyLocationView;
    public NoInternetView locationIsLocked;
    public AudioSource moneySound2;
    public AudioSource batteryChargeSound;
    public TutorialCanvas shop_tutorial_01;
    public TutorialCanvas shop_tutorial_02;

    /// <summary>
    /// Starts with an empty delegate, so CloseShopController can invoke it with no subscribers and
    /// no null check.
    /// </summary>
    public event UnityAction closeShopController = delegate { };

    // For a close button: dismisses the shop opened through the CanvasFlow controller.
    public void CloseShopController()
    {
        closeShopController();
    }

    public void InAppPurchasing_InitializeSucceeded()
    {
    }
}
