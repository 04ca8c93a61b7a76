/*
 * Runs a turn-based race in which a player bug and an enemy bug hop along the leaves array toward
 * endFlower. On each turn a coroutine spins the cube, sets a step count of 1 or 2 in cubeNumber
 * and snaps the cube to a matching orientation. On the player's turn the player must then click
 * the leaf that many steps ahead; on the enemy's turn the enemy moves at once. After a bug's hops
 * and any special-leaf jump, its move coroutine starts the other side's cube roll, so turns go
 * player, enemy, player. A wrong click costs a life, and die(0) or die(1) ends the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

using EduUtils;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Sound;

public class DontBeAngryBug : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD;
    public AudioClip _goodFXClip;
    public AudioClip _badFXClip;
    public ParticleSystemCleaner goodEffect;
    public Transform cube;
    public GameObject cubeCollider;
    /// <summary>
    /// Board path in order; a bug's position is an index into this array, and index Length - 1 is
    /// the last leaf before endFlower.
    /// </summary>
    public GameObject[] leaves;
    /// <summary>
    /// Leaves that trigger an extra jump after landing; each must carry a LeafController with its
    /// arrow assigned.
    /// </summary>
    public List<GameObject> specialLeaves;
    public Transform playerBug;
    public Transform enemyBug;
    public Transform endFlower;
    /// <summary>
    /// Number of random spins before the cube settles; each spin lasts cubeRotateSpeed seconds.
    /// </summary>
    public int cubeRotateTimes = 10;
    public float cubeRotateSpeed = 0.1f;
    public float jumpPower = 1;
    public float bugMoveSpeed = 0.5f;

    private bool canClick;
    private bool canClickLeaf;
    /// <summary>
    /// Step count of the turn in progress; AnimateCube sets it, and LeafClicked and both move
    /// coroutines read it.
    /// </summary>
    private int cubeNumber;
    /// <summary>
    /// Leaf index of each bug; -1 means the bug has not yet stepped onto the first leaf.
    /// </summary>
    private int playerNumber;
    private int enemyNumber;
    /// <summary>
    /// Wrong leaves clicked this turn, so the same wrong leaf costs a life only once;
    /// PlayerCubeAnimate replaces it each player turn.
    /// </summary>
    private List<GameObject> alreadyClicked;
    private IEnumerator animateCube;
    private IEnumerator movePlayer;
    private IEnumerator moveEnemy;
    /// <summary>
    /// Player's step count for this round after the end clamp; it caps the enemy's roll.
    /// </summary>
    private int playerCubeNumber;

    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip;
    private SoundClip _badFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        // Each leaf gets its own mouse component, and all of them report to LeafClicked, which
        // looks up the clicked object in leaves.
        foreach(GameObject g in leaves)
        {
            MouseEventSystem mes = g.AddComponent<MouseEventSystem>();
            mes.MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(LeafClicked);
        }

        DoAsk();
    }

    void DoAsk()
    {
        playerCubeNumber = 0;
        playerNumber = -1;
        enemyNumber = -1;

        canClick = true;
        PlayerCubeAnimate();
    }

    private void PlayerCubeAnimate()
    {
        alreadyClicked = new List<GameObject>();
        animateCube = AnimateCube("player");
        StartCoroutine(animateCube);
    }

    void LeafClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MouseDown)
        {
            // canClickLeaf is true only after the cube settles on a player turn and before a
            // correct click, so clicks during spins or moves do nothing.
            if (canClickLeaf && !alreadyClicked.Contains(target))
            {
                // The correct leaf is cubeNumber steps ahead. For example, with playerNumber -1
                // and a roll of 2, leaf index 1 is correct.
                if (System.Array.IndexOf(leaves, target) == playerNumber + cubeNumber)
                {
                    canClickLeaf = false;
                    Debug.Log("Good click!");

                    _goodFXSoundclip.Play();
                    Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                    DoPlayerMove();
                }
                else
                {
                    if (lifeHUD.decreaseLifes() <= 0)
                    {
                        canClick = false;
                        canClickLeaf = false;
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

    IEnumerator AnimateCube(string whosTurn)
    {
        for (int i = 0; i < cubeRotateTimes; i++)
        {

            Vector3 vectorRotation;
            Ease easeType;

            if (i == 0)
            {
                easeType = Ease.InQuad;
            }
            else
            {
                easeType = Ease.Linear;
            }

            // Each spin aims at a new random orientation; only the first eases in, and later spins
            // run linear so they join smoothly.
            vectorRotation = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));

            cube.DOLocalRotate(vectorRotation, cubeRotateSpeed).SetEase(easeType);
            yield return new WaitForSeconds(cubeRotateSpeed);
        }

        // Unity's integer Random.Range excludes its upper bound, so the roll is 1 or 2.
        cubeNumber = Random.Range(1, 3);

        if(whosTurn == "player")
        {
            // Clamps the step so the player lands exactly on the last leaf. With 10 leaves,
            // playerNumber 8 and a roll of 2, 10 >= 10 gives cubeNumber 1, which reaches index 9.
            if(playerNumber + cubeNumber >= leaves.Length)
            {
                // dosli smo do cilja sad
                Debug.Log("Player reached end");
                cubeNumber = (leaves.Length - playerNumber)-1;
            }
            playerCubeNumber = cubeNumber;
        }
        else
        {
            // The enemy's step stays below the player's but is at least 1. After a player 2, an
            // enemy 2 becomes 1; after a player 1, the cap gives 0, which the next check raises to
            // 1.
            if(cubeNumber >= playerCubeNumber)
            {
                cubeNumber = playerCubeNumber - 1;
            }

            if(cubeNumber < 1)
            {
                cubeNumber = 1;
            }
            if(enemyNumber + cubeNumber >= leaves.Length)
            {
                // dosli smo do cilja sad
                Debug.Log("Enemy reached end");
                cubeNumber = (leaves.Length - enemyNumber) - 1;
            }

        }

        // The settled orientation shows the step: 1 maps to Euler(90, 0, 0) and 2 to identity.
        Quaternion targetRotation = Quaternion.Euler(90, 0, 0);
        switch (cubeNumber)
        {
            case 1:
                targetRotation = Quaternion.Euler(90, 0, 0);
                break;
            case 2:
                targetRotation = Quaternion.Euler(0, 0, 0);
                break;
        }

        cube.DOLocalRotateQuaternion(targetRotation, cubeRotateSpeed*4).SetEase(Ease.OutQuad);
        // The wait is a quarter of the snap tween, so leaves become clickable, or the enemy starts
        // moving, while the cube is still easing into place.
        yield return new WaitForSeconds(cubeRotateSpeed);

        if(whosTurn == "player")
        {
            canClickLeaf = true;
        }
        else
        {
            DoEnemyMove();
        }
        

    }


    void DoPlayerMove()
    {
        movePlayer = MovePlayer();
        StartCoroutine(movePlayer);
    }

    IEnumerator MovePlayer()
    {

        // Hops one leaf at a time so each hop can face its own leaf; i starts at 1 because
        // playerNumber is still the leaf being left.
        for (int i = 1; i <= cubeNumber; i++)
        {
            ChangeDirection(playerNumber + i, playerBug);
            playerBug.DOJump(leaves[playerNumber + i].transform.position, jumpPower, 1, bugMoveSpeed).SetEase(Ease.Linear);
            yield return new WaitForSeconds(bugMoveSpeed);
        }

        playerNumber += cubeNumber;

        // Landing on the last leaf wins the game. The bug jumps to endFlower, and die(1) waits for
        // the particle effect through GoodEffectDone.
        if (playerNumber == leaves.Length - 1)
        {
            canClick = false;
            canClickLeaf = false;
            playerBug.DOJump(endFlower.position, jumpPower, 1, bugMoveSpeed).SetEase(Ease.Linear);
            yield return new WaitForSeconds(bugMoveSpeed);
            _goodFXSoundclip.Play();
            ParticleSystemCleaner psc = Instantiate(goodEffect, endFlower.position, Quaternion.identity);
            psc.ParticleSystemDone += new ParticleSystemEvent.ParticlySystemDoneDelegate(GoodEffectDone);

        }
        else
        {
            // On a special leaf the arrow shows for a second, then the bug jumps positionChange
            // leaves from where it landed.
            if (specialLeaves.Contains(leaves[playerNumber]))
            {
                LeafController leafController = leaves[playerNumber].GetComponent<LeafController>();

                leafController.arrow.SetActive(true);

                yield return new WaitForSeconds(1);

                GameObject specialLeaf = null;
                // Leaves whose name contains this text show their first child during the jump and
                // hide it again after landing.
                if (leaves[playerNumber].name.Contains("trambulina"))
                {
                    specialLeaf = leaves[playerNumber].transform.GetChild(0).gameObject;
                    specialLeaf.SetActive(true);
                }

                playerNumber += leafController.positionChange;
                ChangeDirection(playerNumber, playerBug);
                playerBug.DOJump(leaves[playerNumber].transform.position, jumpPower, 1, bugMoveSpeed).SetEase(Ease.Linear);


                leafController.arrow.SetActive(false);

                yield return new WaitForSeconds(bugMoveSpeed);
                // This runs after landing, so it flips whatever facing ChangeDirection set for the
                // jump.
                if (leafController.changeDirection)
                {
                    OppositeDirection(playerBug);
                }

                if(specialLeaf != null)
                {
                    specialLeaf.SetActive(false);
                }
            }

            // When both bugs share a leaf, each moves 0.39 diagonally in opposite directions so
            // neither hides the other; the 0.11 s wait outlasts the 0.1 s tweens.
            if (enemyNumber == playerNumber)
            {
                Vector3 targetPos = playerBug.position;
                targetPos.x -= 0.39f;
                targetPos.y -= 0.39f;
                playerBug.DOMove(targetPos, 0.1f).SetEase(Ease.Linear);

                targetPos = enemyBug.position;
                targetPos.x += 0.39f;
                targetPos.y += 0.39f;
                enemyBug.DOMove(targetPos, 0.1f).SetEase(Ease.Linear);

                yield return new WaitForSeconds(0.11f);
            }

            yield return new WaitForSeconds(1);
            // AnimateCube with "enemy" calls DoEnemyMove once the cube settles, instead of
            // enabling leaf clicks.
            animateCube = AnimateCube("enemy");
            StartCoroutine(animateCube);
        }

    }


    void DoEnemyMove()
    {
        moveEnemy = MoveEnemy();
        StartCoroutine(moveEnemy);
    }

    IEnumerator MoveEnemy()
    {
        for (int i = 1; i <= cubeNumber; i++)
        {
            ChangeDirection(enemyNumber + i, enemyBug);
            enemyBug.DOJump(leaves[enemyNumber + i].transform.position, jumpPower, 1, bugMoveSpeed).SetEase(Ease.Linear);
            yield return new WaitForSeconds(bugMoveSpeed);
        }

        enemyNumber += cubeNumber;

        // The enemy reaching the last leaf loses the game, with die(0) called right after its
        // jump.
        if (enemyNumber == leaves.Length - 1)
        {
            canClick = false;
            canClickLeaf = false;
            enemyBug.DOJump(endFlower.position, jumpPower, 1, bugMoveSpeed).SetEase(Ease.Linear);
            yield return new WaitForSeconds(bugMoveSpeed);
            Debug.Log("END GAME BAD!");
            die(0);

        }
        else
        {
            if (specialLeaves.Contains(leaves[enemyNumber]))
            {
                LeafController leafController = leaves[enemyNumber].GetComponent<LeafController>();

                leafController.arrow.SetActive(true);

                yield return new WaitForSeconds(1);

                GameObject specialLeaf = null;
                if (leaves[enemyNumber].name.Contains("trambulina"))
                {
                    specialLeaf = leaves[enemyNumber].transform.GetChild(0).gameObject;
                    specialLeaf.SetActive(true);
                }

                enemyNumber += leafController.positionChange;
                ChangeDirection(enemyNumber, enemyBug);
                enemyBug.DOJump(leaves[enemyNumber].transform.position, jumpPower, 1, bugMoveSpeed).SetEase(Ease.Linear);


                leafController.arrow.SetActive(false);

                yield return new WaitForSeconds(bugMoveSpeed);
                if (leafController.changeDirection)
                {
                    OppositeDirection(enemyBug);
                }


                if (specialLeaf != null)
                {
                    specialLeaf.SetActive(false);
                }
            }

            if (enemyNumber == playerNumber)
            {
                Vector3 targetPos = playerBug.position;
                targetPos.x -= 0.39f;
                targetPos.y -= 0.39f;
                playerBug.DOMove(targetPos, 0.1f).SetEase(Ease.Linear);

                targetPos = enemyBug.position;
                targetPos.x += 0.39f;
                targetPos.y += 0.39f;
                enemyBug.DOMove(targetPos, 0.1f).SetEase(Ease.Linear);

                yield return new WaitForSeconds(0.11f);
            }

            // Ends the enemy turn by starting a new player roll with an empty wrong-click list.
            canClick = true;
            PlayerCubeAnimate();
        }

    }

    void GoodEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        die(1);
    }


    /// <summary>
    /// Sets facing from the target leaf's x compared with the bug's position before the jump: a
    /// lower x gives scale x 1, otherwise -1.
    /// </summary>
    void ChangeDirection(int leafPosition, Transform playerOrEnemyBug)
    {

        if (leaves[leafPosition].transform.position.x < playerOrEnemyBug.position.x)
        {
            if (playerOrEnemyBug.localScale.x != 1)
            {
                playerOrEnemyBug.localScale = new Vector3(1, 1, 1);  
            }
        }
        else
        {
            if (playerOrEnemyBug.localScale.x != -1)
            {
                playerOrEnemyBug.localScale = new Vector3(-1, 1, 1);
            }
        }
    }

    void OppositeDirection(Transform playerOrEnemyBug)
    {
        // Negating scale x mirrors the bug horizontally.
        playerOrEnemyBug.localScale = new Vector3(-1*playerOrEnemyBug.localScale.x, 1, 1);
    }
}
