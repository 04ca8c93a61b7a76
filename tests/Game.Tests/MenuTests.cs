/*
 * Menu and navigation tests. They build the interface scene, press chapter, intro and close
 * buttons, and check the next scene and the movie set in MovieConfig.current.
 * MainInterface.ownsGame is a static flag, so tests that set it put it back to false in finally.
 */
using EduUtils.Interface;
using EduUtils.Interface.Navigation;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static void Menu()
    {
        Host.Load("Interface");
        Program.BuildInterface();
        Player.Frame();
    }

    /// <summary>
    /// Adds a Button and FendeTo_CapButton, runs one frame, then sends a click straight to the
    /// button and returns it so the caller can read interactable.
    /// </summary>
    static Button Intro()
    {
        GameObject intro = Host.Make("intro");
        Button button = intro.AddComponent<Button>();
        intro.AddComponent<FendeTo_CapButton>();
        Player.Frame();
        button.OnPointerClick(new PointerEventData());
        return button;
    }

    [Fact]
    public void FreeChapterPlaysItsIntroThenOpensTheGame()
    {
        Menu();
        Host.Click(GameObject.Find("cap1game2"));
        Assert.True(Host.Run(() => Host.Scene == "VideoPlayer", 1));
        MovieConfig movie = MovieConfig.current;
        // The free chapter plays its intro, goes on to the game, and returns to Interface.
        Assert.Equal(("c1i2.mp4", "cap1game2", "Interface"), (movie.movie, movie.nextScene, movie.returnScene));
    }

    [Fact]
    public void LockedChapterIsGreyAndShowsTheBuyBoxUntilTheGameIsOwned()
    {
        // The locked path depends on ownsGame starting false.
        Assert.False(MainInterface.ownsGame);
        Menu();
        GameObject locked = GameObject.Find("cap1game3");
        Assert.NotNull(locked.GetComponent<EDUGrayscale>());
        Host.Click(locked);
        Host.Wait(0.5f);
        Assert.True(Object.FindObjectOfType<MainInterface>().buyBox.activeSelf);
        Assert.Equal("Interface", Host.Scene);
        // Rebuilding the menu after setting ownsGame removes the grey effect, so the same button
        // now opens its intro.
        try
        {
            MainInterface.ownsGame = true;
            Menu();
            Assert.Null(GameObject.Find("cap1game3").GetComponent<EDUGrayscale>());
            Host.Click(GameObject.Find("cap1game3"));
            Assert.True(Host.Run(() => Host.Scene == "VideoPlayer", 1));
            Assert.Equal("c1i3.mp4", MovieConfig.current.movie);
        }
        finally
        {
            MainInterface.ownsGame = false;
        }
    }

    [Fact]
    public void IntroButtonPlaysTheIntroOnlyWhenTheGameIsOwned()
    {
        Menu();
        Assert.False(Intro().interactable);
        Host.Wait(0.5f);
        Assert.Equal("Interface", Host.Scene);
        try
        {
            MainInterface.ownsGame = true;
            Menu();
            Intro();
            Assert.True(Host.Run(() => Host.Scene == "VideoPlayer", 1));
            Assert.Equal(("intro.mp4", "Interface"), (MovieConfig.current.movie, MovieConfig.current.nextScene));
        }
        finally
        {
            MainInterface.ownsGame = false;
        }
    }

    [Fact]
    public void DieSetsUpTheOutroOnce()
    {
        Host.Load("cap2game3");
        FendeTo_MainGameScript game = Host.Make("game").AddComponent<FendeTo_MainGameScript>();
        // Calls die twice, yet the movie config checked below is from the first call, with
        // argument 0.
        game.die(0);
        game.die(1);
        MovieConfig movie = MovieConfig.current;
        Assert.Equal(("c2o3b.mp4", "Interface", "cap2game3"), (movie.movie, movie.nextScene, movie.returnScene));
        Assert.True(Host.Run(() => Host.Scene == "VideoPlayer", 1));
    }

    [Fact]
    public void CloseButtonReturnsToTheMenuUnlessLoading()
    {
        Host.Load("cap1game5");
        GameObject close = Host.Sprite("close", null, 0, 0, true);
        close.AddComponent<FendeTo_GameCloseButton>();
        Player.Frame();
        Player.Mouse(close.transform.position, true);
        Player.Frame();
        // A level load starting between press and release means the release does not leave
        // cap1game5.
        Navigator.getInstance().LoadLevel("cap1game5");
        Player.Mouse(close.transform.position, false);
        Player.Frame();
        Assert.Equal("cap1game5", Host.Scene);

        Host.Sprite("close", null, 0, 0, true).AddComponent<FendeTo_GameCloseButton>();
        Player.Frame();
        // Clicks at the first button's position, where the new close button also sits, and expects
        // a return to Interface.
        Host.Click(close.transform.position);
        Assert.Equal("Interface", Host.Scene);
    }
}
