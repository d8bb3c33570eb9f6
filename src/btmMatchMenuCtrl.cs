/*
 * Bottom menu of the match screen. It switches which of the Lines objects is active, toggles a
 * "more" panel and a card-play panel with legacy Animation clips, and fills a leaderboard grid for
 * the current match. The open and close methods mostly pair closeMore with openline and read or
 * clear flags in matchControl.optionOpened to choose the line. Leaderboard rows are named after
 * user ids, which OpenProfile and handleUserModalClose use to identify a row. Opening card play
 * registers an overlay history entry and subscribes to Main.onOverlayItemClosed until the next
 * close event.
 */
using UnityEngine;
using I2.Loc;
using LitJson;
using BestHTTP;
using System;


public class btmMatchMenuCtrl : MonoBehaviour {

    /// <summary>
    /// Index into Lines that is shown at Start; it must be within the array bounds.
    /// </summary>
    public int lineToOpen;

	/// <summary>
	/// Indicator objects of which openline leaves just the requested one active.
	/// </summary>
	public GameObject[] Lines = new GameObject[5];

	public Pool pool;
    public GameObject playcards; 
	public bool openedMore;
	public Animation moreAnim;

    public UIGrid leaders_grid;
	public UIGrid prizes_grid;
	public UITable polls_grid;

	public matchLeadersCtrl MatchLeadersCtrl;
    public GameObject leader_user;
    public GameObject user_dark;
    public GameObject user_light;
	public GameObject user;

	/// <summary>
	/// Path segment placed between the leaderpay base URL and the user id in the match leaderboard
	/// request.
	/// </summary>
	private string leaderboard_endpoint = "/leaderboards/";


	public GameObject prizePrefab; 
	public Animation cardplayAnim;
	public bool cardPlayOpen;

    public MatchCtrl matchControl;



	// Use this for initialization
	void Start () {
		for(int m = 0; m < Lines.Length; m++){
			NGUITools.SetActive(Lines[m],false);
		}
		NGUITools.SetActive(Lines[lineToOpen],true);


	}

	public void openline(int num){
		for(int m = 0; m < Lines.Length; m++){
			NGUITools.SetActive(Lines[m],false);
		}

		NGUITools.SetActive(Lines[num],true);
	}

	public void openMatchLeaders(){
		// Active rows from a previous load are removed before the new request, so results do not
		// pile up.
		foreach (Transform child in leaders_grid.GetChildList()) {
			if(child.gameObject.activeSelf){
				NGUITools.Destroy(child.gameObject);
			}
		}


		if(!matchControl.optionOpened["matchLeaders"]){
		openline(2);
		} else{
		openline(0);
		}

		closeMore();

        // Requests the match leaderboard for the signed-in user and this match; OnGetMatchLeaders
        // fills the grid when it returns.
        BedbugRest.API.GetAll(Main.Settings.apis["leaderpay"] + leaderboard_endpoint + Main.AppUser._id + "/GR/match/" + MatchCtrl.matchid, OnGetMatchLeaders);

        Loader.Visible(true);

    }

    public void OnGetMatchLeaders(HTTPRequest req, HTTPResponse res)
    {
        // Only 200 and 304 count as success. Because && binds tighter than ||, a null response
        // also lands here. On failure the loader is hidden and the response body, if any, is shown
        // as a message.
        if (res == null || res.StatusCode != 200 && res.StatusCode != 304)
        {
            Loader.Visible(false);
            if (res != null) MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f);
            return;
        }

        MatchLeadersCtrl.openline(0);

        // The reply carries the caller's own entry in user and the ranked list in leaderboad.
        Leaderboard leaderboard = LitJson.JsonMapper.ToObject<Leaderboard>(res.DataAsText);


        if (leaderboard.user != null && !string.IsNullOrEmpty(leaderboard.user.pic))
        {
            // load imgae texture
            BedBugTools.loadImageOnUITextureAndResize(user.transform.GetComponentInChildren<UITexture>(), leaderboard.user.pic, 128, 128);

        }

      if(leaderboard.user != null){
            // Ranks above 100 show the localized "you" label instead of a number, in line with the
            // at most 100 rows listed below.
            if(leaderboard.user.rank > 100){
                user.transform.Find("index").GetComponentInChildren<UILabel>().text = LocalizationManager.GetTermTranslation("_leaderboard_you");

            }else{
                user.transform.Find("index").GetComponentInChildren<UILabel>().text = leaderboard.user.rank.ToString();
            }

          user.transform.Find("points").GetComponentInChildren<UILabel>().text = leaderboard.user.score.ToString()+"pts";
            // Names containing Arabic characters always get ApplyRTLfix; all others go through
            // FixRTL_IfNeeded.
            if(BedBugTools.HasArabicCharacters(leaderboard.user.name)){
                user.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.ApplyRTLfix(leaderboard.user.name);
            }else{
                user.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(leaderboard.user.name);


            }

      }

