/*
 * Drives the settings screen. It restores saved switches when the view opens, and its public
 * methods answer buttons and toggles for language, screen sleep, push notification choices, name,
 * password and the Facebook link, or open a web page, the tutorial, subscription info or the admin
 * panel. Account edits go out as PUT requests to the users endpoint for the current user id, and
 * the replies come back to matching callbacks that show a message. Push choices live in
 * Main.AppUser.pushSettings, keyed by toggle GameObject name, and are sent only when the
 * notification panel closes. The Facebook flow keeps the id in social_id while its request is out
 * and commits it only on a 200 reply.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using I2.Loc;
using LitJson;

using BestHTTP;

using Facebook.Unity;

public class SettingsCtrl : View
{

    public UIGrid grid;
    public UIScrollView infoScroll;
    /// <summary>
    /// Notification panel that iTween slides on its local y between -460, where it is parked, and
    /// -33, where it is shown.
    /// </summary>
    public GameObject nots;
    /// <summary>
    /// Master notification toggle. Its GameObject name is its pushSettings key, and onValueChange
    /// treats the name "all" as the one that drives every toggle in notToggles.
    /// </summary>
    public UIToggle allNot;
    /// <summary>
    /// Per-topic toggles; each GameObject name is also its key in pushSettings.
    /// </summary>
    public List<UIToggle> notToggles = new List<UIToggle>();
    public GameObject nameAsk;
    public GameObject passAsk;
    /// <summary>
    /// Selection marks for the language rows: index 0 for en, 1 for ar and 2 for fr. openLine
    /// leaves exactly one of them visible.
    /// </summary>
    public GameObject[] lines = new GameObject[3];
    /// <summary>
    /// Shown while the screen is kept awake, that is while the "sleep" pref is "never".
    /// </summary>
    public GameObject stop;
    
    /// <summary>
    /// The web view opened last, or null. OpenWebView sets it, and it is cleared when that view
    /// closes or the app goes to the background.
    /// </summary>
    private UniWebView _webView = null;
    public GameObject UniWebPrefab;
    /// <summary>
    /// Facebook id held between sending the link request and OnConnectCallback, which copies it to
    /// Main.AppUser only on success.
    /// </summary>
    string social_id;

    public GameObject subscriptionTermsPopup;

    public LinkDeviceController LinkDevice;

    /// <summary>
    /// Runs on each entry to the view, with hasLoaded false while it works. It parks the
    /// notification panel off screen almost at once, scrolls the info list to the top, copies saved
    /// push choices onto the toggles by GameObject name and marks the current language row. If
    /// pushSettings is null, the toggles keep the values they already had.
    /// </summary>
    public void onTransitionInStart(viewData _viewData = null)
    {
        hasLoaded = false;
        iTween.MoveTo( nots , 
            iTween.Hash("y", -460,
            "time", 0.01f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutCirc));
        infoScroll.ResetPosition();
        if(Main.AppUser.pushSettings != null)
        {
            allNot.value = Main.AppUser.pushSettings[ allNot.gameObject.name];
            foreach (var not in notToggles)
            {
                not.value = Main.AppUser.pushSettings[not.gameObject.name];
            }
        }
        toggleStringLang(LocalizationManager.CurrentLanguageCode);
        hasLoaded = true;
    }

    /// <summary>
    /// Applies the saved sleep choice. "never" keeps the screen on and shows the stop marker; any
    /// other stored value hides the marker and uses the system timeout. With no key at all, the
    /// system timeout is used and the marker is left as it is.
    /// </summary>
    void Start()
    {
        if (PlayerPrefs.HasKey("sleep"))
        {
            if (PlayerPrefs.GetString("sleep") == "never")
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                NGUITools.SetActive(stop, true);
            }
            else
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                NGUITools.SetActive(stop, false);
            }
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public void OnGetPlayerCallback(HTTPRequest req, HTTPResponse res)
    {
        // Only 200 and 304 count as success; any other status shows the reply body as a message
        // and stops.
        if(res.StatusCode != 200 && res.StatusCode != 304)
        {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0);
            return;
        }

        JsonData playerJson = JsonMapper.ToObject(res.DataAsText);
    }

    /// <summary>
    /// Opens the help desk in the web view with the language code in the path. "en" becomes "en-us"
    /// and any other code is used as is, so "ar" opens the ar page. It also logs a support screen
    /// view.
    /// </summary>
    public void OpenHelpDesk()
    {
        OpenWebView ( string.Format("https://helpdesk.example/hc/{0}?mobile_site=true", LocalizationManager.CurrentLanguageCode == "en" ? "en-us" : LocalizationManager.CurrentLanguageCode));
        ReportingModule.LogEvent( "VIEW_", new Dictionary<string, string>() { { "Screen Name" , "Support" } });
    }

    /// <summary>
    /// Maps the tapped row's GameObject name to a language, marks that row and makes it the current
    /// language. A name other than en, ar or fr changes nothing.
    /// </summary>
    public void toggleLang( GameObject lang  )
    {
        switch(lang.name)
        {
            case"en":
            openLine(0);
                LocalizationManager.CurrentLanguageCode = "en";
                break;
            case"ar":
                openLine(1);
                LocalizationManager.CurrentLanguageCode = "ar";
                break;
            case"fr":
                openLine(2);
                LocalizationManager.CurrentLanguageCode = "fr";
                break;
        }
    }

    /// <summary>
    /// Marks the row for a language code without changing the language; onTransitionInStart uses
    /// it. An unknown code leaves the rows as they are.
    /// </summary>
    public void toggleStringLang(string lang)
    {
        switch (lang)
        {
            case "en":
                openLine(0);
                break;
            case "ar":
                openLine(1);
                break;
            case "fr":
                openLine(2);
                break;
        }
    }

    /// <summary>
    /// Hides every row in lines, then shows the one at index line, so exactly one mark stays
    /// visible. line must be a valid index, 0 to 2 for the default size of 3.
    /// </summary>
    void openLine( int line)
    {
        for(int i = 0; i < lines.Length; i++)
        {
            NGUITools.SetActive(lines[i], false);
        }
        NGUITools.SetActive(lines[line], true);
    }

    public void openTut()
    {
        Main.Instance.openView("tutorial", null, false);
    }

    public void changePas()
    {
        print("Change Password");
        NGUITools.SetActive( passAsk, true);
        ReportingModule.LogEvent("VIEW_Change_Password", new Dictionary<string, string>());
    }

    /// <summary>
    /// Sends the new password as a PUT to users/&lt;current user id&gt;. The reply goes to
    /// OnUpdatePassword, which closes the prompt only on success, so a failed change leaves it
    /// open.
    /// </summary>
    public void updatePass( string newPass )
    {

        Hashtable data = new Hashtable();
        data.Add("password", newPass);
        BedbugRest.API.PutOne( Main.Settings.apis["users"] + "/" + Main.AppUser._id ,data,OnUpdatePassword); 

        print("Password update requested");
    }

    void OnUpdatePassword(HTTPRequest req, HTTPResponse res)
    {
        // A null response means there was no connection; any other non-success reply shows its
        // body as the message.
        if (res == null || !res.IsSuccess)
        {
            MessagePanel.Instance.animMessage(res == null ? "No connection" : res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0);
            return;
        }
        MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("_password_updated"), string.Empty, "evmevik-Logo", 5f, 0);
        // Parses the body this client sent (req.RawData read as ASCII), not the server reply, and
        // saves its password field.
        JsonData response = JsonMapper.ToObject(ASCIIEncoding.ASCII.GetString(req.RawData));
        PlayerPrefs.SetString("password", response["password"].ToString());
        closeAll();
    }

    public void changeName()
    {
        print("Change Name");
        NGUITools.SetActive(nameAsk, true);
     }

    /// <summary>
    /// Sends the new name as a PUT to the same user URL and closes the prompts at once, without
    /// waiting for OnUpdateName.
    /// </summary>
    public void updateName(string newName)
    {
        Hashtable data = new Hashtable();
        data.Add("name", newName);
        BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, data, OnUpdateName);

        print("Ths is the new pass: " + newName);
        closeAll();
    }

    /// <summary>
    /// Shows a no-connection message, the server's error text or the translated name-updated
    /// message; closeAll runs again only on success.
    /// </summary>
    void OnUpdateName(HTTPRequest req, HTTPResponse res)
    {
        if (res == null || !res.IsSuccess)
        {
            MessagePanel.Instance.animMessage(res == null ? "No connection" : res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0);
            return;
        }
        MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("_name_updated"), string.Empty, "evmevik-Logo", 5f, 0);
        closeAll();
    }

    /// <summary>
    /// Flips the sleep choice between "never" and "system", saves it to PlayerPrefs and applies it
    /// to Screen.sleepTimeout, showing the stop marker only for "never". A missing key counts as
    /// "system", so the first press turns keep-awake on.
    /// </summary>
    public void PreventSleep()
    {
        if (PlayerPrefs.HasKey("sleep"))
        {
            if (PlayerPrefs.GetString("sleep") == "never")
            {
                NGUITools.SetActive(stop, false);
                PlayerPrefs.SetString("sleep", "system");
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
            else
            {
                NGUITools.SetActive(stop, true);
                PlayerPrefs.SetString("sleep", "never");
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
        }
        else
        {
            NGUITools.SetActive(stop, true);
            PlayerPrefs.SetString("sleep", "never");
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    public void closeAll()
    {
        NGUITools.SetActive(nameAsk, false);
        NGUITools.SetActive(passAsk, false);
    }

    public void muteSound()
    {
        print("Mute Sound");
    }

    /// <summary>
    /// Slides the notification panel up to y -33 over 0.5 s. Toggle changes made there stay local
    /// until closeNots.
    /// </summary>
    public void editNots()
    { 
        iTween.MoveTo(nots,
            iTween.Hash("y", -33,
            "time", 0.5f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutCirc));
        print("Edit Notifications");
    }

    /// <summary>
    /// Slides the panel back to y -460 over 0.3 s, then sends the whole pushSettings to the server
    /// and shows the loader.
    /// </summary>
    public void closeNots()
    {
        iTween.MoveTo(nots,
            iTween.Hash("y", -460,
            "time", 0.3f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutCirc));

        User.updatePushSetts(Main.AppUser.pushSettings);
        Loader.Visible(true);
    }

    /// <summary>
    /// Reads a boolean flag from a JSON object; a null object or a missing key gives false.
    /// </summary>
    public bool jsonDataHelper(JsonData notsList, string not)
    {
        if (notsList != null && notsList.Keys.Contains(not))
        {
            return (bool)notsList[not];
        }
        return false;
    }


    public void openPol()
    {
        ReportingModule.LogEvent("VIEW_Privacy_Policy", new Dictionary<string, string>());
        OpenWebView("http://www.company.example/en/privacy/");
    }

    public void openEula()
    {
        print("Open EULA");
    }

    public void openTerms()
    {
        ReportingModule.LogEvent("VIEW_Terms_Conditions", new Dictionary<string, string>());
        OpenWebView("http://www.company.example/en/terms-conditions/");
    }

    public void subscription()
    {
        ReportingModule.LogEvent("VIEW_Subscription", new Dictionary<string, string>());
        PaymentModule.showSubscriptionInfo();
    }

    public void subscriptionCancelinfo()
    {
        ReportingModule.LogEvent("VIEW_Cancel_Subscription", new Dictionary<string, string>());
        PaymentModule.showCancelSubscriptionInfo();
    }

    public void openSubscriptionTerms()
    {
        ReportingModule.LogEvent("VIEW_Subscription_Terms", new Dictionary<string, string>());
        subscriptionTermsPopup.SetActive(true);
    }

    public void closeSubscriptionTerms()
    {
        subscriptionTermsPopup.SetActive(false);
    }

    public void restoreTransactions()
    {
        StorePurchaseModule.RestorePurchases();
    }

    /// <summary>
    /// Lets a web view close only if it is the one stored in _webView. In that case it detaches
    /// both handlers, drops the reference and returns true; any other web view gets false.
    /// </summary>
    private bool OnWebViewShouldClose(UniWebView webView)
    {
        if (webView == _webView)
        {
            _webView.OnLoadComplete -= OnLoadComplete;
            _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
            _webView = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// On a successful load it shows the view. A failed load is only logged, and the view is left
    /// as it is.
    /// </summary>
    void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (success)
        {
            Debug.Log("WEB VIEW LAODED!");
            webView.Show();
        }
        else
        {
            Debug.LogError("Something wrong in web view loading: " + errorMessage);
        }
    }

    /// <summary>
    /// Creates a web view from UniWebPrefab, wires both handlers, shows it with its toolbar and
    /// then loads url; OnLoadComplete shows it again once the page arrives. The new view replaces
    /// whatever _webView held before.
    /// </summary>
    public void OpenWebView( string url )
    {

        // Create the web view.
        _webView = Instantiate(UniWebPrefab).GetComponent<UniWebView>();

        _webView.backButtonEnable = true;

        // Add a listener to the OnWebViewShouldClose event.
        // This event will be triggered when web view tries to close itself.
        _webView.OnWebViewShouldClose += OnWebViewShouldClose;
        // Add a listener to the OnLoadComplete event.
        // This event will be triggered when web view load a page, or loading failed.
        _webView.OnLoadComplete += OnLoadComplete;

        _webView.Show();
        // Show the tool bar at bottom (iOS only).
        _webView.ShowToolBar();
        _webView.url = url;
        
        _webView.Load();
    }

    /// <summary>
    /// When the app goes to the background, hides the open web view, detaches its handlers and
    /// forgets it; coming back to the foreground does not restore it.
    /// </summary>
    void OnApplicationPause(bool inBackground)
    {
        if (inBackground && _webView != null)
        {
            _webView.Hide();

            _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
            _webView.OnLoadComplete -= OnLoadComplete;
            _webView = null;
        }
    }

    /// <summary>
    /// Deletes the saved login keys, logs out of Facebook if logged in, empties the view stack,
    /// disconnects, and replaces Main.AppUser with a fresh User before opening the login2 view.
    /// </summary>
    public void logout()
    {
        Main.forcedLogout = false;
        PlayerPrefs.DeleteKey("password");
        PlayerPrefs.DeleteKey("username");
        PlayerPrefs.DeleteKey("token");
        PlayerPrefs.DeleteKey("social_id");
        PlayerPrefs.DeleteKey("avatar");
		
		if (FB.IsLoggedIn)
		{
            FB.LogOut();
		}
		
        Main.Instance.ClearViewStack();
        ConnectionManager.DisconnectUser();
        Main.AppUser = new User();
        Main.Instance.openView("login2", null, false);
    }

    /// <summary>
    /// Stores a toggle's new value under its GameObject name. When the changed toggle is named
    /// "all", every toggle in notToggles and its key take the same value; for example, turning all
    /// off sets each topic to false. Nothing is stored while pushSettings is null.
    /// </summary>
    public void onValueChange( UIToggle notChanged)
    {
        print( notChanged.gameObject.name  +" :"+ notChanged.value);
        if (Main.AppUser.pushSettings != null)
        {
            Main.AppUser.pushSettings[notChanged.gameObject.name] = notChanged.value;
            print(Main.AppUser.pushSettings[notChanged.gameObject.name]);
            if (notChanged.gameObject.name == "all")
            {
                foreach (var not in notToggles)
                {
                    not.value = notChanged.value;
                    Main.AppUser.pushSettings[not.gameObject.name] = notChanged.value;
                }
            }
        }
    }

    /// <summary>
    /// Initialises the Facebook SDK first when needed, passing FBLogin as the init callback, so
    /// FBLogin runs after initialisation in both branches.
    /// </summary>
    public void FacebookConnect()
    {
        if (!FB.IsInitialized)  FB.Init(FBLogin);
        else FBLogin();
    }

    /// <summary>
    /// Handles three cases. Logged in and already linked shows a message; logged in but not linked
    /// asks the Graph API for id, name and email and links through OnGetData; not logged in starts
    /// a read-permission login answered by OnFBLogin.
    /// </summary>
    public void FBLogin()
    {
        if (FB.IsLoggedIn)
        {
            if (!string.IsNullOrEmpty(Main.AppUser.social_id))
            {
                MessagePanel.Instance.animMessage(
                    LocalizationManager.GetTermTranslation("_facebook_already_connected"),
                    string.Empty, "evmevik-Logo", 5f, 0);
            } else
            {
                FB.API("me?fields=id,name,email", HttpMethod.GET, OnGetData);
            }
        }
        else
        {
            var perms = new List<string>() { "email,user_friends" };
            FB.LogInWithReadPermissions(perms, OnFBLogin);
        }
    }

    /// <summary>
    /// Links the account only when the login result contains user_id; an error is just logged. The
    /// analytics event is logged only on a first link, when the user has no social_id yet.
    /// </summary>
    public void OnFBLogin(ILoginResult fbresult)
    {
        if (fbresult.Error != null)
        {
            Debug.Log(fbresult.Error);
        }
        else
        {
            JsonData json = JsonMapper.ToObject(fbresult.RawResult);
            if (json.Keys.Contains("user_id"))
            {
                if (string.IsNullOrEmpty(Main.AppUser.social_id))
                {
                    ReportingModule.LogEvent("Facebook Connect");
                }
                social_id = json["user_id"].ToString();
                Hashtable data = new Hashtable();
                data.Add("social_id", json["user_id"].ToString());
                BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, data, OnConnectCallback);
            }
        }
    }

    /// <summary>
    /// Links the account the same way as OnFBLogin, but takes the id field from the Graph reply; an
    /// error is logged and nothing is sent.
    /// </summary>
    public void OnGetData(IGraphResult result)
    {
        if (result.Error != null)
        {
            Debug.Log(result.Error);
            return;
        }
        JsonData json = JsonMapper.ToObject(result.RawResult);
        social_id = json["id"].ToString();
        Hashtable data = new Hashtable();
        data.Add("social_id", json["id"].ToString());
        BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, data, OnConnectCallback);
    }

    /// <summary>
    /// A 200 reply commits the pending id to Main.AppUser and saves the current access token's user
    /// id in PlayerPrefs. Any other reply, or none, logs out of Facebook and shows the
    /// already-linked message.
    /// </summary>
    public void OnConnectCallback(HTTPRequest req, HTTPResponse res)
    {
        if (res != null && res.StatusCode == 200)
        {
            MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("mess_facebookConnected"),
                string.Empty, "evmevik-Logo", 5f, 0);

            Main.AppUser.social_id = social_id;
            PlayerPrefs.SetString("social_id", AccessToken.CurrentAccessToken.UserId);
        }
        else
        {
            FB.LogOut();
            MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("mess_facebookAlready"),
                string.Empty, "evmevik-Logo", 5f, 0);
        }

    }

    public void openAdminPanel()
    {
        // Finds the AdminPanel among the children, inactive ones included, and opens it.
        GetComponentInChildren<AdminPanel>(true).Open();
    }

    public void openLinkDeviceSystem()
    {
        LinkDevice.openLinkDeviceSystem();
    }
}
