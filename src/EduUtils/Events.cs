/*
 * Routes the pointer to objects. One lazily made MouseEventProccessor reads the mouse each frame
 * and finds the first hit collider whose object or ancestor carries an IMouseEventTarget. It
 * dispatches to every such component there. Each GenericMouseEvent makes sure the processor exists
 * on Awake and turns a dispatch into its MouseEvent. It passes either its GameObject or a sibling
 * component of type T. MouseEventSystem and SequenceMouseEvent fix T to GameObject and
 * ObjectSequence.
 */
using UnityEngine;

namespace EduUtils.Events
{
    public enum MouseEventType
    {
        CLICK,
        MOUSE_DOWN,
        /// <summary>
        /// An alias with the same value, so MouseDown and MOUSE_DOWN compare equal.
        /// </summary>
        MouseDown = MOUSE_DOWN,
        UP,
        ENTER,
        OVER,
        EXIT
    }

    /// <summary>
    /// What the processor sends the mouse events to
    /// </summary>
    interface IMouseEventTarget
    {
        void dispatch(MouseEventType type);
    }

    /// <summary>
    /// Sends the mouse events of this object (or of its children's colliders) to its listeners
    /// </summary>
    public class GenericMouseEvent<T> : MonoBehaviour, IMouseEventTarget where T : class
    {
        public delegate void MouseDelegate(T target, MouseEventType type);

        public event MouseDelegate MouseEvent;

        void Awake()
        {
            // make sure there is a processor to send the events
            _ = MouseEventProccessor.Instance;
        }

        void IMouseEventTarget.dispatch(MouseEventType type)
        {
            // For a T of GameObject the object itself is passed. Otherwise the first T on the same
            // object is passed, which is null when there is none, such as a SequenceMouseEvent
            // without an ObjectSequence.
            T target = typeof(T) == typeof(GameObject) ? gameObject as T : GetComponent<T>();
            MouseEvent?.Invoke(target, type);
        }
    }

    public class MouseEventSystem : GenericMouseEvent<GameObject>
    {
    }

    public class SequenceMouseEvent : GenericMouseEvent<EduUtils.Visual.ObjectSequence>
    {
    }

    /// <summary>
    /// Reads the pointer each frame and sends the mouse events to the object under it
    /// </summary>
    public class MouseEventProccessor : MonoBehaviour
    {
        static MouseEventProccessor instance;

        public bool captureMouseMouveEvents;

        GameObject pressed;
        GameObject over;

        public static MouseEventProccessor Instance
        {
            get
            {
                // A destroyed Unity object converts to false, so a processor destroyed with its
                // scene is rebuilt on the next access.
                if (!instance)
                {
                    instance = new GameObject("MouseEventProccessor").AddComponent<MouseEventProccessor>();
                }
                return instance;
            }
        }

        void Update()
        {
            GameObject hit = findTarget(Camera.main.ScreenToWorldPoint(Input.mousePosition));

            if (Input.GetMouseButtonDown(0))
            {
                pressed = hit;
                dispatch(hit, MouseEventType.MOUSE_DOWN);
            }
            if (Input.GetMouseButtonUp(0))
            {
                dispatch(hit, MouseEventType.UP);
                // A click needs the same target under both press and release. Pressing one object
                // and releasing over another gives only MOUSE_DOWN to the first and UP to the
                // second.
                if (hit != null && hit == pressed)
                {
                    dispatch(hit, MouseEventType.CLICK);
                }
                pressed = null;
            }
            if (captureMouseMouveEvents)
            {
                if (hit != over)
                {
                    // dispatch ignores null, so moving in from empty space sends only ENTER and
                    // moving off into empty space sends only EXIT.
                    dispatch(over, MouseEventType.EXIT);
                    dispatch(hit, MouseEventType.ENTER);
                    over = hit;
                }
                else
                {
                    dispatch(hit, MouseEventType.OVER);
                }
            }
        }

        /// <summary>
        /// The collider's object, or its nearest parent, that has mouse event components
        /// </summary>
        static GameObject findTarget(Vector3 point)
        {
            // Colliders are tried in the order OverlapPointAll returns them. The first one with a
            // listener on itself or a parent wins, even if later colliders overlap it.
            foreach (Collider2D hit in Physics2D.OverlapPointAll(point))
            {
                for (Transform t = hit.transform; t != null; t = t.parent)
                {
                    if (t.GetComponent<IMouseEventTarget>() != null)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        static void dispatch(GameObject target, MouseEventType type)
        {
            if (target)
            {
                foreach (IMouseEventTarget mouseEvent in target.GetComponents<IMouseEventTarget>())
                {
                    mouseEvent.dispatch(type);
                }
            }
        }
    }

    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
