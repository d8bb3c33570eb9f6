using UnityEngine;

/// <summary>
/// What the Main scene holds for the leaders, standings, achievements, profile, settings, user
/// modal and social feed screens that no placeholder can guess: objects whose names the code
/// compares, lists with their length, and which object sits inside which. GameStart calls it once
/// it has built the views.
/// </summary>
public static class ScreensStart
{
    internal static void SetUp(Transform main)
    {

        // The leaders tabs are named by their filter and hold their underline.
        LeadersCtrl leaders = main.Find("leaders").GetComponent<LeadersCtrl>();
        string[] filters = { "all", "friends", "custom" };
        for (int i = 0; i < filters.Length; i++)
        {
            GameObject tab = Child(leaders.transform, filters[i]);
            leaders.tabsLines[i].name = "line";
            leaders.tabsLines[i].transform.SetParent(tab.transform, false);
        }

        // One flag per league; its name is the league id.
        StandingsCtrl standings = main.Find("standings").GetComponent<StandingsCtrl>();
        Child(standings.flags.transform, "c-super");
        Child(standings.flags.transform, "c-cup");

        // Achievement lists scroll; profiles show five recent results.
        AchievsCtrl achievs = main.Find("achievements").GetComponent<AchievsCtrl>();
        achievs.ach_grid.transform.SetParent(Child(achievs.transform, "achievsScroll").AddComponent<UIScrollView>().transform, false);
        foreach (string name in new[] { "profile", "userview" })
        {
            profilectrl profile = main.Find(name).GetComponent<profilectrl>();
            profile.ach_grid.transform.SetParent(profile.achievsScroll.transform, false);
            profile.last_games = new UISprite[5];
            for (int i = 0; i < profile.last_games.Length; i++)
                profile.last_games[i] = Child(profile.transform, "last_games[" + i + "]").AddComponent<UISprite>();
        }

        // The language buttons are named by their language; the notification switches by the push
        // setting they change.
        SettingsCtrl settings = main.Find("settings").GetComponent<SettingsCtrl>();
        foreach (string lang in new[] { "en", "ar", "fr" })
            Child(settings.transform, lang);
        settings.allNot.gameObject.name = "all";
        Hide(settings.nameAsk, settings.passAsk, settings.subscriptionTermsPopup, settings.LinkDevice.panel);
        foreach (string push in new[] { "goals", "cards" })
            settings.notToggles.Add(Child(settings.nots.transform, push).AddComponent<UIToggle>());

        // The admin panel starts closed, its parts inside it; a tap on a listed user picks that user.
        AdminPanel admin = Child(settings.transform, "AdminPanel").AddComponent<AdminPanel>();
        foreach (Component part in new Component[] { admin.Options.transform, admin.userLogin.transform, admin.UserResponses })
            part.transform.SetParent(admin.AdminPanelGameobject.transform, false);
        GameObject responses = admin.UserResponses.gameObject;
        responses.SetActive(false);
        responses.AddComponent<OnClickUserIndex>().adminPanel = admin;
        responses.SetActive(true);
        admin.AdminPanelGameobject.SetActive(false);

        // The profile editor's controls report their changes; the Facebook picture and the stock
        // avatars are chosen by their names.
        userDataCtrl userData = main.Find("userdata").GetComponent<userDataCtrl>();
        userData.CountryPop.items.AddRange(new[] { "UK", "GR", "UAE" });
        EventDelegate.Add(userData.CountryPop.onChange, userData.popValueChanged);
        EventDelegate.Add(userData.GenderTogle.onChange, userData.togleValueGet);
        EventDelegate.Add(userData.NotificationsToggle.onChange, userData.toglePushValueGet);
        userData.fbavatarbtn.gameObject.name = "facebookPic";
        Hide(userData.birthSelector);
        foreach (string avatar in new[] { "avatar1", "avatar2", "avatar3" })
            Child(userData.transform, avatar);

        // The user modal's timeline and stats buttons have three looks each.
        UserModalController modal = Object.FindObjectOfType<UserModalController>(true);
        foreach (ButtonStates button in new[] { modal.timelineButtonState, modal.statsButtonState })
        {
            button.states = new GameObject[3];
            for (int i = 0; i < button.states.Length; i++)
                button.states[i] = Child(button.transform, "states[" + i + "]");
        }

        // The social feed and its row prefab.
        MainTwitter feed = Child(main, "MainTwitter").AddComponent<MainTwitter>();
        feed.tweetGrid.transform.SetParent(feed.tweetScrollView.transform, false);
        Placeholders.AsPrefab(feed.tweetGridPrefab);
    }

    static void Hide(params GameObject[] popups)
    {
        foreach (GameObject popup in popups)
            popup.SetActive(false);
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}
