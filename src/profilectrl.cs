/*
 * Fetches one user's profile stats from the REST API and fills an NGUI profile screen with them:
 * name labels, avatar, achievement rows, percentage bars, last-match bars and the best rank and
 * best score matches. onTransitionInStart, which reload runs again, resets the view and then
 * either sends the stats request or shows the locked panel. OnGetStatsCallback parses the JSON
 * reply into ProfileStats and writes every widget. Bars animate through fillToAmount, which builds
 * an iTween setup for each sprite and has iTween call one of the small setter methods by name. The
 * tab methods cross-fade the achievements and stats scroll views and move the tab line through
 * openLine.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using BestHTTP;
using LitJson;
using Loc = I2.Loc.LocalizationManager;

/// <summary>
/// hasLoaded is not declared here, so it comes from View. It is false while a stats request is
/// pending and becomes true once a reply arrives or the locked panel is shown.
/// </summary>
public class profilectrl : View
{

    // Basic Stats
    [SerializeField]public UILabel matches_num;
    /// <summary>
    /// These basic stat labels are blanked by clearAllData and then filled from user.stats, or set
    /// to "0" when the reply has no stats.
    /// </summary>
    [SerializeField]public UILabel points_num;
    [SerializeField]public UILabel cards_num;
    [SerializeField]public UILabel cards_won_num;
    [SerializeField]public UILabel cards_percent;
    [SerializeField]public UILabel cards_label;
    /// <summary>
    /// This is the user's own correct-cards bar. fillToAmount recognises it by reference and routes
    /// tween updates to changeFillValue.
    /// </summary>
    [SerializeField]public UISprite fill;

    // Advanced Stats
    [SerializeField]public UILabel ppm;
    [SerializeField]public UILabel all_percent;
    [SerializeField]public UISprite all_fill;
    /// <summary>
    /// The code always indexes five entries here (0 to 4), so the array needs at least five
    /// sprites.
    /// </summary>
    [SerializeField]public UISprite[] last_games;

    /// <summary>
    /// Shows the profile's username. Names with Arabic characters go through ApplyRTLfix, and all
    /// other names go through FixRTL_IfNeeded.
    /// </summary>
    [SerializeField]public UILabel top_label;
    /// <summary>
    /// These are the captions in front of the user's figures. They show the username plus ":" for
    /// another user, or the translated "you" for the app user's own profile.
    /// </summary>
    [SerializeField]public UILabel cardsUserLabel;
    [SerializeField]public UILabel overUserLabel;
    [SerializeField]public UILabel liveUserLabel;

    // Views
    [SerializeField]public UIScrollView achievsScroll;
    [SerializeField]public UIScrollView statsScroll;
	/// <summary>
	/// Parent for the achievement rows and for the noData row. Its parent object must carry a
	/// UIScrollView, because OnGetStatsCallback resets that scroll view after repositioning the
	/// grid.
	/// </summary>
	[SerializeField]public UIGrid ach_grid;
    [SerializeField]public UISprite starsfill;
    /// <summary>
    /// Each clone is searched by child path ("Icon&amp;Stars/CenteringWidget/icon",
    /// "Name&amp;Fill/...", "Count/CountLabel"), so renaming those children breaks the achievement
    /// rows.
    /// </summary>
    [SerializeField]public UnityEngine.GameObject AchPrefab;
    /// <summary>
    /// Tab indicators: openLine uses index 0 for achievements and index 1 for stats, so two entries
    /// are required.
    /// </summary>
    [SerializeField]public UnityEngine.GameObject[] lines = new UnityEngine.GameObject[2];

    /// <summary>
    /// Records which tab is showing; toggleAchievs uses it to decide which way to switch.
    /// </summary>
    [SerializeField]public bool achievsOpen = true;

    // House
    [SerializeField]public UISprite overRed;
    /// <summary>
    /// For the overall comparison, the red bar is the all-players figure and the green bar is this
    /// user's figure.
    /// </summary>
    [SerializeField]public UISprite overGreen;
    [SerializeField]public UILabel overTotal;
	[SerializeField]public UILabel overYouCor;
	[SerializeField]public UILabel overAllCor;
	// Instant
	[SerializeField]public UISprite liveRed;
    /// <summary>
    /// The instant comparison counts instant and preset-instant cards together for the user's side.
    /// </summary>
    [SerializeField]public UISprite liveGreen;
    [SerializeField]public UILabel liveTotal;
	[SerializeField]public UILabel liveYouCor;
	[SerializeField]public UILabel liveAllCor;

	// Avatar
	[SerializeField]public UITexture avatarSprite;

    // Stats
    [SerializeField]public UnityEngine.GameObject noData;
    /// <summary>
    /// Repositioned after all content is written, so the boxes do not overlap.
    /// </summary>
    [SerializeField]public UITable statsTable;
    // Rank
    [SerializeField]public UnityEngine.GameObject rankObj;
    /// <summary>
    /// The rank block is shown only when bestRank is neither 0 nor 9999.
    /// </summary>
    [SerializeField]public UILabel bestRank;
    [SerializeField]public UILabel rank_dates;
    [SerializeField]public UILabel rank_homename;
    [SerializeField]public UILabel rank_awayname;
    [SerializeField]public UILabel scoreRankLabel;
    [SerializeField]public UITexture rank_home;
    [SerializeField]public UITexture rank_away;

    [SerializeField]public UnityEngine.GameObject scoreObj;
    // Score
    [SerializeField]public UILabel bestscore;
    /// <summary>
    /// The score block is shown only when bestScore is not 0.
    /// </summary>
    [SerializeField]public UILabel score_dates;
    [SerializeField]public UILabel score_homename;
    [SerializeField]public UILabel score_awayname;
    [SerializeField]public UILabel scoreLabel;
    [SerializeField]public UITexture score_home;
    [SerializeField]public UITexture score_away;
    /// <summary>
    /// Shown instead of the stats when the request is skipped. Both uses check it for null first,
    /// so it may be left unassigned.
    /// </summary>
    [SerializeField]public UnityEngine.GameObject locked_stats;

    /// <summary>
    /// Kept so that reload can run the same setup again.
    /// </summary>
    private viewData currentViewData;
    /// <summary>
    /// The iTween argument table that fillToAmount last built; every animation call overwrites it.
    /// </summary>
    private Hashtable ht;

    /// <summary>
    /// When true, the view handles the avatar, the default tab and the per-user captions. Otherwise
    /// it only shows a coach tip.
    /// </summary>
    public bool isUserView = false;

    /// <summary>
    /// Must only be called after onTransitionInStart has stored view data, since the setup reads
    /// currentViewData.data.
    /// </summary>
    public void reload()
    {
        // Repeats the whole reset and fetch, including the achievement cleanup, so rows are not
        // added twice.
        onTransitionInStart(currentViewData);

    }

    /// <summary>
    /// Called before the view appears: it stores the view data, resets the widgets and starts the
    /// stats request unless the profile is locked.
    /// </summary>
    public void onTransitionInStart(viewData _viewData)
    {
        // Setup the view before putting it on the screen
        hasLoaded = false;
        currentViewData = _viewData;

        // The avatar is cleared first so the previous profile's picture does not show while the
        // new one loads.
        if (isUserView)
        {
            avatarSprite.mainTexture = null;
			// Default view (stats) -- view is more featured for user's now
			openStats();
			// destroy the achievements so they dont duplicate
			foreach (Transform child in ach_grid.GetChildList()) {
				// Only active children are destroyed; inactive children of the grid are left in
				// place.
				if (child.gameObject.activeSelf) {
					NGUITools.Destroy(child);
				}
			}
        }
        else
        {
            // Outside the user view, a coach tip with the "tip9" term is shown instead.
            Coach.coachMessage(Loc.GetTermTranslation("tip9"), 27, 5f, 1.5f, true, "tip9", string.Empty);
        }

        // clear all data
        clearAllData();
        // The request is skipped only when a non-paying user opens their own profile. For example,
        // a non-paying user viewing someone else's id still fetches stats.
        if(Main.isPaidCustomer() || _viewData.data.ToString()!=Main.AppUser._id)
        {
            if(locked_stats) locked_stats.SetActive(false);
            // Get the profile data
            BedbugRest.API.GetOneByID(Main.Settings.apis["users"] + "/", _viewData.data.ToString() + "/stats", OnGetStatsCallback);
            Loader.Visible(true);
        }
        else
        {
            // No request is sent in the locked case, so the view counts as loaded right away and
            // shows only the app user's name.
            hasLoaded = true;
            if (locked_stats) locked_stats.SetActive(true);
			if (BedBugTools.HasArabicCharacters (Main.AppUser.username)) {
				top_label.text = Loc.ApplyRTLfix(Main.AppUser.username);
			} else {
				top_label.text = Loc.FixRTL_IfNeeded(Main.AppUser.username);
			}
		}
    }

	// request callbacks
	public void OnGetStatsCallback(HTTPRequest req, HTTPResponse res)
	{
		// Logs the raw reply body before anything is parsed.
		Debug.Log(res.DataAsText);

        // Set before the status checks, so a failed reply also ends the loading state.
        hasLoaded = true;

		// On status 500, a warning is shown and a noData row is added to the achievement grid. The
		// achievements tab is opened so that row is visible, and the method returns before any
		// parsing.
		if (res.StatusCode == 500)
		{
			Loader.Visible(false);
            MessagePanel.Instance.animMessage(Loc.GetTermTranslation("message26"), Loc.GetTermTranslation("Warning"), "evmevik-Logo", 3f, 0f);

            UnityEngine.GameObject newObj = NGUITools.AddChild(ach_grid.gameObject, noData);
            NGUITools.SetActive(newObj, true);

            openAchievs();
            // Reset scroll position to top
            achievsScroll.ResetPosition();

			return;
		}
        
    
		// Parse the profile stats
		ProfileStats profileData = LitJson.JsonMapper.ToObject<ProfileStats>(res.DataAsText);

        // A reply without a user object gets the same fallback as a 500 status.
        if (profileData.user == null || res.StatusCode == 500 && isUserView)
		{
			Loader.Visible(false);
            MessagePanel.Instance.animMessage(Loc.GetTermTranslation("message26"), Loc.GetTermTranslation("Warning"), "evmevik-Logo", 3f, 0f);

            UnityEngine.GameObject newObj = NGUITools.AddChild(ach_grid.gameObject, noData);
            NGUITools.SetActive(newObj, true);

            openAchievs();
            // Reset scroll position to top
            achievsScroll.ResetPosition();

            return;
        }
        // Comparing the profile's id with the app user's id decides whether the captions show the
        // username or "you".
        if(profileData.user._id!=Main.AppUser._id)
        {
			if (BedBugTools.HasArabicCharacters (profileData.user.username)) {
				top_label.text = Loc.ApplyRTLfix(profileData.user.username);
			} else {
				top_label.text = Loc.FixRTL_IfNeeded(profileData.user.username);
			}
			if (this.isUserView)
			{
				if (BedBugTools.HasArabicCharacters (profileData.user.username)) {
					cardsUserLabel.text = Loc.ApplyRTLfix(profileData.user.username + ":");
					overUserLabel.text = Loc.ApplyRTLfix(profileData.user.username + ":");
					liveUserLabel.text = Loc.ApplyRTLfix(profileData.user.username + ":");
				} else {
					cardsUserLabel.text = profileData.user.username + ":";
					overUserLabel.text = profileData.user.username + ":";
					liveUserLabel.text = profileData.user.username + ":";
				}
			}
        }
        else
        {
			// For the own profile, the top label shows the app user's stored username.
			if (BedBugTools.HasArabicCharacters (profileData.user.username)) {
				top_label.text = Loc.ApplyRTLfix(Main.AppUser.username);
			} else {
				top_label.text = Loc.FixRTL_IfNeeded(Main.AppUser.username);
			}
			if (this.isUserView)
			{
                cardsUserLabel.text = Loc.GetTermTranslation("you");
                overUserLabel.text = Loc.GetTermTranslation("you");
                liveUserLabel.text = Loc.GetTermTranslation("you");
            }
        }

        // The stats tab is selected again here because the callback can arrive after the user has
        // switched tabs.
        if (isUserView)
        {
			// SELECT DEFAULT VIEW
			openStats();
			// Reset scroll position to top
			achievsScroll.ResetPosition();

            avatarSprite.mainTexture = null;
            // FadeInOnLoad runs when the image has loaded, so the avatar fades in instead of
            // popping in.
            if (profileData.user.picture != null)
				BedBugTools.loadImageOnUITextureAndResize(avatarSprite,profileData.user.picture, 128, 128, FadeInOnLoad, 0f, true);
			else
			{
				// A fixed default avatar image is used when the profile has no picture.
				string url = "https://media.example/avatars/playerProfile.png";
				BedBugTools.loadImageOnUITextureAndResize(avatarSprite, url, 128, 128, FadeInOnLoad, 0f, true);
			}
        }

        // Achievement rows are built only when starsfill is assigned. The user's level is written
        // to it directly as a fill amount.
        if (starsfill != null)
        {  
            starsfill.fillAmount = (float)profileData.user.level;
            // Update the achievements
            foreach (Achievement ach in profileData.user.achievements)
            {
                // Each achievement clones AchPrefab. Its progress bar is has / total: for example,
                // has 3 and total 4 give a fill of 0.75 and the count "3/4". A total of 0 makes
                // the float division give a non-finite fill.
                UnityEngine.GameObject go = NGUITools.AddChild(ach_grid.gameObject, AchPrefab);
                NGUITools.SetActive(go, true);
                BedBugTools.loadImageOnUITextureAndResize(go.transform.Find("Icon&Stars/CenteringWidget/icon").GetComponent<UITexture>(), ach.icon, 100, 100, null, 1f);
                // Title and description texts are picked by getUsedLang, so a language missing
                // from the row's dictionary falls back to English.
                go.transform.Find("Name&Fill/TitleLabel").GetComponent<UILabel>().text = Loc.FixRTL_IfNeeded(ach.title[getUsedLang(ach.title)], 0, true);
                go.transform.Find("Name&Fill/BarGreenFill").GetComponent<UISprite>().fillAmount = (float)ach.has / (float)ach.total;
                go.transform.Find("Name&Fill/DescriptionLabel").GetComponent<UILabel>().text = Loc.FixRTL_IfNeeded(ach.text[getUsedLang(ach.text)], 0, true);
                go.transform.Find("Count/CountLabel").GetComponent<UILabel>().text = ach.has.ToString() + "/" + ach.total.ToString();
            }
        }
        // Update Achievements Grid
        if(ach_grid!=null)
        {
            // The grid must be repositioned after rows are added, or the new rows stay stacked at
            // their spawn position.
            ach_grid.Reposition();
            // Reset the scroll position to top
            ach_grid.transform.parent.gameObject.GetComponent<UIScrollView >().ResetPosition();
        } 

        // Update the stats
        if (profileData.user.stats != null)
        {
            // points_num comes from the top-level pointsPerGame value, not from user.stats.
            matches_num.text = profileData.user.stats.matchesPlayed.ToString();
            points_num.text = profileData.pointsPerGame.ToString();
            cards_num.text = profileData.user.stats.cardsPlayed.ToString();
            cards_won_num.text = profileData.user.stats.cardsWon.ToString();
            cards_label.text = profileData.user.stats.cardsPlayed.ToString();

            // The correct percentage is cardsWon * 100 / cardsPlayed. For example, 7 won of 20
            // played gives "35% correct" and a bar fill of 0.35. A zero _percent is written as "0"
            // because the "#" format turns zero into an empty string.
            if (profileData.user.stats.cardsPlayed != 0)
            {
                double _percent = (((double)profileData.user.stats.cardsWon) * 100) / (double)profileData.user.stats.cardsPlayed;
                string percent = "0";
                if (_percent > 0)
                    percent = _percent.ToString("#");
                cards_percent.text = percent + "% " + Loc.GetTermTranslation("correct");
                // The bar target is the same percentage divided back down to a fraction between 0
                // and 1.
                float fillTo = (float)((((double)profileData.user.stats.cardsWon) * 100) / (double)profileData.user.stats.cardsPlayed) / 100;
                fillToAmount(fillTo, 3f, fill);
            }
            else
            {
                fill.fillAmount = 0;
                cards_percent.text = "0% " + Loc.GetTermTranslation("correct");
            }
            // Get all players score!
            profileData.all.successPercent = 32;
            fillToAmount((float)(profileData.all.successPercent / 100), 3f, all_fill);
            all_percent.text = profileData.all.successPercent.ToString("#") + "% " + Loc.GetTermTranslation("correct");

            // The overall figures use the same formula on overallCardsWon and overallCardsPlayed.
            // A zero win count is written as "0%" explicitly, because of the "#" format.
            if (profileData.user.stats.overallCardsPlayed != 0)
            {
                if (profileData.user.stats.overallCardsWon != 0)
                {
                    overYouCor.text = ((((double)profileData.user.stats.overallCardsWon) * 100) / (double)profileData.user.stats.overallCardsPlayed).ToString("#") + "% " + Loc.GetTermTranslation("correct");
                }
                else
                {
                    overYouCor.text = "0% " + Loc.GetTermTranslation("correct");
                }
                float fillTo3 = (float)((((double)profileData.user.stats.overallCardsWon) * 100) / (double)profileData.user.stats.overallCardsPlayed) / 100;
                overTotal.text = profileData.user.stats.overallCardsPlayed.ToString();
                fillToAmount(fillTo3, 3f, overGreen);
            }
            else
            {
                overGreen.fillAmount = 0;
                overTotal.text = "0";
                overYouCor.text = "0% " + Loc.GetTermTranslation("correct");
            }
            // Get all players score!
            profileData.all.overallSuccessPercent = 18;
            // The all-players bars go through the same fillToAmount path as the user's bars, and
            // the label shows the percentage with the "#" format.
            fillToAmount((float)(profileData.all.overallSuccessPercent / 100), 3f, overRed);
            overAllCor.text = profileData.all.overallSuccessPercent.ToString("#") + "% " + Loc.GetTermTranslation("correct");

            // Instant play adds instant and preset-instant counts. For example, 6 + 4 won of 10 +
            // 10 played shows "50% correct" with a fill of 0.5 and a total of 20.
            if (profileData.user.stats.instantCardsPlayed + profileData.user.stats.presetinstantCardsPlayed != 0)
            {
                if (profileData.user.stats.instantCardsWon + profileData.user.stats.presetinstantCardsWon != 0)
                {
                    liveYouCor.text = (((double)(profileData.user.stats.instantCardsWon + profileData.user.stats.presetinstantCardsWon) * 100) / (double)((profileData.user.stats.instantCardsPlayed + profileData.user.stats.presetinstantCardsPlayed))).ToString("#") + "% " + Loc.GetTermTranslation("correct");
                }
                else
                {
                    liveYouCor.text = "0% " + Loc.GetTermTranslation("correct");
                }
                float fillTo2 = (float)(((double)(profileData.user.stats.instantCardsWon + profileData.user.stats.presetinstantCardsWon) * 100) / (double)((profileData.user.stats.instantCardsPlayed + profileData.user.stats.presetinstantCardsPlayed))) / 100;
                liveTotal.text = (profileData.user.stats.instantCardsPlayed + profileData.user.stats.presetinstantCardsPlayed).ToString();
                fillToAmount(fillTo2, 3f, liveGreen);
            }
            else
            {
                liveGreen.fillAmount = 0;
                liveTotal.text = "0";
                liveYouCor.text = "0% " + Loc.GetTermTranslation("correct");
            }
            // Get all players score!
            fillToAmount((float)(profileData.all.instantSuccessPercent / 100), 3f, liveRed);
            liveAllCor.text = profileData.all.instantSuccessPercent.ToString("#") + "% " + Loc.GetTermTranslation("correct");
        }
        else
        {
            // Without user stats, the user's figures and bars are zeroed. The all-players bars are
            // still animated from profileData.all.
            matches_num.text = "0"; points_num.text = "0"; cards_num.text = "0"; cards_won_num.text = "0"; cards_label.text = "0"; liveTotal.text = "0"; overTotal.text = "0";
            fill.fillAmount = 0;  liveGreen.fillAmount = 0;  overGreen.fillAmount = 0; 
            cards_percent.text = "0% " + Loc.GetTermTranslation("correct");

            overYouCor.text = "0% " + Loc.GetTermTranslation("correct");
            liveYouCor.text = "0% " + Loc.GetTermTranslation("correct");

            fillToAmount((float)(profileData.all.overallSuccessPercent / 100), 3f, overRed);
            overAllCor.text = profileData.all.overallSuccessPercent.ToString("#") + "% " + Loc.GetTermTranslation("correct");

            fillToAmount((float)(profileData.all.instantSuccessPercent / 100), 3f, liveRed);
            liveAllCor.text = profileData.all.instantSuccessPercent.ToString("#") + "% " + Loc.GetTermTranslation("correct");

            fillToAmount((float)(profileData.all.successPercent / 100), 3f, all_fill);
            all_percent.text = profileData.all.successPercent.ToString("#") + "% " + Loc.GetTermTranslation("correct");
        }
        // Each recent match bar is scaled against the highest value. For example, [10, 20, 5]
        // gives fills of 0.5, 1 and 0.25. If the highest value is 0, every bar gets 0.
        if (profileData.lastmatches != null && profileData.lastmatches.Count() != 0)
        {
            int maxValue = profileData.lastmatches.Max();
            for (int i = 0; i < profileData.lastmatches.Length; i++)
            {
                fillToAmount(maxValue != 0 ? (float)(profileData.lastmatches[i] * 100d / maxValue) / 100 : 0f, 3f, last_games[i]);
            }
            // Bars beyond the returned matches, up to the fifth, are emptied so earlier values do
            // not linger.
            if (profileData.lastmatches.Length < 5)
            {
                for (int i = profileData.lastmatches.Length; i < 5; i++)
                {
                    last_games[i].fillAmount = 0;
                }
            }
        }
        else
        {
            // With no recent matches, all five bars are emptied.
            for (int i = 0; i < 5; i++)
            {
                last_games[i].fillAmount = 0;
            }
        }

        // When rankingStats is missing, rankObj and scoreObj keep whatever state they had before;
        // only a log line is written.
        if (profileData.user.rankingStats != null)
        {
            // For the Rank match
            if (profileData.user.rankingStats.bestRank != 9999 && profileData.user.rankingStats.bestRank != 0)
            {
                // With a best rank but no match attached, the block still shows the rank, and the
                // match fields are blanked.
                NGUITools.SetActive(rankObj, true);
                bestRank.text = "#" + profileData.user.rankingStats.bestRank.ToString();
                if (profileData.user.rankingStats.bestRankMatch != null)
                {
                    // The match start is written as day/month hour:minute, and the score as
                    // "home-away".
                    rank_dates.text = profileData.user.rankingStats.bestRankMatch.start.ToString("dd/MM HH:mm");
                    // The team name is looked up with getUsedLang, as for achievements, so a
                    // missing language falls back to English.
                    rank_homename.text = Loc.FixRTL_IfNeeded(profileData.user.rankingStats.bestRankMatch.home_team.name[getUsedLang(profileData.user.rankingStats.bestRankMatch.home_team.name)], 0, false);
                    // Team logos are loaded and resized to 128x128 into the rank block's textures.
                    BedBugTools.loadImageOnUITextureAndResize(rank_home, profileData.user.rankingStats.bestRankMatch.home_team.logo, 128, 128);
                    rank_awayname.text = Loc.FixRTL_IfNeeded(profileData.user.rankingStats.bestRankMatch.away_team.name[getUsedLang(profileData.user.rankingStats.bestRankMatch.away_team.name)], 0, false);
                    BedBugTools.loadImageOnUITextureAndResize(rank_away, profileData.user.rankingStats.bestRankMatch.away_team.logo, 128, 128);
                    scoreRankLabel.text = profileData.user.rankingStats.bestRankMatch.home_score + "-" + profileData.user.rankingStats.bestRankMatch.away_score;
                }
                else
                {
                    rank_dates.text = string.Empty;
                    rank_homename.text = string.Empty;
                    rank_home.mainTexture = null;
                    rank_awayname.text = string.Empty;
                    rank_away.mainTexture = null;
                    scoreRankLabel.text = string.Empty;
                }
            }
            else
            {
                NGUITools.SetActive(rankObj, false);
            }
            // For the score match
            if (profileData.user.rankingStats.bestScore != 0)
            {
                // The best score block follows the same layout and blanking rules as the rank
                // block.
                NGUITools.SetActive(scoreObj, true);
                bestscore.text = profileData.user.rankingStats.bestScore.ToString();
                if (profileData.user.rankingStats.bestScoreMatch != null)
                {
                    score_dates.text = profileData.user.rankingStats.bestScoreMatch.start.ToString("dd/MM HH:mm");
                    score_homename.text = Loc.FixRTL_IfNeeded(profileData.user.rankingStats.bestScoreMatch.home_team.name[getUsedLang(profileData.user.rankingStats.bestScoreMatch.home_team.name)], 0, false);
                    BedBugTools.loadImageOnUITextureAndResize(score_home, profileData.user.rankingStats.bestScoreMatch.home_team.logo, 128, 128);
                    score_awayname.text = Loc.FixRTL_IfNeeded(profileData.user.rankingStats.bestScoreMatch.away_team.name[getUsedLang(profileData.user.rankingStats.bestScoreMatch.away_team.name)], 0, false);
                    BedBugTools.loadImageOnUITextureAndResize(score_away, profileData.user.rankingStats.bestScoreMatch.away_team.logo, 128, 128);
                    scoreLabel.text = profileData.user.rankingStats.bestScoreMatch.home_score + "-" + profileData.user.rankingStats.bestScoreMatch.away_score;
                }
                else
                {
                    score_dates.text = string.Empty;
                    score_homename.text = string.Empty;
                    score_home.mainTexture = null;
                    score_awayname.text = string.Empty;
                    score_away.mainTexture = null;
                    scoreLabel.text = string.Empty;
                }
            }
            else
            {
                NGUITools.SetActive(scoreObj, false);
            }
        }
        else
        {
            print("No ranking stats!");
        }
        // Repositon the award table to avoid box overlays on each other
        if (statsTable != null)
            statsTable.Reposition();

        // Reached only on the success path; the failure paths hide the loader before they return.
        Loader.Visible(false);
    }
    /// <summary>
    /// Passed to the image loader as its completion callback. It tweens the texture's alpha to 1
    /// over half a second.
    /// </summary>
    private void FadeInOnLoad(UITexture texture)
    {
        TweenAlpha.Begin(texture.gameObject, 0.5f, 1f);
    }

    /// <summary>
    /// Every bar tweens from 0 to fillTo over 3.5 seconds with a spring ease. The recent match bars
    /// start 0.3 s apart (0, 0.3, 0.6, 0.9, 1.2), and the all-players and comparison bars wait 0.5
    /// s. The "onupdate" strings name setter methods on this component, so renaming a setter stops
    /// its bar from updating.
    /// </summary>
    private void fillToAmount(float fillTo, float speed, UISprite fillSprite)
    {
        if (fillSprite == fill)
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "onupdate", "changeFillValue", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == all_fill)
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.5f, "onupdate", "changeAllFillValue", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == last_games[0])
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "onupdate", "last0Game", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == last_games[1])
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.3f, "onupdate", "last1Game", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == last_games[2])
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.6f, "onupdate", "last2Game", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == last_games[3])
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.9f, "onupdate", "last3Game", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == last_games[4])
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 1.2f, "onupdate", "last4Game", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == overRed)
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.5f, "onupdate", "changeOverRedFillValue", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == overGreen)
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.5f, "onupdate", "changeOverGreenFillValue", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == liveRed)
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.5f, "onupdate", "changeLiveRedFillValue", "easetype", iTween.EaseType.spring);
        }
        else if (fillSprite == liveGreen)
        {
            ht = iTween.Hash("from", 0, "to", fillTo, "time", 3.5f, "delay", 0.5f, "onupdate", "changeLiveGreenFillValue", "easetype", iTween.EaseType.spring);
        }
        // The tween runs on this component's own GameObject, so iTween's update messages reach the
        // setters below.
        iTween.ValueTo(base.gameObject, ht);
    }

    /// <summary>
    /// Each setter is a target for iTween's update messages and writes one sprite's fillAmount.
    /// </summary>
    private void changeFillValue(float newValue)
    {
        fill.fillAmount = newValue;
    }

    private void changeAllFillValue(float newValue)
    {
        all_fill.fillAmount = newValue;
    }
    private void last0Game(float newValue)
    {
        last_games[0].fillAmount = newValue;
    }
    private void last1Game(float newValue)
    {
        last_games[1].fillAmount = newValue;
    }
    private void last2Game(float newValue)
    {
        last_games[2].fillAmount = newValue;
    }
    private void last3Game(float newValue)
    {
        last_games[3].fillAmount = newValue;
    }
    private void last4Game(float newValue)
    {
        last_games[4].fillAmount = newValue;
    }
    private void changeOverRedFillValue(float newValue)
    {
        overRed.fillAmount = newValue;
    }
    private void changeOverGreenFillValue(float newValue)
    {
        overGreen.fillAmount = newValue;
    }
    private void changeLiveRedFillValue(float newValue)
    {
        liveRed.fillAmount = newValue;
    }
    private void changeLiveGreenFillValue(float newValue)
    {
        liveGreen.fillAmount = newValue;
    }

    /// <summary>
    /// Coroutine that fills a sprite linearly from 0 to fillTo over fillSpeed seconds. For example,
    /// with fillSpeed 5 the sprite is at half of fillTo after 2.5 s. Mathf.Lerp clamps its factor,
    /// so the last frame stops exactly at fillTo even when the timer overshoots.
    /// </summary>
    private IEnumerator lerpFill(UISprite fillSprite, float fillTo = 0.5f, float fillSpeed = 5f)
    {
        float timer = 0f;
        timer = 0f;
        while (timer < fillSpeed)
        {
            timer += Time.deltaTime;
            fillSprite.fillAmount = Mathf.Lerp(0f, fillTo, timer / fillSpeed);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Blanks the basic labels and the user and all-players bars. The five recent match bars are
    /// set to 0.1 rather than 0, and the comparison widgets are not touched here.
    /// </summary>
    private void clearAllData()
    {
        top_label.text = string.Empty;
        matches_num.text = string.Empty;
        points_num.text = string.Empty;
        cards_num.text = string.Empty;
        cards_won_num.text = string.Empty;
        cards_label.text = string.Empty;
        cards_percent.text = string.Empty;
        fill.fillAmount = 0;
        all_fill.fillAmount = 0;
        all_percent.text = string.Empty;
        for (int i = 0; i < 5; i++)
        {
            last_games[i].fillAmount = 0.1f;
        }
    }

    /// <summary>
    /// Switches to whichever tab is hidden, cross-fading the two scroll views over half a second
    /// and moving the tab line.
    /// </summary>
    public void toggleAchievs()
    {
        if (this.achievsOpen)
        {
            TweenAlpha.Begin(achievsScroll.gameObject, 0.5f, 0f);
            TweenAlpha.Begin(statsScroll.gameObject, 0.5f, 1f);
            achievsOpen = false;
            openLine(1);
        }
        else
        {
            TweenAlpha.Begin(achievsScroll.gameObject, 0.5f, 1f);
            TweenAlpha.Begin(statsScroll.gameObject, 0.5f, 0f);
            achievsOpen = true;
            openLine(0);
        }
    }

    /// <summary>
    /// Unlike toggleAchievs, openAchievs and openStats set their tab regardless of the current
    /// state.
    /// </summary>
    private void openAchievs()
    {
        TweenAlpha.Begin(achievsScroll.gameObject, 0.5f, 1f);
        TweenAlpha.Begin(statsScroll.gameObject, 0.5f, 0f);
        achievsOpen = true;
        openLine(0);
    }

    private void openStats()
    {
        TweenAlpha.Begin(achievsScroll.gameObject, 0.5f, 0f);
        TweenAlpha.Begin(statsScroll.gameObject, 0.5f, 1f);
        achievsOpen = false;
        openLine(1);
    }

    /// <summary>
    /// Deactivates every line and then activates lineNum, so lineNum must be a valid index into
    /// lines.
    /// </summary>
    private void openLine(int lineNum)
    {
        for (int i = 0; i < lines.Length; i++)
        {
            NGUITools.SetActive(lines[i], false);
        }
        NGUITools.SetActive(lines[lineNum], true);
    }

    /// <summary>
    /// Returns the current language code when the dictionary has it, and "en" otherwise. For
    /// example, with the language set to "ar", {en, ar} gives "ar" and {en} gives "en". "en" itself
    /// is not checked, so a dictionary without it makes the caller's lookup throw.
    /// </summary>
    string getUsedLang(Dictionary<string, string> dictionary)
    {
        string ret;
        if (dictionary.ContainsKey(Loc.CurrentLanguageCode))
            ret = Loc.CurrentLanguageCode;
        else ret = "en";
        return ret;
    }
}
