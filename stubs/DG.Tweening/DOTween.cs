// Stands in for DOTween (the tweening library): the DOTween and DOVirtual entry points, the
// enums and callback delegates, and the manager that advances every live tween from EngineHost's
// frame loop (Normal in Update, Late in LateUpdate, Fixed in the fixed step) on scaled or
// unscaled time. Written for this project.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum UpdateType { Normal, Late, Fixed }

    public static class DOTween
    {
        /// <summary>Global time scale applied to every tween that runs on scaled time.</summary>
        public static float timeScale = 1f;

        /// <summary>Ease given to new tweeners (sequences start as Linear).</summary>
        public static Ease defaultEaseType = Ease.OutQuad;

        /// <summary>Whether new tweens are killed when they complete.</summary>
        public static bool defaultAutoKill = true;

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new ValueTweener<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            new ValueTweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped, (a, b) => a + b);
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after the delay (on unscaled time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence().AppendInterval(delay);
            s.m_IndependentUpdate = ignoreTimeScale;
            s.onStepComplete = callback;
            return s;
        }
    }

    /// <summary>Keeps the live top-level tweens and advances them from the frame loop.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();
        static bool s_Registered;

        internal static void Add(Tween t)
        {
            Ensure();
            s_Tweens.Add(t);
        }

        static void Ensure()
        {
            if (s_Registered) return;
            s_Registered = true;
            EngineHost.s_UpdateHooks.Add(() => Update(UpdateType.Normal));
            EngineHost.s_LateUpdateHooks.Add(() => Update(UpdateType.Late));
            EngineHost.s_FixedStepHooks.Add(() => Update(UpdateType.Fixed));
            EngineHost.s_ResetHooks.Add(Reset);
        }

        static void Reset()
        {
            foreach (var t in s_Tweens) t.KillSilently();
            s_Tweens.Clear();
            DOTween.timeScale = 1f;
            DOTween.defaultEaseType = Ease.OutQuad;
            DOTween.defaultAutoKill = true;
        }

        static void Update(UpdateType type)
        {
            // Time.deltaTime is the fixed step inside the fixed step, the frame's otherwise.
            float scaled = Time.deltaTime * DOTween.timeScale;
            float unscaled = type == UpdateType.Fixed ? Time.fixedUnscaledDeltaTime : Time.unscaledDeltaTime;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active || t.m_UpdateType != type) continue;
                if (t.TargetDestroyed())
                {
                    t.KillSilently();
                    continue;
                }
                if (!t.m_Playing) continue;
                float dt = (t.m_IndependentUpdate ? unscaled : scaled) * t.timeScale;
                t.Advance(dt);
                t.AfterStep();
            }
            s_Tweens.RemoveAll(t => !t.m_Active);
        }

        internal static bool Matches(Tween t, object targetOrId, bool alsoId)
        {
            if (targetOrId == null) return false;
            if (ReferenceEquals(t.target, targetOrId)) return true;
            return alsoId && t.id != null && t.id.Equals(targetOrId);
        }

        /// <summary>Same, matching the target only (the shortcut DOKill / DOComplete on an object).</summary>
        internal static int ForEachWithTarget(object target, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active || !Matches(t, target, false)) continue;
                action(t);
                n++;
            }
            return n;
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { EngineHost.ReportException(e); }
        }
    }
}
