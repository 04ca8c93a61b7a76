/*
 * Builds one clickable animal from nested object sequences and reports its clicks. Init picks the
 * type child, then a variant inside it, and hooks the variant's sprite. Each click raises OnClick,
 * flagging whether the animal is an intruder, and toggles a stamp on the sprite. FadeIn and
 * FadeOut tween that sprite's alpha.
 */
using System;
using EduUtils.Visual;
using EduUtils.Events;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class ClickableAnimal : ObjectSequence
{
    public enum AnimalType
    {
        POLAR,
        INTRUDER
    }

    public Transform _stampPrefab;

    public AnimalType _animalType;
    public ObjectSequence AnimalSequence { get; private set; }

    private SpriteRenderer _animalRenderer;
    private GameObject _animalSprite;
    private Transform _stamp;

    public event UnityAction<ClickableAnimal, bool> OnClick;

    public void Init(int animalTypeIndex, int animalIndex, Vector3 position)
    {
        // The type index is also the child index, so the children's order must follow the enum: 0
        // is POLAR and 1 is INTRUDER.
        _animalType = (AnimalType)animalTypeIndex;
        setCurrentChildIndex(animalTypeIndex);

        AnimalSequence = CurrentChild.GetComponent<ObjectSequence>();
        AnimalSequence.setCurrentChildIndex(animalIndex);

        transform.position = position;

        _animalRenderer = AnimalSequence.CurrentChild.GetComponent<SpriteRenderer>();
        _animalSprite = AnimalSequence.CurrentChild;
        _animalSprite.AddComponent<MouseEventSystem>().MouseEvent += OnAnimalClick;
    }

    private void OnAnimalClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            // Listeners receive true only for INTRUDER animals, and they are notified before the
            // stamp changes.
            OnClick?.Invoke(this, _animalType == AnimalType.INTRUDER);

            if (_stamp == null)
            {
                AddStamp();
            }
            else
            {
                RemoveStamp();
            }
        }
    }

    private void AddStamp()
    {
        _stamp = Instantiate(_stampPrefab, _animalSprite.transform);
        _stamp.transform.localPosition = Vector3.zero;
    }

    public void RemoveStamp()
    {
        if (_stamp != null)
        {
            Destroy(_stamp.gameObject);
        }
    }

    public void FadeIn()
    {
        if (_animalRenderer)
        {
            // Random.value gives each animal a start delay between 0 and 1 s, so the animals
            // appear in a staggered order.
            _animalRenderer.DOFade(1f, 0.5f).From(0f).SetDelay(UnityEngine.Random.value);
        }
    }

    public void FadeOut()
    {
        if (_animalRenderer)
        {
            // The whole animal object is destroyed only after the fade finishes.
            _animalRenderer.DOFade(0f, 0.5f).From(1f).OnComplete(() => { Destroy(gameObject); });
        }
    }
}
