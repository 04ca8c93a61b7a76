/*
 * Runs a pattern round: four or five animals alternating between two randomly drawn types appear
 * in a row, the last is hidden behind a question mark, and answer shapes rise from below offering
 * the hidden type and two others. SpawnAnimals builds the round, re-spacing the chosen spawn
 * transforms with DistributeArray, and subscribes ShapeClicked to each shape. A correct answer
 * flies into the question mark, reveals the hidden animal and starts a fade whose VISIBLE event
 * destroys the animals and whose INVISIBLE event spawns the next round. The game ends when lives
 * run out or the animal randomizer has no numbers left.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EduUtils.Visual.FadeScreen;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using UnityEngine.SceneManagement;
using System.Collections;

public class WarmAreaAnimalsGame : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD;
    //SOUND
    public AudioClip _goodFXClip; //Clip reference for a effects while playing the game
    public AudioClip _badFXClip; //Clip reference for a effects while playing the game
                                 //PREFEBS
    public ParticleSystemCleaner goodEffect;   //Right answer effect
    //VARIABLES
    public Transform[] _spawnPositions;
    public GameObject _questionMark;
    public ObjectSequence _animalSequencePrefab;
    public WarmArea_ClickableShape[] _answerShapes;
    /// <summary>
    /// Animals of the current round in placement order; the last entry is the hidden one whose
    /// child index is the correct answer.
    /// </summary>
    private List<ObjectSequence> _spawnedAnimals;
    //GAMEUTIL
    private Randomizer _warmAnimalRandom;
    //FADESCREEN
    private FadeScreen _fsScreen;
    //SOUNDS
    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;

    public enum DistributionAxis { X, Y }

    void Start()
    {
        //configurar sons 
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        _fsScreen.FadeEvent += OnFadeDone;
        // Supplies the two alternating types each round; once it has no numbers left after a
        // correct answer, the game ends.
        _warmAnimalRandom = new Randomizer(_animalSequencePrefab.children, false);
        StartCoroutine(SpawnAnimals());
    }

    private void OnFadeDone(FadeScreen target, FadeState state)
    {
        // VISIBLE means the screen is covered, so the round's animals are destroyed out of sight;
        // INVISIBLE then starts the next round.
        if (state == FadeState.VISIBLE)
        {
            foreach (var spawnedAnimal in _spawnedAnimals)
            {
                Destroy(spawnedAnimal.gameObject);
            }
        }

        else if (state == FadeState.INVISIBLE)
        {
            StartCoroutine(SpawnAnimals());
        }
    }

    private IEnumerator SpawnAnimals()
    {
        yield return new WaitForSeconds(0.1f);
        //4 or 5
        int count = Random.value <= 0.5f ? 4 : 5;

        //two alternating types - the pattern to be completed
        int[] _tempIndexes = new int[2] { _warmAnimalRandom.getRandom(), _warmAnimalRandom.getRandom() };
        int k = 0;

        // With four animals the fourth spawn transform is skipped, so _spawnPositions needs at
        // least five entries in both cases.
        Transform[] positions = count == 5 ? _spawnPositions : new Transform[4] { _spawnPositions[0], _spawnPositions[1], _spawnPositions[2], _spawnPositions[4] };

        DistributeArray(positions, DistributionAxis.X);

        _spawnedAnimals = new List<ObjectSequence>();

        for (int i = 0; i < count; i++)
        {
            var sequence = Instantiate(_animalSequencePrefab);
            sequence.transform.position = positions[i].position;
            //set pre initialized sequence index
            sequence.setCurrentChildIndex(_tempIndexes[k]);

            //reset updater
            k++;
            // k alternates 0, 1, 0, 1, 0, so with five animals the hidden last one shows the first
            // drawn type, and with four it shows the second.
            if (k > 1) k = 0;

            _spawnedAnimals.Add(sequence);
            sequence.transform.DOScale(1, 0.25f).From(0f);

            if (i < count - 1)
            {
                yield return new WaitForSeconds(0.25f);
            }
        }

        var questionMarkTargetAnimal = _spawnedAnimals[_spawnedAnimals.Count - 1];
        //Show question mark instead of last animal - need to guess what animal was shown - and print selection buttons
        questionMarkTargetAnimal.gameObject.SetActive(false);
        var position = questionMarkTargetAnimal.transform.position;

        _questionMark.SetActive(true);
        _questionMark.transform.position = position;
        _questionMark.transform.DOScale(1, 0.25f).From(0f);
        foreach (SpriteRenderer s in _questionMark.GetComponentsInChildren<SpriteRenderer>())
        {
            s.DOFade(1, 0.5f);
        }

        yield return new WaitForSeconds(0.25f);

        //Print possible answers
        //Should be 1 true + 2 randoms
        int currentAnimalIndex = (int)_spawnedAnimals[_spawnedAnimals.Count - 1].CurrentChildIndex;
        Randomizer falseRandomGenerator = new Randomizer(_animalSequencePrefab.children, false);
        falseRandomGenerator.randomRule.addBlock(currentAnimalIndex);

        int[] _answerIndexes = new int[3];
        _answerIndexes[0] = currentAnimalIndex;
        _answerIndexes[1] = falseRandomGenerator.getRandom();
        _answerIndexes[2] = falseRandomGenerator.getRandom();

        ArrayUtils.randomize(ref _answerShapes);
        // Each shuffled shape takes one of the three indexes, so the array is expected to hold at
        // most three shapes; the shuffle puts the correct answer in a random slot.
        for (int i = 0; i < _answerShapes.Length; i++)
        {
            var answer = _answerShapes[i];
            answer.gameObject.SetActive(true);
            answer.transform.DOMoveY(-3.25f, 0.5f).From(-8f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                answer.Ready();
            });
            answer.Init(_answerIndexes[i]);
            answer.OnShapeClicked += ShapeClicked;
            yield return new WaitForSeconds(0.2f);
        }
    }

    private void ShapeClicked(int shapeAnimalIndex, WarmArea_ClickableShape shape)
    {
        int currentAnimalIndex = (int)_spawnedAnimals[_spawnedAnimals.Count - 1].CurrentChildIndex;

        if (shape.AnswerChecked(shapeAnimalIndex == currentAnimalIndex))
        {
            foreach (WarmArea_ClickableShape _shape in _answerShapes)
            {
                _shape.OnShapeClicked -= ShapeClicked;
                _shape._canClick = false;

                if (_shape != shape)
                {
                    _shape.transform.DOMoveY(-8f, 0.25f).SetEase(Ease.InOutBack);
                }
            }

            var shapePosition = shape.transform.position;
            var targetPosition = _questionMark.transform.position;

            foreach (SpriteRenderer s in _questionMark.GetComponentsInChildren<SpriteRenderer>())
            {
                s.DOFade(0, 0.5f).SetDelay(0.25f);
            }

            // The chosen shape flies to the question mark; on arrival it is hidden and put back
            // where it was clicked, restoring its x for the next round's vertical rise.
            shape.transform.DOMove(targetPosition, 0.5f).OnComplete(async () =>
            {
                shape.gameObject.SetActive(false);

                shape.transform.position = shapePosition;

                _spawnedAnimals[_spawnedAnimals.Count - 1].gameObject.SetActive(true);

                Debug.Log("GOOD!");

                Instantiate(goodEffect, targetPosition, Quaternion.identity);

                _goodFXSoundclip.Play();

                // Game over on success is decided by the type randomizer running out, not by a
                // round counter.
                if (!_warmAnimalRandom.randomRule.hasNumbersLeft())
                {
                    Debug.Log("GAME OVER!");
                    die(1);
                    return;
                }
                // The async callback awaits Task.Delay, holding the solved pattern on screen for
                // 1.5 seconds while frames keep running, before the fade starts.
                await System.Threading.Tasks.Task.Delay(1500);

                _fsScreen.FadeInOut(0.7f, 0.5f);
            });
        }

        else
        {
            if (lifeHUD.decreaseLifes() <= 0)
            {
                Debug.Log("END GAME BAD!");
                die(0);
                return;
            }

            Debug.Log("BAD!");
            _badFXSoundclip.Play();
        }
    }

    /// <summary>
    /// Respaces transforms evenly along one axis between two fixed ends: array[0] is one end and
    /// the transform farthest from it in 3D is the other. The rest, in array order, get positions
    /// stepping from the first end toward the second.
    /// </summary>
    public void DistributeArray(Transform[] array, DistributionAxis axis)
    {
        Transform minXTransform = array[0];
        Transform maxXTransform = minXTransform;
        float minX = 0;
        float maxX = 0;
        float maxDist = 0f;
        float size = 0f;

        foreach (Transform t in array)
        {
            float distance = Vector3.Distance(minXTransform.position, t.position);
            if (distance > maxDist)
            {
                maxXTransform = t;
                maxDist = distance;
            }
            size++;
        }

        switch (axis)
        {
            case DistributionAxis.X:
                minX = minXTransform.position.x;
                maxX = maxXTransform.position.x;
                break;
            case DistributionAxis.Y:
                minX = minXTransform.position.y;
                maxX = maxXTransform.position.y;
                break;
        }

        // Example: ends at x -4 and 4 with five transforms give dist (-4 - 4) / 4 = -2, so the
        // interior transforms land at -4 - (-2) = -2, then 0, then 2.
        float dist = (minX - maxX) / (size - 1);
        float off = dist;

        foreach (Transform t in array)
        {
            Vector3 pos = t.position;

            switch (axis)
            {
                case DistributionAxis.X:
                    // Ends keep their position; interior ones are placed in array order, so an
                    // even layout relies on the array already being ordered along the axis.
                    if (t != minXTransform && t != maxXTransform)
                    {
                        pos.x = minX - off;
                        off += dist;
                    }
                    break;
                case DistributionAxis.Y:
                    if (t != minXTransform && t != maxXTransform)
                    {
                        pos.y = minX - off;
                        off += dist;
                    }
                    break;
            }
            t.position = pos;
        }
    }
}
