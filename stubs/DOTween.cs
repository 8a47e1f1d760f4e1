// Stand-in for DOTween (Demigiant), the tweening engine: tweens really run, moved once a frame by a behaviour
// of their own; the ease is recorded and the motion is linear.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, OutQuad, InBounce, OutBounce, InOutBounce, OutElastic }

    public class Tween
    {
        internal object target;
        internal float duration;
        internal float elapsed;
        internal bool started, completed, killed;
        internal Ease ease;
        internal int loops = 1;
        internal TweenCallback onComplete;

        internal void goTo(float t)
        {
            if (!started)
            {
                started = true;
                begin();
            }
            seek(t);
            if (t >= duration && !completed)
            {
                completed = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        internal virtual void begin() { }
        internal virtual void seek(float t) { }
        internal virtual void rewind() { }
    }

    public class Tweener : Tween
    {
        internal Func<Vector3> getter;
        internal Action<Vector3> setter;
        internal Func<Vector3, float, Vector3> valueAt;
        private Vector3 from;

        internal override void begin() { from = getter(); }
        internal override void seek(float t) { setter(valueAt(from, duration <= 0 ? 1 : Math.Min(t / duration, 1))); }
        internal override void rewind()
        {
            if (started)
            {
                setter(from);
            }
        }
    }

    public class Sequence : Tween
    {
        private List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.driver().tweens.Remove(t);
            children.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.duration);
            return this;
        }

        public Sequence Join(Tween t)
        {
            return Insert(children.Count > 0 ? children[children.Count - 1].Key : 0, t);
        }

        internal override void seek(float t)
        {
            foreach (KeyValuePair<float, Tween> child in children.Where(c => t >= c.Key && !c.Value.completed).ToList())
            {
                child.Value.goTo(t - child.Key);
            }
        }
    }

    public static class DOTween
    {
        private static DOTweenComponent component;

        public static void Init(bool recycleAllByDefault)
        {
            // The argument is ignored here; DOTween uses it to choose whether tweens are recycled.
            driver();
        }

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            driver().tweens.Add(s);
            return s;
        }

        internal static DOTweenComponent driver()
        {
            if (component == null || component.destroyed)
            {
                component = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
            return component;
        }

        internal static Tweener to(object target, Func<Vector3> getter, Action<Vector3> setter, float duration, Func<Vector3, float, Vector3> valueAt)
        {
            Tweener t = new Tweener { target = target, getter = getter, setter = setter, duration = duration, valueAt = valueAt };
            driver().tweens.Add(t);
            return t;
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        internal List<Tween> tweens = new List<Tween>();

        void Update()
        {
            foreach (Tween t in tweens.ToList().Where(t => !t.killed))
            {
                t.elapsed += Time.deltaTime;
                t.goTo(t.elapsed);
            }
            tweens.RemoveAll(t => t.completed || t.killed);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            // The count is stored but never read, so every tween here plays once; in DOTween it
            // repeats that many times, and forever with -1.
            t.loops = loops;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        private static readonly System.Random shake = new System.Random();

        private static float lerp(float a, float b, float p) { return a + (b - a) * p; }
        private static Vector3 lerp(Vector3 a, Vector3 b, float p) { return a + (b - a) * p; }

        private static Tweener scale(Transform t, float duration, Func<Vector3, float, Vector3> valueAt)
        {
            return DOTween.to(t, () => t.localScale, v => t.localScale = v, duration, valueAt);
        }

        private static Tweener move(Transform t, float duration, Func<Vector3, float, Vector3> valueAt)
        {
            return DOTween.to(t, () => t.position, v => t.position = v, duration, valueAt);
        }

        private static Tweener localMove(Transform t, float duration, Func<Vector3, float, Vector3> valueAt)
        {
            return DOTween.to(t, () => t.localPosition, v => t.localPosition = v, duration, valueAt);
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return scale(t, duration, (from, p) => lerp(from, endValue, p));
        }

        public static Tweener DOScaleX(this Transform t, float endValue, float duration)
        {
            return scale(t, duration, (from, p) => new Vector3(lerp(from.x, endValue, p), t.localScale.y, t.localScale.z));
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return scale(t, duration, (from, p) => new Vector3(t.localScale.x, lerp(from.y, endValue, p), t.localScale.z));
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping)
        {
            return move(t, duration, (from, p) => lerp(from, endValue, p));
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
        {
            return move(t, duration, (from, p) => new Vector3(t.position.x, lerp(from.y, endValue, p), t.position.z));
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping)
        {
            return localMove(t, duration, (from, p) => lerp(from, endValue, p));
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping)
        {
            return localMove(t, duration, (from, p) => new Vector3(lerp(from.x, endValue, p), t.localPosition.y, t.localPosition.z));
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping)
        {
            return localMove(t, duration, (from, p) => new Vector3(t.localPosition.x, lerp(from.y, endValue, p), t.localPosition.z));
        }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato, float randomness, bool snapping)
        {
            // Vibrato, randomness and snapping are ignored here; each frame draws a fresh random
            // offset of up to strength in x and y, shrinking linearly and ending at the start
            // position.
            return move(t, duration, (from, p) => p >= 1 ? from : from + new Vector3((float)shake.NextDouble() * 2 - 1, (float)shake.NextDouble() * 2 - 1) * strength * (1 - p));
        }

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping)
        {
            return DOTween.to(t, () => t.sizeDelta, v => t.sizeDelta = v, duration, (from, p) => lerp(from, endValue, p));
        }

        public static void DORewind(this Transform t, bool includeDelay)
        {
            foreach (Tween tween in DOTween.driver().tweens.Where(w => w.target == t))
            {
                tween.rewind();
                // Rewound tweens are also killed and then dropped, and includeDelay is ignored;
                // DOTween rewinds and pauses them, so they can play again.
                tween.killed = true;
            }
        }
    }
}
