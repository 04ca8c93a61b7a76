/*
 * Runs a flower-matching game over several vases that are shown one at a time. DoAsk gives every
 * flower circle a random flower and fills each vase with one or two starting flowers, hiding all
 * vases but the first. Clicking a circle reveals the hidden flower of the same name in the current
 * vase. Once three are visible, a particle effect plays, and GoodEffectDone greys that vase and
 * shows the next. Wrong clicks cost lives; die(0) follows the last life, and die(1) follows the
 * last vase.
 */
using System.Collections.Generic;
using UnityEngine;

using EduUtils;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Events;

public class FlowersDisplay : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD;
    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;
    public ObjectSequence[] vases;
    public ObjectSequence[] flowerCircles;
    public MultiDimensionalGameObjectArray[] flowersInVases;
    public ParticleSystemCleaner goodEffect;

    private bool canClick;
    private Randomizer rndFlowerCircle;
    private Randomizer rndFlowerInVases;
    private Randomizer rndTopVases;
    private Randomizer rndBottomVases;
    /// <summary>
    /// Circles clicked wrongly for the current vase; it is reset for each vase, so a wrong circle
    /// costs one life per vase.
    /// </summary>
    private List<ObjectSequence> alreadyClicked;
    /// <summary>
    /// Index of the vase being filled; the click handler and its lookups work only on this vase.
    /// </summary>
    private int currentVaseIndex;

    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        // Circles and vases all draw indices from the first entry's children or elements, so every
        // entry must share that layout.
        rndFlowerCircle = new Randomizer(flowerCircles[0].children, true);
        rndFlowerInVases = new Randomizer(flowersInVases[0].elements, true);
        rndTopVases = new Randomizer(0, 1, true);
        rndBottomVases = new Randomizer(2, 3, true);

        foreach (ObjectSequence o in flowerCircles)
        {
            SequenceMouseEvent seqMes = o.gameObject.AddComponent<SequenceMouseEvent>();
            seqMes.MouseEvent += new GenericMouseEvent<ObjectSequence>.MouseDelegate(FlowerCircleClicked);
        }

        currentVaseIndex = 0;
        DoAsk();
    }

    void DoAsk()
    {
        alreadyClicked = new List<ObjectSequence>();

        foreach (ObjectSequence s in flowerCircles)
        {
            s.setCurrentChildIndex(rndFlowerCircle.getRandom(false));
        }


        int int1, int2;
        // Stores each starting pair as a key in both orders so no two vases start with the same
        // flowers. For example, flowers 3 and 5 add 3_5 and 5_3, and a lone flower 4 adds 4_-1 and
        // -1_4.
        List<string> generatedVases = new List<string>();
        for (int i = 0; i < vases.Length; i++)
        {
            // Vases 0 and 2 take their sprite index from rndTopVases, the others from
            // rndBottomVases.
            if (i == 0 || i == 2)
            {
                vases[i].setCurrentChildIndex(rndTopVases.getRandom(false));
            }
            else
            {
                vases[i].setCurrentChildIndex(rndBottomVases.getRandom(false));
            }
            string checkInt;
            do
            {
                int1 = rndFlowerInVases.getRandom(false);

                int2 = -1;
                // About half the vases start with a second flower; otherwise int2 stays -1.
                if (Random.Range(0.0f, 1.0f) > 0.5f)
                {
                    int2 = rndFlowerInVases.getRandom(false);
                }

                checkInt = int1.ToString() + "_" + int2.ToString();
            }
            while (generatedVases.Contains(checkInt));

            generatedVases.Add(checkInt);
            generatedVases.Add(int2.ToString() + "_" + int1.ToString());

            flowersInVases[i][int1].SetActive(true);
            if (int2 > -1)
            {
                flowersInVases[i][int2].SetActive(true);
            }


            if (i > 0)
            {
                vases[i].gameObject.SetActive(false);
            }
        }
        canClick = true;
    }

    void ColorizeVase(int vaseIndex, Color color)
    {
        SpriteRenderer sr = vases[vaseIndex].CurrentChild.GetComponent<SpriteRenderer>();
        if (sr.color != color)
        {
            sr.color = color;
        }

        for (int i = 0; i < flowersInVases[vaseIndex].elements.Length; i++)
        {
            if (flowersInVases[vaseIndex][i].activeSelf)
            {
                SpriteRenderer sr2 = flowersInVases[vaseIndex][i].GetComponent<SpriteRenderer>();
                if (sr2.color != color)
                {
                    sr2.color = color;
                }
            }
        }
    }

    void FlowerCircleClicked(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.MouseDown)
        {
            if (canClick)
            {
                if (!alreadyClicked.Contains(target))
                {
                    // Correct circles are not added to alreadyClicked; the flower they reveal
                    // becomes active, so the lookup will not match it again.
                    GameObject flowerinVase = FindCircleFlowerInVase(target.CurrentChild.name);

                    if (flowerinVase != null)
                    {
                        flowerinVase.SetActive(true);
                        Debug.Log("Good click!");
                        _goodFXSoundclip.Play();
                        Instantiate(goodEffect, target.transform.position, Quaternion.identity);

                        // A vase is done at three visible flowers. One that started with a single
                        // flower needs two correct clicks, and one with two needs one.
                        if (CountVisibleFlowersInVase(currentVaseIndex) >= 3)
                        {
                            // Input stays off until GoodEffectDone moves on, so clicks during the
                            // effect do nothing.
                            canClick = false;

                            ParticleSystemCleaner psc = Instantiate(goodEffect, vases[currentVaseIndex].transform.position, Quaternion.identity);
                            psc.ParticleSystemDone += new ParticleSystemEvent.ParticlySystemDoneDelegate(GoodEffectDone);
                        }


                    }
                    else
                    {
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
        }
    }

    void GoodEffectDone(ParticleSystemEvent target)
    {

        // The finished vase and its visible flowers are tinted dark grey before the next vase
        // appears.
        Color color = new Color(0.25f, 0.25f, 0.25f);
        ColorizeVase(currentVaseIndex, color);
        currentVaseIndex++;

        if (currentVaseIndex >= vases.Length)
        {
            Debug.Log("END GAME GOOD!");
            die(1);
        }
        else
        {
            vases[currentVaseIndex].gameObject.SetActive(true);
            alreadyClicked = new List<ObjectSequence>();
            canClick = true;
        }
    }

    /// <summary>
    /// Returns the first hidden flower in the current vase whose name matches the circle's shown
    /// child, or null, which the caller treats as a wrong click.
    /// </summary>
    GameObject FindCircleFlowerInVase(string circleFlowerName)
    {
        GameObject objectFund = null;

        for (int i = 0; i < flowersInVases[currentVaseIndex].elements.Length; i++)
        {
            if (!flowersInVases[currentVaseIndex][i].activeSelf && flowersInVases[currentVaseIndex][i].name == circleFlowerName)
            {
                objectFund = flowersInVases[currentVaseIndex][i];
                break;
            }
        }

        return objectFund;
    }

    /// <summary>
    /// The parameter shadows the field of the same name, so the count uses the argument.
    /// </summary>
    int CountVisibleFlowersInVase(int currentVaseIndex)
    {
        int count = 0;

        for (int i = 0; i < flowersInVases[currentVaseIndex].elements.Length; i++)
        {
            if (flowersInVases[currentVaseIndex][i].activeSelf)
            {
                count++;
            }
        }

        return count;
    }
}
