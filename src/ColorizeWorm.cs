/*
 * Runs a worm-colouring game: a paper slides in showing a count from 1 to 3 and a colour, the
 * player clicks that many uncoloured worm circles (each click sends a pencil sprite to colour it)
 * and confirms with the OK button. A correct count subtracts from circlesToColorRemaining, then
 * either slides the paper out and asks again or, once nothing remains, plays a burst of effects
 * and ends as a win. A wrong, non-empty count costs a life and uncolours that round's circles.
 * Clicks stay blocked by canClick until the paper has arrived.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using EduUtils;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.Sound;
using Visual = EduUtils.Visual;

public class ColorizeWorm : FendeTo_MainGameScript
{
    public float chanceForNumberOne = 0.25f;

    public float pensulaMoveSpeed = 0.3f;

    public float paperMoveSpeed = 0.5f;

    public EduUtils.GameUtil.LifeHUD lifeHUD;

    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;
    public Visual.ParticleSystemCleaner goodEffect;


    public Transform paper;
    public Visual.ObjectSequence pensulaPrefab;
    public Transform pensulaOriginalPosition;

    public Visual.ObjectSequence number;
    public Visual.ObjectSequence color;

    public GameObject okButton;
    public SpriteRenderer okButtonRenderer;

    public Visual.ObjectSequence[] wormCircles;

    /// <summary>
    /// Cleared while a pencil animation runs, so OK can't be checked before that circle's colour
    /// has landed.
    /// </summary>
    bool canClick;
    bool canOkButtonBeClicked = true;

    int circlesToColorRemaining;
    int numberAsked;
    int colorIndex;

    EduUtils.GameUtil.Randomizer rndColor;

    /// <summary>
    /// Circles coloured in the current round only; DoAsk replaces the list, so circles from earlier
    /// rounds stay coloured and can't be toggled off.
    /// </summary>
    List<Visual.ObjectSequence> currentlyColoredCircles;
    /// <summary>
    /// Circles a pencil is currently moving to, so a second click during the animation doesn't
    /// start another pencil.
    /// </summary>
    List<Visual.ObjectSequence> circlesUnderPensula = new List<Visual.ObjectSequence>();

    float paperOriginalPositionY;

    SoundManager _sManager;
    SoundClip _goodFXSoundclip;
    SoundClip _badFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        foreach (Visual.ObjectSequence wc in wormCircles)
        {
            wc.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += WormCircleMouseEvent;
        }

        okButton.AddComponent<MouseEventSystem>().MouseEvent += OkButtonClicked;
        paperOriginalPositionY = paper.position.y;

        rndColor = new EduUtils.GameUtil.Randomizer(color.children, true);
        circlesToColorRemaining = wormCircles.Length;

        DoAsk();
    }

    void DoAsk()
    {
        currentlyColoredCircles = new List<Visual.ObjectSequence>();

        // Two independent rolls: with the default 0.25 the count is 1 a quarter of the time,
        // otherwise 2 or 3 with equal odds, about 0.375 each.
        if (Random.Range(0f, 1f) < chanceForNumberOne)
        {
            numberAsked = 1;
        }
        else if (Random.Range(0f, 1f) > .5f)
        {
            numberAsked = 2;
        }
        else
        {
            numberAsked = 3;
        }

        // Clamps the count to what is left: with 8 circles, 2 remaining and 3 asked, 8 - (8 - 2)
        // gives 2.
        if (circlesToColorRemaining - numberAsked < 0)
        {
            numberAsked = wormCircles.Length - (wormCircles.Length - circlesToColorRemaining);
        }

        // The child index is numberAsked - 1, so asking for 3 shows child 2.
        number.setCurrentChildIndex(numberAsked - 1);
        colorIndex = rndColor.getRandom();
        color.setCurrentChildIndex(colorIndex);

        paper.DOMoveY(4.19f, paperMoveSpeed).SetEase(Ease.Linear).OnComplete(StartRound);
    }

    void StartRound()
    {
        canOkButtonBeClicked = true;
        canClick = true;
    }

    void WormCircleMouseEvent(Visual.ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && canClick)
        {
            // A circle at child 0 is uncoloured; clicking a circle coloured this round toggles it
            // back instead.
            if (target.CurrentChildIndex == 0 && !circlesUnderPensula.Contains(target))
            {
                canOkButtonBeClicked = false;
                StartPensulaAnimation(target);
            }
            else
            {
                if (currentlyColoredCircles.Contains(target))
                {
                    target.setCurrentChildIndex(0);
                    currentlyColoredCircles.Remove(target);
                }
            }
        }
    }

    void StartPensulaAnimation(Visual.ObjectSequence target)
    {
        Visual.ObjectSequence pensula = Instantiate(pensulaPrefab, pensulaOriginalPosition.position, Quaternion.identity);
        // The lifetime covers the move out, the half-length shake and the move back (2.5 times
        // pensulaMoveSpeed) with some margin.
        Destroy(pensula.gameObject, pensulaMoveSpeed * 3);

        pensula.setCurrentChildIndex(colorIndex);
        circlesUnderPensula.Add(target);

        pensula.transform.DOMove(target.transform.position, pensulaMoveSpeed).SetEase(Ease.Linear).OnComplete(() =>
        {
            pensula.transform.DOShakePosition(pensulaMoveSpeed / 2, new Vector3(1, 0, 0), 0, 0f).OnComplete(() => 
            {
                // Circle child 0 is the uncoloured sprite, so colour n is child n + 1, while the
                // pencil uses child n.
                target.setCurrentChildIndex(colorIndex + 1);
                circlesUnderPensula.Remove(target);

                currentlyColoredCircles.Add(target);

                canOkButtonBeClicked = true;

                pensula.transform.DOMove(pensulaOriginalPosition.position, pensulaMoveSpeed).SetEase(Ease.Linear);
            });
        });
    }

    void OkButtonClicked(GameObject target, MouseEventType type)
    {
        if(type == MouseEventType.CLICK && canClick && canOkButtonBeClicked)
        {
            ChangeOkButtonColor(Color.grey);
            StartCoroutine(ChangeOkButtonColorBack());

            // Only the count is checked, because every circle coloured this round is painted with
            // colorIndex.
            if (currentlyColoredCircles.Count == numberAsked)
            {
                canClick = false;
                Debug.Log("Good click!");
                _goodFXSoundclip.Play();
                circlesToColorRemaining -= numberAsked;
                Debug.Log("circlesToColorRemaining: " + circlesToColorRemaining);

                Instantiate(goodEffect, target.transform.position, Quaternion.identity);

                if (circlesToColorRemaining <= 0)
                {
                    _goodFXSoundclip.Play();
                    // Final win: twenty effects at random points within x -8..8 and y -4..2, then
                    // one at the origin whose ParticleSystemDone calls EndGame.
                    for (int i = 0; i < 20; i++)
                    {
                        Instantiate(goodEffect, new Vector3(Random.Range(-8f, 8f), Random.Range(-4f, 2f), 0), Quaternion.identity);
                    }
                    Instantiate(goodEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGame;
                }
                else
                {
                    paper.DOMoveY(paperOriginalPositionY, paperMoveSpeed).SetEase(Ease.Linear).OnComplete(DoAsk);
                }
            }
            else
            {
                // Pressing OK with nothing coloured costs no life; otherwise a life is lost and
                // this round's circles are reset to uncoloured.
                if(currentlyColoredCircles.Count > 0)
                {
                    if (lifeHUD.decreaseLifes() <= 0)
                    {
                        canClick = false;
                        Debug.Log("END GAME BAD!");
                        die(0);
                    }
                    Debug.Log("Bad click!");
                    _badFXSoundclip.Play();
                    foreach (Visual.ObjectSequence csc in currentlyColoredCircles)
                    {
                        csc.setCurrentChildIndex(0);
                    }
                    currentlyColoredCircles = new List<Visual.ObjectSequence>();
                }
            }
        }
    }

    void ChangeOkButtonColor(Color color)
    {
        okButtonRenderer.color = color;
    }

    /// <summary>
    /// Restores the button colour 0.1 seconds after the grey flash.
    /// </summary>
    IEnumerator ChangeOkButtonColorBack()
    {
        yield return new WaitForSeconds(0.1f);
        ChangeOkButtonColor(Color.white);
    }

    void EndGame(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        die(1);
    }
}
