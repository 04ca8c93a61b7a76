/*
 * Plays chapter 1 and 2 minigames the way a child would. Each test builds the scene's objects with
 * Host, hands them to the game's public fields, then loops: it reads the right answer from the
 * objects' current frames or names and clicks it. Most tests answer wrong once at the start, then
 * assert two lives remain after each later round, so right answers must cost nothing. Most loops
 * stop when the active scene changes or a wait times out, and each test ends with Scene.Ended and
 * that game's movie name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class Chapter1And2GameTests
{
    /// <summary>
    /// Gives every frame of the sequence its own nested sequence, so each kid frame has the given
    /// states; Host.Frames shows state 0 of each.
    /// </summary>
    static ObjectSequence Nested(ObjectSequence sequence, params string[] frames)
    {
        foreach (GameObject frame in sequence.children) Host.Frames<ObjectSequence>(frame, frames);
        return sequence;
    }

    [Fact]
    public void ChildrenGetTheKidOrTheSleighTheyMissForThreeRounds()
    {
        ChildrenWithSleighsGame game = Scene.Game<ChildrenWithSleighsGame>("cap2game2");
        string[] kids = { "kidA", "kidB", "kidC" };
        Children prefab = Host.Sequence<Children>("children", null, 0, 0, kids);
        Nested(prefab, "idle", "happy");
        prefab._sleigh = Host.Sprite("sleigh", prefab.transform);
        game._childrenPrefab = Host.Prefab(prefab);
        game._clickableChildrens = new[] { -6, -3 }.Select(x => Nested(Host.Sequence<ObjectSequence>("bubbleKid", null, x, -3, kids), "idle", "happy")).ToArray();
        game._sleighs = new[] { 3, 6 }.Select(x => Host.Sprite("bubbleSleigh", null, x, -3, true)).ToArray();
        game._childrenBubbleOveraly = Host.Make("kidsOverlay");
        game._sleighsBubbleOverlay = Host.Make("sleighsOverlay");
        game._childrenBubbleOveraly.SetActive(false);
        game._sleighsBubbleOverlay.SetActive(false);

        // A Children object still waits while its kid or its sleigh is hidden; each round serves
        // the first one found.
        Func<IEnumerable<Children>> waiting = () => Object.FindObjectsOfType<Children>().Where(c => !(c.ChildSequence.gameObject.activeSelf && c._sleigh.activeSelf));
        bool wrong = false;
        // Real-time frames keep pace with the clock, which Host.Run needs for games that await
        // Task.Delay. Run also returns true when the scene changes, so the scene check ends the
        // loop there; ten seconds with no waiting child ends it too.
        while (Host.Run(() => Host.Scene != "cap2game2" || waiting().Any(), 10, true) && Host.Scene == "cap2game2")
        {
            Children child = waiting().First();
            bool needsKid = !child.ChildSequence.gameObject.activeSelf;
            Host.Click(child.gameObject);
            // While wrong is false the choice is inverted: a child missing its kid gets a sleigh
            // clicked, and one missing its sleigh gets a kid. Only the first round answers wrong.
            Host.Click(needsKid != wrong ? game._sleighs[0] : game._clickableChildrens[0].gameObject);
            // Only after the wrong answer, the test waits 1.2 s in real time before the next
            // round.
            if (!wrong) Host.Wait(1.2f, true);
            Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
            wrong = true;
        }
        Scene.Ended("c2o2g.mp4");
    }

    [Fact]
    public void PolarIntrudersAreStampedAndChecked()
    {
        ThePolarIntruderGame game = Scene.Game<ThePolarIntruderGame>("cap2game3");
        ClickableAnimal animal = Host.Sequence<ClickableAnimal>("animal", null, 0, 0, "polar", "intruder");
        Host.Frames<ObjectSequence>(animal.children[0], "owl", "bear", "seal", "fox");
        Host.Frames<ObjectSequence>(animal.children[1], "camel", "lion", "parrot", "monkey", "zebra", "snake");
        // The true argument includes inactive frames, so whichever frame is later shown already
        // has a collider for the click to hit.
        foreach (SpriteRenderer frame in animal.GetComponentsInChildren<SpriteRenderer>(true)) frame.gameObject.AddComponent<BoxCollider2D>();
        animal._stampPrefab = Host.Prefab(Host.Sprite("stamp").transform);
        game._animalPrefab = Host.Prefab(animal);
        game._spawnAnimalCount = 5; // one position for each animal
        game._spawnPositions = Scene.Points(5, 0);
        game._owlPosition = Host.Make("owlPosition", null, 0, 3).transform;
        game._checkButton = Host.Sprite("check", null, 0, -4, true);

        bool wrong = false;
        // Each round starts once all five animals have spawned.
        while (Host.Run(() => Host.Scene != "cap2game3" || Object.FindObjectsOfType<ClickableAnimal>().Length == 5, 10, true) && Host.Scene == "cap2game3")
        {
            List<ClickableAnimal> animals = Object.FindObjectsOfType<ClickableAnimal>().ToList();
            Host.Wait(1.2f, true);
            // The first round checks twice, first with the last animal stamped as well, then with
            // intruders only; later rounds check once.
            foreach (bool stampAPolar in wrong ? new[] { false } : new[] { true, false })
            {
                foreach (ClickableAnimal a in animals.Where(a => a._animalType == ClickableAnimal.AnimalType.INTRUDER || (stampAPolar && a == animals.Last())))
                {
                    Host.Click(a.AnimalSequence.CurrentChild);
                }
                Host.Click(game._checkButton);
            }
            wrong = true;
            Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
            // Destroyed objects compare equal to null in Unity, so this waits until the round's
            // animals are gone before the next five-animal wait.
            Host.Run(() => animals[0] == null, 10, true);
        }
        Scene.Ended("c2o3g.mp4");
    }

    [Fact]
    public void WormIsColouredAsManyCirclesAsAsked()
    {
        Host.Load("cap1game2");
        ColorizeWorm game = Program.BuildWorm();
        // Clicks start only after the paper has moved below y 4.2.
        Host.Run(() => game.paper.position.y < 4.2f);
        ObjectSequence circle = game.wormCircles[0];
        Host.Click(circle.gameObject);
        Host.Click(circle.gameObject); // a second click while the pencil flies sends no second pencil
        Assert.Single(Object.FindObjectsOfType<ObjectSequence>(), s => s.name.StartsWith("pencil"));
        // Waits until the circle shows a frame other than 0 before clicking it again.
        Host.Run(() => circle.CurrentChildIndex != 0);
        Host.Click(circle.gameObject);
        Program.PlayWorm(game, true);
        Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
        Scene.Ended("c1o2g.mp4");
    }

    [Fact]
    public void TheHouseWithTheHiddenNumberMovesUp()
    {
        FindHouse game = Scene.Game<FindHouse>("cap1game3");
        string[] numbers = { "1", "2", "3" };
        string[] houses = { "h0", "h1", "h2", "h3", "h4", "h5" };
        game.questionPanel = Host.Sprite("question", null, 0, 3);
        game.upHouses = Scene.Points(3, 3, 4).Select(t => t.gameObject).ToArray();
        game.downHouses = Scene.Points(3, -3, 4).Select(t => t.gameObject).ToArray();
        foreach (GameObject house in game.downHouses)
        {
            house.AddComponent<BoxCollider2D>();
            house.transform.localScale = Vector3.one * 0.6f;
        }
        Func<GameObject[], string, string[], ObjectSequence[]> sequences = (parents, name, frames) =>
            parents.Select(h => Host.Sequence<ObjectSequence>(name, h.transform, 0, 0, frames)).ToArray();
        game.upHouseNumbers = sequences(game.upHouses, "number", numbers);
        game.upHouseHouses = sequences(game.upHouses, "house", houses);
        game.downHouseNumbers = sequences(game.downHouses, "number", numbers);
        game.downHouseHouses = sequences(game.downHouses, "house", houses);
        game.downCircleRenderer = game.downHouses.Select(h => Host.Sprite("circle", h.transform).GetComponent<SpriteRenderer>()).ToArray();
        game.downPanels = game.downHouses.Select(h => Host.Sprite("panel", h.transform)).ToArray();

        bool wrong = false;
        Player.Frame();
        while (Host.Scene == "cap1game3")
        {
            // The hidden number is the one index of 0, 1 and 2 that no shown up house displays;
            // Single fails unless exactly one is missing. GetComponentInChildren finds the number
            // sequence because it was made before the house sequence.
            uint hidden = new uint[] { 0, 1, 2 }.Except(game.upHouses.Where(h => h.activeSelf).Select(h => h.GetComponentInChildren<ObjectSequence>().CurrentChildIndex)).Single();
            // Splits the down houses into those showing the hidden number and the rest.
            ILookup<bool, GameObject> right = game.downHouses.ToLookup(h => h.GetComponentInChildren<ObjectSequence>().CurrentChildIndex == hidden);
            if (!wrong)
            {
                // The same wrong house is clicked twice, yet the lives asserted afterwards match
                // the other tests, which answer wrong only once.
                Host.Click(right[false].First());
                Host.Click(right[false].First());
                Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                wrong = true;
            }
            // Single requires exactly one down house to show the hidden number.
            Host.Click(right[true].Single());
            Host.Wait(3);
        }
        Scene.Ended("c1o3g.mp4");
    }

    [Fact]
    public void TrashGoesInTheCanNamedOnIt()
    {
        CollectTrash game = Scene.Game<CollectTrash>("cap1game5");
        // Twenty frames: paper0 to paper6, plastic7 to plastic14 and glass15 to glass19. A can is
        // right when the frame name contains the can's name, so plastic9 matches only the plastic
        // can.
        string[] items = Enumerable.Range(0, 20).Select(i => (i < 7 ? "paper" : i < 15 ? "plastic" : "glass") + i).ToArray();
        game.trashSequences = Scene.Points(6, 2, 2).Select(t => Host.Sequence<ObjectSequence>("trash", t, 0, 0, items)).ToArray();
        game.trashCircles = game.trashSequences.Select(t => Host.Sprite("circle", t.transform.parent)).ToArray();
        Array.ForEach(game.trashCircles, c => c.SetActive(false));
        game.trashCans = new[] { "paper", "plastic", "glass" }.Select((name, i) => Host.Sprite(name, null, (i - 1) * 4, -3, true)).ToArray();

        bool wrong = false;
        while (Host.Run(() => Host.Scene != "cap1game5" || game.trashCircles.Any(c => c.activeSelf), 5) && Host.Scene == "cap1game5")
        {
            // The single active circle marks the item in play, and its sequence's current frame
            // names its kind.
            string item = game.trashSequences[Array.FindIndex(game.trashCircles, c => c.activeSelf)].CurrentChild.name;
            ILookup<bool, GameObject> right = game.trashCans.ToLookup(can => item.Contains(can.name));
            if (!wrong) Host.Click(right[false].First());
            // In the first round this follows the wrong click; in later rounds it confirms that
            // the previous right click cost no life.
            Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
            wrong = true;
            Host.Click(right[true].Single());
        }
        Scene.Ended("c1o5g.mp4");
    }

    [Fact]
    public void SadBubblesArePoppedUntilEnoughAreFound()
    {
        BubbleGame game = Scene.Game<BubbleGame>("cap2game4");
        // Nine frames, trist0 to trist3 and vesel4 to vesel8; the name prefix gives each bubble's
        // kind.
        Bubble bubble = Host.Sequence<Bubble>("bubble", null, 0, 0, Enumerable.Range(0, 9).Select(i => (i < 4 ? "trist" : "vesel") + i).ToArray());
        bubble.gameObject.AddComponent<SpriteRenderer>();
        bubble.gameObject.AddComponent<Rigidbody2D>();
        game._bubblePrefab = Host.Prefab(bubble);
        game._destinations = Scene.Points(3, 4);
        game._spawnPoint = Host.Make("spawnPoint", null, 0, -4).transform;
        game._toFound = 3;

        bool wrong = false;
        Bubble target = null;
        // A bubble counts as alone when no other bubble is within 1.5 units, so a click at its
        // position cannot land on a neighbour.
        Func<Bubble, bool> alone = b => Object.FindObjectsOfType<Bubble>().All(o => o == b || Vector3.Distance(o.transform.position, b.transform.position) > 1.5f);
        // The predicate assigns target as a side effect, and Run evaluates it once more before
        // returning, so target comes from that last check. With wrong false it picks a bubble
        // whose frame does not start with trist; afterwards it picks only trist bubbles.
        while (Host.Run(() => Host.Scene != "cap2game4"
            || (target = Object.FindObjectsOfType<Bubble>().FirstOrDefault(b => b.CurrentChild.name.StartsWith("trist") == wrong && alone(b))) != null, 10)
            && Host.Scene == "cap2game4")
        {
            Host.Click(target.gameObject);
            Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
            wrong = true;
            Host.Wait(1.6f);
            Assert.True(Object.FindObjectsOfType<Bubble>().Length <= 6); // pops during a spawn add no extra bubbles
        }
        Scene.Ended("c2o4g.mp4");
    }

    [Fact]
    public void BirdsArePairedUpAndDownForThreeRounds()
    {
        MatchBirds game = Scene.Game<MatchBirds>("cap2game5");
        game._clips = new AudioClip[0];
        Func<float, float, ObjectSequence> bird = (x, y) =>
        {
            ObjectSequence b = Host.Sequence<ObjectSequence>("bird", null, x, y, "robin", "owl", "duck", "crow", "swan");
            // Each bird frame carries a hidden border sprite.
            foreach (GameObject frame in b.children) Host.Sprite("border", frame.transform).SetActive(false);
            return b;
        };
        game.leftUpBirds = new[] { bird(-6, 3), bird(-4, 3) };
        game.rightUpBirds = new[] { bird(4, 3), bird(6, 3) };
        game.downBirds = Enumerable.Range(0, 4).Select(i => bird(-3 + 2 * i, -3)).ToArray();

        bool wrong = false;
        Player.Frame();
        for (int round = 0; round < 3; round++)
        {
            // Only the up birds currently shown are used, and the round pairs the first two.
            ObjectSequence[] shown = game.leftUpBirds.Concat(game.rightUpBirds).Where(b => b.gameObject.activeSelf).ToArray();
            for (int k = 0; k < 2; k++)
            {
                // Groups the down birds by whether they show the same frame index as the up bird;
                // Single later requires exactly one match.
                ILookup<bool, ObjectSequence> same = game.downBirds.ToLookup(d => d.CurrentChildIndex == shown[k].CurrentChildIndex);
                if (!wrong)
                {
                    Host.Click(shown[k].gameObject);
                    Host.Click(same[false].First().gameObject);
                    Assert.Equal(2, Host.LivesLeft(game.lifeHUD));
                    wrong = true;
                }
                // For k 0 the up bird is clicked first and then its match; for k 1 the match is
                // clicked first, so both click orders are played.
                Host.Click((k == 0 ? shown[k] : same[true].Single()).gameObject);
                Host.Click((k == 0 ? same[true].Single() : shown[k]).gameObject);
                Host.Wait(1.2f);
                Assert.Equal(0, same[true].Single().CurrentChild.GetComponent<SpriteRenderer>().sortingOrder); // the flown bird is no longer on top
            }
            // Waits for the next round to be laid out; the test plays exactly three rounds before
            // Scene.Ended.
            Host.Wait(3.2f);
        }
        Scene.Ended("c2o5g.mp4");
    }
}
