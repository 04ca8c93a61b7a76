/*
 * Runs rounds in which each spawned child must be paired with either a sleigh or a bubble child,
 * depending on that spawned child's state. Start hooks click handlers onto every sleigh and bubble
 * child, creates a fade screen and spawns the first set of children. Each click handler stores one
 * selection and calls CheckAsync, which judges the pairing against the selected spawned child's
 * state. A wrong pairing costs a life, and a right one activates the child. When all children are
 * activated the round advances, and the fade screen's BLACK event respawns children while its
 * INVISIBLE event re-enables clicks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.Visual.FadeScreen;
using EduUtils.GameUtil;
using EduUtils.Visual;


public class ChildrenWithSleighsGame : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD;

    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;
    public ParticleSystemCleaner goodEffect;

    [Header("References")]
    public ObjectSequence[] _clickableChildrens;
    public Children _childrenPrefab;
    public GameObject[] _sleighs;
    public GameObject _sleighPrefab;

    public GameObject _childrenBubbleOveraly;
    public GameObject _sleighsBubbleOverlay;

    [Header("Settings")]
    public int _rounds = 3;
    /// <summary>
    /// Counts completed rounds; the game ends once it reaches _rounds.
    /// </summary>
    [ReadOnly]
    public int _roundIndex = 0;
    private List<Children> _spawnedChildrens;

    /// <summary>
    /// Holds every accepted state pattern for the whole game, so a later round cannot repeat an
    /// earlier round's pattern.
    /// </summary>
    [SerializeField]
    private List<string> _usedSequences = new List<string>();

    private SpriteRenderer _clickedChildrenRenderer;
    private SpriteRenderer _sleighRenderer;

    private ObjectSequence _bubbleChild;
    private GameObject _sleigh;
    private Children _topChildren;
    /// <summary>
    /// Gates all three click handlers; it is false while a failure, a round end or a fade is in
    /// progress.
    /// </summary>
    private bool _canClick = true;

    private FadeScreen _fsScreen;
    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        // Pairs _sleighs[i] with _clickableChildrens[i], so _clickableChildrens needs at least as
        // many entries as _sleighs.
        for (int i = _sleighs.Length - 1; i >= 0; i--)
        {
            GameObject sleigh = _sleighs[i];
            ObjectSequence clickableChildren = _clickableChildrens[i];

            MouseEventSystem sleighMouseEvent = sleigh.AddComponent<MouseEventSystem>();
            sleighMouseEvent.MouseEvent += OnSleighClick;

            SequenceMouseEvent clickableChildrenMouseEvent = clickableChildren.gameObject.AddComponent<SequenceMouseEvent>();
            clickableChildrenMouseEvent.MouseEvent += OnChildrenClick;

        }

        // The fade screen starts invisible, and its FadeEvent drives the switch between rounds.
        _fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        _fsScreen.FadeEvent += OnFadeDone;

        // The first round spawns directly, without a fade.
        SpawnChilds();
    }

    private async void OnFadeDone(FadeScreen target, FadeState state)
    {
        // BLACK means the screen is fully covered, so the children are swapped out of view;
        // INVISIBLE means the new round is visible and input is allowed again.
        switch (state)
        {
            case FadeState.BLACK:
                await SpawnChilds();
                break;
            case FadeState.INVISIBLE:
                _canClick = true;
                break;
        }
    }

    // CALLBACKS
    private void OnChildrenClick(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && _canClick)
        {
            // Bubble children ignore clicks while their overlay is shown.
            if (_childrenBubbleOveraly.activeSelf)
                return;

            // A second click on any bubble child clears the current selection rather than
            // switching to it, so choosing a different one takes another click.
            if (_clickedChildrenRenderer != null)
            {
                _clickedChildrenRenderer.DOKill();
                _clickedChildrenRenderer.color = Color.white;
                _clickedChildrenRenderer = null;
                _bubbleChild = null;
            }
            else
            {
                // Apply feedback
                _clickedChildrenRenderer = target.CurrentChild.GetComponent<SpriteRenderer>();
                _clickedChildrenRenderer.DOFade(0.5f, 0.25f);

                // Save for future use
                _bubbleChild = target;

                // CheckAsync returns early unless a spawned child is also selected, so the order
                // of selection does not matter.
                CheckAsync();

            }
        }
    }

    private void OnSleighClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && _canClick)
        {
            if (_sleighsBubbleOverlay.activeSelf)
                return;

            // This uses the same toggle as the bubble children: any click while a sleigh is
            // selected clears it.
            if (_sleighRenderer != null)
            {
                _sleighRenderer.DOKill();
                _sleighRenderer.color = Color.white;
                _sleighRenderer = null;
                _sleigh = null;
            }
            else
            {
                // Apply feedback
                _sleighRenderer = target.GetComponent<SpriteRenderer>();
                _sleighRenderer.DOFade(0.5f, 0.25f);

                // Save for future use
                _sleigh = target;

                CheckAsync();
            }
        }
    }

    private void StaticChildClick(Children target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && _canClick)
        {
            // A child that is already activated with its sleigh cannot be selected again.
            if (target._state == ChildState.ACTIVED_CHILD_WITH_SLEIGH)
                return;

            // While a spawned child is selected, a click on any spawned child clears it and also
            // the sleigh and bubble selections.
            if (_topChildren != null)
            {
                _topChildren.Deselect();
                ResetStates();
            }
            else
            {
                if (target._isSelected)
                {
                    target.Deselect();
                    _topChildren = null;
                }
                else
                {
                    target.Select();
                    _topChildren = target;

                    // This covers the case where a sleigh or bubble child was picked before the
                    // spawned child.
                    if (_bubbleChild != null || _sleigh != null)
                    {
                        CheckAsync();
                    }
                }
            }
        }
    }

    // LOGIC
    private async void CheckAsync()
    {
        bool fault = false;

        // When both a bubble child and a sleigh are chosen, nothing is judged and no life is lost;
        // the selections are simply cleared after 1 s.
        if (_bubbleChild != null && _sleigh != null)
        {
            await Task.Delay(1000);
            ResetStates();
            return;
        }

        if (_topChildren == null)
            return;

        // For example, a child in ACTIVED_CHILD_WITHOUT_SLEIGH with only a sleigh chosen gives
        // fault = false. The same child with only a bubble child chosen gives fault = true.
        // INACTIVED_CHILD_WITH_SLEIGH passes only with a bubble child and no sleigh.
        switch (_topChildren._state)
        {
            case ChildState.ACTIVED_CHILD_WITH_SLEIGH:
                fault = true;
                break;
            case ChildState.ACTIVED_CHILD_WITHOUT_SLEIGH:
                fault = _sleigh == null;
                break;
            case ChildState.INACTIVED_CHILD_WITH_SLEIGH:
                fault = _sleigh != null || _bubbleChild == null;
                break;
            default:
                break;
        }

        if (fault)
        {
            _canClick = false;
            // If decreaseLifes returns zero or less, the game ends with die(0). Otherwise input
            // stays blocked for 1 s before ResetStates re-enables it.
            if (lifeHUD.decreaseLifes() <= 0)
            {
                Debug.Log("END GAME BAD!");
                die(0);
            }
            else
            {
                Debug.Log("Verification fail!");
                _badFXSoundclip.Play();
                await Task.Delay(1000);
                ResetStates();
            }

        }
        else
        {
            // This passes the bubble child's shown index, or -1 when a sleigh was used. The test
            // relies on Unity's bool conversion of an Object.
            _topChildren.Activate(_bubbleChild ? (int)_bubbleChild.CurrentChildIndex : -1);
            ResetStates();

            Debug.Log(RoundComplete());
            // With _rounds = 3, the third completed round raises _roundIndex to 3 and ends with
            // die(1) after the 1.5 s celebration.
            if (RoundComplete())
            {
                _canClick = false;
                _roundIndex++;
                Debug.Log("Good! Round completed!");
                Instantiate(goodEffect, Vector3.zero, Quaternion.identity);
                _goodFXSoundclip.Play();
                await Task.Delay(1500);

                if (_roundIndex >= _rounds)
                {
                    Debug.Log("GAME OVER!");
                    die(1);
                    return;
                }

                // The next round spawns when this fade reaches BLACK in OnFadeDone.
                _fsScreen.FadeInOut(0.7f, 0.5f);
            }
        }
    }

    /// <summary>
    /// Kills pending fades, sets the renderers back to white (full alpha), clears every selection
    /// and sets _canClick to true. ClearData also runs it before each spawn, so clicks are allowed
    /// again as soon as it runs.
    /// </summary>
    public void ResetStates()
    {
        if (_sleighRenderer != null)
        {
            _sleighRenderer.DOKill();
            _sleighRenderer.color = Color.white;
            _sleighRenderer = null;
        }

        if (_clickedChildrenRenderer != null)
        {
            _clickedChildrenRenderer.DOKill();
            _clickedChildrenRenderer.color = Color.white;
            _clickedChildrenRenderer = null;
        }

        _sleigh = null;

        if (_topChildren != null)
            _topChildren.Deselect();

        _topChildren = null;
        _bubbleChild = null;

        _canClick = true;
    }

    /// <summary>
    /// Returns true only when no spawned child is in ACTIVED_CHILD_WITH_SLEIGH.
    /// </summary>
    private bool DisableChildrenBubble()
    {
        foreach (Children children in _spawnedChildrens)
        {
            if (children._state == ChildState.ACTIVED_CHILD_WITH_SLEIGH)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only when no spawned child is in ACTIVED_CHILD_WITHOUT_SLEIGH.
    /// </summary>
    private bool DisableSleighsBubble()
    {
        foreach (Children children in _spawnedChildrens)
        {
            if (children._state == ChildState.ACTIVED_CHILD_WITHOUT_SLEIGH)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task, so awaiting it in OnFadeDone adds
    /// no delay.
    /// </summary>
    private Task SpawnChilds()
    {
        ClearData();

        Randomizer childrensRandomizer = new Randomizer(_childrenPrefab.children, debug: false);
        // GetSpawnPositions gives two slots for a count of 2 and three for any other count.
        int numberOfChildrens = new Randomizer(2, 3).getRandom();
        Vector3[] spawnPositions = GetSpawnPositions(numberOfChildrens);
        _spawnedChildrens = new List<Children>();

        Randomizer sequenceRandomizer = new Randomizer(0, numberOfChildrens - 1, debug: false);

        string childrensSequence = "";

        for (int i = 0; i < numberOfChildrens; i++)
        {
            Children children = Instantiate(_childrenPrefab, spawnPositions[i], Quaternion.identity);
            // Each child gets a random look, plus a state cast from sequenceRandomizer's integer.
            children.Init(childrensRandomizer.getRandom(), (ChildState)sequenceRandomizer.getRandom());
            _spawnedChildrens.Add(children);

            ChildrenSequenceMouseEvent me = children.gameObject.AddComponent<ChildrenSequenceMouseEvent>();
            me.MouseEvent += StaticChildClick;

            // Joins the state picks into one string, which serves as the key for repeat detection.
            childrensSequence += sequenceRandomizer.randomRule.getLastBlock();
        }

        bool used = _usedSequences.Contains(childrensSequence);
        Debug.Log($"Trying the following sequence: {childrensSequence} Used: {used}");
        // On a repeat it respawns recursively; the inner ClearData destroys this attempt's
        // children first.
        if (used)
        {
            SpawnChilds();
            return Task.CompletedTask;
        }

        _usedSequences.Add(childrensSequence);

        // Each bubble child shows a random variant, and that variant's inner sequence is set to
        // index 1.
        foreach (ObjectSequence clickableChildren in _clickableChildrens)
        {
            clickableChildren.setCurrentChildIndex(childrensRandomizer.getRandom());
            clickableChildren.CurrentChild.GetComponent<ObjectSequence>().setCurrentChildIndex(1);
        }

        return Task.CompletedTask;
    }

    private void ClearData()
    {
        if (_spawnedChildrens != null && _spawnedChildrens.Count > 0)
        {
            _spawnedChildrens.ForEach(e => Destroy(e.gameObject));
        }

        ResetStates();
    }

    /// <summary>
    /// Every spawned child must be in ACTIVED_CHILD_WITH_SLEIGH for the round to count.
    /// </summary>
    private bool RoundComplete()
    {
        return _spawnedChildrens.All(e => e._state == ChildState.ACTIVED_CHILD_WITH_SLEIGH);
    }

    private Vector3[] GetSpawnPositions(int positionCount)
    {
        Vector3[] childrenSpawnPositions = null;
        if (positionCount == 2)
            childrenSpawnPositions = new Vector3[2]
            {
            new Vector3(-3f, 0.8f, 0f),
            new Vector3(3f, 0.8f, 0f)
            };
        else
            childrenSpawnPositions = new Vector3[3]
            {
            new Vector3(-4.5f, 0.8f, 0),
            new Vector3(0, 0.8f, 0f),
            new Vector3(4.5f, 0.8f, 0f) };

        return childrenSpawnPositions;
    }
}
