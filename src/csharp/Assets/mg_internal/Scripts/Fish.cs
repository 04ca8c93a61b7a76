/*
 * A fish shows one of its child variants with a chosen shape inside it, fades in, faces a random
 * side and accepts clicks after a short delay. Each mouse-up reports the current shape index to
 * OnFishClickDelegate listeners. SetColored swaps in the colored sprite, and the fish then swims
 * off-screen, raises OnFishDestroy and destroys itself. InitFish has to run first because it
 * assigns _shapeSequence and _fishInstance.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Visual;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

public class Fish : ObjectSequence
{
    #region public fields
    public Sprite _coloredFishSprite;
    public SpriteRenderer _fishInstance;
    public ObjectSequence _shapeSequence;
    #endregion

    public event UnityAction<Fish, int> OnFishClickDelegate;
    public event UnityAction<Fish> OnFishDestroy;
    #region private fields
    private bool _isColored;
    private bool _canClick;
    #endregion

    public int GetCurrentShapeIndex()
    {
        return (int)_shapeSequence.CurrentChildIndex;
    }

    public GameObject GetCurrentChild() {
        return CurrentChild;
    }

    public GameObject GetCurrentFish() {
        // Looks for a child named "fish" under the active variant and yields null if there is
        // none.
        return GetCurrentChild().transform.Find("fish")?.gameObject;
    }

    public async Task InitFish(int shapeIndex, int fishIndex, Sprite _fishColoredSprite) {
        setCurrentChildIndex(fishIndex);
        _shapeSequence = CurrentChild.GetComponentInChildren<ObjectSequence>();
        _shapeSequence.setCurrentChildIndex(shapeIndex);
        _coloredFishSprite = _fishColoredSprite;

        _fishInstance = GetCurrentFish().GetComponent<SpriteRenderer>();
        SpriteRenderer[] renders = _fishInstance.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer item in renders)
                {
                    // From(0) starts each renderer at alpha 0 and fades it to 1 over 0.1 seconds.
                    item.DOFade(1, 0.1f).From(0);
                }
        _fishInstance.gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnFishClick;

        int randomSign = UnityEngine.Random.value <= 0.5f ? 1 : -1;
        Vector3 currentScale = this.transform.localScale;
        // The x scale is replaced with exactly 1 or -1, which mirrors the fish and drops any
        // earlier x scale magnitude.
        currentScale.x = randomSign;
        this.transform.localScale = currentScale;

        // Clicks in the first 150 ms are ignored because _canClick is still false.
        await Task.Delay(150);
        _canClick = true;
        
    }

    void OnFishClick(GameObject target, MouseEventType type) {
        if(!_isColored && type == MouseEventType.UP && _canClick) {
            OnFishClickDelegate?.Invoke(this, (int) _shapeSequence.CurrentChildIndex);
        }
    }

    public async void SetColored() {
        // Clearing _canClick at once blocks clicks during the 700 ms before _isColored is set.
        _canClick = false;
        _shapeSequence.gameObject.SetActive(false);
        _fishInstance.sprite = _coloredFishSprite;
        await Task.Delay(700);
        _isColored = true;
        // The fish swims away from the side it faces: an x scale below 0 sends it to x = 14,
        // otherwise to x = -14.
        int randomSign = this.transform.localScale.x < 0 ? 1 : -1;

        Move(randomSign);
    }

    private async void Move(int direction) {
        this._fishInstance.sortingLayerName = "foreground3";
        float pos = 14;
        TimeCalculator tc = new TimeCalculator(5f, 0.5f);
        float scaledTime = tc.calcTime(transform.position, new Vector3(pos * direction, transform.position.y));
        transform.DOMoveX(pos * direction, scaledTime).SetEase(Ease.Linear);
        //await
        await Task.Delay((int)(scaledTime * 1000f));
        OnFishDestroy?.Invoke(this);
        Destroy(this.gameObject);
    }
}
