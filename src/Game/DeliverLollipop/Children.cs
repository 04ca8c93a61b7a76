/*
 * Manages one child-and-sleigh pair shown in one of three ChildState states. It picks the active
 * child sprite set and can fade one renderer to half opacity as a highlight. Init sets the state
 * from scratch, and Activate moves any state to ACTIVED_CHILD_WITH_SLEIGH, optionally switching to
 * another child. Select and Deselect share _targetRenderer, so Deselect restores exactly the
 * renderer that Select faded.
 */
using UnityEngine;
using EduUtils.Visual;
using EduUtils.Events;
using DG.Tweening;

public class Children : ObjectSequence
{
    public GameObject _sleigh;
    /// <summary>
    /// ObjectSequence on the current child, where index 0 is idle and index 1 is happy. It must be
    /// read again whenever the child index changes.
    /// </summary>
    private ObjectSequence _childSequence;
    public ChildState _state;
    /// <summary>
    /// Renderer faded by Select. Deselect needs it to stop the fade and reset the colour, and it is
    /// null while nothing is selected.
    /// </summary>
    private SpriteRenderer _targetRenderer;
    public bool _isSelected;

    public ObjectSequence ChildSequence 
    { 
        get { return _childSequence; }
        private set { _childSequence = value; }
    }

    public bool HasSleighs { get; private set; }

    public void Init(int childIndex = 0, ChildState state = ChildState.INACTIVED_CHILD_WITH_SLEIGH)
    {
        _state = state;
        this.setCurrentChildIndex(childIndex);
        // Must come after setCurrentChildIndex so it reads the newly chosen child.
        _childSequence = CurrentChild.GetComponent<ObjectSequence>();
        switch (state)
        {
            case ChildState.INACTIVED_CHILD_WITH_SLEIGH:
                this.ChildSequence.gameObject.SetActive(false);
                _sleigh.SetActive(true);
                SetHappy();
                break;
            case ChildState.ACTIVED_CHILD_WITH_SLEIGH:
                this.ChildSequence.gameObject.SetActive(true);
                _sleigh.SetActive(true);
                SetHappy();
                break;
            case ChildState.ACTIVED_CHILD_WITHOUT_SLEIGH:
                this.ChildSequence.gameObject.SetActive(true);
                _sleigh.SetActive(false);
                SetIdle();
                break;

        }        
    }

    /// <summary>
    /// The default of -1 keeps the current child and its sequence.
    /// </summary>
    public void Activate(int childIndex = -1)
    {
        // A child already in ACTIVED_CHILD_WITH_SLEIGH has both parts visible, so no case is
        // needed for it.
        switch (_state)
        {
            case ChildState.INACTIVED_CHILD_WITH_SLEIGH:
                this.ChildSequence.gameObject.SetActive(true);
                break;
            case ChildState.ACTIVED_CHILD_WITHOUT_SLEIGH:
                _sleigh.SetActive(true);
                break;
        }
        _state = ChildState.ACTIVED_CHILD_WITH_SLEIGH;
        if (childIndex != -1)
        {
            this.setCurrentChildIndex(childIndex);
            _childSequence = CurrentChild.GetComponent<ObjectSequence>();
        }
        
        this.SetHappy();
        // Clears any highlight left from before activation.
        Deselect();
    }

    public void SetHappy()
    { 
        ChildSequence.setCurrentChildIndex(1);
    }
    public void SetIdle()
    {
        ChildSequence.setCurrentChildIndex(0);
    }

    public void Select()
    {

        // The guard keeps a repeated Select from restarting the fade or replacing _targetRenderer.
        if (_isSelected) return;
        _isSelected = true;
        // The sleigh is highlighted when it is shown; without a sleigh, the child sprite itself
        // fades.
        _targetRenderer = _state == ChildState.ACTIVED_CHILD_WITHOUT_SLEIGH ? ChildSequence.GetComponent<SpriteRenderer>() : _sleigh.GetComponent<SpriteRenderer>();
        // Mostrar que se puede entregar ese regalo:
        _targetRenderer.DOFade(0.5f, 0.25f);
    }

    public void Deselect()
    {
        if (_targetRenderer != null)
        {
            // Kills the fade without completing it, then forces full opacity.
            _targetRenderer.DOKill(false);
            _targetRenderer.color = Color.white;
        }
        _targetRenderer = null;
        _isSelected = false;
    }

}
