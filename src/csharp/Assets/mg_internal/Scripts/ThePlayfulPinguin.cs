/*
 * Runs a pairing game. _pinguinIgloo[0] is the prompt showing a shape, and the other entries are
 * answer igloos, one of which shows its partner. Shapes pair by index, with each even index paired
 * to the next odd one, so the partner of 2 is 3 and that of 5 is 4. StartGame sets the prompt,
 * shuffles the partner and two distractors onto the igloos, animates them in and then opens
 * clicks. OnIglooClick scores clicks and handles hover scaling, and a correct answer animates
 * everything away before the next StartGame or a win. Each listen button plays the voice clip of
 * the igloo at the same array index.
 */
using UnityEngine;
using DG.Tweening;
using EduUtils.Visual;
using System.Threading.Tasks;
using EduUtils.GameUtil;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.Common;
using System;
using EduUtils.Sound;

public class ThePlayfulPinguin : FendeTo_MainGameScript
{
    #region public fields
    [Header("LifeHUD")]
    public EduUtils.GameUtil.LifeHUD lifeHUD;
    [Header("AudioCLips")]
    public AudioClip[] _audioClips;
    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;
    [Space(20)]
    [Header("Particles")]
    public ParticleSystemCleaner goodEffect;
    /// <summary>
    /// The grayscale material marks igloos answered wrongly; StartGame puts _defaultMaterial back
    /// on all of them.
    /// </summary>
    public Material _grayScaleMaterial;
    public Material _defaultMaterial;
    [Space(10)]
    public ObjectSequence[] _pinguinIgloo;
    public GameObject[] _listenButtons;
    #endregion
    #region private fields
    private Randomizer _iglooTypeRandomnes;
    private bool _canClick;
    private SoundManager _sManager;
    private SoundClip _goodFXSoundClip;
    private SoundClip _badFXSoundClip;
    private List<ObjectSequence> _badIgloos;
    /// <summary>
    /// One hover tween is shared by all igloos: SetScaled starts it only when none is set, and
    /// SetAsNormal clears it.
    /// </summary>
    private Tween overTween;

    #endregion
    // Start is called before the first frame update
    public void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundClip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundClip = _sManager.addSound(_badFXClip, "SFX");
        // The returned clips are not kept; PlaySound adds a clip again by index whenever a listen
        // button is used.
        _sManager.addSounds(_audioClips, "VOICE");
        foreach (GameObject target in _listenButtons)
        {
            target.AddComponent<MouseEventSystem>().MouseEvent += OnListenClick;
        }
        // Index 0 is the prompt and gets no click handler; only entries from 1 on are answers.
        for (int i = 1; i < _pinguinIgloo.Length; i++)
        {
            _pinguinIgloo[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += OnIglooClick;
        }
        _iglooTypeRandomnes = new Randomizer(_pinguinIgloo[0].children);
        // Mouse move capture is switched on because hover scaling below reacts to ENTER, OVER and
        // EXIT events.
        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
        StartGame();
    }

