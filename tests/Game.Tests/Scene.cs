using System.Linq;
using EduUtils.Interface.Navigation;
using UnityEngine;
using Xunit;

/// <summary>What the tests add to the host: a game's object with the fields that every game has.</summary>
static class Scene
{
    /// <summary>
    /// Seed 1 unless a test needs a particular run.
    /// </summary>
    public static T Game<T>(string scene, int seed = 1) where T : Component
    {
        Host.Load(scene, seed);
        T game = Host.Make(typeof(T).Name).AddComponent<T>();
        set(game, "lifeHUD", Host.Lives(3));
        set(game, "_goodFXClip", Host.Clip("good"));
        set(game, "_badFXClip", Host.Clip("bad"));
        set(game, "goodEffect", Host.Effect());
        set(game, "_goodEffect", game.GetType().GetField("goodEffect") == null ? Host.Effect() : null);
        return game;
    }

    static void set(object target, string field, object value) => target.GetType().GetField(field)?.SetValue(target, value);

    /// <summary>
    /// Centred on x 0. Five points at spacing 3 sit at -6, -3, 0, 3 and 6.
    /// </summary>
    public static Transform[] Points(int count, float y, float spacing = 3) =>
        Enumerable.Range(0, count).Select(i => Host.Make("point" + i, null, (i - (count - 1) / 2f) * spacing, y).transform).ToArray();

    /// <summary>The game has ended in the VideoPlayer with this outro.</summary>
    public static void Ended(string movie, bool realTime = false)
    {
        Assert.True(Host.Run(() => Host.Scene == "VideoPlayer", 30, realTime));
        Assert.Equal(movie, MovieConfig.current.movie);
    }
}
