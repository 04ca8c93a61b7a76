/*
 * Runs a shape-matching game: a voice clip names a shape, fish are spawned with some carrying that
 * shape, and the player clicks the matching fish while wrong clicks cost lives on lifeHUD. Start
 * registers the sounds and randomizers, then DoAsk picks the target shape and calls SpawnFish to
 * place the fish. Fish report clicks to FishClicked and their destruction to FishDestroyed. When
 * enough destructions have been counted, the leftover fish are destroyed and DoAsk starts the next
 * round. currentGoodShapeCount is shared: SpawnFish counts it down to zero and FishDestroyed
 * counts it back up.
 */
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FishGeometricShapeGame : FendeTo_MainGameScript
{
    #region puslic fields
    public int _fishCount = 5;

    [Header("LifeHUD")]
    public EduUtils.GameUtil.LifeHUD lifeHUD;

    [Header("AudioClips")]
    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;

    [Header("Particles")]
    public ParticleSystemCleaner goodEffect;
    public GameObject relistenButton;

    [Space(10)]
    public Sprite[] _fishColoredSprites;
    public Transform[] _fishSpawnPositions;
    public Fish _fishPrefab;
    #endregion
    #region private fields
    private Randomizer _fishShapeRandom;
    private Randomizer _fishRandom;
    private List<Fish> _spawnedFish;
    private List<int> _shapesIndexList;

    private Randomizer rndShape;
    private int currentShapeIndex;
    private int currentGoodShapeAmmount;
    private int currentGoodShapeCount;
    private List<Fish> alreadyClicked;
    private bool canClick;
    private EduUtils.Sound.SoundManager _sManager;
    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;
    #endregion
     void Start()
    {
       SoundManager.reset();
       _sManager = EduUtils.Sound.SoundManager.getInstance();
       _soundClips = _sManager.addSounds(_clips, "VOICE");
       _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
       _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

       relistenButton.AddComponent<MouseEventSystem>().MouseEvent += DoRelisten;
       // Shape names come only from the first prefab child, and the chosen index is used on every
       // fish, so every variant's shape sequence must list the shapes in the same order.
       GameObject[] allShapes = _fishPrefab.children[0].GetComponentInChildren<ObjectSequence>().children;

       //very fish sequence object naming is the same, so if first one, then other will be same !
       _fishShapeRandom = new Randomizer(allShapes);
       // The drawn variant index also selects from _fishColoredSprites, so that array must line up
       // with the prefab's children.
       _fishRandom = new Randomizer(_fishPrefab.children);
       // rndShape picks each round's target shape; once it has no numbers left after a finished
       // round, FishDestroyed ends the game as a win.
       rndShape = new Randomizer(allShapes);

        DoAsk();
    }

    private void DoAsk() {
        alreadyClicked = new List<Fish>();
        currentShapeIndex = rndShape.getRandom();
        // Voice clips are indexed by shape index, so _clips must follow the order of the shape
        // sequence.
        _soundClips[currentShapeIndex].Play();
        GameObject[] allShapes = _fishPrefab.children[0].GetComponentInChildren<ObjectSequence>().children;
        Debug.Log("shape: " + allShapes[currentShapeIndex].name);

        //get random amount of good icons
        currentGoodShapeAmmount = UnityEngine.Random.Range(2,4);
        // Range with int arguments excludes the upper bound, so 2 or 3 good fish appear. The total
        // is kept separately because SpawnFish uses up currentGoodShapeCount, while FishDestroyed
        // compares against currentGoodShapeAmmount.
        currentGoodShapeCount = currentGoodShapeAmmount;

        //set now and can click
        canClick = true;

        //create fish
        SpawnFish();
    }

    async void SpawnFish() {
        _spawnedFish = new List<Fish>();
        _shapesIndexList = new List<int>();
        Randomizer positionRandomizer = new Randomizer(_fishSpawnPositions);
        for (int i = 0; i < _fishCount; i++)
        {
            Fish currentFish = Instantiate(_fishPrefab);
            Vector3 pos = _fishSpawnPositions[positionRandomizer.getRandom()].position;
            currentFish.transform.position = pos;
            _spawnedFish.Add(currentFish);
            //get random color of the fish
            if(!_fishRandom.randomRule.hasNumbersLeft()) {
                // Resetting an exhausted randomizer lets more fish spawn than there are variants;
                // the colours then repeat.
                _fishRandom.randomRule.Reset();
            }
            int fishSpriteIndex = _fishRandom.getRandom();
            Sprite fishSprite = _fishColoredSprites[fishSpriteIndex];
            //subscribe
            currentFish.OnFishClickDelegate += FishClicked;
            currentFish.OnFishDestroy += FishDestroyed;
            //get random shape and subscribe to it
            int fishShape;
            // The first fish get the target shape until the counter runs out. With 2 good and
            // _fishCount 5, fish 0 and 1 match and fish 2 to 4 get other shapes. The counter ends
            // at 0, which FishDestroyed relies on, and random spawn positions hide this ordering.
            if(currentGoodShapeCount > 0) {
                fishShape = currentShapeIndex; //make good
                currentGoodShapeCount--;
            } else {
                //make not good
                do
                {
                    // Redraws until the shape differs from the target, so no extra matching fish
                    // appear.
                    fishShape = _fishShapeRandom.getRandom(true);   
                }while(fishShape == currentShapeIndex);
            }
             _shapesIndexList.Add(fishShape);
            //initialize fish
            await currentFish.InitFish(fishShape, fishSpriteIndex, fishSprite);
        }
    }

    private void DoRelisten(GameObject target, MouseEventType type) {
        // Replays the prompt only on mouse release, while clicks are allowed and the clip is not
        // already playing, so taps cannot stack copies of it.
        if(type == MouseEventType.UP && canClick && !_sManager.IsPlaying(_soundClips[currentShapeIndex])) {
            _soundClips[currentShapeIndex].Play();
        }
    }
    #region
    private void FishDestroyed(Fish fish) {
        // Every reported destruction counts towards the round total, whatever the fish's shape.
        _spawnedFish.Remove(fish);
        currentGoodShapeCount++;
        // With 2 good fish the counter goes 0, 1, 2, and the round ends on the second destruction.
        if(currentGoodShapeCount >= currentGoodShapeAmmount) {
            //can`t click anymore can check for valid ask
            canClick = false;
            if(!rndShape.randomRule.hasNumbersLeft()) {
            //win
                Debug.Log("END GAME GOOD!");
                //done
                die(1);
                return;
            }
            //clear fishes , remove all left alive, if normal first click to last it leaves last and it can kill
             foreach (Fish item in _spawnedFish)
             {
                 Destroy(item.gameObject);
             }
            // DoAsk gives the new round a fresh fish list and fresh counters.
            DoAsk();
        }
    }

    private void FishClicked(Fish fish, int fishIndex) {
        // A wrong fish costs a life only once. The list is cleared on every good click, so the
        // same wrong fish can cost another life after that.
        if(alreadyClicked.Contains(fish)) {
            return;
        }
        if(fish.GetCurrentShapeIndex() == currentShapeIndex) {
            alreadyClicked = new List<Fish>();
            _goodFXSoundclip.Play();
            Instantiate(goodEffect, fish.transform.position, Quaternion.identity);
            fish.SetColored();
        } else {
            // decreaseLifes returns the remaining lives; at zero or below the game ends as a loss.
            if(lifeHUD.decreaseLifes() <= 0) {
                Debug.Log("END GAME BAD!");
                //done
                die(0);
            }
            Debug.Log("Bad click!");
            _badFXSoundclip.Play();
            alreadyClicked.Add(fish);
        }
    }
    #endregion
}
