/*
 * Plays each chapter-three minigame through a whole session. Each test builds the objects the game
 * component reads, then loops over rounds, working out the right answer from the game's visible
 * state. Most tests also click one wrong choice in their first round and check that two lives are
 * left, so both the penalty path and the winning path run. Loops check the scene name, because the
 * game leaves its scene when it is over. Each test ends by passing the expected clip name to
 * Scene.Ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EduUtils;
using EduUtils.Visual;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class Chapter3GameTests
{
    /// <summary>
    /// Lays out six stones and six signs in rows, with a turtle on the left and an end point on the
    /// right, and passes chanceForGoodSign through unchanged. One Player.Frame runs before the game
    /// is handed back, so the caller acts on a game that has already had a frame.
    /// </summary>
    static TurtleStoneJump Turtle(float chanceForGoodSign)
    {
        TurtleStoneJump game = Scene.Game<TurtleStoneJump>("cap3game1");
        game.turtle = Host.Sequence<ObjectSequence>("turtle", null, -8, -2, "happy", "jumping", "sad");
        game.stones = Scene.Points(6, -2, 2).Select(t => Host.Sequence<ObjectSequence>("stone", t, 0, 0, "grey", "brown", "green")).ToArray();
        game.signs = Scene.Points(6, 1, 2).Select(t => Host.Sequence<ObjectSequence>("sign", t, 0, 0, "all colours", "red", "green", "blue")).ToArray();
        game.endPoint = Host.Make("endPoint", null, 9, -2).transform;
        game.chanceForGoodSign = chanceForGoodSign;
        Player.Frame();
        return game;
    }

    [Fact]
    public void TurtleJumpsAlongTheSignsShowingAllColours()
    {
        TurtleStoneJump game = Turtle(0.4f);
        bool wrong = false;
        // A pass runs only while Host.Run returns true and the scene is still cap3game1. The wait
        // ends early if the first sign is active or the scene has changed.
        while (Host.Run(() => Host.Scene != "cap3game1" || game.signs[0].gameObject.activeSelf, 20) && Host.Scene == "cap3game1")
        {
            // Child 0 of each sign is "all colours", so the true group holds the right signs and
            // the false group the wrong ones; inactive signs are left out of both.
            ILookup<bool, ObjectSequence> signs = game.signs.Where(s => s.gameObject.activeSelf).ToLookup(s => s.CurrentChildIndex == 0);
            // Only one wrong click is made, the first time a wrong sign is on screen, so the lives
            // check always expects exactly 2.
            if (!wrong && signs[false].Any())
            {
                Host.Click(signs[false].First().gameObject);
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            foreach (ObjectSequence sign in signs[true]) Host.Click(sign.gameObject);
        }
        // Fails a run in which no wrong sign ever appeared, since the penalty path would then be
        // untested.
        Assert.True(wrong);
        Scene.Ended("c3o1g.mp4");
    }

    [Fact]
    public void TurtleGameIsLostWhenTheLivesRunOut()
    {
        TurtleStoneJump game = Turtle(0);
        // Clicks three signs that do not show "all colours", so three wrong answers are given
        // before the ending is checked.
        foreach (ObjectSequence sign in game.signs.Where(s => s.CurrentChildIndex != 0).Take(3)) Host.Click(sign.gameObject);
        Scene.Ended("c3o1b.mp4");
    }

    [Fact]
    public void BugMovesAsManyLeavesAsTheDieShowsUntilTheFlower()
    {
        DontBeAngryBug game = Scene.Game<DontBeAngryBug>("cap3game2");
        game.cube = Host.Make("cube", null, 0, 4).transform;
        game.cubeCollider = game.cube.gameObject;
        // Ten leaves in a row, spaced 1.5 apart; each gets a collider so Host.Click has something
        // to hit.
        game.leaves = Scene.Points(10, 0, 1.5f).Select(t => t.gameObject).ToArray();
        Array.ForEach(game.leaves, leaf => leaf.AddComponent<BoxCollider2D>());
        game.leaves[3].name = "trambulina";
        Host.Sprite("spring", game.leaves[3].transform).SetActive(false);
        // Leaf 3 gets positionChange 2 and leaf 6 gets -2, and changeDirection is true only for
        // the negative one.
        foreach (var (leaf, change) in new[] { (game.leaves[3], 2), (game.leaves[6], -2) })
        {
            LeafController special = leaf.AddComponent<LeafController>();
            special.arrow = Host.Sprite("arrow", leaf.transform);
            special.arrow.SetActive(false);
            special.positionChange = change;
            special.changeDirection = change < 0;
        }
        game.specialLeaves = new List<GameObject> { game.leaves[3], game.leaves[6] };
        game.playerBug = Host.Make("playerBug", null, -9, -1).transform;
        game.enemyBug = Host.Make("enemyBug", null, -9, 1).transform;
        game.endFlower = Host.Make("flower", null, 9, 0).transform;

        // Reads the die from the cube's rotation: (90, 0, 0) gives 1, zero rotation gives 2, and
        // any other angle gives 0. nextRoll waits for 0 and then for a non-zero face, which spans
        // one whole roll.
        Func<int> face = () => game.cube.localRotation.eulerAngles == new Vector3(90, 0, 0) ? 1 : game.cube.localRotation.eulerAngles == Vector3.zero ? 2 : 0;
        Action nextRoll = () =>
        {
            Host.Run(() => Host.Scene != "cap3game2" || face() == 0, 20);
            Host.Run(() => Host.Scene != "cap3game2" || face() != 0, 20);
        };
        bool wrong = false;
        // After the first roll, each pass waits through two rolls before reading the face again.
        for (nextRoll(); Host.Scene == "cap3game2"; nextRoll(), nextRoll())
        {
            // Finds the leaf within 0.7 units of the player bug. For example, on leaf 2 with face
            // 2, the target is leaf 4.
            int on = Array.FindIndex(game.leaves, leaf => Vector3.Distance(leaf.transform.position, game.playerBug.position) < 0.7f);
            int target = on + face();
            if (!wrong)
            {
                // The wrong leaf is the one after the target, or the one before it when the target
                // is the last leaf, so the index stays inside the array.
                Host.Click(game.leaves[target + 1 < game.leaves.Length ? target + 1 : target - 1]);
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            Host.Click(game.leaves[target]);
        }
        Scene.Ended("c3o2g.mp4");
    }

    [Fact]
    public void FlowersArePutInEachVaseUntilThreeShow()
    {
        FlowersDisplay game = Scene.Game<FlowersDisplay>("cap3game3");
        string[] flowers = { "rose", "tulip", "daisy", "lily", "iris" };
        game.vases = Scene.Points(4, 2).Select(t => Host.Sequence<ObjectSequence>("vase", t, 0, 0, "tall", "round", "square", "small")).ToArray();
        // Each vase holds one hidden sprite per flower name, grouped into a
        // MultiDimensionalGameObjectArray that is matched to the vase by index.
        game.flowersInVases = game.vases.Select(v => new MultiDimensionalGameObjectArray { elements = flowers.Select(f => Host.Sprite(f, v.transform)).ToArray() }).ToArray();
        Array.ForEach(game.flowersInVases, v => Array.ForEach(v.elements, f => f.SetActive(false)));
        // Five circles, each cycling through the same five flower names.
        game.flowerCircles = Scene.Points(5, -3, 2).Select(t => Host.Sequence<ObjectSequence>("circle", t, 0, 0, flowers)).ToArray();

        bool wrong = false;
        Player.Frame();
        while (Host.Scene == "cap3game3")
        {
            // Only the last active vase is filled at any time.
            MultiDimensionalGameObjectArray vase = game.flowersInVases[Array.FindLastIndex(game.vases, v => v.gameObject.activeSelf)];
            // A circle is "shown" when its current flower is already active in that vase. Clicking
            // one of those is the wrong move; a circle with a flower the vase lacks is the right
            // move.
            ILookup<bool, ObjectSequence> shown = game.flowerCircles.ToLookup(c => vase.elements.Any(f => f.activeSelf && f.name == c.CurrentChild.name));
            if (!wrong && shown[true].Any())
            {
                Host.Click(shown[true].First().gameObject);
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            // First throws, failing the test, if every circle's flower is already in the vase.
            Host.Click(shown[false].First().gameObject);
            Host.Wait(0.3f);
        }
        Assert.True(wrong);
        Scene.Ended("c3o3g.mp4");
    }

    [Fact]
    public void AnimalsAreCountedWithTheNumberShape()
    {
        CountSameTypeAnimal game = Scene.Game<CountSameTypeAnimal>("cap3game4");
        game.toAsk = 3;
        game._spawnPositions = Scene.Points(3, 1);
        // Answer sprites named "1", "2" and "3" sit at x 12, at heights 2, 0 and -2.
        game._answerShapes = new[] { "1", "2", "3" }.Select((number, i) => Host.Sprite(number, null, 12, 2 - 2 * i, true)).ToArray();
        game._animalPrefab = Host.Prefab(Host.Sequence<ObjectSequence>("animal", null, 0, 0, "cat", "dog", "cow", "pig"));
        game._grayScaleMaterial = new Material("grey");

        // Spawned animals carry the "(Clone)" suffix that Unity gives instantiated copies, so the
        // prefab itself is not counted.
        Func<ObjectSequence[]> animals = () => Object.FindObjectsOfType<ObjectSequence>().Where(o => o.name == "animal(Clone)").ToArray();
        bool wrong = false;
        // A round starts once animals exist and every answer shape has moved left of x 9.01, away
        // from its start at 12.
        while (Host.Run(() => Host.Scene != "cap3game4" || (animals().Any() && game._answerShapes.All(s => s.transform.position.x < 9.01f)), 10)
            && Host.Scene == "cap3game4")
        {
            // The right shape is the one named after the number of animals on screen; with two
            // animals it is "2".
            ILookup<bool, GameObject> shapes = game._answerShapes.ToLookup(s => s.name == animals().Length.ToString());
            if (!wrong)
            {
                Host.Click(shapes[false].First());
                // A wrongly clicked shape is expected to switch its renderer to the grey material.
                Assert.Same(game._grayScaleMaterial, shapes[false].First().GetComponent<SpriteRenderer>().material);
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            Host.Click(shapes[true].Single());
            // Waits for all animals to go before the next round is read.
            Host.Run(() => Host.Scene != "cap3game4" || !animals().Any(), 10);
        }
        Scene.Ended("c3o4g.mp4");
    }

    [Fact]
    public void TheAnimalUnderTheQuestionMarkIsFoundUntilTheAnimalsRunOut()
    {
        WarmAreaAnimalsGame game = Scene.Game<WarmAreaAnimalsGame>("cap3game5");
        string[] kinds = { "camel", "lion", "zebra", "parrot", "monkey", "snake" };
        game._spawnPositions = Scene.Points(5, 1);
        game._questionMark = Host.Sprite("questionMark");
        game._questionMark.SetActive(false);
        game._animalSequencePrefab = Host.Prefab(Host.Sequence<ObjectSequence>("animal", null, 0, 0, kinds));
        game._answerShapes = Scene.Points(3, -8, 4).Select(t => Host.Sequence<WarmArea_ClickableShape>("answer", t, 0, 0, kinds)).ToArray();
        Material grey = new Material("grey");
        Array.ForEach(game._answerShapes, s => s._grayScaleMaterial = grey);

        bool wrong = false;
        ObjectSequence[] shown = null;
        // The predicate assigns shown each time it runs, so after the wait shown holds the animal
        // list from the check that passed. The round needs the question mark up, at least three
        // animals, and every answer shape active at y -3.25.
        while (Host.Run(() => Host.Scene != "cap3game5" || (game._questionMark.activeSelf
            && (shown = Object.FindObjectsOfType<ObjectSequence>().Where(o => o.name == "animal(Clone)").ToArray()).Length >= 3
            && game._answerShapes.All(s => s.gameObject.activeSelf && Math.Abs(s.transform.position.y + 3.25f) < 1e-4f)), 10, true)
            && Host.Scene == "cap3game5")
        {
            Host.Wait(0.3f, true);
            // The right answer shows the same kind as the second-to-last animal in shown; with
            // five animals that is index 3.
            ILookup<bool, WarmArea_ClickableShape> answers = game._answerShapes.ToLookup(s => s.CurrentChildIndex == shown[shown.Length - 2].CurrentChildIndex);
            if (!wrong)
            {
                Host.Click(answers[false].First().gameObject);
                Assert.Same(grey, answers[false].First().CurrentChild.GetComponent<SpriteRenderer>().material);
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            Host.Click(answers[true].Single().gameObject);
            // Unity's == null is true once an object is destroyed, so this waits until the first
            // animal read has been removed.
            Host.Run(() => Host.Scene != "cap3game5" || shown[0] == null, 10, true);
        }
        Scene.Ended("c3o5g.mp4");
    }

    [Fact]
    public void FishShowingTheSpokenShapeAreColouredAndSwimAway()
    {
        FishGeometricShapeGame game = Scene.Game<FishGeometricShapeGame>("cap3game6");
        string[] shapes = { "circle", "square", "triangle" };
        game._clips = shapes.Select(s => Host.Clip(s, 3)).ToArray();
        game.relistenButton = Host.Sprite("relisten", null, 8, 4, true);
        Fish fish = Host.Sequence<Fish>("fish", null, 0, 0, "blue", "red", "yellow");
        // Each colour child of the fish gets its own sprite and its own shape sequence.
        foreach (GameObject kind in fish.children)
        {
            Host.Sprite("fish", kind.transform, 0, 0, true);
            Host.Sequence<ObjectSequence>("shapes", kind.transform, 0, 0, shapes);
        }
        game._fishPrefab = Host.Prefab(fish);
        game._fishColoredSprites = fish.children.Select(f => new Sprite()).ToArray();
        game._fishSpawnPositions = Scene.Points(5, 0);

        bool wrong = false;
        // Holds fish already handled, so each wait looks for five fish that have not been seen
        // yet.
        HashSet<Fish> seen = new HashSet<Fish>();
        while (Host.Run(() => Host.Scene != "cap3game6" || Object.FindObjectsOfType<Fish>().Count(f => !seen.Contains(f)) == 5, 20, true)
            && Host.Scene == "cap3game6")
        {
            Host.Wait(0.4f, true);
            // The spoken shape is taken from the first playing clip whose name is one of the
            // shapes.
            string spoken = Host.Playing().First(shapes.Contains);
            Fish[] swimming = Object.FindObjectsOfType<Fish>().Where(f => !seen.Contains(f)).ToArray();
            seen.UnionWith(swimming);
            // Right fish are those whose current shape child has the spoken name.
            ILookup<bool, Fish> right = swimming.ToLookup(f => f._shapeSequence.CurrentChild.name == spoken);
            if (!wrong)
            {
                Host.Click(right[false].First().GetCurrentFish());
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            foreach (Fish f in right[true]) Host.Click(f.GetCurrentFish());
        }
        Scene.Ended("c3o6g.mp4", true);
    }

    [Fact]
    public void SeaAnimalsOfTheSpokenKindAreFoundForThreeRounds()
    {
        MarineAnimalsGame game = Scene.Game<MarineAnimalsGame>("cap3game7", 52);
        string[] kinds = { "crab", "star", "shell", "urchin", "shark", "whale", "ray" };
        game._clips = kinds.Select(k => Host.Clip(k)).ToArray();
        game.relistenButton = Host.Sprite("relisten", null, 8, 4, true);
        // Two rows of four fish, joined into allFish with the top row first.
        game.topFish = Scene.Points(4, 2).Select(t => Host.Sequence<ObjectSequence>("fish", t, 0, 0, kinds)).ToArray();
        game.bottomFish = Scene.Points(4, -2).Select(t => Host.Sequence<ObjectSequence>("fish", t, 0, 0, kinds)).ToArray();
        game.allFish = game.topFish.Concat(game.bottomFish).ToArray();

        bool wrong = false;
        for (int round = 0; round < 3; round++)
        {
            Host.Wait(round == 0 ? 0.1f : 0.6f);
            // Single throws unless exactly one clip of a sea-animal kind is playing.
            string spoken = Host.Playing().Single(kinds.Contains);
            ILookup<bool, ObjectSequence> fish = game.allFish.Where(f => f.gameObject.activeSelf).ToLookup(f => f.CurrentChild.name == spoken);
            if (!wrong)
            {
                Host.Click(fish[false].First().gameObject);
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            foreach (ObjectSequence f in fish[true]) Host.Click(f.gameObject);
            // seed 52: without the mend, round 3 shows fillers of the asked kind
            Assert.DoesNotContain(fish[true], f => f.gameObject.activeSelf);
        }
        Scene.Ended("c3o7g.mp4");
    }

    [Fact]
    public void PenguinGoesToTheIglooThatPairsWithItUntilTheKindsRunOut()
    {
        ThePlayfulPinguin game = Scene.Game<ThePlayfulPinguin>("cap3game8");
        // Kinds pair up by index XOR 1: a0 with a1, and b0 with b1.
        string[] kinds = { "a0", "a1", "b0", "b1" };
        game._audioClips = kinds.Select(k => Host.Clip(k)).ToArray();
        game._grayScaleMaterial = new Material("grey");
        // Element 0 is the penguin at y 3; elements 1 to 3 are the igloos on the lower row.
        game._pinguinIgloo = new[] { Host.Sequence<ObjectSequence>("penguin", null, 0, 3, kinds) }
            .Concat(Scene.Points(3, -3, 4).Select(t => Host.Sequence<ObjectSequence>("igloo", t, 0, 0, kinds))).ToArray();
        game._listenButtons = game._pinguinIgloo.Select(p => Host.Sprite("listen", p.transform, 1, 1, true)).ToArray();

        bool wrong = false;
        // A round starts once every igloo is at y -3 and the second listen button has a horizontal
        // scale of 0.73.
        while (Host.Run(() => Host.Scene != "cap3game8" || (game._pinguinIgloo.Skip(1).All(i => Math.Abs(i.transform.position.y + 3) < 1e-4f)
            && Math.Abs(game._listenButtons[1].transform.localScale.x - 0.73f) < 1e-4f), 10, true) && Host.Scene == "cap3game8")
        {
            Host.Wait(0.6f, true);
            // The right igloo shows the penguin's index XOR 1. A penguin showing 2 (b0) needs the
            // igloo showing 3 (b1).
            ILookup<bool, ObjectSequence> igloos = game._pinguinIgloo.Skip(1).ToLookup(i => i.CurrentChildIndex == (game._pinguinIgloo[0].CurrentChildIndex ^ 1));
            if (!wrong)
            {
                Host.Click(igloos[false].First().gameObject);
                Assert.Same(game._grayScaleMaterial, igloos[false].First().CurrentChild.GetComponent<SpriteRenderer>().material);
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            Host.Click(igloos[true].Single().gameObject);
            // Waits until the penguin has risen above y 7.9 before the next round.
            Host.Run(() => Host.Scene != "cap3game8" || game._pinguinIgloo[0].transform.position.y > 7.9f, 10, true);
        }
        Scene.Ended("c3o8g.mp4", true);
    }
}
