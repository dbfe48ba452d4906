// Stands in for DOTween (DG.Tweening): tweens and sequences reach their end values over their durations, stepped by EngineHost.FrameStarted with Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { OutQuad, InSine, Flash }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed, start;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal bool nested, killed;

        internal Tween() => DOTween.tweens.Add(this);

        // Shows the tween at its eased progress p (0..1).
        internal abstract void Apply(float p);

        internal void Goto(float time)
        {
            float p = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
            // Flash is treated as linear in this stub; in DOTween the Flash ease makes the value
            // flash back and forth.
            Apply(ease == Ease.InSine ? 1f - (float)Math.Cos(p * Math.PI / 2) : ease == Ease.OutQuad ? p * (2f - p) : p);
        }

        internal void Complete(bool withCallbacks)
        {
            if (killed) return;
            Goto(duration);
            killed = true;
            if (withCallbacks) onComplete?.Invoke();
        }

        public void Kill(bool complete = false)
        {
            if (complete) Complete(true);
            killed = true;
        }
    }

    public sealed class Tweener : Tween
    {
        readonly Func<Action<float>> from;
        Action<float> set;

        // from() reads the start value when the tween first runs and gives the setter for a progress.
        internal Tweener(object target, float duration, Func<Action<float>> from)
        {
            this.target = target;
            this.duration = duration;
            this.from = from;
        }

        internal override void Apply(float p) => (set ??= from())(p);
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();

        public Sequence Append(Tween t) => Insert(duration, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            t.nested = true;
            DOTween.tweens.Remove(t);
            t.start = atPosition;
            items.Add(t);
            duration = Math.Max(duration, atPosition + t.duration);
            return this;
        }

        public Sequence PrependInterval(float interval)
        {
            foreach (var t in items) t.start += interval;
            duration += interval;
            return this;
        }

        internal override void Apply(float p)
        {
            // Nested tweens are only moved here, never completed, so their OnComplete callbacks
            // never run; DOTween fires the callbacks of tweens inside a sequence.
            foreach (var t in items)
                if (p * duration >= t.start) t.Goto(p * duration - t.start);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() => EngineHost.FrameStarted += Update;

        public static Sequence Sequence() => new Sequence();

        public static int CompleteAll(bool withCallbacks = false) => Each(t => true, t => t.Complete(withCallbacks));

        internal static int Each(Func<Tween, bool> match, Action<Tween> action)
        {
            var found = tweens.FindAll(t => !t.killed && !t.nested && match(t));
            found.ForEach(action);
            tweens.RemoveAll(t => t.killed);
            return found.Count;
        }

        // A tween whose target was destroyed is dropped, as DOTween's safe mode does.
        static void Update() => Each(t => true, t =>
        {
            if (t.target is UnityEngine.Object o && !o)
            {
                t.killed = true;
                return;
            }
            t.elapsed += Time.deltaTime;
            if (t.elapsed >= t.duration) t.Complete(true);
            else t.Goto(t.elapsed);
        });
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                var from = target.position;
                return p => target.position = Vector3.Lerp(from, endValue, p);
            });

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                var from = target.rotation;
                return p => target.rotation = Quaternion.Slerp(from, endValue, p);
            });

        // The shake itself is not shown; the scale is where it started when the shake ends.
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            new Tweener(target, duration, () => p => { });

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                var from = target.sizeDelta;
                return p => target.sizeDelta = Vector2.Lerp(from, endValue, p);
            });

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                var from = target.fillAmount;
                return p => target.fillAmount = Mathf.Lerp(from, endValue, p);
            });

        public static int DOKill(this Component target, bool complete = false) => DOTween.Each(t => t.target == (object)target, t => t.Kill(complete));
    }
}
