/*
 * Shows one randomly chosen child face (a bad or good variant) and drifts it with a Rigidbody2D
 * velocity that is re-rolled after a random interval. InitBubble picks the child, hooks a click
 * listener and starts the first move. Move sets velocity and timing, and Update calls Move again
 * when that time runs out. Clicks raise OnClick with the bubble and whether the current child's
 * name starts with "trist".
 */
using DG.Tweening;
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Visual;
using System;
using UnityEngine;

public class Bubble : ObjectSequence
{

    public AnimationCurve[] _curve;
    public float _distance;
    public float _time;
    public event Action<Bubble, bool> OnClick;
    private Randomizer _pointRandom;
    private Transform[] _points;
    private Vector3 direction;

    public float speed = 1f;
    public float moveTimeMin = 1f;
    public float moveTimeMax = 3f;
    private float moveTime = 0;
    private bool canMove = false;
    private float timeMoved = 0;

    Rigidbody2D thisRigidbody2D = null;

    /// <summary>
    /// Must run before Move or any timed Update move, because it fetches the Rigidbody2D that Move
    /// writes to. If both force flags are set, forceAngrySpawn wins.
    /// </summary>
    public void InitBubble(Transform[] points, float badChance, bool forceAngrySpawn, bool forceHappySpawn)
    {
        thisRigidbody2D = this.gameObject.GetComponent<Rigidbody2D>();

        _points = points;
        if (_pointRandom == null)
        {
            _pointRandom = new Randomizer(_points, true);
        }

        if (forceAngrySpawn)
        {
            // Integer Random.Range excludes its upper bound, so bad picks take children 0 to 3 and
            // good picks take 4 to 8; a badChance of 0.25 gives a bad child on about one spawn in
            // four.
            setCurrentChildIndex(UnityEngine.Random.Range(0, 4));
        }
        else if (forceHappySpawn)
        {
            setCurrentChildIndex(UnityEngine.Random.Range(4, 9));
        }else if(UnityEngine.Random.Range(0.0f, 1.0f) < badChance)
        {
            //is bad
            setCurrentChildIndex(UnityEngine.Random.Range(0, 4));
        }
        else
        {
            //is good
            setCurrentChildIndex(UnityEngine.Random.Range(4, 9));
        }

        gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnBubbleClick;
        Move(true);
    }

    private void OnBubbleClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            OnClick?.Invoke(this, CurrentChild.name.StartsWith("trist"));
        }
    }

    public void Move(bool firstInit = false)
    {

        if (firstInit)
        {
            // The first move heads left and upward (x from -6 to 0, y from 2 to 3) while the
            // bubble scales to 0.8–1 over 2 to 4 seconds.
            direction = new Vector3(
                UnityEngine.Random.Range(-6f, 0),
                UnityEngine.Random.Range(2f, 3f),
                0);

            transform.DOScale(UnityEngine.Random.Range(0.8f, 1f), UnityEngine.Random.Range(2f, 4f));
        }
        else
        {
            direction = new Vector3(
                UnityEngine.Random.Range(-4f, 4f),
                UnityEngine.Random.Range(-3f, 3f),
                0);
        }

        thisRigidbody2D.velocity = direction;
        // Update adds frame time until timeMoved reaches this value, then calls Move for a new
        // velocity.
        moveTime = UnityEngine.Random.Range(moveTimeMin, moveTimeMax);
        timeMoved = 0;

        canMove = true;
    }

    void Update()
    {
        if (!canMove)
            return;

        timeMoved += Time.deltaTime;

        if (timeMoved >= moveTime)
        {
            // Move sets canMove back to true, so the bubble keeps re-rolling its direction
            // indefinitely.
            canMove = false;
            Move();
        }
    }
}
