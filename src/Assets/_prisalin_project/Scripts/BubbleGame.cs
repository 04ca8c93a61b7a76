using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EduUtils.GameUtil;
using DG.Tweening;

/// <summary>
/// Keeps up to six bubbles alive at once. Clicks on good bubbles count toward _toFound, and any
/// other click costs a life.
/// </summary>
public class BubbleGame : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD; //The HUD to manage the lifes of the player

    public AudioClip _goodFXClip;	// audio clip die goede
    public AudioClip _badFXClip;	// audio clip die foute

    public EduUtils.Visual.ParticleSystemCleaner goodEffect;    //Play this when you pop a bubble correct

    public Transform[] _destinations;	//Array with destination points
    public Bubble _bubblePrefab;    //Prefab of the bubble object
    public Transform _spawnPoint;   //The point from where the bubbles will spawn
    public int _toFound;        //How many good clicks to win

    public int _foundBubbles = 0;  //Helper var to count how many good bubbles have been popped
    int sortingOrder = -1;  //helper var for the sortingorder of the bubbles
    public int _spawnCount = 5; //How many bubbles should be alive after a spawn call

    List<Bubble> _spawnedBubbles = new List<Bubble>();  //list of alive bubbles

	private EduUtils.Sound.SoundManager _sManager;
	private EduUtils.Sound.SoundClip _goodFXSoundclip;
	private EduUtils.Sound.SoundClip _badFXSoundclip;
	
	
	void Start()
    {
		// cleanup om zeker te zijn dat er niets bestaat van eerdere geluidjes
		EduUtils.Sound.SoundManager.reset();
		_sManager = EduUtils.Sound.SoundManager.getInstance();
		// Both clips are registered once here and replayed on every click.
		_goodFXSoundclip = _sManager.addSound( _goodFXClip, "SFX" );
		_badFXSoundclip = _sManager.addSound( _badFXClip, "SFX" );
		StartCoroutine(SpawnBubbles());
    }

    IEnumerator SpawnBubbles()
    {
        // This overrides the inspector value of _spawnCount on every pass, so each pass tops up to
        // six alive bubbles.
        _spawnCount = 6;

        // The count is checked again after each 0.25 s wait, so bubbles popped during this pass
        // are replaced in the same pass.
        while (_spawnedBubbles.Count < _spawnCount)   //Loop to create x amount of bubbles, counting the ones still alive
        {
            Bubble bubble = Instantiate(_bubblePrefab); //Create an instance of the prefab
            bubble.transform.position = _spawnPoint.position;   //Set its position to the spawn point

            // Each bubble takes two orders, first for the body and then for its inner sprite. For
            // example, the first bubble gets 0 and 1 and the second gets 2 and 3, so newer bubbles
            // draw over older ones.
            sortingOrder++; //Update the sort order counter
            bubble.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;  //Update the bubbles sort order

            // Angry is checked first, so with no bubbles alive the angry flag wins and the happy
            // flag stays false.
            bool forceSpawnAngry = ForceSpawnAngryBubble(); //Check if we want to force an angry bubble
            bool forceSpawnHappy = false;   //We cant force a happy AND an angry 

            if (!forceSpawnAngry)   //If we dont want to force an angry bubble
                forceSpawnHappy = ForceSpawnHappyBubble();  //Then check if we want to force an happy bubble

            bubble.InitBubble(_destinations, 0.6f, forceSpawnAngry, forceSpawnHappy);   //Init the bubble

            _spawnedBubbles.Add(bubble);    //Add the bubble to the list of alive bubbles

            bubble.OnClick += OnBubbleClick;    //Subscribe to the onclick event of the bubble

            sortingOrder++; //Update the sortorder cointer
            bubble.GetComponent<EduUtils.Visual.ObjectSequence>().CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;  //Update the bubbles sortingorder


            yield return new WaitForSeconds(0.25f); //pause while bubbles spawn //The delay between spawning bubbles
        }
    }

    /// <summary>
    /// Returns true when no alive bubble has a child index of 3 or less, which includes an empty
    /// list.
    /// </summary>
    bool ForceSpawnAngryBubble()
    {
        foreach (Bubble b in _spawnedBubbles)
        {
            if (b.CurrentChildIndex <= 3)   //if any current bubble is a good bubble,
                return false;   //then we dont need to force one, return false
        }

        return true;    //Else, the lifelist is empty or has only angry bubbles
    }

    /// <summary>
    /// Returns true when no alive bubble has a child index above 3, which includes an empty list.
    /// </summary>
    bool ForceSpawnHappyBubble()
    {
        foreach (Bubble b in _spawnedBubbles)
        {
            if (b.CurrentChildIndex > 3)    //if any current bubble is an angry bubble
                return false;   //Then we dont need to force a happy one, return false
        }

        return true;    //Else, the bubble list is empty or has only good bubbles 
    }

    void OnBubbleClick(Bubble bubble, bool isGood)  //What happens when we click a bubble
    {
        // Removed first so the win loop and the respawn check below only see bubbles still on
        // screen.
        _spawnedBubbles.Remove(bubble); //Remove it from the list
        // The tween is stopped before destruction so it never drives a destroyed transform.
        bubble.transform.DOKill();  //Kill its position animation
        Destroy(bubble.gameObject); //Destroy it

        if (isGood) //If we clicked a happy bubble
        {
            Debug.Log("Good click!");
			_goodFXSoundclip.Play();
            // Unity defers Destroy until the end of the frame, so the bubble's position can still
            // be read here.
            Instantiate(goodEffect, bubble.transform.position, Quaternion.identity);    //play correct animation
            _foundBubbles++;    //update the helper variable
        }
        else
        {
            if (lifeHUD.decreaseLifes() <= 0)    //update the lifes, bail this loop if there are no more lifes left
            {
                Debug.Log("END GAME BAD!");
                die(0); //stop the game

                // Returns before the bad sound and the win check, so a lost game never also wins
                // or respawns.
                return; //bail this loop
            }

			Debug.Log("Bad click!");
			_badFXSoundclip.Play();
        }

        if(_foundBubbles >= _toFound)   //If we found enough bubbles
        {
            // The remaining bubbles stay on screen but stop moving.
            foreach (Bubble b in _spawnedBubbles)  //Loop over the bubble list
            {
                b.transform.DOKill();   //Kill the bubbles' position animation
            }

            Debug.Log("GAME OVER!");
            die(1); //stop the game

            // Returning here means no new spawn pass starts after a win.
            return; //Bail out of the loop
        }

        // One pop from six alive leaves 5, which starts a new spawn pass.
        if (_spawnedBubbles.Count <= 5) //Otherwhise, if the bubble list is lower then, or equal to 5
            StartCoroutine(SpawnBubbles()); //Create new bubbles
    }
}
