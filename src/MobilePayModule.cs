using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Bedbug;
using Bedbug.Html.Generator;
using Bedbug.Utils;
using BestHTTP;
using BedbugRest;
using Facebook.Unity;
using I2.Loc;
using LitJson;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Unity component holding both the payment UI state and the request and callback pairs; product
/// choice and purchase records come from PaymentModule, and the user and settings come from Main.
/// </summary>
public class MobilePayModule : MonoBehaviour
{
    /// <summary>
    /// Invoked from MobilePaymentCompleted once the user leaves the success panel; if left null,
    /// nothing is notified.
    /// </summary>
    public Action payment_success;
    public Action payment_failed;
    /// <summary>
    /// Invoked by paymentCanceled, which runs from the registered Android back action and after a
    /// failed direct-billing start.
    /// </summary>
    public Action payment_canceled;

    /// <summary>
    /// Raised by OnDirectAvailableOperatorsResponse with true when the device's combined country
    /// and network code appears in the returned operator list, otherwise with false; nothing is
    /// raised if the request fails.
    /// </summary>
    public static Action<bool> operatorAvailable;


    /// <summary>
    /// Raised by onVerifySubscriptionStatusForCustomerResult: 1 means paid (active, or canceled but
    /// still inside its last paid week), 2 means expired or any other status, 0 means no status
    /// came back, and -1 means the HTTP request failed; the date is the next payment or end date.
    /// </summary>
    public static Action<int, DateTime> userSubscriptionStatus;

    /// <summary>
    /// Raised with true by onCancelSubscriptionForCustomerResult only when the cancel request
    /// succeeds; a failed request raises nothing.
    /// </summary>
    public static Action<bool> onSubscriptionCanceled;
    
    /// <summary>
    /// Filled by setDropdownOptions; its selected text is read back as operatorID in
    /// submitUserInfo.
    /// </summary>
    public UniDropDown _OperatorDropDown;

    /// <summary>
    /// One of the panels of the flow; current_screen tracks whichever panel is showing, so methods
    /// hide that panel before showing the next.
    /// </summary>
    public GameObject payment_info;
    public UIInput countryCodeInput;

    public GameObject confirmation;

    public UILabel confirmation_info;

    public GameObject enter_pin;

    /// <summary>
    /// Shown when a PIN is rejected, and cleared again by MobilePaymentCompleted.
    /// </summary>
    public GameObject invalid_pin;

    /// <summary>
    /// Shown by OnResentSMSResponse and hidden three seconds later by hidePinSuccess; a rejected
    /// PIN also hides it.
    /// </summary>
    public GameObject pin_resend_success;

    public GameObject successful;

    public GameObject successful_match;

    public GameObject unsuccessful;

    /// <summary>
    /// Raw user entries copied in submitUserInfo; only _msisdn, built from two of them, is sent to
    /// the server.
    /// </summary>
    private string areaCode;
    private string phoneNumber;
    private string operatorID;

    /// <summary>
    /// The panel currently shown, or null after a cancel, close or completion; paymentCanceled,
    /// closeActiveScreen and MobilePaymentCompleted call SetActive on it without a null check, so a
    /// panel must be open when they run.
    /// </summary>
    private GameObject current_screen;
    /// <summary>
    /// Static, so the operator list from the latest successful availability check is shared by
    /// every instance and kept when a later response lacks the result key.
    /// </summary>
    private static List<tpayOperator> TpayOperators;


    /// <summary>
    /// Built only once per instance; the first entry is always the localized prompt and the rest
    /// are operator names for the current country.
    /// </summary>
    private List<string> dropdownOperatorsList = new List<string>();
    /// <summary>
    /// Fills the dropdown with the prompt plus every operator whose MCC equals
    /// country_operator_code, and preselects the one whose MNC equals operatorCode, so it needs
    /// initiatePaymentFlow to set both codes first.
    /// </summary>
    public void setDropdownOptions()
    {
        // Stops a second call from adding the prompt and operators again; operators are not
        // refreshed if the device country changes later.
        if (dropdownOperatorsList.Count > 0)
            return;
        dropdownOperatorsList.Add(LocalizationManager.GetTermTranslation("_operator_dropdown_select"));
        
        // Index 0 is the prompt, so when no MNC matches, the prompt stays selected.
        int selectedOperator = 0; // "Choose Operator"
        foreach (var _operator in Operators)
        {
            if (_operator.MCC == country_operator_code)
            {
                dropdownOperatorsList.Add(_operator.OperatorName);
                // Example: country "202" gives the prompt at index 0 and six operators at indexes
                // 1 to 6; operatorCode "05" matches the fourth of those, so selectedOperator
                // becomes Count - 1 = 4.
                if(_operator.MNC == operatorCode)
                {
                    selectedOperator = dropdownOperatorsList.Count - 1;
                }
            }
        }
        
        _OperatorDropDown.UpdateOptions(dropdownOperatorsList);
        // Selection is by display text, not by index, so it relies on the name at
        // selectedOperator.
        _OperatorDropDown.setSelected(dropdownOperatorsList[selectedOperator]);
    }

