using System.Collections.Generic;
using System.IO;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>AdminPanel's user search against the server stand-in, over HTTP.</summary>
public class AdminPanelTests : GameTest
{
    readonly ServerHost server;
    readonly AdminPanel panel;

    public AdminPanelTests()
    {
        string data = Path.Combine(DataDir, "server");
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(data, "users.json"),
            "[{\"_id\":\"u1\",\"username\":\"ahmed\"},{\"_id\":\"u2\",\"username\":\"ahmad_fan\"},{\"_id\":\"u3\",\"username\":\"omar\"}]");
        System.Environment.SetEnvironmentVariable("GAME_SERVER", null);
        server = ServerHost.Start(0, data);
        Main.Settings = new AppSettings { apis = new Dictionary<string, string> { { "users", server.BaseUrl + "/users" } } };
        panel = Make<AdminPanel>("AdminPanel");
    }

    public override void Dispose()
    {
        base.Dispose();
        server.Dispose();
    }

    [Fact]
    public void SeveralUsersAreListedAsLinksAndOneIsPickedByItsLink()
    {
        Player.Execute("call AdminPanel AdminPanel.RequestUser ahm");

        // Both names containing "ahm" are expected back as numbered [url] links in the file's
        // order, each followed by ", ", and nothing is stored until one is picked.
        Assert.Equal("Users found: [url=0][u]ahmed[/u][/url], [url=1][u]ahmad_fan[/u][/url], ", panel.UserResponses.text);
        Assert.False(PlayerPrefs.HasKey("AdminLogin"));

        // The test adds an OnClickUserIndex component to the response text and wires it to the
        // panel before the click, then expects link 1, ahmad_fan, to be picked.
        panel.UserResponses.gameObject.AddComponent<OnClickUserIndex>().adminPanel = panel;
        Player.Execute("click AdminPanel/UserResponses 22");

        Assert.Equal("ahmad_fan", PlayerPrefs.GetString("AdminLogin"));
        Assert.Equal("User ahmad_fan found and set for next logins", panel.UserResponses.text);
    }

    [Fact]
    public void OneUserIsSetForNextLogins()
    {
        Player.Execute("call AdminPanel AdminPanel.RequestUser omar");

        Assert.Equal("User omar found and set for next logins", panel.UserResponses.text);
        Assert.Equal("omar", PlayerPrefs.GetString("AdminLogin"));
    }

    [Fact]
    public void NoMatchingUserShowsAMessage()
    {
        Player.Execute("call AdminPanel AdminPanel.RequestUser zed");

        Assert.Equal("No user found with this username", panel.UserResponses.text);
        Assert.False(PlayerPrefs.HasKey("AdminLogin"));
    }

    [Fact]
    public void AFailedSearchKeepsTheLastAnswer()
    {
        Player.Execute("call AdminPanel AdminPanel.RequestUser ahm");
        string listed = panel.UserResponses.text;
        // Pointing the users API at a path the server does not serve makes the second search fail.
        // The listing from the first search must then stay on screen, and no login may be stored.
        Main.Settings.apis["users"] = server.BaseUrl + "/nowhere";

        Player.Execute("call AdminPanel AdminPanel.RequestUser omar");

        Assert.StartsWith("Users found: ", listed);
        Assert.Equal(listed, panel.UserResponses.text);
        Assert.False(PlayerPrefs.HasKey("AdminLogin"));
    }
}
