// Stand-in for the Unity engine's built-in components and assets that the scripts use: sprites, audio, particles,
// 2D physics (a body that moves by its velocity, box colliders and point queries), the camera, the UI button and events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Material material;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float playedAt = float.NaN;

        public void Play() => playedAt = Time.time;
        public void Stop() => playedAt = float.NaN;
        public bool isPlaying => clip != null && Time.time - playedAt < clip.length;
    }

    /// <summary>Plays from its creation; alive for its duration.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        readonly float startedAt = Time.time;

        public bool IsAlive() => Time.time - startedAt < duration;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;

        /// <summary>
        /// Moves only by its velocity, with no gravity, drag or collisions, unlike a dynamic Unity
        /// body, which also falls under gravity.
        /// </summary>
        internal override void frame() => transform.position += (Vector3)velocity * Time.deltaTime;
    }

    public abstract class Collider2D : Behaviour
    {
        internal abstract bool OverlapPoint(Vector2 point);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        /// <summary>
        /// The box stays axis-aligned and ignores rotation, unlike Unity, whose box collider turns
        /// with its transform.
        /// </summary>
        internal override bool OverlapPoint(Vector2 point)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 center = transform.position + Vector3.Scale(offset, scale);
            return System.Math.Abs(point.x - center.x) <= System.Math.Abs(size.x * scale.x) / 2
                && System.Math.Abs(point.y - center.y) <= System.Math.Abs(size.y * scale.y) / 2;
        }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point) =>
            Player.live<Collider2D>().Where(c => c.isActiveAndEnabled && c.OverlapPoint(point)).ToArray();
    }

    /// <summary>The main camera looks at the world plane: a screen point is the same world point.</summary>
    public class Camera : Behaviour
    {
        public static Camera main { get; } = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(call => call());
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour, IPointerClickHandler
    {
        public bool interactable = true;
        public UnityEvent onClick { get; } = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }
}
