/*
 * Runs the paywall, store, video and VIP flows of a signed-in free user against the game server
 * started for the test. It checks which PaymentModule screen is active, what
 * PaymentModule.currentPurchase records, and whether Main.canUseVipFeatures or Main.isPaidCustomer
 * change. Outcomes are steered by static switches: StandardPurchasingModule.PurchasesSucceed and
 * FailureReason, Advertisement.MakeReady and ServerHost.BillingPaid. The purchase and ad switches
 * are reset in finally blocks. Server data is seeded through Server.Data, read over HTTP or made
 * to fail with Fail. Restart, or a logout followed by a new login, shows what persists.
 */
using System.Net.Http;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Paywalls, store, rewarded video and VIP (jobs 21, 23, 24): every test starts as the free user.</summary>
public class PaymentTests : StartedGameTest
{
    /// <summary>
    /// PaymentModule's child screens (EnterMatch, Payment_method, subscriptionInfo and others) are
    /// found under this path.
    /// </summary>
    const string Pay = "App/PaymentModule";
    /// <summary>
    /// On a free account, clicking the first schedule row opens the match entry paywall.
    /// </summary>
    const string Row = "Main/matches/matchesScroll/scheduleGrid/1";

    /// <summary>Signed in as the free user; the first match row's entry paywall is open. Returns the match id.</summary>
    string OpenMatchEntryPaywall()
    {
        StartSignedIn();
        Player.Wait(2);
        Player.Execute("click " + Row);
        Assert.True(Find(Pay + "/EnterMatch").activeSelf);
        Assert.Equal(PaymentModule.PRODUCTS.ENTER_MATCH, PaymentModule.CurrentProduct);
        // The match id lets callers check whether that exact match became unlocked.
        return Get<scrollMatchCtrl>(Row).match_id;
    }

    [Fact]
    public void EachPaywallScreenOpensAndCancelCloses()
    {
        StartSignedIn();
        // openSubscription opens OutOfMatchFeature, and Cancel closes it together with
        // DisableFocus.
        Get<VipCtrl>("App/VipFreeInfoController/vipInfoGameObject").openSubscription();
        Assert.True(Find(Pay + "/OutOfMatchFeature").activeSelf);
        Player.Execute("click " + Pay + "/OutOfMatchFeature/Cancel");
        Assert.False(Find(Pay + "/OutOfMatchFeature").activeSelf);
        Assert.False(Find(Pay + "/DisableFocus").activeSelf);

        PaymentModule.purchase_match_feature();
        Assert.True(Find(Pay + "/MatchFeature").activeSelf);
        Player.Execute("click " + Pay + "/MatchFeature/Cancel");
        // Each purchase_ call opens its own screen. After the last Cancel, CurrentProduct is back
        // to NONE.
        PaymentModule.purchase_match_play();
        Assert.True(Find(Pay + "/MatchPlay").activeSelf);
        Player.Execute("click " + Pay + "/MatchPlay/Cancel");
        Assert.False(Find(Pay + "/MatchPlay").activeSelf);
        Assert.Equal(PaymentModule.PRODUCTS.NONE, PaymentModule.CurrentProduct);
    }

    [Fact]
    public void StoreUnlockAndVipEndUnpaidWithTheScreenRestored()
    {
        string match = OpenMatchEntryPaywall();
        // UnlockMatch fills the method screen with the match's team names before a payment method
        // is chosen.
        Player.Execute("click " + Pay + "/EnterMatch/UnlockMatch");
        Assert.Equal("Lions", Get<UILabel>(Pay + "/Team1Name").text);
        // The store declines by default, with PaymentDeclined as the reason. The purchase ends
        // Failed, the method screen stays up with a back method still registered, and the match
        // stays locked. The failed record, with the match id as info, is stored on the server
        // under user:u-free.
        Player.Execute("click " + Pay + "/Payment_method/Store");

        Assert.True(Find(Pay + "/Payment_method").activeSelf);
        Assert.False(Main.canUseVipFeatures(match));
        Assert.Equal("Failed", PaymentModule.currentPurchase.status);
        Assert.NotNull(Main.registeredAndroidBackMethod);
        string records = new HttpClient().GetStringAsync(Server.BaseUrl + "/data/purchases/search?keyword=user:u-free").Result;
        Assert.Contains("\"status\":\"Failed\"", records);
        Assert.Contains("\"info\":\"" + match + "\"", records);

        Player.Execute("click " + Pay + "/Payment_method/Cancel");
        Player.Execute("click " + Row);
        // The VIP path fails the same way, records a Subscription purchase and leaves
        // AppUser.subscription null.
        Player.Execute("click " + Pay + "/EnterMatch/VIP");
        Player.Execute("click " + Pay + "/Payment_method_subscription/Store");
        Assert.True(Find(Pay + "/Payment_method_subscription").activeSelf);
        Assert.False(Main.isPaidCustomer());
        Assert.Null(Main.AppUser.subscription);
        Assert.Equal("Subscription", PaymentModule.currentPurchase.type);
        Assert.Equal("Failed", PaymentModule.currentPurchase.status);
    }

