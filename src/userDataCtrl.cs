/*
 * Runs the profile-editing view. On transition in, it fills the avatar, birth date, username,
 * country, phone, gender and push toggles from Main.AppUser, and the UI callbacks below write
 * edits back into Main.AppUser. On transition out, the profile is saved, and a nickname change is
 * logged once. A Facebook avatar goes through changeAvatar, optionally PopFBModal, then
 * FacebookConnect, FBLogin, OnFBLogin, a PUT of social_id, OnConnectCallback and finally
 * OnGetPicture. Predefined avatars are URLs built from baseUrl and the chosen GameObject's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using Facebook.Unity;
using LitJson;
using I2.Loc;

public class userDataCtrl : View {

    public UITexture avatarSprite;
    public UIScrollView dataScroll;
    public GameObject birthSelector;
    public UILabel birthLabel;
    public UILabel CountryLabel;
    public UILabel CountryCodeLabel;
    public UILabel msisdnLabel;
    public UILabel CountryIsoLabel;
    public UIPopupList CountryPop;
    public UIToggle GenderTogle;
    public UIToggle NotificationsToggle;
    public UIToggle NotificationsToggleDisabled;
    public UILabel Username;
    public fbavatarloader fbavatarbtn;
    public GameObject locked_avatars;

    /// <summary>
    /// Set by updateUsername and cleared in onTransitionOutStart, so "Change Nickname" is logged at
    /// most once per visit to the view.
    /// </summary>
    bool HasChangedUsername = false;
    string social_id;
    /// <summary>
    /// Used only by popValueChanged; a popup value that is not one of these three keys throws
    /// KeyNotFoundException there.
    /// </summary>
    Dictionary<string, string> countryCode = new Dictionary<string, string>()
    {
        {"UK", "44" }, {"GR", "30" }, { "UAE", "971" }
    };

    /// <summary>
    /// A predefined avatar becomes baseUrl + name + ".png", e.g. a GameObject named "a3" gives
    /// ".../avatars/a3.png".
    /// </summary>
    public string baseUrl = "https://s3-eu-west-1.amazonaws.com/evmevik-media/avatars/";

    void Start()
    {

    }

    override public void onTransitionInStart(viewData _viewData = null)
    {
        // hasLoaded is cleared here and set again at the end of this method, bracketing all the
        // field assignments below.
        hasLoaded = false;

        //If the user has an avatar display it
        if (Main.AppUser.picture != null)
        {
            // A stored picture is loaded with size 0,0 and no callback, while the default below
            // loads at 256x256 and fades in through FadeInOnLoad.
            BedBugTools.LoadCircularImageAndCrop(avatarSprite, Main.AppUser.picture, 0, 0, null, 1);
        }
        else //else load a default one
        {
            string avatarURL = "https://s3-eu-west-1.amazonaws.com/evmevik-media/avatars/playerProfile.png";
            BedBugTools.LoadCircularImageAndCrop(avatarSprite, avatarURL, 256, 256, FadeInOnLoad, 0);
        }


        //Apply RTL fix to username
        Username.customModifier = fixRTL;
        dataScroll.ResetPosition();

        //set Date of birth
        if (!string.IsNullOrEmpty(Main.AppUser.birth))
        {
            birthLabel.text = Main.AppUser.birth;
        }
        else
        {
            birthLabel.text = "----";
        }
        //set Username
        Username.text = Main.AppUser.username;
        //set country code
        CountryIsoLabel.text = Main.AppUser.country;
        // Here the area code comes from MobilePayModule, but popValueChanged later sets this label
        // from the local countryCode dictionary with a "+" prefix.
        CountryCodeLabel.text = MobilePayModule.GetCountryAreaCode(Main.AppUser.country);
        //set msisdn
        if (!string.IsNullOrEmpty(Main.AppUser.msisdn))
        {
            msisdnLabel.text = Main.AppUser.msisdn;
        }
        else
        {
            msisdnLabel.text = String.Empty;
        }
        // set gender
        if (!string.IsNullOrEmpty(Main.AppUser.gender))
        {
            if (Main.AppUser.gender == "male")
            {
                GenderTogle.value = true;
            }
            else if (Main.AppUser.gender == "female")
            {
                GenderTogle.value = false;
            }
        }
        else
        {
            // A missing gender shows as male; a gender other than "male" or "female" leaves the
            // toggle as it was.
            GenderTogle.value = true;
        }
        ///Notifications
        if (Main.AppUser.pushSettings != null)
        {
            // The two toggles are always set to opposite states, so only one switch is live at a
            // time.
            if (Main.AppUser.pushSettings["all"] == true)
            {
                NotificationsToggle.Set(true);
                NotificationsToggleDisabled.Set(false);
            }
            else if (Main.AppUser.pushSettings["all"] == false) //if false, disable switch with onchange event
            {
                NotificationsToggle.Set(false);
                NotificationsToggleDisabled.Set(true);
            }
            // Writes the toggle state back into pushSettings["all"], so the stored flag matches
            // what the view shows.
            Main.AppUser.pushSettings["all"] = NotificationsToggle.value;
        }
        else
        {
            // Without pushSettings, the main toggle shows on and the disabled toggle is left
            // untouched.
            NotificationsToggle.value = true;
        }

        hasLoaded = true;
    }

    public void updateUsername(string value)
    {
        Main.AppUser.username = value;

        HasChangedUsername = true;
    }

    override public void onTransitionOutStart()
    {
        // The profile is saved on every exit, whether or not anything was edited.
        Main.AppUser.saveProfileData(); 
        if (HasChangedUsername)
        {
            HasChangedUsername = false;
            ReportingModule.LogEvent("Change Nickname");
        }
    }

    string fixRTL(string s)
    {
        // Used as Username.customModifier, so the label's text passes through I2 Localization's
        // RTL fix before it is shown.
        return I2.Loc.LocalizationManager.ApplyRTLfix(s, 0, true);
    }

    void FadeInOnLoad(UITexture texture)
    {
        TweenAlpha.Begin(texture.gameObject, 0.5f, 1);
    }

    public void OnGetUnread(HTTPRequest req, HTTPResponse res)
    {
        // Any status other than 200 or 304 shows the raw response body in the message panel and
        // stops.
        if (res.StatusCode != 200 && res.StatusCode != 304)
        {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5.0f, 0);
            return;
        }

        JsonData parsedJson = LitJson.JsonMapper.ToObject(res.DataAsText);
    }

    public override void Init()
    {
        base.Init();
    }

    public void popValueChanged()
    {
        Main.AppUser.country = UIPopupList.current.value;
        // For example, picking "GR" sets AppUser.country to "GR" and the label to "+30".
        CountryCodeLabel.text = "+" + countryCode[UIPopupList.current.value];
    }

    public void changeAvatar(GameObject avatar)
    {
        // The object name doubles as the AvatarID in the analytics event and as the file name in
        // the avatar URL.
        string name = avatar.name;

        if (avatar.name == "facebookPic")
        {
            ReportingModule.LogEvent("Selected Avatar", new Dictionary<string, string>() { { "Category", "FB" }, { "AvatarID", name } });
            // Three cases: with a live Facebook session, the picture is fetched directly; with no
            // social id saved in PlayerPrefs or on the user, the modal asks first; otherwise it
            // connects without asking.
            if (FB.IsLoggedIn) 
            {
                Loader.Visible(true);
                FB.API("me?fields=picture.height(250)", HttpMethod.GET, OnGetPicture);
            }
            else if(string.IsNullOrEmpty(PlayerPrefs.GetString("social_id")) && string.IsNullOrEmpty(Main.AppUser.social_id))    
            {
                    FBModal.Instance.PopModal(PopFBModal, I2.Loc.LocalizationManager.GetTermTranslation("fbcon_avatar"));
            }
            else
            {
                FacebookConnect();
            }

            return;
        }
                
        ReportingModule.LogEvent("Selected Avatar", new Dictionary<string, string>() { { "Category", "Predefined" }, { "AvatarID", name } });

        // The same URL is stored in PlayerPrefs, sent through User.updatePic and set on
        // AppUser.picture before the texture reloads.
        PlayerPrefs.SetString("avatar", name);
        User.updatePic(baseUrl + name + ".png");
        Main.AppUser.picture = baseUrl + name + ".png";

        BedBugTools.loadImageOnUITextureAndResize(avatarSprite, Main.AppUser.picture, 256, 256, FadeInOnLoad, 0);
    }

    public void PopFBModal(string answer)
    {
        // Only the answer "no" cancels; any other answer shows the loader and connects.
        if (answer == "no")
        {
            return;
        }
        Loader.Visible(true);
        FacebookConnect();
    }

    public void FacebookConnect()
    {
        // FBLogin is passed as the FB.Init callback, so login runs only after the SDK has finished
        // initializing.
        if (!FB.IsInitialized)
        {
            FB.Init(FBLogin);
        }
        else
        {
            FBLogin();
        }
    }

    public void FBLogin()
    {
        if (FB.IsLoggedIn) // Login with token
        {
            // With a live session, the photo is fetched when the account is already linked;
            // otherwise the login is asked again so that its user_id links the account.
            if (!string.IsNullOrEmpty(Main.AppUser.social_id))  
            {
                FB.API("me?fields=picture.height(250)", HttpMethod.GET, OnGetPicture);
            }
            else
            {
                FB.LogInWithReadPermissions(new List<string>() { "email,user_friends" }, OnFBLogin);
            }
        }
        else // Login with credentials
        {
            var perms = new List<string>() { "email,user_friends" };
            FB.LogInWithReadPermissions(perms, OnFBLogin);
        }
    }

    public void OnFBLogin(ILoginResult fbresult)
    {
        // On a login error, the loader is hidden and nothing is sent to the server.
        if (fbresult.Error != null)
        {
            // Error response
            Debug.Log(fbresult.Error);
            Loader.Visible(false);
        }
        else
        {
            // The connect event is logged only when the account was not yet linked.
            if (string.IsNullOrEmpty(Main.AppUser.social_id))
            {
                ReportingModule.LogEvent("Facebook Connect");
            }
            //need to send logins user_id as connection
            JsonData parsedJson = LitJson.JsonMapper.ToObject(fbresult.RawResult);
            Hashtable parameters = new Hashtable();           

            // The login's user_id is sent as social_id on the user's record; without it (a
            // cancelled login) nothing is sent and the loader is hidden.
            if (parsedJson.Keys.Contains("user_id"))
            {
                parameters.Add("social_id", parsedJson["user_id"].ToString());
                // PUTs to the users endpoint at /{_id}; the server's answer decides success in
                // OnConnectCallback.
                BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, parameters, OnConnectCallback);
            }
            else
            {
                Loader.Visible(false);
            }

        }
    }

    public void OnConnectCallback(HTTPRequest req, HTTPResponse res)
    {
        // On 200, the token's UserId is saved in PlayerPrefs and on AppUser, and the picture is
        // requested with type=large. Any other result, including a null response, logs out of
        // Facebook, hides the loader and shows the "already connected" message.
        if(res != null && res.StatusCode == 200)
        {
            MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_facebookConnected"), string.Empty, "evmevik-Logo", 5.0f, 0);
            PlayerPrefs.SetString("social_id", AccessToken.CurrentAccessToken.UserId);
            Main.AppUser.social_id = AccessToken.CurrentAccessToken.UserId;

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("type", "large");
          
            FB.API("me?fields=picture.height(250)", HttpMethod.GET, OnGetPicture, parameters);
        }
        else
        {
            FB.LogOut();
            Loader.Visible(false);
            MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_facebookAlready"), string.Empty, "evmevik-Logo", 5.0f, 0);
        }
    }

    public void OnGetPicture(IGraphResult result)
    {
        // The loader is hidden before the error check, so it also clears when the Graph call
        // fails.
        Loader.Visible(false);
        Debug.Log(result.RawResult);

        if (result.Error != null)
        {
            Debug.Log(result.Error);
            return;
        }
        JsonData parsedJson = LitJson.JsonMapper.ToObject(result.RawResult);
        // The picture is stored as "fb:" plus the Graph id, e.g. id "123" gives "fb:123"; the same
        // value drives both the Facebook button and the avatar texture.
        Main.AppUser.picture = "fb:"+parsedJson["id"].ToString();
        fbavatarbtn.SetTextureToFBPic(Main.AppUser.picture);
        BedBugTools.loadImageOnUITextureAndResize(avatarSprite, Main.AppUser.picture, 256, 256, FadeInOnLoad, 0);
    }

    public void togleValueGet()
    {
        if (UIToggle.current.value)
        {
            // The toggle's on state means "male" and off means "female", matching how
            // onTransitionInStart sets it.
            Main.AppUser.gender = "male";
        }
        else if (!UIToggle.current.value)
        {
            Main.AppUser.gender = "female";
        }
    }

    public void toglePushValueGet()
    {
        // Toggle changes are ignored when pushSettings is null; otherwise the new "all" flag is
        // sent at once through User.updatePushSetts.
        if (Main.AppUser.pushSettings != null)
        {
            if (UIToggle.current.value)
            {
                Main.AppUser.pushSettings["all"] = true;
            }
            else if (!UIToggle.current.value)
            {
                Main.AppUser.pushSettings["all"] = false;
            }
            User.updatePushSetts(Main.AppUser.pushSettings);
        }
    }

    public void openBirthSelect()
    {
        NGUITools.SetActive(birthSelector, true);
    }

    public void getDate(GameObject go)
    {
        // The selected GameObject's name is the date text; it goes to the label and AppUser.birth,
        // and the selector closes.
        birthLabel.text = go.name;
        NGUITools.SetActive(birthSelector, false);
        Main.AppUser.birth = go.name;
    }
}
