/*
 * Runs a match-three grid game. Candies spawn into a hidden grid, drop into the visible grid, are
 * swapped by clicking two neighbours, and explode in groups of three or more for score. Update is
 * the per-frame loop: it drops new candies, finds one match, scores it, lets candies fall into
 * empty cells, hands off specials that reach the bottom row, and refills once nothing moves.
 * Clicks, fall tweens and explosion callbacks coordinate through flags on each candy and through
 * the cell hierarchy, since a cell counts as occupied whenever it has a child. endGame stops the
 * loop and finishes by calling die with 1 or 0.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.mijUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections.Generic;
using UnityEngine;

public class Crush : FendeTo_MainGameScript
{
    public AudioClip goodFX;
    public AudioClip popFX;
    public AudioClip badFX;
    public AudioClip clickFX;

    public bool game_enabled = true;
    public GridRep grid;
    public GridRep invisibleGrid;
    public Sprite normalCell;
    public Sprite highlightCell;
    public CrushCandyElement _selectedCandy;

    public ICandyGenerator generator;
    /// <summary>
    /// Turns a distance into a tween duration, so longer falls take proportionally longer.
    /// </summary>
    public TimeCalculator timeCalc = new TimeCalculator(6.02f, 1);

    /// <summary>
    /// One slot per special that reaches the bottom, filled in arrival order by
    /// bottomedOutSpecials.
    /// </summary>
    public Transform[] specialTargetPositions;
    /// <summary>
    /// Number of bottomed-out specials after which endGame waits on the special animator.
    /// </summary>
    public int toBottomOutSpecialBeforeEnd = 4;
    public ISpecialElementAnimator specialAnimator;


    /// <summary>
    /// Every spawned candy that has not been removed yet. Update scans it twice per frame.
    /// </summary>
    private List<CrushCandyElement> candyElements = new List<CrushCandyElement>();

    public static Crush instance;

    [SerializeField]
    private int score;

    public int scoreToWin = 100;

    public ScalingBar progressBar;

    private int bottomedOutSpecials = 0;

    /// <summary>
    /// Set when the previous Update saw a falling candy. It delays the no-moves check by one frame
    /// after motion stops.
    /// </summary>
    public bool hasAnim = false;

    private SoundManager sManager;

    private SoundClip goodFXClip;

    private SoundClip popFXClip;

    private SoundClip badFXClip;

    private SoundClip clickFXClip;

    /// <summary>
    /// Swapping the selection calls UnSelected on the old candy and Selected on the new one.
    /// Assigning the same candy does nothing.
    /// </summary>
    public CrushCandyElement selectedCandy
    {
        get
        {
            return _selectedCandy;
        }
        set
        {
            if (value == _selectedCandy) return;
            if (_selectedCandy != null)
                _selectedCandy.UnSelected();
            _selectedCandy = value;
            if (value != null)
                _selectedCandy.Selected();
        }
    }

    /// <summary>
    /// Sounds are registered before any cell can be clicked. Every cell is hooked before the first
    /// fill.
    /// </summary>
    public void Start()
    {
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");
        popFXClip = sManager.addSound(popFX, "SFX");
        clickFXClip = sManager.addSound(clickFX, "SFX");

        instance = this;
        for (int i = grid.rows - 1; i >= 0; i--)
        {
            for (int j = grid.cols - 1; j >= 0; j--)
            {
                GameObject cell = grid[i][j];
                cell.AddComponent<MouseEventSystem>().MouseEvent += cellClick;
            }
        }
        // Initial fill: every cell of an empty board qualifies, so the whole grid spawns.
        fillEmptySpaces();
    }

    /// <summary>
    /// Only mouse-down while the game is enabled counts, and falling or blocking candies are
    /// ignored. A first click selects a movable candy, a second click on it deselects, a click on a
    /// neighbour tries a swap, and any other click clears the selection.
    /// </summary>
    private void cellClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_DOWN && game_enabled)
        {
            CrushCandyElement candy = target.GetComponentInChildren<CrushCandyElement>();
            if (candy != null && !candy.isFalling && !candy.isBlocking)
            {
                sManager.Play(clickFXClip);
                if (selectedCandy == null)
                {
                    if (candy.movable)
                    {
                        selectCell(target);
                        selectedCandy = candy;
                    }
                }
                else if (selectedCandy == candy)
                {
                    selectedCandy = null;
                    selectCell(null);
                }
                else
                {
                    if (grid.isNeighbor(candy.position, selectedCandy.position))
                    {
                        // Checks whether the selected candy would complete a line at the clicked
                        // candy's position. Each direction gathers up to two candies around that
                        // position and adds the selected candy if it is not already among them, so
                        // a pair plus the mover makes three.
                        var selectedCandyMatches = false;
                        foreach (var direction in System.Enum.GetValues(typeof(CheckDirection)))
                        {
                            var elements = getElements(candy.position, (CheckDirection)direction);
                            if (!elements.Contains(selectedCandy))
                                elements.Add(selectedCandy);
                            if (isMatch(elements)) selectedCandyMatches = true;
                        }

                        // Same test the other way: the clicked candy placed at the selected
                        // candy's position.
                        var candyMatches = false;
                        foreach (var direction in System.Enum.GetValues(typeof(CheckDirection)))
                        {
                            var elements = getElements(selectedCandy.position, (CheckDirection)direction);
                            if (!elements.Contains(candy))
                                elements.Add(candy);
                            if (isMatch(elements)) candyMatches = true;
                        }

                        // A swap happens only if at least one side matches. Parents and targets
                        // are exchanged here, and Update's gravity pass then sees position
                        // differing from target and tweens both into place.
                        if (selectedCandyMatches || candyMatches)
                        {
                            selectedCandy.UnSelected();
                            Transform selectedParent = selectedCandy.transform.parent;
                            selectedCandy.transform.parent = candy.transform.parent;
                            candy.transform.parent = selectedParent;

                            selectedCandy.target = candy.position;
                            candy.target = selectedCandy.position;
                            // willMoveToMatch marks each candy whose move completes a match.
                            // isMatch rejects such candies until doneFall clears the flag, so
                            // nothing matches before the candy arrives.
                            if (selectedCandyMatches && !candyMatches)
                                selectedCandy.willMoveToMatch = true;

                            if (candyMatches && !selectedCandyMatches)
                                candy.willMoveToMatch = true;

                            if (selectedCandyMatches && candyMatches)
                            {
                                selectedCandy.willMoveToMatch = true;
                                candy.willMoveToMatch = true;
                            }

                            selectedCandy = null;
                            selectCell(null);
                        }
                        else
                        {
                            selectedCandy = null;
                            selectCell(null);
                            // No match on either side: the selection is dropped and the bad sound
                            // plays.
                            Debug.Log("Bad click!");
                            sManager.Play(badFXClip);
                        }
                    }
                    else
                    {
                        selectedCandy = null;
                        selectCell(null);
                    }
                }
            }
        }
    }

    private GameObject selectedCell;

    /// <summary>
    /// Restores the previous cell's sprite before highlighting the new one; null only clears.
    /// </summary>
    private void selectCell(GameObject cell)
    {
        if (selectedCell != null)
            selectedCell.GetComponent<SpriteRenderer>().sprite = normalCell;
        selectedCell = cell;
        if (cell != null)
            cell.GetComponent<SpriteRenderer>().sprite = highlightCell;
    }

    /// <summary>
    /// Row 0 is the top, since below means x + 1. A cell can spawn only if every cell above it in
    /// its column is empty. Example: with a candy in row 1, row 2 cannot spawn until that candy
    /// falls.
    /// </summary>
    private bool canGoDown(GridPoint target)
    {
        for (int i = 0; i < target.x; i++)
        {
            if (hasCandy(new GridPoint(i, target.y)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Scans bottom to top and spawns into each empty cell in a column's top empty run. Each candy
    /// starts at local zero in the matching invisibleGrid cell, and Update later moves it into the
    /// visible grid.
    /// </summary>
    private void fillEmptySpaces()
    {
        if (!game_enabled) return;

        for (int i = grid.rows - 1; i >= 0; i--)
        {
            for (int j = grid.cols - 1; j >= 0; j--)
            {
                if (!hasCandy(new GridPoint(i, j)) && canGoDown(new GridPoint(i, j)))
                {
                    CrushCandyElement candy = Instantiate<CrushCandyElement>(generator.getElement());
                    candy.target = new GridPoint(i, j);
                    candy.DOPause();
                    candy.position = new GridPoint(i, j);
                    candy.transform.parent = invisibleGrid[i][j].transform;
                    candy.transform.localPosition = Vector3.zero;
                    candyElements.Add(candy);
                    // Names are numbered by list size after adding, so the first candy is candy1.
                    candy.name = "candy" + candyElements.Count;
                }
            }
        }
    }

    void Update()
    {
        if (!game_enabled) return;

        bool hasValidMoves = false;
        bool hasAnim = false;
        List<CrushCandyElement> match = null;
        foreach (CrushCandyElement candy in candyElements)
        {
            // A candy whose cell belongs to invisibleGrid has just spawned. It is moved into the
            // visible cell at its target and tweened from its current offset to the cell centre.
            // Counting it as a valid move keeps the game from ending during a refill.
            if (candy.transform.parent.parent.parent == invisibleGrid.transform)
            {
                hasValidMoves = true;
                candy.isFalling = true;
                candy.transform.parent = grid[candy.target.x][candy.target.y].transform;
                candy.position = candy.target;
                candy.transform.DOBlendableLocalMoveBy(Vector3.zero - candy.transform.localPosition, timeCalc.calcTime(candy.transform.localPosition, Vector3.zero))
                    .SetEase(Ease.Linear)
                    .OnComplete(() =>
                    {
                        doneFall(candy);
                    });
            }
            else if (!hasValidMoves)
            {
                // Searching stops once one valid move is found.
                hasValidMoves = checkHasValidMoves(candy);
            }
            // Every candy is tested, but only the last group of three or more is kept, so at most
            // one group explodes per frame.
            List<CrushCandyElement> matchable = getMatch(candy, null);
            if (matchable.Count >= 3)
            {
                match = matchable;
            }
        }

        if (match != null)
        {

            sManager.Play(popFXClip);
            // mult is the group size, boosted for four and five. Three scores 3, four scores 8,
            // five scores 15, and any other size scores its count.
            int mult = 0;
            foreach (var candy in match)
            {
                mult++;
                candy.Explode();
                ((candy as AiurelCrushElement).explosionEvent).AnimDone += removeMe;
            }
            if (mult == 4)
                mult *= 2;
            else if (mult == 5)
                mult *= 3;

            score += mult;

            // Percentage of scoreToWin; for example, score 30 with scoreToWin 100 gives 30.
            progressBar.precentage = score * 100f / scoreToWin;
            if (score >= scoreToWin)
            {
                endGame();
                // Returning skips gravity and refill for this frame, because the game is over.
                return;
            }
        }

        // Gravity pass: specials that reach the bottom are collected here and removed after the
        // loop, since removing during foreach would throw.
        List<CrushCandyElement> specialsbottomedOut = new List<CrushCandyElement>();
        foreach (CrushCandyElement candy in candyElements)
        {
            if (!candy.isFalling && !candy.isBlocking)
            {
                if (grid.hasBelow(candy.position))
                {
                    // Walks target down while the cell below is empty. Example: a candy in row 2
                    // with rows 3 and 4 empty and row 5 filled ends with target row 4.
                    bool doneCheckingDown = false;
                    while (!doneCheckingDown)
                    {
                        if (grid.hasBelow(candy.target))
                        {
                            GridPoint currpos = new GridPoint(candy.target.x + 1, candy.target.y);

                            if (!hasCandy(currpos))
                            {
                                candy.target = currpos;
                            }
                            else
                            {
                                doneCheckingDown = true;
                            }
                        }
                        else
                        {
                            doneCheckingDown = true;
                        }
                    }
                }
                else
                {
                    // On the bottom row, BottomedOut decides whether the candy leaves the board.
                    // If so, the animator carries it to the next slot.
                    if (candy.BottomedOut())
                    {
                        specialsbottomedOut.Add(candy);
                        specialAnimator.moveSpecialToTarget(candy, specialTargetPositions[bottomedOutSpecials]);
                        bottomedOutSpecials++;
                        if (bottomedOutSpecials >= toBottomOutSpecialBeforeEnd)
                        {
                            // Once enough specials have arrived, endGame waits for the animator's
                            // done event.
                            specialAnimator.animDone += lastSpecialAnimDone;
                        }
                    }
                }

                // Position and parent change immediately, so hasCandy sees the new cell as
                // occupied this same frame. The tween only catches up visually.
                if (candy.position.x != candy.target.x || candy.position.y != candy.target.y)
                {
                    candy.position = candy.target;
                    candy.transform.parent = grid[candy.position.x][candy.position.y].transform;
                    candy.isFalling = true;
                    candy.transform.DOBlendableLocalMoveBy(Vector3.zero - candy.transform.localPosition, timeCalc.calcTime(candy.transform.localPosition, Vector3.zero))
                        .SetEase(Ease.Linear)
                        .OnComplete(() =>
                        {
                            doneFall(candy);
                        });
                }
            }

            if (candy.isFalling)
                hasAnim = true;
        }

        foreach (CrushCandyElement candy in specialsbottomedOut)
        {
            candyElements.Remove(candy);
        }

        // Game over for lack of moves requires that nothing moved this frame or the previous one.
        if (!hasValidMoves && !hasAnim && !this.hasAnim)
        {
            Debug.Log("No moves!------------------------------------------------------------");
            endGame();
        }
        // Refills only when every candy is at rest.
        if (!hasAnim)
        {
            this.hasAnim = false;
            fillEmptySpaces();
        }
        else
        {
            this.hasAnim = true;
        }
    }

    private void lastSpecialAnimDone(CrushCandyElement arg0)
    {
        endGame();
    }

    /// <summary>
    /// target is the explosion event's object, which is a child of the candy. The candy is detached
    /// so its cell reads empty at once, before Destroy takes effect.
    /// </summary>
    private void removeMe(GameObject target)
    {
        var candy = target.transform.parent.gameObject;
        candyElements.Remove(candy.GetComponent<CrushCandyElement>());
        candy.transform.parent = null;
        Destroy(candy);
    }

    /// <summary>
    /// Any child counts as occupancy, so a cell is full from the moment a candy is parented to it.
    /// </summary>
    private bool hasCandy(GridPoint position)
    {
        return grid[position.x][position.y].transform.childCount > 0;
    }

    /// <summary>
    /// A move exists if placing the candy in any neighbouring cell would line it up with two
    /// matching candies around that cell.
    /// </summary>
    private bool checkHasValidMoves(CrushCandyElement candy)
    {
        List<GridPoint> neighbors = grid.getNeighbors(candy.position, false);
        foreach (GridPoint neighbor in neighbors)
        {
            foreach (var direction in System.Enum.GetValues(typeof(CheckDirection)))
            {
                var elements = getElements(neighbor, (CheckDirection)direction);
                if (!elements.Contains(candy))
                    elements.Add(candy);
                if (isMatch(elements))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gathers up to two candies in one direction, or one on each side for UP_DOWN and LEFT_RIGHT.
    /// Empty cells are skipped and the grid edge stops the walk. Example: from (3,2), UP looks at
    /// (2,2) and (1,2).
    /// </summary>
    private List<CrushCandyElement> getElements(GridPoint position, CheckDirection direction)
    {
        List<CrushCandyElement> candies = new List<CrushCandyElement>();
        GridPoint pos = position;
        if (direction == CheckDirection.UP)
        {
            for (int i = 1; i <= 2; i++)
            {
                GridPoint currpos = new GridPoint(position.x - i, position.y);
                // pos advances only while still inside the grid, so at an edge the later steps add
                // nothing.
                if (grid.hasAbove(pos))
                {
                    if (hasCandy(currpos))
                    {
                        candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                    }
                    pos = currpos;
                }
            }
        }
        if (direction == CheckDirection.DOWN)
        {
            for (int i = 1; i <= 2; i++)
            {
                GridPoint currpos = new GridPoint(position.x + i, position.y);
                if (grid.hasBelow(pos))
                {
                    if (hasCandy(currpos))
                    {
                        candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                    }
                    pos = currpos;
                }
            }
        }
        if (direction == CheckDirection.LEFT)
        {
            for (int i = 1; i <= 2; i++)
            {
                GridPoint currpos = new GridPoint(position.x, position.y - i);
                if (grid.hasToLeft(pos))
                {
                    if (hasCandy(currpos))
                    {
                        candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                    }
                    pos = currpos;
                }
            }
        }
        if (direction == CheckDirection.RIGHT)
        {
            for (int i = 1; i <= 2; i++)
            {
                GridPoint currpos = new GridPoint(position.x, position.y + i);
                if (grid.hasToRight(pos))
                {
                    if (hasCandy(currpos))
                    {
                        candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                    }
                    pos = currpos;
                }
            }
        }
        if (direction == CheckDirection.UP_DOWN)
        {
            if (grid.hasAbove(position))
            {
                GridPoint currpos = new GridPoint(position.x - 1, position.y);

                if (hasCandy(currpos))
                {
                    candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                }
            }
            if (grid.hasBelow(position))
            {
                GridPoint currpos = new GridPoint(position.x + 1, position.y);

                if (hasCandy(currpos))
                {
                    candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                }
            }

        }
        if (direction == CheckDirection.LEFT_RIGHT)
        {
            if (grid.hasToLeft(position))
            {
                GridPoint currpos = new GridPoint(position.x, position.y - 1);

                if (hasCandy(currpos))
                {
                    candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                }
            }
            if (grid.hasToRight(position))
            {
                GridPoint currpos = new GridPoint(position.x, position.y + 1);

                if (hasCandy(currpos))
                {
                    candies.Add(grid[currpos.x][currpos.y].GetComponentInChildren<CrushCandyElement>());
                }
            }
        }
        return candies;
    }

    /// <summary>
    /// Needs at least three candies, all the same type as the first, matchable, and not blocking,
    /// falling or pending a move. Longer lists also match.
    /// </summary>
    private bool isMatch(List<CrushCandyElement> elements)
    {
        if (elements.Count < 3) return false;
        foreach (CrushCandyElement candy in elements)
        {
            if (candy.type != elements[0].type || !candy.matchable || candy.isBlocking || candy.isFalling
                || candy.willMoveToMatch)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Flood fill: each candy in any line match is added to the shared list and searched again, so
    /// crossing lines merge into one group. Falling candies are left out. The result is empty when
    /// the element is in no match.
    /// </summary>
    private List<CrushCandyElement> getMatch(CrushCandyElement element, List<CrushCandyElement> elements)
    {
        if (elements == null)
            elements = new List<CrushCandyElement>();
        List<CrushCandyElement> match = new List<CrushCandyElement>();
        foreach (var direction in System.Enum.GetValues(typeof(CheckDirection)))
        {
            var elements2 = getElements(element.position, (CheckDirection)direction);
            elements2.Add(element);
            if (isMatch(elements2))
            {
                match.AddRange(elements2);
            }
        }
        foreach (var m in match)
        {
            // The Contains check ends the recursion when candies refer back to each other.
            if (!elements.Contains(m) && !m.isFalling)
            {
                elements.Add(m);
                getMatch(m, elements);
            }
        }
        return elements;
    }

    /// <summary>
    /// Called when a fall or swap tween completes, so the candy can match and be clicked again.
    /// </summary>
    private void doneFall(CrushCandyElement candy)
    {
        candy.willMoveToMatch = false;
        candy.isFalling = false;
    }

    enum CheckDirection
    {
        /// <summary>
        /// UP_DOWN and LEFT_RIGHT catch a candy in the middle of a line, which the one-sided
        /// directions miss.
        /// </summary>
        UP, DOWN, UP_DOWN, LEFT, RIGHT, LEFT_RIGHT
    }

    public void endGame()
    {
        bool hasMoves = false;
        // Disabling first stops Update and fillEmptySpaces before the outcome is decided.
        game_enabled = false;
        foreach (CrushCandyElement candy in candyElements)
        {
            if (checkHasValidMoves(candy))
            {
                hasMoves = true;
                break;
            }
        }
        for (int i = grid.rows - 1; i >= 0; i--)
        {
            for (int j = grid.cols - 1; j >= 0; j--)
            {
                GameObject cell = grid[i][j];
                cell.GetOrAddComponent<MouseEventSystem>().MouseEvent -= cellClick;
            }
        }
        // The game is a win if the score was reached or if any move is still left, for example
        // when the specials ended the game. Otherwise it is a loss.
        if (hasMoves || score >= scoreToWin)
        {
            Debug.Log("end game good");
            sManager.Play(goodFXClip);
            die(1);
        }
        else
        {
            Debug.Log("end game bad!");
            die(0);
        }
    }
}
