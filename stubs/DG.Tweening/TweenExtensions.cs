// Stands in for DOTween's tween extension methods: the settings chained on a new tween (SetEase,
// SetLoops, SetDelay, SetUpdate, SetRelative, From, the callbacks, the Sequence builders) and the
// controls (Kill, Complete, Pause, Play, Restart, Rewind and the queries). Written for this project.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        // Settings change how a tween runs; they are taken while the tween has not started yet.
        static bool CanSet(Tween t) => t != null && t.m_Active && !t.m_Started;

        public static T SetAutoKill<T>(this T t) where T : Tween => SetAutoKill(t, true);

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.m_Active) t.m_AutoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t != null && t.m_Active) t.id = objectId;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.m_Active) t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween => SetLoops(t, loops, t == null ? LoopType.Restart : t.m_LoopType);

        /// <summary>loops -1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!CanSet(t)) return t;
            if (loops < -1) loops = -1;
            else if (loops == 0) loops = 1;
            if (t.m_Parent != null && loops < 0) loops = 1;
            t.m_Loops = loops;
            t.m_LoopType = loopType;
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

        /// <summary>overshoot: how far Back eases go past the ends (1.70158 by default).</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            SetEase(t, ease);
            if (t != null && t.m_Active) t.m_Overshoot = overshoot;
            return t;
        }

        /// <summary>amplitude and period of the Elastic eases.</summary>
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            SetEase(t, ease);
            if (t != null && t.m_Active)
            {
                t.m_Overshoot = amplitude;
                t.m_Period = period;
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
            if (t.m_Parent == null) t.m_ElapsedDelay = 0f;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween => SetRelative(t, true);

        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (CanSet(t)) t.isRelative = isRelative;
            return t;
        }

        /// <summary>isIndependentUpdate: the tween runs on unscaled time, Time.timeScale does not touch it.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween =>
            SetUpdate(t, t == null ? UpdateType.Normal : t.m_UpdateType, isIndependentUpdate);

        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween => SetUpdate(t, updateType, false);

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

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_Active) t.m_OnStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_Active) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_Active) t.onComplete = action;
            return t;
        }

        // ---------------------------------------------------------------- sequences

        /// <summary>Adds the tween at the end of the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t) =>
            s == null || !s.m_Active ? s : s.AddTween(s.AppendPosition, t, true);

        /// <summary>Adds the tween at the start of the sequence, moving everything else on.</summary>
        public static Sequence Prepend(this Sequence s, Tween t) => s == null || !s.m_Active ? s : s.Prepend(t);

        /// <summary>Adds the tween at the same position as the last appended one.</summary>
        public static Sequence Join(this Sequence s, Tween t) =>
            s == null || !s.m_Active ? s : s.AddTween(s.LastAppendPosition, t, false);

        public static Sequence Insert(this Sequence s, float atPosition, Tween t) =>
            s == null || !s.m_Active ? s : s.AddTween(atPosition, t, false);

        public static Sequence AppendInterval(this Sequence s, float interval) =>
            s == null || !s.m_Active ? s : s.AddInterval(interval);

        public static Sequence PrependInterval(this Sequence s, float interval) =>
            s == null || !s.m_Active ? s : s.Shift(interval);

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) =>
            s == null || !s.m_Active ? s : s.AddCallback(s.AppendPosition, callback);

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback) =>
            s == null || !s.m_Active ? s : s.AddCallback(0f, callback);

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) =>
            s == null || !s.m_Active ? s : s.AddCallback(atPosition, callback);
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween; with complete it is first sent to its end (OnComplete fires).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.DoKill(complete);
        }

        /// <summary>Sends the tween to its end; OnComplete fires. Infinite loops can't be completed.</summary>
        public static void Complete(this Tween t) => Complete(t, false);

        /// <summary>withCallbacks: for sequences, also fire the callbacks inside them that are passed.</summary>
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t != null) t.DoComplete(withCallbacks);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t == null || !t.m_Active || t.m_Parent != null || !t.m_Playing) return t;
            t.m_Playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.m_Active || t.m_Parent != null || t.m_Playing || t.m_Complete) return t;
            t.m_Playing = true;
            return t;
        }

        /// <summary>Starts the tween over from the beginning and plays it.</summary>
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.m_Active || t.m_Parent != null) return;
            t.DoRewind(includeDelay);
            t.m_Playing = true;
        }

        /// <summary>Puts the tween back at its start and pauses it.</summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.m_Active || t.m_Parent != null) return;
            t.DoRewind(includeDelay);
            t.m_Playing = false;
        }

        public static bool IsActive(this Tween t) => t != null && t.m_Active;

        public static bool IsPlaying(this Tween t) => t != null && t.m_Active && t.m_Playing;

        public static bool IsComplete(this Tween t) => t != null && t.m_Active && t.m_Complete;

        /// <summary>Length without the delay; with loops, all of them (infinite loops: -1).</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.m_Active) return 0f;
            if (!includeLoops) return t.LoopDuration;
            return t.m_Loops < 0 ? -1f : t.LoopDuration * t.m_Loops;
        }

        /// <summary>Time played past the delay; without loops, within the current one.</summary>
        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.m_Active) return 0f;
            if (includeLoops || t.m_Complete) return includeLoops ? t.m_Position : t.LoopDuration;
            return t.m_Position - t.m_CompletedLoops * t.LoopDuration;
        }
    }
}
