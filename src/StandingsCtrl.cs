/*
 * Shows standings for a chosen league. selectionMade hides the league picker, GetStandings
 * requests the league, and GetStandingsCallback parses it into the shared _league field. A league
 * with groups is drawn by PopulateStagedLeague as group tables plus knockout rounds; otherwise
 * PopulateLeague fills one striped table of team rows. Both choose _ar or _en prefabs from
 * LocalizationManager.IsRight2Left. Both set the title in the current language when the league
 * name has it, and in English otherwise. openSelect and onTransitionOutStart return the screen to
 * the picker.
 */
using BedbugRest;
using BestHTTP;
using I2.Loc;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class StandingsCtrl : View
{
    private bool populated;
    public UILabel TopLabel; // to set either select league title or competition name

    public UIGrid standingsGrid;
    public GameObject teamTop_en;
    public GameObject teamTop_ar;
    public GameObject teamDark;
    public GameObject teamDark_en;
    public GameObject teamDark_ar;
    public GameObject teamLight;
    public GameObject teamLight_en;
    public GameObject teamLight_ar;
    public UIScrollView standingsScroll;

    public GameObject scrollPanel;
    public GameObject selectPanel;
    public GameObject flags;

    public GameObject backToHistory;
    public GameObject backToFlags;

    #region GroupStageHierarchy

    [Space(10)]
    public GameObject StagePrototype;
    public GameObject GroupPrototype_en, GroupPrototype_ar;

    public GameObject StandingList;

    public UIPanel GroupStandingsPanel;

    public GameObject GroupStandingList;

    public GameObject GroupStandingHeader_en;
    public GameObject GroupStandingHeader_ar;

    public UIScrollView GroupStandingsScrollview;
    public UIScrollView KnockoutStandingsScrollview;

    public UITable GroupStandingsTable;
    public UITable GroupKnockoutsTable;
    public UIToggle ViewToggle;

    #endregion

    #region Backend

    /// <summary>
    /// Id of the last chosen league. The populate coroutines only fill tables when it equals
    /// _league.competitionid.
    /// </summary>
    private string currentSelection;
    private List<League> Leagues = new List<League>();
    public bool isFlags = true; // to check when i can hide the backbutton of LISTofTEamStanding

    private string StandingsEndpoint = "/standings/";

    private League _league = new League();

    #endregion

    public override void Init()
    {


    }

    public override void selectionChanged(string selection)
    {
        base.selectionChanged(selection);
    }

    public void openStandingsB()
    {
        Main.Instance.openView("standingsb");
        Loader.Visible(true);
    }

    public void openSelect()
    {
        // Fades the picker in and the standings out, swaps the back buttons, and resets the title
        // to the localized "select league" term.
        TweenAlpha.Begin(selectPanel, 0.3f, 1);
        TweenAlpha.Begin(scrollPanel, 0.3f, 0);
        NGUITools.SetActive(backToFlags, false);
        NGUITools.SetActive(backToHistory, true);
        TopLabel.text = LocalizationManager.GetTermTranslation("_select_league", true);
    }

    public void selectionMade(GameObject selectObj)
    {
        // hasLoaded is cleared here and set again in GetStandingsCallback when the response
        // arrives.
        hasLoaded = false;
        print("Selection Name: " + selectObj.name);

        Loader.Visible(true);
        currentSelection = selectObj.name;
        // The picked object's name is used directly as the league id in the request URL.
        string league_id = selectObj.name;

        TweenAlpha.Begin(selectPanel, 0.3f, 0);
        TweenAlpha.Begin(scrollPanel, 0.3f, 1f);
        GetStandings(league_id);
    }
    private void GetStandings(string selection)
    {
        Loader.Visible(true);
        API.GetAll(Main.Settings.apis["data"] + StandingsEndpoint + selection, GetStandingsCallback);
    }

    public void GetStandingsCallback(HTTPRequest req, HTTPResponse res)
    {
        hasLoaded = true;
        // The body is logged before the status check, so failed responses are logged too.
        API.Log(res?.DataAsText);

        if (res == null || res.StatusCode != 200 && res.StatusCode != 304)
        {
            Loader.Visible(false);
            if (res != null) MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5, 0);
            return;
        }

        // A body of literally "null" leaves _league null. PopulateLeague then only hides the
        // loader and stops without adding rows.
        if (res.DataAsText != "null")
        {
            _league = JsonMapper.ToObject<League>(res.DataAsText);
        }
        else
        {
            _league = null;
        }

        NGUITools.SetActive(flags, true);
        populated = true;
        Loader.Visible(false);

        // A league counts as staged only when it is non-null and has at least one group. This
        // choice decides which list is shown, and the header matching the text direction is
        // enabled.
        bool staged = _league != null && _league.groups.Count > 0;
        StandingList.SetActive(!staged);
        GroupStandingList.SetActive(staged);
        GroupStandingHeader_ar.SetActive(LocalizationManager.IsRight2Left);
        GroupStandingHeader_en.SetActive(!LocalizationManager.IsRight2Left);

        if (!staged)
        {
            StartCoroutine(PopulateLeague(currentSelection));
        }
        else
        {
            Debug.Log("This is a Staged Competition");
            StartCoroutine(PopulateStagedLeague(currentSelection));
            ViewToggle.value = true;
        }
    }

    private IEnumerator PopulateStagedLeague(string selection)
    {
        // The panel is hidden, and one frame passes before the old tables are destroyed and
        // rebuilt.
        GroupStandingsPanel.alpha = 0f;
        yield return new WaitForEndOfFrame();

        GroupStandingsTable.transform.DestroyChildren();
        GroupKnockoutsTable.transform.DestroyChildren();

        GroupStandingsScrollview.ResetPosition();
        KnockoutStandingsScrollview.ResetPosition();

        var thisLeague = _league;
        string usedLang = getUsedLang(thisLeague);

        if (selection == thisLeague.competitionid)
        {
            TopLabel.text = LocalizationManager.FixRTL_IfNeeded(thisLeague.name[usedLang]);
        }

        #region Group Table

        // One table is added per group, using the prefab for the current text direction, and its
        // controller builds the table from that group's data.
        foreach (var group in thisLeague.groups)
        {
            GameObject newGroupTable;

            if (LocalizationManager.IsRight2Left)
                newGroupTable = NGUITools.AddChild(GroupStandingsTable.gameObject, GroupPrototype_ar);
            else
                newGroupTable = NGUITools.AddChild(GroupStandingsTable.gameObject, GroupPrototype_en);


            StandingsGroupController controller = newGroupTable.GetComponent<StandingsGroupController>();

            controller.create(group);
        }

        #endregion

        #region Knockouts Table

        // Every knockout round gets one stage object. _league.knockouts must therefore be present
        // whenever groups exist.
        foreach (var stage in thisLeague.knockouts.rounds)
        {
            var stageGo = NGUITools.AddChild(GroupKnockoutsTable.gameObject, StagePrototype);

            StandingsStageController controller = stageGo.GetComponent<StandingsStageController>();

            controller.create(stage);
        }

        #endregion

        // Both tables are marked for layout. The 0.4 second wait before the fade-in and scroll
        // reset lets the scroll views start from the laid-out content.
        GroupStandingsTable.repositionNow = true;
        GroupKnockoutsTable.repositionNow = true;

        yield return new WaitForSeconds(0.4f);
        TweenAlpha.Begin(GroupStandingsPanel.gameObject, 0.5f, 1f);

        GroupStandingsScrollview.ResetPosition();
        KnockoutStandingsScrollview.ResetPosition();

        // The event name and value read the league name under "en", so that key must exist.
        ReportingModule.LogEvent("League_Screen_" + thisLeague.name["en"], new Dictionary<string, string>() { { "League Name", thisLeague.name["en"] } });
    }

    public void ResetClippings()
    {
        GroupStandingsScrollview.ResetPosition();
        KnockoutStandingsScrollview.ResetPosition();
    }

    private IEnumerator PopulateLeague(string selection)
    {
        foreach (Transform child in standingsGrid.GetChildList())
        {
            if (child.gameObject.activeSelf)
            {
                NGUITools.Destroy(child.gameObject);
            }
        }

        League thisLeague = _league;

        if (thisLeague == null)
        {
            Loader.Visible(false);
            yield break;
        }

        string usedLang = getUsedLang(thisLeague);

        if (selection == thisLeague.competitionid)
        {


            standingsScroll.GetComponent<UIPanel>().alpha = 0;
           
            TopLabel.text = LocalizationManager.FixRTL_IfNeeded(thisLeague.name[usedLang]);
            standingsScroll.ResetPosition();
            //populate standings list
            if (thisLeague.teams != null)
            {
                for (int i = 0; i < thisLeague.teams.Count; i++)
                {
                    GameObject newTeam;
                    // Row prefabs alternate by index: 0 uses the top style, even indexes dark and
                    // odd indexes light. Five teams give top, light, dark, light, dark.
                    if (i == 0)
                    {
                        if (LocalizationManager.IsRight2Left)
                            newTeam = NGUITools.AddChild(standingsGrid.gameObject, teamTop_ar);
                        else
                            newTeam = NGUITools.AddChild(standingsGrid.gameObject, teamTop_en);

                    }
                    else if (i % 2 == 0)
                    {
                        if (LocalizationManager.IsRight2Left)
                            newTeam = NGUITools.AddChild(standingsGrid.gameObject, teamDark_ar);
                        else
                            newTeam = NGUITools.AddChild(standingsGrid.gameObject, teamDark_en);

                    }
                    else
                    {
                        if (LocalizationManager.IsRight2Left)
                            newTeam = NGUITools.AddChild(standingsGrid.gameObject, teamLight_ar);
                        else
                            newTeam = NGUITools.AddChild(standingsGrid.gameObject, teamLight_en);
                    }
                    TeamStandingController controller = newTeam.GetComponent<TeamStandingController>();
                    controller.create(thisLeague.teams[i]);
                    // Each row is named by team id, which OpenTeamInfo forwards when the row is
                    // pressed.
                    newTeam.name = thisLeague.teams[i].teamId;
                }
            }
            // The panel, set to alpha 0 above, fades back to 1 over one second after the short
            // wait and the layout request.
            yield return new WaitForSeconds(0.1f);
            standingsGrid.repositionNow = true;
            TweenAlpha.Begin(standingsScroll.gameObject, 1f, 1f);

        }
        // The loader is hidden even when the selection does not match the league; the event and
        // tip are still shown.
        Loader.Visible(false);

        ReportingModule.LogEvent("League_Screen_" + thisLeague.name["en"], new Dictionary<string, string>() { { "League Name", thisLeague.name["en"] } });
        Coach.coachMessage(LocalizationManager.GetTermTranslation("tip1", true, 30, true), 27, 4.0f, 1.5f, true, "tip1");
    }

    public string ConvertHexToString(string hexInput, Encoding encoding)
    {
        var bytes = Convert.FromBase64String(hexInput);
        string decodeString = Encoding.Unicode.GetString(bytes);
        return decodeString;
    }

    public void OpenTeamInfo(GameObject go)
    {
        Loader.Visible(true);
        // go.name is passed to the teaminfo view. For a row built by PopulateLeague, that name is
        // the team id.
        Main.Instance.openView("teaminfo", go.name, true);
    }


    public void onTransitionInStart(viewData _viewData = null)
    {
        hasLoaded = true;
    }

    public void onTransitionOutStart()
    {
        // Title and rows are reset only while isFlags is true; otherwise they are kept for the
        // next visit.
        if (isFlags)
        {
            TopLabel.text = LocalizationManager.GetTermTranslation("_select_league", true);
            populated = false;
            foreach (Transform child in standingsGrid.GetChildList())
            {
                if (child.gameObject.activeSelf)
                {
                    NGUITools.Destroy(child.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Uses the current language code when the league name has it, otherwise "en". For example,
    /// code "ar" with only an "en" name gives "en".
    /// </summary>
    private string getUsedLang(League thisLeague)
    {
        string usedLang;
        if (thisLeague.name.ContainsKey(LocalizationManager.CurrentLanguageCode))
        {
            usedLang = LocalizationManager.CurrentLanguageCode;
        }
        else
        {
            usedLang = "en";
        }

        return usedLang;
    }
}
