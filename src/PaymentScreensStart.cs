using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The paywall part of the scenes that no placeholder can guess: the buttons each paywall screen
/// holds, the controllers of the subscription panels, the phone number input of the mobile payment
/// and the VIP slides on the VIP info panel; in the Main scene, the settings' VIP badge and Play
/// Games toggle. GameStart calls SetUp once it built the app-wide modules, SetUpMain once it built Main.
/// </summary>
public static class PaymentScreensStart
{
    internal static void SetUp()
    {
        PaymentModule pay = Object.FindObjectOfType<PaymentModule>();
        if (pay == null)
            return;

        // Every product screen offers VIP and a way out; those with ads also a video.
        GameObject[] withAds = { pay.OutOfMatchFeature, pay.MatchFeature, pay.MatchPlay, pay.EnterMatch };
        GameObject[] noAds = { pay.OutOfMatchFeature_NoAds, pay.MatchFeature_NoAds, pay.MatchPlay_NoAds, pay.EnterMatch_NoAds };
        foreach (GameObject screen in withAds)
        {
            Button<paymentWatchVideoButton>(screen, "WatchVideo");
            AddProductButtons(screen);
        }
        foreach (GameObject screen in noAds)
            AddProductButtons(screen);

        // Entering a match also offers a free ticket and unlocking that match alone.
        foreach (GameObject screen in new[] { pay.EnterMatch, pay.EnterMatch_NoAds })
        {
            Button<paymentFreeTicketButton>(screen, "FreeTicket");
            Button<paymentUnlockMatchButton>(screen, "UnlockMatch");
        }

        // The payment method: by the store or by the mobile operator.
        foreach (GameObject screen in new[] { pay.Payment_method, pay.Payment_method_subscription })
        {
            paymentUseStoreButton store = Button<paymentUseStoreButton>(screen, "Store");
            store.Button = store.GetComponent<UIButton>();
            paymentUseMobileButton mobile = Button<paymentUseMobileButton>(screen, "Mobile");
            mobile.thisButton = mobile.GetComponent<UIButton>();
            Button<cancelPaymentProcess>(screen, "Cancel");
        }

        // Subscription info: one panel with the subscription and its actions, one without.
        subscriptionInfoController info = pay.subscriptionInfo.AddComponent<subscriptionInfoController>();
        info.SubscriptionInfoPanel = Placeholders.Make("SubscriptionInfoPanel", pay.subscriptionInfo.transform);
        info.NoSubscriptionInfoPanel = Placeholders.Make("NoSubscriptionInfoPanel", pay.subscriptionInfo.transform);
        Transform withSub = info.SubscriptionInfoPanel.transform;
        info.ProviderInfoLabel = Placeholders.Make("ProviderInfoLabel", withSub).AddComponent<UILabel>();
        info.StatusInfoLabel = Placeholders.Make("StatusInfoLabel", withSub).AddComponent<UILabel>();
        info.ValidUntilInfoLabel = Placeholders.Make("ValidUntilInfoLabel", withSub).AddComponent<UILabel>();
        info.ReEvaluateButton = Clickable(Placeholders.Make("ReEvaluateButton", withSub), info, "reEvaluateSubscription").gameObject;
        info.cancelButton = Clickable(Placeholders.Make("cancelButton", withSub), info, "cancelSubscription").gameObject;
        info.ResendSMSButton = Clickable(Placeholders.Make("ResendSMSButton", info.NoSubscriptionInfoPanel.transform), info, "enterPinCode");
        info.ResendSMSButtonShadow = Placeholders.Make("ResendSMSButtonShadow", info.NoSubscriptionInfoPanel.transform);
        // The cancel info shows the Android steps; the iOS ones start hidden.
        CancelSubscriptionInfoController cancelInfo = pay.subscriptionCancelInfo.AddComponent<CancelSubscriptionInfoController>();
        cancelInfo.iosInfo = Placeholders.Make("iosInfo", pay.subscriptionCancelInfo.transform);
        cancelInfo.iosInfo.SetActive(false);
        Placeholders.Make("phoneNumber", pay._mobilePayModule.payment_info.transform).AddComponent<UIInput>();
        pay._mobilePayModule.phoneErrorObject.SetActive(false);

        VipFreeInfoController vipInfo = Object.FindObjectOfType<VipFreeInfoController>();
        if (vipInfo != null)
            vipInfo.vipInfoGameObject.AddComponent<VipCtrl>();
    }

    internal static void SetUpMain(GameObject main)
    {
        Transform settings = main.transform.Find("settings");
        if (settings == null)
            return;
        // The badge shows for a VIP, the offer for everyone else.
        GameObject vipCheck = Placeholders.Make("VIPCheck", settings);
        vipCheck.SetActive(false);
        VIPCheckToggle vip = vipCheck.AddComponent<VIPCheckToggle>();
        vip.ToActivate = new List<GameObject> { Placeholders.Make("vipBadge", vipCheck.transform) };
        vip.ToDeactivate = new List<GameObject> { Placeholders.Make("getVip", vipCheck.transform) };
        vipCheck.SetActive(true);
        PGSButton pgs = Placeholders.Make("PGS", settings).AddComponent<PGSButton>();
        Clickable(pgs.gameObject, pgs, "toggleConnection");
    }

    static void AddProductButtons(GameObject screen)
    {
        Button<paymentVIPSubscriptionButton>(screen, "VIP");
        Button<cancelPaymentProcess>(screen, "Cancel");
    }

    /// <summary>A button on the screen whose click runs the component's click_button.</summary>
    static T Button<T>(GameObject screen, string name) where T : MonoBehaviour
    {
        GameObject button = Placeholders.Make(name, screen.transform);
        T handler = button.AddComponent<T>();
        Clickable(button, handler, "click_button");
        return handler;
    }

    /// <summary>Makes the object a button whose click runs the target's method.</summary>
    static UIButton Clickable(GameObject button, MonoBehaviour target, string method)
    {
        UIButton uiButton = button.AddComponent<UIButton>();
        EventDelegate.Add(uiButton.onClick, new EventDelegate(target, method));
        return uiButton;
    }
}
