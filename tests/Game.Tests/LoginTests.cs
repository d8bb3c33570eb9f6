/*
 * Covers the ways of signing in at start-up: saved credentials or a saved token, the login2 view
 * with a wrong and then a right password, logout, a refused saved token, and an admin choosing
 * another user. Each test seeds PlayerPrefs before StartGame, so the stored prefs decide which
 * view opens. Later restarts then read what the earlier steps stored.
 */
using UnityEngine;
using Xunit;

public class LoginTests : StartedGameTest
{
    [Fact]
    public void SavedCredentialsLogInAtStart()
    {
        StartSignedIn();

        Assert.Equal("u-free", Main.AppUser._id);
        Assert.Equal("tok-ahmed-free", PlayerPrefs.GetString("token"));
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
    }

    [Fact]
    public void WithoutCredentialsLogin2OpensAndLogsIn()
    {
        StartGame();
        Assert.IsType<LoginCtrl>(Main.Instance.viewSelected);
        Assert.False(Find("Main/matches").activeSelf);

        var login = Get<LoginCtrl>("Main/login2");
        login.username.value = "ahmed";
        // A wrong password must keep login2 selected and show the message panel instead.
        login.password.value = "wrong";
        Player.Execute("call Main/login2 LoginCtrl.login");
        Assert.IsType<LoginCtrl>(Main.Instance.viewSelected);
        Assert.True(Find("App/MessagePanel/panel").activeSelf);

        login.password.value = "free123";
        Player.Execute("call Main/login2 LoginCtrl.login");
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
        Assert.Equal("ahmed", Main.AppUser.username);
        // A successful login is expected to leave the password stored in PlayerPrefs.
        Assert.Equal("free123", PlayerPrefs.GetString("password"));
    }

    [Fact]
    public void LogoutClearsCredentialsAndOpensLogin2()
    {
        StartSignedIn();
        Main.Instance.openView("standings");

        Player.Execute("call Main/settings SettingsCtrl.logout");

        Assert.IsType<LoginCtrl>(Main.Instance.viewSelected);
        Assert.False(PlayerPrefs.HasKey("username"));
        Assert.False(PlayerPrefs.HasKey("token"));
        Assert.Null(Main.AppUser._id);
        // Going back from the top menu after logout must not leave login2.
        Player.Execute("call Main/matches/TopMenuCtrl TopMenuCtrl.goBack");
        Assert.IsType<LoginCtrl>(Main.Instance.viewSelected);
    }

    [Fact]
    public void AdminPickSurvivesRestartsAndALogoutRestartsOnLogin2WithoutError()
    {
        PlayerPrefs.SetString("username", "yasmine");
        PlayerPrefs.SetString("password", "paid123");
        StartGame();
        // The admin panel's pick is stored. The two restarts show that the game signs in as nikos
        // again each time while keeping the admin's own token.
        Player.Execute("call Main/settings/AdminPanel AdminPanel.RequestUser nikos");

        Restart();
        Assert.Equal("nikos", Main.AppUser.username);
        Restart();
        Assert.Equal("nikos", Main.AppUser.username);
        Assert.Equal("tok-yasmine-paid", PlayerPrefs.GetString("token"));

        Player.Execute("call Main/settings SettingsCtrl.logout");
        // After logout, a restart is expected to open login2 with no message panel shown.
        Restart();
        Assert.IsType<LoginCtrl>(Main.Instance.viewSelected);
        Assert.False(Find("App/MessagePanel/panel").activeSelf);
    }

    [Fact]
    public void RefusedSavedLoginIsForcedBackToLogin2()
    {
        // A token the server does not know is expected to set forcedLogout and land on login2.
        PlayerPrefs.SetString("token", "tok-unknown");
        StartGame();

        Assert.True(Main.forcedLogout);
        Assert.IsType<LoginCtrl>(Main.Instance.viewSelected);
    }

    [Fact]
    public void AdminLoginSignsInAsTheChosenUser()
    {
        PlayerPrefs.SetString("token", "tok-yasmine-paid");
        StartGame();
        Assert.Equal("u-paid", Main.AppUser._id);

        var admin = Make<AdminPanel>("AdminPanel");
        admin.RequestUser("nikos");
        Player.Settle();
        Assert.Equal("nikos", PlayerPrefs.GetString("AdminLogin"));
        // The prefs are saved before Player.Reset and Server.Dispose. The next StartGame is then
        // expected to sign in as u-nikos, following the stored AdminLogin.
        PlayerPrefs.Save();

        Player.Reset();
        Server.Dispose();
        StartGame();
        Assert.Equal("u-nikos", Main.AppUser._id);
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
    }
}
