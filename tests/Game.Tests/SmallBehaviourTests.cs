/*
 * Tests single components without the started game: each builds a GameObject or uses Make, drives
 * it with Player commands, frames or direct calls, and checks the visible result. The cases are a
 * state switcher, the once-per-session VIP info popup and its opt-out, a physics-step scroller, a
 * camera viewport that follows two markers, the crash report list, and the logo intro clip.
 */
using System;
using System.IO;
using LetterboxCamera;
using UnityEngine;
using Xunit;

public class SmallBehaviourTests : GameTest
{
    [Fact]
    public void ButtonStatesShowsOnlyTheChosenState()
    {
        var go = new GameObject("Button");
        // Only the array length is given before activation; the test then reads activeSelf on each
        // entry, so the entries are filled in once the object activates.
        go.SetActive(false);
        var states = go.AddComponent<ButtonStates>();
        states.states = new GameObject[3];
        go.SetActive(true);

        Player.Execute("call Button ButtonStates.setState 1");

        Assert.False(states.states[0].activeSelf);
        Assert.True(states.states[1].activeSelf);
        Assert.False(states.states[2].activeSelf);
    }

    [Fact]
    public void VipFreeInfoShowsOnceASession()
    {
        var vip = Make<VipFreeInfoController>("VipFree");
        vip.vipInfoGameObject.SetActive(false);

        // Open is static and reaches the instance; a second Open after Close in the same session
        // leaves the popup hidden.
        VipFreeInfoController.Open();
        Assert.True(vip.vipInfoGameObject.activeSelf);
        vip.Close();
        VipFreeInfoController.Open();
        Assert.False(vip.vipInfoGameObject.activeSelf);
    }

    [Fact]
    public void VipFreeInfoNeverShowsWhileDoNotShowIsSet()
    {
        var vip = Make<VipFreeInfoController>("VipFree");
        vip.vipInfoGameObject.SetActive(false);

        // The do-not-show flag keeps Open from showing the popup, and clearing it lets Open show
        // it again.
        vip.doNotShowAgain(true);
        VipFreeInfoController.Open();
        Assert.False(vip.vipInfoGameObject.activeSelf);

        vip.doNotShowAgain(false);
        VipFreeInfoController.Open();
        Assert.True(vip.vipInfoGameObject.activeSelf);
    }

    [Fact]
    public void PlayerScrollMovesBySpeedEachPhysicsStep()
    {
        var scroll = Make<PlayerScrollScript>("Scroller");
        scroll.speed = 2;

        Player.Wait(0.1f); // five physics steps of 0.02 s

        // A speed of 2 over five steps gives 10 on x, so the speed is applied per physics step,
        // not per second.
        Assert.Equal(10f, scroll.transform.position.x, 3);
        Assert.Equal(0f, scroll.transform.position.y, 3);
    }

    [Fact]
    public void ViewportFollowsItsMarkersAndHidesWithTheTopLeftOne()
    {
        var viewport = Make<UIViewport>("Viewport");
        viewport.fullSize = 4;
        // The source camera spans 2 units high and 1.125 wide (720x1280 screen): the markers take its middle half.
        viewport.topLeft.position = new Vector3(-0.28125f, 0.5f, 0);
        viewport.bottomRight.position = new Vector3(0.28125f, -0.5f, 0);
        Player.Frame();

        var cam = viewport.GetComponent<Camera>();
        Assert.True(cam.enabled);
        // Markers at ±0.28125 of the 1.125 width and ±0.5 of the 2 height cover 0.25 to 0.75 each
        // way, giving this rect; half the height of fullSize 4 gives an orthographic size of 2.
        Assert.Equal(new Rect(0.25f, 0.25f, 0.5f, 0.5f), cam.rect);
        Assert.Equal(2f, cam.orthographicSize, 3);

        // Hiding the top-left marker disables the camera on the next frame.
        viewport.topLeft.gameObject.SetActive(false);
        Player.Frame();
        Assert.False(cam.enabled);
    }

    [Fact]
    public void CrashReporterListsReportsAndRemovesOne()
    {
        Directory.CreateDirectory(CrashReport.Folder);
        string first = Path.Combine(CrashReport.Folder, "1.txt"), second = Path.Combine(CrashReport.Folder, "2.txt");
        File.WriteAllText(first, "stack of the crash");
        File.WriteAllText(second, "another crash");
        // Write times set the order of the list, with the older report listed first.
        File.SetLastWriteTime(first, new DateTime(2026, 1, 2));
        File.SetLastWriteTime(second, new DateTime(2026, 1, 3));
        Make<LordezaCrashReporter>("Reporter");
        Player.Frame();
        Assert.Contains("[gui: Crash reports: | Crash: " + new DateTime(2026, 1, 2) + " | Log | Remove | Crash: " + new DateTime(2026, 1, 3) + " | Log | Remove]",
            Player.Execute("screen Reporter"));

        Assert.Contains("Log: stack of the crash", Player.Execute("click Reporter Log"));

        // The click hits the first Remove button, which belongs to the older report.
        Player.Execute("click Reporter Remove");
        Assert.False(File.Exists(first));
        Assert.Contains("[gui: Crash reports: | Crash: " + new DateTime(2026, 1, 3) + " | Log | Remove]", Player.Execute("screen Reporter"));

        Player.Execute("click Reporter Remove");
        // With no reports left the component draws no GUI at all.
        Assert.Empty(CrashReport.reports);
        Assert.DoesNotContain("gui:", Player.Execute("screen Reporter"));
    }

    [Fact]
    public void LogoPlaysItsIntroClipOnStart()
    {
        var logo = Make<LogoAnimCtrl>("Logo");
        // The clip is not playing before the first frame, because the component's start-up code
        // only runs on that frame.
        Assert.False(logo.animation.IsPlaying("logoAnimationStart"));

        Player.Frame();

        Assert.True(logo.animation.IsPlaying("logoAnimationStart"));
    }
}
