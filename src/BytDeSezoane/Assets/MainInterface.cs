/*
 * Menu scene script. While it exists, it listens for navigation starts and answers one aimed at a
 * movie by loading the VideoPlayer scene. showBuyBox has the signature of a GameObject mouse
 * listener and only makes the buy box visible.
 */
using UnityEngine;
using EduUtils.Events;
using EduUtils.Interface.Events;
using EduUtils.Interface.Navigation;

namespace EduUtils.Interface
{
    /// <summary>
    /// Script of the menu scene (Interface)
    /// </summary>
    public class MainInterface : MonoBehaviour
    {
        /// <summary>
        /// Has the game been bought? Nothing here buys it.
        /// </summary>
        public static bool ownsGame;

        public GameObject buyBox;

        void Start()
        {
            NavigationEventSystem.getInstance().NavigationStartEvent += HandleNavigationStart;
        }

        void OnDestroy()
        {
            // Unsubscribing keeps the navigation singleton's event from holding a destroyed menu
            // after a scene change.
            NavigationEventSystem.getInstance().NavigationStartEvent -= HandleNavigationStart;
        }

        public void showBuyBox(GameObject target, MouseEventType type)
        {
            buyBox.SetActive(true);
        }

        void HandleNavigationStart(NavigationEventParams eventParams)
        {
            if (eventParams.eventType == NavigationEventParams.EventType.START
                && eventParams.targetType == NavigationEventParams.NavigationTargetType.MOVIE)
            {
                Navigator.getInstance().LoadLevel("VideoPlayer");
            }
        }
    }
}
