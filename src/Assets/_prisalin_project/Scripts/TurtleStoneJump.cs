using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using EduUtils.GameUtil;
using DG.Tweening;

public class TurtleStoneJump : FendeTo_MainGameScript
{
    public LifeHUD lifeHUD; //The HUD to manage the lifes of the player

    public AudioClip _goodFXClip;	// audio clip die goede
    public AudioClip _badFXClip;	// audio clip die foute

    public ParticleSystemCleaner goodEffect;    //Particle effect to play on good actions

    public ObjectSequence turtle;   //The turtle object sequence
    public ObjectSequence[] stones; //All the stones the turtle can walk on
    public ObjectSequence[] signs;  //The signs the turtle can choose its path
    public Transform endPoint;  //Where the turtle jumps to when moving of stage

    public float chanceForGoodSign = 0.4f;  //the chance that the sign step is a good sign
    public float jumpPower = 1;    //The amount of power the turtle gains when jummping
    public float turtleJumpSpeed = 0.3f;    //The amount of time the turtle need to jump

    public int toAsk = 3;   //The amount of times this game will be played.

    [SerializeField]
    private int asked = 0;    //The amount of times this game is actualy played
    bool canClick = false;  //Bool to check if we can click a sign

    FadeScreen FSCreen;  //Fadescreen object
    Randomizer rndStone;    //Rendomizer for the stone object sequence's index
    Randomizer rndSign;    //Randomizer for the sign object sequence's index

    List<ObjectSequence> goodSigns; //goodsign game object sequence
    List<ObjectSequence> alreadyClicked;    //list with already clicked game object sequences
    int goodSignsClicked;   //Counter of good sign that are clicked

    IEnumerator turtleJump; //IE number object for turtle jumping between signs

    Vector3 turtleOriginalPosition; //The original position of the turtle
	
	private EduUtils.Sound.SoundManager _sManager;
	private EduUtils.Sound.SoundClip _goodFXSoundclip;
	private EduUtils.Sound.SoundClip _badFXSoundclip;

    void Start () //When the object wakes up
    {
		// cleanup om zeker te zijn dat er niets bestaat van eerdere geluidjes
		EduUtils.Sound.SoundManager.reset();
		_sManager = EduUtils.Sound.SoundManager.getInstance();
		_goodFXSoundclip = _sManager.addSound( _goodFXClip, "SFX" );
		_badFXSoundclip = _sManager.addSound( _badFXClip, "SFX" );
	
        foreach (ObjectSequence s in signs)
        {
            s.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += SignClicked;  //Add the mouse catcher to the signs
        }

        rndStone = new Randomizer(stones[0].children, true);
        rndSign = new Randomizer(1, signs[0].children.Length - 1, true);    //Cut off the last image as the sign can only be in ACTIVE state or INACTIVE state

        turtleOriginalPosition = turtle.transform.position; //Init the original turtle position

        FSCreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");  //Init the fadescreen
        FSCreen.FadeEvent += FSCreen_FadeEvent; //Subscribe to the fadescreen done event

        DoAsk();    //Start the first ask
    }

