/*
 * Tests the friends leaderboard, reached from the leaders view after the Facebook question is
 * answered yes. It runs once with a tester identity written by FacebookIdentity and once with
 * none. AskForTheFriendsBoard holds the shared steps and has to run after any identity is set.
 */
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>The Facebook friends board (leaders view) with and without a tester's identity file.</summary>
public class FacebookTests : StartedGameTest
{
    void AskForTheFriendsBoard()
    {
        StartSignedIn();
        Main.Instance.openView("leaders");
        Player.Wait(2);
        Player.Execute("call Main/leaders LeadersCtrl.OpenFriendsLeaders");
        Assert.True(Find("App/FBModal/modal").activeSelf);
        Player.Execute("call App/FBModal FBModal.answer yes");
    }

    [Fact]
    public void FriendsBoardListsTheIdentitysFriends()
    {
        // The board is expected to hold u-ahmad and u-lina but not u-omar, so its rows follow the
        // friends listed in this identity.
        FacebookIdentity("{\"id\":\"fb-3001\",\"name\":\"Tester\",\"friends\":[{\"id\":\"fb-1001\",\"name\":\"A\"},{\"id\":\"fb-1003\",\"name\":\"L\"}]}");
        AskForTheFriendsBoard();

        Assert.True(FB.IsLoggedIn);
        Assert.Equal("fb-3001", Main.AppUser.social_id);
        var rows = Get<UIGrid>("Main/leaders/leadersgrid").GetChildList().Select(t => t.name).ToList();
        Assert.Contains("u-ahmad", rows);
        Assert.Contains("u-lina", rows);
        Assert.DoesNotContain("u-omar", rows);
        Assert.Equal("friends", Get<LeadersCtrl>("Main/leaders").filter);
    }

    [Fact]
    public void WithoutAnIdentityFileLoginFailsCleanly()
    {
        // With no identity file the login is expected to fail, the loader goes down and the grid
        // stays empty.
        AskForTheFriendsBoard();

        Assert.False(FB.IsLoggedIn);
        Assert.True(string.IsNullOrEmpty(Main.AppUser.social_id));
        Assert.False(Find("App/Loader/spinner").activeSelf);
        Assert.Empty(Get<UIGrid>("Main/leaders/leadersgrid").GetChildList());
    }
}
