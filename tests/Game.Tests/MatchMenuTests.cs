/*
 * Drives the match screen's bottom menu after OpenMatch has opened a match, mostly through
 * Player.Execute commands of the form "call path Type.method argument", where an argument
 * beginning with @ gives a scene path. It checks the menu's leaders list and the user modal's
 * block mark, and the match leaderboard with its friends filter and Facebook question. It also
 * checks poll voting and its failures, and the prize list reached after the eligibility questions.
 * Failing or unanswered requests are set up through Fail and FailingRequestsLowerTheLoader before
 * the command that sends them.
 */
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>Jobs 7 to 10: the match menu's leaders, the match leaderboard, polls and prizes.</summary>
public class MatchMenuTests : MatchScreenTest
{
    [Fact]
    public void MenuLeadersRowOpensTheUsersModalAndItsBlockMarkFollows()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");

        Player.Execute("call Main/match/botctrl btmMatchMenuCtrl.openMatchLeaders");
        UIGrid grid = Match.botctrl.leaders_grid;
        // The first three rows are expected in this order, with the signed-in paid user third.
        Assert.Equal(new[] { "u-omar", "u-ahmad", "u-paid" }, grid.GetChildList().Take(3).Select(t => t.name));
        Assert.Equal("120pts", Text("Main/match/botctrl/leaders_grid/u-omar/points"));
        Assert.Equal("4", Text("Main/match/botctrl/leaders_grid/u-omar/Level_widget/levelLabel"));

        Player.Execute("call Main/match/botctrl btmMatchMenuCtrl.OpenProfile @Main/match/botctrl/leaders_grid/u-omar");
        Assert.Equal("omar", UserModalController._instance.userName.text);
        // Blocking from the modal adds the id to AppUser.blockedusers. After closing, only that
        // row's block sprite is expected fully visible (alpha 1), and the other rows' sprites stay
        // at alpha 0.
        Player.Execute("call App/UserModalController UserModalController.blockUser");
        Assert.Contains("u-omar", Main.AppUser.blockedusers);
        Player.Execute("call App/UserModalController UserModalController.closeModal");

