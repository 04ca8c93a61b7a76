/*
 * Runs a counting round: copies of one randomly chosen animal fade in, numbered answer shapes
 * slide in from the right, and a click is right when the shape's numeric name equals the last
 * block of the count randomizer's rule. A correct click spawns a particle effect whose
 * ParticleSystemDone calls EffectCompleted, which either ends the game or starts a fade.
 * OnFadeDone clears the board on VISIBLE and launches SpawnAnimals again on INVISIBLE. _canClick
 * blocks input while a round is built and after it is solved.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EduUtils.Common;

public class CountSameTypeAnimal : FendeTo_MainGameScript
{
    /// <summary>
    /// Correct rounds finished so far; EffectCompleted raises it and ends the game once it reaches
    /// toAsk.
    /// </summary>
    [SerializeField]
    private int asked;

    public int toAsk = 6;
    public LifeHUD lifeHUD;
    //SOUND
    public AudioClip _goodFXClip; //Clip reference for a effects while playing the game
    public AudioClip _badFXClip; //Clip reference for a effects while playing the game
                                 //PREFEBS
    public ParticleSystemCleaner _goodEffect;   //Right answer effect
                                                //VARIABLES
    public Transform[] _spawnPositions;
    /// <summary>
    /// Each shape's GameObject name must parse as an integer, because OnAnswerClick reads the
    /// offered number from the name.
    /// </summary>
    public GameObject[] _answerShapes;
    public ObjectSequence _animalPrefab;
    public Material _grayScaleMaterial;
    public Material _defaultMaterial;
    //GAMEUTIL
    private Randomizer _animalRandom;
    private Randomizer _animalCountRandom;
    private List<ObjectSequence> _spawnedAnimals;
    //FADESCREEN
    private FadeScreen _fsScreen;
    //SOUNDS
    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;

    /// <summary>
    /// Hover slide of the shape under the pointer; while it is non-null no other shape starts a
    /// hover slide, and clicks or EXIT kill and clear it.
    /// </summary>
    private Tween _answerShapeTween;
    private bool _canClick = true;

    void Start()
    {
        //configurar sons 
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        _fsScreen.FadeEvent += OnFadeDone;
        _animalRandom = new Randomizer(_animalPrefab.children, false);
        //1 - 3
        _animalCountRandom = new Randomizer(1, 3, true);
        _canClick = false;
        StartCoroutine(SpawnAnimals());

        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
    }

    private void OnFadeDone(FadeScreen target, FadeState state)
    {
        // VISIBLE arrives while the screen is covered, so the answer shapes are parked off-screen
        // at x 12 and the round's animals are destroyed unseen.
        if (state == FadeState.VISIBLE)
        {
            foreach (GameObject t in _answerShapes)
            {
                float yPos = t.transform.position.y;
                t.transform.position = new Vector3(12, yPos, 0);
            }
            _spawnedAnimals.ForEach(e => Destroy(e.gameObject));
        }

        else if (state == FadeState.INVISIBLE)
        {
            // INVISIBLE follows once the cover fades away; EffectCompleted's FadeInOut produces
            // VISIBLE and then INVISIBLE, so the board is cleared before the next spawn.
            StartCoroutine(SpawnAnimals());
        }
    }

    private IEnumerator SpawnAnimals()
    {
        _spawnedAnimals = new List<ObjectSequence>();
        // The count also indexes _spawnPositions, so that array needs at least as many entries as
        // the largest count drawn.
        int count = _animalCountRandom.getRandom();
        int animalIndex = _animalRandom.getRandom();
        for (int i = 0; i < count; i++)
        {
            ObjectSequence sequence = Instantiate(_animalPrefab);
            sequence.setCurrentChildIndex(animalIndex);
            Vector3 pos = _spawnPositions[i].position;
            sequence.transform.position = pos;

            var renderer = sequence.CurrentChild.GetComponent<SpriteRenderer>();

            if (i == 1)
            {
                renderer.sortingLayerName = "foreground2";
            }

            renderer.DOFade(1, 0.5f).From(0f);
            _spawnedAnimals.Add(sequence);

            yield return new WaitForSeconds(i * 0.1f);
        }

        ArrayUtils.randomize(ref _answerShapes);

        for (int i = 0; i < _answerShapes.Length; i++)
        {
            var shape = _answerShapes[i];
            shape.GetComponent<SpriteRenderer>().material = _defaultMaterial;
            // One handler is added per shape each round; the click paths below remove it again, so
            // subscriptions do not stack from round to round.
            shape.GetOrAddComponent<MouseEventSystem>().MouseEvent += OnAnswerClick;
            // Shape i slides from x 12 to its rest at x 9 after a (i + 1) * 0.1 second delay, e.g.
            // 0.1, 0.2 and 0.3 seconds for three shapes.
            shape.transform.DOMoveX(9, 0.5f).From(12).SetDelay((i + 1) * 0.1f).SetEase(Ease.OutBack);
        }

        _canClick = true;
    }

    private void OnAnswerClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            if (_canClick)
            {
                int value = int.Parse(target.name);

                if (value == _animalCountRandom.randomRule.getLastBlock())
                {
                    Debug.Log("STAGE COMPLETE!");
                    _canClick = false;

                    foreach (GameObject answer_shape in _answerShapes)
                    {
                        answer_shape.GetComponent<MouseEventSystem>().MouseEvent -= OnAnswerClick;
                        answer_shape.transform.DOMoveX(9, 0.25f).SetEase(Ease.InOutExpo);
                    }
                    _goodFXSoundclip.Play();

                    // The next round starts only when this effect raises ParticleSystemDone.
                    Instantiate(_goodEffect).ParticleSystemDone += EffectCompleted;
                }
                else
                {
                    // A wrong click costs a life; the shape is then grayed, loses its handler and
                    // returns to rest, so it cannot be chosen twice.
                    if (lifeHUD.decreaseLifes() <= 0)
                    {
                        Debug.Log("END GAME BAD!");
                        die(0);
                    }
                    Debug.Log("Bad click!");
                    _badFXSoundclip.Play();
                    //target animation
                    target.GetComponent<SpriteRenderer>().material = _grayScaleMaterial;
                    //disable thid antwer
                    target.GetComponent<MouseEventSystem>().MouseEvent -= OnAnswerClick;
                    target.transform.DOMoveX(9, 0.25f).SetEase(Ease.InOutExpo);
                }
                _answerShapeTween.Kill();
                _answerShapeTween = null;
            }
        }

        if (_canClick)
        {
            if (type == MouseEventType.ENTER || type == MouseEventType.OVER)
            {
                if (_answerShapeTween == null)
                {
                    target.transform.DOKill();
                    // Pulls the hovered shape 0.5 units left of its rest at x 9, after killing any
                    // slide still running on it.
                    _answerShapeTween = target.transform.DOMoveX(8.5f, 0.25f).SetEase(Ease.OutExpo);
                }
            }

            else if (type == MouseEventType.EXIT)
            {
                if (_answerShapeTween != null)
                {
                    _answerShapeTween.Kill();
                    _answerShapeTween = null;
                }
                target.transform.DOKill();
                target.transform.DOMoveX(9, 0.25f).SetEase(Ease.InOutExpo);
            }

        }
    }

    private void EffectCompleted(ParticleSystemEvent target)
    {
        //increase counter - get new one
        asked++;
        // With toAsk 6, the sixth completed effect makes asked 6 and calls die(1) instead of
        // fading.
        if (asked >= toAsk)
        {
            Debug.Log("GAME OVER!");
            die(1);
            return;
        }

        _fsScreen.FadeInOut(0.7f, 0.5f);
    }
}
