// Stand-in for the Unity player loop (the host's part, which Unity itself does not expose): frames with Awake/Start/Update,
// coroutines, Invoke, deferred Destroy, scene loading, the pointer, and a SynchronizationContext for `await` in the scripts.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Drives a simulated frame loop. Each Frame call advances Time and turns the pointer set by
    /// Mouse into this frame's Input edges. It then runs queued await continuations, sends Start to
    /// behaviours not yet started and runs each active component's frame. After that it fires due
    /// Invokes, steps due coroutines, performs due destroys and finally any pending scene load.
    /// Objects, invokes, destroys and coroutines live in shared static lists that Reset empties
    /// between tests, and live skips prefabs and destroyed objects. Script exceptions are logged
    /// through guard so the frame goes on.
    /// </summary>
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(Object target, float at)> destroys = new List<(Object, float)>();
        internal static string activeScene = "", sceneToLoad;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static FrameContext context = new FrameContext();
        static Vector3 pointer;
        static bool pressed, wasPressed;

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Frame(float dt = 1 / 60f)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Time.frameCount++;
                Time.deltaTime = dt;
                Time.time += dt;
                Input.mousePosition = pointer;
                Input.down = pressed && !wasPressed;
                Input.up = !pressed && wasPressed;
                wasPressed = pressed;
                context.run();
                foreach (MonoBehaviour b in live<MonoBehaviour>().Where(b => !b.started).ToList())
                    if (b && b.isActiveAndEnabled && !b.started)
                    {
                        b.started = true;
                        message(b, "Start");
                    }
                foreach (Component c in live<Component>().ToList())
                    if (c && c.gameObject.activeInHierarchy) guard(c.frame);
                foreach (var invoke in invokes.Where(i => i.at <= Time.time).ToList())
                {
                    invokes.Remove(invoke);
                    if (invoke.target) message(invoke.target, invoke.method);
                }
                foreach (Coroutine c in coroutines.ToList())
                    if (!c.owner || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                    else if (c.wakeAt <= Time.time && c.steppedInFrame != Time.frameCount) step(c);
                foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
                {
                    destroys.Remove(d);
                    destroyNow(d.target);
                }
                if (sceneToLoad != null) loadScene();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Sets the pointer (screen = world plane) and the button for the next frame.</summary>
        public static void Mouse(Vector3 screenPosition, bool pressed)
        {
            pointer = screenPosition;
            Player.pressed = pressed;
        }

        /// <summary>Takes an object out of the scene as an asset: no messages, not hit, not found; it can be instantiated.</summary>
        public static void MakePrefab(GameObject gameObject)
        {
            gameObject.transform.SetParent(null, false);
            gameObject.prefab = true;
        }

        /// <summary>Empties the world (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) destroyNow(g);
            invokes.Clear();
            destroys.Clear();
            coroutines.Clear();
            context = new FrameContext();
            activeScene = "";
            sceneToLoad = null;
            Time.time = 0;
            pointer = default;
            pressed = wasPressed = false;
        }

        internal static IEnumerable<T> live<T>() =>
            objects.Where(g => !g.destroyed && !g.isPrefab).SelectMany(g => g.components.OfType<T>()).ToList();

        static void loadScene()
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.kept).ToList()) destroyNow(g);
            activeScene = sceneToLoad;
            sceneToLoad = null;
            SceneManager.loaded();
        }

        static void destroyNow(Object target)
        {
            if (target is GameObject g)
            {
                if (g.destroyed) return;
                g.transform.SetParent(null, false);
                foreach (Transform t in g.transform.subtree(true).ToList())
                {
                    t.gameObject.destroyed = true;
                    objects.RemoveAll(o => ReferenceEquals(o, t.gameObject));
                    foreach (Component c in t.gameObject.components) destroyComponent(c);
                }
            }
            else if (target is Component c && !(c is Transform) && c)
            {
                c.gameObject.components.Remove(c);
                destroyComponent(c);
            }
        }

        static void destroyComponent(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour) message(c, "OnDestroy");
        }

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            step(c);
            return c;
        }

        static void step(Coroutine c)
        {
            c.steppedInFrame = Time.frameCount;
            while (c.stack.Count > 0)
            {
                IEnumerator e = c.stack.Peek();
                bool more = false;
                guard(() => more = e.MoveNext());
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                if (e.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wakeAt = e.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
                return;
            }
            coroutines.Remove(c);
        }

        /// <summary>Sends a message (Awake, Start, Update, an Invoke) the way Unity does: found by name, any access.</summary>
        internal static void message(Object target, string name)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = method;
            }
            if (method != null) guard(() => method.Invoke(target, null));
        }

        // as in Unity, an exception in a script is logged and the frame goes on
        static void guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            internal void run()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--) guard(() => item.callback(item.state));
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static bool down, up;
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// The button argument is ignored, so both queries report the single button set through
        /// Player.Mouse whatever button is asked for, while Unity tracks each mouse button
        /// separately.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButtonUp(int button) => up;
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// Only Single is defined here, while Unity also offers Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = Player.activeScene };

        /// <summary>Loads at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => Player.sceneToLoad = sceneName;

        internal static void loaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
    }
}
