// Stand-in for DOTween (DG.Tweening): sequences and the fade/move/scale shortcuts, run by the frame loop (package not rebuilt; see README).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal float m_Duration, m_Elapsed;
        internal bool m_Done, m_Owned;

        // Advances by dt; returns the time left over once finished, or -1 while running (or stopped).
        internal abstract float Advance(float dt);

        internal float Finish()
        {
            m_Done = true;
            if (onComplete != null)
                Player.Safe(() => onComplete());
            return Math.Max(0, m_Elapsed - m_Duration);
        }
    }

    // Eases OutQuad (DOTween's default) from the value at its start; stops if its target is destroyed.
    public class Tweener : Tween
    {
        private readonly UnityEngine.Object m_Target;
        private readonly Func<Action<float>> m_Begin;
        private Action<float> m_Set;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            m_Target = target;
            m_Duration = duration;
            m_Begin = begin;
        }

        internal override float Advance(float dt)
        {
            if (m_Target == null)
            {
                m_Done = true;
                return -1;
            }
            m_Set = m_Set ?? m_Begin();
            m_Elapsed += dt;
            float t = m_Duration <= 0 ? 1 : Math.Min(1, m_Elapsed / m_Duration);
            m_Set(1 - (1 - t) * (1 - t));
            return t < 1 ? -1 : Finish();
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> m_Items = new List<Tween>();
        private int m_Index;

        internal override float Advance(float dt)
        {
            while (m_Index < m_Items.Count)
            {
                Tween item = m_Items[m_Index];
                float left = item.Advance(dt);
                if (left < 0 && !item.m_Done)
                    return -1;
                m_Index++;
                dt = Math.Max(0, left);
            }
            m_Elapsed = m_Duration = 0;
            return Finish() + dt;
        }
    }

    internal sealed class Interval : Tween
    {
        internal Interval(float duration) => m_Duration = duration;

        internal override float Advance(float dt)
        {
            m_Elapsed += dt;
            return m_Elapsed < m_Duration ? -1 : Finish();
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> s_Active = new List<Tween>();

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T tween) where T : Tween
        {
            s_Active.Add(tween);
            return tween;
        }

        internal static void Step(float dt)
        {
            foreach (Tween t in s_Active.ToArray())
                if (!t.m_Owned && !t.m_Done)
                    t.Advance(dt);
            s_Active.RemoveAll(t => t.m_Owned || t.m_Done);
        }

        internal static void Clear() => s_Active.Clear();
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // The appended tween then plays only inside the sequence, after what was appended before.
        public static Sequence Append(this Sequence s, Tween t)
        {
            t.m_Owned = true;
            s.m_Items.Add(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.m_Items.Add(new Interval(interval));
            return s;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return e =>
                {
                    Color c = target.color;
                    c.a = from + (endValue - from) * e;
                    target.color = c;
                };
            }));

        /// <summary>
        /// The snapping argument is ignored in this stub, so Y always moves through fractional
        /// values, unlike DOTween, which rounds each tweened value to a whole number when snapping
        /// is true.
        /// </summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.position.y;
                return e =>
                {
                    Vector3 p = target.position;
                    p.y = from + (endValue - from) * e;
                    target.position = p;
                };
            }));

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale, to = new Vector3(endValue, endValue, endValue);
                return e => target.localScale = from + (to - from) * e;
            }));
    }
}