    [Fact]
    public void StorePurchasePassesOnlyWhenTheTestAllowsIt()
    {
        string match = OpenMatchEntryPaywall();
        Player.Execute("click " + Pay + "/EnterMatch/UnlockMatch");
        // UserCancelled ends as Canceled rather than Failed, and the method screen stays open for
        // another try.
        StandardPurchasingModule.FailureReason = PurchaseFailureReason.UserCancelled;
        try
        {
            Player.Execute("click " + Pay + "/Payment_method/Store");
            Assert.Equal("Canceled", PaymentModule.currentPurchase.status);
            Assert.True(Find(Pay + "/Payment_method").activeSelf);

            // With purchases allowed, the next Store click completes. The asserts run after
            // finally, since the reset doesn't undo what the click did. A single-match unlock
            // opens MatchCtrl and grants VIP features for that match without making the user paid.
            StandardPurchasingModule.PurchasesSucceed = true;
            Player.Execute("click " + Pay + "/Payment_method/Store");
        }
        finally
        {
            StandardPurchasingModule.PurchasesSucceed = false;
            StandardPurchasingModule.FailureReason = PurchaseFailureReason.PaymentDeclined;
        }
        Assert.Equal("Completed", PaymentModule.currentPurchase.status);
        Assert.True(Main.canUseVipFeatures(match));
        Assert.False(Main.isPaidCustomer());
        Assert.IsType<MatchCtrl>(Main.Instance.viewSelected);
    }

    [Fact]
    public void FreeTicketOpensTheMatchWithoutUnlockingIt()
    {
        string match = OpenMatchEntryPaywall();
        // FreeTicket opens MatchCtrl on that match and closes the paywall, but does not unlock the
        // match.
        Player.Execute("click " + Pay + "/EnterMatch/FreeTicket");

        Assert.IsType<MatchCtrl>(Main.Instance.viewSelected);
        Assert.Equal(match, MatchCtrl.matchid);
        Assert.False(Find(Pay + "/EnterMatch").activeSelf);
        Assert.False(Main.canUseVipFeatures(match));
    }

    [Fact]
    public void RewardedVideoOpensTheMatchOnlyWhenAnAdIsWatchedToTheEnd()
    {
        OpenMatchEntryPaywall();
        // With no ad ready, the output reports it and the paywall stays. A Skipped ad also leaves
        // it up, and only Finished opens the match.
        string said = Player.Execute("click " + Pay + "/EnterMatch/WatchVideo");
        Assert.Contains("No valid ad is available", said);
        Assert.True(Find(Pay + "/EnterMatch").activeSelf);

        try
        {
            Advertisement.MakeReady("rewardedVideo", ShowResult.Skipped);
            Player.Execute("click " + Pay + "/EnterMatch/WatchVideo");
            Assert.True(Find(Pay + "/EnterMatch").activeSelf);

            Advertisement.MakeReady("rewardedVideo", ShowResult.Finished);
            Player.Execute("click " + Pay + "/EnterMatch/WatchVideo");
        }
        finally
        {
            Advertisement.ClearReady();
        }
        Assert.IsType<MatchCtrl>(Main.Instance.viewSelected);
    }