    #region Variables
    /// <summary>
    /// Static operator table read through the MCC, MNC, OperatorName, areaCode and countryShort
    /// fields; one country may use several MCCs, and one name may appear under several MNCs. All
    /// lookups compare MCC or country codes as exact strings, so a country missing here gets no
    /// dropdown entries and no prefilled area code.
    /// </summary>
    public static List<Operator> Operators = new List<Operator>()
        {
            new Operator("Cosmote", "202", "01", "Greece", "30", "GR"),
            new Operator("Cosmote", "202", "02", "Greece", "30", "GR"),
            new Operator("Cosmote", "202", "03", "Greece", "30", "GR"),
            new Operator("Vodafone", "202", "05", "Greece", "30", "GR"),
            new Operator("Wind", "202", "09", "Greece", "30", "GR"),
            new Operator("Wind", "202", "10", "Greece", "30", "GR"),
            
            new Operator("Orange/Petra", "416", "77", "Jordan", "962", "JO"),
            new Operator("Umniah Mobile Co.", "416", "03", "Jordan", "962", "JO"),
            new Operator("Xpress", "416", "02", "Jordan", "962", "JO"),
            new Operator("ZAIN /J.M.T.S", "416", "01", "Jordan", "962", "JO"),
            
            new Operator("Ooredoo/Qtel", "427", "01", "Qatar", "974", "QA"),
            new Operator("Vodafone", "427", "02", "Qatar", "974", "QA"),
            
            new Operator("Batelco", "426", "01", "Bahrain", "973", "BH"),
            new Operator("VIVA", "426", "04", "Bahrain", "973", "BH"),
            new Operator("ZAIN/Vodafone", "426", "02", "Bahrain", "973", "BH"),
            
            new Operator("Nawras", "422", "03", "Oman", "968", "OM"),
            new Operator("Oman Mobile/GTO", "422", "02", "Oman", "968", "OM"),

            new Operator("DU", "424", "03", "United Arab Emirates", "971", "AE"),
            new Operator("Etisalat", "424", "02", "United Arab Emirates", "971", "AE"),
            new Operator("Etisalat", "430", "02", "United Arab Emirates", "971", "AE"),
            new Operator("Etisalat", "431", "02", "United Arab Emirates", "971", "AE"),
            
            new Operator("Viva", "419", "04", "Kuwait", "965", "KW"),
            new Operator("Wataniya", "419", "03", "Kuwait", "965", "KW"),
            new Operator("Zain", "419", "02", "Kuwait", "965", "KW"),

            new Operator("Etihad/Etisalat/Mobily", "420", "03", "Saudi Arabia", "966", "SA"),
            new Operator("STC/Al Jawal", "420", "01", "Saudi Arabia", "966", "SA"),
            new Operator("Virgin Mobile", "420", "05", "Saudi Arabia", "966", "SA"),
            new Operator("Zain", "420", "07", "Saudi Arabia", "966", "SA"),
            new Operator("Zain", "420", "04", "Saudi Arabia", "966", "SA"),
            
            new Operator("Orange/Mobinil", "602", "01", "Egypt", "20", "EG"),
            new Operator("Vodafone/Mirsfone", "602", "02", "Egypt", "20", "EG"),
            new Operator("ETISALAT", "602", "03", "Egypt", "20", "EG"),

            new Operator("Jawwal", "425", "05", "Palestine", "970", "PS"),
            new Operator("Wataniya Mobile", "425", "06", "Palestine", "970", "PS"),
            
            new Operator("Orange", "605", "01", "Tunisia", "216", "TN"),
            new Operator("Oreedo/Orascom", "605", "03", "Tunisia", "216", "TN"),
            new Operator("TuniCell/Tunisia Telecom", "605", "02", "Tunisia", "216", "TN"),

            new Operator("IAM/Itissallat", "604", "01", "Morocco", "212", "MA"),
            new Operator("INWI/WANA", "604", "02", "Morocco", "212", "MA"),
            new Operator("Medi Telecom", "604", "00", "Morocco", "212", "MA"),

            new Operator("Asia Cell", "418", "05", "Iraq", "964", "IQ"),
            new Operator("Itisaluna and Kalemat", "418", "92", "Iraq", "964", "IQ"),
            new Operator("Korek", "418", "40", "Iraq", "964", "IQ"),
            new Operator("Korek", "418", "82", "Iraq", "964", "IQ"),
            new Operator("Mobite", "418", "45", "Iraq", "964", "IQ"),
            new Operator("Orascom Telecom", "418", "30", "Iraq", "964", "IQ"),
            new Operator("Sanatel", "418", "08", "Iraq", "964", "IQ"),
            new Operator("ZAIN/Atheer/Orascom", "418", "20", "Iraq", "964", "IQ")
        };

    /// <summary>
    /// Shown when operator, area code or number is empty; hidden again in MobilePaymentCompleted.
    /// </summary>
    public GameObject phoneErrorObject;

    /// <summary>
    /// Phone number sent as msisdn; submitUserInfo overwrites it before any request that sends it.
    /// </summary>
    string _msisdn = "971500000000";
    /// <summary>
    /// Network code part of the operator code; initiatePaymentFlow replaces it with the device
    /// value, and requests send country_operator_code + operatorCode.
    /// </summary>
    string operatorCode = "43002";
    /// <summary>
    /// Sent in clear as the prefix of every signature, while privatekey is the HMAC key and is
    /// never sent.
    /// </summary>
    protected static string publickey = "YOUR_TPAY_PUBLIC_KEY";
    protected static string privatekey = "YOUR_TPAY_PRIVATE_KEY";
    string reference;
    bool enriched = false;

    /// <summary>
    /// Mobile country code read from the device in initiatePaymentFlow, defaulting to "202" when
    /// the device returns null; it filters the dropdown and starts every operator code sent.
    /// </summary>
    string country_operator_code;
    string country_2letter_code;
    
    private string country_prefix;
    

    private Dictionary<string, Country> countrydict = new Dictionary<string, Country> {{"234", new Country("United Kingdom", "234", "UK", "44")}, {"202", new Country("Greece", "202", "GR", "30")},
        {"424", new Country("United Arab Emirates", "424", "UAE", "971")}};
    

    /// <summary>
    /// Holds the subscription contract id or the direct-billing transaction id, whichever the last
    /// start call returned; verify and resend calls send it, so a PIN step must come after a start
    /// or initiatePinCodeFlow.
    /// </summary>
    private string contract_id;
    private string pinCode;
#endregion
    /// <summary>
    /// 0 until an empty active-subscription lookup triggers the canceled lookup, then 1;
    /// onImportSubscriptionResult sets it back to 0 when that second lookup is also empty.
    /// </summary>
    private int HasCheckedCanceled = 0;
    /// <summary>
    /// Reopens the PIN entry for a contract started earlier, so verify and resend use the given id
    /// without sending a new start request.
    /// </summary>
    public void initiatePinCodeFlow(string _contractid)
    {
        if(current_screen != null)
            current_screen.SetActive(false);
        contract_id = _contractid;
        
        current_screen = enter_pin;
        current_screen.SetActive(true);
        
        // The back action is bound by method name as a string, so renaming paymentCanceled would
        // silently break the Android back button here.
        Main.registeredAndroidBackMethod = new EventDelegate(this,"paymentCanceled");
    }
    
    /// <summary>
    /// Starts the flow on the phone-details panel, prefilling the area code and operator from the
    /// device codes.
    /// </summary>
    public void initiatePaymentFlow()
    {
        if (current_screen != null)
            current_screen.SetActive(false);
        
        current_screen = payment_info;
        current_screen.SetActive(true);
        
        // The device's mobile country code and network code feed the dropdown, the area code and
        // every operator code sent later.
        country_operator_code = Bedbug.Utils.DeviceUtils.GetCountryCode();
        operatorCode = DeviceUtils.GetNetworkOperator();

        // Null values fall back to "202" and "01", which select the first entry of that country in
        // the table.
        if (country_operator_code == null)
            country_operator_code = "202";
        if (operatorCode == null)
            operatorCode = "01";

        // Must run after country_operator_code is set; it prefills an empty string when the
        // country is not in Operators.
        countryCodeInput.value = getCountryAreaCode();
        setDropdownOptions();

        Main.registeredAndroidBackMethod = new EventDelegate(this, "paymentCanceled");

    }

