/*
 * Runs a round-based game where animals are spawned at shuffled positions, the player marks the
 * ones they think are intruders, and a check button verifies the marks. Start registers sounds,
 * builds the two randomizers, hooks the check button and fade screen, then spawns the first round.
 * Clicking an animal toggles it in the selected list. A correct check advances the round and fades
 * out, and the fade's BLACK phase destroys and respawns the animals. A wrong check costs a life
 * and clears the marks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using EduUtils.Visual.FadeScreen;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Common;

public class ThePolarIntruderGame : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD;

    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;

    public ParticleSystemCleaner goodEffect;


    public Transform _owlPosition;
    public Transform[] _spawnPositions;
    public ClickableAnimal _animalPrefab;
    public GameObject _checkButton;
    public int _spawnAnimalCount;
    public int _intruderCount;
    public int _rounds = 3;
    [ReadOnly]
    public int _roundIndex = 0;

    private List<ClickableAnimal> _spawnedAnimals;
    private List<ClickableAnimal> _intruderAnimals;
    private Randomizer _polarAnimalRandomnes;
    private Randomizer _intruderAnimalRandomnes;

    private bool _canClick;
    private List<int> lastIntruders;

    private FadeScreen _fsScreen;
    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;
    // Start is called before the first frame update
    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        // Child 0 of the prefab holds the polar variants and child 1 the intruder variants,
        // matching the animalTypeIndex later passed to Init.
        _polarAnimalRandomnes = new Randomizer(_animalPrefab.children[0].GetComponent<ObjectSequence>().children);
        _intruderAnimalRandomnes = new Randomizer(_animalPrefab.children[1].GetComponent<ObjectSequence>().children);

        MouseEventSystem checkMouseEvent = _checkButton.AddComponent<MouseEventSystem>();
        checkMouseEvent.MouseEvent += OnCheck;

        _fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        _fsScreen.FadeEvent += OnFadeDone;

        // Indices are added every round and not cleared here, so an intruder variant shown once is
        // never drawn again in the same game.
        lastIntruders = new List<int>();
        SpawnAnimalsAsync();
    }

    private void OnFadeDone(FadeScreen target, FadeState state)
    {
        switch (state)
        {
            case FadeState.BLACK:
                // Reaching BLACK is the point at which the old animals are swapped for a new set.
                foreach (ClickableAnimal animal in _spawnedAnimals)
                {
                    Destroy(animal.gameObject);
                }
                SpawnAnimalsAsync();
                break;
            case FadeState.INVISIBLE:
                _canClick = true;
                break;
        }
    }

    // CALLBACKS
    private void OnCheck(GameObject target, MouseEventType type)
    {
        // With nothing marked the check is ignored, so an empty press costs no life.
        if (_intruderAnimals.Count == 0)
            return;

        if (type == MouseEventType.CLICK && _canClick)
        {
            CheckAsync();
        }
    }

    private async void SpawnAnimalsAsync()
    {

        int index = 0;

        _spawnedAnimals = new List<ClickableAnimal>();
        _intruderAnimals = new List<ClickableAnimal>();

        // Intruders are always the first _intruderCount animals spawned, so this shuffle is what
        // puts them at random spots; _spawnPositions needs at least _spawnAnimalCount entries.
        ArrayUtils.randomize(ref _spawnPositions);

        // One or two intruders with even odds.
        _intruderCount = (Random.value <= 0.5f ? 1 : 2);


        while (index < _spawnAnimalCount)
        {
            ClickableAnimal animal = Instantiate(_animalPrefab);

            bool isIntruder = index < _intruderCount;
            int animalTypeIndex = isIntruder ? 1 : 0;

            // Exhausted rules are reset before drawing so getRandom always has a number to give.
            if (!_polarAnimalRandomnes.randomRule.hasNumbersLeft())
                _polarAnimalRandomnes.randomRule.Reset();

            if (!_intruderAnimalRandomnes.randomRule.hasNumbersLeft())
                _intruderAnimalRandomnes.randomRule.Reset();

            int animalIndex;
            if (isIntruder)
            {
                // CHECK IF LAST INTRUDERS ARE REPEATED?
                do
                {
                    // Draws again until the index has not been used by an earlier intruder.
                    animalIndex = _intruderAnimalRandomnes.getRandom();
                }
                while (lastIntruders.Contains(animalIndex));

                lastIntruders.Add(animalIndex);
            }
            else
                animalIndex = _polarAnimalRandomnes.getRandom();


            // Polar variant 0 goes to _owlPosition instead of its shuffled spot.
            animal.Init(animalTypeIndex, animalIndex,
                (animalTypeIndex == 0 && animalIndex == 0) ? _owlPosition.position : _spawnPositions[index].position);

            _spawnedAnimals.Add(animal);

            index++;

            animal.OnClick += OnAnimalClick;
            animal.FadeIn();
        }

        // Clicks stay disabled while the animals fade in; the rules are then reset so the next
        // round draws from the full set.
        await Task.Delay(1000);

        _polarAnimalRandomnes.randomRule.Reset();
        _intruderAnimalRandomnes.randomRule.Reset();

        _canClick = true;
    }

    private void OnAnimalClick(ClickableAnimal target, bool isIntruder)
    {
        // A second click on the same animal unmarks it.
        if (_intruderAnimals.Contains(target))
            _intruderAnimals.Remove(target);
        else
            _intruderAnimals.Add(target);
    }

    private async void CheckAsync()
    {
        bool fault = false;

        // With two intruders and only one marked, 1 < 2 gives a fault. With every intruder marked
        // plus a polar animal, the loop below finds the non-intruder.
        if (_intruderAnimals.Count < _intruderCount)
        {
            fault = true;
        }

        foreach (ClickableAnimal animal in _intruderAnimals)
        {
            if (animal._animalType != ClickableAnimal.AnimalType.INTRUDER)
            {
                fault = true;
                break;
            }
        }

        if (fault)
        {
            // When the returned life count reaches zero or less, die(0) ends the game.
            if (lifeHUD.decreaseLifes() <= 0)
            {
                Debug.Log("END GAME BAD!");
                die(0);
            }
            else
            {
                Debug.Log("Verification fail!");
                _badFXSoundclip.Play();
                foreach (ClickableAnimal animal in _spawnedAnimals)
                {
                    animal.RemoveStamp();
                }
                // Stamps and marks are cleared, and the player retries on the same animals.
                _intruderAnimals = new List<ClickableAnimal>();
            }
        }
        else
        {
            Debug.Log("Verification passed succesfully!");

            // Blocks input during the effects and the fade; OnFadeDone re-enables it at INVISIBLE.
            _canClick = false;

            _goodFXSoundclip.Play();
            foreach (ClickableAnimal intruder in _intruderAnimals)
            {
                Instantiate(goodEffect, intruder.transform.position, Quaternion.identity);
            }

            await Task.Delay(1000);


            _roundIndex++;


            if (_roundIndex >= _rounds)
            {
                Debug.Log("GAME OVER!");
                die(1);
            }
            else
            {
                // The BLACK event of this fade triggers the respawn in OnFadeDone.
                _fsScreen.FadeInOut(0.7f, 0.5f);

            }
        }
    }

}
