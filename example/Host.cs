// The host's part, shared by the start and the tests: what a Unity scene file would hold (objects, sprites, colliders,
// sequences, prefabs, clips) and a child's pointer and patience (clicks, frames).
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EduUtils.GameUtil;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    // the timers of Task.Delay need a free pool thread while the frame loop sleeps
    static Host() => ThreadPool.SetMinThreads(8, 8);

    public static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Empties the world and loads an empty scene of that name, for the test to fill.</summary>
    public static void Load(string scene, int seed = 1)
    {
        Player.Reset();
        UnityEngine.Random.InitState(seed);
        SceneManager.LoadScene(scene);
        Player.Frame();
    }

    public static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var made = new GameObject(name);
        made.transform.SetParent(parent, false);
        made.transform.localPosition = new Vector3(x, y);
        return made;
    }

    /// <summary>A sprite; a clickable one has a collider.</summary>
    public static GameObject Sprite(string name, Transform parent = null, float x = 0, float y = 0, bool clickable = false)
    {
        GameObject sprite = Make(name, parent, x, y);
        sprite.AddComponent<SpriteRenderer>();
        if (clickable) sprite.AddComponent<BoxCollider2D>();
        return sprite;
    }

    /// <summary>A clickable sequence whose frames are sprites named as given; it shows frame 0.</summary>
    public static T Sequence<T>(string name, Transform parent, float x, float y, params string[] frames) where T : ObjectSequence
    {
        GameObject root = Make(name, parent, x, y);
        root.AddComponent<BoxCollider2D>();
        return Frames<T>(root, frames);
    }

    /// <summary>Makes an object a sequence of new sprite frames named as given; it shows frame 0.</summary>
    public static T Frames<T>(GameObject root, params string[] frames) where T : ObjectSequence
    {
        T sequence = root.AddComponent<T>();
        sequence.children = frames.Select(f => Sprite(f, root.transform)).ToArray();
        sequence.setCurrentChildIndex(0);
        return sequence;
    }

    public static T Prefab<T>(T asset) where T : Component
    {
        Player.MakePrefab(asset.gameObject);
        return asset;
    }

    public static LifeHUD Lives(int lifes)
    {
        GameObject hud = Make("LifeHUD");
        for (int i = 0; i < lifes; i++) Sprite("life" + i, hud.transform, i, 0);
        return hud.AddComponent<LifeHUD>();
    }

    public static int LivesLeft(LifeHUD hud) => hud.GetComponentsInChildren<SpriteRenderer>().Length;

    public static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>The clips playing now, by name.</summary>
    public static string[] Playing() =>
        UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();

    public static ParticleSystemCleaner Effect()
    {
        GameObject effect = Make("goodEffect");
        effect.AddComponent<ParticleSystem>().duration = 0.2f;
        return Prefab(effect.AddComponent<ParticleSystemCleaner>());
    }

    public static void Click(GameObject target) => Click(target.transform.position);

    public static void Click(Vector3 position)
    {
        Player.Mouse(position, true);
        Player.Frame();
        Player.Mouse(position, false);
        Player.Frame();
    }

    /// <summary>Runs frames until the condition holds or the seconds have passed; realTime keeps pace with the clock,
    /// for games that await Task.Delay.</summary>
    public static bool Run(Func<bool> until, float seconds = 60, bool realTime = false)
    {
        var clock = Stopwatch.StartNew();
        for (float start = Time.time; !until() && Time.time < start + seconds;)
        {
            Player.Frame();
            if (realTime) Thread.Sleep(Math.Max(0, (int)((Time.time - start) * 1000 - clock.ElapsedMilliseconds)));
        }
        return until();
    }

    public static void Wait(float seconds, bool realTime = false) => Run(() => false, seconds, realTime);
}