    [Fact]
    public void MobileFlowShowsOperatorsRejectsAnEmptyPhoneAndEndsUnpaidAtTheProvider()
    {
        OpenMatchEntryPaywall();
        Player.Execute("click " + Pay + "/EnterMatch/VIP");
        // The mobile module opens on country code 30. Its operator list has seven options, and the
        // six after the first include repeats.
        Player.Execute("call " + Pay + "/Payment_method_subscription/Mobile paymentUseMobileButton.click_button");
        const string M = Pay + "/_mobilePayModule";
        var mobile = Get<MobilePayModule>(M);
        Assert.True(mobile.payment_info.activeSelf);
        Assert.Equal("30", mobile.countryCodeInput.value);
        Assert.Equal(new[] { "Cosmote", "Cosmote", "Cosmote", "Vodafone", "Wind", "Wind" }, mobile._OperatorDropDown.options.GetRange(1, 6));
        Assert.Equal(7, mobile._OperatorDropDown.options.Count);

        // The country code input and the phone input are passed as @path object arguments. With
        // the phone empty, submit shows phoneErrorObject and stays on payment_info.
        string submit = "call " + M + " MobilePayModule.submitUserInfo @" + M + "/countryCodeInput @" + M + "/payment_info/phoneNumber";
        Player.Execute(submit);
        Assert.True(mobile.phoneErrorObject.activeSelf);
        Assert.True(mobile.payment_info.activeSelf);

        // An operator and a number let submit reach confirmation. confirmPurchase then reaches the
        // PIN step with a Pending purchase.
        Player.Execute("call " + M + "/_OperatorDropDown UniDropDown.choose Vodafone");
        Player.Execute("call " + M + "/payment_info/phoneNumber UIInput.set_value 6912345678");
        Player.Execute(submit);
        Assert.True(mobile.confirmation.activeSelf);
        Player.Execute("call " + M + " MobilePayModule.confirmPurchase");
        Assert.True(mobile.enter_pin.activeSelf);
        Assert.Equal("Pending", PaymentModule.currentPurchase.status);

        // PIN 1234 is rejected: invalid_pin shows, successful stays hidden and the user gains no
        // subscription.
        Player.Execute("call " + M + " MobilePayModule.InitiateVerifyPinCode 1234");
        Assert.True(mobile.invalid_pin.activeSelf);
        Assert.False(mobile.successful.activeSelf);
        Assert.Null(Main.AppUser.subscription);
        Assert.False(Main.isPaidCustomer());
    }

    [Fact]
    public void SubscriptionInfoShowsTheUsersStateAndARecheckEndsExpired()
    {
        StartSignedIn();
        const string Info = Pay + "/subscriptionInfo";
        // With no subscription, NoSubscriptionInfoPanel shows. cancelProcess closes the screen
        // before it is opened again.
        Player.Execute("call Main/settings SettingsCtrl.subscription");
        Assert.True(Find(Info + "/NoSubscriptionInfoPanel").activeSelf);
        Assert.False(Find(Info + "/SubscriptionInfoPanel").activeSelf);
        Player.Execute("call " + Pay + " PaymentModule.cancelProcess");

        // A local Expired GooglePlay subscription shows its state and provider and hides
        // cancelButton.
        Main.AppUser.subscription = new Subscription { state = 2, stateVerbose = "Expired", provider = "GooglePlay", purchaseToken = "ptok-unknown" };
        Player.Execute("call Main/settings SettingsCtrl.subscription");
        Assert.True(Find(Info + "/SubscriptionInfoPanel").activeSelf);
        Assert.Equal("Expired", Get<UILabel>(Info + "/SubscriptionInfoPanel/StatusInfoLabel").text);
        Assert.Equal("GooglePlay", Get<UILabel>(Info + "/SubscriptionInfoPanel/ProviderInfoLabel").text);
        Assert.False(Find(Info + "/SubscriptionInfoPanel/cancelButton").activeSelf);

        // The recheck marks the subscription validated but leaves customerType free and the label
        // Expired.
        Player.Execute("click " + Info + "/SubscriptionInfoPanel/ReEvaluateButton");
        Assert.True(Main.AppUser.subscriptionValidated);
        Assert.Equal("free", Main.AppUser.customerType);
        Assert.False(Main.isPaidCustomer());
        Assert.Equal("Expired", Get<UILabel>(Info + "/SubscriptionInfoPanel/StatusInfoLabel").text);
    }

