// The start: does the host's part and no more. It builds the menu (Interface) and the cap1game2 scene when they load,
// stands in for the movie player (VideoPlayer), and drives the pointer like a child, printing what happens.
using System;
using System.Linq;
using EduUtils.Interface;
using EduUtils.Interface.Navigation;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        // The handler runs on every load, including loads started by navigation, so each menu or
        // worm scene is built afresh. The movie player scene is not built: it hands over at once
        // to the current movie's next scene.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine("== scene " + scene.name);
            if (scene.name == "Interface") BuildInterface();
            if (scene.name == "cap1game2") BuildWorm();
            if (scene.name == "VideoPlayer")
            {
                Console.WriteLine("   the movie player plays " + MovieConfig.current);
                Navigator.getInstance().LoadLevel(MovieConfig.current.nextScene);
            }
        };
        SceneManager.LoadScene("Interface");
        // Runs frames for 0.2 seconds of game time, so the menu's scripts get frames before the
        // first click.
        Host.Wait(0.2f);

        Console.WriteLine("child clicks cap1game3 (locked)");
        Host.Click(GameObject.Find("cap1game3"));
        Host.Wait(0.2f);
        Console.WriteLine("   buy box shown: " + GameObject.Find("buyBox").activeSelf + ", scene: " + Host.Scene);

        Console.WriteLine("child clicks cap1game2");
        Host.Click(GameObject.Find("cap1game2"));
        // Run returns once the scene has switched or after 60 seconds of game time, whichever
        // comes first.
        Host.Run(() => Host.Scene == "cap1game2");
        PlayWorm(UnityEngine.Object.FindObjectOfType<ColorizeWorm>(), true);
        Host.Run(() => Host.Scene == "Interface");
        Console.WriteLine("back in " + Host.Scene);
    }

    public static void BuildInterface()
    {
        MainInterface menu = Host.Make("MainInterface").AddComponent<MainInterface>();
        menu.buyBox = Host.Sprite("buyBox", null, 0, 5);
        menu.buyBox.SetActive(false);
        // The object names double as the names Main finds with GameObject.Find.
        Host.Sprite("cap1game2", null, -3, 0, true).AddComponent<FendeTo_CapButton>();
        Host.Sprite("cap1game3", null, 3, 0, true).AddComponent<FendeTo_CapButton>();
    }

    public static ColorizeWorm BuildWorm()
    {
        string[] colours = { "red", "green", "blue" };
        ColorizeWorm game = Host.Make("ColorizeWorm").AddComponent<ColorizeWorm>();
        game.lifeHUD = Host.Lives(3);
        game._goodFXClip = Host.Clip("good");
        game._badFXClip = Host.Clip("bad");
        game.goodEffect = Host.Effect();
        game.paper = Host.Make("paper", null, 0, 8).transform;
        // Frames "1" to "3" sit at indexes 0 to 2, so PlayWorm reads the asked number as the index
        // plus 1.
        game.number = Host.Sequence<ObjectSequence>("number", game.paper, 0, 0, "1", "2", "3");
        game.color = Host.Sequence<ObjectSequence>("color", game.paper, 2, 0, colours);
        game.pensulaPrefab = Host.Prefab(Host.Sequence<ObjectSequence>("pencil", null, 0, 0, colours));
        game.pensulaOriginalPosition = Host.Make("pencilHome", null, 8, -4).transform;
        game.okButton = Host.Sprite("ok", null, 6, -3, true);
        game.okButtonRenderer = game.okButton.GetComponent<SpriteRenderer>();
        // Six circles 2 units apart, from x = -6 (i = 0) to x = 4 (i = 5). Frame 0 is "empty" and
        // the colours follow it.
        game.wormCircles = Enumerable.Range(0, 6)
            .Select(i => Host.Sequence<ObjectSequence>("circle" + i, null, -6 + 2 * i, 0, "empty", "red", "green", "blue")).ToArray();
        return game;
    }

    /// <summary>A child reads the number on the paper, colours that many circles and presses OK; once a wrong count.</summary>
    public static void PlayWorm(ColorizeWorm game, bool oneWrong)
    {
        // Each round waits until the paper has come down below y 4.2 (it starts at 8) or the scene
        // has left cap1game2. A round is played only if the wait succeeded and the scene is still
        // the game; a timeout or a scene change ends the loop.
        while (Host.Run(() => Host.Scene != "cap1game2" || game.paper.position.y < 4.2f) && Host.Scene == "cap1game2")
        {
            int asked = (int)game.number.CurrentChildIndex + 1;
            // A wrong count is one less than asked, except that asking 1 gives 2, since colouring
            // 0 would mean no clicks. With asked = 3 and oneWrong set, 2 circles are coloured.
            int colouring = oneWrong ? (asked == 1 ? 2 : asked - 1) : asked;
            // The empty circles are snapshotted with ToList before clicking, so colouring one does
            // not change which are picked. If fewer are empty than needed, all the empty ones are
            // coloured.
            foreach (ObjectSequence circle in game.wormCircles.Where(c => c.CurrentChildIndex == 0).Take(colouring).ToList())
            {
                Host.Click(circle.gameObject);
                // Waits for the clicked circle to leave frame 0 before the next click.
                Host.Run(() => circle.CurrentChildIndex != 0);
            }
            Host.Click(game.okButton);
            Console.WriteLine($"   asked {asked}, coloured {colouring}, OK: lifes left {Host.LivesLeft(game.lifeHUD)}");
            // Only after a right count does it wait for the paper to rise above 4.2. After the
            // wrong count the next round's wait starts at once.
            if (!oneWrong) Host.Run(() => Host.Scene != "cap1game2" || game.paper.position.y > 4.2f);
            // Only the first round can be the wrong one.
            oneWrong = false;
        }
    }
}
