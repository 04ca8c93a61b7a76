/*
 * Runs a find-the-missing-house game: three top houses show numbers in ascending or descending
 * order, one is hidden under a question panel, and the player clicks the bottom house whose number
 * matches the hidden one. A correct pick drops the other bottom houses, then grows and flies the
 * chosen house into the gap and plays an effect. When that effect ends, the game either finishes
 * as a win after toAsk rounds or fades the screen. The fade's VISIBLE event rebuilds the round
 * through DoAsk while the screen is covered, and its INVISIBLE event re-enables clicks. Wrong
 * picks cost a life and lock that house for the round.
 */
using DG.Tweening;
using EduUtils.Events;
using System.Collections.Generic;
using UnityEngine;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Visual.FadeScreen;
using EduUtils.Sound;

public class FindHouse : FendeTo_MainGameScript
{
    public float houseMoveSpeed = 1;

    public LifeHUD lifeHUD;

    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;

    public ParticleSystemCleaner goodEffect;

    public GameObject questionPanel;

    public GameObject[] upHouses;
    public ObjectSequence[] upHouseNumbers;
    public ObjectSequence[] upHouseHouses;

    public GameObject[] downHouses;
    public ObjectSequence[] downHouseNumbers;
    public ObjectSequence[] downHouseHouses;
    public SpriteRenderer[] downCircleRenderer;
    public GameObject[] downPanels;

    /// <summary>
    /// Rounds won so far; GoodEffectDone ends the game once it reaches toAsk.
    /// </summary>
    [SerializeField]
    int asked = 0;
    public int toAsk = 3;

    bool canClick;

    Randomizer rndNumber;
    Randomizer rndHouse;

    /// <summary>
    /// Start positions of the bottom houses, used by DoAsk to put back both the house that flew up
    /// and the ones that dropped.
    /// </summary>
    Vector3[] downHouseOriginalPositions;

    int currentHiddenUpHouseIndex;
    FadeScreen FSCreen;

    List<GameObject> alreadyClicked;
    SoundManager _sManager;
    SoundClip _goodFXSoundclip;
    SoundClip _badFXSoundclip;

    void Start ()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        // Both randomizers draw child indices based on the first top sequence, and those indices
        // are applied to every top and bottom sequence.
        rndNumber = new Randomizer(upHouseNumbers[0].children, true);

        rndHouse = new Randomizer(upHouseHouses[0].children, true);

        downHouseOriginalPositions = new Vector3[downHouses.Length];

        for (int i = 0; i < downHouses.Length; i++)
        {
            downHouses[i].gameObject.AddComponent<MouseEventSystem>().MouseEvent += DownHouseClicked;
            downHouseOriginalPositions[i] = downHouses[i].transform.position;
        }

        FSCreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        FSCreen.FadeEvent += FSCreen_FadeEvent;

