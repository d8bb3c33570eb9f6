/*
 * Runs the live match screen. On entry it subscribes to the match room through ConnectionManager,
 * hooks its socket events and requests the match data and the pool leaders over REST.
 * OnGetmatchData builds the shared state: liveMatch, the static card counters and the timeline
 * rows in match_table. Each socket handler then changes that state: events add rows, card won,
 * lost and resumed messages update the timeline and the played-cards table, and segment messages
 * advance the state and restart the clock. Leaving, pausing, reconnecting or reloading unhooks the
 * handlers and cancels the timers before the screen is entered again. It also limits card play for
 * free users, asks prize eligibility questions and offers Facebook sharing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using BedbugRest;
using BestHTTP;
using LitJson;
using System.Net.Sockets;
using I2.Loc;
using Facebook.Unity;

/// <summary>
/// View subclass whose entry and exit hooks, onTransitionInStart and onTransitionOutStart, bracket
/// every subscription and timer it starts. Most of its state is shared between the REST callbacks
/// and the socket callbacks that follow them.
/// </summary>
public class MatchCtrl : View
{

	public Animation logoAnim;
    public GameObject matchStats;
	public GameObject livegame;
	public GameObject playedCards;
	public GameObject cardPlay;
	public Animation BannerAnim;
	public UIScrollView Timeline_scrollview;
	public UILabel user_score;
	public GameObject home_team;
	public GameObject away_team;
	public UILabel match_score;
	public UILabel match_start_time;
	public UILabel timelabel;
	public GameObject[] cardcounters;
	public GameObject clock;
	public UILabel segment_label;
    public GameObject lastGoalObj;
    public UILabel last_goal_label;
    public UILabel stats_team1; 
	public UILabel stats_team2;
	public UIGrid match_table;
	public UIScrollView cardsScroll;
	public UITable cards_table;
	private int obj_count;
	/// <summary>
	/// Static copy of match_id. validateEvent compares each socket message's room against it, and
	/// reload, resume and leaderboard calls use it as the current match.
	/// </summary>
	public static string matchid;
	public UITexture banner;
	public btmMatchMenuCtrl botctrl;
	string last_goal;
	/// <summary>
	/// Set true while a timed segment runs and false for an untimed one. Other code can read it
	/// because it is static.
	/// </summary>
	public static bool timecounting = false;
	public GameObject EventPrefab;
	public GameObject cardPrefab;
	public GameObject overallcardPrefab;
	public GameObject cardviewPrefab;
	public GameObject overallcardviewPrefab;
	/// <summary>
	/// Team short names filled in OnGetmatchData, so the static stReturnName can resolve team
	/// placeholders without an instance.
	/// </summary>
	private static string home_name;
	private static string away_name;
	public LiveMatch liveMatch;
    MatchRules _MatchRules;
	/// <summary>
	/// Remaining special power-ups, recomputed on each load as the allowance from settings minus
	/// the specials used by already played cards. A lost or won card with active double points
	/// gives one back.
	/// </summary>
	public static int specials;
	public static int instants;
	public static int overalls;
	/// <summary>
	/// Cards the user may still play. OpenPlayCards opens the card picker only while this is above
	/// zero. OnCardPlay decrements it, and OnPresetActivatedReceived increments it first, so
	/// activating a preset leaves it unchanged overall.
	/// </summary>
	public static int cardsLeft;
	string hashtag;
    /// <summary>
    /// Pool parsed from the leaders response. It is handed to the bottom menu and stays set across
    /// matches until the next successful pools response.
    /// </summary>
    public static Pool matchPool;
	public MatchStats matchstats;
	/// <summary>
	/// True once the played-cards panel has been built. Every handler touches cards_table only
	/// while it is set, and onTransitionOutStart clears it together with the table.
	/// </summary>
	bool played_populated = false;

	private string match_endpoint = "/match/";
	private string leaders_endpoint = "/pools/forgame/";

    /// <summary>
    /// An empty value means no room was subscribed, so onTransitionInStart and onTransitionOutStart
    /// skip Subscribe and Unsubscribe.
    /// </summary>
    public string match_id = string.Empty;

    /// <summary>
    /// Maps server event types to sprite names for the timeline icons. It is filled once in Start
    /// and read through getEventSprite.
    /// </summary>
    public Dictionary<string, string> SpriteNames = new Dictionary<string, string>();

    public Animation cardInfoAnim;
    public btmMatchMenuCtrl bottomMenu;


    //Match UI Elements
    [Space(10)]
    public UILabel specialsLeftLabel;
	public UILabel cards_count;
	public GameObject[] optionGOs = new GameObject[4];
	/// <summary>
	/// Keyed by each option GameObject's name, so the names in optionGOs must be unique and must
	/// not change at runtime.
	/// </summary>
	public Dictionary<string, bool> optionOpened = new Dictionary<string, bool>();

    [Space(10)]
	public LeaderMini leaderMini;
	public EndMatchCtrl endMatchCtrl;

    //Match Buttons Elements
    [Space(10)]
	public GameObject matchPrizeBtn;

    public GameObject match2dBtn;

    public UISprite[] hthsprites;

    public UILabel[] hthlabels;

    //Head to Head Object
    public GameObject headToheadObj;

    //Banner Animation Handler
    public BannerAnimator bannerAnimator;

    //Suppresses banner animations right after the match data is loaded
    private bool pauseAnimations
    {
        set;
        get;
    }
    
    //If I am reconnecting
    int reconnecting = 0;
    /// <summary>
    /// Latch for the debug keys in Update. Input.GetKey stays true every frame a key is held, so
    /// the latch lets each key press act only once: "p" pauses when the value is 0 and "u" resumes
    /// when it is 1.
    /// </summary>
    int pauseState = 0;


    /// <summary>
    /// Static events raised through FirePowerEvent and FireDoublePointsEvent. The active MatchCtrl
    /// subscribes in onTransitionInStart and unsubscribes in onTransitionOutStart.
    /// </summary>
    public static event PowerUp OnPowerUp;
	public static event DoublePointsUp onDoublePointsActivated;
    //player stats for Match Stats
    StatsMod total_stats;
	StatsMod home_stats;
	StatsMod away_stats;

	PlayCard lastwoncard;
	string share;

	/// <summary>
	/// Guard that makes tabSelect and PopulatePlayedCards return at once while a rebuild of
	/// cards_table is in progress.
	/// </summary>
	bool populating = false;

	//colors of the head to head results
	public Dictionary<string, Color32> colors = new Dictionary<string, Color32>();
	/// <summary>
	/// Head-to-head result colors. Start maps them to the result letters that PopulateStats reads
	/// from matchData.headtohead.
	/// </summary>
	public Color32 WinColor = new Color32(49, 171, 100, 255);
	public Color32 DrawColor = new Color32(72, 142, 224, 255);
	public Color32 LoseColor = new Color32(207, 1, 27, 255);


    //time offset between the device and the server
    TimeSpan server_time_offset = TimeSpan.Zero;

    //array with tab lines for selected tabs in the played cards panel
    public GameObject[] tabsLines = new GameObject[4];


    //Prize Eligibility Question System
    List<PrizeEligibilityQuestion> PrizeEligibilityQuestionsList
    {
        get;
        set;
    }
    
    /// <summary>
    /// Index of the current prize question, from 0 to 2. askEligibilityQuestion both reads it and
    /// advances it.
    /// </summary>
    int eligibilityQuestionStep
    {
        get;
        set;
    }

    #region MONOBEHAVIOR METHODS

    // Use this for initialization
    void Start() {
		// Types missing from this map fall back to a default sprite in getEventSprite, so new
		// server event types still get an icon.
		SpriteNames.Add ("Yellow", "yellow");
		SpriteNames.Add ("Corner", "corner");
		SpriteNames.Add ("Red", "red");
		SpriteNames.Add ("Foul", "foul");
		SpriteNames.Add ("Goal", "goal");
		SpriteNames.Add ("Injury", "evmevik");
		SpriteNames.Add ("Offside", "offside");
		SpriteNames.Add ("Penalty", "penalty");
		SpriteNames.Add ("Shot_on_Goal", "shoton");
		SpriteNames.Add ("Substitution", "sub2");
		SpriteNames.Add ("Own_Goal", "own-goal");
		SpriteNames.Add ("ref", "kickoff");

		// Dictionary.Add throws on a duplicate key. Two option objects with the same name would
		// stop Start at this point.
		foreach(GameObject optionObject in optionGOs)
		{
			optionOpened.Add (optionObject.name, false);
		}

		// "D" and "T" both map to DrawColor, so either letter from the server shows as a draw.
		colors.Add ("W", WinColor);     
		colors.Add ("D", DrawColor);
		colors.Add ("T", DrawColor);
		colors.Add ("L", LoseColor);  
		// NGUI's UIGrid calls MyCustomSort when repositioning match_table, so row order comes from
		// the names that GetObjectName builds.
		match_table.onCustomSort = MyCustomSort;
	}


	/// <summary>
	/// Reverses string.Compare, so larger names come first. Names are segment, day and time digits
	/// of equal length, so later segments and later times sort ahead of earlier ones.
	/// </summary>
	int MyCustomSort(Transform a, Transform b)
	{
		return (string.Compare(a.name, b.name) * -1);
	}

	/// <summary>
	/// Entry point used when the view opens. OnMatchReload, OnReconnect and
	/// OnApplicationPause(false) also call it again. It expects _viewData to carry the match id, or
	/// an empty value that keeps the previous match_id.
	/// </summary>
	public void onTransitionInStart(viewData _viewData = null)
	{
		// hasLoaded stays false until OnGetmatchData runs.
		hasLoaded = false;



		// Keeps the device awake while the match is on screen.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		Timeline_scrollview.ResetPosition();
		TweenAlpha.Begin (cardPlay, 1, 0);
        // An empty id keeps the previous match_id. This is how a re-entry with the stored matchid
        // reuses the current match.
        if (!string.IsNullOrEmpty(_viewData.data.ToString()))
        {
			match_id = _viewData.data.ToString();
		}

		matchid = match_id;

		try
		{
			Debug.Log("Subscribing to match.");
			// Subscription is skipped while reconnecting is 1, which OnReconnect sets before it
			// re-enters. An empty match_id also skips it.
			if (reconnecting == 0 && !string.IsNullOrEmpty(match_id)){
				ConnectionManager.Instance.Subscribe(match_id);
			}
			// All handlers are removed before being added, so repeated entry through reload,
			// reconnect or resume never stacks a second copy of any handler.
			removeAllListeners();
			ConnectionManager.OnGameEvent += OnGameEventReceived;
			ConnectionManager.OnSegmentEvent += OnSegmentEventReceived;
			ConnectionManager.OnUpdatedEvent += OnUpdatedEventReceived;
			ConnectionManager.OnMessageReceived += OnMessageEventReceived;
			ConnectionManager.OnCardLostEvent += OnCardLostReceived;
			ConnectionManager.OnCardWonEvent += OnCardWonReceived;
			ConnectionManager.OnStatsEvent += OnStatsUpdateReceived;
			ConnectionManager.OnFinalized += OnFinalizeReceived;
			ConnectionManager.OnCardResumedEvent += OnCardResumedReceived;
			ConnectionManager.OnPresetActivated += OnPresetActivatedReceived;
			ConnectionManager.OnReconnected += OnReconnect;
			ConnectionManager.OnMatchReload += OnMatchReload;
		}
		catch (SocketException e)
		{
			Debug.Log(e);
		}

		// The same remove-then-add order keeps a single subscription to the two static power-up
		// events.
		OnPowerUp -= PowerUpPlayed;
		onDoublePointsActivated -= DoublePointsActive;
		OnPowerUp += PowerUpPlayed;
		onDoublePointsActivated += DoublePointsActive;

		// Sends two asynchronous requests. Socket handlers are already hooked, so a message can
		// arrive before OnGetmatchData has replaced liveMatch.
		GetmatchData();

		bottomMenu.openline(2);

		// Index 1 is the default tab. openOption always reopens it, even when it is already open.
		openOption(optionGOs[1]);

        // Only after a reconnect is the live game panel moved back to its origin.
        if(reconnecting == 1)
            livegame.transform.localPosition = Vector3.zero;


        //Manage Head to Head visibility
        NGUITools.SetActive(headToheadObj, true);
        // Resets the five head-to-head slots. hthsprites and hthlabels need at least five entries,
        // and PopulateStats fills them again once data arrives.
        for (int i = 0; i<5; i++)
        {
            hthsprites[i].color = new Color32(255, 255, 255, 1);
            hthlabels[i].text = string.Empty;
        }


        //Reset the leader check position when a different match is opened
        if (Main.AppUser.leaderCheckObj != null)
        {
            // The leader check position is reset only when a different match is opened, so
            // re-entering the same match keeps its position.
            if (matchid != Main.AppUser.leaderCheckObj.matchId)
            {
                Main.AppUser.leaderCheckObj.matchId = matchid;
                Main.AppUser.leaderCheckObj.lastPos = 0;
            }
        }

        // Closes the card play panel if it was left open, using the bottom menu's own toggle.
        if(botctrl.cardPlayOpen)
            botctrl.cardPlayToggle();
    }


	/// <summary>
	/// Unhooks all twelve ConnectionManager handlers. Removing a delegate that is not attached has
	/// no effect, so this is safe to call on first entry.
	/// </summary>
	private void removeAllListeners()
	{
		
			ConnectionManager.OnGameEvent -= OnGameEventReceived;
		ConnectionManager.OnSegmentEvent -= OnSegmentEventReceived;
		ConnectionManager.OnUpdatedEvent  -= OnUpdatedEventReceived;
		ConnectionManager.OnMessageReceived -= OnMessageEventReceived;
		ConnectionManager.OnCardLostEvent -= OnCardLostReceived;
		ConnectionManager.OnCardWonEvent -= OnCardWonReceived;
		ConnectionManager.OnStatsEvent  -= OnStatsUpdateReceived;
		ConnectionManager.OnFinalized -= OnFinalizeReceived;
		ConnectionManager.OnCardResumedEvent -= OnCardResumedReceived;
		ConnectionManager.OnPresetActivated -= OnPresetActivatedReceived;
		ConnectionManager.OnReconnected -= OnReconnect;
		ConnectionManager.OnMatchReload -= OnMatchReload;
	

	}

	/// <summary>
	/// Teardown when the view leaves. It clears both tables, stops the clock timers and banner
	/// invoke, unsubscribes from the room and unhooks every handler.
	/// </summary>
	public void onTransitionOutStart()
	{

        // clear the timeline table
        foreach (Transform childTable in match_table.GetChildList())
        {

            // Only active children are destroyed, so inactive children of the table stay in place.
            if (childTable.gameObject.activeSelf)
            {
                NGUITools.Destroy(childTable);

			}
		}

		//clear the played cards table
		foreach (Transform childTable in cards_table.GetChildList())
		{
			if (childTable.gameObject.activeSelf)
			{
				NGUITools.Destroy(childTable);

			}
		}

		// Cleared together with cards_table so handlers stop looking for rows there until
		// playedCardsAction rebuilds it.
		played_populated = false;

        // CancelInvoke works by method name, so renaming TimeCount or TimeCountFromSegment also
        // requires changing these strings.
        CancelInvoke("TimeCount");
        CancelInvoke("TimeCountFromSegment");

		obj_count = 0;
		timelabel.text = string.Empty;

        CancelInvoke("playBannerAnim");


        if ( !string.IsNullOrEmpty(match_id))
        {
            Debug.Log("Request to Unsubscribe");
			// Cleared here so the next onTransitionInStart subscribes again.
			reconnecting = 0;
			ConnectionManager.Instance.Unsubscribe(match_id);
        }
        
        ConnectionManager.OnGameEvent -= OnGameEventReceived;
		ConnectionManager.OnSegmentEvent -= OnSegmentEventReceived;
		ConnectionManager.OnUpdatedEvent  -= OnUpdatedEventReceived;
		ConnectionManager.OnMessageReceived -= OnMessageEventReceived;
		ConnectionManager.OnCardLostEvent -= OnCardLostReceived;
		ConnectionManager.OnCardWonEvent -= OnCardWonReceived;
		ConnectionManager.OnStatsEvent  -= OnStatsUpdateReceived;
		ConnectionManager.OnReconnected -= OnReconnect;
	    ConnectionManager.OnFinalized -= OnFinalizeReceived;
		ConnectionManager.OnCardResumedEvent -= OnCardResumedReceived;
		ConnectionManager.OnPresetActivated -= OnPresetActivatedReceived;

		OnPowerUp -= PowerUpPlayed;
		onDoublePointsActivated -= DoublePointsActive;
		ConnectionManager.OnMatchReload -= OnMatchReload;

	}

	/// <summary>
	/// Reloads the current match on a server request. The id argument is ignored and matchid is
	/// used instead. Handlers are unhooked and timers stopped, and onTransitionInStart hooks
	/// everything again. The room is not unsubscribed, and reconnecting is left as it is.
	/// </summary>
	private void OnMatchReload(string id)
	{
			CancelInvoke("TimeCount");
			CancelInvoke("TimeCountFromSegment");

			ConnectionManager.OnGameEvent -= OnGameEventReceived;
			ConnectionManager.OnSegmentEvent -= OnSegmentEventReceived;
			ConnectionManager.OnUpdatedEvent  -= OnUpdatedEventReceived;
			ConnectionManager.OnMessageReceived -= OnMessageEventReceived;
			ConnectionManager.OnCardLostEvent -= OnCardLostReceived;
			ConnectionManager.OnCardWonEvent -= OnCardWonReceived;
			ConnectionManager.OnStatsEvent  -= OnStatsUpdateReceived;
			ConnectionManager.OnReconnected -= OnReconnect;
			ConnectionManager.OnFinalized -= OnFinalizeReceived;
			ConnectionManager.OnCardResumedEvent -= OnCardResumedReceived;
			ConnectionManager.OnPresetActivated -= OnPresetActivatedReceived;

			ConnectionManager.OnMatchReload -= OnMatchReload;
		Debug.Log("Closed Match Loader");
			onTransitionInStart(new viewData(matchid));
	}

    /// <summary>
    /// Handles a socket reconnect. lastsub is JSON with subscribe.room. It acts only when this view
    /// is the selected one and no reconnect is already running.
    /// </summary>
    public void OnReconnect(string lastsub)
    {
        JsonData resub = JsonMapper.ToObject(lastsub);
		if (Main.Instance.viewSelected == this && reconnecting == 0)
        {
			// The flag makes onTransitionInStart skip Subscribe and reset the live game position.
			// OnGetmatchData sets it back to 0 when the fresh data arrives.
			reconnecting = 1;
			CancelInvoke("TimeCount");
			CancelInvoke("TimeCountFromSegment");

			ConnectionManager.OnGameEvent -= OnGameEventReceived;
			ConnectionManager.OnSegmentEvent -= OnSegmentEventReceived;
			ConnectionManager.OnUpdatedEvent  -= OnUpdatedEventReceived;
			ConnectionManager.OnMessageReceived -= OnMessageEventReceived;
			ConnectionManager.OnCardLostEvent -= OnCardLostReceived;
			ConnectionManager.OnCardWonEvent -= OnCardWonReceived;
			ConnectionManager.OnStatsEvent  -= OnStatsUpdateReceived;
			ConnectionManager.OnReconnected -= OnReconnect;
		    ConnectionManager.OnFinalized -= OnFinalizeReceived;
			ConnectionManager.OnCardResumedEvent -= OnCardResumedReceived;
			ConnectionManager.OnPresetActivated -= OnPresetActivatedReceived;
			ConnectionManager.OnMatchReload -= OnMatchReload;


			// The room value is passed as the new view data, and onTransitionInStart reads it
			// through ToString as the match id.
			onTransitionInStart(new viewData(resub["subscribe"]["room"]));
        }
    }

	/// <summary>
	/// Keyboard shortcuts that drive OnApplicationPause: "p" tears the screen down and "u" rebuilds
	/// it, as going to and returning from the background would.
	/// </summary>
	void Update()
	{
		if (Input.GetKey("p") && pauseState == 0)
		{
			pauseState = 1;
			OnApplicationPause(true);

		}
		if (Input.GetKey("u") && pauseState == 1){
			pauseState = 0;
			OnApplicationPause(false);
		}
	}
    
    /// <summary>
    /// Unity calls this with true when the app goes to the background and false when it returns.
    /// Only the selected view reacts. Going to the background closes the bottom toggle and tears
    /// down; returning re-enters with the stored matchid.
    /// </summary>
    void OnApplicationPause(bool inBackground)
	{
		if (Main.Instance.viewSelected == this)
        {
            if (!inBackground)
            {
				Debug.Log("Closed Match Loader");
				onTransitionInStart(new viewData(matchid));
			}
            else
            {
                botctrl.closeToggle();
                onTransitionOutStart();
            }
        }
    }

    /// <summary>
    /// Runs two seconds after each data load. Until then OnGameEventReceived still adds rows but
    /// skips the banner animations.
    /// </summary>
    IEnumerator unpauseAnimations()
    {
        yield return new WaitForSeconds(2.0f);
        pauseAnimations = false;
    }
    #endregion
    
    /// <summary>
    /// Decides whether the card picker may open. A completed match shows a message. A free user
    /// under match rules is checked against the server clock and the rules. A VIP user, or any user
    /// when no rules exist, goes straight to the cardsLeft check.
    /// </summary>
    public void OpenPlayCards()
    {

		if (liveMatch.matchData.completed) {
			MessagePanel.Instance.animMessage (I2.Loc.LocalizationManager.GetTermTranslation ("mess_cardsMatchEnded", true, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);
			return;
		}



        // Are you a free user?
		if (!Main.canUseVipFeatures(matchid) && _MatchRules != null) {

            Debug.Log("-- The user is a free user. We have to follow the free user route.");

			// The time window uses the server's clock from this call, not the device clock.
			BedbugRest.API.GetOne(Main.Settings.apis["gamecards"] + "/time", (HTTPRequest req, HTTPResponse res) => {
				if (res.IsSuccess) {

					JsonData serverTime = JsonMapper.ToObject(res.DataAsText);

					DateTime st = Convert.ToDateTime(serverTime["time"].ToString());

					// Check if the current segment is playable for free users
					if (!_MatchRules.freeUserPlaySegments.Contains(liveMatch.matchData.state)) {

						// Update localization naming of failed segments
						string segmentNames = string.Empty;
						bool pregameReject = false;
						bool liveGameRejected = false;

						foreach (int playedSegment in _MatchRules.freeUserPlaySegments) {
							if (playedSegment == 0) {
								if (!string.IsNullOrEmpty (segmentNames))
									segmentNames += ", ";
								
								segmentNames += I2.Loc.LocalizationManager.GetTermTranslation ("_pregame", false);
								pregameReject = true;
							}

							// This prohibits pregame only mode
							if (playedSegment > 0)
								liveGameRejected = true;

							if (playedSegment == 1) {
								if (!string.IsNullOrEmpty (segmentNames))
									segmentNames += ", ";
								
								segmentNames += I2.Loc.LocalizationManager.GetTermTranslation ("_firsthalf", false);
							}
							if (playedSegment == 3) {
								if (!string.IsNullOrEmpty (segmentNames))
									segmentNames += ", ";

								segmentNames += I2.Loc.LocalizationManager.GetTermTranslation ("_halftime", false);
							}
						}

						string mess = string.Empty;
						if (pregameReject)
							mess = I2.Loc.LocalizationManager.GetTermTranslation ("_free_user_nolive", false);
						else if (liveGameRejected)
							mess = I2.Loc.LocalizationManager.GetTermTranslation ("_free_user_nopregame", false);

						MessagePanel.Instance.animMessage (I2.Loc.LocalizationManager.FixRTL_IfNeeded (mess, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);

						// Show popup for purchase VIP content
                        PaymentModule.purchaseCompleted = (PaymentModule.PRODUCTS product) =>
                        {
                            OpenPlayCards();
                        };

                        PaymentModule.purchase_match_feature();
					} else {
						// Check if there is a playtime window
						if (_MatchRules.freeUserHasPlayTimeWindow) {

							// The playable window runs from the start minus the pregame minutes to
							// the start plus the live minutes. Example: start 20:00, pregame 30,
							// live 45 allows 19:30 to 20:45 on the server clock.
							DateTime startUTC = liveMatch.matchData.start;
							DateTime endWindowUTC = startUTC.AddMinutes (_MatchRules.freeUserLiveTimeWindow);
							DateTime startWindowUTC = startUTC.AddMinutes (-_MatchRules.freeUserPregameTimeWindow);

							// Check that the user is within the playable time window
							if (st < startWindowUTC || st > endWindowUTC) {
								// User is not playable for the game

								string mess =  I2.Loc.LocalizationManager.GetTermTranslation("_free_user_not_available_time", false);
								// The translated text takes {0} as the pregame minutes and {1} as
								// the live minutes.
								string fMess = string.Format (mess, _MatchRules.freeUserPregameTimeWindow, _MatchRules.freeUserLiveTimeWindow);

								MessagePanel.Instance.animMessage (I2.Loc.LocalizationManager.FixRTL_IfNeeded (fMess, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);

								// Show popup for purchase VIP content
								PaymentModule.purchaseCompleted = (PaymentModule.PRODUCTS product) =>
                                {
                                    OpenPlayCards();
                                };
							
								PaymentModule.purchase_match_feature();
								
							} else {
								// User is in allowed time window [proceed to cards]
								if (cardsLeft > 0) {
									bottomMenu.openPlayCards ();
									cardPlay.GetComponent<PlayCardCtrl> ().Initialize (match_id);
								} else {
									MessagePanel.Instance.animMessage (I2.Loc.LocalizationManager.GetTermTranslation ("mess_noMoreCards", true, 35, true), 
									string.Empty, "evmevik-Logo", 5f, 0f);
								}
							}
						} else {
							// Proceed to cards
							if (cardsLeft > 0) {
								bottomMenu.openPlayCards ();
								cardPlay.GetComponent<PlayCardCtrl> ().Initialize (match_id);
							} else {
								MessagePanel.Instance.animMessage (I2.Loc.LocalizationManager.GetTermTranslation ("mess_noMoreCards", true, 35, true), 
								string.Empty, "evmevik-Logo", 5f, 0f);
							}


						}
					}
				} else {
					// A failed time request shows the response message under an "Error" title, and
					// no card check runs.
					MessagePanel.Instance.animMessage (res.Message, "Error", "evmevik-Logo", 5f, 0f);
				}
			});
		} else {
			// --User has unlocked VIP content. Can play cards
			if (cardsLeft > 0) {
                bottomMenu.openPlayCards();
                cardPlay.GetComponent<PlayCardCtrl> ().Initialize (match_id);
            } else {
                // You don't have enough cards left	
                MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_noMoreCards", true, 35, true),
                    string.Empty, "evmevik-Logo", 5f, 0f);
            }
        }
    }

    #region get Callbacks

    /// <summary>
    /// The two requests are independent, and either response may arrive first.
    /// </summary>
    public void GetmatchData()
    {
        //Received us user's match data
        API.GetAll(Main.Settings.apis["data"] + match_endpoint + match_id + "/user/" + Main.AppUser._id, OnGetmatchData);

        //Get Match Pool Leaders
        API.GetAll(Main.Settings.apis["leaderpay"] + leaders_endpoint + match_id + "/" + Main.AppUser.country, OnGetPoolsData);
    }

    /// <summary>
    /// Accepts 200 and 304 as success. Any other status shows the response body and stops.
    /// </summary>
    private void OnGetPoolsData(HTTPRequest req, HTTPResponse res)
    {
        if ((res.StatusCode != 200) && (res.StatusCode != 304))
        {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0f);
            return;
        }

        // "[]" means no pool exists for this match and country. In that case nothing is assigned
        // and no prize questions are asked.
        if (res.DataAsText != "[]")
        {
            string responseString = res.DataAsText;

            // The outer brackets are stripped so the first pool can be parsed as one object.
            // Example: "[{...}]" becomes "{...}". This expects the array to hold a single object.
            responseString = responseString.Remove(0, 1);
            responseString = responseString.Remove(responseString.LastIndexOf("]"), 1);

            matchPool = JsonMapper.ToObject<Pool>(responseString);

            // Populate Match Bottom Menu
            botctrl.pool = matchPool;

            // Prize questions are requested only when the match has a pool.
            StartPrizeEligibilityQuestions();
        }

    }

    /// <summary>
    /// Reports eligibility by putting "true" or "false" in the URL path. The response is only
    /// logged.
    /// </summary>
    void setUserEligible(string eligible)
    {
        BedbugRest.API.GetOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id + "/match/" + match_id + "/prizeseligible/" + eligible, (req, res) =>
        {
            BedbugRest.API.Log(res.DataAsText);
        });
    }

    /// <summary>
    /// Asks the question at eligibilityQuestionStep, with header and info keys suffixed by the step
    /// and exactly two answers taken from index 0 and 1. A correct answer reports "true". "cancel"
    /// stops without reporting. A wrong answer moves on until step 2, so up to three questions are
    /// indexed before "false" is reported.
    /// </summary>
    void askEligibilityQuestion()
    {
        Debug.Log("Ask eligibility question: " + eligibilityQuestionStep);
        QuestionModalController.Ask("_prizesQuestionHeader" + eligibilityQuestionStep, "_prizesQuestionInfo" + eligibilityQuestionStep, PrizeEligibilityQuestionsList[eligibilityQuestionStep].text,
        PrizeEligibilityQuestionsList[eligibilityQuestionStep].answers[0]._id, PrizeEligibilityQuestionsList[eligibilityQuestionStep].answers[0].text,
        PrizeEligibilityQuestionsList[eligibilityQuestionStep].answers[1]._id, PrizeEligibilityQuestionsList[eligibilityQuestionStep].answers[1].text,
        (answer) =>
        {
            Debug.Log(answer);

            if (PrizeEligibilityQuestionsList[eligibilityQuestionStep].correct == answer)
            {
                Debug.Log("Make coach say congrats, user succeded.");
                Coach.coachMessage(LocalizationManager.GetTermTranslation("_prize_eligible", true, 30, true));

                // Report user as prize eligible
                setUserEligible("true");
            }
            else if (answer != "cancel") //Do not do anything in case if the user has cancelled
            {
                // Go to next question
                if (eligibilityQuestionStep < 2)
                {
                    eligibilityQuestionStep += 1;
                    askEligibilityQuestion();
                }
                else
                {
                    Debug.Log("Coach says: bad luck");
                    Coach.coachMessage(LocalizationManager.GetTermTranslation("_prize_not_eligible", true, 30, true));

                    // Report user as NOT prize eligible
                    setUserEligible("false");
                }
            }
        }
       );
    }

    /// <summary>
    /// Fetches the questions for this match and starts at step 0 only when the list is not empty. A
    /// failed request leaves the old list in place and asks nothing.
    /// </summary>
    private void StartPrizeEligibilityQuestions()
    {
        BedbugRest.API.GetAll(Main.Settings.apis["data"] + "/inquestions/" + match_id + "/match", (req, res) =>
        {
            BedbugRest.API.Log(res.DataAsText);

            if (res.IsSuccess)
            {
                PrizeEligibilityQuestionsList = JsonMapper.ToObject<List<PrizeEligibilityQuestion>>(res.DataAsText);

                if (PrizeEligibilityQuestionsList.Count > 0)
                {
                    eligibilityQuestionStep = 0;
                    askEligibilityQuestion();
                }
            }
        });
    }
        
	/// <summary>
	/// Get's and populates all the data in the main match Request
	/// </summary>
	/// <param name="req">Req.</param>
	/// <param name="res">Res.</param>
	private void OnGetmatchData(HTTPRequest req, HTTPResponse res)
    {
        BedbugRest.API.Log(res.DataAsText);

        // Both flags are set before the success check, so even a failed load marks the view loaded
        // and pauses banners for two seconds.
        hasLoaded = true;
        pauseAnimations = true;
        StartCoroutine(unpauseAnimations());


        if (!res.IsSuccess)
        {
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5f, 0f);
            return;
        }



        NGUITools.SetActive( lastGoalObj, false);
        last_goal_label.text = string.Empty;
			
        liveMatch = JsonMapper.ToObject<LiveMatch>(res.DataAsText);

		// Calculate the server time offset
		server_time_offset = DateTime.UtcNow - liveMatch.matchData.server_time.ToUniversalTime();

		// Name lookup tries "abbr", then "short", then the current language, then "en".
		home_name = BedBugTools.GetStringByOrder(new List<string> { "abbr", "short", I2.Loc.LocalizationManager.CurrentLanguageCode, "en"}, liveMatch.matchData.home_team.name);
		away_name = BedBugTools.GetStringByOrder(new List<string> { "abbr", "short", I2.Loc.LocalizationManager.CurrentLanguageCode, "en"}, liveMatch.matchData.away_team.name);

        stats_team1.text = BedBugTools.GetStringByOrder(new List<string> { "abbr", "short", I2.Loc.LocalizationManager.CurrentLanguageCode, "en" }, liveMatch.matchData.home_team.name);
        stats_team2.text = BedBugTools.GetStringByOrder(new List<string> { "abbr", "short", I2.Loc.LocalizationManager.CurrentLanguageCode, "en" }, liveMatch.matchData.away_team.name);

        // PopulateStats returns early while liveMatch is null, so it must run after liveMatch is
        // assigned above.
        PopulateStats(liveMatch.matchData.stats);

        BedBugTools.loadImageOnUITextureAndResize(home_team.GetComponentInChildren<UITexture>(), liveMatch.matchData.home_team.logo, 128, 128, FadeInOnLoad);
        BedBugTools.loadImageOnUITextureAndResize(away_team.GetComponentInChildren<UITexture>(), liveMatch.matchData.away_team.logo, 128, 128, FadeInOnLoad);
        // Starts the clock or shows the segment text for the current state. It depends on timeline
        // holding an entry at that state.
        CalculateTime(liveMatch.matchData.state);


        // When gameCards is empty, the static counters and cardsLeft keep the values from the
        // previous load.
        if (liveMatch.matchData.settings.gameCards.Count > 0)
        {

            // The indexer throws if "specials", "instant" or "overall" is missing, so all three
            // keys must be present whenever gameCards is not empty.
            specials = liveMatch.matchData.settings.gameCards["specials"];
            instants = liveMatch.matchData.settings.gameCards["instant"];
            overalls = liveMatch.matchData.settings.gameCards["overall"];

            hashtag = liveMatch.matchData.settings.hashtag;


            // Played cards are charged against each allowance. A card with both double points and
            // double time uses two specials. Example: specials 3 and one such card leaves 1.
            foreach (PlayCard aPlayed in liveMatch.playedCards)
            {
                if (aPlayed.cardType == "Overall") overalls--;
                else if (aPlayed.cardType == "Instant") instants--;
                if (aPlayed.isDoublePoints) specials--;
                if (aPlayed.isDoubleTime) specials--;
            }
            specialsLeftLabel.text = specials.ToString();

            if (liveMatch.matchData.settings.matchRules != null)
            {
                _MatchRules = liveMatch.matchData.settings.matchRules;
            }
            else
            {
                _MatchRules = null;
            }

			if(liveMatch.matchData.settings.gameCards.ContainsKey("totalcards"))
            {
                int totalCards = liveMatch.matchData.settings.gameCards["totalcards"];
				// A free user under a cards cap gets the rule's limit instead of the match total.
				// Example: totalcards 10, freeUserCardsLimit 3 and one card played give cardsLeft
				// 2.
				if (!Main.canUseVipFeatures(matchid) && _MatchRules != null && _MatchRules.freeUserCardsCap)
                {
                    totalCards = _MatchRules.freeUserCardsLimit;
                }

				cardsLeft = totalCards - liveMatch.playedCards.Count;
			}
            else
            {
				cardsLeft = 0;
			}

			// A count that has dropped to zero or below, for example when the cap is under the
			// number already played, is shown as "0".
			if (cardsLeft > 0)
				cards_count.text = cardsLeft.ToString();
			else
				cards_count.text = "0";

		}

        // Pulses the bottom menu to invite a first card while the match is still open.
        if (liveMatch.playedCards.Count == 0 && !liveMatch.matchData.completed)
        {
            bottomMenu.playPulse();
        }


        //clear the timeline table
        foreach (Transform childTable in match_table.GetChildList())
        {
            if (childTable.gameObject.activeSelf)
            {
                NGUITools.Destroy(childTable);

            }
        }

        user_score.text = liveMatch.userScore.ToString();

        home_team.GetComponentInChildren<UILabel>().text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(liveMatch.matchData.home_team.name[getUsedLang(liveMatch.matchData.home_team.name)]);
        away_team.GetComponentInChildren<UILabel>().text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(liveMatch.matchData.away_team.name[getUsedLang(liveMatch.matchData.away_team.name)]);

        // State 0 is before kick-off. The score is still written but hidden, and the start date
        // and time show instead.
        if (liveMatch.matchData.state == 0)
        {
            match_score.text = liveMatch.matchData.home_score.ToString() + "-" + liveMatch.matchData.away_score.ToString();
            match_score.gameObject.SetActive(false);

            match_start_time.text = liveMatch.matchData.start.ToString("dd/MM/yyyy") + "\n[b]" + liveMatch.matchData.start.ToShortTimeString() + "[/b]";
            match_start_time.gameObject.SetActive(true);
        }
        else
        {
            match_score.text = liveMatch.matchData.home_score.ToString() + "-" + liveMatch.matchData.away_score.ToString();
            match_score.gameObject.SetActive(true);
            match_start_time.gameObject.SetActive(false);
        }

        // Builds rows for every segment up to and including the current state, so timeline must
        // hold state + 1 entries.
        for (int i = 0; i <= (liveMatch.matchData.state); i++)
        {
            if (liveMatch.matchData.timeline[i].events.Count > 0)
            {
                PopulateEvents(i, liveMatch.matchData.timeline[i].events);
            }
        }

        // Resets the scroll view 0.1 seconds later, after the rows added above.
        StartCoroutine(resetTimeline());

        //populate the played cards
        PopulateCards(liveMatch.playedCards);

        openLiveAction();

		Debug.Log("Closed Match Loader");
		// Ends any reconnect, so the next onTransitionInStart subscribes normally.
		reconnecting = 0;
	}

    /// <summary>
    /// Adds one row per event of a segment. "Start"/"End" markers get the referee sprite and a name
    /// from GetObjectName with indexfix 0. An "End" marker is named with the next segment's number.
    /// Substitutions pass the event to the row controller. Other events show minute and first
    /// player, and goals also update the last-goal banner.
    /// </summary>
    private void PopulateEvents(int pos, List<GameEvent> events)
    {

        GameObject lastObjAdded = null;

        foreach (GameEvent aEvent in events)
        {

			
			// Logs event types with no translation so they can be spotted. The row is still added.
			if (string.IsNullOrEmpty (LocalizationManager.GetTermTranslation (aEvent.type))) {
				Debug.Log (aEvent.type + " | " + LocalizationManager.GetTermTranslation (aEvent.type));
			}

            GameObject go;

            if (aEvent.type.Contains("End") || aEvent.type.Contains("Start"))
            {


                go = NGUITools.AddChild(match_table.gameObject, EventPrefab);

                NGUITools.SetActive(go, true);
                UILabel[] labels = go.GetComponentsInChildren<UILabel>();	
				labels[0].text = LocalizationManager.GetTermTranslation(aEvent.type, true);
				go.transform.Find("icon").Find ("EventIcon").GetComponent<UISprite>().spriteName = getEventSprite("ref");
                // Example: an "End" event in state 1 is named with segment 2, so it sorts together
                // with the following segment's rows.
                go.name = GetObjectName((aEvent.type.Contains("End")? (aEvent.state +1) : aEvent.state), aEvent.time.ToString(), aEvent.created, 0);
            }
            else if (aEvent.type == "Substitution")
            {
                go = NGUITools.AddChild(match_table.gameObject, EventPrefab);

                NGUITools.SetActive(go, true);
                BedBugTools.loadImageOnUITextureAndResize(go.transform.GetComponentInChildren<UITexture>(), ReturnTextureUrl(aEvent.team), 128, 128, FadeInOnLoad);


				UILabel[] labels = go.GetComponentsInChildren<UILabel>();
				labels[0].text = LocalizationManager.GetTermTranslation(aEvent.type, true);

                
				go.transform.Find("icon").Find ("EventIcon").GetComponent<UISprite>().spriteName = getEventSprite(aEvent.type);

				eventMatchCtrl eventController = go.GetComponent<eventMatchCtrl>();
				eventController.setSubData(aEvent);

				go.name = GetObjectName(aEvent.state, aEvent.time.ToString(), aEvent.created, 1);


            }
			else 
			{
				go = NGUITools.AddChild(match_table.gameObject, EventPrefab);

				NGUITools.SetActive(go, true);
				BedBugTools.loadImageOnUITextureAndResize(go.transform.GetComponentInChildren<UITexture>(), ReturnTextureUrl(aEvent.team), 128, 128, FadeInOnLoad);
				

				UILabel[] labels = go.GetComponentsInChildren<UILabel>();
				labels[0].text = LocalizationManager.GetTermTranslation(aEvent.type, true);
		
				go.transform.Find("icon").Find ("EventIcon").GetComponent<UISprite>().spriteName = getEventSprite(aEvent.type);

				if (aEvent.players != null && aEvent.players.Count > 0) {
					labels [1].text = aEvent.time.ToString () + "', " + I2.Loc.LocalizationManager.FixRTL_IfNeeded (BedBugTools.GetStringByLocPrefs (aEvent.players[0].name), 0, true);

                    //ADD LAST GOAL BANNER!
                    if (aEvent.type == "Goal")
                    {
                        // When a segment holds several goals, the last one processed stays in the
                        // banner.
                        NGUITools.SetActive(lastGoalObj, true);
                        last_goal = I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(aEvent.players[0].name), 0, true)+", "+ ReturnName(aEvent.team)+" "+aEvent.time.ToString()+"'";
                        last_goal_label.text = last_goal;
                    }
				} else {
					labels [1].text = aEvent.time.ToString () + "'";
				}

				go.name = GetObjectName(aEvent.state, aEvent.time.ToString(), aEvent.created, 1);



			}

            // Every row stores the event id so OnUpdatedEventReceived can find it later. The "C"
            // prefix marks the created time on the label.
            eventMatchCtrl aEventCtrl = go.GetComponent<eventMatchCtrl> ();
            aEventCtrl.id = aEvent._id;
            aEventCtrl.timestamp.text = "C" + aEvent.created.ToLocalTime().ToString("HH:mm:ss");
            obj_count++;

            lastObjAdded = go;
        }
        match_table.repositionNow = true;

        // Scrolls only when at least one row was added.
        if (lastObjAdded != null)
            StartCoroutine(ScrollToEvent(lastObjAdded));

    }

    /// <summary>
    /// After a short wait, brings go into view. It centres through UICenterOnChild when one is
    /// present and enabled. Otherwise, if the panel clips, it springs the panel to the negated
    /// local position of go, moved 100 units down. When vertical movement is off, the y first takes
    /// the panel's own y plus 100 and then gains another 100.
    /// </summary>
    public IEnumerator ScrollToEvent(GameObject go, float wait= 0.1f)
    {
        yield return new WaitForSeconds(wait);

        UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(go);
        UIPanel panel = NGUITools.FindInParents<UIPanel>(go);

        if (center != null)
        {
            if (center.enabled) center.CenterOn(go.transform);
        }
        else if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
        {
            UIScrollView sv = panel.GetComponent<UIScrollView>();
            Vector3 pos = -panel.cachedTransform.InverseTransformPoint(go.transform.position);

            if (!sv.canMoveHorizontally) pos.x = panel.cachedTransform.localPosition.x;
            if (!sv.canMoveVertically)
            {
				pos.y = panel.cachedTransform.localPosition.y + 100;
			}

			pos.y += 100;
	        
			// Strength 6 sets how quickly the panel springs to the target position.
			SpringPanel.Begin(panel.cachedGameObject, pos, 6f);
        }
    }


    /// <summary>
    /// Deferred like sortTable so the scroll view is reset after the rows have been added.
    /// </summary>
    IEnumerator resetTimeline()
    {
        yield return new WaitForSeconds(0.1f);
			
		Timeline_scrollview.ResetPosition();

    }


    #endregion

    #region cardCallbacks
    /// <summary>
    /// Adds a timeline row for each played card. "Instant" and "PresetInstant" use cardPrefab and
    /// all other types use the overall prefab. A PresetInstant with status 0 gets no row.
    /// </summary>
    private void PopulateCards(List<PlayCard> cards)
    {
        foreach (PlayCard aPlayed in cards)
        {
            GameObject go;
            if (aPlayed.cardType == "Instant")
			{
				go = NGUITools.AddChild(match_table.gameObject, cardPrefab);
            } else if (aPlayed.cardType == "PresetInstant")
			{
                if (aPlayed.status == 0)
                    continue;
                
				go = NGUITools.AddChild(match_table.gameObject, cardPrefab);
            }
            else {
				go = NGUITools.AddChild(match_table.gameObject, overallcardPrefab);
			}
            NGUITools.SetActive(go, true);

            // Only cards with a status above 0 play the reveal animation.
            if (aPlayed.status > 0)
                go.GetComponent<Animation>().Play("cardshow1");


            if (aPlayed.cardType == "PresetInstant" && aPlayed.status == 0)
            {
                continue;
            }

            // Named by activation time when present, or by creation time otherwise, so the row
            // sorts at the moment the card took effect.
            go.name = GetObjectName(
                aPlayed.segment,
                aPlayed.minute.ToString(),
                aPlayed.activationTime != null ? DateTime.Parse(aPlayed.activationTime) : DateTime.Parse(aPlayed.creationTime),
                1
            );

            cardMatchCtrl aControl = go.GetComponent<cardMatchCtrl>();
            aControl.home_logo = liveMatch.matchData.home_team.logo;
            aControl.away_logo = liveMatch.matchData.away_team.logo;
            aControl.timestamp.text = "A" + aPlayed.GetActivationTimeAsText();
            aControl.card = aPlayed;
            aControl.Init();
            match_table.repositionNow = true;


        } // end foreach

        // After all rows are in, the table is repositioned 0.1 seconds later and the loader is
        // hidden. This is the last step of the load sequence.
        StartCoroutine(sortTable());
		Loader.Visible(false);
    }

    /// <summary>
    /// Waits 0.1 seconds so rows added in the same frame are present before the grid is sorted.
    /// </summary>
    IEnumerator sortTable()
    {
        yield return new WaitForSeconds(0.1f);


        match_table.Reposition();

    }

    /// <summary>
    /// Records a newly played card. OnPresetActivatedReceived also calls it. A PresetInstant with
    /// status 0 is only added to the list and counted, and then the played-cards panel is opened.
    /// Any other card gets a timeline row, lowers the counters, scrolls to the row and rebuilds the
    /// played-cards tab.
    /// </summary>
    public void OnCardPlay (PlayCard card){

		// instant or preset instant
		GameObject go;
		if (card.cardType == "Instant" || card.cardType == "PresetInstant")
		{
			if(card.cardType == "PresetInstant" && card.status == 0) {

                liveMatch.playedCards.Add(card);
                cardsLeft--;
                print("Cards Left: " + cardsLeft);
                cards_count.text = cardsLeft.ToString();
                CountPlayedCards();
                playedCardsAction();
                return;   
			}

            go = NGUITools.AddChild(match_table.gameObject, cardPrefab);
		} else
		{
            go = NGUITools.AddChild(match_table.gameObject, overallcardPrefab);
		}

        if (card.cardType == "PresetInstant" && card.status == 0)
        {
            go.name = card.minute.ToString();
        } else
        {
            // Unlike PopulateCards there is no fallback to creationTime here, so activationTime
            // must be present and parseable.
            go.name = GetObjectName(
                card.segment,
                card.minute.ToString(),
                DateTime.Parse(card.activationTime),
                1
            );
        }


        NGUITools.SetActive(go, true);
        cardMatchCtrl aControl = go.GetComponent<cardMatchCtrl>();
        aControl.card = card;
        aControl.timestamp.text = "A"+card.GetActivationTimeAsText();
        // optionId must be a numeric string, because int.Parse throws otherwise.
        aControl.option_selected = int.Parse(card.optionId);
        aControl.home_logo = liveMatch.matchData.home_team.logo;
        aControl.away_logo = liveMatch.matchData.away_team.logo;
	    aControl.Init();
		liveMatch.playedCards.Add (card);

		// An activated PresetInstant lowers only cardsLeft, because neither of these branches
		// matches it.
		if (card.cardType == "Instant")
            instants --;
        else if (card.cardType == "Overall")
            overalls --;
        
		cardsLeft --;
		cards_count.text = cardsLeft.ToString();
        StartCoroutine(ScrollToEvent(go));

		CountPlayedCards ();

		//make the played cards table populate with a new card
		tabSelect(tabsLines[0].transform.parent.gameObject);

		//Display a coach message af a card has been played
		Coach.coachMessage (I2.Loc.LocalizationManager.GetTermTranslation ("tip5", true, 30, true), 27f, 4f, 1.5f, false, "tip5", string.Empty);		//tip5 is a unique key for this message. So it will not repeat again.

        match_table.repositionNow = true;
        StartCoroutine(sortTable());

	}

    /// <summary>
    /// Adds a single live event to the timeline. Events with timeline_event false are dropped.
    /// Segment markers match "End" or "Starts". Ordinary events also start a delayed mini
    /// leaderboard check. Only a goal goes on to change the score and sort the table again.
    /// </summary>
    private void PopulateEvent(GameEvent gevent)
    {
        if (!gevent.timeline_event)
        {
            return;
        }

        GameObject go;

        if (gevent.type.Contains("End") || gevent.type.Contains("Starts"))
        {
			print("----------------  CARD SEGMENT START DRAWING ---------------------");
            go = NGUITools.AddChild(match_table.gameObject, EventPrefab);

            NGUITools.SetActive(go, true);
            UILabel[] labels = go.GetComponentsInChildren<UILabel>(false);
			
			labels[0].text = LocalizationManager.GetTermTranslation(gevent.type, true);
			go.transform.Find("icon").Find ("EventIcon").GetComponent<UISprite>().spriteName = getEventSprite("ref");
			Debug.Log (@"Here is the segment with label: " + LocalizationManager.GetTermTranslation (gevent.type));


            // As in PopulateEvents, an "End" marker takes the next segment's number in its name.
            go.name = GetObjectName((gevent.type.Contains("End") ? (gevent.state + 1) : gevent.state), gevent.time.ToString(), gevent.created, 0);
        }
        else if (gevent.type == "Substitution")
        { 
            go = NGUITools.AddChild(match_table.gameObject, EventPrefab);

            NGUITools.SetActive(go, true);
            BedBugTools.loadImageOnUITextureAndResize(go.transform.GetComponentInChildren<UITexture>(), ReturnTextureUrl(gevent.team), 128, 128, FadeInOnLoad);


			UILabel[] labels = go.GetComponentsInChildren<UILabel>();
			labels[0].text = LocalizationManager.GetTermTranslation(gevent.type, true);
			 
			 
			go.transform.Find("icon").Find ("EventIcon").GetComponent<UISprite>().spriteName = getEventSprite(gevent.type);

			eventMatchCtrl eventController = go.GetComponent<eventMatchCtrl>();
			eventController.setSubData(gevent);

            go.name = GetObjectName(gevent.state, gevent.time.ToString(), gevent.created, 1);
        }
        else
        {
            go = NGUITools.AddChild(match_table.gameObject, EventPrefab);

            NGUITools.SetActive(go, true);

            BedBugTools.loadImageOnUITextureAndResize(go.transform.GetComponentInChildren<UITexture>(), ReturnTextureUrl(gevent.team), 128, 128, FadeInOnLoad);

			UILabel[] labels = go.GetComponentsInChildren<UILabel>();
			labels[0].text = LocalizationManager.GetTermTranslation(gevent.type, true);
        
			go.transform.Find("icon").Find ("EventIcon").GetComponent<UISprite>().spriteName = getEventSprite(gevent.type);


            if (gevent.players != null && gevent.players.Count > 0)
            {
                labels[1].text = gevent.time.ToString() + "', " + I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(gevent.players[0].name), 0, true);
            }
            else
            {
                labels[1].text = gevent.time.ToString() + "'";
            }

            /*******  LEADERS MINI SIDE SCROLLING CHECK  *******/
            StartCoroutine(checkLeaderChange());

            go.name = GetObjectName(gevent.state, gevent.time.ToString(), gevent.created, 1);

        }


        eventMatchCtrl eventCtrl = go.GetComponent<eventMatchCtrl>();
        eventCtrl.id = gevent._id;
        eventCtrl.timestamp.text = "C" + gevent.created.ToLocalTime().ToString("HH:mm:ss");

        // Repositions at once so ScrollToEvent below works from the row's final place.
        match_table.Reposition();

        StartCoroutine(ScrollToEvent(go));


        // The score is kept on the client: each Goal event adds one to the team named in the
        // event. Any team value other than "home_team" counts for the away side.
        if (gevent.type == "Goal")
        {
            if (gevent.team == "home_team")
                liveMatch.matchData.home_score += 1;
            else
                liveMatch.matchData.away_score += 1;

            match_score.text = liveMatch.matchData.home_score.ToString() + "-" + liveMatch.matchData.away_score.ToString();
            Debug.Log(match_score.text);
            
        } else
            return;

        match_table.repositionNow = true;
        StartCoroutine(sortTable());
    }


    /// <summary>
    /// Returns the mapped sprite, or a fallback icon name for types not listed in SpriteNames.
    /// </summary>
    private string getEventSprite(string type)
    {
		if (SpriteNames.ContainsKey (type))
			return SpriteNames [type];
		
		return "evmevikicon";
		
    }


    /// <summary>
    /// Returns 0 when the set is null or lacks the key. The explicit cast needs the JSON value to
    /// be an integer.
    /// </summary>
    public int StatsHelper(JsonData StatsList, string Stat)
    {
        if (StatsList != null && StatsList.Keys.Contains(Stat))
            return (int)StatsList[Stat];
            
        return 0;
    }

    /// <summary>
    /// Draws the stats panel and the head-to-head strip. It also stores Stats back into matchData
    /// so later reads see the newest figures. It does nothing while liveMatch has not been loaded.
    /// </summary>
    public void PopulateStats(List<JsonData> Stats)
    {
		if (Stats == null) return;

		if(liveMatch == null || liveMatch.matchData == null )
		{
			return;
		}
        liveMatch.matchData.stats = Stats;

		JsonData MatchStats = null, HomeStats = null, AwayStats = null;

		// Sets are chosen by their "name" field: match totals, home and away. A missing set makes
		// every StatsHelper call on it return 0.
		foreach (JsonData statSet in Stats) {
			if (statSet.Keys.Contains("name") && statSet["name"].IsString) {
				if ((string)statSet ["name"] == "match")
				    MatchStats = statSet;
				if ((string)statSet ["name"] == "home_team")
				    HomeStats = statSet;
				if ((string)statSet ["name"] == "away_team")
					AwayStats = statSet;
			}
		}


        if (liveMatch.matchData.headtohead != null)
        {
            // Reads five head-to-head entries, so the array needs at least five. Each non-empty
            // value must be one of the letters keyed in colors, otherwise the lookup throws.
            for (int q = 0; q<5; q++)
            {
                if (!String.IsNullOrEmpty(liveMatch.matchData.headtohead[q]))
                {
                    hthsprites[q].color = colors[liveMatch.matchData.headtohead[q]];
                    hthlabels[q].text = liveMatch.matchData.headtohead[q];
                }
            }
        }
        else
        {
            // Hidden when there is no head-to-head data. onTransitionInStart shows it again on the
            // next entry.
            NGUITools.SetActive(headToheadObj, false);
        }


        //Manage possession stat
        int team1_possesion = liveMatch.matchData.GetStatByName("home_team", "possession");

        // The possession row shows only for values above -1, and its fill is the percentage times
        // 0.01. Example: 55 gives 0.55.
        matchstats.possessionStat.SetActive((team1_possesion > -1));
        matchstats.statsTable.Reposition();

        matchstats.team1_possesion.text = team1_possesion + "%";
        matchstats.team2_possesion.text = liveMatch.matchData.GetStatByName("away_team", "possession") + "%";
        matchstats.team1_possesion_fill.fillAmount = team1_possesion * 0.01f;




        //corners
        matchstats.team1_corner.text = StatsHelper(HomeStats, "Corner").ToString();
        matchstats.team2_corner.text = StatsHelper(AwayStats, "Corner").ToString();
        if (StatsHelper(MatchStats, "Corner") > 0)
		{
			matchstats.team1_corner_fill.fillAmount = ((StatsHelper(HomeStats, "Corner") *100) / StatsHelper(MatchStats, "Corner")) / 100.00f ;
			matchstats.team2_corner_fill.fillAmount = ((StatsHelper(AwayStats, "Corner") *100) / StatsHelper(MatchStats, "Corner")) / 100.00f ;
		}
        else
        {
            matchstats.team1_corner_fill.fillAmount = 0;
            matchstats.team2_corner_fill.fillAmount = 0;
        }

        //shots on target
        matchstats.team1_target.text = StatsHelper(HomeStats, "Shot_on_Goal").ToString();
        matchstats.team2_target.text = StatsHelper(AwayStats, "Shot_on_Goal").ToString();

		if (StatsHelper(MatchStats, "Shot_on_Goal") > 0)
		{
			matchstats.team1_target_fill.fillAmount = ((StatsHelper(HomeStats, "Shot_on_Goal") *100) / StatsHelper(MatchStats, "Shot_on_Goal")) / 100.00f;
			matchstats.team2_target_fill.fillAmount = ((StatsHelper(AwayStats, "Shot_on_Goal") *100) / StatsHelper(MatchStats, "Shot_on_Goal")) / 100.00f;
		}
        else
        {
            matchstats.team2_target_fill.fillAmount = 0;
            matchstats.team1_target_fill.fillAmount = 0;
		}

        //offsides
        matchstats.team1_offside.text = StatsHelper(HomeStats, "Offside").ToString();
        matchstats.team2_offside.text = StatsHelper(AwayStats, "Offside").ToString();

		if (StatsHelper(MatchStats, "Offside") > 0)
		{
			matchstats.team1_offside_fill.fillAmount = ((StatsHelper(HomeStats, "Offside") *100) / StatsHelper(MatchStats, "Offside")) / 100.00f;
			matchstats.team2_offside_fill.fillAmount = ((StatsHelper(AwayStats, "Offside") *100) / StatsHelper(MatchStats, "Offside")) / 100.00f;
		}
        else
        {
            matchstats.team2_offside_fill.fillAmount = 0;
            matchstats.team1_offside_fill.fillAmount = 0;
        }

        //fouls
        matchstats.team1_free.text = StatsHelper(HomeStats, "Foul").ToString();
        matchstats.team2_free.text = StatsHelper(AwayStats, "Foul").ToString();

		if (StatsHelper(MatchStats, "Foul") > 0)
		{
			matchstats.team1_free_fill.fillAmount = ((StatsHelper(HomeStats, "Foul") *100) / StatsHelper(MatchStats, "Foul")) / 100.00f;
			matchstats.team2_free_fill.fillAmount = ((StatsHelper(AwayStats, "Foul") *100) / StatsHelper(MatchStats, "Foul")) / 100.00f;
		}
        else
        {
            matchstats.team2_free_fill.fillAmount = 0;
            matchstats.team1_free_fill.fillAmount = 0;
        }

        //yellow cards
        matchstats.team1_yellow.text = StatsHelper(HomeStats, "Yellow").ToString();
        matchstats.team2_yellow.text = StatsHelper(AwayStats, "Yellow").ToString();

		if (StatsHelper(MatchStats, "Yellow") > 0)
		{
			matchstats.team1_yellow_fill.fillAmount = ((StatsHelper(HomeStats, "Yellow") *100) / StatsHelper(MatchStats, "Yellow")) / 100.00f;
			matchstats.team2_yellow_fill.fillAmount = ((StatsHelper(AwayStats, "Yellow") *100) / StatsHelper(MatchStats, "Yellow")) / 100.00f;
		}
        else
        {
            matchstats.team2_yellow_fill.fillAmount = 0;
            matchstats.team1_yellow_fill.fillAmount = 0;
        }

        //red cards
        matchstats.team1_red.text = StatsHelper(HomeStats, "Red").ToString();
        matchstats.team2_red.text = StatsHelper(AwayStats, "Red").ToString();


		if (StatsHelper(MatchStats, "Red") > 0)
		{
			matchstats.team1_red_fill.fillAmount = ((StatsHelper(HomeStats, "Red") *100) / StatsHelper(MatchStats, "Red")) / 100.00f;
			matchstats.team2_red_fill.fillAmount = ((StatsHelper(AwayStats, "Red") *100) / StatsHelper(MatchStats, "Red")) / 100.00f;
		}
        else
        {
            matchstats.team1_red_fill.fillAmount = 0;
            matchstats.team2_red_fill.fillAmount = 0;
        }
    }
    #endregion
    #region connectionCallbacks
    /// <summary>
    /// Handles a live match event. Messages for another room are dropped. The row is always added,
    /// but banners are skipped during the pause after a load. Yellow, Red and Goal play their own
    /// banner, and segment markers play a state banner.
    /// </summary>
    void OnGameEventReceived(string json)
    {
		print("----------------  GAME EVENT RECEIVED ---------------------");
		JsonData data = JsonMapper.ToObject(json);

        GameEvent gevent = JsonMapper.ToObject<GameEvent>(data["data"].ToJson());

        if (!validateEvent(data))
        {
            return;
        }

        PopulateEvent(gevent);

        if (pauseAnimations) return;
        
        if (gevent.type == "Yellow" || gevent.type == "Red" || gevent.type == "Goal")
        {
            bannerAnimator.eventPlay("banner" + gevent.type);
        }

		if (gevent.type.Contains("End") || gevent.type.Contains("Starts")) {
			// Underscores become spaces to form the state animation name.
			bannerAnimator.eventStatePlay(gevent.type.Replace ("_", " "));
			print ("----------------  GAME ANIMATION REQUEST ---------------------");
		
		}
    } 

	/// <summary>
	/// Waits a random 0.1 to 10 seconds and requests the mini leaderboard only when the wait
	/// exceeded 5 s. About half the events end in a request, and those requests fall between 5 and
	/// 10 s after the event.
	/// </summary>
	IEnumerator checkLeaderChange()
	{

		float waitTime = UnityEngine.Random.Range(0.1f, 10f);
		yield return new WaitForSeconds(waitTime);
		if (waitTime > 5f )
		{
			BedbugRest.API.GetAll(Main.Settings.apis["leaderpay"] + "/Leaderboards/" + Main.AppUser._id +
							  "/" + Main.AppUser.country + "/match/" + match_id + "/mini", OnGetMiniLead);
		}
		
	}

	/// <summary>
	/// Passes the raw leaderboard text and the current matchid to the mini leaderboard widget.
	/// </summary>
	private void OnGetMiniLead(HTTPRequest req, HTTPResponse res)
	{
		Debug.Log("Mini Leaderboard: " + res.DataAsText);

		leaderMini.leaderMiniCheck(res.DataAsText, matchid);
	}


	/// <summary>
	/// Requests the same mini leaderboard endpoint as checkLeaderChange, but sends the result to
	/// the end-of-match screen.
	/// </summary>
	void endMatch()
	{
		BedbugRest.API.GetAll (Main.Settings.apis ["leaderpay"] + "/Leaderboards/" + Main.AppUser._id + 
			"/" + Main.AppUser.country + "/match/" + match_id + "/mini", OnGetMatchEnd);
	}

	private void OnGetMatchEnd(HTTPRequest req, HTTPResponse res)
	{
		Debug.Log(res.DataAsText);
		endMatchCtrl.endMatchHandler(res.DataAsText);
	}


	/// <summary>
	/// Handles a new segment. A timed one shows the clock and starts the per-second counter from
	/// the segment data. An untimed one stops both timers, pauses the card timers and shows the
	/// segment text. In both cases the local state advances by one.
	/// </summary>
	void OnSegmentEventReceived(string json)
	{
		print("----------------  SEGMENT RECEIVED HERE ----------------------");
		JsonData data = JsonMapper.ToObject(json);
		if (!validateEvent(data))
		{
			return;
		}
		if ((bool)data["data"]["segment"]["timed"])
		{
			NGUITools.SetActive(clock, true);
			segment_label.text = string.Empty;

			timelabel.text = CalculateTimeFromEvent(data["data"]["segment"]);
			timecounting = true;
		}
		else
		{
			CancelInvoke("TimeCount");
			CancelInvoke("TimeCountFromSegment");

			PauseInstantCards();
			// Reads the text only in the current language code, with no "en" fallback as
			// getUsedLang provides.
			segment_label.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded((string)data["data"]["segment"]["text"][LocalizationManager.CurrentLanguageCode], 0, false);
			print(segment_label.text);
			timecounting = false;
			NGUITools.SetActive(clock, false);
			timelabel.text = string.Empty;
		}

        // Advances the local state without reading it from the message, so the state stays right
        // only if every segment change arrives exactly once.
        liveMatch.matchData.state ++;

        if (liveMatch.matchData.state == 0)
        {
            match_score.gameObject.SetActive(false);

            match_start_time.text = liveMatch.matchData.start.ToString("dd/MM/yyyy") + "\n[b]" + liveMatch.matchData.start.ToShortTimeString() + "[/b]";
            match_start_time.gameObject.SetActive(true);

        }
        else
        {
            match_score.gameObject.SetActive(true);
            match_start_time.gameObject.SetActive(false);
        }

		print("----------------  SEGMENT FINISHED HERE ----------------------");
	}

    /// <summary>
    /// Returns true only when the message's room equals the static matchid.
    /// </summary>
    bool validateEvent(JsonData data)
    {
        string room = data["room"].ToString();
        if (matchid != room)
            return false;

        return true;
    }

    /// <summary>
    /// Rewrites a timeline row when the server amends an event. The row is found by event id, and
    /// only the minute and first player are updated. A goal also refreshes the last-goal banner.
    /// Events without players change nothing.
    /// </summary>
    void OnUpdatedEventReceived(string json)
    {
        JsonData data = JsonMapper.ToObject(json);

        GameEvent gevent = JsonMapper.ToObject<GameEvent>(data["data"].ToJson());
        if (!validateEvent(data))
        {
            return;
        }

        foreach (Transform child in match_table.transform)
        {
            eventMatchCtrl ctrl = child.GetComponent<eventMatchCtrl>();
            if (ctrl != null)
            {
                if (ctrl.id == gevent._id)
                {
                    if ((gevent.players != null) && gevent.players.Count > 0)
                    {
                        ctrl.infoLabel.text = gevent.time.ToString() + "', " + I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(gevent.players[0].name), 0, true);

                        if (gevent.type == "Goal")
                        {
                            NGUITools.SetActive(lastGoalObj, true);
                            last_goal = I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(gevent.players[0].name), 0, true)+", "+ ReturnName(gevent.team)+" "+gevent.time.ToString()+"'";
                            last_goal_label.text = last_goal;
                        }


                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads a banner image at 600 by 150 and plays the banner animation once it has loaded.
    /// </summary>
    void OnMessageEventReceived (string json)
    {
        JsonData data = JsonMapper.ToObject(json);

        BedBugTools.loadImageOnUITextureAndResize(banner, data["data"]["url"].ToString(), 600, 150, playBannerAnim,1);
    }


    void playBannerAnim(UITexture texture)
    {
		print("playung banner animation");
        BannerAnim.Play("banner");
    }

    /// <summary>
    /// Replaces a resumed card's data in the timeline row, in liveMatch.playedCards and, when
    /// built, in the played-cards table. List entries match on either id or _id.
    /// </summary>
    void OnCardResumedReceived(string json)
    {
        JsonData data = JsonMapper.ToObject(json);
        PlayCard card = JsonMapper.ToObject<PlayCard>(data["data"].ToJson());

        if (!validateEvent(data))
        {
            return;
        }



        foreach (Transform child in match_table.transform)
        {
            cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
            if (ctrl != null)
            {
                if (ctrl._id == card.id)
                {
					ctrl.card = card;
                    ctrl.Init();                 
                }
            }
        }

        for (int u = 0; u < liveMatch.playedCards.Count; u++)
		{
			if (liveMatch.playedCards[u].id == card.id || liveMatch.playedCards[u]._id == card.id)
			{
				liveMatch.playedCards[u] = card;
			}
		}
		if (played_populated)
		{
			foreach (Transform child in cards_table.transform)
			{
				cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
				if (ctrl != null)
				{
					if (ctrl._id == card.id)
					{
						ctrl.card = card;
						ctrl.Init();                 
					}
				}
			}
		}

    }

    /// <summary>
    /// Settles a lost card. In the timeline a card with active double points has its countdown
    /// cancelled and one special refunded. The played-cards pass only cancels the countdown, so the
    /// special is not refunded twice. The list entry is replaced and the counters are redrawn.
    /// </summary>
    void OnCardLostReceived(string json)
    {
        JsonData data = JsonMapper.ToObject(json);

        PlayCard card = JsonMapper.ToObject<PlayCard>(data["data"].ToJson());

        if (!validateEvent(data))
        {
            return;
        }


        foreach (Transform child in match_table.transform)
        {
            cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
            if (ctrl != null)
            {
                if (ctrl._id == card.id)
                {
                    //Return a special to the counter if the lost card had doublepoints on
                    if(ctrl.card.specials.DoublePoints.status == 1)
                    {
                        ctrl.cancelDoublePointsCounter();
                        specials += 1;
                        specialsLeftLabel.text = specials.ToString();
                    }
       
                    
                    bannerAnimator.eventPlay("cardLost");
                    ctrl.FinalizeCard(card.pointsAwarded);
                    StartCoroutine(ScrollToEvent(child.gameObject));
                }
                
            }
        }

		if (played_populated)
		{
			foreach (Transform child in cards_table.transform)
			{
				cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
				if (ctrl != null)
				{
					if (ctrl._id == card.id)
					{
                        //Stop the doublepoints counter if the lost card had doublepoints on
                        if (ctrl.card.specials.DoublePoints.status == 1)
                        {
                            ctrl.cancelDoublePointsCounter();
                        }

						ctrl.FinalizeCard(card.pointsAwarded);
						StartCoroutine(ScrollToEvent(child.gameObject));
					}

				}
			}
		}

        for (int u = 0; u < liveMatch.playedCards.Count; u++)
        {
			if (liveMatch.playedCards[u].id == card.id || liveMatch.playedCards[u]._id == card.id)
            {
                liveMatch.playedCards[u] = card;
            }
        }

		CountPlayedCards();
	}


    /// <summary>
    /// Settles a won card like OnCardLostReceived. It also adds the awarded points to the displayed
    /// score by parsing the label, keeps the card for sharing and offers a Facebook share after a
    /// delay when the user has a social id.
    /// </summary>
    void OnCardWonReceived(string json)
    {
        JsonData data = JsonMapper.ToObject(json);
        PlayCard card = JsonMapper.ToObject<PlayCard>(data["data"].ToJson());


        if (!validateEvent(data))
        {
            return;
        }

        lastwoncard = card;
        foreach (Transform child in match_table.transform)
        {
            cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
            if (ctrl != null)
            {
                if (ctrl._id == card.id)
                {

                    //Return a special to the counter if the won card had doublepoints on
                    if (ctrl.card.specials.DoublePoints.status == 1)
                    {
                        print("Card in Timeline has active DoublePoints");
                        ctrl.cancelDoublePointsCounter();
                        //Return a special back to the counter
                        specials += 1;
                        specialsLeftLabel.text = specials.ToString();
                    }

                    bannerAnimator.eventPlay("cardWon");
                    ctrl.FinalizeCard(card.pointsAwarded);
                    StartCoroutine(ScrollToEvent(child.gameObject));
                    // The score label must hold a plain integer, because it is parsed and
                    // rewritten here.
                    user_score.text = (int.Parse(user_score.text) + card.pointsAwarded).ToString();
                }
            }
        }

		if (played_populated)
		{
			foreach (Transform child in cards_table.transform)
			{
				cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
				if (ctrl != null)
				{
					if (ctrl._id == card.id)
					{
                        //Stop the doublepoints counter if the won card had doublepoints on
                        if (ctrl.card.specials.DoublePoints.status == 1)
                        {
                            ctrl.cancelDoublePointsCounter();
                        }

                        Debug.Log("card found, finalizing");
						ctrl.FinalizeCard(card.pointsAwarded);
						StartCoroutine(ScrollToEvent(child.gameObject));

					}

				}
			}
		}

        for (int u = 0; u < liveMatch.playedCards.Count; u++)
        {
			if (liveMatch.playedCards[u].id == card.id || liveMatch.playedCards[u]._id == card.id)
            {
                liveMatch.playedCards[u] = card;
            }
        }

        if (!String.IsNullOrEmpty(Main.AppUser.social_id))
        {
            StartCoroutine(startFbModalWithDelay());
        }

		CountPlayedCards();
    }

    /// <summary>
    /// Waits three seconds, then fills the share text with {0} as the card title and {1} as the
    /// points. It passes shareWall as the modal's answer callback. It reads lastwoncard, so it runs
    /// only after a won card was stored.
    /// </summary>
    IEnumerator startFbModalWithDelay()
    {
        yield return new WaitForSeconds(3);

        share = "card";
        string facebookShareString = I2.Loc.LocalizationManager.GetTermTranslation("_facebook_share", false);

        string playedCardWon = BedBugTools.GetStringByLocPrefs(lastwoncard.title);
        string formatedShareString = string.Format(facebookShareString, playedCardWon, lastwoncard.pointsAwarded);
        string finalString = I2.Loc.LocalizationManager.FixRTL_IfNeeded(formatedShareString, 30, true);
        FBShare.Instance.PopModal(shareWall,finalString);
    }
    /// <summary>
    /// Replaces an unactivated preset with its activated version. The stored entry is removed (the
    /// last match by id), and cardsLeft rises by one because OnCardPlay lowers it again. Example: 4
    /// becomes 5, then 4 again after OnCardPlay.
    /// </summary>
    void OnPresetActivatedReceived(string json)
    {
        Debug.Log(json);
        JsonData data = JsonMapper.ToObject(json);
        PlayCard card = JsonMapper.ToObject<PlayCard>(data["data"].ToJson());

        if (!validateEvent(data))
        {
            return;
        }

        int i = 0;
        int index = -1;
        foreach (PlayCard newCard in liveMatch.playedCards)
        {

            if (newCard.id == card.id)
            {
                index = i;

            }
            i++;
        }

        if (index > -1)
        {
            liveMatch.playedCards.RemoveAt(index);
        }

        cardsLeft++;
	
        OnCardPlay(card);
    }
    /// <summary>
    /// Messages for another room are dropped. The rest go to PopulateStats.
    /// </summary>
    void OnStatsUpdateReceived(string json)
    {
        JsonData data = JsonMapper.ToObject(json);

        List<JsonData> Stats = JsonMapper.ToObject<List<JsonData>>(data["data"].ToJson());

        if (!validateEvent(data))
        {
            return;
        }
        PopulateStats(Stats);
    }

    /// <summary>
    /// Marks the share kind as points and asks for the final leaderboard.
    /// </summary>
    void OnFinalizeReceived(string json)
    {
        JsonData data = JsonMapper.ToObject(json);

        if (!validateEvent(data))
        {
            return;
        }

        share = "points";

        //show results
		endMatch();
    }
    #endregion

    /// <summary>
    /// Stops the countdown of every timeline card row. In the played-cards table only active rows
    /// are stopped, and only when the table has been built.
    /// </summary>
    void PauseInstantCards()
    {
        foreach (Transform child in match_table.transform)
        {
            cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
            if (ctrl != null)
            {
                ctrl.cancelTimer();
            }

        }

        if (played_populated)
        {
            foreach (Transform child in cards_table.transform)
            {
                cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
                if (ctrl != null)
                {
                    if (ctrl.gameObject.activeSelf)
                        ctrl.cancelTimer();
                }

            }
        }

    }


    /// <summary>
    /// Runs when a power-up is used. The list entry whose id equals the card's _id is replaced.
    /// Every active card row refreshes its specials, and the matching row is rebuilt. The label
    /// shows the current static specials count, which this handler does not change.
    /// </summary>
    void PowerUpPlayed(PlayCard card)
    {

        Debug.Log(card._id);

        for (int i = 0; i < liveMatch.playedCards.Count(); i++ )
        {
            if (liveMatch.playedCards[i].id == card._id)
            {
                liveMatch.playedCards[i] = card;
            }
        }


        foreach (Transform child in match_table.transform)
        {
            cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
            if (ctrl != null)
            {
                if (ctrl.gameObject.activeSelf)
                {
                    ctrl.UpdateSpecials();
                    
                    if (ctrl._id == card._id)
                    {
                        ctrl.card = card;
                        ctrl.Init();
                    }
                }
            }

        }

        if (played_populated)
        {
            foreach (Transform child in cards_table.transform)
            {
                cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
                if (ctrl != null)
                {
                    if (ctrl.gameObject.activeSelf)
                    {
                        ctrl.UpdateSpecials();
                        
                        if (ctrl._id == card._id)
                        {
                            ctrl.card = card;
                            ctrl.Init();
                        }
                    }
                }

            }
        }

        specialsLeftLabel.text = specials.ToString();
    }



    void DoublePointsActive(PlayCard card)
    {

        //NOTE: This is made as the server is sending the DoublePoints activated event before
        //      updating "startpoints" value which in this case is required to be doubled.

        card.startPoints = card.startPoints * 2;
        

        for (int i = 0; i < liveMatch.playedCards.Count(); i++)
        {
            if (liveMatch.playedCards[i].id == card._id)
            {
                liveMatch.playedCards[i] = card;
            }
        }


        foreach (Transform child in match_table.transform)
        {
            cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
            if (ctrl != null)
            {
                if (ctrl.gameObject.activeSelf)
                {
                    ctrl.UpdateSpecials();

                    if (ctrl._id == card._id)
                    {
                        ctrl.card = card;
                        ctrl.Init();
                    }
                }
            }

        }

        if (played_populated)
        {
            foreach (Transform child in cards_table.transform)
            {
                cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
                if (ctrl != null)
                {
                    if (ctrl.gameObject.activeSelf)
                    {
                        ctrl.UpdateSpecials();

                        if (ctrl._id == card._id)
                        {
                            ctrl.card = card;
                            ctrl.Init();
                        }
                    }
                }

            }
        }


        specialsLeftLabel.text = specials.ToString();
    }

    /// <summary>
    /// Refreshes the given card's rows in both tables, matched on _id. Unlike the power-up handlers
    /// it leaves liveMatch.playedCards and the specials label alone.
    /// </summary>
    public void updateCardInTables(PlayCard card)
    {
        foreach (Transform child in match_table.transform)
        {
            cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
            if (ctrl != null)
            {
                if (ctrl.gameObject.activeSelf)
                {
                    ctrl.UpdateSpecials();

                    if (ctrl._id == card._id)
                    {
                        print("Card Found: " + ctrl._id);
                        ctrl.card = card;
                        print("Card Found: " + ctrl.card);
                        ctrl.Init();
                    }
                }
            }

        }

        if (played_populated)
        {
            foreach (Transform child in cards_table.transform)
            {
                cardMatchCtrl ctrl = child.GetComponent<cardMatchCtrl>();
                if (ctrl != null)
                {
                    if (ctrl.gameObject.activeSelf)
                    {
                        ctrl.UpdateSpecials();

                        if (ctrl._id == card._id)
                        {
                            ctrl.card = card;
                            ctrl.Init();
                        }
                    }
                }

            }
        }
    }
	#region played cards callbacks
	/// <summary>
	/// Switches the played-cards tab. It hides every tab line, shows the clicked tab's "line" child
	/// and rebuilds the table filtered by the tab object's name. It is ignored while a rebuild is
	/// in progress.
	/// </summary>
	public void tabSelect(GameObject lineParent)
	{
		if (populating) {
			return;
		}


		for (int i = 0; i < tabsLines.Length; i++) {
			NGUITools.SetActive (tabsLines [i], false);			
		}   

		NGUITools.SetActive (lineParent.transform.Find ("line").gameObject, true); 

		PopulatePlayedCards(lineParent.name);
	}

	/// <summary>
	/// Rebuilds cards_table for one filter. "Won" is status 2 with points; "Pending" is status
	/// below 2 or status 3; "Lost" is status 2 with zero points; any other name shows all cards.
	/// Each filter is sorted by minute, highest first.
	/// </summary>
	void PopulatePlayedCards( string selection) {
		if (populating) {
			return;
		}

		populating = true;

		foreach (Transform childTable in cards_table.GetChildList()) {
			if (childTable.gameObject.activeSelf) {
				NGUITools.Destroy(childTable);  

			}
		} 

		float pos = 0;    

		if (selection == "Won") {
			foreach (PlayCard card in liveMatch.playedCards.Where(card=> card.status== 2 && card.pointsAwarded>0).ToList().OrderByDescending(i => i.minute)) {
                GameObject go;
                
				if (card.cardType == "Instant" || card.cardType == "PresetInstant") {
					go = NGUITools.AddChild (cards_table.gameObject, cardviewPrefab); 
				} else {
					go = NGUITools.AddChild (cards_table.gameObject, overallcardviewPrefab);
				}
				NGUITools.SetActive (go, true);

				if (card.status > 0)
					go.GetComponent<Animation> ().Play ("cardshow1");

				// Each row sits 64 units below the previous one and slides in from 62 below its
				// place. Example: the third row rests at -128 and moves from -190.
				go.transform.localPosition = new Vector3 (0, pos, 0);
				float to = go.transform.localPosition.y;

                cardsScroll.ResetPosition();
				to -= 62;

				pos -= 64; 
				// iTween calls resetCardScroll by name on this object when each slide ends.
				iTween.MoveFrom( go, iTween.Hash( "y", to, "time", .3f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true, "onCompleteTarget", gameObject, "onComplete", "resetCardScroll"));

				if (go != null) {

                    if (card.cardType == "PresetInstant" && card.status == 0)
                    {
                        go.name = card.minute.ToString();
                    } else
                    {
                        go.name = GetObjectName(
                            card.segment,
                            card.minute.ToString(),
                            DateTime.Parse(card.creationTime),
                            0
                        );
                    }
                    
					cardMatchCtrl aControl = go.GetComponent<cardMatchCtrl> ();
					aControl.card = card; 
                    aControl.home_logo = liveMatch.matchData.home_team.logo;
                    aControl.away_logo = liveMatch.matchData.away_team.logo;
                    aControl.timestamp.text = "A" + card.GetActivationTimeAsText();
					aControl.Init (); 


				} 
			} 

		} else if (selection == "Pending") {
			foreach (PlayCard card in liveMatch.playedCards.Where(card=> card.status < 2 || card.status == 3).ToList().OrderByDescending(i => i.minute)) {
				GameObject go;

				if (card.cardType == "Instant" || card.cardType == "PresetInstant") {
					go = NGUITools.AddChild (cards_table.gameObject, cardviewPrefab);
				} else {
					go = NGUITools.AddChild (cards_table.gameObject, overallcardviewPrefab);
				}
				NGUITools.SetActive (go, true);

				if (card.status > 0)
					go.GetComponent<Animation> ().Play ("cardshow1");

				go.transform.localPosition = new Vector3 (0, pos, 0);
				float to = go.transform.localPosition.y;

				to -= 62;
				pos -= 64;

				iTween.MoveFrom( go, iTween.Hash( "y", to, "time", .3f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true, "onCompleteTarget", gameObject, "onComplete", "resetCardScroll"));

				if (go != null) {

                    if (card.cardType == "PresetInstant" && card.status == 0)
                    {
                        go.name = card.minute.ToString();
                    } else
                    {
                        go.name = GetObjectName(
                        card.segment,
                        card.minute.ToString(),
                        DateTime.Parse(card.creationTime),
                        1
                    );
                    }

					cardMatchCtrl aControl = go.GetComponent<cardMatchCtrl> ();
					aControl.card = card;  
                    aControl.home_logo = liveMatch.matchData.home_team.logo;
                    aControl.away_logo = liveMatch.matchData.away_team.logo;
                    aControl.timestamp.text = "A" + card.GetActivationTimeAsText();
					aControl.Init (); 


				}
				cardsScroll.ResetPosition ();
			} 
		} else if (selection == "Lost") {
			foreach (PlayCard card in liveMatch.playedCards.Where(card=> card.status==2 && card.pointsAwarded ==0).ToList().OrderByDescending(i => i.minute)) {
				GameObject go;
				if (card.cardType == "Instant" || card.cardType == "PresetInstant") {
					go = NGUITools.AddChild (cards_table.gameObject, cardviewPrefab);
				} else {
					go = NGUITools.AddChild (cards_table.gameObject, overallcardviewPrefab);
				}
				NGUITools.SetActive (go, true);
					Debug.Log ("card Status: " + card.status);

				if (card.status > 0)
					go.GetComponent<Animation> ().Play ("cardshow1");

				go.transform.localPosition = new Vector3 (0, pos, 0);
				float to = go.transform.localPosition.y;
				cardsScroll.ResetPosition ();

				to -= 62;
				pos -= 64;
				iTween.MoveFrom( go, iTween.Hash( "y", to, "time", .3f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true, "onCompleteTarget", gameObject, "onComplete", "resetCardScroll"));

				if (go != null) {

                    if (card.cardType == "PresetInstant" && card.status == 0)
                    {
                        go.name = card.minute.ToString();
                    } else
                    {
                        go.name = GetObjectName(
                        card.segment,
                        card.minute.ToString(),
                        DateTime.Parse(card.creationTime),
                        1
                    );
                    }

                    cardMatchCtrl aControl = go.GetComponent<cardMatchCtrl> ();
					aControl.card = card;  
                    aControl.home_logo = liveMatch.matchData.home_team.logo;
                    aControl.away_logo = liveMatch.matchData.away_team.logo;
                    aControl.timestamp.text = "A" + card.GetActivationTimeAsText();
					aControl.Init (); 

				}
			} 
		} else {
			foreach (PlayCard card in liveMatch.playedCards.ToList().OrderByDescending(i => i.minute)) {
				GameObject go;
				if (card.cardType == "Instant" || card.cardType == "PresetInstant") {
				go = NGUITools.AddChild (cards_table.gameObject, cardviewPrefab);
				} else {
					go = NGUITools.AddChild (cards_table.gameObject, overallcardviewPrefab);
				}
				NGUITools.SetActive (go, true);

				if (card.status > 0)
				go.GetComponent<Animation> ().Play ("cardshow1");

				go.transform.localPosition = new Vector3 (0, pos, 0);
				float to = go.transform.localPosition.y;
				cardsScroll.ResetPosition ();

				to -= 62;
				pos -= 64;
				iTween.MoveFrom( go, iTween.Hash( "y", to, "time", .3f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true, "onCompleteTarget", gameObject, "onComplete", "resetCardScroll"));

				if (go != null) {
                    if (card.cardType == "PresetInstant" && card.status == 0)
                    {
                        go.name = card.minute.ToString();
                    } else
                    {
                        go.name = GetObjectName(
                        card.segment,
                        card.minute.ToString(),
                        DateTime.Parse(card.creationTime),
                        1
                    );
                    }

					cardMatchCtrl aControl = go.GetComponent<cardMatchCtrl> ();
					aControl.card = card;  
                    aControl.home_logo = liveMatch.matchData.home_team.logo;
                    aControl.away_logo = liveMatch.matchData.away_team.logo;
                    aControl.timestamp.text = "A" + card.GetActivationTimeAsText();
					aControl.Init (); 

				}
			} 
		}

		cardsScroll.ResetPosition ();



		// Cleared only after every row is built, so tab clicks made in between are ignored.
		populating = false;
	}

	/// <summary>
	/// Target of iTween's onComplete string, so renaming this method breaks that callback without a
	/// compile error.
	/// </summary>
	void resetCardScroll (){
		cardsScroll.ResetPosition (); 
	}

    #endregion

    #region others


    /// <summary>
    /// Builds sortable row names: the segment number, then the UTC day, hour and minute, then
    /// either "00" and the index or the seconds and the index. Example: segment 1 created on the
    /// 15th at 12:30:45 gives "1151230451" with index 1 and "1151230000" with index 0.
    /// </summary>
    public static string GetObjectName(int segment, string minute, DateTime created, int indexfix = 0)
    {
        DateTime dt = created.ToUniversalTime();
        if (indexfix == 0)
            return (segment + dt.ToString("ddHHmm00"+indexfix));   // This is to make logos, Fields and Headings show before events. Like Entering the field is before stepping on it.
        else
            return (segment + dt.ToString("ddHHmmss"+indexfix));
    }

    /// <summary>
    /// Starts the clock for the loaded segment. The label is elapsed hours times 60, plus minutes,
    /// plus the segment's sport_start_time, measured on the device clock. Example: 1 h 05 m 20 s
    /// into a segment starting at 45 gives 110. TimeCount then repeats every second.
    /// </summary>
    void CalculateTime (int state)
    {
        if (liveMatch.matchData.timeline[state].timed)
        {
            NGUITools.SetActive(clock, true);
            segment_label.text = string.Empty;
            DateTime start = liveMatch.matchData.timeline[state].start;
            start = start.ToUniversalTime();
            if ((DateTime.UtcNow - start).Hours > 0)
            {
                minutes = (DateTime.UtcNow - start).Hours * 60;
            }
            minutes += (DateTime.UtcNow - start).Minutes;
            seconds = (DateTime.UtcNow - start).Seconds;

            minutes += liveMatch.matchData.timeline[state].sport_start_time;
            timecounting = true;

            InvokeRepeating("TimeCount", 1, 1f);

            timelabel.text = minutes.ToString();
        } else
        {
            timecounting = false;
            // Both untimed branches show the segment text through getUsedLang and hide the clock.
            if (state != 0)
            {
                timelabel.text = string.Empty;
                NGUITools.SetActive(clock, false);
                segment_label.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(liveMatch.matchData.timeline[state].text[getUsedLang(liveMatch.matchData.timeline[state].text)], 0, false);

                print(JsonMapper.ToJson(liveMatch.matchData.timeline[state].text));
            } else
            {
                segment_label.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(liveMatch.matchData.timeline[state].text[getUsedLang(liveMatch.matchData.timeline[state].text)], 0, false);
                NGUITools.SetActive(clock, false);
                timelabel.text = string.Empty;
            }
        }
    }

	/// <summary>
	/// Static match minute for other components. Setting 0 stores 1, so readers never see minute 0.
	/// </summary>
	static int _match_minute = 1;
	public static int match_minute{
		get {
			return _match_minute;
		} set {
			if (value == 0)
				_match_minute = 1;
			else
				_match_minute = value;
		}
	}

    /// <summary>
    /// Called for timed segments. It stores the segment start and sport start minute for
    /// TimeCountFromSegment and starts that timer. It returns minutes:seconds from the values left
    /// by earlier ticks. An untimed segment returns its name in the current language.
    /// </summary>
    string CalculateTimeFromEvent(JsonData data)
	{
		if ((bool)data["timed"])
		{
			start = DateTime.Parse(data["start"].ToString());
			start_time =  int.Parse(data["sport_start_time"].ToString());
			InvokeRepeating("TimeCountFromSegment", 1, 1f);
			return minutes.ToString() + ":" + seconds.ToString();
		}
		else
			return (string) data["name"][I2.Loc.LocalizationManager.CurrentLanguageCode];
	}

    /// <summary>
    /// Updates the clock each second from server time. It shows the elapsed minutes plus the
    /// segment's start minute, plus one so the minute in progress is shown. Example: 12 m 30 s
    /// elapsed from start minute 0 shows "13'". All four branches write the same text.
    /// </summary>
    void TimeCount()
    {
		DateTime serverTime = DateTime.UtcNow.Add(-server_time_offset);
		if ((serverTime - liveMatch.matchData.timeline[liveMatch.matchData.state].start.ToUniversalTime()).Hours > 0)
        {
			hours = ((serverTime - liveMatch.matchData.timeline[liveMatch.matchData.state].start.ToUniversalTime()).Hours * 60);
        }
		seconds = (serverTime - liveMatch.matchData.timeline[liveMatch.matchData.state].start.ToUniversalTime()).Seconds;
		minutes = hours + (serverTime - liveMatch.matchData.timeline[liveMatch.matchData.state].start.ToUniversalTime()).Minutes + liveMatch.matchData.timeline[liveMatch.matchData.state].sport_start_time;

        if (minutes < 10 && seconds < 10)
        {
            timelabel.text = (minutes + 1).ToString() + "'";
        }
        else if (minutes < 10)
        {
            timelabel.text = (minutes + 1).ToString() + "'";
        }
        else if (seconds < 10)
        {
            timelabel.text = (minutes + 1).ToString() + "'";
        }
        else
        {
            timelabel.text = (minutes + 1).ToString() + "'";
        }
    }

	DateTime start;
	int start_time;
    public int minutes;
    int seconds, hours;

	/// <summary>
	/// Updates the clock each second for a segment started by a socket message, measured on the
	/// device clock. Only the TimeSpan minutes component (0 to 59) is used. Example: 20 minutes
	/// into a segment starting at 45 shows "66'".
	/// </summary>
	void TimeCountFromSegment()
	{
		seconds = (DateTime.UtcNow - start.ToUniversalTime()).Seconds;
		minutes = (DateTime.UtcNow - start.ToUniversalTime()).Minutes + start_time;

		match_minute = minutes;

		if (minutes < 10 && seconds < 10)
		{
			timelabel.text = (minutes + 1).ToString() + "'";
		}
		else if (minutes < 10)
		{
			timelabel.text = (minutes + 1).ToString() + "'";
		}
		else if (seconds < 10)
		{
			timelabel.text = (minutes + 1).ToString() + "'";
		}
		else
		{
			timelabel.text = (minutes + 1).ToString() + "'";
		}
	}




    /// <summary>
    /// Shows the stats panel and hides the live game and played-cards panels.
    /// </summary>
    public void openMatchStats()
    {
		NGUITools.SetActive(matchStats, true);
		NGUITools.SetActive(livegame, false);
		NGUITools.SetActive(playedCards, false);
    }

    public void openLiveMatch()
    {
		NGUITools.SetActive(matchStats, false);
		NGUITools.SetActive(livegame, true);
    }

    /// <summary>
    /// Cross-fades to the live timeline over 0.3 seconds. The panels stay active and only their
    /// alpha changes.
    /// </summary>
    public void openLiveAction()
    {
		TweenAlpha.Begin (livegame, 0.3f, 1);
		TweenAlpha.Begin(playedCards, 0.3f, 0);
	}

	public void playedCardsAction()

	{
		// Set before the rebuild so later card handlers also update the played-cards table.
		played_populated = true;
		CountPlayedCards();
		//set Won to be selected tab at load of played cards
		tabSelect(tabsLines[0].transform.parent.gameObject);

		TweenAlpha.Begin(livegame, 0.5f, 0);
		TweenAlpha.Begin(playedCards, 0.5f, 1);
	}

	/// <summary>
	/// Sets the three tab badges: won is status 2 with points, lost is status 2 with zero points,
	/// and pending is status 0, 1 or 3. A badge is hidden when its count is zero. cardcounters
	/// needs three entries.
	/// </summary>
	public void CountPlayedCards()
	{
		int won_counter = liveMatch.playedCards.Where(card => card.status == 2 && card.pointsAwarded >0).ToList().Count;
		cardcounters[0].GetComponentInChildren<UILabel>().text = won_counter.ToString();
		if (won_counter >0) {
			cardcounters [0].SetActive (true); 
		} else {
			cardcounters [0].SetActive (false);
		}

		int lost_counter = liveMatch.playedCards.Where(card => card.status == 2 && card.pointsAwarded==0).ToList().Count;
		cardcounters[1].GetComponentInChildren<UILabel>().text = lost_counter.ToString();
		if (lost_counter >0) {
			cardcounters [1].SetActive (true); 
		} else {
			cardcounters [1].SetActive (false);
		}

		int played_counter = liveMatch.playedCards.Where(card => card.status == 1 || card.status == 0 || card.status == 3 ).ToList().Count;
		cardcounters[2].GetComponentInChildren<UILabel>().text = played_counter.ToString();
		if (played_counter >0) {
			cardcounters [2].SetActive (true); 
		} else {
			cardcounters [2].SetActive (false);
		}

	}

	/// <summary>
	/// Rebuilds every active timeline card row from the stored list, matching the row id against
	/// each card's id or _id.
	/// </summary>
	public void refreshLivePlayedCards()
		{

			for (int i = 0; i < liveMatch.playedCards.Count; i++) {

				foreach (Transform child in match_table.transform) {
					cardMatchCtrl ctrl = child.GetComponent < cardMatchCtrl > ();
					if (ctrl != null) {
						if (ctrl.gameObject.activeSelf) {
							if (ctrl._id == liveMatch.playedCards[i].id || ctrl._id == liveMatch.playedCards[i]._id) {
								ctrl.card = liveMatch.playedCards[i];
								ctrl.Init ();
							}
						}
					}

				}


		}
		}

		/// <summary>
		/// Delegates leaving the card picker to its own controller.
		/// </summary>
		public void closeCardPlay(){
			cardPlay.GetComponent<PlayCardCtrl>().goBack();
		}

		// handle the opening and closing of the option tabs
    public void openOption (GameObject Go)
    {
			// Opens the requested tab unless it is already open. Tab 1 always reopens. Clicking
			// any other open tab closes it and falls back to tab 1. Opening hides every tab,
			// slides the chosen one up from -460 and fades it in. Only that tab is then marked
			// open.
			if (!optionOpened [Go.name] || Go == optionGOs [1]) {
				// close all the tabs
				for (int j = 0; j < optionGOs.Length; j++) {
					changeScrollviewAlpha (optionGOs [j], "srollview", 0, true);
					TweenAlpha.Begin (optionGOs [j], .3f, 0);
				}

				// open the requested tab
				Go.transform.localPosition = Vector3.zero;
				//Set it's position to 0
				iTween.MoveFrom (Go, iTween.Hash ("y", -460, "time", .5f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true));
				TweenAlpha.Begin (Go, 0.4f, 1);

				changeScrollviewAlpha (Go, "srollview", 1, false);

				// false all the other tabs
				foreach (var optionkv in optionGOs) {
					optionOpened [optionkv.name] = false;
				}
				optionOpened [Go.name] = true;

			} else {
				optionOpened [Go.name] = false;
				openOption (optionGOs [1]);
			}
    }

		/// <summary>
		/// A tab object named "Team1" opens the home team page. Any other name opens the away team
		/// page.
		/// </summary>
		public void OpenTeamInfo (GameObject go)
		{
			if (go.name == "Team1") {
				Main.Instance.openView ("teaminfo", liveMatch.matchData.home_team.id);
			} else {
				Main.Instance.openView ("teaminfo", liveMatch.matchData.away_team.id);
			}
		}



		/// <summary>
		/// Acts on children tagged "scrollview". The instant path sets the panel alpha to 0 at
		/// once, and the other path tweens to alpha over one second.
		/// </summary>
		public void changeScrollviewAlpha(GameObject parent, String tag, float alpha, bool instant)
		{
			foreach (Transform child in parent.transform) {
				if(child.gameObject.tag == "scrollview")
				{
					if (!instant)TweenAlpha.Begin(child.gameObject, 1, alpha);
					else child.GetComponent<UIPanel>().alpha = 0;

				}
			}

		}

		/// <summary>
		/// Any team value other than "home_team" returns the away logo.
		/// </summary>
		public string ReturnTextureUrl (string team) {
			if (team == "home_team") {
				return liveMatch.matchData.home_team.logo;
			} else {
				return liveMatch.matchData.away_team.logo;
			}
		}

		/// <summary>
		/// Returns the team name as currently shown on the header labels. Both "home_team" and
		/// "home_team_name" mean home.
		/// </summary>
		string ReturnName (string team) {
			if (team == "home_team" || team == "home_team_name") {
				return home_team.GetComponentInChildren<UILabel>().text;
			} else {
				return away_team.GetComponentInChildren<UILabel>().text;
			}
		}

		/// <summary>
		/// Resolves the "[[home_team_name]]" placeholder to the home name. Every other value
		/// returns the away name.
		/// </summary>
		public static string stReturnName (string team) {
			if (team == "[[home_team_name]]") {
				return home_name;
			} else {
				return away_name;
			}
		}



        /// <summary>
        /// Runs when a logo has loaded. It plays the texture's tween if one is attached, and
        /// otherwise makes the texture fully visible.
        /// </summary>
        private void FadeInOnLoad(UITexture texture)
        {
            if (texture)
            {
                UITweener tween = texture.GetComponent<UITweener>();
                if (tween)
                    tween.PlayForward();
                else
                    texture.alpha = 1;

            }
        }



    #endregion



    /// <summary>
    /// Raising the event with no subscriber throws, so this is valid only while a MatchCtrl has
    /// subscribed in onTransitionInStart.
    /// </summary>
    public static void FirePowerEvent(PlayCard card)
    {
        OnPowerUp(card);
    }
    public static void FireDoublePointsEvent(PlayCard card)
    {
        onDoublePointsActivated(card);
	}
		
	public void openCardInfo(UILabel cardName){
		print("This is a "+cardName+" Card");
		cardInfoAnim.Play("cardInfo");
		NGUITools.SetActive(cardInfoAnim.gameObject, true);


	}
	public void closeCardInfo(){
		NGUITools.SetActive(cardInfoAnim.gameObject, false);

		}

	#region FACEBOOK

	/// <summary>
	/// Only a "yes" answer shows the loader and starts the Facebook connect flow.
	/// </summary>
	public void PopFBModal(string answer)
	{
		if (answer == "yes")
		{
			Loader.Visible(true);
			FacebookConnect();
		}
	}
		
	/// <summary>
	/// Shares a link for the last won card, or logs in first and then tries again. Both branches
	/// build the same link: the share path, the card's primary statistic in lower case, "_", the
	/// language code and ".html". Example: "Goal" in "en" gives "goal_en.html". It reads
	/// lastwoncard, so a won card must exist.
	/// </summary>
	void facebookShareStory()
	{

        if (FB.IsLoggedIn)
        {
            string path = Main.Settings.facebook_share == null ? "https://gameserver.example/static/" : Main.Settings.facebook_share.path;
            
            string shareLink = string.Empty;

			if (!string.IsNullOrEmpty(share) && share == "points")
            {
                shareLink = path + lastwoncard.primaryStatistic.ToLower() +"_" + I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower() + ".html";
            }
            else
            {
                shareLink = path + lastwoncard.primaryStatistic.ToLower() + "_" + I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower() + ".html";
            }

			ReportingModule.LogEvent("Facebook Share", new Dictionary<string, string>()
			{
				{ "Match id", matchid },
				{ "Card type", lastwoncard.cardType },
				{ "Card name", lastwoncard.title["en"] },
				{ "Points", lastwoncard.pointsAwarded.ToString() }
            }, true);

            FB.ShareLink(new Uri(shareLink), string.Empty, string.Empty, null, shareResult =>
            {
                if (shareResult == null)
                {
                    return;
                }
            });
        } else 
        {
            FB.LogInWithReadPermissions(new List<string> { "email,user_friends" }, fbresult =>
            {
                if (fbresult.Error != null)
                {
                    Debug.Log(fbresult.Error);
                }
                else
                {
                    facebookShareStory();
                }
            });
        }

    }

    /// <summary>
    /// Answer callback of the share modal. Only "yes" starts the share.
    /// </summary>
    public void shareWall(string answer)
	{
        if (answer == "yes")
		{
            facebookShareStory();
        }	
    }


	/// <summary>
	/// Initialises the Facebook SDK when needed and logs in once initialisation has finished.
	/// </summary>
	public void FacebookConnect()
	{
		Debug.Log("FacebookConnect()");
		if (!FB.IsInitialized)
			FB.Init(FBLogin);
		else
			FBLogin();
	}

	/// <summary>
	/// When already logged in, reads the user id from the Graph "me" call. Otherwise it logs in and
	/// continues in OnFBLogin.
	/// </summary>
	public void FBLogin()
	{
		Debug.Log("FBLogin()");
		if (FB.IsLoggedIn)
		{
            FB.API("me?fields=id,name,email", HttpMethod.GET, OnGetData);
		} else
		{
		    Debug.Log("Not Logged In");
            FB.LogInWithReadPermissions(new List<string> { "email,user_friends" }, OnFBLogin);
		}
	}

	/// <summary>
	/// Logs whether a share was cancelled, failed or succeeded, with or without a post id.
	/// </summary>
	void shareCallback(IShareResult result)
	{

		Debug.Log(result);
		if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
		{
			Debug.Log("ShareLink Error: " + result.Error);
		} else if (!string.IsNullOrEmpty(result.PostId))
		{
			// Print post identifier of the shared content
			Debug.Log(result.PostId);
		} else
		{
			// Share succeeded without postID
			Debug.Log("ShareLink success!");
		}
	}


	/// <summary>
	/// On success, reports a connect event only for users without a social id. It stores the
	/// token's user id and sends the login result's user_id to the users API. An error hides the
	/// loader.
	/// </summary>
	public void OnFBLogin(ILoginResult fbresult)
	{
		if (fbresult.Error != null)
		{
			Debug.Log(fbresult.Error);
			Loader.Visible(false);
		} else
		{
            if (String.IsNullOrEmpty(Main.AppUser.social_id))
            {
                //Only send the event if the user has no social connection
                ReportingModule.LogEvent("Facebook Connect", null, false);
            }

            JsonData fbdata = JsonMapper.ToObject(fbresult.RawResult);
			PlayerPrefs.SetString("social_id", AccessToken.CurrentAccessToken.UserId);
			Hashtable body = new Hashtable();
			body.Add("social_id", fbdata["user_id"].ToString());
			API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, body, OnConnectCallback, Main.AppUser.token);
		}
	}

	/// <summary>
	/// Sends the Graph result's id as the user's social_id. An error hides the loader.
	/// </summary>
	public void OnGetData(IGraphResult result)
	{
		if (result.Error != null)
		{
			Debug.Log(result.Error);
			Loader.Visible(false);
		} else
		{
			JsonData fbdata = JsonMapper.ToObject(result.RawResult);
			Hashtable body = new Hashtable();
			body.Add("social_id", fbdata["id"].ToString());
			API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, body, OnConnectCallback, Main.AppUser.token);
		}
	}

	/// <summary>
	/// A 200 saves the social id locally and on AppUser. Any other status logs out of Facebook and
	/// shows the "mess_facebookAlready" message.
	/// </summary>
	public void OnConnectCallback(HTTPRequest req, HTTPResponse res)
	{
		Debug.Log(res.DataAsText);
		if (res.StatusCode == 200)
		{
			MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_facebookConnected", true, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);
			
			PlayerPrefs.SetString("social_id", AccessToken.CurrentAccessToken.UserId);
			Main.AppUser.social_id = AccessToken.CurrentAccessToken.UserId;
		} else
		{
			FB.LogOut();
			MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_facebookAlready", true, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);
		}
	}
		

	// used for the multiplicity of optional texts
	string getUsedLang(Dictionary<string, string> dictionary)
		{
			// Uses the current language when the dictionary has it and "en" otherwise, so every
			// such dictionary needs an "en" entry.
			string returnval;
			if (dictionary.ContainsKey (I2.Loc.LocalizationManager.CurrentLanguageCode))
				returnval = I2.Loc.LocalizationManager.CurrentLanguageCode;
			else
				returnval = "en";
			return returnval;
		}

		#endregion

    /// <summary>
    /// Signatures of the static OnPowerUp and onDoublePointsActivated events, each carrying the
    /// updated card.
    /// </summary>
    public delegate void DoublePointsUp(PlayCard card);
    public delegate void PowerUp(PlayCard card);
}
