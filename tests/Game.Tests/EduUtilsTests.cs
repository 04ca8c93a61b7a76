/*
 * Unit tests for shared utilities: the no-repeat Randomizer, mouse event dispatch, fading, the
 * sound manager and the life HUD.
 */
using System.Collections.Generic;
using System.Linq;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual.FadeScreen;
using UnityEngine;
using Xunit;

public class EduUtilsTests
{
    [Fact]
    public void RandomizerPicksEachFreeNumberOnceThenStartsAgain()
    {
        // The range 3 to 6 with 5 blocked leaves exactly three numbers to pick.
        Randomizer randomizer = new Randomizer(3, 6);
        randomizer.randomRule.addBlock(5);
        List<int> picks = new List<int>();
        for (int i = 0; i < 3; i++)
        {
            picks.Add(randomizer.getRandom());
            Assert.Equal(picks.Last(), randomizer.randomRule.getLastBlock());
        }
        Assert.Equal(new[] { 3, 4, 6 }, picks.OrderBy(p => p));
        Assert.False(randomizer.randomRule.hasNumbersLeft());
        // Even with no numbers left, getRandom(false) still returns a value in range, and free
        // numbers are available again afterwards.
        Assert.InRange(randomizer.getRandom(false), 3, 6);
        Assert.True(randomizer.randomRule.hasNumbersLeft());
        // Four different values in four draws shows that all of 3 to 6, including 5, can be picked
        // again.
        Assert.Equal(4, Enumerable.Range(0, 4).Select(i => randomizer.getRandom()).Distinct().Count());
    }

    [Fact]
    public void ProcessorClicksOnlyWherePressedAndTracksThePointerWhenCapturing()
    {
        Host.Load("test");
        List<string> events = new List<string>();
        GameObject a = Host.Sprite("a", null, 0, 0, true);
        GameObject b = Host.Make("b", null, 3, 0);
        Host.Sprite("b frame", b.transform, 0, 0, true);
        foreach (GameObject g in new[] { a, b })
        {
            g.AddComponent<MouseEventSystem>().MouseEvent += (target, type) => events.Add(target.name + " " + type);
        }
        Player.Frame();
        Host.Click(a);
        // Pressing on a and releasing over b gives a MOUSE_DOWN on a and UP on b, with no CLICK.
        Player.Mouse(a.transform.position, true);
        Player.Frame();
        Player.Mouse(b.transform.position, false);
        Player.Frame();
        Assert.Equal(new[] { "a MOUSE_DOWN", "a UP", "a CLICK", "a MOUSE_DOWN", "b UP" }, events);

        events.Clear();
        // With capture on, the pointer still over b gives ENTER and OVER; moving to a exits b and
        // enters a, and moving to (9, 9) exits a.
        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
        Player.Frame();
        Player.Frame();
        Player.Mouse(a.transform.position, false);
        Player.Frame();
        Player.Mouse(new Vector3(9, 9), false);
        Player.Frame();
        Assert.Equal(new[] { "b ENTER", "b OVER", "b EXIT", "a ENTER", "a EXIT" }, events);
    }

    [Fact]
    public void FadeScreenCoversThenUncovers()
    {
        Host.Load("test");
        FadeScreen screen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        List<FadeState> states = new List<FadeState>();
        screen.FadeEvent += (target, state) => states.Add(state);
        screen.FadeInOut(0.2f, 0.3f);
        Host.Wait(0.4f);
        // After 0.4 seconds only the cover has finished; the uncover is reported by 0.8 seconds.
        Assert.Equal(new[] { FadeState.VISIBLE }, states);
        Host.Wait(0.4f);
        Assert.Equal(new[] { FadeState.VISIBLE, FadeState.INVISIBLE }, states);
    }

    [Fact]
    public void HeldClipStillPlaysAfterStopAllAndCleanUp()
    {
        Host.Load("test");
        // Reset runs before getInstance so the manager starts without sounds from earlier tests.
        SoundManager.reset();
        SoundManager manager = SoundManager.getInstance();
        SoundClip good = manager.addSound(Host.Clip("good"), "SFX");
        SoundClip voice = manager.addSound(Host.Clip("voice"), "VOICE");
        manager.Play(voice);
        Assert.True(manager.IsPlaying(voice));
        manager.StopAll();
        manager.CleanUp();
        // good was added to the manager before StopAll and CleanUp, yet it can still play, and it
        // stops on its own within 0.6 seconds.
        good.Play();
        Player.Frame();
        Assert.Equal(new[] { "good" }, Host.Playing());
        Host.Wait(0.6f);
        Assert.Empty(Host.Playing());
    }

    [Fact]
    public void LifeHUDHidesOneLifeEachTime()
    {
        Host.Load("test");
        LifeHUD hud = Host.Lives(3);
        // decreaseLifes returns the lives left after each call and stays at 0 once they run out.
        Assert.Equal(new[] { 2, 1, 0, 0 }, Enumerable.Range(0, 4).Select(i => hud.decreaseLifes()));
        Assert.Equal(0, Host.LivesLeft(hud));
    }
}