    public void paymentCanceled()
    {
        if (payment_canceled != null)
            payment_canceled();
        
        current_screen.SetActive(false);
        current_screen = null;
    }

    public void closeActiveScreen()
    {
        current_screen.SetActive(false);
        current_screen = null;
        PaymentModule.closeActiveScreen();
    }

    /// <summary>
    /// Validates the three entries, builds _msisdn, starts the purchase record for the current
    /// product and moves to the confirmation panel.
    /// </summary>
    public void submitUserInfo(UIInput _areaCode, UIInput _phoneNumber)
    {
        Debug.Log("TODO: There should be a validation for all these: " + _OperatorDropDown.selected + " | " + _areaCode.value + " | " + _phoneNumber.value);

        operatorID = _OperatorDropDown.selected;
        areaCode = _areaCode.value;
        phoneNumber = _phoneNumber.value;

        // Any empty field shows the error object and stays on the current panel; the dropdown
        // prompt text is not empty, so choosing it still passes.
        if (string.IsNullOrEmpty(operatorID) || string.IsNullOrEmpty(areaCode) || string.IsNullOrEmpty(phoneNumber))
        {
            phoneErrorObject.SetActive(true);
            return;
        }


        // Leading zeros of the area code are dropped before the number is appended, so area code
        // "0044" and number "123" give "44123".
        _msisdn = areaCode.TrimStart('0') + phoneNumber; 

        // Hides the details panel now; current_screen is reassigned to the confirmation panel once
        // the text is set.
        current_screen.SetActive(false);

        string _conf_info = string.Empty;

        // Any other product leaves the confirmation text empty and starts no purchase record.
        switch (PaymentModule.CurrentProduct)
        {
            case PaymentModule.PRODUCTS.VIP_SUBSCRIPTION:
                float price = Main.vip_subscription_price;
                string termText1 = LocalizationManager.GetTermTranslation("_mobile_pay_confirmation_info", true, 59, true);
                // The localized template may contain a literal backslash-n, which is turned into a
                // real line break before the price text fills placeholder {0}.
                _conf_info = string.Format(termText1.Replace("\\n", "\n"),Main.vip_subscription_price_localized_text);
                PaymentModule.currentPurchase.Initialize("Weekly Subscription","Mobile Pay");

                break;
            case PaymentModule.PRODUCTS.UNLOCK_MATCH:
                price = Main.match_price;
                Debug.Log(price);
                string termText2 = LocalizationManager.GetTermTranslation("_mobile_pay_confirmation_info", true, 59, true);
                _conf_info = string.Format(termText2.Replace("\\n", "\n"), Main.match_price_localized_text);
                PaymentModule.currentPurchase.Initialize(PaymentModule.currentMatch,"Mobile Pay");
                break;

        }

        confirmation_info.text = _conf_info;

        current_screen = confirmation;
        current_screen.SetActive(true);

        // Back from the confirmation panel reruns initiatePaymentFlow, bound by method name; the
        // dropdown keeps its earlier options because setDropdownOptions builds them only once.
        Main.registeredAndroidBackMethod = new EventDelegate(this, "initiatePaymentFlow");



    }

    /// <summary>
    /// Closes the confirmation panel and starts the server call for the current product; the reply
    /// callbacks choose the next panel.
    /// </summary>
    public void confirmPurchase()
    {
        current_screen.SetActive(false);
        current_screen = null;
        
        switch (PaymentModule.CurrentProduct)
        {
            case PaymentModule.PRODUCTS.VIP_SUBSCRIPTION:

                string termText1 = LocalizationManager.GetTermTranslation("_contacting_server", true, 59, true);
                string _info1 = string.Format(termText1.Replace("\\n", "\n"));
                // A loader with the contacting-server text is shown for the subscription, and
                // OnInitSubResponse later closes it through InformationLoader.
                InformationLoader.showWith(_info1);
                
                // Uses _msisdn, country_operator_code and operatorCode, so submitUserInfo must
                // have run first.
                InitializeSubscription();
                break; 
            case PaymentModule.PRODUCTS.UNLOCK_MATCH:
                
                string termText2 = LocalizationManager.GetTermTranslation("_contacting_server", true, 59, true);
                string _info2 = string.Format(termText2.Replace("\\n", "\n"));
                
                InitializeDirectPurchase();
                break;
        }

    }

    /// <summary>
    /// Routes the entered PIN to the verify call for the current product; both send contract_id, so
    /// the start reply must already have set it.
    /// </summary>
    public void InitiateVerifyPinCode(string _pincode)
    {
        Debug.Log(PaymentModule.CurrentProduct);
        switch (PaymentModule.CurrentProduct)
        {
            case PaymentModule.PRODUCTS.VIP_SUBSCRIPTION:
                VerifySubscriptionPurchaseWithPincode(_pincode);
                break;
            case PaymentModule.PRODUCTS.UNLOCK_MATCH:
                VerifyDirectPurchaseWithPincode(_pincode);
                break;
        }
    }

    /// <summary>
    /// Asks the server to send the PIN SMS again for contract_id; both routes end in
    /// OnResentSMSResponse.
    /// </summary>
    public void InitiateResendPinCode()
    {
        switch (PaymentModule.CurrentProduct)
        {
            case PaymentModule.PRODUCTS.VIP_SUBSCRIPTION:
                ResendSubscriptionPinCode();
                break;
            case PaymentModule.PRODUCTS.UNLOCK_MATCH:
                ResendDirectPinCode();
                break;
        }
    }

    /// <summary>
    /// Returns the dialing area code of the last Operators entry whose MCC equals
    /// country_operator_code, or an empty string when none matches; all entries of one country
    /// share it.
    /// </summary>
    private string getCountryAreaCode()
    {
        string _countryAreaCode = string.Empty;
        foreach (Operator op in Operators)
        {
            if(op.MCC == country_operator_code)
                _countryAreaCode = op.areaCode;
        }

        return _countryAreaCode;
    }

    /// <summary>
    /// Static and independent of instance state: reads the device MCC again and returns the
    /// two-letter code of the last matching entry, or null when none matches.
    /// </summary>
    public static string GetCountryIso()
    {
        string _countryIso = null;
        string actual_mcc = DeviceUtils.GetCountryCode();
        foreach (var op in Operators)
        {
            
            if(op.MCC == actual_mcc)
                _countryIso = op.countryShort;
        }

        return _countryIso;
    }
    
