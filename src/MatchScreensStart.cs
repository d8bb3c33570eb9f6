using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The part of the Main scene that the schedule and the match screen read and no placeholder can
/// guess: which objects are one and the same, the names the code compares, how many entries a
/// list holds and which labels a prefab row holds. Runs after the start built the Main scene.
/// </summary>
public static class MatchScreensStart
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Hook()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        GameObject main = GameObject.Find("Main");
        if (scene.name != "Main" || main == null)
            return;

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
        match.optionGOs[3].AddComponent<matchPollsCtrl>();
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
}
