/*
 * Runs an in-app paywall. Each paywall entry point shows a with-ads or no-ads panel, depending on
 * Main.Settings.use_ads, and records the chosen product in CurrentProduct. The user's choice then
 * leads to a payment method screen, a store purchase, a mobile-carrier flow, a rewarded video or a
 * free ticket. Result callbacks from those flows either finish the purchase, or re-open the screen
 * after a failure or cancel. Static fields hold the shared state across these steps:
 * currentScreen, CurrentProduct, currentMatch, currentMatchInfo and currentPrice.
 * purchase_match_entry must run before an UNLOCK_MATCH choice, because the payment screen reads
 * the stored match details. Subscription validation posts to the server, or asks the mobile
 * module, depending on the stored provider, and reports through OnSubscriptionValidated.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using BedbugRest;
using BestHTTP;
using LitJson;
using I2.Loc;

/// <summary>
/// Component whose static members are the entry points for the rest of the app; static calls reach
/// its serialized screen references through Instance.
/// </summary>
public class PaymentModule : MonoBehaviour
{
    /// <summary>
    /// Of these products, only VIP_SUBSCRIPTION and UNLOCK_MATCH start a store purchase or get
    /// handled by the success callback. CurrentProduct returns to NONE after completion or cancel.
    /// </summary>
    public enum PRODUCTS {OUT_OF_MATCH_FEATURE, MATCH_FEATURE, MATCH_PLAY, ENTER_MATCH, UNLOCK_MATCH, VIP_SUBSCRIPTION, NONE};
    public static PRODUCTS CurrentProduct;
    /// <summary>
    /// Raised by ProductPurchased with the product that was bought, before CurrentProduct is reset
    /// to NONE.
    /// </summary>
    public static System.Action<PaymentModule.PRODUCTS> purchaseCompleted;
    public static System.Action purchaseFailed;
    public static System.Action purchaseCanceled;
    /// <summary>
    /// Receives a status code and an expiry time; a failed verify request reports -1 with the
    /// current local time.
    /// </summary>
    public static System.Action<int,System.DateTime> OnSubscriptionValidated;
    public static System.Action<bool> OnSubscriptionCanceled;
    
    private static PaymentModule _instance;
    /// <summary>
    /// Looks the component up in the scene on first use, and again whenever the cached reference
    /// compares equal to null, as a destroyed Unity object does. Returns null if no PaymentModule
    /// exists.
    /// </summary>
    public static PaymentModule Instance {
        get{
            if (_instance == null){
                _instance = FindObjectOfType<PaymentModule>();
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// The panel currently on screen. Close, cancel and completion hide it; payment failure or
    /// cancel shows it again.
    /// </summary>
    private static GameObject currentScreen = null;
    /// <summary>
    /// Set from Main's prices in initiatePayment and zeroed on cancel or completion.
    /// </summary>
    private static float currentPrice = 0f;
    /// <summary>
    /// Set only by purchase_match_entry. It is sent with analytics events and is the id added to
    /// the user's unlocked matches.
    /// </summary>
    public static string currentMatch = string.Empty;
    /// <summary>
    /// Re-initialized with an item name and the "Store" label just before each store purchase
    /// starts.
    /// </summary>
    public static Purchase currentPurchase = new Purchase();

    #region Screens

    /// <summary>
    /// Each paywall has two panel variants; the purchase_* methods pick between them with
    /// Main.Settings.use_ads.
    /// </summary>
    [Space(20f)]
    public GameObject OutOfMatchFeature;
    public GameObject OutOfMatchFeature_NoAds;
    [Space(10f)]
    public GameObject MatchFeature;
    public GameObject MatchFeature_NoAds;
    [Space(10f)]
    public GameObject MatchPlay;
    public GameObject MatchPlay_NoAds;
    [Space(10f)]
    public GameObject EnterMatch;
    public GameObject EnterMatch_NoAds;
    [Space(20f)]
    public GameObject DisableFocus;

    [Space(20f)]
    public GameObject Payment_method;
    public GameObject Payment_method_subscription;
    public UILabel Payment_method_info;
    public UILabel Payment_method_subs_info;
    public UITexture Team1UITexture;
    public UITexture Team2UITexture;
    public UILabel Team1Name;
    public UILabel Team2Name;

    #endregion
    
    [Space(20f)]
    public MobilePayModule _mobilePayModule;

    [Space(20f)]
    public GameObject subscriptionInfo;
    public GameObject subscriptionCancelInfo;

    /// <summary>
    /// UITweener components of the current panel, captured by grabTweens; resetTweens rewinds them
    /// so the panel animates again the next time it opens.
    /// </summary>
    UITweener[] panelTweens;
    /// <summary>
    /// Set by purchase_match_entry; initiatePayment reads its team logos and names for
    /// UNLOCK_MATCH, so it must be set before an unlock is chosen.
    /// </summary>
    private static ScheduledMatch currentMatchInfo;

    void Start()
    {
        DetectCountryIso();
    }
    
    #region Private Methods

    /// <summary>
    /// Hides any open panel and records the product. It then hooks the three result handlers onto
    /// the mobile module and starts its PIN-code flow with the given contract id.
    /// </summary>
    internal static void requestPinCodeScreenFromMobilePay(string _contractId, PRODUCTS productType)
    {
        if (currentScreen != null)
        {
            currentScreen.SetActive(false);
        }
        Instance.resetTweens();
        
        CurrentProduct = productType;

        Instance._mobilePayModule.gameObject.SetActive(true);
        // Subscribing before initiatePinCodeFlow means a result raised during that call still
        // reaches these handlers; each handler removes all three again.
        Instance._mobilePayModule.payment_success += Instance.userPaymentSuccessful;
        Instance._mobilePayModule.payment_failed += Instance.userPaymentFailed;
        Instance._mobilePayModule.payment_canceled += Instance.userPaymentCanceled;

        Instance._mobilePayModule.initiatePinCodeFlow(_contractId);
    }
    /// <summary>
    /// Hides the panel, focus blocker and back-button hook, but unlike cancelPaymentProcess it
    /// keeps CurrentProduct and does not raise purchaseCanceled.
    /// </summary>
    internal static void closeActiveScreen()
    {
        if (currentScreen != null)
        {
            currentScreen.SetActive(false);
        }
        Instance.resetTweens();
        Instance.DisableFocus.SetActive(false);

        Main.unRegisterAdnroidBackMethod();
    }
    /// <summary>
    /// The stored country is overwritten only when the device reports a non-empty ISO code;
    /// otherwise the previous value stays.
    /// </summary>
    public static void DetectCountryIso(){
        // Try and get phone country code
        string country = MobilePayModule.GetCountryIso();
        if (!string.IsNullOrEmpty(country)){
            Main.AppUser.country = country;
        }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Shows the subscription info panel with the same focus and back-button setup as the paywalls.
    /// </summary>
    internal static void showSubscriptionInfo()
    {
        currentScreen = Instance.subscriptionInfo;
        currentScreen.SetActive(true);
        Instance.grabTweens();
        Instance.DisableFocus.SetActive(true);

        // EventDelegate targets the method by name, so the string must keep matching the public
        // cancelProcess method.
        Main.registeredAndroidBackMethod = new EventDelegate(Instance, "cancelProcess");
    }
    internal static void showCancelSubscriptionInfo()
    {
        currentScreen = Instance.subscriptionCancelInfo;
        currentScreen.SetActive(true);
        Instance.grabTweens();
        Instance.DisableFocus.SetActive(true);

        Main.registeredAndroidBackMethod = new EventDelegate(Instance, "cancelProcess");
    }
    /// <summary>
    /// Every paywall entry follows the same order. It makes sure the store is initialized, picks
    /// the panel variant, sets the product and shows the panel. Only then does it capture the
    /// panel's tweens, since grabTweens reads currentScreen, enable the blocker, hook the back
    /// button and log a show event.
    /// </summary>
    public static void purchase_out_of_match_feature(){               
        checkStoreInitialization();
        
        // Show Out of match payment options
        if (Main.Settings.use_ads)
        {
            currentScreen = Instance.OutOfMatchFeature;
        }
        else
        {
            currentScreen = Instance.OutOfMatchFeature_NoAds;
        }

        CurrentProduct = PRODUCTS.OUT_OF_MATCH_FEATURE;

        currentScreen.SetActive(true);
        Instance.grabTweens();
        Instance.DisableFocus.SetActive(true);

        Main.registeredAndroidBackMethod = new EventDelegate(Instance, "cancelProcess");

		// Log the event
		ReportingModule.LogEvent ("PAY_WALL_SHOW", new Dictionary<string, string> () {
			{"Product", CurrentProduct.ToString()}
		});
    }
    /// <summary>
    /// Same flow as the other paywalls; the analytics event also carries the current match id.
    /// </summary>
    public static void purchase_match_feature(){
        checkStoreInitialization();
        
        // Show In match features payment option
        if (Main.Settings.use_ads)
        {
            currentScreen = Instance.MatchFeature;
        }
        else
        {
            currentScreen = Instance.MatchFeature_NoAds;
        }

        CurrentProduct = PRODUCTS.MATCH_FEATURE;

        currentScreen.SetActive(true);
        Instance.grabTweens();
        Instance.panelTweens = currentScreen.GetComponents<UITweener>();

        Instance.DisableFocus.SetActive(true);

        Main.registeredAndroidBackMethod = new EventDelegate(Instance, "cancelProcess");

		// Log the event
		ReportingModule.LogEvent ("PAY_WALL_SHOW", new Dictionary<string, string> () {
			{"Match", currentMatch},
            {"Product", CurrentProduct.ToString()}
		});
    }
    public static void purchase_match_play(){
        checkStoreInitialization();
        
        // Show In Match Play payment option
        if (Main.Settings.use_ads)
        {
            currentScreen = Instance.MatchPlay;
        }
        else
        {
            currentScreen = Instance.MatchPlay_NoAds;
        }

        CurrentProduct = PRODUCTS.MATCH_PLAY;

        currentScreen.SetActive(true);
        Instance.grabTweens();

        Instance.DisableFocus.SetActive(true);

        Main.registeredAndroidBackMethod = new EventDelegate(Instance, "cancelProcess");

		// Log the event
		ReportingModule.LogEvent ("PAY_WALL_SHOW", new Dictionary<string, string> () {
			{"Match", currentMatch},
            {"Product", CurrentProduct.ToString()}
		});
    }
    /// <summary>
    /// Stores the match id and its schedule details for the later unlock step, then shows the
    /// enter-match paywall.
    /// </summary>
    public static void purchase_match_entry(string matchID, ScheduledMatch matchInfo){
        checkStoreInitialization();
        
        // Show Enter Match payment options
        if (Main.Settings.use_ads)
        {
            currentScreen = Instance.EnterMatch;
        }
        else
        {
            currentScreen = Instance.EnterMatch_NoAds;
        }
       
        currentMatch = matchID;
        currentMatchInfo = matchInfo;
        CurrentProduct = PRODUCTS.ENTER_MATCH;

        currentScreen.SetActive(true);
        Instance.grabTweens();
        Instance.DisableFocus.SetActive(true);

        Main.registeredAndroidBackMethod = new EventDelegate(Instance, "cancelProcess");

		// Log the event
		ReportingModule.LogEvent ("PAY_WALL_SHOW", new Dictionary<string, string> () {
			{"Match", currentMatch},
            {"Product", CurrentProduct.ToString()}
		});
    }

    /// <summary>
    /// Starts a rewarded video; the product is granted only from HandleShowResult when the video
    /// finishes.
    /// </summary>
    public static void user_clicked_watch_video(){
        Debug.Log("User wants to watch video in order to purchase product: "+CurrentProduct);
        Instance.ShowRewardedAd();
    }

    /// <summary>
    /// Moves from the paywall to the match payment method screen. The event reports ENTER_MATCH as
    /// the paywall on which the choice was made.
    /// </summary>
    public static void user_clicked_unlock_match()
    {
        CurrentProduct = PRODUCTS.UNLOCK_MATCH;
        initiatePayment(CurrentProduct);
        
        // Log the event
        ReportingModule.LogEvent("PAY_WALL_UNLOCK_SELECTION", new Dictionary<string, string>()
        {
            {"Match", currentMatch},
            {"Product", PRODUCTS.ENTER_MATCH.ToString()},
            {"UnlockSelection", CurrentProduct.ToString()}
        });
    }
    /// <summary>
    /// Moves to the subscription payment method screen, logging the choice against the enter-match
    /// paywall.
    /// </summary>
    public static void user_clicked_purchase_vip(){
		CurrentProduct = PRODUCTS.VIP_SUBSCRIPTION;
        initiatePayment(CurrentProduct);
        
        // Log the event
        ReportingModule.LogEvent("PAY_WALL_UNLOCK_SELECTION", new Dictionary<string, string>()
        {
            {"Match", currentMatch},
            {"Product", PRODUCTS.ENTER_MATCH.ToString()},
            {"UnlockSelection", CurrentProduct.ToString()}
        });
	}

	/// <summary>
	/// Hooks the result handlers to the store module, then starts a purchase that matches
	/// CurrentProduct.
	/// </summary>
	public static void user_clicked_payment_store(){
        // Initiate the store payment
        StorePurchaseModule.payment_success += Instance.userPaymentSuccessful;
        StorePurchaseModule.payment_failed += Instance.userPaymentFailed;
        StorePurchaseModule.payment_canceled += Instance.userPaymentCanceled;

		switch (CurrentProduct)
        {
            case PRODUCTS.VIP_SUBSCRIPTION:
                // Only VIP_SUBSCRIPTION and UNLOCK_MATCH start a store purchase; any other product
                // leaves the switch without one.
                currentPurchase.Initialize("Weekly Subscription", "Store");
                StorePurchaseModule.BuySubscription();
                break;
            case PRODUCTS.UNLOCK_MATCH:
                currentPurchase.Initialize(currentMatch, "Store");
                StorePurchaseModule.BuyConsumable();
                break;
            default:
                break;
        }
	}
	/// <summary>
	/// Hides the payment method screen and starts the mobile payment flow. On failure or cancel,
	/// the handlers show currentScreen again, which is still that payment screen.
	/// </summary>
	public static void user_clicked_payment_mobile(){
        // Initiate the mobile payment
        currentScreen.SetActive(false);
        Instance.resetTweens();
        
        Instance._mobilePayModule.gameObject.SetActive(true);
        Instance._mobilePayModule.payment_success += Instance.userPaymentSuccessful;
        Instance._mobilePayModule.payment_failed += Instance.userPaymentFailed;
        Instance._mobilePayModule.payment_canceled += Instance.userPaymentCanceled;

        Instance._mobilePayModule.initiatePaymentFlow();
    }

    /// <summary>
    /// Must run after currentScreen is assigned, since it reads the tweeners from that panel.
    /// </summary>
    void grabTweens() {
		Instance.panelTweens = currentScreen.GetComponents<UITweener>();
	}

    /// <summary>
    /// Rewinds and re-enables each captured tween; a null or empty array leaves nothing to do.
    /// </summary>
    void resetTweens(){
		if (panelTweens != null && panelTweens.Length > 0){
			foreach (UITweener tween in panelTweens)
			{
				tween.ResetToBeginning();
				tween.enabled = true;
			}
		}
	}
    #endregion
    
    #region Payment_Powerup

    /// <summary>
    /// Logs both the selection and the unlock, then completes the purchase at once without any
    /// payment flow.
    /// </summary>
    public static void user_clicked_free_ticket(){
        // Log the event
		ReportingModule.LogEvent ("PAY_WALL_UNLOCK_SELECTION", new Dictionary<string, string> () {
			{"Match", currentMatch},
            {"Product", PRODUCTS.ENTER_MATCH.ToString()},
            {"UnlockSelection", "FREE_TICKET"}
		});
        ReportingModule.LogEvent("PAY_WALL_UNLOCKED", new Dictionary<string, string>()
        {
            {"Match", currentMatch},
            {"Product", PRODUCTS.ENTER_MATCH.ToString()},
            {"UnlockSelection", "FREE_TICKET"}
        });

        Instance.ProductPurchased();
    }

    /// <summary>
    /// Instance wrapper so the back-button EventDelegate, which needs an object and a method name,
    /// can reach the static cancel.
    /// </summary>
    public void cancelProcess()
    {
        cancelPaymentProcess();
    }

    /// <summary>
    /// Hides the panel, clears price and product, removes the blocker and back hook, then notifies
    /// purchaseCanceled listeners last.
    /// </summary>
    public static void cancelPaymentProcess(){
        currentScreen.SetActive(false);
        Instance.resetTweens();
        currentPrice = 0f;
        CurrentProduct = PRODUCTS.NONE;
        Instance.DisableFocus.SetActive(false);
        Main.unRegisterAdnroidBackMethod();

        if (purchaseCanceled != null)
            purchaseCanceled();
    }

    #endregion

    #region Cancel and Verify subscriptions

    /// <summary>
    /// Acts only when the stored provider is "Tpay"; any other provider does nothing. The callback
    /// is assigned with =, so it replaces any earlier handler on the mobile module.
    /// </summary>
    public static void CancelSubscription()
    {
        Debug.Log(Main.AppUser.subscription.provider);
        if (Main.AppUser.subscription.provider == "Tpay")
        {
            API.Log("canceling TPay Subscription");
            MobilePayModule.onSubscriptionCanceled = (bool status) =>
            {
                if (OnSubscriptionCanceled != null)
                    OnSubscriptionCanceled(status);
            };
            MobilePayModule.cancelSubscriptionStatusForCustomer();
        }
    }


    /// <summary>
    /// Shows a progress indicator, then handles the stored provider string. The string can match at
    /// most one branch, and an unknown provider sends nothing. In the server branches, only the
    /// failure path stops the indicator here.
    /// </summary>
    public static  void ValidateSubscription() {
		InformationLoader.showProcess("Validating Subscription");
		if (Main.AppUser.subscription.provider == "GooglePlay") {
			Hashtable purchaseInfo = new Hashtable ();
			purchaseInfo.Add ("store", Main.AppUser.subscription.provider);
			purchaseInfo.Add ("packageName", "com.example.app.android");
			purchaseInfo.Add ("subscriptionId", "com.evmevik.subscription.monthly");
			purchaseInfo.Add ("purchaseToken", Main.AppUser.subscription.purchaseToken);

            // Posts the request to the data API base URL plus /subscriptions/verify. On success it
            // reads subscriptionStatus and validUntil from the response's data object.
            API.PostOne(Main.Settings.apis["data"] + "/subscriptions/verify", purchaseInfo, (HTTPRequest req, HTTPResponse res) =>
            {
                if (res != null && res.IsSuccess)
                {
                    ServiceResponse response = JsonMapper.ToObject<ServiceResponse>(res.DataAsText);
                    // int.Parse and Convert.ToDateTime throw if the server returns a non-numeric
                    // status or an unparseable date.
                    if (OnSubscriptionValidated != null)
                        OnSubscriptionValidated(int.Parse(response.data["subscriptionStatus"].ToString()), System.Convert.ToDateTime(response.data["validUntil"].ToString()));
                }
                else
                {
                    InformationLoader.stopProcess(string.Empty, true, 1);
                    if (OnSubscriptionValidated != null)
                        OnSubscriptionValidated(-1, System.DateTime.Now);
                }
            });
		}

		if (Main.AppUser.subscription.provider == "Apple") {
			Hashtable purchaseInfo = new Hashtable ();
			purchaseInfo.Add ("store", Main.AppUser.subscription.provider);
			purchaseInfo.Add ("packageName", "com.example.app.ios");
			purchaseInfo.Add ("subscriptionId", "com.evmevik.subscription.weekly");
			purchaseInfo.Add ("receipt", Main.AppUser.subscription.appleReceipt);
            API.PostOne(Main.Settings.apis["data"] + "/subscriptions/verify", purchaseInfo, (HTTPRequest req, HTTPResponse res) =>
            {
                if (res != null && res.IsSuccess)
                {
                    ServiceResponse response = JsonMapper.ToObject<ServiceResponse>(res.DataAsText);
                    if (OnSubscriptionValidated != null)
                        OnSubscriptionValidated(int.Parse(response.data["subscriptionStatus"].ToString()), System.Convert.ToDateTime(response.data["validUntil"].ToString()));
                }
                else
                {
                    InformationLoader.stopProcess(string.Empty, true, 1);
                    if (OnSubscriptionValidated != null)
                        OnSubscriptionValidated(-1, System.DateTime.Now);
                }
            });
		}

		if (Main.AppUser.subscription.provider == "Fake Store") {
			Hashtable purchaseInfo = new Hashtable ();
			purchaseInfo.Add ("store", Main.AppUser.subscription.provider);
			purchaseInfo.Add ("packageName", "com.example.app.ios");
			purchaseInfo.Add ("subscriptionId", "com.evmevik.subscription.weekly");
			purchaseInfo.Add ("receipt", Main.AppUser.subscription.appleReceipt);
            API.PostOne(Main.Settings.apis["data"] + "/subscriptions/verify", purchaseInfo, (HTTPRequest req, HTTPResponse res) =>
            {
                if (res != null && res.IsSuccess)
                {
                    ServiceResponse response = JsonMapper.ToObject<ServiceResponse>(res.DataAsText);
                    if (OnSubscriptionValidated != null)
                        OnSubscriptionValidated(int.Parse(response.data["subscriptionStatus"].ToString()), System.Convert.ToDateTime(response.data["validUntil"].ToString()));
                }
                else
                {
                    InformationLoader.stopProcess(string.Empty, true, 1);
                    if (OnSubscriptionValidated != null)
                        OnSubscriptionValidated(-1, System.DateTime.Now);
                }
            });
		}

		// This provider is verified through the mobile module; assigning with = keeps only this
		// forwarding callback.
		if (Main.AppUser.subscription.provider == "Tpay") {
			MobilePayModule.userSubscriptionStatus = (int status, System.DateTime validUntil) =>
            {
                if (OnSubscriptionValidated != null)
                    OnSubscriptionValidated(status, validUntil);
            };
			MobilePayModule.verifySubscriptionStatusForCustomer ();
		}
	}

    #endregion
	//IAP 
	private static void initiatePayment(PRODUCTS _currentProduct)
    {
		// Each localized term may contain a literal backslash-n, which is turned into a real
		// newline before the price fills {0}. For example, "Unlock for {0}\\nper match" with the
		// price text "$1" becomes "Unlock for $1", a line break, then "per match".
		string finalText = string.Empty;
        switch (_currentProduct)
        {
			case PRODUCTS.VIP_SUBSCRIPTION:
                currentPrice = Main.vip_subscription_price;
                string subsInfo = LocalizationManager.GetTermTranslation("_payment_method_unlock_vip_subscription_info_android");
                finalText = string.Format(subsInfo.Replace("\\n", "\n"), Main.vip_subscription_price_localized_text);
                Instance.Payment_method_subs_info.text = finalText;
				break;
            case PRODUCTS.UNLOCK_MATCH:
                currentPrice = Main.match_price;
                string matchInfo = LocalizationManager.GetTermTranslation("_payment_method_unlock_match_features_info");
                finalText = string.Format(matchInfo.Replace("\\n", "\n"), Main.match_price_localized_text);
                Instance.Payment_method_info.text = finalText;

                // Loads both team logos into the textures at 128 by 128; this relies on
                // currentMatchInfo from purchase_match_entry.
                BedBugTools.loadImageOnUITextureAndResize(_instance.Team1UITexture, currentMatchInfo.home_team.logo,128,128);
                BedBugTools.loadImageOnUITextureAndResize(_instance.Team2UITexture, currentMatchInfo.away_team.logo, 128, 128);
                // Picks a team name by a preference order: the short form, then the current
                // language, then English. The result is fixed for right-to-left display when
                // needed.
                _instance.Team1Name.text = LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByOrder(new List<string> { "short", LocalizationManager.CurrentLanguageCode, "en" }, currentMatchInfo.home_team.name));
                _instance.Team2Name.text = LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByOrder(new List<string> { "short", LocalizationManager.CurrentLanguageCode, "en" }, currentMatchInfo.away_team.name));
                break;
            default:
                break;
        }
        
        // Show the payment method screen        
        if (currentScreen != null)
        {
            currentScreen.SetActive(false);
        }
        Instance.resetTweens();
        // The VIP subscription gets its own payment screen; every other product uses the match
        // payment screen.
        if (_currentProduct == PRODUCTS.VIP_SUBSCRIPTION)
        {
            currentScreen = Instance.Payment_method_subscription;
        }
        else
        {
            currentScreen = Instance.Payment_method;
        }
        
        currentScreen.SetActive(true);
	}

    #region Payment Callbacks

    /// <summary>
    /// Notifies listeners while CurrentProduct still names the bought product; resetting it first
    /// would pass NONE. It then closes the panel and clears all purchase state.
    /// </summary>
    void ProductPurchased(){
        Debug.Log("Product purchased");

        // Call any method in charge of send the message from the store about the purchase
        if (purchaseCompleted != null)
            purchaseCompleted(CurrentProduct);

        // Close the active payment window
        currentScreen.SetActive(false);
        Instance.resetTweens();
        currentPrice = 0f;
        CurrentProduct = PRODUCTS.NONE;
        Instance.DisableFocus.SetActive(false);
        Main.unRegisterAdnroidBackMethod();
    }

    /// <summary>
    /// Removes the handlers from both payment sources, whichever one fired; removing a handler that
    /// was never added has no effect. The result is then handled per product.
    /// </summary>
    void userPaymentSuccessful(){
        _mobilePayModule.payment_success -= userPaymentSuccessful;
        _mobilePayModule.payment_failed -= userPaymentFailed;
        _mobilePayModule.payment_canceled -= userPaymentCanceled;

        StorePurchaseModule.payment_success -= Instance.userPaymentSuccessful;
        StorePurchaseModule.payment_failed -= Instance.userPaymentFailed;
        StorePurchaseModule.payment_canceled -= Instance.userPaymentCanceled;
        
        switch (CurrentProduct)
        {
            case PRODUCTS.VIP_SUBSCRIPTION:
                // Log the event
                ReportingModule.LogEvent("PAY_WALL_UNLOCKED", new Dictionary<string, string>()
                {
                    {"Match", currentMatch},
                    {"Product", PRODUCTS.ENTER_MATCH.ToString()},
                    {"UnlockSelection", CurrentProduct.ToString()}
                });

                ProductPurchased();   
                break;
            case PRODUCTS.UNLOCK_MATCH:
				// Log the event
				ReportingModule.LogEvent("PAY_WALL_UNLOCKED", new Dictionary<string, string>()
                {
                    {"Match", currentMatch},
                    {"Product", PRODUCTS.ENTER_MATCH.ToString()},
                    {"UnlockSelection", CurrentProduct.ToString()}
                });

				// Save unlocking to the user
				Main.AppUser.unlockedmatches.Add (currentMatch);
				// The whole updated unlocked-match list is sent with a PUT to the user record,
				// using the user's token. The callback is null, so the outcome is not checked and
				// the local list already holds the new match.
				Hashtable user = new Hashtable ();
				user.Add ("unlockedmatches", Main.AppUser.unlockedmatches);
				API.PutOne (Main.Settings.apis ["users"] + "/" + Main.AppUser._id, user, null, Main.AppUser.token);

                ProductPurchased();
                break;
            default:
                break;
        }
        
    }

	/// <summary>
	/// Unhooks both sources, shows the current panel again so another method can be tried, and
	/// raises purchaseFailed.
	/// </summary>
	void userPaymentFailed(){
        _mobilePayModule.payment_success -= userPaymentSuccessful;
        _mobilePayModule.payment_failed -= userPaymentFailed;
        _mobilePayModule.payment_canceled -= userPaymentCanceled;
        
        StorePurchaseModule.payment_success -= Instance.userPaymentSuccessful;
        StorePurchaseModule.payment_failed -= Instance.userPaymentFailed;
        StorePurchaseModule.payment_canceled -= Instance.userPaymentCanceled;
        // The coroutine restores the back-button hook after waiting for a fixed update rather than
        // straight away.
        StartCoroutine(yieldForNextUpdateToRegister());
        currentScreen.SetActive(true);

        if (purchaseFailed != null)
            purchaseFailed();
    }

    /// <summary>
    /// Same recovery as a failure, without raising any failure or cancel event.
    /// </summary>
    void userPaymentCanceled(){
        _mobilePayModule.payment_success -= userPaymentSuccessful;
        _mobilePayModule.payment_failed -= userPaymentFailed;
        _mobilePayModule.payment_canceled -= userPaymentCanceled;
        
        StorePurchaseModule.payment_success -= Instance.userPaymentSuccessful;
        StorePurchaseModule.payment_failed -= Instance.userPaymentFailed;
        StorePurchaseModule.payment_canceled -= Instance.userPaymentCanceled;
        StartCoroutine(yieldForNextUpdateToRegister());
        currentScreen.SetActive(true);
    }

    /// <summary>
    /// Waits for one WaitForFixedUpdate before pointing the Android back button at cancelProcess
    /// again.
    /// </summary>
    IEnumerator yieldForNextUpdateToRegister()
    {
        yield return new WaitForFixedUpdate();
        Main.registeredAndroidBackMethod = new EventDelegate(Instance, "cancelProcess");
    }

	#endregion

    #region Rewarded Video Callbacks

    /// <summary>
    /// Uses the "rewardedVideo" placement. If no ad is ready, it only logs, and the paywall stays
    /// open for other options.
    /// </summary>
    void ShowRewardedAd()
    {
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
        else
        {
            Debug.Log("No valid ad is available at this time. We will have to return to other types of purchase.");
        }
    }

    /// <summary>
    /// Only a finished ad grants the product through ProductPurchased; a skipped or failed ad
    /// leaves the paywall open and the product unchanged.
    /// </summary>
    void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                ProductPurchased();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    #endregion
	
	/// <summary>
	/// Runs at the start of each paywall. If the store module reports it is not initialized, it
	/// finds the StorePurchaseModule in the scene and starts its initialization.
	/// </summary>
	static void checkStoreInitialization(){
		Debug.Log ("Checking store initialization: "+StorePurchaseModule.IsInitialized ());
		if (!StorePurchaseModule.IsInitialized ()) {
			StorePurchaseModule purchaseModule = FindObjectOfType<StorePurchaseModule>();
			purchaseModule.InitializePurchasing ();
		}
	}
}
