// Stands in for DOTween's tween extension methods: the settings chained on a new tween (SetTarget,
// SetEase, SetDelay, SetUpdate, From, OnComplete) and AppendInterval. Written for this project.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        // Settings change how a tween runs; they are taken while the tween has not started yet.
        static bool CanSet(Tween t) => t != null && t.m_Active && !t.m_Started;

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.m_Active) t.target = target;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.m_Active)
            {
                t.m_Ease = ease;
                t.m_EaseCurve = null;
            }
            return t;
        }

        /// <summary>Eases along the curve, read over its own time span.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t != null && t.m_Active) t.m_EaseCurve = animCurve;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!CanSet(t)) return t;
            t.m_Delay = Math.Max(0f, delay);
            t.m_ElapsedDelay = 0f;
            return t;
        }

        /// <summary>isIndependentUpdate: the tween runs on unscaled time, Time.timeScale does not touch it.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween =>
            SetUpdate(t, t == null ? UpdateType.Normal : t.m_UpdateType, isIndependentUpdate);

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween
        {
            if (t == null || !t.m_Active) return t;
            t.m_UpdateType = updateType;
            t.m_IndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>Runs the tween from the given value to the current one, which is set at once.</summary>
        public static T From<T>(this T t, bool isRelative = false) where T : Tweener => From(t, true, isRelative);

        public static T From<T>(this T t, bool setImmediately, bool isRelative) where T : Tweener
        {
            if (CanSet(t)) t.SetFrom(isRelative, setImmediately);
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_Active) t.onComplete = action;
            return t;
        }

        // ---------------------------------------------------------------- sequences

        public static Sequence AppendInterval(this Sequence s, float interval) =>
            s == null || !s.m_Active ? s : s.AddInterval(interval);
    }
}