    [Fact]
    public void ARecheckWhoseVerificationFailsStopsTheLoaderAndStaysUnpaid()
    {
        StartSignedIn();
        const string Info = Pay + "/subscriptionInfo/SubscriptionInfoPanel";
        Main.AppUser.subscription = new Subscription { state = 2, stateVerbose = "Expired", provider = "GooglePlay", purchaseToken = "ptok-unknown" };
        Player.Execute("call Main/settings SettingsCtrl.subscription");
        // The recheck runs once with the verify call answering 500 and once with status 0. Each
        // time, after 3 s, the loader panel must be down and nothing else may change.
        foreach (int status in new[] { 500, 0 })
        {
            Fail("subscriptions/verify", status);
            Player.Execute("click " + Info + "/ReEvaluateButton");
            Player.Wait(3);
            Assert.False(Find("App/InformationLoader/panel").activeSelf);
            Assert.False(Main.isPaidCustomer());
            Assert.Equal("Expired", Get<UILabel>(Info + "/StatusInfoLabel").text);
        }
    }

    [Fact]
    public void TpayRecheckOfAContractWhileBillingIsUnpaidEndsExpiredWithTheLoaderDown()
    {
        StartGame();
        // Signs in through Login2 with a second seeded account whose recheck must end Expired.
        LogInThroughLogin2("omar", "omar123");
        const string Info = Pay + "/subscriptionInfo/SubscriptionInfoPanel";
        Player.Execute("call Main/settings SettingsCtrl.subscription");
        Player.Execute("click " + Info + "/ReEvaluateButton");
        Player.Wait(3);

        Assert.Equal("Expired", Get<UILabel>(Info + "/StatusInfoLabel").text);
        // activeInHierarchy also counts the processing object as down when a parent is hidden.
        Assert.False(Get<InformationLoader>("App/InformationLoader").processing.activeInHierarchy);
        Assert.False(Main.isPaidCustomer());
    }

    [Fact]
    public void VipBoughtWithBillingPaidIsStillPaidAfterARestart()
    {
        OpenMatchEntryPaywall();
        // With billing paid on the server and the store allowing purchases, the VIP subscription
        // makes the user paid. After Restart the user stays paid and no VIP offer shows.
        ServerHost.BillingPaid = true;
        StandardPurchasingModule.PurchasesSucceed = true;
        try
        {
            Player.Execute("click " + Pay + "/EnterMatch/VIP");
            Player.Execute("click " + Pay + "/Payment_method_subscription/Store");
        }
        finally { StandardPurchasingModule.PurchasesSucceed = false; }
        Assert.True(Main.isPaidCustomer());

        Restart();
        Assert.Equal("paid", Main.AppUser.customerType);
        Assert.True(Main.isPaidCustomer());
        Assert.False(Find("App/VipFreeInfoController/vipInfoGameObject").activeSelf);
    }

    [Fact]
    public void FreeUserIsOfferedVipOnceAfterLoginAndNotAfterDoNotShowAgain()
    {
        StartSignedIn();
        const string Vip = "App/VipFreeInfoController/vipInfoGameObject";
        Assert.True(Find(Vip).activeSelf);

        // After doNotShowAgain true and Close, a restart lands on the schedule without the VIP
        // offer.
        Player.Execute("call App/VipFreeInfoController VipFreeInfoController.doNotShowAgain true");
        Player.Execute("call App/VipFreeInfoController VipFreeInfoController.Close");
        Restart();
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
        Assert.False(Find(Vip).activeSelf);
    }

