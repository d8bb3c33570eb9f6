/*
 * Drives a single modal that shows another user's profile. ViewUser or ViewUserInMatch resets the
 * panel, sets the timeline and stats buttons, and requests the user's stats; the static
 * handleUserObject parses the reply into _profile, and consumeProfile fills in the widgets. From
 * the profile the user can open an interactions panel, a match timeline of played cards, or the
 * stats view, and can block or unblock the user; paid features go through PaymentModule callbacks
 * when the VIP check fails. All static entry points go through _instance, which Awake sets.
 * closeModal steps back one layer per call, and closeModalOnViewChange tears everything down at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BestHTTP;
using I2.Loc;
using LitJson;
using BedbugRest;

public class UserModalController : MonoBehaviour {
    public UIWidget mainWidget;
    public GameObject loader;
    public string testId;

    [Space(10)]
    public UITexture userPicture;
    public UILabel userName;
    public GameObject backupPicture;

    [Space(10)]
    public UIWidget profileWidget;
    public UIWidget interactionsWidget;
    public UIWidget timelineWidget;

    public ButtonStates timelineButtonState;
    public ButtonStates statsButtonState;

    [Space(10)]
    public UIScrollView timelineScroll;
    public UITable timelineTable;
    public GameObject cardviewPrefab;
    public GameObject overallcardviewPrefab;

    [Space(10)]
    public GameObject BlockButton;
    public GameObject UnBlockButton;

    /// <summary>
    /// Set in Awake; every static entry point and handleUserObject dereference it, so a controller
    /// must have awoken before any call.
    /// </summary>
    public static UserModalController _instance;

    public UILabel status_label;
    public UISprite status_sprite;

    /// <summary>
    /// Written only by ViewUserInMatch and not cleared by resetModal; openTimeline returns early
    /// while it is empty, and both openTimeline and openStats pass it to Main.canUseVipFeatures.
    /// </summary>
    private string matchid = string.Empty;

    /// <summary>
    /// Raised with the viewed user's id on a full close, and only when a profile had loaded.
    /// </summary>
    public static Action<string> OnModalClose;

	/// <summary>
	/// Filled lazily with FindObjectOfType by openTimeline and handleGameCardsResponse; the card
	/// handler reads team logos from it.
	/// </summary>
	private MatchCtrl MatchInfo;

    /// <summary>
    /// _instance is assigned before the testId check because ViewUser reads it; a non-empty testId
    /// opens that user at once without view-change hooks.
    /// </summary>
    private void Awake() {
        _instance = this;

        if ( !string.IsNullOrEmpty(testId))
        {
            ViewUser( testId, false );
        }
    }

    /// <summary>
    /// Registers closeModal as the Android back action, so each back press closes one layer. Free
    /// customers get timeline state 2 and stats state 1; everyone else gets 2 and 0. The modal
    /// becomes visible straight away with the loader showing, and handleUserObject fills it in
    /// later.
    /// </summary>
    public static void ViewUser(string uid, bool useViewHooks = true) {

        Main.registeredAndroidBackMethod = new EventDelegate( _instance, "closeModal" );

        if (useViewHooks)
        {
            // Each call adds one more handler; a full closeModal or closeModalOnViewChange removes it.
            Main.onViewChange += _instance.closeModalOnViewChange;
        }

        // Runs before the request so a previous user's picture, name and block buttons are not
        // shown while the new profile loads.
        _instance.resetModal();

        if (Main.AppUser.customerType == "free")
        {
			_instance.timelineButtonState.setState( 2 );
			_instance.statsButtonState.setState( 1 );
        }
        else
        {
            _instance.timelineButtonState.setState(2);
            _instance.statsButtonState.setState(0);
        }

        // For uid "abc" this requests the users API path followed by "/abc/stats".
        API.GetOne( Main.Settings.apis["users"] + "/" + uid + "/stats", handleUserObject );

        _instance.mainWidget.alpha = 1;
    }

    /// <summary>
    /// Same flow as ViewUser, except that it does not register a back action. It picks button
    /// states from Main.canUseVipFeatures(mid): 1 and 1 when that returns false, 0 and 0 when it
    /// returns true. It also stores mid for the timeline.
    /// </summary>
    public static void ViewUserInMatch( string uid, string mid, bool useViewHooks = true ) {

        if( useViewHooks )
        {
            Main.onViewChange += _instance.closeModalOnViewChange;
        }

        _instance.resetModal();

        if (!Main.canUseVipFeatures(mid))
        {
            _instance.timelineButtonState.setState(1);
            _instance.statsButtonState.setState(1);
        }
        else
        {
            _instance.timelineButtonState.setState(0);
            _instance.statsButtonState.setState(0);
        }

        _instance.matchid = mid;

        API.GetOne(Main.Settings.apis["users"] + "/" + uid + "/stats", handleUserObject);

        _instance.mainWidget.alpha = 1;
    }

    /// <summary>
    /// Puts the modal back to its loading look: loader on, picture and name cleared, Block shown
    /// and Unblock hidden, profile and interactions hidden, and the background snapped to height
    /// 422 with zero duration. It does not touch timelineWidget, matchid or the open flags.
    /// </summary>
    private void resetModal()
    {
        loader.SetActive(true);

        userPicture.mainTexture = null;
        backupPicture.GetComponent<UISprite>().alpha = 0;
        userName.text = string.Empty;

        BlockButton.SetActive( true );
        UnBlockButton.SetActive( false );

        profileWidget.alpha = 0;
        interactionsWidget.alpha = 0;
        TweenHeight.Begin(modalBg, 0f, 422);
    } 

    /// <summary>
    /// When true, closeModal only leaves the interactions panel instead of closing the whole modal.
    /// </summary>
    private bool interactionsOpen;

    /// <summary>
    /// Needs _profile loaded by handleUserObject. For an online user it swaps the profile for the
    /// interactions panel and shrinks the background to 300 over 0.1s; otherwise it only shows a
    /// localized message for five seconds.
    /// </summary>
    public void openInteractions()
    {
        if ( _profile.user.isOnline )
        {
			interactionsOpen = true;

			this.profileWidget.gameObject.SetActive(false);
			interactionsWidget.alpha = 1;

			TweenHeight.Begin(modalBg, 0.1f, 300);
		}
		else
		{
			MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("user_not_online", true, 35, true), string.Empty, "evmevik-Logo", 5f );
        }
    }

    private bool timelineOpen;

    /// <summary>
    /// Old rows are destroyed and the scroll is reset before anything else, so a previous timeline
    /// never stays visible.
    /// </summary>
    public void openTimeline()
    {
        foreach (Transform tableRow in timelineTable.GetChildList())
        {
            Destroy(tableRow.gameObject);
        }

        timelineScroll.ResetPosition();

        string timeline_title = LocalizationManager.GetTermTranslation( "_conversion_timeline", false );
        timeline_title = String.Format( timeline_title, _profile.user.username );

        // Both branches return early when matchid is empty, so the timeline only opens for a user
        // viewed inside a match.
        if ( Main.canUseVipFeatures(matchid) )
        {
            if (string.IsNullOrEmpty(matchid)) return;

            timelineOpen = true;

            profileWidget.gameObject.SetActive(false);
            loader.SetActive(true);

            API.GetOne(Main.Settings.apis["data"] + "/match/" + matchid + "/user/" + _profile.user._id + "/gamecards", handleGameCardsResponse);
        }
        else
        {
            if( string.IsNullOrEmpty(matchid)) return;
       
            // The handler is assigned with =, not +=, so it takes the place of whatever handler
            // was set before. It runs the same fetch as the VIP branch once the purchase
            // completes.
            PaymentModule.purchaseCompleted = ( product )=> {
                Debug.Log( product + " | " + matchid );

                timelineOpen = true;

                profileWidget.gameObject.SetActive(false);
                loader.SetActive(true);

                API.GetOne(Main.Settings.apis["data"] + "/match/" + matchid + "/user/" + _profile.user._id + "/gamecards", handleGameCardsResponse);
            };

            if( MatchInfo == null) MatchInfo = FindObjectOfType<MatchCtrl>();

            // A finished match sells the out-of-match feature, while a live match sells the
            // in-match feature.
            if( MatchInfo.liveMatch.matchData.completed)
            {
                PaymentModule.purchase_out_of_match_feature();
            }
            else {
                PaymentModule.purchase_match_feature();
            }
        }
    }

    /// <summary>
    /// Builds one row per played card. Instant and PresetInstant cards use cardviewPrefab and every
    /// other type uses overallcardviewPrefab. A status above 0 plays the "cardshow1" animation. The
    /// timeline widget fades in whether or not the request succeeded.
    /// </summary>
    private void handleGameCardsResponse(HTTPRequest originalRequest, HTTPResponse response) {
        if (MatchInfo == null) MatchInfo = FindObjectOfType<MatchCtrl>();
        
        loader.SetActive(false);

        if (response.IsSuccess) {
            LiveMatch liveMatch = JsonMapper.ToObject<LiveMatch>(response.DataAsText);

            foreach (PlayCard card in liveMatch.playedCards) {

                GameObject tableItem;
                if (card.cardType == "Instant" || card.cardType == "PresetInstant" )
                {
                    tableItem = NGUITools.AddChild(timelineTable.gameObject, cardviewPrefab);
                }
                else
                {
                    tableItem = NGUITools.AddChild(timelineTable.gameObject, overallcardviewPrefab);
                }

                NGUITools.SetActive(tableItem, true);

                if ( card.status > 0 )
                {
                    tableItem.GetComponent< Animation >().Play( "cardshow1" );
                }

                if (tableItem != null) {

                    // An unresolved PresetInstant card (status 0) is named after its minute alone,
                    // for example "45"; every other card gets its name from
                    // MatchCtrl.GetObjectName.
                    if ( card.cardType == "PresetInstant"  && card.status == 0 )
                    {
                        tableItem.name = card.minute.ToString();
                    }
                    else
                    {
                        // DateTime.Parse throws a FormatException when creationTime is not a
                        // parseable date.
                        tableItem.name = MatchCtrl.GetObjectName(card.segment, card.minute.ToString(), System.DateTime.Parse(card.creationTime), 0);
                    }

                    cardMatchCtrl cardView = tableItem.GetComponent<cardMatchCtrl>();

                    UIDragScrollView dragScroll = tableItem.GetComponent<UIDragScrollView>();
                    dragScroll.scrollView = timelineScroll;

                    cardView.card = card;
                    cardView.home_logo = MatchInfo.liveMatch.matchData.home_team.logo;
                    cardView.away_logo = MatchInfo.liveMatch.matchData.away_team.logo;
                    // char plus string concatenates, so a text of "12:30" becomes "A12:30".
                    cardView.timestamp.text = 'A' + card.GetActivationTimeAsText();

                    cardView.Init();
                }

                timelineTable.repositionNow = true;
            }

            // The table is repositioned again after the frame ends, once the new children exist,
            // and then the scroll returns to the top.
            StartCoroutine( resetTimelinePositions() );
        }
        else {
            MessagePanel.Instance.animMessage(response.DataAsText, string.Empty, "evmevik-Logo", 5f );
        }

        TweenAlpha.Begin(timelineWidget.gameObject, 0.5f, 1);

        return;
    }

    private IEnumerator resetTimelinePositions() {
        yield return new WaitForEndOfFrame();

        timelineTable.Reposition();
        timelineScroll.ResetPosition();

    }

    /// <summary>
    /// VIP users go straight to the "userview" view. Everyone else first buys the out-of-match
    /// feature, whatever the match state, and the view opens in the purchase callback.
    /// </summary>
    public void openStats()
    {
        if( Main.canUseVipFeatures(matchid) )
        {
            Main.Instance.openView("userview", this._profile.user._id);
        }
        else
        {
            PaymentModule.purchaseCompleted = ( product ) => {
                Debug.Log( product + " | " + this._profile.user._id );
                Main.Instance.openView("userview", this._profile.user._id);
            };
            PaymentModule.purchase_out_of_match_feature();
        } 
    }

    /// <summary>
    /// Profile stays hidden behind the loader until handleBlockResponse restores it. The event is
    /// logged when the request is sent, before any reply.
    /// </summary>
    public void blockUser()
    {
        loader.SetActive(true);

        profileWidget.alpha = 0;
        
        // Posts to the users API path followed by "/{own id}/block/{target id}/true"; unblockUser
        // uses the same path ending in "/false".
        API.GetOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id + "/block/" + _profile.user._id +"/true", handleBlockResponse);
        
		ReportingModule.LogEvent( "User blocked", new Dictionary<string, string>()
		{
			{ "Requester", Main.AppUser._id },
			{ "Target", _profile.user._id }
		}, false );
    }

    public void unblockUser()
    {
        loader.SetActive(true);

        profileWidget.alpha = 0;

        API.GetOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id + "/block/" + _profile.user._id + "/false", handleBlockResponse);
    }

    /// <summary>
    /// The block buttons follow the server's "blocked" field. Only the exact string "true" counts
    /// as blocked, and any other value is treated as unblocked. Main.AppUser.blockedusers is
    /// updated to match, so consumeProfile shows the right button the next time this user is
    /// opened. The profile fades back in on both success and failure.
    /// </summary>
    private void handleBlockResponse(HTTPRequest originalRequest, HTTPResponse response) {
        loader.SetActive(false);

        if (response.IsSuccess) {
            var json = JsonMapper.ToObject<JsonData>(response.DataAsText);

            if ((string)json["blocked"] == "true")
            {
                BlockButton.SetActive(false);
                UnBlockButton.SetActive(true);
                Main.AppUser.blockedusers.Add(_profile.user._id);
            }
            else
            {
                BlockButton.SetActive(true);
                UnBlockButton.SetActive(false);
                Main.AppUser.blockedusers.Remove(_profile.user._id);
            }
        }
        else {
            //fail
            MessagePanel.Instance.animMessage(response.DataAsText, string.Empty, "evmevik-Logo", 5f);
        }

        TweenAlpha.Begin(profileWidget.gameObject, 0.5f, 1);

        return;
    }

    /// <summary>
    /// The background whose height is tweened: 422 for the profile and 300 for the interactions
    /// panel.
    /// </summary>
    public UIWidget modalBg;

    /// <summary>
    /// Closes one layer per call: first interactions, then the timeline, and only then the whole
    /// modal. That lets the registered Android back action step out one level at a time. A full
    /// close also drops the view-change hook, raises OnModalClose and clears the back action.
    /// </summary>
    public void closeModal() {
        TweenHeight.Begin(modalBg, 0f, 422);

        if ( interactionsOpen )
        {
            interactionsWidget.alpha = 0;
            profileWidget.gameObject.SetActive( true );
            interactionsOpen = false;
        }
        else if ( timelineOpen )
        {
            timelineWidget.alpha = 0;
            profileWidget.gameObject.SetActive(true);
            timelineOpen = false;
        }
        else
        {
			mainWidget.alpha = 0;
			resetModal();
			// Removes a single subscription, matching the one added by ViewUser or ViewUserInMatch
			// when useViewHooks is true.
			Main.onViewChange -= closeModalOnViewChange;

			if (OnModalClose != null && _profile != null) {
				OnModalClose(_profile.user._id);
			}

			if (Main.registeredAndroidBackMethod != null) {
				Main.registeredAndroidBackMethod = null;
			}
		}
    }

    /// <summary>
    /// Set by handleUserObject on success and set to null on failure; all the open, block and
    /// response methods read it.
    /// </summary>
    private ProfileStats _profile;

    /// <summary>
    /// Online status shows in green (0,158,14) and offline in red (158,0,0). A picture URL is
    /// loaded at 128x128 and faded in by FadeInOnLoad; without one, the backup sprite fades in
    /// instead. Block buttons follow Main.AppUser.blockedusers.
    /// </summary>
    private void consumeProfile() {
        

        if (_profile.user.isOnline)
        {
            status_label.text = LocalizationManager.GetTermTranslation("_online", true);
            status_sprite.color = new Color32(0, 158, 14, 255);
        }
        else
        {
            status_label.text = LocalizationManager.GetTermTranslation("_offline", true);
            status_sprite.color = new Color32(158, 0, 0, 255);
        }

        if ( !string.IsNullOrEmpty(_profile.user.picture) )
        {
            BedBugTools.loadImageOnUITextureAndResize(userPicture, _profile.user.picture, 128, 128, FadeInOnLoad );
        }
        else
        {
            TweenAlpha.Begin(backupPicture, 0.5f, 1);
        }

        // Names with Arabic characters always get ApplyRTLfix; all others go through
        // FixRTL_IfNeeded.
        if ( BedBugTools.HasArabicCharacters( _profile.user.username ) )
        {
            userName.text = LocalizationManager.ApplyRTLfix( _profile.user.username );
        }
        else
        {
            userName.text = LocalizationManager.FixRTL_IfNeeded( _profile.user.username );
        }

        if (Main.AppUser.blockedusers.Contains( _profile.user._id) )
        {
            BlockButton.SetActive(false);
            UnBlockButton.SetActive(true);
        }
        else
        {
			BlockButton.SetActive(true);
			UnBlockButton.SetActive(false);
        }

        TweenAlpha.Begin(profileWidget.gameObject, 0.5f, 1);
    }

    private void FadeInOnLoad( UITexture texture )
    {
        TweenAlpha.Begin( texture.gameObject, 0.5f, 1 );
    }

    /// <summary>
    /// Static so the static ViewUser methods can pass it as the callback. It works on _instance and
    /// treats a null response the same as a failed one.
    /// </summary>
    private static void handleUserObject(HTTPRequest originalRequest, HTTPResponse response) {
        _instance.loader.SetActive(false);

        if (response != null && response.IsSuccess) {
            _instance._profile = JsonMapper.ToObject<ProfileStats>(response.DataAsText);
            _instance.consumeProfile();
        }
        else {
            MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("_user_not_exists", true, 35, true), string.Empty, "evmevik-Logo", 5f );

            // _profile is cleared before closeModal, so OnModalClose is not raised for a user who
            // never loaded.
            _instance._profile = null;
            _instance.closeModal();
            return;
        }
    }

    /// <summary>
    /// Closes every layer in one call and unsubscribes itself first, so each subscription fires at
    /// most once.
    /// </summary>
    private void closeModalOnViewChange()
    {
        Main.onViewChange -= closeModalOnViewChange;

        interactionsWidget.alpha = 0;
        profileWidget.gameObject.SetActive(true);
        interactionsOpen = false;

        timelineWidget.alpha = 0;
        profileWidget.gameObject.SetActive(true);
        timelineOpen = false;

        mainWidget.alpha = 0;
        resetModal();

        if (OnModalClose != null && _profile != null) {
            OnModalClose(_profile.user._id);
        }

        return;
    }

    /// <summary>
    /// Builds sender and target simpleUser records from Main.AppUser and _profile, then passes them
    /// with the chosen response id to interactionMessageController.TermTaunt. When called from the
    /// open interactions panel, the closeModal that follows goes back to the profile rather than
    /// closing the modal.
    /// </summary>
    public void responseSelected(string responseID)
    {
        Debug.Log(responseID);

        simpleUser myUser = new simpleUser();
        myUser._id = Main.AppUser._id;
        myUser.picture = Main.AppUser.picture;
        myUser.username = Main.AppUser.username;

        simpleUser targetUser = new simpleUser();
        targetUser._id = _profile.user._id;
        targetUser.picture = _profile.user.picture;
        targetUser.username = _profile.user.username;

        interactionMessageController.TermTaunt(myUser, targetUser, responseID);

        closeModal();
    }
}
