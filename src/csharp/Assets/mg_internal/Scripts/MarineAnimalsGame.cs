/*
 * Runs a marine-animal recognition game over a fixed set of fish slots. Each round a voice clip
 * names one fish type, two or three picked slots show that type, and the other slots show two
 * other types. The player must click every matching fish. DoAsk builds a round from type and slot
 * randomizers, FishClicked scores clicks against goodFishIndex and lifeHUD, and after toAsk rounds
 * the game ends as a win. Between rounds a fade runs, and FSCreen_FadeEvent rebuilds the board
 * while the screen is covered. canClick blocks clicks once a round is finished or the game is
 * lost.
 */
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarineAnimalsGame : FendeTo_MainGameScript
{
    #region public fields
    [Header("LifeHUD")]
    public EduUtils.GameUtil.LifeHUD lifeHUD;
    public int toAsk = 3;

    [Space(20)]
    [Header("Sounds")]
    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;

    [Header("Particles")]
    public ParticleSystemCleaner goodEffect;
    public GameObject relistenButton;

    [Header("Fish Arrays")]
    public ObjectSequence[] allFish;
    /// <summary>
    /// Entries of topFish and bottomFish must be the same objects as in allFish, because DoAsk
    /// finds the good slots with goodFishList.Contains on allFish entries.
    /// </summary>
    public ObjectSequence[] topFish;
    public ObjectSequence[] bottomFish;
    #endregion
    #region private fields
    [SerializeField]
    private int asked;
    private bool canClick;
    private Randomizer rndFish;
    private Randomizer rndTopFish;
    private Randomizer rndBottomFish;
    private Randomizer rndTopFishType;
    private Randomizer rndBottomFishType;
    private int goodFishIndex;
    private int badFishIndex1;
    private int badFishIndex2;
    private int goodFishCount;
    private List<ObjectSequence> alreadyClicked;
    private int goodFishClicked;
    private FadeScreen FSCreen;
    private int goodFishSoundIndex;
    /// <summary>
    /// Types already asked this game; DoAsk never picks one of them as the target again.
    /// </summary>
    private List<int> usedGoodFishIndexes;
    private EduUtils.Sound.SoundManager _sManager;
    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;
    #endregion
    // Start is called before the first frame update
   void Start()
   {
        SoundManager.reset();
        _sManager = EduUtils.Sound.SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        rndFish = new Randomizer(0, topFish.Length + bottomFish.Length, true);
        rndTopFish = new Randomizer(topFish, true);
        rndBottomFish = new Randomizer(bottomFish, true);

        // DoAsk treats any type index up to 3 as a topFish type and any larger one as a bottomFish
        // type, so these ranges and the two slot arrays must agree.
        rndTopFishType = new Randomizer(0, 3, true);
        rndBottomFishType = new Randomizer(4, 6, true);

        relistenButton.AddComponent<MouseEventSystem>().MouseEvent += DoRelisten;
       foreach (ObjectSequence target in allFish)
       {
            // Every slot, good or bad, reports to FishClicked, which tells them apart by the
            // slot's current child index.
            target.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += FishClicked; 
       }

        usedGoodFishIndexes = new List<int>();
        // The fade starts invisible, so the first round shows at once; its FadeEvent drives every
        // later round change.
        FSCreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        FSCreen.FadeEvent += FSCreen_FadeEvent;

        DoAsk();
   }

    private void DoAsk() {
        alreadyClicked = new List<ObjectSequence>();
        goodFishClicked = 0;
        //get good fish
        do
        {
            // A coin flip chooses between a top and a bottom type, and the loop redraws until an
            // unasked type comes up. toAsk must therefore not exceed the number of types, or this
            // loop never ends.
            if(UnityEngine.Random.Range(0f,1f) <= 0.5f) {
                goodFishIndex = rndTopFishType.getRandom();
            } else {
                goodFishIndex = rndBottomFishType.getRandom();
            }
        } while (usedGoodFishIndexes.Contains(goodFishIndex));
        usedGoodFishIndexes.Add(goodFishIndex);
        Debug.Log("goodFishIndex: " + goodFishIndex);
        // Voice clips are indexed by type index, so _clips must follow the type order.
        _soundClips[goodFishIndex].Play();
        //get first bad fish(random)
        do
        {
            badFishIndex1 = UnityEngine.Random.Range(0f,1f) <= 0.5f ? rndTopFishType.getRandom() : rndBottomFishType.getRandom();

        } while(badFishIndex1 == goodFishIndex);
        Debug.Log("badFishIndex1: " + badFishIndex1);
        //get second bad fish(random)
        do
        {
            // The second bad type must differ from both the target and the first bad type.
            badFishIndex2 = UnityEngine.Random.Range(0f,1f) <= 0.5f ? rndTopFishType.getRandom() : rndBottomFishType.getRandom();
        } while(badFishIndex2 == goodFishIndex || badFishIndex2 == badFishIndex1);
        Debug.Log("badFishIndex2: " + badFishIndex2);
        List<ObjectSequence> goodFishList = new List<ObjectSequence>();
        // Two or three good fish, each with probability one half.
        goodFishCount = UnityEngine.Random.Range(0f, 1f) <= 0.5f ? 2 : 3;
        Debug.Log("good fish count: " + goodFishCount);
        
        ObjectSequence[] goodParentArray = goodFishIndex <= 3 ?topFish : bottomFish;
        for (int i = 0; i < goodFishCount; i++)
        {
            //get random fish from goodFishIndex
            int randomFish = goodFishIndex <= 3 ? rndTopFish.getRandom() : rndBottomFish.getRandom();
            goodFishList.Add(goodParentArray[randomFish]);
            // Re-shows slots hidden by a good click in an earlier round.
            if(!goodParentArray[randomFish].gameObject.activeSelf) {
                goodParentArray[randomFish].gameObject.SetActive(true);
            }

            //set selectedr clone with type
            goodParentArray[randomFish].setCurrentChildIndex(goodFishIndex);
            Debug.Log("goodFish name: " + goodParentArray[randomFish].CurrentChild.name);

            //set colored version of fish ! second object sequence
            ObjectSequence seq = goodParentArray[randomFish].CurrentChild.GetComponent<ObjectSequence>();
            // Only clones that carry a nested ObjectSequence get child 0 selected; others are left
            // as they are.
            if(seq != null) {
                seq.setCurrentChildIndex(0);
            }
            
        }

        int counter = 0;
        // full is 3 or 4 and counter starts at 0, so the first full+1 non-good slots get the first
        // bad type. With full 3, four slots show badFishIndex1 and all later ones show
        // badFishIndex2.
        int full = UnityEngine.Random.Range(3,5);
        for (int i = 0; i < allFish.Length; i++)
        {
            // Good slots were already set above and are skipped here.
            if(!goodFishList.Contains(allFish[i])) {
                int selectedBadfish;
                if(counter <= full) {
                    selectedBadfish = badFishIndex1;
                    counter++;
                }else {
                    selectedBadfish = badFishIndex2;
                }
                if(!allFish[i].gameObject.activeSelf) {
                    allFish[i].gameObject.SetActive(true);
                }

                allFish[i].setCurrentChildIndex(selectedBadfish);
                //gray version set
                ObjectSequence seq = allFish[i].CurrentChild.GetComponent<ObjectSequence>();
                if(seq != null) {
                seq.setCurrentChildIndex(0);
                }
            }
        }

        // All randomizers are reset at the end of a round, so the next round can draw every slot
        // and type again. Repeating a target is prevented by usedGoodFishIndexes instead.
        rndFish.randomRule.Reset();
        rndTopFish.randomRule.Reset();
        rndBottomFish.randomRule.Reset();
        rndTopFishType.randomRule.Reset();
        rndBottomFishType.randomRule.Reset();

        canClick = true;
    }

    #region mouse events
    private void FishClicked(ObjectSequence target, MouseEventType type) {
        // Only mouse release counts, and a wrong slot already clicked this round is ignored, so it
        // costs at most one life.
        if(type == MouseEventType.UP && canClick && !alreadyClicked.Contains(target)) {
            if(target.CurrentChildIndex == goodFishIndex) {
                Debug.Log("Good click!");
                _goodFXSoundclip.Play();
                Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                // The fish stays hidden until DoAsk activates the slot again in a later round.
                target.gameObject.SetActive(false);
                goodFishClicked++;
                // With goodFishCount 3, the round ends on the third good click.
                if(goodFishClicked >= goodFishCount) {
                    canClick = false;
                    asked++;
                    if (asked >= toAsk)
                    {
                        //GameOver
                        Debug.Log("END GAME GOOD!");
                        //done
                        die(1);
                    }
                    else
                    {
                        // FSCreen_FadeEvent builds the next round once this fade reports VISIBLE.
                        FSCreen.FadeInOut(0.4f, 0.7f);
                    }
                }
            } else {
                if(lifeHUD.decreaseLifes() <= 0) {
                    canClick = false;
                    Debug.Log("END GAME BAD!");
                    //done
                    die(0);
                    return;
                }
                    Debug.Log("Bad click!");
                    _badFXSoundclip.Play();
                    alreadyClicked.Add(target);
            }
        }
    }
    private void DoRelisten(GameObject target, MouseEventType type) {
        // Replays the target's clip on release, but only while clicks are allowed and the clip is
        // not already playing.
        if(type == MouseEventType.UP && canClick && !_sManager.IsPlaying(_soundClips[goodFishIndex])) {
            _soundClips[goodFishIndex].Play();
        }
    }

    private void FSCreen_FadeEvent(FadeScreen target, FadeState state) {
        // On INVISIBLE clicks open again; on VISIBLE the board is rebuilt through DoAsk.
        if(state == FadeState.INVISIBLE) {
            canClick = true;
        } else if(state == FadeState.VISIBLE) {
            DoAsk();
        }
    }
    #endregion
}
