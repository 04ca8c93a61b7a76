/*
 * An answer tile that shows one child animal and reports clicks. WarmAreaAnimalsGame calls Init to
 * pick the animal, Ready when its entry slide ends, and AnswerChecked after a click. _canClick
 * gates both clicks and the hover scale-up.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

public class WarmArea_ClickableShape : ObjectSequence
{

    public event UnityAction<int, WarmArea_ClickableShape> OnShapeClicked;
    public Material _grayScaleMaterial;
    public Material _defaultMaterial;
    public bool _canClick;
    private SpriteRenderer _animalRenderer;

    public GameObject GetCurrentChild()
    {
        return CurrentChild;
    }

    public int GetCurrentAnimalIndex()
    {
        return (int)CurrentChildIndex;
    }

    void Start()
    {
        if (Application.isPlaying == true)
        {
            gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnShapeClick;
            MouseEventProccessor.Instance.captureMouseMouveEvents = true;
        }
    }

    public void Init(int animalIndex)
    {
        setCurrentChildIndex(animalIndex);
        _animalRenderer = GetCurrentChild().GetComponent<SpriteRenderer>();
        _animalRenderer.material = _defaultMaterial;
        // Resetting rotation undoes the tilt that a wrong answer left from an earlier round.
        transform.rotation = Quaternion.identity;
    }

    public void Ready()
    {
        _canClick = true;
    }

    public bool AnswerChecked(bool good)
    {
        // A wrong answer disables the tile, grays it, cancels any hover scaling, and tilts it 10
        // degrees left or right at random.
        if (!good)
        {
            _canClick = false;
            _animalRenderer.material = _grayScaleMaterial;
            transform.DOKill();
            _shapeScaleTween = null;
            transform.localScale = Vector3.one;
            transform.DORotate(new Vector3(0, 0, Random.value <= 0.5f ? -10f : 10f), 0.25f, RotateMode.Fast);
        }
        return good;
    }

    private Tween _shapeScaleTween;

    private void OnShapeClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            // The event carries the tile's child index, which the game compares with the hidden
            // animal's index.
            if (_canClick) OnShapeClicked?.Invoke(GetCurrentAnimalIndex(), this);
        }

        if (_canClick)
        {
            if (type == MouseEventType.ENTER || type == MouseEventType.OVER)
            {
                // A null tween means no hover scale is running, so repeated OVER events do not
                // restart it.
                if (_shapeScaleTween == null)
                {
                    transform.DOKill();
                    _shapeScaleTween = transform.DOScale(1.1f, 0.5f).SetEase(Ease.OutExpo);
                }
            }

            else if (type == MouseEventType.EXIT)
            {
                _shapeScaleTween.Kill();
                _shapeScaleTween = null;
                transform.DOKill();
                transform.DOScale(1f, 0.25f).SetEase(Ease.InOutExpo);
            }
        }
    }
}
