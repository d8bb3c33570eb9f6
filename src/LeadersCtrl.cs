/*
 * Drives a leaderboard screen. On entry it fetches the leaderboards open to the user's country,
 * fills a drop-down with the localized titles of the active ones, and posts the chosen leaderboard
 * to the server to get its ranking, which PopulateLB turns into grid rows plus a row for the user.
 * Tabs switch a filter between all, friends and custom. The friends path logs in through the
 * Facebook SDK when needed, links the Facebook id to the user account over REST, reads the friend
 * ids and posts the selected leaderboard again with them attached. selectedLead, filter and
 * fbFriends are shared by every request path, and isPopulating blocks tab presses and overlapping
 * grid rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using BestHTTP;
using System.Linq;
using Facebook.Unity;
using I2.Loc;

public class LeadersCtrl : View
{
    /// <summary>
    /// Row prefabs cloned into leadersgrid: leader_user for the first place, then user_light on
    /// even and user_dark on odd indices, so the rows alternate in shade.
    /// </summary>
    public GameObject leader_user;
    public GameObject user_light;
    public GameObject user_dark;

    public Animation bannerAdAnim;
    public UITexture bannerPic;

    /// <summary>
    /// True while the sponsor banner of a board is shown; openBanner sets it, and it is cleared
    /// when the banner is played back closed.
    /// </summary>
    public bool bannerOpened;
    public bool sponsoredOpened;
    public bool fbBannerOpened;

    GameObject leader;
    /// <summary>
    /// Row for the signed-in user, kept outside the grid; its index, points and name children are
    /// overwritten by each PopulateLB.
    /// </summary>
    public GameObject user_score;
    public UIGrid leadersgrid;

    public bool populated;

    public UIScrollView LeaderboardScrollview;

    Leaderboard SponsoredLeaders;
    Leaderboard SeasonLeaders;
    Leaderboard FriendsLeaders;

    /// <summary>
    /// Every leaderboard returned for the country, active or not; selectThis and openFresh search
    /// it by title or by room type.
    /// </summary>
    private List<LeaderboardObject> allLeaderboards = new List<LeaderboardObject>();

    /// <summary>
    /// Localized titles of the active leaderboards only, in server order; these are the drop-down
    /// options.
    /// </summary>
    private List<string> leaderboardTypes = new List<string>();

    /// <summary>
    /// Set for the length of PopulateLB; tabSelect and a second PopulateLB return at once while it
    /// is set.
    /// </summary>
    bool isPopulating;
    /// <summary>
    /// Whether the rows shown are the friends view; PopulateLB reads it to show or hide the invite
    /// button.
    /// </summary>
    bool friends;

    public GameObject InvButton;

    public UITexture userPicTex;

    /// <summary>
    /// The leaderboard last chosen; its friends list is what gets posted with it, and OnGetFriends
    /// posts it again.
    /// </summary>
    LeaderboardObject selectedLead;

    [Space(10.0f)]
    public GameObject uniPopSelect;
    public bool useTwoColors;
    bool useDarc;
    bool uniPopOpen;
    public UICenterOnChild center;
    public UIGrid selectTable;
    public UIScrollView selectScroll;
    public UIWrapContent wrap;
    public GameObject lightPrefab;
    public GameObject darkPrefab;
    public GameObject topPrefab;
    public GameObject bottomPrefab;

    GameObject uniLead;
    public UILabel selectedLabel;

    public GameObject infoObject;

    [Space(10.0f)]
    public UniDropDown _UniDropDown;

    private static string leaderboards_endpoint = "/leaderboards/";
    private readonly string endpoint = "https://api.example/leaderpay/v1/leaderboards/";

    [Space(10.0f)]

    int dbCount = 1;
    /// <summary>
    /// Facebook ids of the user's friends, rebuilt by each OnGetFriends and attached to the posted
    /// leaderboard under the friends filter.
    /// </summary>
    List<string> fbFriends = new List<string>();
    public string filter = "all"; // Filter value: all, friends, custom
    public List<GameObject> Lines = new List<GameObject>();
    public GameObject[] tabsLines = new GameObject[3]; //all, friends, custom

    /// <summary>
    /// Runs when the view comes in: the loader stays up until OnGetAllLeaderboards answers, and a
    /// sponsor banner left open is closed by playing its clip backward from half a second.
    /// </summary>
    void onTransitionInStart(viewData _viewdata = null)
    {
        hasLoaded = false;
        Loader.Visible(true);
        BedbugRest.API.GetAll(Main.Settings.apis["leaderpay"] + "/pools/for/country/" + Main.AppUser.country, OnGetAllLeaderboards);

        if (bannerOpened) {

            bannerOpened = false;
            playBannerAnim(.5f, -1);
        }

        // The handler is removed before it is added, so repeated entries attach selectThis once.
        _UniDropDown.OnSelect -= selectThis;
        _UniDropDown.OnSelect += selectThis;

        // Closes the Facebook banner if a previous visit left it open.
        closeFBBanner();
    }

    /// <summary>
    /// Handles the country leaderboard list. On failure the server text is shown and the drop-down
    /// keeps its old options. On success the first active title is selected in the drop-down and
    /// loaded at once; with no active leaderboards nothing is selected or loaded.
    /// </summary>
    void OnGetAllLeaderboards(HTTPRequest req, HTTPResponse res)
    {
        Loader.Visible(false);
        hasLoaded = true;
        if (!res.IsSuccess) {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0f);
            return;
        }

        // Replaces the whole list, so later title lookups see only this response.
        allLeaderboards = JsonMapper.ToObject<List<LeaderboardObject>>(res.DataAsText);
        BedbugRest.API.Log(res.DataAsText);

        // Cleared first so re-entering the view does not append duplicate options.
        leaderboardTypes.Clear();
        foreach (LeaderboardObject leadObject in allLeaderboards) {
            if (leadObject.status == "Active") {
                // pick the right language for the title of the leaderboard
                leaderboardTypes.Add(BedBugTools.GetStringByLocPrefs(leadObject.title));
            }
        }

        _UniDropDown.UpdateOptions(leaderboardTypes);

        if (leaderboardTypes.Count > 0 && leaderboardTypes[0] != null) {
            _UniDropDown.setSelected(leaderboardTypes[0]);
            selectThis(leaderboardTypes[0]);

        }

    }

    /// <summary>
    /// Finds the leaderboard whose title, in the current language or English, equals the chosen
    /// text and posts it to the leaderboards endpoint for this user; the response goes to
    /// OnGetLeaderboard. The loop does not stop at a match, so each leaderboard with that title
    /// sends its own request, and a text with no match sends none.
    /// </summary>
    public void selectThis(string selection) {
        foreach (LeaderboardObject leadObject in allLeaderboards) {
            string langCode = getTitleLang(leadObject);
            // pick the right language for the title of the leaderboard
            //If the selected leaderboard corresponds clicked
            if (leadObject.title[langCode] == selection) {

                // Under the friends filter the stored friend ids travel inside the posted object;
                // any other filter posts null for the friend list.
                if (filter == "friends") {
                    leadObject.friends = fbFriends; // Friends leaders

                } else {
                    leadObject.friends = null; // Filter off
                }
                selectedLead = leadObject;
                selectedLabel.text = selection;

                // The info button is shown only when the board carries info text, which keeps
                // openLeadInfo from being reached for a board without it.
                if (selectedLead.info != null) {
                    NGUITools.SetActive(infoObject, true);
                }
                else {
                    NGUITools.SetActive(infoObject, false);
                }

                if (leadObject.friends != null) { print("!!!!!!!!!!!!!!!!!!!!!!!!!! " + leadObject.friends.Count); }
                if (leadObject.friends != null) { print("FILTER " + filter); }
                Loader.Visible(true);
                // get the Leaderboard from the selected leaderboard object
                var lead = selectedLead;
                // Start and end are converted to UTC before the object is posted.
                lead.starts = selectedLead.starts.ToUniversalTime();
                lead.ends = selectedLead.ends.ToUniversalTime();

                BedbugRest.API.PostOne(Main.Settings.apis["leaderpay"] + "/leaderboards/" + Main.AppUser._id, 
                                        lead, 
                                        OnGetLeaderboard);
            }
        }
    }

    /// <summary>
    /// Returns the current language code if the title has an entry for it, otherwise en; for
    /// example, with code fr and titles for en and ar it returns en.
    /// </summary>
    private string getTitleLang(LeaderboardObject leaderboard) {
        return leaderboard.title.ContainsKey(LocalizationManager.CurrentLanguageCode) ? LocalizationManager.CurrentLanguageCode : "en"; // default to english
    }

    /// <summary>
    /// Loads the leaderboard whose roomtype is Season under the all filter and underlines the first
    /// tab line. Each Season entry in the list posts its own request.
    /// </summary>
    void openFresh() {
        foreach (LeaderboardObject leadObject in allLeaderboards) {
            string langCode = getTitleLang(leadObject);
            if (leadObject.roomtype == "Season") {
                print("Leaderboard Selected is: Season");
                selectedLead = leadObject;
                leadObject.friends = null;
                filter = "all";
                selectedLabel.text = leadObject.title[langCode];

                Loader.Visible(true);

                BedbugRest.API.PostOne(Main.Settings.apis["leaderpay"] + "/leaderboards/" + Main.AppUser._id, 
                                        leadObject, 
                                        OnGetLeaderboard);
            }
        }
        NGUITools.SetActive(Lines[0], true);
        NGUITools.SetActive(Lines[1], false);
    }

    /// <summary>
    /// Handles the ranking for a posted leaderboard. Only 200 and 304 count as success; any other
    /// code shows the server text. The result is kept in SeasonLeaders whatever the room type, and
    /// the friends flag is taken from the current filter before the grid is rebuilt.
    /// </summary>
    void OnGetLeaderboard(HTTPRequest req, HTTPResponse res)
    {
        Loader.Visible(false);

        if (res.StatusCode != 200 && res.StatusCode != 304)
        {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0f);
            return;
        }

        Debug.Log(res.DataAsText);
        SeasonLeaders = JsonMapper.ToObject<Leaderboard>(res.DataAsText);
        // A sponsor banner from the previous board is closed here; PopulateLB opens it again if
        // the new board has a sponsor.
        if (bannerOpened) {

            bannerOpened = false;

            playBannerAnim(.5f, 0f);
        }

        friends = filter == "friends";
        StartCoroutine(PopulateLB(SeasonLeaders));
    }

    /// <summary>
    /// Clears the grid, then takes one of three routes. A live Facebook session goes straight to
    /// the friend list. A user with no social id stored locally or on the account is asked to
    /// connect first. Otherwise a link exists but the session is gone, so input is blocked and a
    /// login is started.
    /// </summary>
    public void OpenFriendsLeaders() {

        //Destroy current table list.
        foreach (Transform t in leadersgrid.GetChildList()) {
            // Only active children are destroyed; inactive ones under the grid are kept.
            if (t.gameObject.activeSelf == true) {
                NGUITools.Destroy(t);
            }
        }
        leadersgrid.Reposition();
        LeaderboardScrollview.ResetPosition();



        //See if the user has already connected to facebook
        if (Facebook.Unity.FB.IsLoggedIn) //if yes open and save friends
        {
            Loader.Visible(true);
            FB.API("me?fields=friends", Facebook.Unity.HttpMethod.GET, OnGetFriends);
        }
        else if (string.IsNullOrEmpty(PlayerPrefs.GetString("social_id")) && string.IsNullOrEmpty(Main.AppUser.social_id)) //if no ask him to connect and send a call to the FB servers to get his data
        {
            FBModal.Instance.PopModal(PopFBModal, LocalizationManager.GetTermTranslation("fbcon", true, 35, true));
        }
        else {
            BlockInput.@set(true);
            FacebookConnect();
        }


    }

    /// <summary>
    /// Callback of the connect prompt: any answer other than no starts the connection with the
    /// loader shown.
    /// </summary>
    public void PopFBModal(string answer) {
        if (answer == "no") {
            return;
        }
        Loader.Visible(true);
        FacebookConnect();
    }

    /// <summary>
    /// FB.Init is given FBLogin as its completion callback, so on both branches the login step runs
    /// only after initialization.
    /// </summary>
    public void FacebookConnect() {
        // Check if the client initialized FB
        if (!FB.IsInitialized)
        {
            // Initizalizes Facebook and a subscribed delegate to hear when it has finished and to open the session
            FB.Init(FBLogin, null, null);
        }
        else {
            // If already initialized just open a new Session
            FBLogin();
        }
    }

    // Finish the FB connection
    public void FBLogin() {
        // With a session and a known social id, only the Graph id is read and OnGetData continues;
        // in every other case a login with read permissions is requested and OnFBLogin takes over.
        Debug.Log("Is the user connected to Facebook:" + FB.IsLoggedIn);

        // If the user has connecter to Facebook send GET request with fields to read
        if (FB.IsLoggedIn)
        {
            // When logged in but the user has no social_id, the login is asked again so that its
            // user_id links the account.
            if (!string.IsNullOrEmpty(Main.AppUser.social_id)) {
                FB.API("me?fields=id,name,email", Facebook.Unity.HttpMethod.GET, OnGetData);
            }
            else {
                FB.LogInWithReadPermissions(new List<string>() { "email,user_friends" }, OnFBLogin);
            }
        }
        else {
            // Send a log in request 
            FB.LogInWithReadPermissions(new List<string>() { "email,user_friends" }, OnFBLogin);
        }
    }

    // OnSubscribe Callback function for when the user logs in
    public void OnFBLogin(ILoginResult fbresult)
    {
        // Input is unblocked first, so it is released on error, on cancel and on success alike.
        BlockInput.@set(false);

        if (fbresult.Error != null)
        {
            Debug.Log(fbresult.Error);
            Loader.Visible(false);

        }
        else {
            //Analytics
            if (string.IsNullOrEmpty(Main.AppUser.social_id)) { ReportingModule.LogEvent("Facebook Connect"); }

            // The raw login result is parsed; a user_id key marks a completed login, and its value
            // is written to the account as social_id with a PUT to the users API.
            JsonData tResult = JsonMapper.ToObject(fbresult.RawResult);

            if (tResult.Keys.Contains("user_id"))
            {
                Hashtable parameters = new Hashtable();
                parameters.Add("social_id", tResult["user_id"].ToString());

                BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, parameters, OnConnectCallback, Main.AppUser.token);
            }
            else {
                // the user canceled or something happened before he signed in
                Loader.Visible(false);

            }

        }
    }

    // OnGetInfoCallback function for when the user data has been fetched
    public void OnGetData(IGraphResult result)
    {
        // Reached when already logged in: the Graph id is the value written to the account as
        // social_id, then OnConnectCallback continues.
        BlockInput.@set(false);

        if (result.Error != null)
        {
            Debug.Log(result.Error);
            Loader.Visible(false);
        }
        else {
            JsonData tResult = JsonMapper.ToObject(result.RawResult);

            // Request the social_id connect function
            Hashtable parameters = new Hashtable();
            parameters.Add("social_id", tResult["id"].ToString());

            BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, parameters, OnConnectCallback, Main.AppUser.token);
        }


    }

    // OnConnectCallback function for when the request for social_id connect finishes
    public void OnConnectCallback(HTTPRequest req, HTTPResponse res)
    {
        // res is null when no response arrived; both that case and a failed status log out of
        // Facebook and show an error message.
        Debug.Log(res == null ? "No connection" : res.DataAsText);
        if (res != null && res.IsSuccess)
        {
            // The id is saved in PlayerPrefs and on the user object, the two places
            // OpenFriendsLeaders checks before prompting; the friend list is then requested.
            PlayerPrefs.SetString("social_id", AccessToken.CurrentAccessToken.UserId);

            FB.API("me?fields=friends", Facebook.Unity.HttpMethod.GET, OnGetFriends);

            Main.AppUser.social_id = AccessToken.CurrentAccessToken.UserId;
        }
        else {
            FB.LogOut();
            Loader.Visible(false);
            MessagePanel.Instance.animMessage(res == null ? "No connection" : res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0f);
        }
    }

    /// <summary>
    /// Opens the Facebook app request dialog with a fixed message and logs an analytics event when
    /// the dialog returns, whatever the result.
    /// </summary>
    public void InviteFriends() {
        FB.AppRequest(
            "Download Evmevik, Connect your Facebook, Play together",
            null,
            null,
            null,
            null,
            null,
            null,
            delegate (IAppRequestResult result)
            {
                Debug.Log(result.RawResult);
                ReportingModule.LogEvent("Facebook Friend Invited", new Dictionary<string, string>(), false);

                return;
            });
    }

    public void OnInviteFinished(IAppInviteResult result) {
        Debug.Log(result.RawResult);
        ReportingModule.LogEvent("Facebook Friend Invited", new Dictionary<string, string>(), false);
    }

    /// <summary>
    /// Rebuilds fbFriends from friends.data only when the response has friends with summary and
    /// data keys and total_count above zero; otherwise the list stays empty. Then, if a leaderboard
    /// is selected, the filter is forced to friends and that leaderboard is posted again with the
    /// list, ending in OnGetLeaderboard.
    /// </summary>
    void OnGetFriends(IGraphResult result)
    {
        if (result.Error != null)
        {
            Debug.Log(result.Error);
            Loader.Visible(false);
            return;
        }
        fbFriends = new List<string>();
        JsonData tResult = JsonMapper.ToObject(result.RawResult);

        if (tResult.Keys.Contains("friends") && tResult["friends"].Keys.Contains("summary") && tResult["friends"].Keys.Contains("data") && (int)tResult["friends"]["summary"]["total_count"] > 0)
        {
            // Each entry of data maps onto Friend; only its id is kept.
            var friends = JsonMapper.ToObject<List<Friend>>(tResult["friends"]["data"].ToJson());
            foreach (var f in friends)
            {
                fbFriends.Add(f.id);
            }
        }

        if (selectedLead != null) {
            selectedLead.friends = fbFriends;
            filter = "friends";

            if (selectedLead.friends != null) { print("!!!!!!!!!!!!!!!!!!!!!!!!!! " + selectedLead.friends.Count); }
            if (selectedLead.friends != null) { print("Filter " + filter); }

            Loader.Visible(true);
            BedbugRest.API.PostOne(Main.Settings.apis["leaderpay"] + "/leaderboards/" + Main.AppUser._id, 
                                    selectedLead, 
                                    OnGetLeaderboard);
        }
    }

    /// <summary>
    /// Stores the response as FriendsLeaders and rebuilds the grid from it.
    /// </summary>
    void OnGetFriendsLeaders(HTTPRequest req, HTTPResponse res)
    {
        Loader.Visible(false);

        Debug.Log(res.DataAsText);
        FriendsLeaders = JsonMapper.ToObject<Leaderboard>(res.DataAsText);
        StartCoroutine(PopulateLB(FriendsLeaders));
        friends = true;
    }

    /// <summary>
    /// Same flow as OnGetLeaderboard, but with the friends flag forced off.
    /// </summary>
    void OnGetSeasonLeaders(HTTPRequest req, HTTPResponse res)
    {
        Loader.Visible(false);

        if (res.StatusCode != 200 && res.StatusCode != 304)
        {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0f);
            return;
        }
        Debug.Log(res.DataAsText);
        SeasonLeaders = JsonMapper.ToObject<Leaderboard>(res.DataAsText);
        if (bannerOpened) {
            bannerOpened = false;

            playBannerAnim(.5f, 0f);

        }

        friends = false;
        StartCoroutine(PopulateLB(SeasonLeaders));
    }



    /// <summary>
    /// Rebuilds the grid from a sponsored board after the same 200 or 304 check; PopulateLB opens
    /// the sponsor banner if the board has a sponsor.
    /// </summary>
    private void OnGetSponsoredLeaders(HTTPRequest req, HTTPResponse res)
    {

        Loader.Visible(false);

        if (res.StatusCode != 200 && res.StatusCode != 304)
        {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0f);
            return;
        }

        SponsoredLeaders = JsonMapper.ToObject<Leaderboard>(res.DataAsText);

        friends = false;
        StartCoroutine(PopulateLB(SponsoredLeaders));

    }

    /// <summary>
    /// Passes the tab name on to the View base class and logs it.
    /// </summary>
    public override void selectionChanged(string selection)
    {
        base.selectionChanged(selection);
        print(selection + " This was fired from the Leaders view");
    }

    /// <summary>
    /// Shows the leaderboard info in the current language through the coach; with no text for that
    /// language nothing is shown, and there is no English fallback here.
    /// </summary>
    public void openLeadInfo()
    {
        print("Collider Works");
        if (selectedLead.info.ContainsKey(LocalizationManager.CurrentLanguageCode)) {
            Coach.coachMessage(LocalizationManager.FixRTL_IfNeeded(selectedLead.info[LocalizationManager.CurrentLanguageCode], 30, true));
        }
    }

    /// <summary>
    /// Handles a tab press. The argument must not be null, since its name and child are read. Its
    /// name, all, friends or custom, picks the filter, and presses during a grid rebuild are
    /// ignored. All reloads the current drop-down choice, friends goes through OpenFriendsLeaders,
    /// and custom changes no data. Then every tab line is hidden and the pressed tab's child named
    /// line is shown. The ad banner opens only for custom and the Facebook banner only for friends.
    /// </summary>
    public void tabSelect(GameObject lineParent = null)
    {
        if (isPopulating == true) { return; }

        // Manage filter
        if(lineParent.name == "all") {
            filter = "all";
            selectThis(_UniDropDown.selected);
        }
        else if (lineParent.name == "friends") {
            filter = "friends";
            OpenFriendsLeaders();
        }

        else if(lineParent.name == "custom") {

        }

        for (int i = 0; i < tabsLines.Length; i++) {
            NGUITools.SetActive(tabsLines[i], false);
        }

        NGUITools.SetActive(lineParent.transform.Find("line").gameObject, true);
        selectionChanged(lineParent.name);

        // Manage Ad Banner
        if (lineParent.name != "custom") {
            closeAdBanner();
        }
        else {
            openAdBanner();
        }

        // Manage Facebook Friends Banner
        if (lineParent.name != "friends") {
            closeFBBanner();
        }
        else {
            openFBBanner();
        }
    }

    /// <summary>
    /// Plays the sponsor clip forward from the start and marks it open.
    /// </summary>
    private void openAdBanner() {
        sponsoredOpened = true;
        bannerAdAnim["bannerAnimOpen"].time = 0f;
        bannerAdAnim["bannerAnimOpen"].speed = 1f;
        bannerAdAnim.Play("bannerAnimOpen");
    }

    /// <summary>
    /// Plays the same clip backward from half a second, only when it is open, so a second close
    /// does nothing.
    /// </summary>
    private void closeAdBanner() {
        if (sponsoredOpened == true) {
            bannerAdAnim["bannerAnimOpen"].time = .5f;
            bannerAdAnim["bannerAnimOpen"].speed = -1f;
            bannerAdAnim.Play("bannerAnimOpen");
            sponsoredOpened = false;
        }
    }

    /// <summary>
    /// Same open and close pair for the Facebook banner, using the second clip and its own flag.
    /// </summary>
    private void openFBBanner() {
        fbBannerOpened = true;
        bannerAdAnim["bannerAnimOpen2"].time = 0f;
        bannerAdAnim["bannerAnimOpen2"].speed = 1f;
        bannerAdAnim.Play("bannerAnimOpen2");
    }

    private void closeFBBanner() {
        if (fbBannerOpened == true) {
            bannerAdAnim["bannerAnimOpen2"].time = .5f;
            bannerAdAnim["bannerAnimOpen2"].speed = -1f;
            bannerAdAnim.Play("bannerAnimOpen2");
            fbBannerOpened = false;
        }
    }

    /// <summary>
    /// Rebuilds the grid for a board. The scroll panel is made invisible and old rows are removed.
    /// The sponsor banner and the user's own row are then filled, a row is added per entry, and the
    /// panel fades back in over one second.
    /// </summary>
    public IEnumerator PopulateLB(Leaderboard board)
    {
        if (isPopulating == true) { yield break; }
        isPopulating = true;

        LeaderboardScrollview.GetComponent<UIPanel>().alpha = 0;

        //Destroy current table list.
        foreach (Transform t in leadersgrid.GetChildList()) {
            if (t.gameObject.activeSelf == true) {
                NGUITools.Destroy(t);
            }
        }

        leadersgrid.Reposition();
        LeaderboardScrollview.ResetPosition();

        // The sponsor image loads at 320 by 75, and its callback, openBanner, slides the banner
        // in.
        if (board.sponsor != null) {
            BedBugTools.loadImageOnUITextureAndResize(bannerPic, board.sponsor.banner, 320, 75, openBanner);
        }

        // The user's row uses the board's data when the board has a named user, otherwise the
        // local profile with score 0 and the you label in place of a rank.
        if (board.user != null && board.user.name != null) {
            if (!string.IsNullOrEmpty(board.user.pic))
            {
                BedBugTools.loadImageOnUITextureAndResize(userPicTex, board.user.pic, 50, 50, FadeInOnLoad);
            }
            else {
                BedBugTools.loadImageOnUITextureAndResize(userPicTex,
                                                          "https://media.example/avatars/playerProfile.png",
                                                          50,
                                                          50,
                                                          FadeInOnLoad,
                                                          0f,
                                                          true);
            }

            // Ranks above 100 fall outside the listed rows, so the you label replaces the number;
            // for example, rank 57 shows 57 and rank 143 shows the label.
            if (board.user.rank > 100)
            {
                user_score.transform.Find("index").GetComponentInChildren<UILabel>().text = LocalizationManager.GetTermTranslation("_leaderboard_you", true, 0, true);
            }
            else
            {
                user_score.transform.Find("index").GetComponentInChildren<UILabel>().text = board.user.rank.ToString();
            }
            user_score.transform.Find("points").GetComponentInChildren<UILabel>().text = board.user.score.ToString();

            // Names with Arabic characters always get the RTL fix; others go through
            // FixRTL_IfNeeded.
            if (BedBugTools.HasArabicCharacters(board.user.name))
            {
                user_score.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.ApplyRTLfix(board.user.name, 0, true);
            }
            else
            {
                user_score.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(board.user.name, 0, true);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Main.AppUser.picture))
            {
                BedBugTools.loadImageOnUITextureAndResize(userPicTex, Main.AppUser.picture, 50, 50, FadeInOnLoad);
            }
            else {
                BedBugTools.loadImageOnUITextureAndResize(userPicTex,
                                                          "https://media.example/avatars/playerProfile.png",
                                                          50,
                                                          50,
                                                          FadeInOnLoad,
                                                          0f,
                                                          true);
            }

            user_score.transform.Find("index").GetComponentInChildren<UILabel>().text = LocalizationManager.GetTermTranslation("_leaderboard_you", true);
            user_score.transform.Find("points").GetComponentInChildren<UILabel>().text = "0";
            if (BedBugTools.HasArabicCharacters(Main.AppUser.username))
            {
                user_score.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.ApplyRTLfix(Main.AppUser.username, 0, true);
            }
            else
            {
                user_score.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(Main.AppUser.username, 0, true);
            }
        }

        // Entries past index 99 are skipped, so at most 100 rows are built; for example, 250
        // entries give 100 rows.
        for (int i = 0; i < board.leaderboad.Count; i++)
        {
            if (i > 99)
            {
                continue;
            } // the first 100 only, allready sorted

            LeaderboardScrollview.ResetPosition();
            // Row 0 uses the leader prefab, then even indices get the light prefab and odd ones
            // the dark one: indices 1, 2 and 3 give dark, light and dark.
            if (i == 0)
            {
                leader = NGUITools.AddChild(leadersgrid.gameObject, leader_user);
            }
            else if (i % 2 == 0)
            {
                leader = NGUITools.AddChild(leadersgrid.gameObject, user_light);
            }
            else
            {
                leader = NGUITools.AddChild(leadersgrid.gameObject, user_dark);
            }
            // The row is named after the entry's _id; OpenProfile and handleUserModalClose use
            // that name to find the user.
            leader.name = board.leaderboad[i]._id;
            leadersgrid.repositionNow = true;

            NGUITools.SetActive(leader, true);

            if (board.leaderboad[i].pic != null)
            {
                BedBugTools.loadImageOnUITextureAndResize(leader.transform.GetComponentInChildren<UITexture>(),
                                                          board.leaderboad[i].pic,
                                                          128, 128);
            }
            // The block sprite is visible only for users in the local blocked list.
            leader.transform.Find("block").GetComponentInChildren<UISprite>().alpha = (Main.AppUser.blockedusers.Contains(board.leaderboad[i]._id)) ? 1 : 0;
            // The displayed rank is the index plus one: index 0 shows 1.
            leader.transform.Find("index").GetComponentInChildren<UILabel>().text = (i+1).ToString();
            leader.transform.Find("points").GetComponentInChildren<UILabel>().text = board.leaderboad[i].score.ToString();


            if (string.IsNullOrEmpty(board.leaderboad[i].name))
            {
                // A missing name becomes user plus a random integer from 1 to 19, since the int
                // Range excludes its upper bound; it can change on each rebuild.
                leader.transform.Find("name").GetComponentInChildren<UILabel>().text = "user" + Mathf.FloorToInt(UnityEngine.Random.Range(1, 20));
            }
            else if (BedBugTools.HasArabicCharacters(board.leaderboad[i].name))
            {
                leader.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.ApplyRTLfix(board.leaderboad[i].name, 0, true);
            }
            else
            {
                leader.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(board.leaderboad[i].name, 0, true);
            }
        }

        if (friends)
        {
            NGUITools.SetActive(InvButton, true);
        }
        else {
            NGUITools.SetActive(InvButton, false);
        }

        Loader.Visible(false);
        // The flag is cleared before the delayed scroll reset, so tabs respond again as soon as
        // the rows exist.
        isPopulating = false;

        leadersgrid.repositionNow = true;
        // reposition resets the scroll after 0.1 s, giving the grid time to apply repositionNow
        // first.
        StartCoroutine(reposition());
        TweenAlpha.Begin(LeaderboardScrollview.gameObject, 1f, 1f);
    }

    /// <summary>
    /// Callback of the sponsor image load: slides the banner in from time 0 and resets the scroll
    /// half a second later.
    /// </summary>
    void openBanner(UITexture obj) {

        playBannerAnim(0, 1);

        bannerOpened = true;
        StartCoroutine(repoGrid());
    }

    void playBannerAnim(float time, float speed) {
        bannerAdAnim["bannerAnimOpen"].time = time;

        bannerAdAnim["bannerAnimOpen"].speed = speed;

        bannerAdAnim.Play("bannerAnimOpen");
    }

    /// <summary>
    /// Fades a loaded avatar texture to full alpha over half a second.
    /// </summary>
    void FadeInOnLoad(UITexture texture) {
        TweenAlpha.Begin(texture.gameObject, 0.5f, 1f);
    }

    IEnumerator repoGrid() {
        yield return new WaitForSeconds(.5f);
        LeaderboardScrollview.ResetPosition();
    }

    IEnumerator reposition() {
        yield return new WaitForSeconds(.1f);
        LeaderboardScrollview.ResetPosition();
    }

    /// <summary>
    /// Removes the active rows when the view leaves, so the next entry starts from an empty grid.
    /// </summary>
    public void onTransitionOutStart()
    {

        //Destroy current table list.
        foreach (Transform t in leadersgrid.GetChildList())
        {
            if (t.gameObject.activeSelf == true)
            {
                NGUITools.Destroy(t);
            }
        }
    }

    /// <summary>
    /// Builds a query string for the week that contains today, with weeks starting on Sunday. On a
    /// Wednesday DayOfWeek is 3, so 3 days are subtracted to reach Sunday, and the end is the next
    /// Sunday, 7 days on. Dates are written day/month/year and the country is inserted as it is.
    /// </summary>
    string CalculateWeek()
    {
        DateTime termStart = DateTime.Today;

        // Get current day of week:
        var dayOfWeek = DateTime.Today.DayOfWeek;
        // Calculate how many days to subtract, assuming Sunday is treated as the first day of the week:
        int daysToSubtract = -1 * (int)dayOfWeek;

        // Subtract that many from days from today:
        termStart = termStart.AddDays(daysToSubtract);

        // Add seven days for the end of the week
        DateTime SevenDaysLater = termStart.AddDays(7);

        var query = "{\"conditions\": {\"country\":" + Main.AppUser.country + ",\"created\": {\"$gte\": " + termStart.ToString("dd/MM/yyyy") + ",\"$lte\": " + SevenDaysLater.ToString("dd/MM/yyyy") + "}}";

        return query;
    }

    /// <summary>
    /// Opens the profile modal for a tapped row, whose name is the user id; the user's own row
    /// opens nothing. The close handler is attached once per open.
    /// </summary>
    public void OpenProfile(GameObject go)
    {
        if (go.name != Main.AppUser._id) {
            UserModalController.ViewUser(go.name, true);
            UserModalController.OnModalClose += handleUserModalClose;
        }
    }

    /// <summary>
    /// Detaches itself first, so it runs once per opened modal. It then finds the row for the
    /// returned id and shows or hides its block sprite from the current blocked list; an empty id
    /// or a missing row changes nothing.
    /// </summary>
    void handleUserModalClose(string userId)
    {
        UserModalController.OnModalClose -= handleUserModalClose;
        
        if (!string.IsNullOrEmpty(userId)) {

            Transform row = leadersgrid.transform.Find(userId);

            if (row != null) {
                Transform block = row.Find("block");
                if (block != null) {
                    block.GetComponentInChildren<UISprite>().alpha = (Main.AppUser.blockedusers.Contains(userId)) ? 1 : 0;
                }
            }
        }
    }

    /// <summary>
    /// Target type for one entry of the Graph friends data; the field names match the JSON keys.
    /// </summary>
    private class Friend {
        public string id;
        public string name;
    }
}
