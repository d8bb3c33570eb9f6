/*
 * Shows the user's country match schedule in an NGUI scroll grid. On transition in, it subscribes
 * to the filter dropdown and requests the schedule. The callback parses the JSON, fills the
 * dropdown with competition names and calls selectionChanged. selectionChanged filters by
 * competition, sorts newest first, decides whether the live tab is available, then starts
 * PopulateScheduleList. That coroutine filters by time group and rebuilds the grid with one date
 * divider per day and one row per match, then fills the date labels and fades the list back in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using I2.Loc;
using DG.Tweening;
using BestHTTP;
using LitJson;

public class ScheduleCtrl : View
{
    /// <summary>
    /// Index into Dates of the divider labelled "Today"; it stays 0 when no match starts today, so
    /// populateDateBtns then centres on the first divider.
    /// </summary>
    private int todayDatesCount;

    /// <summary>
    /// Full list from the last successful response; GetScheduleCallback replaces it and
    /// selectionChanged only reads it.
    /// </summary>
    private List<ScheduledMatch> Schedule = new List<ScheduledMatch>();
    /// <summary>
    /// Start time of each divider, in grid order; cleared and rebuilt on every populate.
    /// </summary>
    private List<System.DateTime> Dates = new List<DateTime>();
    private string ScheduleEndpoint = "/schedule/country/";
    /// <summary>
    /// Competition-filtered copy sorted newest first; sorting yields a new list, so Schedule keeps
    /// its order even when "all games" is chosen.
    /// </summary>
    private List<ScheduledMatch> subGroupSchedule = new List<ScheduledMatch>();

    public UITable scheduleGrid;

    public bool populated = false;
    public GameObject Match;
    public GameObject divider;
    private GameObject matchGO;
    private GameObject div;

    public UILabel dateCenter;
    public UILabel datelabelL1;
    public UILabel datelabelL2;
    public UILabel datelabelL3;
    public UILabel datelabelR1;
    public UILabel datelabelR2;
    public UILabel datelabelR3;

    public UICenterOnChild matchesCenter;
    public UIPanel matchesScrollPanel;
    public Transform matchesGrid;

    public UIScrollView matchesScroll;

    bool isPopulating = false;

    private enum TimeGroup { old, live, upcoming };
    TimeGroup selectedTimeGroup = TimeGroup.live;
    bool firstDivCentered = false;
    bool todayCentered = false;

    private Transform toCenter;

    private UIPopupList competitions;
    public UIToggle liveToggle;
    public UIToggle upcomingToggle;
    public UIToggle oldToggle;

    public GameObject liveTabBtn;
    public UIGrid tabsGrid;

    //setting space to cut of the filter panel from scrollview cliping
    [Space(10)]
    //filter dropdown
    public UniDropDown _UniDropDown;
    /// <summary>
    /// Last dropdown choice, kept across reloads so a refreshed schedule reapplies it if that
    /// competition is still offered.
    /// </summary>
    string filterSelected = null;

    /// <summary>
    /// Extra vertical offset added to the spring target in ScrollToDateGO.
    /// </summary>
    public int OffsetScrollPosition = 11;

    /// <summary>
    /// Maps "0", "1" and "2" to old, live and upcoming; any other string leaves the group unchanged
    /// but still repopulates the list.
    /// </summary>
    public void selectTimeGroup(string selectedGo)
    {
        switch (selectedGo)
        {
            case "0":
                selectedTimeGroup = TimeGroup.old;
                break;
            case "1":
                selectedTimeGroup = TimeGroup.live;
                break;
            case "2":
                selectedTimeGroup = TimeGroup.upcoming;
                break;
        }
        StartCoroutine(PopulateScheduleList());
    }

    /// <summary>
    /// Hides the live tab until selectionChanged finds live matches. The subscription made here is
    /// undone in onTransitionOutStart, so calls must alternate.
    /// </summary>
    public void onTransitionInStart(viewData _viewdata = null)
    {
        // Update badge gameobject visibility
        liveTabBtn.SetActive(false);
        liveTabBtn.GetComponent<UISprite>().width = 18;
        hasLoaded = false;

        _UniDropDown.OnSelect += selectionChanged;

        GetSchedule();
    }

    void ReloadSchedule()
    {
        // Running the out step first removes the handler and rows, so the in step's subscription
        // does not stack.
        onTransitionOutStart();
        onTransitionInStart();
    }

    public override void selectionChanged(string selection)
    {
        base.selectionChanged(selection);
        filterSelected = selection;
        // The "all games" term is the first dropdown option inserted by GetScheduleCallback.
        if (selection != LocalizationManager.GetTermTranslation("all_games"))
        {
            // Compares names in the current language; a match with no competition yields null and
            // drops out of any named filter.
            subGroupSchedule = Schedule.Where(x => x.competition?.name[LocalizationManager.CurrentLanguageCode] == selection).ToList();
        }
        else
        {
            subGroupSchedule = Schedule;
        }

        // Newest first; the upcoming branch of PopulateScheduleList re-sorts earliest first.
        subGroupSchedule = subGroupSchedule.OrderByDescending(match => match.start).ToList();

        var liveGames = (from p in subGroupSchedule
                         where p.state > 0 && !p.completed
                         select p).ToList();
        // The assignment enables the live tab's collider exactly when live matches exist, and that
        // same result picks the branch.
        if (liveTabBtn.GetComponent<Collider>().enabled = liveGames.Count() > 0)
        {
            liveTabBtn.SetActive(true);
            liveTabBtn.GetComponent<UISprite>().width = 96;
        }
        else
        {
            if (selectedTimeGroup == TimeGroup.live)
            {
                // With nothing live, the live tab falls back to upcoming so an empty tab is not
                // shown.
                selectedTimeGroup = TimeGroup.upcoming;
            }
            liveTabBtn.GetComponent<UISprite>().width = 0;
            liveTabBtn.SetActive(false);
        }
        if (selectedTimeGroup == TimeGroup.live)
        {
            liveToggle.Set(true);
        }
        else if (selectedTimeGroup == TimeGroup.upcoming)
        {
            upcomingToggle.Set(true);
        }
        else
        {
            oldToggle.Set(true);
        }

        liveTabBtn.GetComponent<UIButton>().UpdateColor(true);
        StartCoroutine(PopulateScheduleList());
    }

    /// <summary>
    /// Returns true so it can be yielded, which in a Unity coroutine waits one frame.
    /// </summary>
    bool ClearGrid()
    {
        matchesScroll.ResetPosition();
        foreach (Transform child in scheduleGrid.GetChildList())
        {
            NGUITools.Destroy(child);
        }
        return true;
    }

    IEnumerator PopulateScheduleList()
    {
        // Hides the grid while it is rebuilt; the tween at the end fades it back in.
        matchesScroll.GetComponent<UIPanel>().alpha = 0; // Hide objects

        // Snapshot of the group, checked per match so this run stops if the tab changes. The loop
        // body never yields, so only a change made during the ClearGrid frame is caught.
        var ThisTimeGroup = selectedTimeGroup;
        matchesScroll.ResetPosition();
        yield return ClearGrid();
        List<ScheduledMatch> filteredScheduleBasedOnTimeGroup = new List<ScheduledMatch>();

        switch (selectedTimeGroup)
        {
            case TimeGroup.live:
                // Live means started (state above 0) and not completed; old means completed;
                // upcoming means state 0, earliest first.
                filteredScheduleBasedOnTimeGroup = subGroupSchedule.Where(p => ((p.state > 0) && (!p.completed))).ToList();
                break;
            case TimeGroup.old:
                filteredScheduleBasedOnTimeGroup = subGroupSchedule.Where(p => (p.completed == true)).ToList();
                break;
            case TimeGroup.upcoming:
                filteredScheduleBasedOnTimeGroup = subGroupSchedule.Where(p => p.state == 0).OrderBy(x => (x.start)).ToList();
                break;
        }

        // Counts dividers so each row gets a unique name: the first row of a day is "1", the next
        // "2", and the first row of the next day is 2 + 2 = "4".
        int names = 0; // for naming purposes to bypass NGUI bug
        float placeHeight = 0;
        float topY = 0;
        Dates.Clear();
        todayDatesCount = 0;
        bool hasToday = false;
        string lastDate = "";
        todayCentered = false;
        firstDivCentered = false;
        // Sentinel date; together with matchesCount == 0 it forces a divider before the first row.
        System.DateTime current = new System.DateTime(1999, 1, 1);
        int matchesCount = 0;

        foreach (ScheduledMatch mat in filteredScheduleBasedOnTimeGroup)
        {
            //** Time Group changed, terminate coroutine
            if (ThisTimeGroup != selectedTimeGroup)
            {
                Debug.Log("Time Group Changed");
                yield break;
            }

            // Because the list is sorted by start, each calendar day gets exactly one divider.
            if ((mat.start.Date != current.Date || matchesCount == 0))
            {
                GameObject date = NGUITools.AddChild(scheduleGrid.gameObject, divider);
                NGUITools.SetActive(date, true);
                // The divider keeps its dd/MM name even when its label reads "Today"; selectDate
                // finds dividers by this name.
                date.name = mat.start.ToString("dd/MM");
                date.GetComponentInChildren<UILabel>().text = mat.start.ToString("dd/MM");
                if (mat.start.Date == DateTime.Today)
                {
                    date.GetComponentInChildren<UILabel>().text = "Today";
                    // Read before the Add below, so it equals this divider's index in Dates.
                    todayDatesCount = Dates.Count;
                }
                Dates.Add(mat.start);
                current = mat.start;
                names++;
                matchesScroll.ResetPosition();

            }

            GameObject matchRow = NGUITools.AddChild(scheduleGrid.gameObject, Match);
            matchRow.transform.localPosition = new Vector2(0, matchRow.transform.localPosition.y);
            matchRow.name = (matchesCount + names).ToString();

            NGUITools.SetActive(matchRow, true);

            scrollMatchCtrl rowCtrl = matchRow.GetComponent<scrollMatchCtrl>();
            rowCtrl.match_id = mat._id;
            rowCtrl.completed = mat.completed;
            rowCtrl.matchInfo = mat;

            // The banner loads only when graphics holds a non-null "banner_strip" entry.
            if (mat.competition?.graphics != null && mat.competition.graphics.ContainsKey("banner_strip") && mat.competition.graphics["banner_strip"] != null)
            {
                BedBugTools.loadImageOnUITextureAndResize(rowCtrl.competition_banner, mat.competition.graphics["banner_strip"], 450, 38, FadeInOnLoad);

            }

            // A match without a home team is logged by id and its home logo is skipped.
            if (mat.home_team == null) Debug.Log(mat._id);
            else BedBugTools.loadImageOnUITextureAndResize(matchRow.transform.Find("Team1").GetComponentInChildren<UITexture>(), mat.home_team.logo, 256, 256, FadeInOnLoad);
            BedBugTools.loadImageOnUITextureAndResize(matchRow.transform.Find("Team2").GetComponentInChildren<UITexture>(), mat.away_team.logo, 256, 256, FadeInOnLoad);

            // Expects three labels in child order: score, minute, kickoff time.
            UILabel[] ScoreLabels = matchRow.transform.Find("centerMatchScore").GetComponentsInChildren<UILabel>();
            var scoreLabel = ScoreLabels[0];
            var scoreTimeLabel = ScoreLabels[1];
            var dateLabel = ScoreLabels[2];
            scoreLabel.text = mat.home_score + "-" + mat.away_score;

            // State 0 hides score and minute and shows kickoff time. State 2 shows HT, state 4 or
            // completed shows FT, and otherwise the minute, e.g. time 67 gives "67'".
            if (mat.state == 0)
            {
                NGUITools.SetActive(scoreLabel.gameObject, false);
                NGUITools.SetActive(scoreTimeLabel.gameObject, false);
                dateLabel.text = mat.start.ToString("HH:mm");
            }
            else if (mat.state == 2)
            {
                scoreTimeLabel.text = "HT";
            }
            else if (mat.state == 4)
            {
                scoreTimeLabel.text = "FT";
            }
            else if (mat.completed)
            {
                scoreTimeLabel.text = "FT";
            }
            else
            {
                scoreTimeLabel.text = mat.time.ToString() + "'";
            }

            // Prefers the short name, then the current language, then English.
            matchRow.transform.Find("nameteam1").GetComponentInChildren<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByOrder(new List<string> { "short", LocalizationManager.CurrentLanguageCode, "en" }, mat.home_team?.name));
            matchRow.transform.Find("nameteam2").GetComponentInChildren<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByOrder(new List<string> { "short", LocalizationManager.CurrentLanguageCode, "en" }, mat.away_team.name));

            matchesCount++;

        } //foreach

        // Lets the new rows settle for a moment before the table repositions them.
        yield return new WaitForSeconds(.1f);

        scheduleGrid.repositionNow = true;
        // Runs only when at least one divider exists, since populateDateBtns indexes Dates
        // directly.
        if (Dates.Count > 0) populateDateBtns();

        isPopulating = false;
        yield return new WaitForSeconds(.2f);
        matchesScroll.ResetPosition();

        TweenAlpha.Begin(matchesScroll.gameObject, 1f, 1f);
    }
    //Load schedule
    void GetSchedule()
    {
        Loader.Visible(true);
        // URL is the data API base plus the endpoint plus the user's country; the loader stays
        // visible until the callback.
        BedbugRest.API.GetAll(Main.Settings.apis["data"] + ScheduleEndpoint + Main.AppUser.country, GetScheduleCallback);
    }

    public void GetScheduleCallback(HTTPRequest req, HTTPResponse res)
    {
        // Set even on failure. A null response only hides the loader; an error shows the response
        // text for 5 seconds.
        hasLoaded = true;
        if (res == null || !res.IsSuccess)
        {
            Loader.Visible(false);
            if (res == null) return;
            Debug.Log(res.StatusCode);
            MessagePanel.Instance.animMessage(res.DataAsText, "", "evmevik-Logo", 5f, 0f);
            return;
        }
        BedbugRest.API.Log(res.DataAsText);

        Schedule.Clear();
        Schedule = JsonMapper.ToObject<List<ScheduledMatch>>(res.DataAsText);

        string ALL_GAMES = LocalizationManager.GetTermTranslation("all_games");
        // One entry per distinct localized competition name; OfType<string> drops competitions
        // whose name resolves to null.
        var comps = Schedule.Select(x => BedBugTools.GetStringByLocPrefs(x.competition?.name)).OfType<string>().Distinct().ToList();
        comps.Insert(0, ALL_GAMES);

        _UniDropDown.UpdateOptions(comps);

        // Reapplies the previous filter if it still exists, otherwise falls back to "all games".
        if (!string.IsNullOrEmpty(filterSelected) && comps.Contains(filterSelected))
        {
            _UniDropDown.setSelected(filterSelected);
            selectionChanged(filterSelected);
        }
        else
        {
            _UniDropDown.setSelected(comps[0]);
            selectionChanged(comps[0]);
        }


        Loader.Visible(false);
    }

    public IEnumerator ScrollToDateGO(GameObject go, float wait = 0.1f)
    {
        yield return new WaitForSeconds(wait);
        // A centring component on an ancestor takes priority and is used only while enabled;
        // otherwise a clipped panel is sprung.
        UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(go);
        UIPanel panel = NGUITools.FindInParents<UIPanel>(go);
        if (center != null)
        {
            if (center.enabled)
            {
                center.CenterOn(go.transform);
            }
            UnityEngine.Debug.Log("Scrolling to center :" + go.name);
        }
        else if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
        {
            UnityEngine.Debug.Log("Scrolling to:" + go.name);
            UIScrollView scrollView = panel.GetComponent<UIScrollView>();
            // Negating the target's position in panel space moves the target to the panel origin.
            Vector3 v = -panel.cachedTransform.InverseTransformPoint(go.transform.position);

            // Locked axes keep the panel's current position, with 100 added vertically;
            // OffsetScrollPosition (default 11) is then added.
            if (!scrollView.canMoveHorizontally)
                v.x = panel.cachedTransform.localPosition.x;
            if (!scrollView.canMoveVertically)
                v.y = panel.cachedTransform.localPosition.y + 100f;

            v.y += OffsetScrollPosition;

            SpringPanel.Begin(panel.cachedGameObject, v, 6f);
        }
    }

    /// <summary>
    /// Turns centring on, centres on the target, then turns it off again after 3.5 seconds.
    /// </summary>
    IEnumerator CenterTo(Transform target)
    {
        matchesCenter.enabled = true;
        Debug.Log("scrolling to today");
        matchesCenter.CenterOn(target);

        yield return new WaitForSeconds(3.5f);
        matchesCenter.enabled = false;
    }

    /// <summary>
    /// Image-load callback: plays the texture's tweener if it has one, else shows it at once; a
    /// destroyed texture is ignored.
    /// </summary>
    private void FadeInOnLoad(UITexture texture)
    {
        if (texture)
        {
            UITweener tween = texture.GetComponent<UITweener>();
            if (tween)
            {
                tween.PlayForward();
            }
            else
            {
                texture.alpha = 1;
            }
        }
    }

    public void onTransitionOutStart()
    {
        // Cancels pending Invoke calls and drops the dropdown handler; only active children are
        // destroyed, inactive ones stay.
        CancelInvoke();
        _UniDropDown.OnSelect -= selectionChanged;

        foreach (Transform child in scheduleGrid.GetChildList())
        {
            if (child.gameObject.activeSelf)
            {
                NGUITools.Destroy(child);
            }
        }
    }

    /// <summary>
    /// Fills labels around the "Today" divider: R labels take lower indexes, L labels higher, and
    /// "-" marks positions past either end. For 5 dates with today at index 1: centre Dates[1], R1
    /// Dates[0], R2 and R3 "-", L1 to L3 Dates[2] to Dates[4].
    /// </summary>
    void populateDateBtns()
    {
        dateCenter.text = Dates[todayDatesCount].ToString("dd/MM");

        if ((todayDatesCount - 1) >= 0)
        {
            datelabelR1.text = Dates[todayDatesCount - 1].ToString("dd/MM");
        }
        else
        {
            datelabelR1.text = "-";
        }
        if ((todayDatesCount - 2) >= 0)
        {
            datelabelR2.text = Dates[todayDatesCount - 2].ToString("dd/MM");
        }
        else
        {
            datelabelR2.text = "-";
        }
        if ((todayDatesCount - 3) >= 0)
        {
            datelabelR3.text = Dates[todayDatesCount - 3].ToString("dd/MM");
        }
        else
        {
            datelabelR3.text = "-";
        }

        if ((todayDatesCount + 1) < Dates.Count)
        {
            datelabelL1.text = Dates[todayDatesCount + 1].ToString("dd/MM");
        }
        else
        {
            datelabelL1.text = "-";
        }
        if ((todayDatesCount + 2) < Dates.Count)
        {
            datelabelL2.text = Dates[todayDatesCount + 2].ToString("dd/MM");
        }
        else
        {
            datelabelL2.text = "-";
        }
        if ((todayDatesCount + 3) < Dates.Count)
        {
            datelabelL3.text = Dates[todayDatesCount + 3].ToString("dd/MM");
        }
        else
        {
            datelabelL3.text = "-";
        }
    }

    public void selectDate(GameObject go)
    {
        // Scrolls to the first matchesGrid child named like the tapped label's dd/MM text; if none
        // matches, such as "-", nothing happens.
        string date = go.GetComponent<UILabel>().text;
        foreach (Transform child in matchesGrid)
        {
            if (child.name == date)
            {
                StartCoroutine(ScrollToDateGO(child.gameObject, 0.1f));
                break;
            }
        }
    }
}
