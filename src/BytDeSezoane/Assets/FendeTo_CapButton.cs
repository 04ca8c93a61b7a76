/*
 * Sets up one chapter entry in the interface scene. In Start it chooses how clicks are handled:
 * through a MouseEventSystem if the object has child sprites, or through its UI Button otherwise.
 * Entries unlock when the game is owned or the object is cap1game1 or cap1game2. Unlocked entries
 * call OpenCap, which builds a MovieConfig from the object's name and moves to video playback.
 * Locked entries route clicks to MainInterface.showBuyBox, so the object's name serves as both
 * scene name and video key.
 */
using UnityEngine;
using UnityEngine.UI;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.Sound;
using EduUtils.Interface;
using EduUtils.Interface.Events;
using EduUtils.Interface.Navigation;
using EduUtils.Visual.FadeScreen;

/// <summary>
/// Component used by the cap button
/// </summary>
public class FendeTo_CapButton : MonoBehaviour
{
    /// <summary>
    /// Cached MouseEventSystem component (For DragSprites)
    /// </summary>
    MouseEventSystem mouseEventSystem;

	/// <summary>
	///  Should the chapter be accesed as an offline chapter?
	/// </summary>
	public bool isIntroOffline;

	/// <summary>
	/// Found at the end of Start; ShowBuyBox dereferences it, so a scene without a MainInterface
	/// leaves it null.
	/// </summary>
	MainInterface mainInterface;

    void Start()
    {
        SpriteRenderer[] spriteRendererComps = GetComponentsInChildren<SpriteRenderer>();

        // check if this sprite has a render component in order to recognize
        // the DragSprites from the simple sprites.
        if (spriteRendererComps.Length != 0)
        {
            // Same unlock test as the Button branch below; changing one without the other makes
            // sprite and button entries disagree.
            if (MainInterface.ownsGame || gameObject.name == "cap1game1" || gameObject.name == "cap1game2")
            {
                mouseEventSystem = gameObject.GetOrAddComponent<MouseEventSystem>();
                MouseEventProccessor.Instance.captureMouseMouveEvents = true;
                mouseEventSystem.MouseEvent += HandleMouseEvent;
            }
            else
            {
                // Locked sprite entries get an EDUGrayscale component on every child renderer, not
                // just the root object.
                foreach (SpriteRenderer sr in spriteRendererComps)
                {
                    sr.gameObject.AddComponent<EDUGrayscale>();
                }
                mouseEventSystem = gameObject.GetOrAddComponent<MouseEventSystem>();
                MouseEventProccessor.Instance.captureMouseMouveEvents = true;
                mouseEventSystem.MouseEvent += ShowBuyBox;
            }
        }
        else
        {
            if (MainInterface.ownsGame || gameObject.name == "cap1game1" || gameObject.name == "cap1game2")
            {
                gameObject.GetComponent<Button>().onClick.AddListener(OpenCap);
            }
            else
            {
                gameObject.GetComponent<Button>().interactable = false;
                gameObject.GetComponent<Button>().onClick.AddListener(() => ShowBuyBox(null, MouseEventType.CLICK));
            }
        }

		mainInterface = FindObjectOfType<MainInterface>();
	}

    void ShowBuyBox(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            mainInterface.showBuyBox(target, type);
        }
    }

    /// <summary>
    /// Handles the mouse event.
    /// </summary>
    /// <param name="target">Game object who dispatch the mouse event.</param>
    /// <param name="type">Mouse type event.</param>
    private void HandleMouseEvent(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            OpenCap();
        }
    }

	void OpenCap()
	{
		if (gameObject.name != "intro")
		{
			string gameScene = gameObject.name;
			string returnScene = "Interface";
			// Strips cap and game so only the two digits remain, e.g. cap3game2 gives 32; at least
			// two characters must be left or the indexing below throws.
			string capitol = gameObject.name.Replace("cap", "").Replace("game", "");

			// For cap3game2 this requests c3i2.mp4, then the cap3game2 scene, returning to
			// Interface.
			MovieConfig.Create("c" + capitol [0] + "i" + capitol [1] + ".mp4",
				gameScene, returnScene,
				true, true, true,
				false, false, MovieConfig.MovieType.NORMAL, true);

			Navigator.getInstance().LoadLevel("VideoPlayer");
		}
		else
		{
			// The intro entry plays intro.mp4 with Interface as both targets and starts navigation
			// through a START event instead of loading VideoPlayer directly.
			MovieConfig.MovieType macroMovieType = MovieConfig.MovieType.NORMAL;
			MovieConfig.Create("intro.mp4",
				"Interface", "Interface",
				true, true, false,
				false, false, macroMovieType, false);

			NavigationEventSystem.getInstance().dispatchNavivigationStartEvent
				(
					new NavigationEventParams(
						NavigationEventParams.EventType.START,
						NavigationEventParams.NavigationTargetType.MOVIE,
						"")
				);
		}
	}
}
