/*
 * Drives the schedule screen of the started game through scripted player commands and checks which
 * match rows and day dividers its grid holds for each time tab and competition choice. Each test
 * signs in by storing credentials in PlayerPrefs before starting the game. It then issues calls or
 * clicks through Player and reads the grid back with the static helpers, which tell rows from
 * dividers by whether a child carries a scrollMatchCtrl. Other tests cover failing requests, an
 * older schedule controller fed with the current screen's row and divider objects, the entry
 * paywall for free and paid users, and the date buttons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 4: the country's schedule by tab and competition, and a row opening its match.</summary>
public class ScheduleTests : StartedGameTest
{
    /// <summary>
    /// Scene path of the grid whose direct children are match rows and day dividers; every helper
    /// below reads only these direct children, in sibling order.
    /// </summary>
    const string Grid = "Main/matches/matchesScroll/scheduleGrid";

    /// <summary>
    /// The credentials are written before StartGame, so they are in place when the game starts; the
    /// one-second wait lets start-up and the first schedule load finish before any assertion reads
    /// the grid.
    /// </summary>
    void SignIn(string username, string password)
    {
        PlayerPrefs.SetString("username", username);
        PlayerPrefs.SetString("password", password);
        StartGame();
        Player.Wait(1);
    }

    /// <summary>The match ids of the rows shown, top to bottom (dividers have no row controller).</summary>
    static List<string> Rows() => Find(Grid).transform.Cast<Transform>()
        .Select(t => t.GetComponents<scrollMatchCtrl>().FirstOrDefault()).Where(r => r != null).Select(r => r.match_id).ToList();

    /// <summary>
    /// Names of the children that carry no scrollMatchCtrl, in sibling order; these names are the
    /// day texts that the date labels are later compared with.
    /// </summary>
    static List<string> Dividers() => Find(Grid).transform.Cast<Transform>()
        .Where(t => t.GetComponents<scrollMatchCtrl>().Length == 0).Select(t => t.name).ToList();

    /// <summary>
    /// First throws when no row carries the given id, so a missing match fails the test right at
    /// the lookup.
    /// </summary>
    static GameObject Row(string matchId) => Find(Grid).transform.Cast<Transform>()
        .First(t => t.GetComponents<scrollMatchCtrl>().Any(r => r.match_id == matchId)).gameObject;

    [Fact]
    public void CountrysMatchesByTabAndCompetitionWithDayDividers()
    {
        SignIn("ahmed", "free123");

        // The default tab lists only the live matches, one from each competition in this data.
        Assert.Equal(new[] { "m-cc-live", "m-sl-live" }, Rows());
        Assert.Equal("0-1", Row("m-sl-live").transform.Find("centerMatchScore/score").GetComponent<UILabel>().text);

        // Tab "2" lists the upcoming matches of both competitions mixed together, with four
        // divider children among them.
        Player.Execute("call Main/matches ScheduleCtrl.selectTimeGroup \"2\"");
        Player.Wait(1);
        Assert.Equal(new[] { "m-cc-up1", "m-sl-up1", "m-cc-up2", "m-sl-up2" }, Rows());
        Assert.Equal(4, Dividers().Count);
        Assert.Equal("Stars", Row("m-cc-up1").transform.Find("nameteam1").GetComponent<UILabel>().text);

        // The competition chosen here stays in force after the tab change below, since all three
        // rows of tab "0" belong to that one competition.
        Player.Execute("call Main/matches/_UniDropDown UniDropDown.choose \"Super League\"");
        Player.Wait(1);
        Assert.Equal(new[] { "m-sl-up1", "m-sl-up2" }, Rows());

        Player.Execute("call Main/matches ScheduleCtrl.selectTimeGroup \"0\"");
        Player.Wait(1);
        Assert.Equal(new[] { "m-sl-old3", "m-sl-old2", "m-sl-old1" }, Rows());
        Assert.Equal("FT", Row("m-sl-old3").transform.Find("centerMatchScore/time").GetComponent<UILabel>().text);
    }

    [Fact]
    public void ScheduleThatFailsLowersTheLoaderAndAMatchWithoutItsHomeTeamStillListsTheRest()
    {
        SignIn("ahmed", "free123");
        FailingRequestsLowerTheLoader("/schedule/country/", "call Main/matches ScheduleCtrl.GetSchedule");
        // Points one match's home team at an id with no team record; the expected rows still
        // include that match alongside the rest.
        Server.Data.Find("matches", "m-cc-up1")["home_team"] = "t-none";
        Player.Execute("call Main/matches ScheduleCtrl.GetSchedule");
        Player.Execute("call Main/matches ScheduleCtrl.selectTimeGroup \"2\"");
        Player.Wait(2);
        Assert.Equal(new[] { "m-cc-up1", "m-sl-up1", "m-cc-up2", "m-sl-up2" }, Rows());
        // The scroll panel must be fully visible again (alpha 1) once the failed and the repeated
        // loads are over.
        Assert.Equal(1f, Get<UIPanel>("Main/matches/matchesScroll").alpha);
    }

    [Fact]
    public void EarlierScheduleScreenLowersTheLoaderOnFailureAndListsEachMatchOnceForTheLastChoice()
    {
        SignIn("ahmed", "free123");
        ScheduleCtrl schedule = Get<ScheduleCtrl>("Main/matches");
        // The object is made inactive before the older controller is added, so Match and divider
        // can be copied from the live screen before activation runs the controller's start-up
        // code.
        GameObject go = Placeholders.Make("schedule1", null);
        go.SetActive(false);
        ScheduleCtrl1 earlier = go.AddComponent<ScheduleCtrl1>();
        earlier.Match = schedule.Match;
        earlier.divider = schedule.divider;
        go.SetActive(true);
        FailingRequestsLowerTheLoader("/schedule/country/", "call schedule1 ScheduleCtrl1.onTransitionInStart");
        Server.Data.Find("matches", "m-cc-up1")["home_team"] = "t-none";
        Player.Execute("call schedule1 ScheduleCtrl1.onTransitionInStart");
        // The same option is chosen twice in a row; the Distinct check below fails if either pass
        // added a match id a second time.
        Player.Execute("call schedule1 ScheduleCtrl1.selectionChanged \"All Games\"");
        Player.Execute("call schedule1 ScheduleCtrl1.selectionChanged \"All Games\"");
        Player.Wait(30);
        var rows = earlier.scheduleGrid.GetComponentsInChildren<scrollMatchCtrl>().Select(r => r.match_id).ToList();
        Assert.Equal(11, rows.Count);
        Assert.Equal(rows.Count, rows.Distinct().Count());
    }

    [Fact]
    public void RowOpensTheMatchOnlyAfterTheEntryPaywallForAFreeUser()
    {
        SignIn("ahmed", "free123");

        // For the free account, clicking a row keeps the schedule view selected and raises the
        // entry paywall instead of opening the match.
        Player.Execute("click " + Grid + "/" + Row("m-cc-live").name);
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
        Assert.True(Find("App/PaymentModule/EnterMatch").activeSelf);

        // Taking the free ticket then opens the match view with the clicked row's id and hides the
        // paywall.
        Player.Execute("click App/PaymentModule/EnterMatch/FreeTicket");
        Assert.IsType<MatchCtrl>(Main.Instance.viewSelected);
        Assert.Equal("m-cc-live", MatchCtrl.matchid);
        Assert.False(Find("App/PaymentModule/EnterMatch").activeSelf);
    }

    [Fact]
    public void RowOpensTheMatchAtOnceForAPaidUser()
    {
        // PaidUser is set before sign-in; with this account the same click skips the paywall and
        // opens the match directly.
        PaidUser = "u-paid";
        SignIn("yasmine", "paid123");

        Player.Execute("click " + Grid + "/" + Row("m-cc-live").name);

        Assert.IsType<MatchCtrl>(Main.Instance.viewSelected);
        Assert.Equal("m-cc-live", MatchCtrl.matchid);
        Assert.False(Find("App/PaymentModule/EnterMatch").activeSelf);
    }

    [Fact]
    public void DateButtonsNameTheDaysAndScrollToTheirDivider()
    {
        SignIn("ahmed", "free123");
        Player.Execute("call Main/matches ScheduleCtrl.selectTimeGroup \"2\"");
        Player.Wait(1);
        // Dividers are read after the upcoming tab has loaded; their names give the expected text
        // of each date label.
        string[] days = Dividers().ToArray();

        Assert.Equal(days[0], Text("Main/matches/dateCenter"));
        Assert.Equal(days[1], Text("Main/matches/datelabelL1"));
        // Only the centre and left labels get day names here; the first right-hand label reads
        // "-".
        Assert.Equal("-", Text("Main/matches/datelabelR1"));

        // Choosing the second left label must center the grid on the third divider; every
        // UICenterOnChild in the scene is searched, so the test does not depend on which object
        // holds it.
        Player.Execute("call Main/matches ScheduleCtrl.selectDate @Main/matches/datelabelL2");
        Player.Wait(1);
        GameObject target = Find(Grid).transform.Cast<Transform>().Single(t => t.name == days[2]).gameObject;
        Assert.Contains(Object.FindObjectsOfType<UICenterOnChild>(), c => c.centeredObject == target);
    }

    static string Text(string path) => Get<UILabel>(path).text;
}
