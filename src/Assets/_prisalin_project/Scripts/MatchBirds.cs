using UnityEngine;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using DG.Tweening;

/// <summary>
/// Each round shows one upper bird on the left and one on the right. The player pairs each with its
/// copy among the down birds, clicking in either order. Two pairs end a round, toAsk rounds win the
/// game, and a wrong pair costs a life.
/// </summary>
public class MatchBirds : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD; //The HUD to manage the lifes of the player

    public AudioClip[] _clips;		// audio clips
    public AudioClip _goodFXClip;	// audio clip die goede
    public AudioClip _badFXClip;	// audio clip die foute

    public ParticleSystemCleaner goodEffect;    //Play this when you click two identical birds

    public ObjectSequence[] leftUpBirds;    //The birds in the top-left corner
    public ObjectSequence[] rightUpBirds;   //Birds in the top-right corner
    public ObjectSequence[] downBirds;  //The birds that will move to the upper birds
    public float birdMoveTime = 1f; //The time it takes for the birds to fly to the upper birds

    /// <summary>
    /// For example, with 3 rounds the player needs six correct pairs to win.
    /// </summary>
    public int toAsk = 3;   //How much rounds need to be played

    [SerializeField]
    private int asked = 0;    //The amount of times this game is played

    List<ObjectSequence> alreadyClicked;    //IGNORE
    /// <summary>
    /// Holds the matched birds of the current round and is cleared in DoAsk.
    /// </summary>
    List<ObjectSequence> cantClick; //list of birds that cant clickable

    Randomizer rndBird; //Randomizer for the bird object sequence children indexes

    Vector3[] originalBirdPositions;    //Bird positions

    ObjectSequence upBirdClicked = null; //The upper bird we clicked, not null if we CAN click on a down bird
    ObjectSequence shownLeftBird;   //Shown left upper bird
    ObjectSequence hiddenLeftBird;  //Hidden left upper bird
    ObjectSequence hiddenRightBird; //Hidden right upper bird
    ObjectSequence shownRightBird;  //Shown right upper bird

    ObjectSequence downBirdClicked = null; //The lower bird we clicked, not null if we CAN click on an up bird

    bool canClick = false;    //bool to check if we can click on a bird (and rn can if we currently not already clicked 2 correct birds)

    int pairsFound = 0; //Counter to count how many pairs are foudn

    FadeScreen FSCreen;  //The fadescreen object
	
	private EduUtils.Sound.SoundManager _sManager;
	private List<EduUtils.Sound.SoundClip> _soundClips;
	private EduUtils.Sound.SoundClip _goodFXSoundclip;
	private EduUtils.Sound.SoundClip _badFXSoundclip;

    
	void Start () //At the start of the scene
    {
		// cleanup om zeker te zijn dat er niets bestaat van eerdere geluidjes
		EduUtils.Sound.SoundManager.reset();
		_sManager = EduUtils.Sound.SoundManager.getInstance();
		_soundClips = _sManager.addSounds( _clips, "VOICE" );
		_goodFXSoundclip = _sManager.addSound( _goodFXClip, "SFX" );
		_badFXSoundclip = _sManager.addSound( _badFXClip, "SFX" );

		// Child indexes are compared across upper and lower sequences, so every ObjectSequence
		// must list the same birds in the same order as downBirds[0].
		rndBird = new Randomizer(downBirds[0].children, true);

        foreach (ObjectSequence o in leftUpBirds)    //Loop over all the birds on the left
        {
            o.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += UpBirdClicked;    //Add mouse listener               
        }

        foreach(ObjectSequence o in rightUpBirds) //Loop over all the birds on the right
        {
            o.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += UpBirdClicked;    //Add mouse listener   
        }

        // Saved so DoAsk can bring back birds that flew to an upper slot.
        originalBirdPositions = new Vector3[downBirds.Length];  //Create new bird positions

        for (int i = 0; i < downBirds.Length; i++)   //Loop over all the down birds
        {
            downBirds[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += DownBirdClicked;   //Init mouse listener
            originalBirdPositions[i] = downBirds[i].transform.position; //Add the birds original position to the bird positions list
        }

        // Starts invisible, and only NextAsk fades it, between rounds.
        FSCreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");  //Initialize the fadescreen
        FSCreen.FadeEvent += FSCreen_FadeEvent; //Listen for the fadescreen event

        DoAsk();    //The first ask is done
    }

    void DoAsk()    //THE ASK method //Read the comments carefully :D
    {
        alreadyClicked = new List<ObjectSequence>();    //Ignore this, will always be empty
        cantClick = new List<ObjectSequence>(); //Reset the cannot click list
        pairsFound = 0; //Reset the pairs found

        // Birds matched in the last round are still parked on an upper slot.
        for (int i = 0; i < downBirds.Length; i++)   //Loop over all the birds in the bottom
        {
            if (downBirds[i].transform.position != originalBirdPositions[i]) //If the bird is not in its original position
            {
                downBirds[i].transform.position = originalBirdPositions[i]; //Move it back to its original position
            }
        }

        // rightUpBirds is indexed with the left array's length, so both arrays need the same
        // length. The pick below uses slots 0 and 1.
        for (int i = 0; i < leftUpBirds.Length; i++)   //Loop over all the left upper birds
        {
            // The slots hidden last round were deactivated and have to be shown again before a new
            // pick.
            if (!leftUpBirds[i].gameObject.activeSelf)    //If the left upper bird is inactive
                leftUpBirds[i].gameObject.SetActive(true);    //Set it to active

            if (!rightUpBirds[i].gameObject.activeSelf)    //If the right upper bird is inactive
                rightUpBirds[i].gameObject.SetActive(true);    //Set it to active
        }

        if (Random.Range(0.0f, 1.0f) > 0.5f)    //Use chance to decide which upper left bird is hidden and which is not
        {
            hiddenLeftBird = leftUpBirds[0];
            shownLeftBird = leftUpBirds[1];
        }
        else
        {
            hiddenLeftBird = leftUpBirds[1];
            shownLeftBird = leftUpBirds[0];
        }

        // The hidden slot only serves as the landing spot for the matching down bird.
        hiddenLeftBird.gameObject.SetActive(false);
        shownLeftBird.setCurrentChildIndex(rndBird.getRandom(false));

        if (Random.Range(0.0f, 1.0f) > 0.5f)    //Use chance to decidde which upper right bird is hidden and which is not
        {
            hiddenRightBird = rightUpBirds[0];
            shownRightBird = rightUpBirds[1];
        }
        else
        {
            hiddenRightBird = rightUpBirds[1];
            shownRightBird = rightUpBirds[0];
        }

        hiddenRightBird.gameObject.SetActive(false);
        // The randomizer needs at least two children, or this loop never exits.
        do //the shown left and shown right bird MUST be different
        {
            shownRightBird.setCurrentChildIndex(rndBird.getRandom(false));
        }
        while (shownRightBird.CurrentChildIndex == shownLeftBird.CurrentChildIndex);

        int correctDownIndex = Random.Range(0, downBirds.Length);   //The object sequence index of the down bird that will get the same bird as the shownLeftBird
        int correctDownIndex2 = 0; //the object sequence index of the down birds that will get the same bird as the shownRightBird

        // There must be at least two down birds, or this loop never exits.
        do //the indexes MUST be different
        {
            correctDownIndex2 = Random.Range(0, downBirds.Length);
        }
        while (correctDownIndex2 == correctDownIndex);

        for (int i = 0; i < downBirds.Length; i++)   //Loop thru all the down birds
        {
            if (i == correctDownIndex)  //if we are on the index for the good shownLeftBird bird
            {
                downBirds[i].setCurrentChildIndex(shownLeftBird.CurrentChildIndex);    //give the down bird the correct bird
            }
            else if (i == correctDownIndex2)  //if we are on the index for the goof shownRightBird bird
            {
                downBirds[i].setCurrentChildIndex(shownRightBird.CurrentChildIndex);    //give the down bird the correct bird
            }
            else
            {
                int r;
                // Leaving out both shown indexes gives each shown bird exactly one match among the
                // down birds. This needs at least three children.
                do //So that the down birds wont get the correct birds!
                {
                    r = rndBird.getRandom(false);
                }
                while (r == shownLeftBird.CurrentChildIndex || r == shownRightBird.CurrentChildIndex);

                downBirds[i].setCurrentChildIndex(r);   //give the down bird a random bird
            }
        }

        // In the first round nothing else enables clicks. In later rounds this runs at the peak of
        // the fade.
        canClick = true;    //enable clicking
    }

    void UpBirdClicked(ObjectSequence target, MouseEventType type)    //What happens when we click an up bird
    {
        if (type == MouseEventType.CLICK && canClick && !alreadyClicked.Contains(target) && !cantClick.Contains(target))   //If we are clicking, click are enabled and the sign we are clciking is not aloready clicked, and is not in the cannot click list
        {
            // If a lower bird is already selected, this click completes or fails a pair. Otherwise
            // it only changes the upper selection.
            if (downBirdClicked == null)    //If there is no down bird clicked
            {
                if (upBirdClicked == null) //If there is no other up bird clicked
                {
                    upBirdClicked = target; //Assign this bird as the clicked bird
                    // Child 0 of the current sprite is the selection border.
                    upBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(true);    //Enable the border around the crrrrrrrurent sprite of the bird
                }
                else if (upBirdClicked == target) //if there IS one up bird clicked, and it is the same as the bird we just clicked
                {
                    upBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);    //Disable the border around the bird
                    upBirdClicked = null;   //Reset the clicked bid
                }
                else //if there is one up bird clicked, but i's not the same as the birb we just clciked
                {
                    upBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);    //Disable the border around the bird
                    upBirdClicked = target; //Set this bird as the clciked bird
                    upBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(true);    //Enable the border around the bird
                }
            }
            else //There IS a down bird clicked
            {
                if (target.CurrentChildIndex == downBirdClicked.CurrentChildIndex)   //if the bird we clicked is the same bird as the down bird we clciked earlier
                {
                    // Stays false until BirdFlyDone, so no click lands during the flight.
                    canClick = false;   //Disable clicking

                    Debug.Log("Good click!");
					_goodFXSoundclip.Play();
                    Instantiate(goodEffect, target.transform.position, Quaternion.identity);    //play a correct animation

                    target.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);  //Disable borders from the bird
                    downBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);

                    // Both birds of the pair stay excluded until DoAsk clears the list.
                    cantClick.Add(target);  //add the birds to the cannot click list 
                    cantClick.Add(downBirdClicked);

                    Vector3 targetBirdPosition;  //the position of the target bird

                    // The matched upper bird stays put, and the down bird lands on the hidden slot
                    // on the same side.
                    if (target == shownLeftBird) //if the bird we clciked is the shownLeftBird
                    {
                        targetBirdPosition = hiddenLeftBird.transform.position;    //set the target bird position to the hiddenLeftBird position
                    }
                    else
                    {
                        targetBirdPosition = hiddenRightBird.transform.position;   //set the target bird position ot the hiddenRightBird position
                    }

                    // downBirdClicked stays set so BirdFlyDone can reset this order to 0.
                    downBirdClicked.CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = 1; //Set the sortorder thingy of the bird so that it is on top of other birds

                    downBirdClicked.transform
                        .DOMove(targetBirdPosition, birdMoveTime)
                        .SetEase(Ease.InOutQuad)
                        .OnComplete(BirdFlyDone);   //move the bird to the upper bird

                }
                else    //The birds eren't the same
                {
                    // There is no return here. After the last life the bad sound still plays and
                    // the selection is cleared, with clicks already blocked.
                    if (lifeHUD.decreaseLifes() <= 0)    //update the lifes, bail this loop if there are no more lifes left
                    {
                        canClick = false; //disable signs

                        Debug.Log("END GAME BAD!");
                        die(0); //stop the game
                    }

                    Debug.Log("Bad click!");
					_badFXSoundclip.Play();
                    downBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);    //Disable the border from the bird
                    // Only the earlier selection from the other row is cleared, and the bird just
                    // clicked is not selected.
                    downBirdClicked = null;   //reset the clicked bird
                }
            }
        }
    }

    void DownBirdClicked(ObjectSequence target, MouseEventType type)  //What happens when we click on a down bird
    {
        if (type == MouseEventType.CLICK && canClick && !alreadyClicked.Contains(target) && !cantClick.Contains(target))   //If we are clicking, click are enabled and the sign we are clciking is not aloready clicked, and is not in the cannot click list
        {
            // Mirrors UpBirdClicked with the rows swapped. Switching between two birds in the same
            // row never costs a life.
            if(upBirdClicked == null)   //If there is no up bird clicked
            {
                if(downBirdClicked == null) //if there is no downbird clicked
                {
                    downBirdClicked = target;   //Assign this bird as the clicked bird
                    downBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(true); //enable the border around the current sprite of the bird
                }
                else if(downBirdClicked == target)  //If there IS a downbird clciked, and the birds are the same
                {
                    downBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false); //disable the border around the bird
                    downBirdClicked = null; //reset the clicked bird
                }
                else    //If the birds eren't same
                {
                    downBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false); //disable the border around the bird
                    downBirdClicked = target;   //set this bird as the clicked bird
                    downBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(true);  //enable the borders around the bird
                }
            }
            else //There IS an up bird clicked
            {
                if (target.CurrentChildIndex == upBirdClicked.CurrentChildIndex)   //if the bird we clicked is the same bird as the up bird we clciked earlier
                {
                    canClick = false;   //Disable clicking

                    Debug.Log("Good click!");
					_goodFXSoundclip.Play();
                    Instantiate(goodEffect, target.transform.position, Quaternion.identity);    //play a correct animation

                    target.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);  //Disable borders from the bird
                    upBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);

                    cantClick.Add(target);  //add the birds to the cannot click list 
                    cantClick.Add(upBirdClicked);

                    Vector3 targetBirdPosition;  //the position of the target bird

                    if (upBirdClicked == shownLeftBird) //if the bird we clciked is the shownLeftBird
                    {
                        targetBirdPosition = hiddenLeftBird.transform.position;    //set the target bird position to the hiddenLeftBird position
                    }
                    else
                    {
                        targetBirdPosition = hiddenRightBird.transform.position;   //set the target bird position ot the hiddenRightBird position
                    }

                    target.CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = 1; //Set the sortorder thingy of the bird so that it is on top of other birds
                    // Set so BirdFlyDone resets the flying bird's order, the same as in the
                    // upper-first path.
                    downBirdClicked = target;   //The flying bird, so that its sortorder is reset when it is done flying

                    target.transform
                        .DOMove(targetBirdPosition, birdMoveTime)
                        .SetEase(Ease.InOutQuad)
                        .OnComplete(BirdFlyDone);   //move the bird to the upper bird

                }
                else    //The birds eren't the same
                {
                    if (lifeHUD.decreaseLifes() <= 0)    //update the lifes, bail this loop if there are no more lifes left
                    {
                        canClick = false; //disable signs

                        Debug.Log("END GAME BAD!");
                        die(0); //stop the game
                    }

                    Debug.Log("Bad click!");
					_badFXSoundclip.Play();
                    upBirdClicked.CurrentChild.transform.GetChild(0).gameObject.SetActive(false);    //Disable the border from the bird
                    upBirdClicked = null;   //reset the clicked bird
                }
            }
        }
    }

    void BirdFlyDone()  //When a bird is done flying
    {
        // Both references are cleared afterwards, so the next pair starts with no selection.
        if (upBirdClicked != null)  //If there is an upper bird clicked
            upBirdClicked.CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = 0; //Reset the sortingorder of the bird

        if (downBirdClicked != null)    //If there is a lower bird clicked
            downBirdClicked.CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = 0;   //Reset the sortingorder of the bird

        upBirdClicked = null;   //Reset the clicked birds
        downBirdClicked = null;
        pairsFound++;   //We found a new pair!

        // Each round shows two upper birds, so two pairs finish it. Clicks stay off through the
        // delay.
        if (pairsFound >= 2) //if we found two pairs
            Invoke("NextAsk" , 1.5f);   //Move to the next ask
        else    //Otherwise
            canClick = true;    //ENabel clicking
    }

    void NextAsk()  //THE NEXT ASK method
    {
        asked++;    //Update the to be asked variable

        // asked counts finished rounds, so the round that reaches toAsk ends the game instead of
        // fading.
        if (asked >= toAsk)    //if the variable greater or equals the amount of times this game is played
        {
            Debug.Log("END GAME GOOD!");
            die(1); //Stop the game
        }
        else //otherwhise
        {
            FSCreen.FadeInOut(0.4f, 0.7f);  //Fade to the next ask
        }
    }

    void FSCreen_FadeEvent(FadeScreen target, FadeState state)  //What happens when the fadescreen is DONE
    {
        if (state == FadeState.INVISIBLE) //When the screen is invisible again
        {
            canClick = true;    //Enable signs
        }
        else if (state == FadeState.VISIBLE)    //When we are at the highest peak of the fade, so it is fully visable
        {
            // DoAsk runs while the screen is fully covered, so the new layout is never seen being
            // built. It also turns clicks back on before the fade clears.
            DoAsk();    //The next ask will be done!
        }
    }
}