    [Fact]
    public void TpayContractCancelledInItsPaidWeekStaysCanceledAfterARecheck()
    {
        StartGame();
        // Marks u-free paid with a Tpay subscription whose receiptid matches contract 30001, last
        // paid two days ago.
        MarkPaid("u-free");
        Server.Data.Find("users", "u-free")["subscription"]["provider"] = "Tpay";
        Server.Data.Find("users", "u-free")["subscription"]["receiptid"] = "30001";
        Server.Data.Table("contracts").Add(new JsonObject { ["subscriptionContractId"] = 30001, ["customerAccountId"] = "u-free", ["status"] = 2, ["lastPaymentDate"] = Store.Iso(System.DateTime.UtcNow.AddDays(-2)) });
        LogInThroughLogin2("ahmed", "free123");
        const string Info = Pay + "/subscriptionInfo/SubscriptionInfoPanel";
        Player.Execute("call Main/settings SettingsCtrl.subscription");
        Assert.Equal("Active", Get<UILabel>(Info + "/StatusInfoLabel").text);

        // Cancel shows Canceled and hides itself. A recheck keeps the label Canceled while
        // subscription.state stays Active.
        Player.Execute("click " + Info + "/cancelButton");
        Assert.Equal("Canceled", Get<UILabel>(Info + "/StatusInfoLabel").text);
        Player.Execute("click " + Info + "/ReEvaluateButton");
        Assert.Equal("Canceled", Get<UILabel>(Info + "/StatusInfoLabel").text);
        Assert.Equal((int)SUBSCRIPTION_STATUS.Active, Main.AppUser.subscription.state);
        Assert.False(Find(Info + "/cancelButton").activeSelf);

        Player.Execute("call " + Pay + " PaymentModule.cancelProcess");
        // The cancel info screen shows androidInfo, not iosInfo.
        Player.Execute("call Main/settings SettingsCtrl.subscriptionCancelinfo");
        Assert.True(Find(Pay + "/subscriptionCancelInfo/androidInfo").activeSelf);
        Assert.False(Find(Pay + "/subscriptionCancelInfo/iosInfo").activeSelf);
    }

    [Fact]
    public void VipPanelAndBadgeOfferVipToTheFreeUser()
    {
        StartSignedIn();
        VipFreeInfoController.Open();
        const string Vip = "App/VipFreeInfoController/vipInfoGameObject";
        // A free user sees purchaseUpgrade rather than okButton, and settings shows getVip rather
        // than vipBadge.
        Assert.True(Find(Vip + "/purchaseUpgrade").activeSelf);
        Assert.False(Find(Vip + "/okButton").activeSelf);

        Player.Execute("call " + Vip + " VipCtrl.openSubscription");
        Assert.True(Find(Pay + "/OutOfMatchFeature").activeSelf);
        // Cancelling the paywall opened from the VIP panel also closes the panel.
        Player.Execute("click " + Pay + "/OutOfMatchFeature/Cancel");
        Assert.False(Find(Vip).activeSelf);

        Main.Instance.openView("settings");
        Assert.True(Find("Main/settings/VIPCheck/getVip").activeSelf);
        Assert.False(Find("Main/settings/VIPCheck/vipBadge").activeSelf);
    }

    [Fact]
    public void DataThatMarksAUserPaidPassesNoPaidCheckUntilBillingIsPaid()
    {
        StartGame();
        // Paid user data and an unlocked match don't help while BillingPaid is false: login leaves
        // the user free and the match locked. Once billing is paid, a logout and a new login grant
        // both.
        MarkPaid("u-free");
        Server.Data.Find("users", "u-free")["unlockedmatches"] = new JsonArray("m-cc-live");
        ServerHost.BillingPaid = false;
        LogInThroughLogin2("ahmed", "free123");
        Assert.Equal("free", Main.AppUser.customerType);
        Assert.False(Main.isPaidCustomer());
        Assert.False(Main.canUseVipFeatures("m-cc-live"));

        ServerHost.BillingPaid = true;
        Player.Execute("call Main/settings SettingsCtrl.logout");
        LogInThroughLogin2("ahmed", "free123");
        Assert.True(Main.isPaidCustomer());
        Assert.True(Main.canUseVipFeatures("m-cc-live"));
    }

    [Fact]
    public void PlayGamesToggleSignsInAndOut()
    {
        StartSignedIn();
        Main.Instance.openView("settings");
        const string Pgs = "Main/settings/PGS";
        Assert.True(Find(Pgs + "/Disconnected").activeSelf);

        // Each click on PGS flips Social.localUser.authenticated and swaps which of Connected and
        // Disconnected is shown.
        Player.Execute("click " + Pgs);
        Assert.True(Social.localUser.authenticated);
        Assert.True(Find(Pgs + "/Connected").activeSelf);
        Assert.False(Find(Pgs + "/Disconnected").activeSelf);

        Player.Execute("click " + Pgs);
        Assert.False(Social.localUser.authenticated);
        Assert.False(Find(Pgs + "/Connected").activeSelf);
        Assert.True(Find(Pgs + "/Disconnected").activeSelf);
    }
}
