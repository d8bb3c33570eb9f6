/*
 * Runs the match screen against the test game server. OpenMatch stores the credentials, starts the
 * game, opens the match view and keeps MatchCtrl in Match. Tests then push live events with Push
 * and wait for the screen to change with Until. MatchScreenTest holds these helpers, and its
 * Dispose clears two static power-up events on MatchCtrl before the base cleanup runs. MatchTests
 * covers the first render, pushed goals, segments, card wins, finalizing, reload and reconnect,
 * card play for paid and free users, specials, preset cards, card timers and the mini leaderboard.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The match screen against the server stand-in, its live room, and playing cards.</summary>
public abstract class MatchScreenTest : StartedGameTest
{
    /// <summary>
    /// Set by OpenMatch and null until it has run.
    /// </summary>
    protected MatchCtrl Match;

    protected void OpenMatch(string username, string password, string matchId)
    {
        // The credentials go into PlayerPrefs before StartGame, so start-up signs in with them.
        PlayerPrefs.SetString("username", username);
        PlayerPrefs.SetString("password", password);
        StartGame();
        Main.Instance.openView("match", matchId);
        Player.Settle();
        Match = Get<MatchCtrl>("Main/match");
    }

    /// <summary>Pushes an event into the room once the match screen has joined it.</summary>
    protected void Push(string name, string room, string data)
    {
        JsonNode node = JsonNode.Parse(data);
        // A return of 0 is taken to mean the event was not delivered yet. The loop then retries up
        // to 200 times, 25 ms apart (about 5 seconds), running a frame each time. If delivery
        // never succeeds, the loop just ends and the following wait or assert fails.
        for (int i = 0; i < 200 && Server.Push(name, room, node) == 0; i++)
        {
            Thread.Sleep(25);
            Player.Frame();
        }
    }

    /// <summary>Runs frames until the condition holds (the live socket answers on its own thread).</summary>
    protected static void Until(Func<bool> condition, int tries = 500)
    {
        // Tries up to tries times, with a 10 ms sleep and one frame each time; the default of 500
        // gives about 5 seconds plus frame time. It reports no timeout, so callers assert the
        // condition again afterwards. Settle runs whether or not the condition held.
        for (int i = 0; i < tries && !condition(); i++)
        {
            Thread.Sleep(10);
            Player.Frame();
        }
        Player.Settle();
    }

    /// <summary>
    /// Looks only at the direct children of match_table and takes the first card with that id;
    /// First throws when none matches.
    /// </summary>
    protected cardMatchCtrl Card(string id) => Match.match_table.transform.Cast<Transform>()
        .SelectMany(t => t.GetComponents<cardMatchCtrl>()).First(c => c._id == id);

    protected static string Text(string path) => Get<UILabel>(path).text;

    public override void Dispose()
    {
        // The power-up events are static: the screens of earlier tests leave with their objects.
        foreach (string name in new[] { "OnPowerUp", "onDoublePointsActivated" })
            typeof(MatchCtrl).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        base.Dispose();
    }
}

/// <summary>
/// Each test opens m-cc-live or m-sl-live, as the paid user yasmine or the free user ahmed.
/// </summary>
public class MatchTests : MatchScreenTest
{
    [Fact]
    public void LiveMatchShowsTeamsScoreTimelineAndStats()
    {
        PaidUser = "u-paid";
        OpenMatch("yasmine", "paid123", "m-cc-live");

        Assert.Equal("Athens Lions", Match.home_team.GetComponentInChildren<UILabel>().text);
        Assert.Equal("Dubai Falcons", Match.away_team.GetComponentInChildren<UILabel>().text);
        Assert.Equal("1-0", Match.match_score.text);
        Assert.Equal("76", Match.user_score.text);
        Assert.Equal("6", Match.cards_count.text);
        Assert.Equal("K. Andreou, Athens Lions 12'", Match.last_goal_label.text);
        // The timeline holds event rows and card rows together (Card searches the same table),
        // eight in all.
        Assert.Equal(8, Match.match_table.transform.childCount);
        Assert.Contains(Match.match_table.GetComponentsInChildren<eventMatchCtrl>(), e => e.infoLabel.text == "21', S. Al Mansouri");
        Assert.Equal("M. Khalifa", Match.match_table.GetComponentsInChildren<eventMatchCtrl>().Single(e => e.id == "ev-l5").playerOutLabel.text);
        Assert.Equal("58%", Match.matchstats.team1_possesion.text);
        Assert.Equal("3", Match.matchstats.team1_corner.text);
        Assert.Equal(0.6f, Match.matchstats.team1_corner_fill.fillAmount, 3);
        Assert.Equal("W", Match.hthlabels[0].text);
        Assert.Equal("Won", Card("card-p2").statusLabel.text);
        Assert.Equal("Active", Card("card-p3").statusLabel.text);
    }

    [Fact]
    public void PushedGoalSegmentAndCardWonChangeTheScreen()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");

        Push("GameEvent", "m-cc-live", "{\"_id\":\"ev-t1\",\"type\":\"Goal\",\"team\":\"away_team\",\"time\":33,\"state\":1," +
            "\"created\":\"2026-01-01T10:33:00Z\",\"timeline_event\":true,\"players\":[{\"name\":{\"en\":\"M. Khalifa\"}}]}");
        // Waits for the pushed away goal. The score is asserted again because Until does not fail
        // on its own.
        Until(() => Match.match_score.text == "1-1");
        Assert.Equal("1-1", Match.match_score.text);
        Assert.Contains(Match.match_table.GetComponentsInChildren<eventMatchCtrl>(), e => e.infoLabel.text == "33', M. Khalifa");

        Push("SegmentEvent", "m-cc-live", "{\"segment\":{\"timed\":false,\"text\":{\"en\":\"Half-time\"},\"name\":{\"en\":\"Half-time\"}}}");
        Until(() => Match.segment_label.text == "Half-time");
        Assert.Equal("Half-time", Match.segment_label.text);
        // A segment that is not timed is expected to pause the running card.
        Assert.Equal("Paused", Card("card-p3").statusLabel.text);

        Push("CardWonEvent", "m-cc-live", "{\"id\":\"card-p3\",\"cardType\":\"Instant\",\"status\":2,\"pointsAwarded\":30}");
        Until(() => Match.user_score.text != "76");
        // The card win adds its 30 awarded points to the 76 shown at open, which gives 106, and
        // the card shows +30pts.
        Assert.Equal("106", Match.user_score.text);
        Assert.Equal("Won", Card("card-p3").statusLabel.text);
        Assert.Equal("+30pts", Card("card-p3").pointsLabel.text);
    }

    [Fact]
    public void FinalizedMatchShowsTheUsersFinalRankAndPoints()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");

        Push("Finalized", "m-cc-live", "{}");
        Until(() => Match.endMatchCtrl.panel.activeSelf);

        Assert.True(Match.endMatchCtrl.panel.activeSelf);
        // An empty Finalized push is enough to open the end panel. It shows rank 3 and the same 76
        // points as the live score.
        Assert.Equal("3", Match.endMatchCtrl.rankLabel.text);
        Assert.Equal("76pts", Match.endMatchCtrl.pointsLabel.text);
    }

    [Fact]
    public void PlayedCardAppearsInTheTimelineAndCardsLeftDrop()
    {
        PaidUser = "u-paid";
        OpenMatch("yasmine", "paid123", "m-cc-live");
        PlayCardCtrl panel = Get<PlayCardCtrl>("Main/match/cardPlay");

        Player.Execute("call Main/match MatchCtrl.OpenPlayCards");
        Assert.True(panel.CardsOpenCheck);
        Assert.Equal("Next goal", Text("Main/match/cardPlay/cardSlots[0]/CardText"));
        // Option labels start with ATH at index 0, so choosing option 1 is expected to play DUB.
        // The card stores this as option_selected 2, one more than the index given.
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.selectCard @Main/match/cardPlay/cardSlots[0]");
        Assert.Equal("ATH", panel.optionLabels[0].text);
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.selectOption 1");
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.playCard");

        // Playing the card drops the cards left from 6 to 5, closes the panel, and adds the card
        // to the timeline and to playedCards, which reaches 4.
        Assert.Equal("5", Match.cards_count.text);
        Assert.False(panel.CardsOpenCheck);
        // The new card is picked out by an id starting with card-0 and a minute of 0 or more.
        cardMatchCtrl played = Match.match_table.GetComponentsInChildren<cardMatchCtrl>().Single(c => c.card.minute >= 0 && c._id.StartsWith("card-0"));
        Assert.Equal("Next goal", played.titleLabel.text);
        Assert.Equal("DUB", played.optionLabel.text);
        Assert.Equal("Active", played.statusLabel.text);
        Assert.Equal(2, played.option_selected);
        Assert.Equal(4, Match.liveMatch.playedCards.Count);
    }

    [Fact]
    public void FreeUserOutsideTheFreeSegmentsMeetsTheRulesAndThePaywall()
    {
        OpenMatch("ahmed", "free123", "m-sl-live");

        Player.Execute("call Main/match MatchCtrl.OpenPlayCards");

        // On m-sl-live the free user gets the _free_user_nolive message and the payment module's
        // match feature, and the card panel stays shut.
        Assert.Equal(I2.Loc.LocalizationManager.GetTermTranslation("_free_user_nolive", false), MessagePanel.Instance.message.text);
        Assert.True(Find("App/PaymentModule/MatchFeature").activeSelf);
        Assert.False(Get<PlayCardCtrl>("Main/match/cardPlay").CardsOpenCheck);
    }

    [Fact]
    public void FreeUserCardCapEndsPlayAtTheLimit()
    {
        OpenMatch("ahmed", "free123", "m-cc-live");
        // The free user starts with one card left. After playing it the count is 0, and opening
        // the panel again shows mess_noMoreCards and keeps it shut.
        Assert.Equal("1", Match.cards_count.text);

        Player.Execute("call Main/match MatchCtrl.OpenPlayCards");
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.selectCard @Main/match/cardPlay/cardSlots[1]");
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.selectOption 0");
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.playCard");
        Assert.Equal("0", Match.cards_count.text);

        Player.Execute("call Main/match MatchCtrl.OpenPlayCards");
        Assert.Equal(I2.Loc.LocalizationManager.GetTermTranslation("mess_noMoreCards", true, 35, true), MessagePanel.Instance.message.text);
        Assert.False(Get<PlayCardCtrl>("Main/match/cardPlay").CardsOpenCheck);
    }

    [Fact]
    public void DoublePointsSpecialDoublesTheCardsPointsAndUsesASpecial()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");
        cardMatchCtrl card = Card("card-p3");
        // One special is left at open. Using double points on card-p3 drops the count to 0, shows
        // 60pts and x2, and hides the double-points button on this card and on the others.
        Assert.Equal("1", Match.specialsLeftLabel.text);
        Assert.True(card.doublePointsBtn.activeSelf);

        card.playDoublePoints();
        Player.Settle();

        Assert.Equal("0", Match.specialsLeftLabel.text);
        card = Card("card-p3");
        Assert.Equal("60pts", card.pointsLabel.text);
        Assert.Equal("x2", card.doublePointsLabel.text);
        Assert.False(card.doublePointsBtn.activeSelf);
        Assert.False(Card("card-p2").doublePointsBtn.activeSelf);
    }

    [Fact]
    public void CardWonWhileItsDoublePointsActivateReturnsTheSpecialOnceWithThePlayedCardsShown()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");
        // The server's stored played card is given a pending double-points special that activates
        // five minutes ahead. The match is then reloaded so the client reads it, and the specials
        // count shows 0 while the special is pending.
        JsonObject played = Server.Data.Find("played", "card-p3");
        played["isDoublePoints"] = true;
        played["specials"] = new JsonObject { ["DoublePoints"] = new JsonObject { ["status"] = 1, ["activationLatency"] = 300,
            ["creationTime"] = GameServer.Store.Iso(DateTime.UtcNow), ["activationTime"] = GameServer.Store.Iso(DateTime.UtcNow.AddMinutes(5)) } };
        Player.Execute("call Main/match MatchCtrl.OnMatchReload m-cc-live");
        Player.Execute("call Main/match MatchCtrl.playedCardsAction");
        Player.Execute("call Main/match MatchCtrl.tabSelect @Main/match/playedCards/All");
        Assert.Contains(Match.cards_table.GetComponentsInChildren<cardMatchCtrl>(), c => c._id == "card-p3");
        Assert.Equal("0", Match.specialsLeftLabel.text);

        Push("CardWonEvent", "m-cc-live", "{\"id\":\"card-p3\",\"cardType\":\"Instant\",\"status\":2,\"pointsAwarded\":30}");
        Until(() => Match.user_score.text != "76");
        // Winning the card before that activation time is expected to give the special back,
        // raising the count to 1.
        Assert.Equal("1", Match.specialsLeftLabel.text);
    }

    [Fact]
    public void TimelineCardSpecialsClickOnceAfterAReloadAndStayOffAnotherUsersTimeline()
    {
        OpenMatch("ahmed", "free123", "m-cc-live");
        // The reload comes first, so the click is tried on rows built again from the server; the
        // free user's card-f2 then doubles to 120pts.
        Player.Execute("call Main/match MatchCtrl.OnMatchReload m-cc-live");

        Player.Execute("click Main/match/match_table/" + Card("card-f2").name + "/doublePointsBtn");
        Assert.Equal("120pts", Card("card-f2").pointsLabel.text);
        Assert.Equal("x2", Card("card-f2").doublePointsLabel.text);

        Player.Execute("call Main/match/botctrl btmMatchMenuCtrl.openMatchLeaders");
        Player.Execute("call Main/match/botctrl btmMatchMenuCtrl.OpenProfile @Main/match/botctrl/leaders_grid/u-paid");
        Player.Execute("call App/UserModalController UserModalController.openTimeline");
        Player.Execute("click App/PaymentModule/MatchFeature/VIP");
        // PurchasesSucceed is static, so it is set back in finally even if the click throws, and
        // later tests do not buy.
        StandardPurchasingModule.PurchasesSucceed = true;
        try { Player.Execute("click App/PaymentModule/Payment_method_subscription/Store"); }
        finally { StandardPurchasingModule.PurchasesSucceed = false; }
        cardMatchCtrl other = UserModalController._instance.timelineTable.GetComponentsInChildren<cardMatchCtrl>().Single(c => c._id == "card-p3");
        Assert.Equal("Active", other.statusLabel.text);
        // On another user's timeline the card shows its status but neither special button.
        Assert.False(other.doublePointsBtn.activeSelf || other.doubleTimeBtn.activeSelf);
    }

    [Fact]
    public void PlayedPresetCardGoesOutAtTheClocksMinuteAndWaitsForItsPreset()
    {
        OpenMatch("ahmed", "free123", "m-cc-live");
        Player.Wait(1);
        // The clock's minute is read before playing, because the pending card's row is named after
        // that minute.
        string minute = Match.timelabel.text.TrimEnd('\'');

        Player.Execute("call Main/match MatchCtrl.OpenPlayCards");
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.selectCard @Main/match/cardPlay/cardSlots[3]");
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.selectOption 0");
        Player.Execute("call Main/match/cardPlay PlayCardCtrl.playCard");
        Player.Execute("call Main/match MatchCtrl.tabSelect @Main/match/playedCards/Pending");

        cardMatchCtrl waiting = Get<cardMatchCtrl>("Main/match/cards_table/" + minute);
        Assert.Equal("Penalty", waiting.titleLabel.text);
        Assert.Equal("Waiting", waiting.statusLabel.text);
        Assert.DoesNotContain(Match.match_table.GetComponentsInChildren<cardMatchCtrl>(), c => c._id == waiting._id);

        string body = "{\"event\":\"PresetActivated\",\"room\":\"m-cc-live\",\"data\":{\"id\":\"" + waiting._id + "\"}}";
        // PresetActivated is posted straight to the server's /live/push endpoint rather than
        // through Push. The card then has to appear in the timeline as Active.
        new HttpClient().PostAsync(Server.BaseUrl + "/live/push", new StringContent(body)).Wait();
        Until(() => Match.match_table.GetComponentsInChildren<cardMatchCtrl>().Any(c => c._id == waiting._id));
        Assert.Equal("Active", Card(waiting._id).statusLabel.text);
    }

    [Fact]
    public void RunningCardCountsDownAndStopsWhenTheClockStops()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");
        // Turns the m:ss timer into seconds, for example 7:42 gives 7*60+42 = 462.
        Func<int> seconds = () => { string[] t = Card("card-p3").timerLabel.text.Split(':'); return int.Parse(t[0]) * 60 + int.Parse(t[1]); };
        int start = seconds();
        // The card should have between 7 and 8 minutes left, and five waited seconds should take
        // exactly five off.
        Assert.InRange(start, 7 * 60, 8 * 60);

        Player.Wait(5);
        Assert.Equal(start - 5, seconds());

        Push("SegmentEvent", "m-cc-live", "{\"segment\":{\"timed\":false,\"text\":{\"en\":\"Half-time\"},\"name\":{\"en\":\"Half-time\"}}}");
        Until(() => Card("card-p3").statusLabel.text == "Paused");
        // Three more seconds after the pause confirm that the status stays Paused and the timer
        // stays empty.
        Player.Wait(3);
        Assert.Equal("Paused", Card("card-p3").statusLabel.text);
        Assert.Equal(string.Empty, Card("card-p3").timerLabel.text);
    }

    [Fact]
    public void ReloadEventLoadsTheMatchAgain()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");
        // The score is overwritten so that Until can tell when the reload has drawn it again.
        Match.match_score.text = "stale";

        Push("MatchReload", "m-cc-live", "{}");
        Until(() => Match.match_score.text != "stale");

        Assert.Equal("1-0", Match.match_score.text);
        Assert.Equal(8, Match.match_table.transform.childCount);
    }

    [Fact]
    public void LostConnectionReconnectsToTheRoomAndReloadsTheMatch()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");
        Match.match_score.text = "stale";

        // The server is started again on the same port with fresh data, so the screen has to
        // reconnect by itself. Allowing 1000 tries leaves room for the reconnect. A goal pushed
        // afterwards shows the room was joined again.
        int port = Server.Port;
        Server.Dispose();
        Server = GameServer.ServerHost.Start(port, ServerData());
        Until(() => Match.match_score.text != "stale", 1000);

        Assert.Equal("1-0", Match.match_score.text);
        Push("GameEvent", "m-cc-live", "{\"_id\":\"ev-t2\",\"type\":\"Goal\",\"team\":\"home_team\",\"time\":34,\"state\":1," +
            "\"created\":\"2026-01-01T10:34:00Z\",\"timeline_event\":true,\"players\":[]}");
        Until(() => Match.match_score.text == "2-0");
        Assert.Equal("2-0", Match.match_score.text);
    }

    [Fact]
    public void MiniLeaderboardShowsHowManyPlacesTheUserMoved()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");
        LeaderMini mini = Match.leaderMini;
        // A lastPos of 5 and then rank 3 gives +2. Rank 4 next gives -1, measured from the stored
        // 3.
        Main.AppUser.leaderCheckObj.lastPos = 5;

        mini.leaderMiniCheck("{\"user\":{\"_id\":\"u-paid\",\"rank\":3,\"score\":90}}", "m-cc-live");
        Assert.Equal("+2", mini.moveLabel.text);
        Assert.Equal("3", mini.rankLabel.text);
        Assert.Equal(3, Main.AppUser.leaderCheckObj.lastPos);

        mini.leaderMiniCheck("{\"user\":{\"_id\":\"u-paid\",\"rank\":4,\"score\":90}}", "m-cc-live");
        Assert.Equal("-1", mini.moveLabel.text);

        // A check for another match shows no move and switches leaderCheckObj to that match's id.
        mini.leaderMiniCheck("{\"user\":{\"_id\":\"u-paid\",\"rank\":1,\"score\":99}}", "m-sl-live");
        Assert.Equal(string.Empty, mini.moveLabel.text);
        Assert.Equal("m-sl-live", Main.AppUser.leaderCheckObj.matchId);
    }
}