    /// <summary>
    /// Reverse lookup from a two-letter code to its dialing area code, returning an empty string
    /// for unknown codes.
    /// </summary>
    public static string GetCountryAreaCode(string countryIso)
    {
        string _countryAreaCode = string.Empty;
        foreach (var op in Operators)
        {   
            if(op.countryShort == countryIso)
                _countryAreaCode = op.areaCode;
        }

        return _countryAreaCode;
    }

    /// <summary>
    /// Shows only the PIN entry panel; no request is sent here.
    /// </summary>
    public void cancelSubscription()
    {
        current_screen = enter_pin;
        current_screen.SetActive(true);
    }

    #region Tpay + WebServices

    /// <summary>
    /// Asks the billing service for its supported operators; the reply decides whether
    /// operatorAvailable reports true for this device.
    /// </summary>
    internal static void verifyOperator()
    {
        HTTPRequest req = new HTTPRequest(new Uri(Main.Settings.apis["tpay_avalaible_operators"]), HTTPMethods.Post, OnDirectAvailableOperatorsResponse);

        var table = new Dictionary<object, object>();

        req.AddHeader("Content-Type", "application/json");

        table.Add("username", "YOUR_TPAY_USERNAME");
        
        // The signature is computed before its own key is added, so it covers only the username
        // value.
        string signature = CalculateSignature(table);

        table.Add("signature", signature);

        var json = JsonMapper.ToJson(table);

        // ASCII encoding keeps the body byte-for-byte equal to the JSON only for ASCII text; other
        // characters become question marks.
        req.RawData = Encoding.ASCII.GetBytes(json);

        // Send our request. The processing will be made in the delegate function
        req.Send();
    }


    /// <summary>
    /// Static callback for verifyOperator; a failed response only logs the message and raises
    /// nothing.
    /// </summary>
    static void OnDirectAvailableOperatorsResponse(HTTPRequest originalRequest, HTTPResponse response)
    {
        API.Log(response.DataAsText);

        if (response.IsSuccess)
        {
            var countryCode = DeviceUtils.GetCountryCode();
            var networkCode = DeviceUtils.GetNetworkOperator();

            // Joins the two device codes in the same form the list uses, for example "424" and
            // "03" give "42403".
            var actual_operator_code = countryCode + networkCode;
            bool mobilePaySupported = false;

            // The body is read as a map from result name to operator list, and only the
            // GetMobileOperatorsResult key is used.
            Dictionary<string, List<tpayOperator>> res = JsonMapper.ToObject<Dictionary<string , List<tpayOperator>>>(response.DataAsText);
            if (res.ContainsKey("GetMobileOperatorsResult"))
                TpayOperators = res["GetMobileOperatorsResult"];
            
            foreach (var op in TpayOperators)
            {
                if (op.operatorCode == actual_operator_code)
                    mobilePaySupported = true;
            }

            // Raised once after the whole list is scanned, with true if any entry matched.
            if (operatorAvailable != null)
                operatorAvailable(mobilePaySupported);
        }
        else
        {
            Debug.Log(response.Message);
        }
    }

