// Stands in for DOTween's tween types: Tween (timing, delay, loops, ease, callbacks), Tweener
// (a value driven from its start to its end value) and Sequence (intervals on its own timeline).
// Written for this project.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        const float Epsilon = 0.00001f;

        public float timeScale = 1f;
        public object id;
        public object target;
        public bool isRelative;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;

        internal float m_Delay;
        internal float m_Duration;
        internal int m_Loops = 1;
        internal LoopType m_LoopType = LoopType.Restart;
        internal Ease m_Ease;
        internal AnimationCurve m_EaseCurve;
        internal float m_Overshoot = 1.70158f;
        internal UpdateType m_UpdateType = UpdateType.Normal;
        internal bool m_IndependentUpdate;
        internal bool m_AutoKill = DOTween.defaultAutoKill;

        internal bool m_Active = true;
        internal bool m_Playing = true;
        internal bool m_Started;
        internal bool m_Complete;
        internal float m_ElapsedDelay;
        internal float m_Position;
        internal int m_CompletedLoops;

        internal Tween(Ease ease)
        {
            m_Ease = ease;
            TweenManager.Add(this);
        }

        /// <summary>Length of one loop.</summary>
        internal virtual float LoopDuration => m_Duration;

        internal float FullDuration => m_Loops < 0 ? float.PositiveInfinity : LoopDuration * m_Loops;

        /// <summary>Called once, when the tween first moves: captures start values.</summary>
        internal virtual void Startup() { }

        /// <summary>Puts the target where the tween is at this point (0..1, before easing) of the given loop.</summary>
        internal abstract void ApplyAt(float ratio, int loopIndex, bool internalCallbacks);

        internal float EasedRatio(float ratio) =>
            EaseFunctions.Evaluate(m_Ease, m_EaseCurve, ratio, LoopDuration, m_Overshoot, 0f);

        internal bool TargetDestroyed() => target is UnityEngine.Object o && o == null;

        /// <summary>Moves the tween on by dt seconds, the delay first.</summary>
        internal void Advance(float dt)
        {
            if (m_ElapsedDelay < m_Delay)
            {
                m_ElapsedDelay += dt;
                if (m_ElapsedDelay < m_Delay) return;
                dt = m_ElapsedDelay - m_Delay;
                m_ElapsedDelay = m_Delay;
            }
            Goto(m_Position + dt, true, true);
        }

        /// <summary>After a frame step of a top-level tween: a completed tween is killed or stops.</summary>
        internal void AfterStep()
        {
            if (!m_Active || !m_Complete) return;
            if (m_AutoKill) DoKill(false);
            else m_Playing = false;
        }

        /// <summary>Goes to a position (seconds past the delay, loops included) and fires the callbacks crossed.</summary>
        internal void Goto(float to, bool callbacks, bool internalCallbacks)
        {
            if (!m_Active) return;
            if (!m_Started)
            {
                m_Started = true;
                Startup();
            }

            float d = LoopDuration;
            float full = FullDuration;
            if (to < 0f) to = 0f;
            bool complete = m_Loops >= 0 && to >= full - Epsilon;
            int loopsDone, applyLoop;
            float ratio;
            if (complete)
            {
                to = full;
                loopsDone = m_Loops;
                applyLoop = Math.Max(0, m_Loops - 1);
                ratio = 1f;
            }
            else if (d <= 0f)
            {
                loopsDone = applyLoop = 0;
                ratio = 1f;
            }
            else
            {
                loopsDone = (int)Math.Floor(to / d);
                applyLoop = loopsDone;
                ratio = (to - loopsDone * d) / d;
            }

            int previousLoops = m_CompletedLoops;
            bool wasComplete = m_Complete;
            m_Position = to;
            m_CompletedLoops = loopsDone;
            m_Complete = complete;

            if (m_LoopType == LoopType.Yoyo && (applyLoop & 1) == 1) ratio = 1f - ratio;
            ApplyAt(ratio, applyLoop, internalCallbacks);
            if (!callbacks || !m_Active) return;

            TweenManager.Invoke(onUpdate);
            for (int i = previousLoops; i < loopsDone && i < previousLoops + 1000 && m_Active; i++)
                TweenManager.Invoke(onStepComplete);
            if (complete && !wasComplete && m_Active) TweenManager.Invoke(onComplete);
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!m_Active || m_Loops < 0) return;
            m_ElapsedDelay = m_Delay;
            Goto(FullDuration, true, withCallbacks);
            AfterStep();
        }

        /// <summary>Kills the tween (completing it first if asked).</summary>
        internal void DoKill(bool complete)
        {
            if (!m_Active) return;
            if (complete) DoComplete(true);
            if (!m_Active) return;
            KillSilently();
        }

        internal virtual void KillSilently()
        {
            m_Active = false;
            m_Playing = false;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(float duration) : base(DOTween.defaultEaseType)
        {
            m_Duration = Math.Max(0f, duration);
        }

        /// <summary>Makes the tween run from the given value to the current one (From()).</summary>
        internal abstract void SetFrom(bool isRelative, bool setImmediately);
    }

    /// <summary>Drives a value from its start (read when the tween starts) to its end value.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> m_Getter;
        readonly DOSetter<T> m_Setter;
        readonly Func<T, T, float, T> m_Lerp;
        readonly Func<T, T, T> m_Add;
        T m_Start;
        T m_End;
        bool m_FromSet;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add) : base(duration)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_End = endValue;
            m_Lerp = lerp;
            m_Add = add;
        }

        internal override void Startup()
        {
            if (m_FromSet) return;
            m_Start = m_Getter();
            if (isRelative) m_End = m_Add(m_Start, m_End);
        }

        internal override void SetFrom(bool relative, bool setImmediately)
        {
            if (m_Started || m_FromSet) return;
            T current = m_Getter();
            m_Start = relative ? m_Add(current, m_End) : m_End;
            m_End = current;
            m_FromSet = true;
            if (setImmediately) Set(m_Start);
        }

        internal override void ApplyAt(float ratio, int loopIndex, bool internalCallbacks)
        {
            int increments = m_LoopType == LoopType.Incremental ? loopIndex : 0;
            Set(m_Lerp(m_Start, m_End, EasedRatio(ratio) + increments));
        }

        void Set(T value)
        {
            try
            {
                m_Setter(value);
            }
            catch (Exception e)
            {
                // As the library's safe mode does, a tween whose target broke is killed.
                KillSilently();
                EngineHost.ReportException(e);
            }
        }
    }

    /// <summary>Punches a vector: it swings towards the punch and back, dying down to the start value.</summary>
    internal sealed class PunchTweener : Tweener
    {
        readonly DOGetter<Vector3> m_Getter;
        readonly DOSetter<Vector3> m_Setter;
        readonly Vector3 m_Punch;
        readonly int m_Vibrato;
        readonly float m_Elasticity;
        Vector3 m_Start;

        internal PunchTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration,
            int vibrato, float elasticity) : base(duration)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_Punch = punch;
            m_Vibrato = Math.Max(1, vibrato);
            m_Elasticity = Mathf.Clamp01(elasticity);
        }

        internal override void Startup() => m_Start = m_Getter();

        internal override void SetFrom(bool isRelative, bool setImmediately) { }

        internal override void ApplyAt(float ratio, int loopIndex, bool internalCallbacks)
        {
            float e = EasedRatio(ratio);
            Vector3 value = m_Start;
            if (e < 1f)
            {
                // vibrato half-swings, the amplitude falling linearly to nothing; the swings back
                // past the start are scaled by the elasticity.
                float swing = Mathf.Sin(e * m_Vibrato * Mathf.PI);
                if (swing < 0f) swing *= m_Elasticity;
                value = m_Start + m_Punch * (swing * (1f - e));
            }
            try
            {
                m_Setter(value);
            }
            catch (Exception ex)
            {
                KillSilently();
                EngineHost.ReportException(ex);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        internal Sequence() : base(Ease.Linear) { }

        internal Sequence AddInterval(float interval)
        {
            if (!m_Started) m_Duration += Math.Max(0f, interval);
            return this;
        }

        internal override void ApplyAt(float ratio, int loopIndex, bool internalCallbacks) { }
    }
}
