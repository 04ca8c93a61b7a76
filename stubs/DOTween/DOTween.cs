// Stand-in for DOTween (DG.Tweening): tweens that really change their targets each frame, run by one hidden
// MonoBehaviour kept across scenes, with the shortcuts, eases and settings that the scripts use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, OutBack, InOutBack, OutExpo, InOutExpo }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast }

    public delegate void TweenCallback();

    /// <summary>Moves a value of up to three components from its start to its end (or by an amount, when blendable).</summary>
    public class Tween
    {
        internal UnityEngine.Object target;
        internal Func<Vector3> getter;
        internal Action<Vector3> setter;
        internal Func<Vector3, Vector3, float, Vector3> shape = Vector3.LerpUnclamped;
        internal Vector3 from, to;
        internal bool blendable, fromSet, initialized, killed, paused;
        internal float duration, delay, elapsed, lastEased;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        internal void init()
        {
            if (initialized) return;
            initialized = true;
            if (!fromSet) from = getter();
        }

        internal void update(float dt)
        {
            if (killed || paused) return;
            if (!target)
            {
                killed = true;
                return;
            }
            elapsed += dt;
            if (elapsed < delay) return;
            init();
            float local = elapsed - delay;
            bool done = duration <= 0 || (loops >= 0 && local >= duration * loops);
            float t;
            if (done)
                t = loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1;
            else
            {
                int loop = (int)(local / duration);
                t = local / duration - loop;
                if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            }
            apply(evaluate(ease, t));
            if (done) complete();
        }

        internal void apply(float eased)
        {
            if (blendable) setter(getter() + to * (eased - lastEased));
            else setter(shape(from, to, eased));
            lastEased = eased;
        }

        internal void complete()
        {
            killed = true;
            onComplete?.Invoke();
        }

        static float evaluate(Ease ease, float t)
        {
            if (t >= 1) return 1;
            const float back = 1.70158f, inOutBack = back * 1.525f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.OutBack: return 1 + (t - 1) * (t - 1) * ((back + 1) * (t - 1) + back);
                case Ease.InOutBack:
                    float u = 2 * t;
                    return u < 1 ? u * u * ((inOutBack + 1) * u - inOutBack) / 2 : ((u - 2) * (u - 2) * ((inOutBack + 1) * (u - 2) + inOutBack) + 2) / 2;
                case Ease.OutExpo: return 1 - MathF.Pow(2, -10 * t);
                default: return t == 0 ? 0 : t < 0.5f ? MathF.Pow(2, 20 * t - 10) / 2 : (2 - MathF.Pow(2, -20 * t + 10)) / 2;
            }
        }
    }

    public sealed class Tweener : Tween { }

    sealed class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;
        readonly List<Tween> tweens = new List<Tween>();

        internal static List<Tween> all
        {
            get
            {
                if (!instance)
                {
                    var runner = new GameObject("[DOTween]");
                    DontDestroyOnLoad(runner);
                    instance = runner.AddComponent<TweenRunner>();
                }
                return instance.tweens;
            }
        }

        void Update()
        {
            foreach (Tween t in tweens.ToArray()) t.update(Time.deltaTime);
            tweens.RemoveAll(t => t.killed);
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener to(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            var tween = new Tweener { target = target, getter = getter, setter = setter, to = end, duration = duration };
            TweenRunner.all.Add(tween);
            return tween;
        }

        static Tweener by(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 amount, float duration)
        {
            Tweener tween = to(target, getter, setter, amount, duration);
            tween.blendable = true;
            return tween;
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            to(t, () => t.position, v => t.position = v, endValue, duration);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration) =>
            to(t, () => new Vector3(t.position.x, 0), v => t.position = new Vector3(v.x, t.position.y, t.position.z), new Vector3(endValue, 0), duration);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
            to(t, () => new Vector3(t.position.y, 0), v => t.position = new Vector3(t.position.x, v.x, t.position.z), new Vector3(endValue, 0), duration);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            to(t, () => t.localScale, v => t.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>
        /// The mode argument is ignored here: the stub interpolates Euler angles, so going from 350
        /// to 10 degrees sweeps through 180. DOTween's RotateMode.Fast takes the short 20-degree
        /// way.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            to(t, () => t.rotation.eulerAngles, v => t.rotation = Quaternion.Euler(v.x, v.y, v.z), endValue, duration);

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            to(t, () => t.localRotation.eulerAngles, v => t.localRotation = Quaternion.Euler(v.x, v.y, v.z), endValue, duration);

        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration) =>
            t.DOLocalRotate(endValue.eulerAngles, duration);

        public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            Tweener tween = t.DOMove(endValue, duration);
            tween.shape = (a, b, e) => Vector3.LerpUnclamped(a, b, e) + Vector3.up * (jumpPower * MathF.Abs(MathF.Sin(MathF.PI * numJumps * e)));
            return tween;
        }

        /// <summary>
        /// Randomness is ignored here. This stub shakes along strength with a fading sine, the same
        /// way every run, while DOTween shakes in randomized directions.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90)
        {
            Tweener tween = to(t, () => t.position, v => t.position = v, Vector3.zero, duration);
            tween.shape = (a, b, e) => a + strength * ((1 - e) * MathF.Sin(2 * MathF.PI * Math.Max(vibrato, 1) * e));
            tween.ease = Ease.Linear;
            return tween;
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform t, Vector3 byValue, float duration) =>
            by(t, () => t.localPosition, v => t.localPosition = v, byValue, duration);

        public static Tweener DOBlendableLocalRotateBy(this Transform t, Vector3 byValue, float duration) =>
            by(t, () => t.localRotation.eulerAngles, v => t.localRotation = Quaternion.Euler(v.x, v.y, v.z), byValue, duration);

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) =>
            to(r, () => new Vector3(r.color.a, 0), v => r.color = new Color(r.color.r, r.color.g, r.color.b, v.x), new Vector3(endValue, 0), duration);

        /// <summary>Kills the tweens of this target; with complete, they first jump to their end.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            List<Tween> tweens = TweenRunner.all.FindAll(t => ReferenceEquals(t.target, target) && !t.killed);
            tweens.ForEach(t => t.Kill(complete));
            return tweens.Count;
        }

        public static int DOPause(this Component target)
        {
            List<Tween> tweens = TweenRunner.all.FindAll(t => ReferenceEquals(t.target, target) && !t.killed);
            tweens.ForEach(t => t.paused = true);
            return tweens.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Starts from the given value, which the target takes at once.</summary>
        public static Tweener From(this Tweener t, float fromValue) => t.From(new Vector3(fromValue, fromValue, fromValue));

        public static Tweener From(this Tweener t, Vector3 fromValue)
        {
            t.from = fromValue;
            t.fromSet = true;
            t.setter(fromValue);
            return t;
        }

        public static T ForceInit<T>(this T t) where T : Tween
        {
            t.init();
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween; a null tween is accepted.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete)
            {
                t.init();
                t.apply(1);
                t.complete();
            }
            t.killed = true;
        }
    }
}