        for (int i = 0; i < leaderboard.leaderboad.Count; i++)
        {
            // Entries after the hundredth are skipped, so at most 100 rows are built; e.g. 150
            // entries give rows only for indices 0 to 99.
            if (i > 99)
                continue;

            GameObject row;

            // The first entry uses the leader prefab. Later entries alternate between light on
            // even and dark on odd indices, e.g. 1 is dark, 2 light, 3 dark.
            if (i == 0)
            {
                row = NGUITools.AddChild(leaders_grid.gameObject, leader_user);
            }
            else
            {
                if (i % 2 == 0)
                {
                    row = NGUITools.AddChild(leaders_grid.gameObject, user_light);
                }
                else
                {
                    row = NGUITools.AddChild(leaders_grid.gameObject, user_dark);
                }
            }
           
            // The row is named with the user id, so OpenProfile can read the id from the clicked
            // object and handleUserModalClose can find the row with Transform.Find.
            row.name = leaderboard.leaderboad[i]._id;
            NGUITools.SetActive(row, true);

            
            if (leaderboard.leaderboad[i].pic != null)
            {
                // load imgae texture
                BedBugTools.loadImageOnUITextureAndResize(row.transform.GetComponentInChildren<UITexture>(), leaderboard.leaderboad[i].pic, 128, 128);

            }

            row.transform.Find("Level_widget").GetComponentInChildren<level_widget_controller>().level = leaderboard.leaderboad[i].level;
            // The block icon is visible only for users in the signed-in user's blocked list.
            row.transform.Find("block").GetComponentInChildren<UISprite>().alpha = Main.AppUser.blockedusers.Contains(leaderboard.leaderboad[i]._id) ? 1 : 0;

            // The displayed rank is the list position plus one, not a rank field of the entry.
            row.transform.Find("index").GetComponentInChildren<UILabel>().text = (i + 1).ToString();

            row.transform.Find("points").GetComponentInChildren<UILabel>().text = leaderboard.leaderboad[i].score.ToString()+"pts";
            if(BedBugTools.HasArabicCharacters(leaderboard.leaderboad[i].name)){
                row.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.ApplyRTLfix(leaderboard.leaderboad[i].name);
            }else{
            row.transform.Find("name").GetComponentInChildren<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(leaderboard.leaderboad[i].name);
            }
        }

        // Reposition lays out the new rows, and resetting the parent scroll view returns it to the
        // first entry.
        leaders_grid.Reposition();
        leaders_grid.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();

