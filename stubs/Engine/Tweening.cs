// Stand-in for DOTween (DG.Tweening): tweens advanced once a frame by scaled time (unscaled after SetUpdate(true)),
// the eases the game names, callbacks, sequences, kill by target, delayed calls and the shortcuts the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens live in one static list: DOTween.Add registers them, and ManualUpdate adds scaled or
    /// unscaled frame time, moves each with Goto, completes it once elapsed reaches duration and
    /// drops killed ones, including any whose target is a destroyed Unity object. A Tweener reads
    /// its start value on its first Goto and applies the eased fraction of its duration. A Sequence
    /// takes appended or joined tweens off the list, drives them from their start offsets and fires
    /// each callback once its time is passed.
    /// </summary>
    public delegate void TweenCallback();

    public enum Ease { Linear, OutSine, InQuad, OutQuad, InExpo, OutBack, OutElastic, OutBounce }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object _target;
        internal float _duration;
        internal float _elapsed;
        internal Ease _ease = Ease.OutQuad;
        internal bool _unscaled;
        internal bool _killed;
        internal bool _started;
        internal TweenCallback _onComplete;

        /// <summary>Moves to time t of the tween (0..duration).</summary>
        internal abstract void Goto(float t);

        internal void Complete()
        {
            _killed = true;
            _onComplete?.Invoke();
        }

        public void Kill() => _killed = true;
    }

    public class Tweener : Tween
    {
        internal Action _capture;
        internal Action<float> _apply;

        internal override void Goto(float t)
        {
            if (!_started) { _started = true; _capture?.Invoke(); }
            _apply(Eases.Evaluate(_ease, _duration > 0 ? Math.Min(1f, t / _duration) : 1f));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> _items = new List<(float, Tween)>();
        private readonly List<(float time, TweenCallback call)> _callbacks = new List<(float, TweenCallback)>();
        private float _lastStart;
        private float _done = -1f;

        public Sequence() { _ease = Ease.Linear; }

        public Sequence Append(Tween t) { DOTween.Adopt(t); _lastStart = _duration; _items.Add((_duration, t)); _duration += t._duration; return this; }
        public Sequence Join(Tween t) { DOTween.Adopt(t); _items.Add((_lastStart, t)); _duration = Math.Max(_duration, _lastStart + t._duration); return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) { _callbacks.Add((atPosition, callback)); _duration = Math.Max(_duration, atPosition); return this; }

        internal override void Goto(float t)
        {
            foreach (var (start, tween) in _items)
                if (t >= start && !tween._killed) tween.Goto(Math.Min(t - start, tween._duration));
            foreach (var (time, call) in _callbacks)
                if (time > _done && time <= t) call();
            _done = t;
        }
    }

    internal static class Eases
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InQuad: return t * t;
                case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.OutElastic:
                    return t <= 0f ? 0f : t >= 1f ? 1f : MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * (2f * MathF.PI / 3f)) + 1f;
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T t) where T : Tween { _tweens.Add(t); return t; }

        /// <summary>A tween placed in a sequence is driven by the sequence from then on.</summary>
        internal static void Adopt(Tween t) => _tweens.Remove(t);

        internal static Tweener To(object target, float duration, Action capture, Action<float> apply) =>
            Add(new Tweener { _target = target, _duration = duration, _capture = capture, _apply = apply });

        public static int Kill(object target, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in _tweens.Where(t => !t._killed && ReferenceEquals(t._target, target)).ToArray())
            {
                if (complete) { t.Goto(t._duration); t.Complete(); } else t.Kill();
                count++;
            }
            return count;
        }

        internal static void KillAll() => _tweens.Clear();

        /// <summary>Advances every tween; the player loop calls this once a frame after LateUpdate.</summary>
        internal static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in _tweens.ToArray())
            {
                if (t._killed || (t._target is UnityEngine.Object o && !o)) { t._killed = true; continue; }
                t._elapsed += t._unscaled ? unscaledDeltaTime : deltaTime;
                t.Goto(Math.Min(t._elapsed, t._duration));
                if (t._elapsed >= t._duration && !t._killed) t.Complete();
            }
            _tweens.RemoveAll(t => t._killed);
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = DOTween.To(null, delay, null, _ => { });
            t._unscaled = ignoreTimeScale;
            t._onComplete = callback;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t._ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t._unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t._onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        private static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            float from = 0f;
            return DOTween.To(target, duration, () => from = get(), e => set(from + (end - from) * e));
        }

        private static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 from = default;
            return DOTween.To(target, duration, () => from = get(), e => set(Vector3.LerpUnclamped(from, end, e)));
        }

        private static Tweener Shake(Transform target, Func<Vector3> get, Action<Vector3> set, float duration, float strength, bool fadeOut)
        {
            Vector3 from = default;
            var t = DOTween.To(target, duration, () => from = get(),
                e => set(e >= 1f ? from : from + UnityEngine.Random.insideUnitSphere * strength * (fadeOut ? 1f - e : 1f)));
            t._ease = Ease.Linear;
            return t;
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            Float(target, () => target.volume, v => target.volume = v, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        public static Tweener DOValue(this Slider target, float endValue, float duration) =>
            Float(target, () => target.value, v => target.value = v, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.FastBeyond360)
                return Vector(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);
            Quaternion from = default, to = Quaternion.Euler(endValue);
            return DOTween.To(target, duration, () => from = target.localRotation, e => target.localRotation = Quaternion.SlerpUnclamped(from, to, e));
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion from = default;
            return DOTween.To(target, duration, () => from = target.rotation, e => target.rotation = Quaternion.SlerpUnclamped(from, endValue, e));
        }

        /// <summary>
        /// vibrato, randomness and snapping are ignored in this stub, which adds a new random
        /// offset of up to strength on each update, shrinking linearly when fadeOut is set, and
        /// returns to the start value at the end; DOTween uses vibrato for how many shakes happen,
        /// randomness for how much their direction varies and snapping to round values to integers.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Shake(target, () => target.localPosition, v => target.localPosition = v, duration, strength, fadeOut);

        /// <summary>
        /// vibrato and randomness are ignored here too, unlike in DOTween.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Quaternion from = default;
            var t = DOTween.To(target, duration, () => from = target.localRotation,
                e => target.localRotation = e >= 1f ? from : from * Quaternion.Euler(UnityEngine.Random.insideUnitSphere * strength * (fadeOut ? 1f - e : 1f)));
            t._ease = Ease.Linear;
            return t;
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            Shake(target, () => target.localScale, v => target.localScale = v, duration, strength, fadeOut);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
