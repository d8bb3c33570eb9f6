/*
 * Checks the app-level overlays of a signed-in session: the loader spinner, the input blocker, the
 * message panel, coach tips, the notification queue and ads. State is read from scene objects
 * under App/ by path. The private notification queue is read through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class OverlayTests : StartedGameTest
{
    [Fact]
    public void LoaderAndBlockInputShowAndHide()
    {
        StartSignedIn();

        Loader.Visible(true);
        Assert.True(Find("App/Loader/spinner").activeSelf);
        Loader.Visible(false);
        Assert.False(Find("App/Loader/spinner").activeSelf);

        var block = Get<BlockInput>("App/BlockInput");
        Assert.Equal(0f, block.utilWidget.alpha);
        BlockInput.set(true);
        Assert.Equal(1f, block.utilWidget.alpha);
        BlockInput.set(false);
        Assert.Equal(0f, block.utilWidget.alpha);
    }

    [Fact]
    public void MessagePanelShowsTextAndTitleThenHides()
    {
        StartSignedIn();
        var panel = MessagePanel.Instance;

        // With a 1 s delay and 3 s shown, the panel is hidden at 0.5 s, shows the text and title
        // at 1.5 s, and is hidden again by 4.5 s.
        panel.animMessage("Saved", "Profile", "evmevik-Logo", 3f, 1f);
        Player.Wait(0.5f);
        Assert.False(panel.panel.activeSelf);
        Player.Wait(1f);
        Assert.True(panel.panel.activeSelf);
        Assert.Equal("Saved", panel.message.text);
        Assert.Equal("Profile", panel.title.text);
        Player.Wait(3f);
        Assert.False(panel.panel.activeSelf);
    }

    [Fact]
    public void CoachTipWithKeyShowsOnceAcrossRuns()
    {
        StartSignedIn();
        var bubble = Find("App/Coach/bubble");

        // A tip with a key and true is shown once and remembered. It shows from 2 s and is gone by
        // 6 s.
        Coach.coachMessage("Swipe for more", 27, 4f, 1.5f, true, "tipX");
        Player.Wait(2f);
        Assert.True(bubble.activeSelf);
        Assert.Equal("Swipe for more", Get<Coach>("App/Coach").tip.text);
        Player.Wait(4f);
        Assert.False(bubble.activeSelf);

        PlayerPrefs.Save();
        // Saving PlayerPrefs before tearing down the player and server lets the new run see that
        // tipX was shown. That tip stays hidden, while a tip without a key still appears.
        Player.Reset();
        Server.Dispose();
        StartSignedIn();
        Coach.coachMessage("Swipe for more", 27, 4f, 1.5f, true, "tipX");
        Player.Wait(2f);
        Assert.False(Find("App/Coach/bubble").activeSelf);
        Coach.coachMessage("Without a key");
        Player.Wait(2f);
        Assert.True(Find("App/Coach/bubble").activeSelf);
    }

    [Fact]
    public void NotificationsQueueAndAdsWaitForAReadyAd()
    {
        StartSignedIn();

        UserNotificationsModule.Show("Card won", true);
        UserNotificationsModule.Show("Card lost", false);
        // Both Show calls stay in the private Queue, so the second notification waits behind the
        // first.
        var queue = (IList<userNotification>)typeof(UserNotificationsModule).GetField("Queue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UserNotificationsModule.instance);
        Assert.Equal(2, queue.Count);

        Assert.Contains("ad was not ready", Player.Execute("call App/AdsManager AdsManager.ShowAd"));
    }
}
