/*
 * Shows the user's subscription state and drives three payment actions: resuming a pending
 * mobile-pay PIN entry, re-validating, and cancelling. Re-validating and cancelling show a loader,
 * assign PaymentModule's result callback and only then start the call, so the result reaches the
 * handler set here. Those handlers update Main.AppUser.subscription and re-render through
 * UpdateSubscriptionInfoData, which also runs whenever the component is enabled. The render shows
 * either the subscription panel or the no-subscription panel and swaps the cancel and re-evaluate
 * buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;
using System;
using LitJson;
using BestHTTP;
using BedbugRest;
using I2.Loc;

public class subscriptionInfoController : MonoBehaviour
{

    public GameObject SubscriptionInfoPanel;
    public GameObject NoSubscriptionInfoPanel;

    // SUBSCRIPTION PANEL
    public UILabel ProviderInfoLabel;
    public UILabel StatusInfoLabel;
    public UILabel ValidUntilInfoLabel;
    public UIButton RenewButton;
    public GameObject RenewButtonShadow;
    public UIButton ResendSMSButton;
    public GameObject ResendSMSButtonShadow;

    // MAIN INFORMATION PANEL
    public GameObject ReEvaluateButton;

    public GameObject cancelButton;

    /// <summary>
    /// Re-rendering on every enable lets a reopened panel reflect changes made while it was hidden.
    /// </summary>
    void OnEnable()
    {
        UpdateSubscriptionInfoData();
    }

    public void enterPinCode()
    {
        // Finds if there is a pending subscription in the API
        API.GetAll(Main.Settings.apis["data"] + "/purchases/search?keyword=user:" + Main.AppUser._id + ",provider:TPay,status:Pending", delegate(HTTPRequest req, HTTPResponse res)
        {
            API.Log(res.DataAsText);
            // Only a successful response is parsed; on failure, the response message is shown
            // through the message panel instead.
            if (res.IsSuccess)
            {
                JsonData user = JsonMapper.ToObject(res.DataAsText);

                // If no purchases match, the user is told nothing is pending; otherwise the newest
                // purchase by its created field is chosen.
                if (user["data"].Count > 0)
                {
                    // find most rescent subscription
                    JsonData subsription = null;
                    // A default DateTime is the earliest possible value, so any later parsed date
                    // replaces it. The comparison is strict, so among equal times the first listed
                    // wins: entries created at 10:00, 12:00 and 12:00 select the first 12:00
                    // entry.
                    DateTime latestTimeStamp = new DateTime();

                    foreach (JsonData sub in user["data"]) // Loop through List with foreach.
                    {
                        DateTime temp = Convert.ToDateTime(sub["created"].ToString());

                        if (temp > latestTimeStamp)
                        {
                            latestTimeStamp = temp;
                            subsription = sub;
                        }
                    }

                    if (subsription != null)
                    {
                        // The chosen entry is re-serialized and mapped to a Purchase, then stored
                        // as the current purchase; its receipt id requests the PIN screen for the
                        // VIP subscription product.
                        Purchase purchase = LitJson.JsonMapper.ToObject<Purchase>(subsription.ToJson());
                        PaymentModule.currentPurchase = purchase;

                        PaymentModule.requestPinCodeScreenFromMobilePay(purchase.receiptid, PaymentModule.PRODUCTS.VIP_SUBSCRIPTION);
                    }
                }
                else
                { // no pending subscription
                    MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("subscription_no_pending_found", true, 35, true), string.Empty, "evmevik-Logo", 5, 0);
                }
            }
            else
            {
                MessagePanel.Instance.animMessage(res.Message, string.Empty, "evmevik-Logo", 5, 0);
            }
        });
    }


    public void reEvaluateSubscription()
    {
        string template = LocalizationManager.GetTermTranslation("_loader_info_subscription_valid", true, 59, true);
        string msg = string.Format(template.Replace(@"\n", "\n"));
        InformationLoader.showWith(msg);

        // The handler is set before ValidateSubscription runs; statuses other than Active and
        // Expired fall through and leave the loader untouched.
        PaymentModule.OnSubscriptionValidated = new Action<int, DateTime>((status, validUntil) =>
        {
            switch (status)
            {
                case (int)SUBSCRIPTION_STATUS.Active:
                    string template1 = LocalizationManager.GetTermTranslation("_loader_info_subscription_valid", true, 59, true);
                    string msg1 = string.Format(template1.Replace(@"\n", "\n"));
                    InformationLoader.showSuccess(msg1);

                    Main.AppUser.customerType = "paid";
                    // The stored subscription changes only when both the status and the end date
                    // differ; if either one already matches, the record is kept as it is.
                    if (status != Main.AppUser.subscription.state && validUntil != Main.AppUser.subscription.end)
                    {
                        Main.AppUser.subscription.update(status, validUntil);
                    }
                    UpdateSubscriptionInfoData();
                    break;

                case (int)SUBSCRIPTION_STATUS.Expired:
                    string template2 = LocalizationManager.GetTermTranslation("_loader_info_subscription_expired", true, 59, true);
                    string msg2 = string.Format(template2.Replace(@"\n", "\n"));
                    InformationLoader.stopProcess(msg2, true, 5);

                    Main.AppUser.customerType = "free";
                    // Expired marks the user as free and flags the subscription as validated; only
                    // a status change triggers the update, which also stores the new end date.
                    Main.AppUser.subscriptionValidated = true;
                    if (status != Main.AppUser.subscription.state)
                    {
                        Main.AppUser.subscription.update(status, validUntil);
                    }
                    UpdateSubscriptionInfoData();
                    break;

                default:
                    break;
            }
        });

        PaymentModule.ValidateSubscription();
    }


    public void cancelSubscription()
    {
        string template = LocalizationManager.GetTermTranslation("_loader_info_canceling_subscription", true, 59, true);
        string msg = string.Format(template.Replace(@"\n", "\n"));
        InformationLoader.showWith(msg);

        // On false, the handler reports failure and returns; on true, it stores the Canceling
        // state with the current time as the end date, then shows success and re-renders.
        PaymentModule.OnSubscriptionCanceled = new Action<bool>((bool status) =>
        {
            if (status == false)
            {
                string error = LocalizationManager.GetTermTranslation("_loader_info_cancel_failed", true, 59, true);
                string msg1 = string.Format(error.Replace(@"\n", "\n"));
                InformationLoader.stopProcess(msg1, true, 5);
                return;
            }

            if (status == true)
            {
                string template2 = LocalizationManager.GetTermTranslation("_loader_info_subscription_canceled", true, 59, true);
                string msg2 = string.Format(template2.Replace(@"\n", "\n"));

                // Update UI and local DATA
                Main.AppUser.subscription.update((int)(SUBSCRIPTION_STATUS.Canceling), DateTime.Now);

                InformationLoader.showSuccess(msg2);
                UpdateSubscriptionInfoData();
            }
        });

        PaymentModule.CancelSubscription();
    }

    private void UpdateSubscriptionInfoData()
    {
        // Both panels are hidden first, so the branch below re-enables exactly one of them.
        SubscriptionInfoPanel.SetActive(false);
        NoSubscriptionInfoPanel.SetActive(false);


        // Update STATUS INFO
        // If the user has subscription data available - render
        if (Main.AppUser.subscription != null)
        {
            StatusInfoLabel.text = Main.AppUser.subscription.stateVerbose;
            ValidUntilInfoLabel.text = Main.AppUser.subscription.end.ToString();

            ProviderInfoLabel.text = Main.AppUser.subscription.provider;

            // The cancel button appears only for an Active subscription whose provider is exactly
            // "Tpay" and whose verbose state is not "Canceled"; every other case gets the
            // re-evaluate button.
            if (Main.AppUser.subscription.state == (int)SUBSCRIPTION_STATUS.Active
                && Main.AppUser.subscription.provider == "Tpay"
                && Main.AppUser.subscription.stateVerbose != "Canceled")
            {
                cancelButton.SetActive(true);
                ReEvaluateButton.SetActive(false);
            }
            else
            {
                cancelButton.SetActive(false);
                ReEvaluateButton.SetActive(true);
            }

            SubscriptionInfoPanel.SetActive(true);

        }
        else
        {
            // Without subscription data, the resend-SMS button and its shadow are enabled.
            NoSubscriptionInfoPanel.SetActive(true);

            ResendSMSButton.isEnabled = true;
            ResendSMSButtonShadow.SetActive(true);
        }
    }
}
