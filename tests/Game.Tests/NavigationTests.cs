/*
 * Drives a signed-in game through the bottom menu, the top menu, the Android back key and the
 * signup sub-views, and checks which controller Main.Instance.viewSelected holds afterward. Each
 * test calls StartSignedIn first. It then acts through Player.Execute command strings ("call
 * <path> <Type>.<method> [args]", "wait <seconds>"), through direct calls on Main, or through
 * Input.Press followed by Player.Frame. Scene objects are found by hierarchy path with Get<T>. A
 * fresh session shows ScheduleCtrl, so tests that go all the way back end on it.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class NavigationTests : StartedGameTest
{
    [Fact]
    public void BottomMenuOpensViewLightsItsLineAndLocksForTwoSeconds()
    {
        StartSignedIn();
        var menu = Get<btmMenuCtrl>("Main/btmMenuCtrl");

        Player.Execute("call Main/btmMenuCtrl btmMenuCtrl.openLeaders");
        Assert.IsType<LeadersCtrl>(Main.Instance.viewSelected);
        for (int i = 0; i < 5; i++)
            Assert.Equal(i == 1, menu.Lines[i].activeSelf);

        // A second menu call right after the first is ignored and the view stays LeadersCtrl. That
        // is the two-second lock.
        Player.Execute("call Main/btmMenuCtrl btmMenuCtrl.openStandings");
        Assert.IsType<LeadersCtrl>(Main.Instance.viewSelected);

        Player.Execute("wait 2.1");
        Player.Execute("call Main/btmMenuCtrl btmMenuCtrl.openStandings");
        Assert.IsType<StandingsCtrl>(Main.Instance.viewSelected);
        Assert.True(menu.Lines[3].activeSelf);
        Assert.False(menu.Lines[1].activeSelf);
    }

    [Fact]
    public void UnknownViewOpensNothing()
    {
        StartSignedIn();

        string printed = Player.Execute("call Main/btmMenuCtrl btmMenuCtrl.openfavs");

        Assert.Contains("favteam", printed);
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
        Assert.False(Get<btmMenuCtrl>("Main/btmMenuCtrl").Lines[2].activeSelf);
    }

    [Fact]
    public void BackReturnsThroughHistoryAndAndroidBackKey()
    {
        StartSignedIn();
        // Opening standings and then mail leaves schedule and standings behind in history. goBack
        // pops to standings, and escape pops again to schedule.
        Main.Instance.openView("standings");
        Main.Instance.openView("mail");

        Player.Execute("call Main/matches/TopMenuCtrl TopMenuCtrl.goBack");
        Assert.IsType<StandingsCtrl>(Main.Instance.viewSelected);

        // A frame must run after the press so the back handling can read the key.
        Input.Press("escape");
        Player.Frame();
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
    }

    [Fact]
    public void AndroidBackRunsRegisteredMethodThenClosesOverlayThenGoesBack()
    {
        StartSignedIn();
        Main.Instance.openView("standings");
        var top = Get<TopMenuCtrl>("Main/matches/TopMenuCtrl");
        // Escape has three possible targets: a registered back method, an overlay history entry
        // and view history. Overlay closes are caught through Main.onOverlayItemClosed.
        historyOverlayItem closed = null;
        Main.onOverlayItemClosed += item => closed = item;
        Main.registerOverlayHistory("Match", "cardPlayOverlay");
        Main.registeredAndroidBackMethod = new EventDelegate(top, "changeFlag");

        // The registered method wins first. changeFlag switches the flag to arabiaFlag, and the
        // overlay stays open because closed is still null.
        Input.Press("escape");
        Player.Frame();
        Assert.Equal("arabiaFlag", top.flag.spriteName);
        Assert.Null(closed);

        // Once unregistered, escape closes the cardPlayOverlay entry and stays on standings. Only
        // the third escape goes back in view history.
        Main.unRegisterAdnroidBackMethod();
        Input.Press("escape");
        Player.Frame();
        Assert.Equal("cardPlayOverlay", closed.overlayName);
        Assert.IsType<StandingsCtrl>(Main.Instance.viewSelected);

        Input.Press("escape");
        Player.Frame();
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
    }

    [Fact]
    public void FlagCyclesLanguagesAndTopPopupPassesItsValue()
    {
        StartSignedIn();

        // changeFlag moves between arabiaFlag and englishFlag, so two calls end on englishFlag.
        Player.Execute("call Main/matches/TopMenuCtrl TopMenuCtrl.changeFlag");
        Assert.Equal("arabiaFlag", Get<TopMenuCtrl>("Main/matches/TopMenuCtrl").flag.spriteName);
        Player.Execute("call Main/matches/TopMenuCtrl TopMenuCtrl.changeFlag");
        Assert.Equal("englishFlag", Get<TopMenuCtrl>("Main/matches/TopMenuCtrl").flag.spriteName);

        // The popup value reaches ScheduleCtrl's non-public filterSelected, which is read through
        // reflection.
        Player.Execute("call Main/matches/TopMenuCtrl/UIPopupList UIPopupList.set_value \"Super League\"");
        var filter = typeof(ScheduleCtrl).GetField("filterSelected", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Equal("Super League", filter.GetValue(Main.Instance.viewSelected));
    }

    [Fact]
    public void SubViewsShowTheMainOneAndOpenByName()
    {
        StartSignedIn();
        // Signup opens with Email shown (panel alpha 1) and Submitted hidden (alpha 0).
        Main.Instance.openView("signup");
        var email = Get<SubView>("Main/signup/Email");
        var submitted = Get<submittedSubViewController>("Main/signup/Submitted");
        var code = Get<SubView>("Main/signup/Code");
        Assert.Equal(1f, email._subViewPanel.alpha);
        Assert.Equal(0f, submitted._subViewPanel.alpha);

        // OpenSubView takes a sub-view name and an argument that Submitted prints into its modal
        // label. The opened panel goes to alpha 1 and the previous one goes to 0.
        Player.Execute("call Main/signup View.OpenSubView Submitted \"fan@example.com\"");
        Assert.Contains("fan@example.com", submitted.modalResponseLabel.text);
        Assert.Equal(1f, submitted._subViewPanel.alpha);
        Assert.Equal(0f, email._subViewPanel.alpha);
        // switchToCodeSubView makes Code the view's _currentSubViewOpen and hides both other
        // panels.
        Player.Execute("call Main/signup/Submitted submittedSubViewController.switchToCodeSubView");

        Assert.Same(code, Main.Instance.viewSelected._currentSubViewOpen);
        Assert.Equal(1f, code._subViewPanel.alpha);
        Assert.Equal(0f, email._subViewPanel.alpha);
        Assert.Equal(0f, submitted._subViewPanel.alpha);
    }
}