     async void OnIglooClick(ObjectSequence target, MouseEventType type) {
        if(type == MouseEventType.UP && _canClick) {
            uint currentCloneIndex = _pinguinIgloo[0].CurrentChildIndex;
            //find correct index
            int randomSign = currentCloneIndex % 2 == 0 ? 1 : -1;
            int correctIndex =(int)(currentCloneIndex + randomSign);
            if(correctIndex == target.CurrentChildIndex) {
                // Clicks are closed before the awaits, so no second answer is scored while the
                // animation runs.
                _canClick = false;
                //good one
                Debug.Log("Good");

                Instantiate(goodEffect, target.transform.position, Quaternion.identity);

                // Stops any voice clip from a listen button before the success sound plays.
                _sManager.StopAll();
                _sManager.CleanUp();

                _goodFXSoundClip.Play();

                //good one ,move igloo down and other ones aswell
                foreach (var item in _pinguinIgloo)
                {
                    if(item != target && item != _pinguinIgloo[0]) {
                        item.transform.DOMoveY(-8, 0.5f).SetEase (Ease.InOutBack);
                    }
                }
                foreach (var item in _listenButtons)
                {
                    item.transform.DOScale(0, 0.25f);
                }
                // The correct igloo stays alone for 1.5 s before it and the prompt leave; the
                // later 0.5 s wait matches the length of those moves.
                await Task.Delay(1500);
                //and wait then remove
                target.transform.DOMoveY(-8, 0.5f).SetEase(Ease.InOutBack);
                _pinguinIgloo[0].transform.DOMoveY(8, 0.5f).SetEase(Ease.InOutBack);
                await Task.Delay(500);
                
                // Each prompt shape comes from the prompt randomizer, and the game is won once it
                // has no numbers left; otherwise the next turn starts after 0.2 s.
                if(!_iglooTypeRandomnes.randomRule.hasNumbersLeft()) {
                    //if no random icons left complete game as win
                    Debug.Log("GAME OVER!");
                    die(1);
                    return;
                } else {
                    //current game is completed, new turn!
                    Invoke("StartGame", 0.2f);
                }
            } else {
                // An igloo already marked wrong is ignored, so it costs at most one life per turn.
                if(_badIgloos.Contains(target)) {
                    return;
                }
                if(lifeHUD.decreaseLifes() <= 0) {
                    Debug.Log("END GAME BAD!");
                    die(0);
                    return;
                } else {
                    _badIgloos.Add(target);
                    target.CurrentChild.GetComponent<SpriteRenderer>().material = _grayScaleMaterial;
                    Debug.Log("Bad!");
                    // Stops its tweens and eases it back to scale 1; being in _badIgloos keeps the
                    // hover code from growing it again.
                    target.transform.DOKill(false);
                    overTween = null;
                    target.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.InOutExpo);
                    _badFXSoundClip.Play();
                }
            }
            SetAsNormal(target.transform);
        } if(_canClick && !_badIgloos.Contains(target)) {
             if(type == MouseEventType.ENTER || type == MouseEventType.OVER) {
                SetScaled(target.transform);
             } else if(type == MouseEventType.EXIT) {
                SetAsNormal(target.transform);
             }
        }
    }

    /// <summary>
    /// Kills the shared hover tween and every tween on the target, including a running move, then
    /// eases the target back to scale 1.
    /// </summary>
    private void SetAsNormal(Transform target) {
        overTween.Kill(false);
        overTween = null;
        target.DOKill(false);
        target.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.InOutExpo);
    }

    private void SetScaled(Transform target) {
        // The null check keeps repeated ENTER or OVER events from restarting the grow tween.
        if(overTween == null) {
            target.transform.DOKill(false);
            overTween = target.transform.DOScale(1.05f, 0.25f).SetEase(Ease.OutExpo);
        }
    }

    private void OnListenClick(GameObject target, MouseEventType type) {
        if(type == MouseEventType.UP && _canClick) {
            // The button's position in _listenButtons selects the igloo, so both arrays must be in
            // the same order; the igloo's current child index then selects the clip.
            int currentGoodShape = (int)_pinguinIgloo[Array.IndexOf(_listenButtons, target)].CurrentChildIndex;
           PlaySound(currentGoodShape);
        }
    }

    private void PlaySound(int soundIndex) {
        // Stops and cleans up first so clips do not overlap, then adds the clip anew and plays it.
        _sManager.StopAll();
        _sManager.CleanUp();
        _sManager.addSound(_audioClips[soundIndex]).Play();
    }

    async void StartGame() {
        _badIgloos = new List<ObjectSequence>();
        int currentGoodShape = _iglooTypeRandomnes.getRandom();
        // Same pairing rule as in OnIglooClick.
        int randomSign = currentGoodShape % 2 == 0 ? 1 : -1;
        int correctIndex =currentGoodShape + randomSign;
        Randomizer iglooRandomizer = new Randomizer(_pinguinIgloo[0].children);
        //add correct icon index and the next one that will be spawned !important
        iglooRandomizer.randomRule.addBlock(currentGoodShape);
        // Blocking the prompt and its partner keeps the distractors from showing either one; a
        // prompt of 0 also excludes 4, and a prompt of 4 excludes 0.
        iglooRandomizer.randomRule.addBlock(correctIndex);
        if(currentGoodShape == 0) {
            iglooRandomizer.randomRule.addBlock(4);
        } else if(currentGoodShape == 4) {
            iglooRandomizer.randomRule.addBlock(0);
        }
        // There is one entry per answer igloo, so _pinguinIgloo can hold at most four entries for
        // the loop below to stay in range.
        List<int> numbers = new List<int> 
        {
             correctIndex, //set this as first always
            iglooRandomizer.getRandom(),
            iglooRandomizer.getRandom()
        };
        
        // The prompt drops into place from y 8 to y 3.
        _pinguinIgloo[0].setCurrentChildIndex(currentGoodShape);
        _pinguinIgloo[0].transform.DOMoveY(3, 0.5f).SetEase(Ease.OutBack).From(8f);

        //do circle/shuffle
        ArrayUtils.randomizeList(ref numbers);
        
        for (int i = 1; i < _pinguinIgloo.Length; i++)
        {
            ObjectSequence igloo = _pinguinIgloo[i];
            igloo.setCurrentChildIndex(numbers[i - 1]);
            // Each answer igloo rises from y -8 to y -3, staggered by 0.1 s per index; ForceInit
            // applies the From position at once, before the delay runs.
            igloo.transform.DOKill();
            igloo.transform.DOMoveY(-3, 0.5f).SetDelay(i * 0.1f).SetEase(Ease.OutBack).From(-8f).ForceInit();
        }

        foreach (var item in _pinguinIgloo)
        {
            // Removes the grayscale material left by wrong answers in the previous turn.
            item.CurrentChild.GetComponent<SpriteRenderer>().material = _defaultMaterial;
        }


        // Listen buttons pop in after the igloos have arrived, and clicks open half a second
        // later, once that pop has finished.
        await Task.Delay(1000);

        foreach (var item in _listenButtons)
        {
            item.transform.DOScale(0.73f, 0.5f).From(0).SetEase(Ease.OutBack);
        }

        await Task.Delay(500);
        _canClick = true;
    }
}
