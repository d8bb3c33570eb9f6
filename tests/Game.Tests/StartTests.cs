using System;
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>The game started the player's way against an in-process server stand-in.</summary>
public abstract class StartedGameTest : GameTest
{
    protected ServerHost Server;

    /// <summary>The server's data files, copied beside the tests by the build.</summary>
    protected static string ServerData() => Path.Combine(AppContext.BaseDirectory, "data");

    /// <summary>Set before the start: the test's own billing makes this user a paid customer with an Active subscription.</summary>
    protected string PaidUser;

    /// <summary>Starts the server with the named settings file (null: settings.json), then the game.</summary>
    protected void StartGame(string settings = null)
    {
        Environment.SetEnvironmentVariable("GAME_SERVER_SETTINGS", settings);
        Server = ServerHost.Start(0, ServerData());
        if (PaidUser != null)
            MarkPaid(PaidUser);
        Environment.SetEnvironmentVariable("GAME_SERVER", Server.BaseUrl);
        Player.Start();
        Player.Settle();
    }

    protected void StartSignedIn()
    {
        PlayerPrefs.SetString("username", "ahmed");
        PlayerPrefs.SetString("password", "free123");
        StartGame();
    }

    protected void MarkPaid(string userId)
    {
        ServerHost.BillingPaid = true;
        JsonObject user = Server.Data.Find("users", userId);
        user["customerType"] = "paid";
        user["subscription"] = new JsonObject { ["state"] = 1, ["stateVerbose"] = "Active", ["end"] = Store.Iso(DateTime.UtcNow.AddDays(7)), ["provider"] = "GooglePlay" };
    }

    /// <summary>The Facebook stand-in's account for this test (its identity file); logged out after the test.</summary>
    protected void FacebookIdentity(string json)
    {
        string file = Path.Combine(DataDir, "fb.json");
        File.WriteAllText(file, json);
        Environment.SetEnvironmentVariable("FB_IDENTITY_FILE", file);
    }

    /// <summary>Logs in through the login2 view, as a user types.</summary>
    protected static void LogInThroughLogin2(string username, string password)
    {
        var login = Get<LoginCtrl>("Main/login2");
        login.username.value = username;
        login.password.value = password;
        Player.Execute("call Main/login2 LoginCtrl.login");
    }

    /// <summary>Quits and starts the game again against the same server, with the saved PlayerPrefs.</summary>
    protected static void Restart()
    {
        Player.Reset();
        Player.Start();
        Player.Settle();
    }

    /// <summary>From now on the server answers requests whose path holds this with the status, or drops them unanswered (0).</summary>
    protected void Fail(string path, int status = 0)
    {
        Server.FailPath = path;
        Server.FailStatus = status;
    }

    /// <summary>Runs the commands while the path's requests answer 500, then while they go unanswered: the loader ends down each time.</summary>
    protected void FailingRequestsLowerTheLoader(string path, params string[] commands)
    {
        foreach (int status in new[] { 500, 0 })
        {
            Fail(path, status);
            foreach (string command in commands)
                Player.Execute(command);
            Assert.False(Find("App/Loader/spinner").activeSelf);
        }
        Fail(null);
    }

    protected static GameObject Find(string path) => Player.FindPath(path);

    protected static T Get<T>(string path) where T : Component => Player.FindPath(path).GetComponent<T>();

    public override void Dispose()
    {
        base.Dispose();
        ServerHost.BillingPaid = false;
        Facebook.Unity.FB.LogOut();
        Environment.SetEnvironmentVariable("FB_IDENTITY_FILE", null);
        if (Server != null) Server.Dispose();
        Environment.SetEnvironmentVariable("GAME_SERVER", null);
        Environment.SetEnvironmentVariable("GAME_SERVER_SETTINGS", null);
    }
}

public class StartTests : StartedGameTest
{
    [Fact]
    public void SettingsFetchedThenMainSceneOpensTheSchedule()
    {
        StartSignedIn();

        Assert.Equal(Server.BaseUrl + "/users", Main.Settings.apis["users"]);
        Assert.Null(Find("bootstrap"));
        Assert.IsType<ScheduleCtrl>(Main.Instance.viewSelected);
        Assert.True(Find("Main/matches").activeInHierarchy);
        Assert.False(Find("Main/leaders").activeSelf);
        Assert.False(Find("App/Loader/spinner").activeSelf);
        Assert.NotNull(Find("App").GetComponentInChildren<AppsFlyerController>());
        Assert.NotNull(Find("App").GetComponentInChildren<LordezaCrashReporter>());
    }

    [Fact]
    public void FirstRunOpensLogin2WithoutSpinnerAndTheMenuShowsTheButtonTheSettingsChoose()
    {
        StartGame();

        Assert.IsType<LoginCtrl>(Main.Instance.viewSelected);
        Assert.False(Find("App/Loader/spinner").activeSelf);
        Assert.False(Main.Settings.prizes);
        Assert.False(Find("Main/btmMenuCtrl/prizesBtn").activeSelf);
        Assert.True(Find("Main/btmMenuCtrl/achievementsBtn").activeSelf);
    }

    [Fact]
    public void NewerBuildShowsUpdateWarningAndStoreOpens()
    {
        StartGame("update");

        Assert.True(Find("bootstrap/updateWarning").activeSelf);
        Assert.Null(Find("Main"));
        Player.Execute("call bootstrap bootstrap.gotoStore");
        Assert.StartsWith("https://play.google.com/store/apps/details?id=", Assert.Single(Application.openedURLs));
    }

    [Fact]
    public void MaintenanceShowsServerMessageInCurrentLanguage()
    {
        I2.Loc.LocalizationManager.CurrentLanguageCode = "fr";
        StartGame("maintenance");

        JsonData settings = JsonMapper.ToObject(File.ReadAllText(Path.Combine(ServerData(), "settings-maintenance.json")));
        string expected = (string)settings["build_settings"]["30"]["status"]["server_message"]["fr"];
        Assert.True(Find("bootstrap/_maintanceWidget").activeSelf);
        Assert.Equal(expected, Get<MaintanceWidget>("bootstrap/_maintanceWidget").MaintanceText.text);
        Assert.Null(Find("Main"));
    }

    [Fact]
    public void NoServerShowsConnectionErrorAndExitQuits()
    {
        var gone = ServerHost.Start(0, ServerData());
        string address = gone.BaseUrl;
        gone.Dispose();
        Environment.SetEnvironmentVariable("GAME_SERVER", address);
        Player.Start();

        Assert.True(Find("bootstrap/ConnectionErrorPopup").activeSelf);
        Assert.False(Find("bootstrap/updateWarning").activeSelf);
        Player.Execute("call bootstrap bootstrap.ExitApp");
        Assert.True(Application.quitRequested);
    }
}
