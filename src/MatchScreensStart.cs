using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The part of the Main scene that the schedule and the match screen read and no placeholder can
/// guess: which objects are one and the same, the names the code compares, how many entries a
/// list holds and which labels a prefab row holds. GameStart calls it once it built the Main scene.
/// </summary>
public static class MatchScreensStart
{
    internal static void SetUp(GameObject main)
    {
        Transform matches = main.transform.Find("matches");
        if (matches != null)
            SetUpSchedule(matches.GetComponent<ScheduleCtrl>());
        Transform match = main.transform.Find("match");
        if (match != null)
            SetUpMatch(match.GetComponent<MatchCtrl>());
    }

    static void SetUpSchedule(ScheduleCtrl schedule)
    {
        // The rows sit in the scroll view's grid; the date buttons look for their divider there.
        schedule.scheduleGrid.transform.SetParent(schedule.matchesScroll.transform, false);
        schedule.matchesGrid = schedule.scheduleGrid.transform;
        schedule.matchesScroll.GetComponent<UIPanel>().clipping = UIDrawCall.Clipping.SoftClip;

        // A row's centre: score, minute and kick-off labels, in that order.
        Transform center = schedule.Match.transform.Find("centerMatchScore");
        foreach (string label in new[] { "score", "time", "date" })
            Placeholders.Make(label, center).AddComponent<UILabel>();
        Placeholders.AsPrefab(schedule.Match);
        Placeholders.AsPrefab(schedule.divider);
    }

    static void SetUpMatch(MatchCtrl match)
    {
        // One bottom menu, reached under two names; it drives this match and its card panel.
        Object.Destroy(match.bottomMenu.gameObject);
        match.bottomMenu = match.botctrl;
        match.botctrl.matchControl = match;
        match.botctrl.playcards = match.cardPlay;

        // The option panels, by the names the bottom menu asks for; the second is the live game.
        string[] options = { "matchLeaders", "matchLive", "matchStats", "matchPolls" };
        for (int i = 0; i < options.Length; i++)
            match.optionGOs[i].name = options[i];
        SetUpPolls(match.optionGOs[3].AddComponent<matchPollsCtrl>());
        Placeholders.Make("matchPrizes", match.transform).AddComponent<matchPrizesController>();

        // Played cards tabs: each line is the "line" child of its tab.
        string[] tabs = { "Won", "Pending", "Lost", "All" };
        for (int i = 0; i < tabs.Length; i++)
        {
            GameObject tab = Placeholders.Make(tabs[i], match.playedCards.transform);
            match.tabsLines[i].transform.SetParent(tab.transform, false);
            match.tabsLines[i].name = "line";
        }

        // Five head-to-head results, and the won / lost / pending counters.
        match.hthsprites = new UISprite[5];
        match.hthlabels = new UILabel[5];
        match.cardcounters = new GameObject[3];
        Placeholders.Fill(match);

        // The timeline rows are whole prefabs: an event row is only an event row (the match screen
        // tells events from cards by their components); its description and info labels come first.
        match.EventPrefab = Prefab(match.EventPrefab);
        match.EventPrefab.AddComponent<eventMatchCtrl>();
        Placeholders.Make("logo", match.EventPrefab.transform).AddComponent<UITexture>();
        Placeholders.Make("EventIcon", Placeholders.Make("icon", match.EventPrefab.transform).transform).AddComponent<UISprite>();
        Placeholders.AsPrefab(match.EventPrefab);
        match.cardPrefab = CardPrefab(match.cardPrefab);
        match.overallcardPrefab = CardPrefab(match.overallcardPrefab);
        match.cardviewPrefab = CardPrefab(match.cardviewPrefab);
        match.overallcardviewPrefab = CardPrefab(match.overallcardviewPrefab);

        // The timeline grid orders its rows by MatchCtrl's custom sort.
        match.match_table.sorting = UIGrid.Sorting.Custom;
        NGUITools.SetActive(match.endMatchCtrl.panel, false);
        match.cardPlay.GetComponent<PlayCardCtrl>().optionsPanel.SetActive(false);
    }

    // A prefab in place of a placeholder: its own object is whole, only its parts are placeholders.
    static GameObject Prefab(GameObject placeholder)
    {
        GameObject prefab = new GameObject(placeholder.name);
        prefab.transform.SetParent(placeholder.transform.parent, false);
        Object.Destroy(placeholder);
        return prefab;
    }

    static GameObject CardPrefab(GameObject placeholder)
    {
        GameObject prefab = Prefab(placeholder);
        prefab.AddComponent<Animation>();
        prefab.AddComponent<cardMatchCtrl>();
        return Placeholders.AsPrefab(prefab);
    }

    // A poll card: four answer slots and four result bars; the choices and the bars each sit in
    // their own panel, one of which shows.
    static void SetUpPolls(matchPollsCtrl polls)
    {
        GameObject prefab = polls.pollPrefab;
        prefab.SetActive(false);
        PollCtrl poll = prefab.AddComponent<PollCtrl>();
        poll.choicesTable = Placeholders.Make("choicesTable", Placeholders.Make("choices", prefab.transform).transform).AddComponent<UITable>();
        poll.barsTable = Placeholders.Make("barsTable", Placeholders.Make("results", prefab.transform).transform).AddComponent<UITable>();
        poll.answerObjs = new List<GameObject>(new GameObject[4]);
        poll.answers = new List<UILabel>(new UILabel[4]);
        poll.answerimgs = new List<UITexture>(new UITexture[4]);
        poll.bars = new List<GameObject>(new GameObject[4]);
        poll.persantages = new List<UILabel>(new UILabel[4]);
        poll.names = new List<UILabel>(new UILabel[4]);
        poll.imgs = new List<UITexture>(new UITexture[4]);
        poll.progresses = new List<UIProgressBar>(new UIProgressBar[4]);
        Placeholders.Fill(poll);
        for (int i = 0; i < 4; i++)
        {
            poll.answerObjs[i].transform.SetParent(poll.choicesTable.transform, false);
            poll.answers[i].transform.SetParent(poll.answerObjs[i].transform, false);
            poll.answerimgs[i].transform.SetParent(poll.answerObjs[i].transform, false);
            poll.bars[i].transform.SetParent(poll.barsTable.transform, false);
            foreach (Component part in new Component[] { poll.names[i], poll.persantages[i], poll.imgs[i], poll.progresses[i] })
                part.transform.SetParent(poll.bars[i].transform, false);
        }
        Placeholders.AsPrefab(prefab);
    }
}
