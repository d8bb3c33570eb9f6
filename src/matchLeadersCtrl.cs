/*
 * Runs the match leaderboard panel: tab highlight lines, the global match board, and a friends
 * board that needs a Facebook account linked to the app user. The global board is a GET to the
 * leaderboard service. The friends board gets the friend ids from the Graph API and POSTs them.
 * Both answers end in OnGetMatchLeaders, which fills the user area and a grid of rows. When
 * Facebook is not linked yet, FacebookConnect, FBLogin, OnFBLogin or OnGetData, and
 * OnConnectCallback save the social id before asking for friends. The friends flag is set when a
 * board is opened and read when the response comes back, to decide whether the invite button
 * shows.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using BestHTTP;
using System.Collections.Generic;
using I2.Loc;
using LitJson;

public class matchLeadersCtrl : MonoBehaviour {

	public int lineToOpen;
	/// <summary>
	/// Highlight lines for the tabs. At most one is active at a time.
	/// </summary>
	public GameObject[] Lines = new GameObject[5];
	public Pool pool;
	private string leaderboard_endpoint = "/leaderboards/";
	public UIGrid leaders_grid;
	public GameObject leader_user;
	public GameObject user_dark;
	public GameObject user_light;
	public GameObject user;
	public GameObject InvButton;
    public Animation cardplayAnim;
    public bool cardPlayOpen=false;
    public bool friends = false;
	
	// Use this for initialization
	void Start () {
		for (int i=0; i<Lines.Length; i++) { 
			NGUITools.SetActive(Lines[i], false);
		}
		// lineToOpen must be a valid index into Lines, or this throws.
		NGUITools.SetActive(Lines[lineToOpen], true);
	}
	
	public void openline(int num)
	{
		for (int i=0; i<Lines.Length; i++) { 
			NGUITools.SetActive(Lines[i], false);
		}
		
		NGUITools.SetActive(Lines[num], true);
	}

    public void tabSelect(GameObject lineParent)
    {
        for (int i = 0; i<Lines.Length; i++)
        {
            NGUITools.SetActive(Lines[i], false);
        }

        // Activates the "line" child of the given tab, which need not be one of the entries in
        // Lines.
        NGUITools.SetActive(lineParent.transform.Find("line").gameObject, true);
    }
	
	public void openMatchLeaders()
	{
		friends=false;
		NGUITools.SetActive(InvButton, friends);
		
		// Only active rows are destroyed, so inactive children of the grid are kept.
		foreach (Transform child in leaders_grid.GetChildList ())
		{
			if(child.gameObject.activeSelf){
				NGUITools.Destroy (child.gameObject);
			}
		}
		
		openline(0);
		
        Debug.Log(Main.Settings.apis["leaderpay"] + leaderboard_endpoint + Main.AppUser._id + "/GR/match/" + MatchCtrl.matchid);
        // Global board for this user and match. The response goes to OnGetMatchLeaders.
        BedbugRest.API.GetAll(Main.Settings.apis["leaderpay"]+leaderboard_endpoint+Main.AppUser._id+"/GR/match/"+MatchCtrl.matchid, OnGetMatchLeaders);
		Loader.Visible(true);
	}
	
	public void OpenFriendsMatchLeaders()
	{
		friends=true;
		NGUITools.SetActive(InvButton, friends);
		openline(1);
		
		foreach (Transform child in leaders_grid.GetChildList ())
		{
			if(child.gameObject.activeSelf){
				NGUITools.Destroy (child.gameObject);
			}
		}
		
		// Logged in: ask for friends right away. No social id stored locally or on the user: ask
		// first with a modal. Otherwise run the connect flow.
		if(FB.IsLoggedIn){	
			Loader.Visible(true);
			FB.API("me?fields=friends",HttpMethod.GET,OnGetFriends);

        } else if (string.IsNullOrEmpty(PlayerPrefs.GetString("social_id")) && string.IsNullOrEmpty(Main.AppUser.social_id))
            {
                FBModal.Instance.PopModal(PopFBModal);
            }
            else {
            FacebookConnect(); }
		
	}

    /// <summary>
    /// Any answer other than "yes" falls back to the global board.
    /// </summary>
    public void PopFBModal(string answer)
    {
        if(answer == "yes")
        {
            Loader.Visible(true);
            FacebookConnect();
        }
        else
        {
            openline(0);
            openMatchLeaders();
            return;
        }
    }

	public void FacebookConnect()
	{
		// The SDK must be initialized before the login state can be read, so FBLogin runs as the
		// Init callback when needed.
		if (!FB.IsInitialized) {
			FB.Init(FBLogin);
		}else{
			FBLogin();
		}
	}
	
	public void FBLogin()
	{
	    if (FB.IsLoggedIn)
	    {
            // An account that already has a social id is not linked again; a message is shown and
            // the friends board is requested.
            if(!string.IsNullOrEmpty(Main.AppUser.social_id))
            {
                MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("_facebook_already_connected", true, 35, true), string.Empty, "evmevik-Logo", 5);
                FB.API("me?fields=friends",HttpMethod.GET,OnGetFriends);
                return;
            }
            

            // The Graph id from this call becomes the user's social_id in OnGetData.
            FB.API("me?fields=id,name,email", HttpMethod.GET, OnGetData);
	    }
	    else
	    {
           

            // Login continues in OnFBLogin.
            FB.LogInWithReadPermissions(new List<string>() { "email,user_friends" }, OnFBLogin);
	    }
	}
	
	public void OnFBLogin(ILoginResult fbresult)
	{
	    if (fbresult.Error != null)
	    {
	        Debug.Log(fbresult.Error);
			Loader.Visible(false);
	        return;
	    }

        // The connect event is logged only while the user has no social id yet.
        if (string.IsNullOrEmpty(Main.AppUser.social_id))
        {
            ReportingModule.LogEvent("Facebook Connect");
        }
        
        JsonData Data = JsonMapper.ToObject(fbresult.RawResult);
	    // The social id is saved locally and sent to the users service only when the login result
	    // contains user_id.
	    if (Data.Keys.Contains("user_id"))
	    {
	        Debug.Log(Data["user_id"].ToString());

	        PlayerPrefs.SetString("social_id", AccessToken.CurrentAccessToken.UserId);

	        Hashtable data = new Hashtable();
	        data.Add("social_id", Data["user_id"].ToString());

	        BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, data, OnConnectCallback, Main.AppUser.token);
	    }
	}

    public void OnGetData(IGraphResult result)
	{
        if (result.Error != null)
        {
            Debug.Log(result.Error);
			Loader.Visible(false);
            return;
        }

        JsonData Data = JsonMapper.ToObject(result.RawResult);
		
		Hashtable userdata = new Hashtable();
	    // The Graph "id" field becomes the social_id sent to the users service.
	    userdata.Add("social_id", Data["id"].ToString());

        BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, userdata, OnConnectCallback, Main.AppUser.token);
	}

    public void OnConnectCallback(HTTPRequest req, HTTPResponse res)
    {
        Debug.Log(res.DataAsText);

        // On success, the social id is stored both in PlayerPrefs and on Main.AppUser, and then
        // the friends board is loaded. Any other status logs out of Facebook and shows the
        // "mess_facebookAlready" message.
        if (res.StatusCode == 200)
        {
            MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_facebookConnected", true, 35, true), string.Empty, "evmevik-Logo", 5);

            PlayerPrefs.SetString("social_id", AccessToken.CurrentAccessToken.UserId);

            FB.API("me?fields=friends", HttpMethod.GET, OnGetFriends);
			
			Main.AppUser.social_id = AccessToken.CurrentAccessToken.UserId;
				
		}
		else{
			FB.LogOut();
			Loader.Visible(false);
			MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_facebookAlready", true, 35, true), string.Empty, "evmevik-Logo", 5);
		} 
	}
	
	private void OnGetFriends(IGraphResult result)
	{
		List<string> IdList = new List<string>();
		Debug.Log(result.RawResult);
		
		JsonData Data = JsonMapper.ToObject(result.RawResult);
		
		
		// Continues only when there is a friends object whose summary count and data list are both
		// above zero. Otherwise the loader is hidden and no board request is made.
		if(Data.Keys.Contains("friends") && (int) Data["friends"]["summary"]["total_count"] > 0 &&  Data["friends"]["data"].Count > 0)
		{
			if(Data["friends"]["data"][0].Count > 0)
			{
				Debug.Log(Data["friends"]["data"].ToJson());
				
				List<Friend> friends = JsonMapper.ToObject<List<Friend>>(Data["friends"]["data"].ToJson());
				
				
				foreach(Friend frnd in friends)
				{
					IdList.Add(frnd.id);
				}
			}


            // The user's own social id is added to the friend ids so the user is part of the
            // friends board.
            IdList.Add(Main.AppUser.social_id);

            Hashtable data = new Hashtable();
			data.Add("friends", IdList);
			
			BedbugRest.API.PostOne(Main.Settings.apis["leaderpay"]+"/leaderboards/"+Main.AppUser._id+"/friends/match/"+MatchCtrl.matchid, data, OnGetMatchLeaders);
		}
		else {
			Loader.Visible(false);
		}
	}
	
	public void InviteFriends()
	{
		// The invite is logged in the result callback whatever the result is.
		FB.AppRequest( "Download Evmevik, Connect your Facebook, Play together", 
		              null,
		              null,
		              null, null, null, null,
		              delegate (IAppRequestResult result) {	
			Debug.Log(result.RawResult);
			ReportingModule.LogEvent("Facebook Friend Invited", new Dictionary<string, string>());
		});
	}
	
	public void OnInviteFinished(IAppInviteResult result)
	{
		Debug.Log(result.RawResult);
		
	}
	
	private class Friend
	{
		public string id;
		public string name;
	}
	
	/// <summary>
	/// Shared callback for the global and friends boards. It shows the invite button for the
	/// friends board only.
	/// </summary>
	public void OnGetMatchLeaders(HTTPRequest req, HTTPResponse res)
	{	
		Loader.Visible(false);
		Debug.Log(res.DataAsText);

        NGUITools.SetActive(InvButton, friends);

        // Any status other than 200 or 304 shows the raw response body as a message and leaves the
        // grid empty.
        if (res.StatusCode != 200 && res.StatusCode != 304)
        {// ERROR OR UPDATE
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5);
            return;
        }


        Leaderboard Data = JsonMapper.ToObject<Leaderboard>(res.DataAsText);

		// First populate User Info Area and then create Grid items
		// LOAD Picture
        BedBugTools.loadImageOnUITextureAndResize(user.transform.GetComponentInChildren<UITexture>(), Data.user.pic, 128, 128);
		
		user.transform.Find("Level_widget").GetComponentInChildren<level_widget_controller>().level = Data.user.level;
		
        // Ranks above 100 show the "_leaderboard_you" term instead of a number. For example, rank
        // 250 shows the term and rank 7 shows "7".
        if(Data.user.rank > 100)
        {
            user.transform.Find("index").GetComponentInChildren<UILabel>().text = I2.Loc.LocalizationManager.GetTermTranslation("_leaderboard_you", true);
        }
        else
        {
            user.transform.Find("index").GetComponentInChildren<UILabel>().text = Data.user.rank.ToString();
        }
		user.transform.Find("points").GetComponentInChildren<UILabel>().text = Data.user.score.ToString();
        
        // Names with Arabic characters always get the RTL fix. Other names get it only if needed.
        if(BedBugTools.HasArabicCharacters(Data.user.name))
        {
            user.transform.Find("name").GetComponentInChildren<UILabel>().text = I2.Loc.LocalizationManager.ApplyRTLfix(Data.user.name, 0, true);
        }else
        {
            user.transform.Find("name").GetComponentInChildren<UILabel>().text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(Data.user.name, 0, true);
        }

		
		for (int i=0; i<Data.leaderboad.Count; i++) {
			// At most 100 rows are built. Indexes 100 and up are skipped, but the loop still runs
			// through them.
			if(i > 99) continue;
			GameObject child;
			
			// Row 0 uses the leader template. After that, even indexes use the light template and
			// odd indexes use the dark one, so row 1 is dark and row 2 is light.
			if(i == 0) child = NGUITools.AddChild(leaders_grid.gameObject, leader_user); //LEADER!!
			else if(i % 2 == 0) child = NGUITools.AddChild(leaders_grid.gameObject, user_light);
			else child = NGUITools.AddChild(leaders_grid.gameObject, user_dark);
				
			child.name = Data.leaderboad[i]._id;
			
			NGUITools.SetActive(child, true);

            // LOAD Picture
            if (Data.leaderboad[i].pic != null)
            {
                BedBugTools.loadImageOnUITextureAndResize(child.transform.GetComponentInChildren<UITexture>(), Data.leaderboad[i].pic, 128, 128);
            }

            // The block icon is fully visible for users in the app user's blocked list and hidden
            // for everyone else.
            child.transform.Find("block").GetComponentInChildren<UISprite>().alpha = (Main.AppUser.blockedusers.Contains(Data.leaderboad[i]._id)) ? 1 : 0;
			// The displayed position is one-based, so index 0 shows as 1.
			child.transform.Find("index").GetComponentInChildren<UILabel>().text = (i+1).ToString();
			child.transform.Find("points").GetComponentInChildren<UILabel>().text = Data.leaderboad[i].score.ToString();
            if (BedBugTools.HasArabicCharacters(Data.leaderboad[i].name))
            {
                child.transform.Find("name").GetComponentInChildren<UILabel>().text = I2.Loc.LocalizationManager.ApplyRTLfix(Data.leaderboad[i].name, 0, true);
            }
            else
            {
                child.transform.Find("name").GetComponentInChildren<UILabel>().text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(Data.leaderboad[i].name, 0, true);
            }

		}
		
		// The grid is laid out and the scroll view reset after every row is added, so the list
		// starts at the top.
		leaders_grid.Reposition();
		leaders_grid.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();
		
		Loader.Visible(false);
	}
	
	public void closeLeaders()
	{
		foreach (Transform child in leaders_grid.GetChildList ())
		{
			if(child.gameObject.activeSelf){
				NGUITools.Destroy (child.gameObject);
			}
		}
	}

}
