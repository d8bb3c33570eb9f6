/*
 * Exercises the remaining main screens of the started game against the server data through Player
 * commands, checking both what each screen shows and what it writes back. Each test starts signed
 * in as the free account, opens a view through Main.openView or a menu controller, and reads
 * labels, row names and modal states from the scene. Server-side effects are checked by looking
 * records up in Server.Data, so a value shown on screen is not taken as proof that it was saved.
 * Failure paths go through Fail or FailingRequestsLowerTheLoader, then check that the loader
 * spinner is down and that no local state changed. Tests that link a social account register its
 * identity with FacebookIdentity before the game starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The leaders, standings, news, mail, stars, achievements, profile, profile editor, settings,
/// user modal and social feed screens, signed in as the free user against the server stand-in.
/// </summary>
public class ScreensTests : StartedGameTest
{
    /// <summary>
    /// Names of the active direct children in sibling order; inactive children are left out, so
    /// hidden rows do not count.
    /// </summary>
    static string[] Rows(string path) =>
        Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();

    static string Text(string path) => Get<UILabel>(path).text;

    /// <summary>
    /// Reads the record as the server holds it, so a test can tell what a screen actually saved
    /// from what it only shows.
    /// </summary>
    JsonObject ServerUser(string id) => Server.Data.Find("users", id);

    [Fact]
    public void LeadersListTheActiveBoardsAndLoadTheChosenOne()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView leaders");

        // The board dropdown lists the active boards in this order and starts on the first one;
        // the user's own position label reads 6 on that board.
        Assert.Equal(new[] { "Season", "This week", "Super League" }, Get<UniDropDown>("Main/leaders/_UniDropDown").options);
        Assert.Equal("Season", Text("Main/leaders/selectedLabel"));
        Assert.Equal("u-ahmad", Rows("Main/leaders/leadersgrid")[0]);
        Assert.Equal("6", Text("Main/leaders/user_score/index"));

        // Choosing another board reloads both the grid and the user's own position.
        Player.Execute("call Main/leaders/_UniDropDown UniDropDown.choose \"This week\"");
        Assert.Equal("This week", Text("Main/leaders/selectedLabel"));
        Assert.Equal("5", Text("Main/leaders/user_score/index"));
        Assert.Equal("u-lina", Rows("Main/leaders/leadersgrid").Last());

        // For an account with no linked social id, the friends tab raises the connect modal and
        // still turns on the tab's line.
        Player.Execute("call Main/leaders LeadersCtrl.tabSelect @Main/leaders/friends");
        Assert.True(Find("App/FBModal/modal").activeSelf);
        Assert.True(Find("Main/leaders/friends/line").activeSelf);
    }

    [Fact]
    public void FriendsBoardAfterConnectingFacebookShowsTheInviteButtonAndARefusedLinkLowersTheLoader()
    {
        // The identity is registered before start, with one friend in its list.
        FacebookIdentity("{\"id\":\"fb-3001\",\"name\":\"Ahmed\",\"friends\":[{\"id\":\"fb-9\",\"name\":\"Omar\"}]}");
        StartSignedIn();
        Player.Execute("call Main Main.openView leaders");
        // The failure check runs the tab and the modal answer against the user-update path; the
        // two steps are then repeated without a failure and must link the account.
        FailingRequestsLowerTheLoader("/users/u-free", "call Main/leaders LeadersCtrl.tabSelect @Main/leaders/friends", "call App/FBModal FBModal.answer yes");
        Player.Execute("call Main/leaders LeadersCtrl.tabSelect @Main/leaders/friends");
        Player.Execute("call App/FBModal FBModal.answer yes");

        // The link is confirmed on the server record, and the invite button shows once the account
        // is linked.
        Assert.Equal("fb-3001", (string)ServerUser("u-free")["social_id"]);
        Assert.True(Find("Main/leaders/InvButton").activeSelf);
        Assert.False(Find("App/Loader/spinner").activeSelf);
    }

    [Fact]
    public void TopBarOpensSettingsWhoseAdminButtonOpensTheClosedAdminPanel()
    {
        StartSignedIn();
        Player.Execute("call Main/matches/TopMenuCtrl TopMenuCtrl.openSettings");
        Assert.IsType<SettingsCtrl>(Main.Instance.viewSelected);
        // The admin panel starts closed: its first label, found even while inactive, is not active
        // in the hierarchy.
        Assert.False(Find("Main/settings/AdminPanel").GetComponentInChildren<UILabel>(true).gameObject.activeInHierarchy);

        Player.Execute("call Main/settings SettingsCtrl.openAdminPanel");
        Assert.True(Get<AdminPanel>("Main/settings/AdminPanel").UserResponses.gameObject.activeInHierarchy);
        Assert.True(Get<AdminPanel>("Main/settings/AdminPanel").Options.activeInHierarchy);
    }

    [Fact]
    public void StandingsShowAFlatLeagueThenGroupsAndKnockouts()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView standings");

        // A flat league fills the single standings list in rank order; GoalsLabel keeps the minus
        // sign of a negative value.
        Player.Execute("call Main/standings StandingsCtrl.selectionMade @Main/standings/flags/c-super");
        // Waiting one second lets the standings request finish before the screen is read.
        Player.Execute("wait 1");
        Assert.Equal("Super League", Text("Main/standings/TopLabel"));
        Assert.Equal(new[] { "t-ath", "t-the", "t-pir", "t-pat" }, Rows("Main/standings/standingsGrid"));
        Assert.Equal("-2", Text("Main/standings/standingsGrid/t-pir/GoalsLabel"));

        // A cup hides the flat list and fills group tables and knockout matches instead; the third
        // knockout has no score yet, so its score label is inactive.
        Player.Execute("call Main/standings StandingsCtrl.selectionMade @Main/standings/flags/c-cup");
        Player.Execute("wait 1");
        Assert.False(Find("Main/standings/StandingList").activeSelf);
        var groups = Find("Main/standings/GroupStandingsTable").GetComponentsInChildren<StandingsGroupController>();
        Assert.Equal(new[] { "Group A", "Group B" }, groups.Select(g => g.Label.text));
        var knockouts = Find("Main/standings/GroupKnockoutsTable").GetComponentsInChildren<StandingsKnockoutMatchController>();
        Assert.Equal("1 - 1", knockouts[0].MatchScore.text);
        Assert.False(knockouts[2].MatchScore.gameObject.activeSelf);
    }

    [Fact]
    public void ScreensWhoseRequestFailsOrGoesUnansweredLowerTheLoader()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView standings");
        FailingRequestsLowerTheLoader("/standings/", "call Main/standings StandingsCtrl.selectionMade @Main/standings/flags/c-super");
        // The failure's message text is what the message panel shows.
        Assert.Equal("Failed by the test", MessagePanel.Instance.message.text);

        // The first command of each pair moves to the leaders view, and the second opens the
        // screen whose request is failed.
        FailingRequestsLowerTheLoader("/articles/search", "call Main Main.openView leaders", "call Main Main.openView news");
        FailingRequestsLowerTheLoader("/messages", "call Main Main.openView leaders", "call Main Main.openView mail");
        FailingRequestsLowerTheLoader("/stars", "call Main Main.openView leaders", "call Main Main.openView stars");
        // The achievements request is matched on the user's stats path.
        FailingRequestsLowerTheLoader("u-free/stats", "call Main Main.openView leaders", "call Main Main.openView achievements u-free");
    }

    [Fact]
    public void NewsComeNewestFirstWithCleanTitlesAndAnArticleOpens()
    {
        StartSignedIn();
        Player.Execute("call Main/btmMenuCtrl btmMenuCtrl.openNews");

        string grid = "Main/NewsController/panel/ScrollView/Grid";
        // Articles come newest first, and a title label must hold no markup tag.
        Assert.Equal(new[] { "art-preview", "art-eagles", "art-transfer" }, Rows(grid));
        Assert.DoesNotContain("<", Text(grid + "/art-preview/title"));
        Player.Execute("call " + grid + "/art-eagles NewsItemCtrl.newsItemClick");
        // Tapping an article loads its English render page from the data API into the web view,
        // read back here as screen text.
        var web = UnityEngine.Object.FindObjectOfType<UniWebView>();
        Assert.Equal(Main.Settings.apis["data"] + "/articles/art-eagles/render/en", web.url);
        Assert.Contains("loaded shown", web.ScreenText());
    }

    [Fact]
    public void MailMarksMessagesSinceTheLastVisitAndDeletesAfterConfirmation()
    {
        // A last mail check one day ago is stored before start, so only messages newer than that
        // carry the unread dot.
        PlayerPrefs.SetString("last_mail_check", DateTime.UtcNow.AddDays(-1).ToString("o"));
        StartSignedIn();
        Player.Execute("call Main Main.openView mail");

        Assert.Equal(new[] { "msg-free-1", "msg-free-2", "msg-welcome" }, Rows("Main/mail/grid"));
        Assert.Equal(1f, Get<UISprite>("Main/mail/grid/msg-free-1/unreadDot").alpha);
        Assert.Equal(0f, Get<UISprite>("Main/mail/grid/msg-free-2/unreadDot").alpha);
        Player.Execute("call Main/mail/grid/msg-free-1 MessageCtrl.linkClick");
        Assert.Contains("web https://news.example/cup/lions-falcons loaded shown", UnityEngine.Object.FindObjectOfType<UniWebView>().ScreenText());

        // Removing asks for confirmation first: the record stays on the server until Btn1 is
        // chosen.
        Player.Execute("call Main/mail/grid/msg-free-2 MessageCtrl.remove");
        Assert.NotNull(Server.Data.Find("messages", "msg-free-2"));
        Player.Execute("call App/ConfirmationModalController ConfirmationModalController.choose Btn1");
        Assert.Null(Server.Data.Find("messages", "msg-free-2"));

        // Leaving and reopening the mail reloads the list without the deleted message, and the
        // earlier visit has moved the last check forward, so the dot is now off.
        Player.Execute("call Main Main.openView leaders");
        Player.Execute("call Main Main.openView mail");
        Assert.Equal(new[] { "msg-free-1", "msg-welcome" }, Rows("Main/mail/grid"));
        Assert.Equal(0f, Get<UISprite>("Main/mail/grid/msg-free-1/unreadDot").alpha);
    }

    [Fact]
    public void MailLinkShownAgainTakesTaps()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView mail");
        string row = "Main/mail/grid/msg-free-2";
        // Link text is set so the link has something to show; hiding and then showing it must
        // leave the button's collider enabled so it takes taps.
        Get<UILabel>(row + "/linkText").text = "Read more";
        Player.Execute("call " + row + " MessageCtrl.hideLink");
        Player.Execute("call " + row + " MessageCtrl.showLink");
        Assert.True(Get<Collider>(row + "/linkBtn").enabled);
    }

    [Fact]
    public void StarsListEachStarWithTheirTitles()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView stars");

        var stars = Find("Main/stars/StarsGrid").GetComponentsInChildren<starsItemPrototypeController>();
        Assert.Equal(3, stars.Length);
        Assert.Equal("omar", stars[0].transform.Find("userName").GetComponent<UILabel>().text);
        // The first star's titles grid holds one child for each title, two in this data.
        Assert.Equal(2, stars[0].transform.Find("titlesGrid").childCount);
    }

    [Fact]
    public void AchievementsShowProgressOfTheUser()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView achievements u-free");

        var rows = Find("Main/achievements/achievsScroll/ach_grid").transform.Cast<Transform>().ToArray();
        Assert.Equal(3, rows.Length);
        Assert.Equal("3/10", rows[0].Find("Count/CountLabel").GetComponent<UILabel>().text);
        // A count of 3 out of 10 gives a fill of 0.3, compared to three decimal places.
        Assert.Equal(0.3f, rows[0].Find("Name&Fill/BarGreenFill").GetComponent<UISprite>().fillAmount, 3);
    }

    [Fact]
    public void OwnStatsAreLockedForAFreeUserAndAnotherUsersShow()
    {
        StartSignedIn();
        // The user's own stats stay locked for a free account, and the stat labels are left empty.
        Player.Execute("call Main Main.openView profile u-free");
        Assert.True(Find("Main/profile/locked_stats").activeSelf);
        Assert.Equal("ahmed", Text("Main/profile/top_label"));
        Assert.Equal("", Text("Main/profile/matches_num"));

        // Another user's profile shows their stats unlocked, with their best rank, home team name
        // and achievements.
        Player.Execute("call Main Main.openView userview u-omar");
        Assert.False(Find("Main/userview/locked_stats").activeSelf);
        Assert.Equal("omar", Text("Main/userview/top_label"));
        Assert.Equal("#1", Text("Main/userview/bestRank"));
        Assert.Equal("Athens Lions", Text("Main/userview/rank_homename"));
        Assert.Equal(3, Find("Main/userview/achievsScroll/ach_grid").transform.childCount);
    }

    [Fact]
    public void ATeamNameWithoutTheAppLanguageShowsInEnglish()
    {
        StartSignedIn();
        // The team's French name is removed and the app language set to French, so the label must
        // fall back to the English name, and the loader must still come down.
        Server.Data.Find("teams", "t-ath")["name"].AsObject().Remove("fr");
        I2.Loc.LocalizationManager.CurrentLanguageCode = "fr";
        Player.Execute("call Main Main.openView userview u-omar");

        Assert.Equal("Athens Lions", Text("Main/userview/rank_homename"));
        Assert.False(Find("App/Loader/spinner").activeSelf);
    }

    [Fact]
    public void ProfileEditsAreSavedOnLeaving()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView userdata");
        Assert.Equal("ahmed", Text("Main/userdata/Username"));

        // Edits only change the screen at first: the country code label updates at once, but the
        // server keeps the old username until the view is left.
        Player.Execute("call Main/userdata userDataCtrl.updateUsername ahmed_new");
        Player.Execute("call Main/userdata/CountryPop UIPopupList.set_value UAE");
        // Setting the gender toggle to false is saved as female, as checked below.
        Player.Execute("call Main/userdata/GenderTogle UIToggle.Set false");
        Player.Execute("call Main/userdata userDataCtrl.changeAvatar @Main/userdata/avatar2");
        Assert.Equal("+971", Text("Main/userdata/CountryCodeLabel"));
        Assert.Equal("ahmed", (string)ServerUser("u-free")["username"]);

        // Leaving for another view saves all four edits in one go.
        Player.Execute("call Main Main.openView leaders");
        var saved = ServerUser("u-free");
        Assert.Equal("ahmed_new", (string)saved["username"]);
        Assert.Equal("UAE", (string)saved["country"]);
        Assert.Equal("female", (string)saved["gender"]);
        Assert.EndsWith("/avatars/avatar2.png", (string)saved["picture"]);
    }

    [Fact]
    public void TheFacebookPictureIsChosenAfterConnecting()
    {
        FacebookIdentity("{\"id\":\"fb-3001\",\"name\":\"Ahmed\",\"picture\":\"https://media.example/avatars/fb.png\",\"friends\":[]}");
        StartSignedIn();
        Player.Execute("call Main Main.openView userdata");
        // For an unlinked account, choosing the social picture asks to connect first; answering
        // yes links the account and then applies the picture.
        Player.Execute("call Main/userdata userDataCtrl.changeAvatar @Main/userdata/facebookPic");
        Player.Execute("call App/FBModal FBModal.answer yes");

        Assert.Equal("fb-3001", (string)ServerUser("u-free")["social_id"]);
        // The user's picture is stored as a reference to the linked id, while both avatar textures
        // are named after the large picture address for that id.
        Assert.Equal("fb:fb-3001", Main.AppUser.picture);
        Assert.Equal("https://graph.facebook.com/fb-3001/picture?type=large", Get<UITexture>("Main/userdata/facebookPic/avatar").mainTexture.name);
        Assert.Equal("https://graph.facebook.com/fb-3001/picture?type=large", Get<userDataCtrl>("Main/userdata").avatarSprite.mainTexture.name);
    }

    [Fact]
    public void AFailedFacebookLinkLowersTheLoader()
    {
        FacebookIdentity("{\"id\":\"fb-3001\",\"name\":\"Ahmed\",\"friends\":[]}");
        StartSignedIn();
        Player.Execute("call Main Main.openView userdata");
        // Each status in turn is failed on the user-update path; the link must not take hold, so
        // social_id stays empty and the spinner is off.
        foreach (int status in new[] { 409, 0 })
        {
            Fail("/users/u-free", status);
            Player.Execute("call Main/userdata userDataCtrl.changeAvatar @Main/userdata/facebookPic");
            Player.Execute("call App/FBModal FBModal.answer yes");
            Assert.False(Find("App/Loader/spinner").activeSelf);
            Assert.True(string.IsNullOrEmpty(Main.AppUser.social_id));
        }
    }

    [Fact]
    public void SettingsChangeLanguageNotificationsPasswordSleepAndShowTheLinkCode()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView settings");
        // Card notifications start switched off.
        Assert.False(Get<UIToggle>("Main/settings/nots/cards").value);

        // toggleLang takes the language button; the test switches to Arabic and back to English so
        // later screens read in English.
        Player.Execute("call Main/settings SettingsCtrl.toggleLang @Main/settings/ar");
        Assert.Equal("ar", I2.Loc.LocalizationManager.CurrentLanguageCode);
        Player.Execute("call Main/settings SettingsCtrl.toggleLang @Main/settings/en");

        // The toggle value is set directly and onValueChange is called with it; the server record
        // is checked only after the notifications panel closes.
        Get<UIToggle>("Main/settings/nots/cards").value = true;
        Player.Execute("call Main/settings SettingsCtrl.onValueChange @Main/settings/nots/cards");
        Player.Execute("call Main/settings SettingsCtrl.closeNots");
        Assert.True((bool)ServerUser("u-free")["pushSettings"]["cards"]);
        Assert.False(Find("App/Loader/spinner").activeSelf);

        // A new password is saved both on the server and in PlayerPrefs, where the stored sign-in
        // password is kept.
        Player.Execute("call Main/settings SettingsCtrl.updatePass newpass1");
        Assert.Equal("newpass1", PlayerPrefs.GetString("password"));
        Assert.Equal("newpass1", (string)ServerUser("u-free")["password"]);

        Player.Execute("call Main/settings SettingsCtrl.PreventSleep");
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        Assert.Equal("never", PlayerPrefs.GetString("sleep"));

        Assert.False(Find("Main/settings/LinkDevice/panel").activeSelf);
        // The link-device panel starts hidden, and once opened it shows the session's token as the
        // code.
        Player.Execute("call Main/settings SettingsCtrl.openLinkDeviceSystem");
        Assert.True(Find("Main/settings/LinkDevice/panel").activeSelf);
        Assert.Equal("tok-ahmed-free", Text("Main/settings/LinkDevice/codeLabel"));
    }

    [Fact]
    public void ARefusedPasswordChangeKeepsTheSavedPassword()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView settings");
        // For each failed status, the stored password stays and the success message is not shown;
        // the server password is also checked unchanged after both tries.
        foreach (int status in new[] { 500, 0 })
        {
            Fail("/users/u-free", status);
            Player.Execute("call Main/settings SettingsCtrl.updatePass newpass1");
            Assert.Equal("free123", PlayerPrefs.GetString("password"));
            Assert.NotEqual("Your password has been updated.", Text("App/MessagePanel/panel/message"));
        }
        Assert.Equal("free123", (string)ServerUser("u-free")["password"]);
    }

    [Fact]
    public void UserModalBlocksAndUnblocksAndTheLeaderRowFollows()
    {
        StartSignedIn();
        Player.Execute("call Main Main.openView leaders");
        // Opening a leader row's profile fills the user modal and offers blocking, since that user
        // is not blocked yet.
        Player.Execute("call Main/leaders LeadersCtrl.OpenProfile @Main/leaders/leadersgrid/u-omar");

        Assert.Equal("omar", Text("App/UserModalController/userName"));
        Assert.True(Find("App/UserModalController/BlockButton").activeSelf);

        // Blocking adds the id to the local blocked list and swaps the block button for unblock.
        Player.Execute("call App/UserModalController UserModalController.blockUser");
        Assert.Contains("u-omar", Main.AppUser.blockedusers);
        Assert.True(Find("App/UserModalController/UnBlockButton").activeSelf);
        Player.Execute("call App/UserModalController UserModalController.closeModal");
        // After the modal closes, the leader row shows its block mark (alpha 1).
        Assert.Equal(1f, Get<UISprite>("Main/leaders/leadersgrid/u-omar/block").alpha);

        Player.Execute("call Main/leaders LeadersCtrl.OpenProfile @Main/leaders/leadersgrid/u-omar");
        Assert.True(Find("App/UserModalController/UnBlockButton").activeSelf);
        // Unblocking removes the id both locally and from the server record.
        Player.Execute("call App/UserModalController UserModalController.unblockUser");
        Assert.DoesNotContain("u-omar", Main.AppUser.blockedusers);
        Assert.DoesNotContain("u-omar", Store.Strings(ServerUser("u-free")["blockedusers"]));

        // Opening stats from the modal as a free user turns on the payment module's DisableFocus
        // object and keeps the leaders view selected.
        Player.Execute("call App/UserModalController UserModalController.openStats");
        Assert.True(Find("App/PaymentModule/DisableFocus").activeSelf);
        Assert.IsType<LeadersCtrl>(Main.Instance.viewSelected);

        Player.Execute("call Main Main.openView mail");
        // Changing the view hides the modal (alpha 0).
        Assert.Equal(0f, Get<UIWidget>("App/UserModalController/mainWidget").alpha);
    }

    [Fact]
    public void AClosedUserModalIsNotClosedAgainOnAViewChange()
    {
        StartSignedIn();
        int closes = 0;
        Action<string> count = id => closes++;
        // The modal is opened and closed three times before the handler is added, so any count can
        // only come from the view change below.
        for (int i = 0; i < 3; i++)
        {
            Player.Execute("call App/UserModalController UserModalController.ViewUser u-omar true");
            Player.Execute("call App/UserModalController UserModalController.closeModal");
        }
        UserModalController.OnModalClose += count;
        try
        {
            Player.Execute("call Main Main.openView mail");
            Assert.Equal(0, closes);
        }
        finally { UserModalController.OnModalClose -= count; }
    }

    [Fact]
    public void FeedShowsTheAccountsPostsAndReloadsOnPull()
    {
        StartSignedIn();
        Player.Execute("call Main/MainTwitter MainTwitter.getTweets");

        string grid = "Main/MainTwitter/tweetScrollView/tweetGrid";
        // Rows are named after the posting account, so posts from the same account share one name.
        Assert.Equal(new[] { "lions_fan_club", "example_official", "example_official", "example_official" }, Rows(grid));
        Assert.StartsWith("GOAL!", Text(grid + "/example_official/tweet"));
        Transform first = Find(grid).transform.GetChild(0);

        // Press, a -400 scroll and release make a pull on the scroll view that reloads the feed:
        // the old first row is destroyed, which Unity's == reports as null, and four rows are
        // built again.
        Player.Execute("call Main/MainTwitter/tweetScrollView UIScrollView.Press true");
        Player.Execute("call Main/MainTwitter/tweetScrollView UIScrollView.Scroll -400");
        Player.Execute("call Main/MainTwitter/tweetScrollView UIScrollView.Press false");

        Assert.True(first == null);
        Assert.Equal(4, Rows(grid).Length);
    }
}