        Loader.Visible(false);
    }
				

	public void openMatchNews(){
		closeMore ();
		openline(1);
	}

	public void openMatchPrizes(){
		closeMore();
		openline(1);
		if(pool == null){
            Debug.Log("null pool");
			return;
		}

	}

	public void openPolls(){
		openline(4);
		closeMore();

        if(pool == null){
            Debug.Log("null pool");
            return;
        }

    }

    public void open2dMatch()
    {
        MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("2d_match_message", true, 35), string.Empty, "evmevik-Logo", 5f);

    }

    // openNews
    public void openNews()
    {
        // Loads up to 30 news publications related to the current match.
        NewsController.LoadNews(new publicationQuerry() { limit = 30, type = "News", related = MatchCtrl.matchid });
    }


	public void closeLeaders(){
		foreach (Transform child in leaders_grid.GetChildList()) {
			if(child.gameObject.activeSelf){
				NGUITools.Destroy(child.gameObject);
			}
		}
		matchControl.optionOpened["matchLeaders"] = false;
		openline(2);
		closeMore();
	}

	public void closePrizes(){
		foreach (Transform child in prizes_grid.GetChildList())
        {
            if (child.gameObject.activeSelf)
            {
                NGUITools.Destroy(child.gameObject);
            }
        }

			closeMore();
			openline(2);
	}

	public void closePolls(){
		foreach (Transform child in polls_grid.GetChildList())
        {
            if (child.gameObject.activeSelf)
            {
                NGUITools.Destroy(child.gameObject);
            }
        }
		closeMore();
        matchControl.optionOpened["matchPolls"] = false;
        openline(2);
    }

    

	public void closeStats()
    {
        matchControl.optionOpened["matchStats"] = false;
        openline(2);
    }

    public void openMatchStats(){
        closeMore();

        if (!matchControl.optionOpened["matchStats"])
        {
            openline(2);
        }
        else
        {
            openline(3);
        }

	}

	public void openMore(){
		openline(4);
		if(openedMore){
			moreAnim["moreOpen"].time = 1;
			moreAnim["moreOpen"].speed = -2;
			moreAnim.Play("moreOpen");
			openline(2);
			openedMore = false;
		}else{
			moreAnim["moreOpen"].time = 0;
			moreAnim["moreOpen"].speed = 1;
			moreAnim.Play("moreOpen");
			openedMore = true;
		}
	}

	public void openPlayCards()
    {
        // Card play does not open for a completed match or when no cards remain.
        if (matchControl.liveMatch.matchData.completed || MatchCtrl.cardsLeft == 0)
        {
            return;
        }

        // Registering the overlay routes its close to onOverlayItemClosed, which sends the card
        // panel back and closes the toggle.
        Main.registerOverlayHistory("Match", "cardPlayOverlay");
        // Each call adds one subscription, and each close event removes one.
        Main.onOverlayItemClosed += onOverlayItemClosed;

        playcards.GetComponent<PlayCardCtrl>().CardsOpenCheck = true;
        TweenAlpha.Begin(playcards,0.5f,1);
		openline(2);
		closeMore();
		cardPlayToggle();
	}

    private void onOverlayItemClosed(historyOverlayItem obj)
    {
        Debug.Log("MATCHMENUCTRL: OnOverlayItemClosed");

        if (obj.overlayName == "cardPlayOverlay")
        {
           
            playcards.GetComponent<PlayCardCtrl>().goBack();

            closeToggle();
        }
        // The handler removes itself after any close event, including events for other overlays,
        // so later closes no longer reach this menu.
        Main.onOverlayItemClosed -= onOverlayItemClosed;
    }

    public void closeMore(){
		// Unlike openMore, this acts only while the panel is open, so calling it when closed does
		// nothing.
		if(openedMore){
			
			moreAnim["moreOpen"].time = 1;
			moreAnim["moreOpen"].speed = -2;
			moreAnim.Play("moreOpen");
			openedMore = false;
			openline(2);
		}
	}

	public void changeScrollviewDepth(GameObject parent,string tag, int depth){
				// Only direct children with the given tag get the depth; deeper descendants are
				// not touched.
				foreach (Transform child in parent.transform) {
				if(child.gameObject.tag == tag){
					child.GetComponent<UIPanel>().depth = depth;
				}
		}
	}
        void onTransitionInStart(viewData _viewdata = null)
    {
        print("Do something when the transition In Starts");
    }

    void onTransitionOutStart()
    {
        print("Do something when the transition Out Starts");
    }


	/// <summary>
	/// Opening plays cardplaytoggle forward from time 0, and closing plays it backward from 0.5 s;
	/// cardPlayOpen records the resulting state.
	/// </summary>
	public void cardPlayToggle(){
		
		if(cardPlayOpen){
			cardplayAnim["cardplaytoggle"].speed = -1;
			cardplayAnim["cardplaytoggle"].time = 0.5f;
			cardplayAnim.Play("cardplaytoggle");
			cardPlayOpen = false;
		}else{
			cardplayAnim["cardplaytoggle"].speed = 1;
			cardplayAnim["cardplaytoggle"].time = 0f;
			cardplayAnim.Play("cardplaytoggle");
			cardPlayOpen = true;
		}
	}

	/// <summary>
	/// Close-only half of cardPlayToggle; it does nothing when the panel is already closed.
	/// </summary>
	public void closeToggle(){
		 if(cardPlayOpen){
			cardplayAnim["cardplaytoggle"].speed = -1;
			cardplayAnim["cardplaytoggle"].time = 0.5f;
			cardplayAnim.Play("cardplaytoggle");
			cardPlayOpen = false;
		}
	}

	public void playPulse(){
		cardplayAnim.Play("playpulse");
	}
    /// <summary>
    /// Opens the profile.
    /// </summary>
    /// <param name="go">Go.</param>
    public void OpenProfile(GameObject go)
    {
        // Clicks on the signed-in user's own row do nothing. Any other row opens the user modal
        // for this match and listens for its closing.
        if (go.name != Main.AppUser._id)
        {
            UserModalController.ViewUserInMatch(go.name, MatchCtrl.matchid, true);
            UserModalController.OnModalClose += handleUserModalClose;
        }
    }

    /// <summary>
    /// The modal passes back a user id. The row with that name has its block icon refreshed from
    /// the current blocked list, and the handler unsubscribes itself first.
    /// </summary>
    private void handleUserModalClose(string obj)
    {
        UserModalController.OnModalClose -= handleUserModalClose;
        if (!string.IsNullOrEmpty(obj))
        {
            Transform buddyPanel = leaders_grid.transform.Find(obj);
            if (buddyPanel != null)
            {
                Transform block = buddyPanel.Find("block");
                if (block != null)
                    block.GetComponentInChildren<UISprite>().alpha = Main.AppUser.blockedusers.Contains(obj) ? 1 : 0;
            }
        }
    }
}
