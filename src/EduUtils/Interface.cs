/*
 * Carries navigation requests and scene state between screens. NavigationEventSystem forwards each
 * dispatched NavigationEventParams (event type, target type, target name) to whatever handlers are
 * subscribed to NavigationStartEvent. Navigator loads scenes and reports whether a load is still
 * pending. MovieConfig.Create records the most recently described movie in a static property that
 * the video scene can read. All four keep their state in statics created on first use, so that
 * state outlives any single scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EduUtils.Interface.Events
{
    public class NavigationEventParams
    {
        public enum EventType
        {
            START
        }

        public enum NavigationTargetType
        {
            MOVIE
        }

        public readonly EventType eventType;
        public readonly NavigationTargetType targetType;
        public readonly string target;

        public NavigationEventParams(EventType eventType, NavigationTargetType targetType, string target)
        {
            this.eventType = eventType;
            this.targetType = targetType;
            this.target = target;
        }
    }

    public class NavigationEventSystem
    {
        /// <summary>
        /// Created on the first getInstance and never cleared here, so subscribers stay attached
        /// until they unsubscribe themselves, across scene loads.
        /// </summary>
        static NavigationEventSystem instance;

        public delegate void NavigationDelegate(NavigationEventParams eventParams);

        public event NavigationDelegate NavigationStartEvent;

        public static NavigationEventSystem getInstance()
        {
            if (instance == null)
            {
                instance = new NavigationEventSystem();
            }
            return instance;
        }

        public void dispatchNavivigationStartEvent(NavigationEventParams eventParams)
        {
            // With no subscribers the event is null and the call does nothing.
            NavigationStartEvent?.Invoke(eventParams);
        }
    }
}

namespace EduUtils.Interface.Navigation
{
    public class Navigator
    {
        static Navigator instance;

        /// <summary>
        /// True from LoadLevel until the scene is loaded
        /// </summary>
        public bool isLoading { get; private set; }

        public static Navigator getInstance()
        {
            if (instance == null)
            {
                instance = new Navigator();
                // This subscription is added only once, when the single instance is made. It
                // clears isLoading on every sceneLoaded, including loads that did not go through
                // LoadLevel.
                SceneManager.sceneLoaded += (scene, mode) => instance.isLoading = false;
            }
            return instance;
        }

        public void LoadLevel(string scene)
        {
            // Set before the call, because SceneManager.LoadScene finishes on a later frame;
            // isLoading stays true for the rest of this frame.
            isLoading = true;
            SceneManager.LoadScene(scene);
        }
    }

    /// <summary>
    /// The movie that the VideoPlayer scene plays next, and where it goes after it
    /// </summary>
    public class MovieConfig
    {
        public enum MovieType
        {
            NORMAL
        }

        public static MovieConfig current { get; private set; }

        public readonly string movie;
        public readonly string nextScene;
        public readonly string returnScene;
        public readonly MovieType movieType;
        /// <summary>
        /// The player's flags, in the order they were given
        /// </summary>
        public readonly bool[] flags;

        /// <summary>
        /// Private, so Create is the only way to build one, and current is always the latest one
        /// built.
        /// </summary>
        MovieConfig(string movie, string nextScene, string returnScene, MovieType movieType, bool[] flags)
        {
            this.movie = movie;
            this.nextScene = nextScene;
            this.returnScene = returnScene;
            this.movieType = movieType;
            this.flags = flags;
        }

        public static MovieConfig Create(string movie, string nextScene, string returnScene,
            bool flag1, bool flag2, bool flag3, bool flag4, bool flag5, MovieType movieType, bool flag6)
        {
            // Each Create replaces current. The flags are stored as flag1 to flag5 and then flag6,
            // even though movieType sits between flag5 and flag6 in the parameter list.
            current = new MovieConfig(movie, nextScene, returnScene, movieType, new[] { flag1, flag2, flag3, flag4, flag5, flag6 });
            return current;
        }

        public override string ToString()
        {
            return movie + " (next " + nextScene + ", return " + returnScene + ")";
        }
    }
}
