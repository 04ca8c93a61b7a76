/*
 * Runs a trash-sorting game: each trash sequence is set to a random paper, plastic or glass item,
 * and then one highlighted item at a time must be matched to the can whose object name appears in
 * that item's current child name. Start registers the sounds and can listeners and builds the
 * randomizers, and DoAsk fills the sequences. ShowNextCircle, TrashCanClicked and NextRound then
 * loop until the shared rndTrash reports no numbers left (win) or the lives run out (loss).
 */
using DG.Tweening;
using EduUtils.Events;
using System.Collections.Generic;
using UnityEngine;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Sound;

public class CollectTrash : FendeTo_MainGameScript
{

    public float trashMoveSpeed = 0.5f;

    public LifeHUD lifeHUD;

    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;

    public ParticleSystemCleaner goodEffect;

    public ObjectSequence[] trashSequences;

    public GameObject[] trashCircles;
    public GameObject[] trashCans;

    /// <summary>
    /// Gates clicks on the cans. It is false until the first circle is shown and during the
    /// fly-to-can tween, so the tween's callback still reads the same currentTrashIndex.
    /// </summary>
    bool canClick;

    Randomizer rndTrash;

    Randomizer rndPaperTrash;
    Randomizer rndPlasticTrash;
    Randomizer rndGlassTrash;

    /// <summary>
    /// Cans clicked wrongly in this round; they ignore further clicks until NextRound replaces the
    /// list.
    /// </summary>
    List<GameObject> alreadyClicked;

    int currentTrashIndex;
    SoundManager _sManager;
    SoundClip _goodFXSoundclip;
    SoundClip _badFXSoundclip;

    void Start ()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        foreach(GameObject tc in trashCans)
        {
            tc.AddComponent<MouseEventSystem>().MouseEvent += TrashCanClicked;
        }


        rndTrash = new Randomizer(trashSequences, true);
        rndPaperTrash = new Randomizer(0, 6, true);
        rndPlasticTrash = new Randomizer(7, 14, true);
        rndGlassTrash = new Randomizer(15, 19, true);

        DoAsk();
    }

    void DoAsk()
    {
        alreadyClicked = new List<GameObject>();

        // Sequences are filled in random order by draw position: the first two draws get paper
        // children, the next two plastic and all later ones glass, so six sequences give 2 paper,
        // 2 plastic and 2 glass.
        for (int i = 0; i < trashSequences.Length; i++)
        {
            int index = rndTrash.getRandom();
            if (i <= 1)
            {
                trashSequences[index].setCurrentChildIndex(rndPaperTrash.getRandom());
            }
            else if (i >= 2 && i <= 3)
            {
                trashSequences[index].setCurrentChildIndex(rndPlasticTrash.getRandom());
            }
            else if (i >= 4)
            {
                trashSequences[index].setCurrentChildIndex(rndGlassTrash.getRandom());
            }
        }
        ShowNextCircle();
    }

    void ShowNextCircle()
    {
        // Draws the round's item from the same rndTrash that ordered the filling in DoAsk.
        currentTrashIndex = rndTrash.getRandom();

        trashCircles[currentTrashIndex].SetActive(true);

        canClick = true;
    }

    void TrashCanClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && canClick && !alreadyClicked.Contains(target))
        {
            if (trashSequences[currentTrashIndex].CurrentChild.name.Contains(target.name))
            {
                canClick = false;
                Debug.Log("Good click!");
                _goodFXSoundclip.Play();

                Instantiate(goodEffect, target.transform.position, Quaternion.identity);

                trashCircles[currentTrashIndex].SetActive(false);

                trashSequences[currentTrashIndex].CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = 1;

                trashSequences[currentTrashIndex].transform.DOMove(target.transform.position, trashMoveSpeed).SetEase(Ease.Linear).OnComplete(() =>
                {
                    trashSequences[currentTrashIndex].gameObject.SetActive(false);
                    NextRound();
                });
            }
            else
            {
                // A wrong can costs a life; even the losing click still plays the bad sound and
                // locks that can.
                if (lifeHUD.decreaseLifes() <= 0)
                {
                    canClick = false;
                    Debug.Log("END GAME BAD!");
                    die(0);
                }
                Debug.Log("Bad click!");
                _badFXSoundclip.Play();
                alreadyClicked.Add(target);
            }
        }
    }

    void NextRound()
    {
        if (!rndTrash.randomRule.hasNumbersLeft())
        {
            Debug.Log("END GAME GOOD!");
            die(1);
        }
        else
        {
            alreadyClicked = new List<GameObject>();
            ShowNextCircle();
        }
    }
}