        Assert.Equal(1f, Get<UISprite>("Main/match/botctrl/leaders_grid/u-omar/block").alpha);
        Assert.Equal(0f, Get<UISprite>("Main/match/botctrl/leaders_grid/u-ahmad/block").alpha);
    }

    [Fact]
    public void MenuLeadersAndPrizesThatFailOrGoUnansweredLowerTheLoader()
    {
        OpenMatch("ahmed", "free123", "m-cc-live");
        // The helper is given a request path and the command that sends it. The failing leaders
        // request is expected to put the failure text in the message panel.
        FailingRequestsLowerTheLoader("/GR/match/m-cc-live", "call Main/match/botctrl btmMatchMenuCtrl.openMatchLeaders");
        Assert.Equal("Failed by the test", MessagePanel.Instance.message.text);
        FailingRequestsLowerTheLoader("/pools/forgame/", "call Main/match/matchPrizes matchPrizesController.open");
    }

    [Fact]
    public void MatchLeaderboardShowsTheUsersRowAndTheFriendsBoard()
    {
        FacebookIdentity("{\"id\":\"fb-2001\",\"name\":\"Yasmine\",\"friends\":[{\"id\":\"fb-1002\",\"name\":\"O\"}]}");
        OpenMatch("yasmine", "paid123", "m-cc-live");
        const string Leaders = "Main/match/botctrl/MatchLeadersCtrl";

        Player.Execute("call " + Leaders + " matchLeadersCtrl.openMatchLeaders");
        Assert.Equal("3", Text(Leaders + "/user/index"));
        Assert.Equal("76", Text(Leaders + "/user/points"));
        Assert.Equal(6, Get<UIGrid>(Leaders + "/leaders_grid").GetChildList().Count);

        Player.Execute("call " + Leaders + " matchLeadersCtrl.OpenFriendsMatchLeaders");
        Assert.True(FB.IsLoggedIn);
        // The friends filter leaves two rows out of the six, so the same user's own row moves from
        // place 3 to place 2.
        Assert.Equal(new[] { "u-omar", "u-paid" }, Get<UIGrid>(Leaders + "/leaders_grid").GetChildList().Select(t => t.name));
        Assert.Equal("2", Text(Leaders + "/user/index"));
    }

    [Fact]
    public void FacebookQuestionAsksAndAnIdHeldByAnotherUserLowersTheLoader()
    {
        FacebookIdentity("{\"id\":\"fb-1001\",\"name\":\"Ahmad\",\"friends\":[]}");
        OpenMatch("ahmed", "free123", "m-cc-live");

        Player.Execute("call Main/match/botctrl/MatchLeadersCtrl matchLeadersCtrl.OpenFriendsMatchLeaders");
        Assert.True(Find("App/FBModal/modal").activeSelf);
        Assert.Equal("Connect with Facebook to see how your friends are doing.", Text("App/FBModal/modal/text"));

        // Answering yes with this identity is expected to end in a message rather than a sign-in:
        // the loader goes down and social_id stays empty.
        Player.Execute("call App/FBModal FBModal.answer yes");
        Assert.True(Find("App/MessagePanel/panel").activeSelf);
        Assert.False(Find("App/Loader/spinner").activeSelf);
        Assert.True(string.IsNullOrEmpty(Main.AppUser.social_id));
    }

    [Fact]
    public void VoteIsPostedAndTheBarsShowTheNewPercentages()
    {
        OpenMatch("ahmed", "free123", "m-cc-live");

        Player.Execute("call Main/match/matchPolls matchPollsCtrl.openMatchPolls");
        PollCtrl poll = Get<PollCtrl>("Main/match/matchPolls/polls_grid/pollPrefab");
        Assert.Equal("Who will win tonight?", poll.question.text);
        Assert.Equal("32%", poll.persantages[2].text);
        Assert.True(poll.choicesTable.transform.parent.gameObject.activeSelf);

        // The vote picks the Dubai choice. After five seconds the choices hide, the bars show, and
        // all three percentages change from what they were before.
        Player.Execute("call Main/match/matchPolls/polls_grid/pollPrefab PollCtrl.updateAnswer @Main/match/matchPolls/polls_grid/pollPrefab/choices/choicesTable/pa-dub");
        Player.Wait(5);

        Assert.False(poll.choicesTable.transform.parent.gameObject.activeSelf);
        Assert.True(poll.barsTable.transform.parent.gameObject.activeSelf);
        Assert.Equal(new[] { "46%", "19%", "35%" }, poll.persantages.Take(3).Select(l => l.text));
        Assert.EndsWith("Dubai Falcons", poll.yourAnswer.text);
    }

    [Fact]
    public void VoteThatFailsOrGoesUnansweredKeepsTheChoices()
    {
        OpenMatch("ahmed", "free123", "m-cc-live");
        Player.Execute("call Main/match/matchPolls matchPollsCtrl.openMatchPolls");
        PollCtrl poll = Get<PollCtrl>("Main/match/matchPolls/polls_grid/pollPrefab");
        const string Vote = "call Main/match/matchPolls/polls_grid/pollPrefab PollCtrl.updateAnswer @Main/match/matchPolls/polls_grid/pollPrefab/choices/choicesTable/pa-dub";

        // Each status is set with Fail before the same vote. In every case the command output must
        // hold no "Exception:" text, the spinner must be down, and the choices and the old 32%
        // must stay as they were.
        foreach (int status in new[] { 500, 0 })
        {
            Fail("/vote", status);
            Assert.DoesNotContain("Exception:", Player.Execute(Vote));
            Assert.False(Find("App/Loader/spinner").activeSelf);
            Assert.True(poll.choicesTable.transform.parent.gameObject.activeSelf);
            Assert.Equal("32%", poll.persantages[2].text);
        }
    }

    [Fact]
    public void PrizesByPlaceAndTheEligibilityQuestionsMarkTheUser()
    {
        OpenMatch("yasmine", "paid123", "m-cc-live");
        QuestionModalController questions = Get<QuestionModalController>("App/QuestionModalController");

        Assert.True(questions.modal.activeSelf);
        Assert.Equal("Prize question", questions.header.text);
        Assert.StartsWith("Answer this question right to take part", questions.info.text);
        Assert.Equal("Which city do the Lions play in?", questions.question.text);
        // A wrong first answer brings a second question with a new header and info text, and a
        // right second answer closes the modal.
        Player.Execute("call App/QuestionModalController QuestionModalController.choose 2");
        Assert.Equal("How many points is a win worth?", questions.question.text);
        Assert.Equal("Prize question: second try", questions.header.text);
        Assert.Equal("Not quite. Answer this one right to take part in the prizes.", questions.info.text);
        Player.Execute("call App/QuestionModalController QuestionModalController.choose 2");
        Assert.False(questions.modal.activeSelf);
        Player.Wait(2);
        // After two seconds the coach tip is expected to show the _prize_eligible term.
        Assert.Equal(I2.Loc.LocalizationManager.GetTermTranslation("_prize_eligible", true, 30, true), Get<Coach>("App/Coach").tip.text);

        Player.Execute("call Main/match/matchPrizes matchPrizesController.open");
        // Each prize row's text is read from its BgTop label, and the rows group places into
        // ranges.
        Assert.Equal(new[] { "1st place", "2nd - 3rd place", "4th - 10th place" },
            Get<UITable>("Main/match/matchPrizes/prizes_grid").GetChildList().Select(t => t.Find("BgTop").GetComponent<UILabel>().text));
    }
}