    void DoAsk()    //The ASK method
    {
        turtle.setCurrentChildIndex(0); //Reset the turtle image to happy
        goodSignsClicked = 0;    //Reset the numebr of good signs clicked
        alreadyClicked = new List<ObjectSequence>();    //reset the already clicked signs list
        goodSigns = new List<ObjectSequence>(); //Reset the list of good signs aviable
        turtle.transform.position = turtleOriginalPosition; //Replace the turtle to its original position

        foreach (ObjectSequence o in stones)   //Loop over the stones
        {
            o.setCurrentChildIndex(rndStone.getRandom(false));  //Give the stone a new INDEX
        }

        signs[0].gameObject.SetActive(true);    //Make sure the first sign is usable
        signs[0].setCurrentChildIndex(0); //Make sure the first sign is a good sign
        goodSigns.Add(signs[0]);    //and add it to the list of good signs

        for (int i = 1; i < signs.Length - 1; i++)  //Loop thru all the signs, excluding the first and the last sign
        {
            if (!signs[i].gameObject.activeSelf)  //if the current sign is set to inactive
                signs[i].gameObject.SetActive(true);    //enable it

            if (Random.Range(0.0f, 1.0f) <= chanceForGoodSign)   //If a randomized value is lower then, or equal to the configured chance that the sign is good
            {
                signs[i].setCurrentChildIndex(0);  //Set the sign to a good sign
                goodSigns.Add(signs[i]);    //Add the sign to the list of good signs
            }
            else
            {
                signs[i].setCurrentChildIndex(rndSign.getRandom(false));  //Else, give the sign a random state (between ACTIVE and INACTIVE)
            }
        }

        signs[signs.Length - 1].gameObject.SetActive(true); //Make sure the last sign is enabled
        signs[signs.Length - 1].setCurrentChildIndex(0);   //Make sure the last sign is a good sign and will be the solution for this ask
        goodSigns.Add(signs[signs.Length - 1]); //insert the last sign in the good signs list

        canClick = true;    //Enable clicking signs
    }

    void SignClicked(ObjectSequence target, MouseEventType type)    //What happens when a sign is clicked
    {
        if (type == MouseEventType.CLICK && canClick && !alreadyClicked.Contains(target))   //If we are clicking, click are enabled and the sign we are clciking is not aloready clicked
        {
            if (target.CurrentChildIndex == 0)  //if the sign we clicked has all colors
            {
                Debug.Log("Good click!");
				_goodFXSoundclip.Play();
                turtle.setCurrentChildIndex(0); //Make the turtle happy
                Instantiate(goodEffect, target.transform.position, Quaternion.identity);    //play a correct animation
                target.gameObject.SetActive(false); //remove the sign

                alreadyClicked = new List<ObjectSequence>();    //reste the already clicked sign list

                goodSignsClicked++; //update the good signs clicked counter

                if (goodSignsClicked >= goodSigns.Count)    //if the amount of clicked good signs is bigger, or equals the amount of good signs
                {
                    canClick = false;    //disable signs
                    turtleJump = TurtleJump();  //Start the turtlejump IE number
                    StartCoroutine(turtleJump); //Play this IE number
                }
            }
            else
            {
                if (lifeHUD.decreaseLifes() <= 0)    //update the lifes, bail this loop if there are no more lifes left
                {
                    canClick = false; //disable signs

                    Debug.Log("END GAME BAD!");
                    die(0); //stop the game
                }

				Debug.Log("Bad click!");
				_badFXSoundclip.Play();
                turtle.setCurrentChildIndex(2);   //Make the turtle sad

                alreadyClicked.Add(target); //add the sign to the already clicked sign list
            }
        }
    }


    IEnumerator TurtleJump()    //The turtle jump methode as a coroutine
    {
        foreach(ObjectSequence o in goodSigns)  //Loop thru all the good signs
        {
            turtle.transform.DOJump(o.transform.position, jumpPower, 1, turtleJumpSpeed).SetEase(Ease.Linear); //Play the sequence

            yield return new WaitForSeconds(turtleJumpSpeed + 0.1f);    //Wait a little bit to make sure the sequence is over
        }

        turtle.transform.DOJump(endPoint.position, jumpPower, 1, turtleJumpSpeed).SetEase(Ease.Linear);    //Move the turtle to the end of the stage

        yield return new WaitForSeconds(turtleJumpSpeed + 0.1f);    //Make sure that the jump is done
        turtle.setCurrentChildIndex(1); //Update the turtle to an happy turtle again :D
		_goodFXSoundclip.Play();
		Instantiate(goodEffect, turtle.transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;   //Play the correct animation and move onto the next ask
    }

    void GoodEffectDone(ParticleSystemEvent target) //When the correct animation is done
    {
        asked++;    //Update the to be asked variable

        if (asked >= toAsk)    //if the variable greater or equals the amount of times this game is played
        {
            canClick = false; //Disable signs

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
            DoAsk();    //The next ask will be done!
        }
    }
}