    /// <summary>
    /// Looks up this user's contracts with status "2", which the status table in
    /// onVerifySubscriptionStatusForCustomerResult names Active; it runs when a new subscription is
    /// refused as already present.
    /// </summary>
    void importActiveSubscription()
    {
        var paymentInitRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "GetSubscriptionContracts"), HTTPMethods.Post, onImportSubscriptionResult);

        var parameters = new Dictionary<object, object>();

        paymentInitRequest.AddHeader("Content-Type", "application/json");

        parameters.Add("customerAccountId", Main.AppUser._id);
        parameters.Add("status", "2");

        string signature = CalculateSignature(parameters);

        parameters.Add("signature", signature);

        var jsonTable = JsonMapper.ToJson(parameters);

        paymentInitRequest.RawData = Encoding.ASCII.GetBytes(jsonTable);

        paymentInitRequest.Send();
    }

    /// <summary>
    /// Second lookup with status "5", named Canceled in that table, tried only when the active
    /// lookup returned no contracts.
    /// </summary>
    void importCanceledSubscription()
    {
        var paymentInitRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "GetSubscriptionContracts"), HTTPMethods.Post, onImportSubscriptionResult);

        var parameters = new Dictionary<object, object>();

        paymentInitRequest.AddHeader("Content-Type", "application/json");

        parameters.Add("customerAccountId", Main.AppUser._id);
        parameters.Add("status", "5");

        string signature = CalculateSignature(parameters);

        parameters.Add("signature", signature);

        var jsonTable = JsonMapper.ToJson(parameters);

        paymentInitRequest.RawData = Encoding.ASCII.GetBytes(jsonTable);

        paymentInitRequest.Send();
    }

    /// <summary>
    /// Shared callback of both lookups: on contracts it rebuilds Main.AppUser.subscription from the
    /// newest one, saves it to the user record and shows the success or failure panel; on an empty
    /// list it tries the canceled lookup once before reporting failure.
    /// </summary>
    void onImportSubscriptionResult(HTTPRequest originalRequest, HTTPResponse response)
    {
        API.Log(response.DataAsText);

        if (response.IsSuccess)
        {
            JsonData data = JsonMapper.ToObject(response.DataAsText);
            // data.Count is the number of contracts in the returned array.
            if (data.Count > 0)
            {
                JsonData subscription = null;
                DateTime nPayDate = new DateTime();
                nPayDate = new DateTime();

                // Keeps the contract with the latest lastPaymentDate; comparisons start from the
                // default DateTime, so a later date always wins and ties keep the earlier
                // contract.
                foreach (JsonData contract in data)
                {
                    DateTime _nPayDate = Convert.ToDateTime(contract["lastPaymentDate"].ToString());
                    if (nPayDate < _nPayDate)
                    {
                        nPayDate = _nPayDate;
                        subscription = contract;
                    }
                }

                Debug.Log(subscription.ToJson());

                // A fresh Subscription replaces any stored one, starting as Active and paid before
                // the payment dates decide the final state.
                Main.AppUser.subscription = new Subscription();
                Main.AppUser.subscription.receiptid = subscription["subscriptionContractId"].ToString();
                Main.AppUser.subscription.provider = "Tpay";
                Main.AppUser.subscription.stateVerbose = "Active";
                Main.AppUser.customerType = "paid";
                Main.AppUser.subscription.state = 1;
                
                // With a next payment date the contract is still renewing, so that date becomes
                // the end and the state stays Active.
                if (subscription["nextPaymentDate"] != null)
                {
                    Main.AppUser.subscription.end = Convert.ToDateTime(subscription["nextPaymentDate"].ToString());
                }
                else
                {
                    // Without one, access lasts seven days after the last payment: paid three days
                    // before server_time gives an end four days ahead, so it is Canceled but still
                    // paid with state 1; paid ten days before gives Expired, free and state 2.
                    Main.AppUser.subscription.end = Convert.ToDateTime(subscription["lastPaymentDate"].ToString()).AddDays(7);
                    if (Main.AppUser.subscription.end > Main.AppUser.server_time)
                    {
                        Debug.Log(Main.AppUser.subscription.end);
                        Debug.Log(Main.AppUser.server_time);
                        Debug.Log(Main.AppUser.subscription.end > Main.AppUser.server_time);
                        Main.AppUser.subscription.stateVerbose = "Canceled";
                        Main.AppUser.customerType = "paid";
                        Main.AppUser.subscription.state = 1;
                    }
                    else
                    {
                        Debug.Log(Main.AppUser.subscription.end);
                        Debug.Log(Main.AppUser.server_time);
                        Debug.Log(Main.AppUser.subscription.end > Main.AppUser.server_time);
                        Main.AppUser.subscription.stateVerbose = "Expired";
                        Main.AppUser.customerType = "free";
                        Main.AppUser.subscription.state = 2;
                    }
                }

                Hashtable _table = new Hashtable();
                _table.Add("subscription", Main.AppUser.subscription);

                // Saves the rebuilt subscription to the user resource; the callback only logs, so
                // the panels below do not wait for the save.
                BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id,
                                      _table, (req, res) => {Debug.Log("Subscription data saved: " + res.DataAsText);});

                string termText;
                // State 1 covers both Active and Canceled-but-unexpired, and either shows the
                // success panel.
                if (Main.AppUser.subscription.state == 1)
                {
                    InformationLoader.showSuccess(string.Empty, true, 1);
                    if (current_screen != null)
                        current_screen.SetActive(false);
                    current_screen = successful;
                    current_screen.SetActive(true);
                }
                else
                {
                    termText = LocalizationManager.GetTermTranslation("_loader_info_subscription_expired", true, 59, true);
                    string _info = string.Format(termText.Replace("\\n", "\n"));
                    InformationLoader.stopProcess(_info, true, 5);
                    current_screen = unsuccessful;
                    current_screen.SetActive(true);
                }

                // Marks the purchase as Imported with the contract id for both outcomes above.
                PaymentModule.currentPurchase.SetStatus("Imported", subscription["subscriptionContractId"].ToString(),
                                                        "Previous active subscription was re-imported form TPAY.");
            }
            else if (HasCheckedCanceled == 0)
            {
                // First empty result: remember that the canceled lookup was tried, so a second
                // empty result ends the flow.
                HasCheckedCanceled = 1;
                importCanceledSubscription();
            }
            else
            {
                // Resetting to 0 lets a later purchase attempt run both lookups again.
                HasCheckedCanceled = 0;
                InformationLoader.stopProcess(string.Empty, true, 1);
                PaymentModule.currentPurchase.SetStatus("Failed", null,
                                                        "User was informed that there was an active subscription but none could be foud.");
                current_screen = unsuccessful;
                current_screen.SetActive(true);
            }
        }
        else
        {
            // HTTP failure of either lookup ends the flow as a connection failure, without trying
            // the other lookup.
            InformationLoader.stopProcess(string.Empty, true, 1);
            PaymentModule.currentPurchase.SetStatus("Failed", null,
                "Connection error to TPAY servers");
            current_screen = unsuccessful;
            current_screen.SetActive(true);
        }
    }

    /// <summary>
    /// Static request asking the service to cancel the contract stored in
    /// Main.AppUser.subscription.receiptid; success is reported through onSubscriptionCanceled.
    /// </summary>
    internal static void cancelSubscriptionStatusForCustomer()
    {
        API.Log("Initialize cancel request to TPay Server");
        HTTPRequest req = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "CancelSubscriptionContractRequest"),
                                          HTTPMethods.Post, onCancelSubscriptionForCustomerResult);

        var table = new Dictionary<object, object>();

        req.AddHeader("Content-Type", "application/json");

        table.Add("subscriptionContractId", Main.AppUser.subscription.receiptid);

        string signature = CalculateSignature(table);

        table.Add("signature", signature);

        var jsonTable = JsonMapper.ToJson(table);

        req.RawData = Encoding.ASCII.GetBytes(jsonTable);

        req.Send();
    }

    /// <summary>
    /// Only success is handled; the parsed body is not inspected, so any successful HTTP response
    /// counts as canceled.
    /// </summary>
    static void onCancelSubscriptionForCustomerResult(HTTPRequest originalRequest, HTTPResponse response)
    {
        API.Log(response.DataAsText);

        if (response.IsSuccess)
        {
            JsonData data = JsonMapper.ToObject(response.DataAsText);

            if (onSubscriptionCanceled != null)
                onSubscriptionCanceled(true);
        }
    }

    /// <summary>
    /// Static request for the stored contract of the current user; the callback turns the returned
    /// status into the code passed to userSubscriptionStatus.
    /// </summary>
    internal static void verifySubscriptionStatusForCustomer()
    {
        var req = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "GetSubscriptionContracts"), HTTPMethods.Post, onVerifySubscriptionStatusForCustomerResult);

        var table = new Dictionary<object, object>();

        req.AddHeader("Content-Type", "application/json");

        table.Add("subscriptionContractId", Main.AppUser.subscription.receiptid);
        table.Add("customerAccountId", Main.AppUser._id);
        
        string signature = CalculateSignature(table);

        table.Add("signature", signature);

        var jsonTable = JsonMapper.ToJson(table);

        req.RawData = Encoding.ASCII.GetBytes(jsonTable);

        req.Send();
    }

     /// <summary>
     /// Reads the first returned contract; the date passed on starts as the current UTC time and is
     /// replaced when the contract gives a payment date.
     /// </summary>
     static void onVerifySubscriptionStatusForCustomerResult(HTTPRequest originalRequest, HTTPResponse response)
    {
        if (response.IsSuccess)
        {
            API.Log(response.DataAsText);

            string current_state = "Undefined";
            DateTime nextPaymentDate = DateTime.UtcNow;
            
            int _o_State = 0;

            // Maps numeric status text to names; an unlisted status would throw on the lookup
            // below.
            Dictionary<string, string> replacements = new Dictionary<string, string>
                                                          {
                                                              { "0", "Undefined"},
                                                              { "1", "New" },
                                                              { "2", "Active" },
                                                              { "3", "Suspended" },
                                                              { "4", "Expired" },
                                                              { "5", "Canceled" },
                                                              { "6", "Purged" },
                                                          };

            JsonData _res = JsonMapper.ToObject(response.DataAsText);
            // An empty array, or a first element without status, skips all this and reports 0 with
            // the current time.
            if (_res.Count > 0 && _res[0].Keys.Contains("status"))
            {
                current_state = replacements[_res[0]["status"].ToString()];

                if (_res[0]["nextPaymentDate"] != null) nextPaymentDate = Convert.ToDateTime(_res[0]["nextPaymentDate"].ToString());
                
                // Status 2 counts as paid; other values but 5 count as not paid.
                if ((int)_res[0]["status"] == 2)
                {
                    _o_State = 1;
                }
                else if ((int) _res[0]["status"] == 5)
                {
                    // A canceled contract stays usable until seven days after the last payment,
                    // and that end date replaces the next payment date passed on, so with a
                    // payment two days before server_time it reports 1 with an end five days
                    // ahead.
                    DateTime end = Convert.ToDateTime(_res[0]["lastPaymentDate"].ToString()).AddDays(7);
                    if (end > Main.AppUser.server_time)
                    {
                        Main.AppUser.subscription.stateVerbose = "Canceled";
                        _o_State = 1;
                    }
                    else
                    {
                        Main.AppUser.subscription.stateVerbose = "Expired";
                        _o_State = 2;
                    }

                    nextPaymentDate = end;
                }  
                else 
                    _o_State = 2;
                
                    
            }

            // Raised once per successful response, whatever the status.
            if (userSubscriptionStatus != null)
                userSubscriptionStatus(_o_State, nextPaymentDate);
        }
        else
        {
            // -1 marks a failed request; it passes local time, not UTC.
            if (userSubscriptionStatus != null)
                userSubscriptionStatus(-1, DateTime.Now);
        }
    }

    /// <summary>
    /// Static request to purge a contract by numeric id; the result is only logged.
    /// </summary>
    public static void purgeSubscription(int _cid)
    {
        Debug.Log(" -- Purging subscription: " + _cid); 
        var req = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "PurgeSubscriptionContractRequest"), HTTPMethods.Post, onPurgeSubscriptionForCustomerResult);

        var table = new Dictionary<object, object>();

        req.AddHeader("Content-Type", "application/json");
        
        
        // The id is an int here, so the signature uses its decimal text.
        table.Add("subscriptionContractId", _cid);
        
        
        string signature = CalculateSignature(table);

        table.Add("signature", signature);

        var jsonTable = JsonMapper.ToJson(table);
        req.RawData = Encoding.ASCII.GetBytes(jsonTable);

        req.Send();
    }

    static void onPurgeSubscriptionForCustomerResult(HTTPRequest originalRequest, HTTPResponse response)
    {
        API.Log(response.DataAsText);
    }

    
    //Direct Payment Billing product purchase
    void InitializeDirectPurchase()
    {
        // Starts a one-off charge for unlocking PaymentModule.currentMatch on the user's number;
        // OnDirectBillingResponse reads the transaction id needed for the PIN step.
        var paymentInitRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_direct_billing"] + "InitializeDirectPaymentTransaction"), HTTPMethods.Post, OnDirectBillingResponse);

        var parameters = new Dictionary<object, object>();

        paymentInitRequest.AddHeader("Content-Type", "application/json");

        parameters.Add("productCatalogName", "UnlockMatch");
        parameters.Add("productId", "com.evmevik.unlockmatch");
       parameters.Add("msisdn", _msisdn);

        // Operator code sent is the country code followed by the network code, as in the
        // availability check.
        parameters.Add("operatorCode", country_operator_code + operatorCode);

        parameters.Add("orderInfo", PaymentModule.currentMatch);

        // Signed over the five parameter values in the order they were added.
        string signature = CalculateSignature(parameters);

        // A second dictionary puts signature first and then copies the parameters, so the JSON
        // carries the signature key ahead of the signed fields without changing what was signed.
        var table = new Dictionary<object, object>();
        table.Add("signature", signature);

        foreach (var item in parameters)
        {
            table.Add(item.Key, item.Value);
        }

        var json = JsonMapper.ToJson(table);

        paymentInitRequest.RawData = Encoding.ASCII.GetBytes(json);

        // Send our request. The processing will be made in the delegate function
        paymentInitRequest.Send();
    }

    /// <summary>
    /// Status code 10 is taken as a started transaction; any other code fails the purchase with the
    /// server's errorMessage and closes the flow.
    /// </summary>
    void OnDirectBillingResponse(HTTPRequest req, HTTPResponse res)
    {
        Debug.Log(res.DataAsText);
        JsonData response = JsonMapper.ToObject(res.DataAsText);
        
        //Successfull Transaction
        if ((int) response["operationStatusCode"] == 10)
        {
            InformationLoader.showSuccess(string.Empty, true, 1);
            
            // The transaction id goes into contract_id, which VerifyDirectPurchaseWithPincode and
            // ResendDirectPinCode send.
            contract_id = response["transactionId"].ToString();
            current_screen = enter_pin;
            current_screen.SetActive(true);
            
            PaymentModule.currentPurchase.SetStatus("Pending", contract_id, "Pending Pin Code verification");
        }
        else 
        {
            InformationLoader.stopProcess(string.Empty, true, 1);
            //Failed Transaction
            PaymentModule.currentPurchase.SetStatus("Failed", null, response["errorMessage"].ToString());
            // Raises payment_canceled and hides current_screen, which must still be a panel here.
            paymentCanceled();
        }
    }

    /// <summary>
    /// Sends the PIN for the pending direct transaction in contract_id; OnVerifyDirectPurchase
    /// handles the reply.
    /// </summary>
    public void VerifyDirectPurchaseWithPincode(string _pincode)
    {
        var paymentVerificationRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_direct_billing"] + "ConfirmDirectPaymentTransaction"), 
                                                         HTTPMethods.Post, 
                                                         OnVerifyDirectPurchase);

        var parameters = new Dictionary<object, object>();

        paymentVerificationRequest.AddHeader("Content-Type", "application/json");

        // Both values are signed in this order, then copied after the signature into the body.
        parameters.Add("transactionId", contract_id);
        parameters.Add("pinCode", _pincode);

        string signature = CalculateSignature(parameters);

        var table = new Dictionary<object, object>();
        table.Add("signature", signature);

        foreach (var item in parameters)
        {
            table.Add(item.Key, item.Value);
        }

        var json = JsonMapper.ToJson(table);

         paymentVerificationRequest.RawData = Encoding.ASCII.GetBytes(json);
         paymentVerificationRequest.Send();
    }

    /// <summary>
    /// Status code 0 means the PIN was accepted and the match unlocked; any other code keeps the
    /// PIN panel open with the invalid-PIN notice so the user can retry or resend.
    /// </summary>
    void OnVerifyDirectPurchase(HTTPRequest req, HTTPResponse res)
    {
        Debug.Log(res.DataAsText);
        JsonData response = JsonMapper.ToObject(res.DataAsText);
        
        //Successfull Transaction
        if ((int) response["operationStatusCode"] == 0)
        {
            MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("_match_unlocked", true, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);
            
            current_screen.SetActive(false);
            current_screen = successful_match;
            current_screen.SetActive(true);

            // Records the charge as amount and currency from the reply in the status text, keeping
            // the receipt id already stored on the purchase.
            PaymentModule.currentPurchase.SetStatus("Completed", PaymentModule.currentPurchase.receiptid, "Purchase completed. Amount charged " + response["amountCharged"].ToString() + " " + response["currencyCode"].ToString());
        }
        else
        {
            MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("_error_invalid_pin", true, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);
            invalid_pin.SetActive(true);
            pin_resend_success.SetActive(false);
        }
    }

    /// <summary>
    /// Asks for the direct-billing PIN SMS again for the transaction in contract_id.
    /// </summary>
    void ResendDirectPinCode()
    {
        var paymentInitRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_direct_billing"] + "ResendVerificationPin"), HTTPMethods.Post, OnResentSMSResponse);

        var parameters = new Dictionary<object, object>();

        paymentInitRequest.AddHeader("Content-Type", "application/json");

        parameters.Add("transactionId", contract_id);

        string signature = CalculateSignature(parameters);

        var table = new Dictionary<object, object>();
        table.Add("signature", signature);

        foreach (var item in parameters)
        {
            table.Add(item.Key, item.Value);
        }

        var json = JsonMapper.ToJson(table);

        paymentInitRequest.RawData = Encoding.ASCII.GetBytes(json);

        // Send our request. The processing will be made in the delegate function
        paymentInitRequest.Send();
    }

    /// <summary>
    /// Closes the success panel and hides the three notice objects before raising payment_success,
    /// so a later flow starts without stale notices.
    /// </summary>
    public void MobilePaymentCompleted()
    {
        current_screen.SetActive(false);

        invalid_pin.SetActive(false);
        phoneErrorObject.SetActive(false);
        pin_resend_success.SetActive(false);
        current_screen = null;
        if (payment_success != null)
            payment_success();
    }

    /// <summary>
    /// Creates a subscription contract for the current user and number; OnInitSubResponse stores
    /// the returned contract id and opens the PIN step.
    /// </summary>
    void InitializeSubscription()
    {
        var paymentInitRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "AddSubscriptionContractRequest"), HTTPMethods.Post, OnInitSubResponse);

        paymentInitRequest.AddHeader("Content-Type", "application/json");

        // Start and end dates share this format; the end is one year after now and
        // autoRenewContract is true.
        string date_formated = DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ssZ");

        var parameters = new Dictionary<object, object>();
        parameters.Add("customerAccountNumber", Main.AppUser._id);
        parameters.Add("msisdn", _msisdn);
        parameters.Add("operatorCode", country_operator_code + operatorCode);
       
        parameters.Add("subscriptionPlanId", 30137);
        parameters.Add("initialPaymentproductId", "com.evmevik.weekly");
        parameters.Add("initialPaymentDate", date_formated);
        // No payment is taken when the contract is created; both run-now flags are false and the
        // contract is only confirmed by the PIN step.
        parameters.Add("executeInitialPaymentNow", false);
        parameters.Add("recurringPaymentproductId", "com.evmevik.weekly");
        parameters.Add("productCatalogName", "WeekSubscriptionCatalog");
        parameters.Add("executeRecurringPaymentNow", false);
        parameters.Add("contractStartDate", date_formated);
        parameters.Add("contractEndDate", DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-dd hh:mm:ssZ"));
        parameters.Add("autoRenewContract", true);
        parameters.Add("language", 2);
        parameters.Add("sendVerificationSMS", true);

        // Every parameter value, including the two booleans, goes into the signature, which is why
        // CalculateSignature lowercases True and False.
        string signature = CalculateSignature(parameters);

        var table = new Dictionary<object, object>();

        table.Add("signature", signature);

        foreach (var item in parameters)
        {
            table.Add(item.Key, item.Value);
        }

        var json = JsonMapper.ToJson(table);

        paymentInitRequest.RawData = Encoding.ASCII.GetBytes(json);

        // Send our request. The processing will be made in the delegate function
        paymentInitRequest.Send();
    }

    /// <summary>
    /// Confirms the pending subscription contract with the PIN; here the signature is added to the
    /// same dictionary after the values it covers, so it is last in the JSON.
    /// </summary>
    private void VerifySubscriptionPurchaseWithPincode(string _pincode)
    {
        var paymentVerificationRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "VerifySubscriptionContract"),
                                                         HTTPMethods.Post,
                                                         OnVerifySubscriptionResponse);

        var parameters = new Dictionary<object, object>();

        paymentVerificationRequest.AddHeader("Content-Type", "application/json");

        parameters.Add("subscriptionContractId", contract_id); 
        parameters.Add("pinCode", _pincode);

       string signature = CalculateSignature(parameters);

       parameters.Add("signature", signature);

        var json = JsonMapper.ToJson(parameters);

       paymentVerificationRequest.RawData = Encoding.ASCII.GetBytes(json);
       
       paymentVerificationRequest.Send();

    }

    /// <summary>
    /// Asks for the subscription verification SMS again for the contract in contract_id.
    /// </summary>
    public void ResendSubscriptionPinCode()
    {
        var paymentInitRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_subscriptions"] + "SendSubscriptionContractVerificationSMS"), HTTPMethods.Post, OnResentSMSResponse);

        var parameters = new Dictionary<object, object>();

        paymentInitRequest.AddHeader("Content-Type", "application/json");

        parameters.Add("subscriptionContractId", contract_id);

        string signature = CalculateSignature(parameters);

        var table = new Dictionary<object, object>();
        table.Add("signature", signature);

        foreach (var item in parameters)
        {
            table.Add(item.Key, item.Value);
        }

        var json = JsonMapper.ToJson(table);

        paymentInitRequest.RawData = Encoding.ASCII.GetBytes(json);

        // Send our request. The processing will be made in the delegate function
        paymentInitRequest.Send();
    }

    /// <summary>
    /// Status code 0 opens the PIN step; an error message mentioning that something already exists
    /// switches to importing the existing contract; other errors and HTTP failures show the
    /// unsuccessful panel.
    /// </summary>
    void OnInitSubResponse(HTTPRequest req, HTTPResponse res)
    {
        Debug.Log(res.DataAsText);
        if (res.IsSuccess)
        {
            JsonData response = JsonMapper.ToObject(res.DataAsText);

            //Successfull Transaction
            if ((int) response["operationStatusCode"] == 0)
            {
                InformationLoader.showSuccess(string.Empty, true, 1);
                // The new contract id is kept in contract_id for the verify and resend calls that
                // follow.
                contract_id = response["subscriptionContractId"].ToString();
                current_screen = enter_pin;
                current_screen.SetActive(true);

                PaymentModule.currentPurchase.SetStatus("Pending", contract_id, "Pending Pin Code verification");
            }
            else
            {
                Debug.Log("Failed Subscription process");
                // The word must appear after the first character of errorMessage; a message
                // without it falls through to the failure branch.
                if (response["errorMessage"].ToString().IndexOf("already") > 0)
                {
                    InformationLoader.showProcess("Retrieving already active subscription");
                    // The import flow takes over the loader, purchase status and final panel from
                    // here.
                    importActiveSubscription();
                }
                else
                {
                    InformationLoader.stopProcess(string.Empty, true, 1);
                    PaymentModule.currentPurchase.SetStatus("Failed", null, response["errorMessage"].ToString());
                    current_screen = unsuccessful;
                    current_screen.SetActive(true);
                }
            }
        }
        else
        {
            Debug.Log("Failed Subscription process");
            InformationLoader.stopProcess(string.Empty, true, 1);
            //Failed Transaction
            PaymentModule.currentPurchase.SetStatus("Failed", null, "Connection error to Tpay");
            current_screen = unsuccessful;
            current_screen.SetActive(true);
        }
    }

    /// <summary>
    /// Status code 0 confirms the contract: the user is marked paid with an Active Tpay
    /// subscription, the record is saved, the success panel is shown and a welcome SMS is sent.
    /// </summary>
    void OnVerifySubscriptionResponse(HTTPRequest req, HTTPResponse res)
    {
        Debug.Log(res.DataAsText);
        JsonData response = JsonMapper.ToObject(res.DataAsText);

        //Successfull Transaction
        if ((int) response["operationStatusCode"] == 0)
        {
            Main.AppUser.subscription = new Subscription();
            Main.AppUser.subscription.receiptid = contract_id;
            Main.AppUser.subscription.provider = "Tpay";
            Main.AppUser.subscription.stateVerbose = "Active";
            Main.AppUser.subscription.state = 1;
            // The local end is seven days from now; verifySubscriptionStatusForCustomer and the
            // import path later read real dates from the server.
            Main.AppUser.subscription.end = DateTime.UtcNow.AddDays(7);
            Main.AppUser.customerType = "paid";

            Hashtable _table = new Hashtable();
            _table.Add("subscription", Main.AppUser.subscription);

            // Saves only the subscription field of the user resource; the reply is logged and not
            // awaited.
            BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id,
                                  _table, (putRequest, putResponse) => {Debug.Log("Subscription data saved: " + putResponse.DataAsText);});

            current_screen.SetActive(false);
            current_screen = successful;
            current_screen.SetActive(true);

            PaymentModule.currentPurchase.SetStatus("Completed", PaymentModule.currentPurchase.receiptid, "Purchase completed.");

            // Sent after the success panel is shown; its result is only logged, so a failed SMS
            // does not affect the purchase.
            SendFreeMTMessage();
        }
        else
        {
            MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("_error_invalid_pin", true, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);
            invalid_pin.SetActive(true);
            pin_resend_success.SetActive(false);
        }
    }

    /// <summary>
    /// Shared by both resend calls; the success notice appears whatever the response says.
    /// </summary>
    void OnResentSMSResponse(HTTPRequest req, HTTPResponse res)
    {
        API.Log(res.DataAsText);

        pin_resend_success.SetActive(true);
        // Runs on this component, so disabling it before three seconds pass leaves the notice
        // showing.
        StartCoroutine(hidePinSuccess());
    }

    IEnumerator hidePinSuccess()
    {
        yield return new WaitForSeconds(3);
        pin_resend_success.SetActive(false);
    }

    /// <summary>
    /// Sends a free text message with the localized welcome term to the number and operator used
    /// for the purchase.
    /// </summary>
    void SendFreeMTMessage()
    {
        var paymentVerificationRequest = new HTTPRequest(new Uri(Main.Settings.apis["tpay_direct_billing"] + "SendFreeMTMessage"),
                                                         HTTPMethods.Post,
                                                         OnSendFreeMtResponse);

        var parameters = new Dictionary<object, object>();

        paymentVerificationRequest.AddHeader("Content-Type", "application/json");

        parameters.Add("messageBody", LocalizationManager.GetTermTranslation("_mobile_sms_welcome_message", true, 0, false));
        parameters.Add("msisdn", _msisdn);
        parameters.Add("operatorCode", country_operator_code + operatorCode);

        string signature = CalculateSignature(parameters);

        var table = new Dictionary<object, object>();
        table.Add("signature", signature);

        foreach (var item in parameters)
        {
            table.Add(item.Key, item.Value);
        }

        var json = JsonMapper.ToJson(table);

        paymentVerificationRequest.RawData = Encoding.ASCII.GetBytes(json);
        paymentVerificationRequest.Send();
    }

    /// <summary>
    /// Logging only; nothing depends on the outcome.
    /// </summary>
    void OnSendFreeMtResponse(HTTPRequest originalRequest, HTTPResponse response)
    {
        API.Log(response.DataAsText);
    }
    #endregion

    #region Calculations

    /// <summary>
    /// Builds the signature sent with every request: the public key, a colon, then the lowercase
    /// hex HMAC-SHA256 of all table values joined without separators, keyed with the private key.
    /// </summary>
    static string CalculateSignature(Dictionary<object, object> table)
    {
        // The public key is sent in clear as the prefix so the server can tell which private key
        // to check with.
        string input = publickey + ":";
        string output = string.Empty;

        // Values are joined in the order the dictionary enumerates them, and keys are not
        // included, so callers must sign before adding signature to the same table.
        foreach (var item in table.Values)
        {
            // Booleans print as True and False in C#; lowercasing makes them true and false,
            // matching how they appear in the JSON, so {"a", true, 2} is signed as "atrue2".
            if (item.ToString() == "True" || item.ToString() == "False")
            {
                output += item.ToString().ToLower();
            }
            else
            {
                output += item.ToString();
            }
        }

        // Both the key and the joined text are encoded as UTF-8 before hashing.
        HMACSHA256 crypto = new HMACSHA256(new UTF8Encoding().GetBytes(privatekey));
        
        // BitConverter gives dash-separated uppercase pairs; removing the dashes and lowercasing
        // leaves 64 hex characters for the 32-byte hash.
        input += BitConverter.ToString(crypto.ComputeHash(new UTF8Encoding().GetBytes(output))).Replace("-", string.Empty).ToLower();
        

        return input;
    }


    #endregion
}