        DoAsk();
	}

    void DoAsk()
    {
        alreadyClicked = new List<GameObject>();

        // Even odds of ascending (children 0, 1, 2) or descending (2, 1, 0) order on the top
        // numbers.
        if (Random.Range(0f, 1f) < .5f)
        {
            upHouseNumbers[0].setCurrentChildIndex(0);
            upHouseNumbers[1].setCurrentChildIndex(1);
            upHouseNumbers[2].setCurrentChildIndex(2);
        }
        else
        {
            upHouseNumbers[0].setCurrentChildIndex(2);
            upHouseNumbers[1].setCurrentChildIndex(1);
            upHouseNumbers[2].setCurrentChildIndex(0);
        }

        for (int i = 0; i < upHouseHouses.Length; i++)
        {
            if (!upHouses[i].activeSelf)
            {
                upHouses[i].SetActive(true);
            }

            upHouseHouses[i].setCurrentChildIndex(rndHouse.getRandom());
        }

        // Undoes the previous correct pick: the position, the 0.6 scale (set by a near-instant
        // tween, since the chosen house was grown to 1), and the panel that was hidden on it.
        for (int i = 0; i < downHouseHouses.Length; i++)
        {
            if (downHouses[i].transform.position != downHouseOriginalPositions[i])
            {
                downHouses[i].transform.position = downHouseOriginalPositions[i];
            }

            if (downHouses[i].transform.localScale.x != 0.6f)
            {
                downHouses[i].transform.DOScale(0.6f, 0.01f);
            }

            if (!downPanels[i].activeSelf)
            {
                downPanels[i].SetActive(true);
            }

            downHouseHouses[i].setCurrentChildIndex(rndHouse.getRandom());
            downHouseNumbers[i].setCurrentChildIndex(rndNumber.getRandom());
        }

        // Resetting rndHouse after the draws lets each round pick from all house sprites again,
        // while the top and bottom houses of one round share one draw sequence.
        rndHouse.randomRule.Reset();

        // Integer Random.Range excludes its maximum, so the hidden house is 0, 1 or 2.
        currentHiddenUpHouseIndex = Random.Range(0, 3);


        if (!questionPanel.activeSelf)
        {
            questionPanel.SetActive(true);
        }
        // Only x follows the hidden house; the panel keeps its own height and depth.
        questionPanel.transform.position = new Vector3(upHouses[currentHiddenUpHouseIndex].transform.position.x, questionPanel.transform.position.y, questionPanel.transform.position.z);

        upHouses[currentHiddenUpHouseIndex].SetActive(false);

        canClick = true;
    }

    void DownHouseClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && canClick && !alreadyClicked.Contains(target))
        {
            int targetIndex = System.Array.IndexOf(downHouses, target);

            // The match is by number child index, not by house sprite.
            if (downHouseNumbers[targetIndex].CurrentChildIndex == upHouseNumbers[currentHiddenUpHouseIndex].CurrentChildIndex)
            {
                canClick = false;
                Debug.Log("Good click!");

                questionPanel.SetActive(false);

                for (int i = 0; i < downHouses.Length; i++)
                {
                    if (i != targetIndex)
                    {
                        downHouses[i].transform.DOMoveY(-10, houseMoveSpeed).SetEase(Ease.Linear);
                    }
                }

                downPanels[targetIndex].SetActive(false);
                // For the flight, the chosen house, its number and its circle move to the
                // foreground3 sorting layer, and they go back to foreground2 on arrival.
                SpriteRenderer downHouseRenderer = downHouseHouses[targetIndex].CurrentChild.GetComponent<SpriteRenderer>();
                downHouseRenderer.sortingLayerName = "foreground3";
                SpriteRenderer downNumberRenderer = downHouseNumbers[targetIndex].CurrentChild.GetComponent<SpriteRenderer>();
                downNumberRenderer.sortingLayerName = "foreground3";
                downCircleRenderer[targetIndex].sortingLayerName = "foreground3";

                downHouses[targetIndex].transform.DOScale(1, houseMoveSpeed).SetEase(Ease.Linear);
                downHouses[targetIndex].transform.DOMove(upHouses[currentHiddenUpHouseIndex].transform.position, houseMoveSpeed).SetEase(Ease.Linear).OnComplete(() =>
                {
                    downHouseRenderer.sortingLayerName = "foreground2";
                    downNumberRenderer.sortingLayerName = "foreground2";
                    downCircleRenderer[targetIndex].sortingLayerName = "foreground2";
                    _goodFXSoundclip.Play();
                    // The next step waits for this effect to finish, through GoodEffectDone.
                    Instantiate(goodEffect, upHouseNumbers[currentHiddenUpHouseIndex].transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
                });
            }   
            else
            {
                // Even the losing click still plays the bad sound and locks the house.
                if(lifeHUD.decreaseLifes() <= 0)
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
    
    void GoodEffectDone(ParticleSystemEvent target)
    {
        asked++;

        if(asked >= toAsk)
        {
            canClick = false;
            Debug.Log("END GAME GOOD!");
            die(1);
        }
        else
        {
            // More rounds are left: fade in and out, with DoAsk running once the screen is fully
            // covered.
            FSCreen.FadeInOut(.4f, .7f);
        }
    }

    void FSCreen_FadeEvent(FadeScreen target, FadeState state)
    {
        if (state == FadeState.INVISIBLE)
        {
            canClick = true;
        }
        else if (state == FadeState.VISIBLE)
        {
            DoAsk();
        }
    }
}
