/*
 * Buys two products through Unity IAP and reports how each purchase ends. Start initializes the
 * store, and OnInitialized keeps the controller that the buy and restore calls need. A purchase
 * request fails at once when the store is not ready or the product is unavailable; otherwise the
 * store later calls ProcessPurchase or OnPurchaseFailed. Every reported outcome first sets
 * PaymentModule.currentPurchase's status and then raises the matching static action, so listeners
 * can read that status. A subscription purchase also writes a seven-day subscription onto the
 * signed-in user and saves it to the users API.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using BedbugRest;

/// <summary>
/// Store purchases (the weekly VIP subscription and a match unlock) through Unity IAP. PaymentModule
/// listens to the three static actions and records the purchase in PaymentModule.currentPurchase.
/// </summary>
public class StorePurchaseModule : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// These are raised only after currentPurchase's status has been set, and each may be null.
    /// </summary>
    public static Action payment_success;
    public static Action payment_failed;
    public static Action payment_canceled;

    public static string kProductIDConsumable = "com.evmevik.unlockmatch";
    public static string kProductIDSubscription = "com.evmevik.subscription.weekly";

    /// <summary>
    /// Set in Awake. The static buy and restore calls reach the store controller only through this
    /// field.
    /// </summary>
    private static StorePurchaseModule instance;

    /// <summary>
    /// Both remain null until OnInitialized runs, and IsInitialized reports false until then.
    /// </summary>
    private IStoreController m_StoreController;
    private IExtensionProvider m_StoreExtensionProvider;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (m_StoreController == null)
            InitializePurchasing();
    }

    public void InitializePurchasing()
    {
        // Checks the static instance, so calling this a second time does not start the store
        // again.
        if (IsInitialized())
            return;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(kProductIDConsumable, ProductType.Consumable);
        builder.AddProduct(kProductIDSubscription, ProductType.Subscription);
        // Initialization is asynchronous; it ends in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public static bool IsInitialized()
    {
        return instance != null && instance.m_StoreController != null && instance.m_StoreExtensionProvider != null;
    }

    public static void BuyConsumable()
    {
        BuyProductID(kProductIDConsumable);
    }

    public static void BuySubscription()
    {
        BuyProductID(kProductIDSubscription);
    }

    static void BuyProductID(string productId)
    {
        if (!IsInitialized())
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
            // Even a purchase that never reaches the store is reported through currentPurchase and
            // payment_failed.
            PurchaseFailed("Store not initialized");
            return;
        }

        Product product = instance.m_StoreController.products.WithID(productId);
        if (product == null || !product.availableToPurchase)
        {
            Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            PurchaseFailed("Product not available: " + productId);
            return;
        }

        Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
        // The outcome arrives later in ProcessPurchase or OnPurchaseFailed.
        instance.m_StoreController.InitiatePurchase(product);
    }

    /// <summary>
    /// Apple stores restore on request; other stores hand owned products back at initialization.
    /// </summary>
    public static void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring is attempted only on iPhone and macOS players; elsewhere it is only logged.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");
            var apple = instance.m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // The callback reports only whether the restore ran. Restored products arrive through
            // ProcessPurchase.
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Only logged. The controller stays null, so every later purchase fails through
        // PurchaseFailed.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product product = args.purchasedProduct;
        Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", product.definition.id));

        // Only the subscription is saved on the user; the consumable just gets its status set and
        // payment_success raised.
        if (product.definition.id == kProductIDSubscription)
        {
            SaveSubscription(product);
        }

        PaymentModule.currentPurchase.SetStatus("Completed", product.transactionID, "Purchase completed.");

        if (payment_success != null)
            payment_success();

        // Complete tells Unity IAP that the purchase is finished, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.id, failureReason));

        // A cancellation by the user gets its own status and payment_canceled, not payment_failed.
        if (failureReason == PurchaseFailureReason.UserCancelled)
        {
            PaymentModule.currentPurchase.SetStatus("Canceled", null, failureReason.ToString());
            if (payment_canceled != null)
                payment_canceled();
        }
        else
        {
            PurchaseFailed(failureReason.ToString());
        }
    }

    static void PurchaseFailed(string reason)
    {
        PaymentModule.currentPurchase.SetStatus("Failed", null, reason);
        if (payment_failed != null)
            payment_failed();
    }

    /// <summary>
    /// The provider names are the ones PaymentModule.ValidateSubscription checks; the store's
    /// receipt goes where that check reads it.
    /// </summary>
    static void SaveSubscription(Product product)
    {
        // A new object replaces whatever subscription the user had before.
        Subscription subscription = new Subscription();
        subscription.receiptid = product.transactionID;
        if (Application.platform == RuntimePlatform.Android)
        {
            subscription.provider = "GooglePlay";
            // On Android the transaction id also serves as the purchase token.
            subscription.purchaseToken = product.transactionID;
        }
        else
        {
            // Any player other than Android, iPhone or macOS, such as the editor, is labelled
            // "Fake Store".
            subscription.provider = (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) ? "Apple" : "Fake Store";
            subscription.appleReceipt = product.receipt;
        }
        subscription.stateVerbose = "Active";
        // State 1 is SUBSCRIPTION_STATUS.Active.
        subscription.state = 1;
        // The subscription runs seven days from the purchase time in UTC; a purchase at noon ends
        // at noon seven days later.
        subscription.end = DateTime.UtcNow.AddDays(7);

        Main.AppUser.subscription = subscription;
        Main.AppUser.customerType = "paid";

        Hashtable _table = new Hashtable();
        _table.Add("subscription", Main.AppUser.subscription);
        // The local user is updated before the server answers, and the answer is only logged.
        API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, _table, (req, res) => { Debug.Log("Subscription data saved: " + res.DataAsText); }, Main.AppUser.token);
    }
}
