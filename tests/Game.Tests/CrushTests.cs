/*
 * Plays the match-three game on a 4×4 board with three normal candy types and one egg type. Grid
 * builds a visible grid and an invisible one above it, and At reads a cell's candy, giving null
 * off the board. Settled waits until every cell holds one resting candy. Lines predicts from the
 * board alone whether a swap makes a line. The test first makes a swap with no line and checks
 * that the candy stays in its cell. It then makes only swaps that form a line and checks that the
 * candy leaves, until the scene ends.
 */
using System.Linq;
using EduUtils.GameUtil;
using EduUtils.mijUtil;
using EduUtils.Visual;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class CrushTests
{
    /// <summary>
    /// An egg candy is special and neither matchable nor movable; a normal candy is the reverse.
    /// </summary>
    static AiurelCrushElement Candy(int type, bool egg = false)
    {
        AiurelCrushElement candy = Host.Sprite("candy" + type).AddComponent<AiurelCrushElement>();
        candy.type = type;
        candy.matchable = candy.movable = !egg;
        candy.special = egg;
        candy.explosionEvent = Host.Make("explosion", candy.transform).AddComponent<ExplosionEvent>();
        return Host.Prefab(candy);
    }

    /// <summary>
    /// Cell (i, j) sits at x j, y top - i, so the invisible grid, with top 5, lies above the
    /// visible one.
    /// </summary>
    static GridRep Grid(string name, float top, bool cells)
    {
        GridRep grid = Host.Make(name).AddComponent<GridRep>();
        for (int i = 0; i < 4; i++)
        {
            Transform row = Host.Make("row" + i, grid.transform).transform;
            for (int j = 0; j < 4; j++)
            {
                if (cells) Host.Sprite("cell", row, j, top - i, true);
                else Host.Make("cell", row, j, top - i);
            }
        }
        return grid;
    }

    /// <summary>
    /// The bounds check lets callers probe neighbours two steps away without indexing off the
    /// board.
    /// </summary>
    static CrushCandyElement At(GridRep grid, int i, int j) =>
        i < 0 || j < 0 || i > 3 || j > 3 ? null : grid[i][j].GetComponentInChildren<CrushCandyElement>();

    // the board is full and has stopped moving for a few frames
    static bool Settled(GridRep grid) => Enumerable.Range(0, 10).All(f =>
    {
        Player.Frame();
        // The board must hold for all ten frames: each of the 16 cells has exactly one child, and
        // that child is a candy at its local origin at unit scale.
        return Enumerable.Range(0, 16).All(n => grid[n / 4][n % 4].transform.childCount == 1 && At(grid, n / 4, n % 4) is CrushCandyElement c
            && c.transform.localPosition.magnitude < 0.01f && c.transform.localScale == Vector3.one);
    });

    // would the candy from `from` make a line of three at `to`, with the candies on screen?
    static bool Lines(GridRep grid, GridPoint from, GridPoint to)
    {
        CrushCandyElement moved = At(grid, from.x, from.y);
        // Each pair gives two offsets from `to` along a row or column: two before, two after, or
        // one on each side. For to (1,1), pair (-1, 1) and direction (0, 1) check cells (1,0) and
        // (1,2). The `from` cell is skipped because its candy is the one moving.
        int[][] pairs = { new[] { -1, -2 }, new[] { 1, 2 }, new[] { -1, 1 } };
        return moved.matchable && pairs.Any(p => new[] { (1, 0), (0, 1) }.Any(d =>
            p.All(k => (to.x + k * d.Item1, to.y + k * d.Item2) is var (x, y) && (x, y) != (from.x, from.y)
                && At(grid, x, y) is CrushCandyElement c && c.matchable && c.type == moved.type)));
    }

    [Fact]
    public void SwapsThatMakeALineExplodeAndRefillUntilTheGameEnds()
    {
        // seed 2: without the mends to Explode and Update's order, "No moves!" ends it bad while a line pops
        Crush game = Scene.Game<Crush>("cap2game1", 2);
        game.goodFX = game.popFX = game.badFX = game.clickFX = Host.Clip("fx");
        game.grid = Grid("grid", 0, true);
        game.invisibleGrid = Grid("invisibleGrid", 5, false);
        game.normalCell = new Sprite();
        game.highlightCell = new Sprite();
        RandomCandyGenerator generator = Host.Make("generator").AddComponent<RandomCandyGenerator>();
        generator.candies = new CrushCandyElement[] { Candy(0), Candy(1), Candy(2), Candy(3, true) };
        game.generator = generator;
        game.specialAnimator = Host.Make("eggAnimator").AddComponent<EggAnimator>();
        game.specialTargetPositions = Scene.Points(4, 6);
        game.toBottomOutSpecialBeforeEnd = 4;
        game.scoreToWin = 9;
        game.progressBar = Host.Make("bar").AddComponent<ScalingBar>();

        bool refused = false, carried = false;
        int swapped = 0;
        while (Host.Run(() => Host.Scene != "cap2game1" || Settled(game.grid), 20) && Host.Scene == "cap2game1")
        {
            // the first candy clicked must be movable; the second may be an egg
            var (p, q) = Enumerable.Range(0, 64).Select(n => (p: new GridPoint(n / 16, n / 4 % 4), d: n % 4))
                .Select(s => (s.p, q: new GridPoint(s.p.x + (s.d == 0 ? 1 : s.d == 1 ? -1 : 0), s.p.y + (s.d == 2 ? 1 : s.d == 3 ? -1 : 0))))
                .First(s => At(game.grid, s.q.x, s.q.y) != null && At(game.grid, s.p.x, s.p.y).movable
                    && refused == (Lines(game.grid, s.p, s.q) || Lines(game.grid, s.q, s.p)));
            CrushCandyElement candy = At(game.grid, p.x, p.y);
            Host.Click(game.grid[p.x][p.y]);
            // The first click highlights p's cell and the second puts the normal sprite back.
            Assert.Same(game.highlightCell, game.grid[p.x][p.y].GetComponent<SpriteRenderer>().sprite);
            Host.Click(game.grid[q.x][q.y]);
            Assert.Same(game.normalCell, game.grid[p.x][p.y].GetComponent<SpriteRenderer>().sprite);
            Host.Wait(0.5f);
            // With refused false the candy must still sit in p's cell. With refused true it must
            // be gone or moved away.
            Assert.Equal(refused, candy == null || candy.transform.parent != game.grid[p.x][p.y].transform);
            swapped += refused ? 1 : 0;
            // Records whether any special egg was ever seen with no parent during play.
            carried |= Object.FindObjectsOfType<AiurelCrushElement>().Any(egg => egg.special && egg.transform.parent == null);
            refused = true;
        }
        Assert.True(swapped > 0);
        Assert.True(carried);
        Assert.Equal(1, game.progressBar.transform.localScale.x);
        Scene.Ended("c2o1g.mp4");
    }
}
