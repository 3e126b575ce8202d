// Stands in for the Unity engine's particle systems (ParticleSystem with its main, emission and shape
// modules, MinMaxCurve, MinMaxGradient, Gradient, ParticleSystemRenderer): a system keeps its
// settings, plays, emits and counts particles that live for their start lifetime, and stops by
// itself after its duration when it does not loop; it advances with the frame loop. Nothing is
// drawn. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour keys and alpha keys over 0..1, evaluated by blending (or stepping) between them.</summary>
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Unity's Gradient offers colorKeys, alphaKeys and SetKeys to change these arrays. This
        /// stub has none of them, so every gradient keeps these two opaque white keys, and Evaluate
        /// gives opaque white at any time in either mode.
        /// </summary>
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                c = m_ColorKeys[n - 1].color;
                if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
                else
                {
                    for (int i = 0; i < n - 1; i++)
                    {
                        var a = m_ColorKeys[i];
                        var b = m_ColorKeys[i + 1];
                        if (time > b.time) continue;
                        c = mode == GradientMode.Fixed ? b.color
                            : Color.LerpUnclamped(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                        break;
                    }
                }
            }
            float alpha = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                alpha = m_AlphaKeys[n - 1].alpha;
                if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
                else
                {
                    for (int i = 0; i < n - 1; i++)
                    {
                        var a = m_AlphaKeys[i];
                        var b = m_AlphaKeys[i + 1];
                        if (time > b.time) continue;
                        alpha = mode == GradientMode.Fixed ? b.alpha
                            : a.alpha + (b.alpha - a.alpha) * (b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                        break;
                    }
                }
            }
            c.a = alpha;
            return c;
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        // Particle renderers come with the engine's default particle material.
        internal override void OnRegistered()
        {
            if (!HasMaterials) sharedMaterial = new Material(Shader.Find("Particles/Standard Unlit")) { name = "Default-ParticleSystem" };
        }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // ---------------------------------------------------------------- curves and gradients

        [Serializable]
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_CurveMultiplier;
            AnimationCurve m_CurveMin;
            AnimationCurve m_CurveMax;
            float m_ConstantMin;
            float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_CurveMultiplier = 0f;
                m_CurveMin = null;
                m_CurveMax = null;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant:
                        return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants:
                        return m_ConstantMin + (m_ConstantMax - m_ConstantMin) * lerpFactor;
                    case ParticleSystemCurveMode.Curve:
                        return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_CurveMultiplier;
                    default:
                        float lo = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f;
                        float hi = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return (lo + (hi - lo) * lerpFactor) * m_CurveMultiplier;
                }
            }

            // The module's "...Multiplier" properties: the constant itself in constant mode (the
            // engine keeps them in one place), the top constant in two-constants mode (the lower
            // one keeps its ratio), the curve multiplier otherwise.
            internal float multiplier
            {
                get
                {
                    return m_Mode == ParticleSystemCurveMode.Constant || m_Mode == ParticleSystemCurveMode.TwoConstants
                        ? m_ConstantMax : m_CurveMultiplier;
                }
                set
                {
                    if (m_Mode == ParticleSystemCurveMode.Constant) m_ConstantMax = value;
                    else if (m_Mode == ParticleSystemCurveMode.TwoConstants)
                    {
                        m_ConstantMin = m_ConstantMax != 0f ? m_ConstantMin * (value / m_ConstantMax) : value;
                        m_ConstantMax = value;
                    }
                    else m_CurveMultiplier = value;
                }
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Gradient m_GradientMin;
            Gradient m_GradientMax;
            Color m_ColorMin;
            Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_GradientMin = null;
                m_GradientMax = null;
                m_ColorMin = Color.black;
                m_ColorMax = color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color:
                        return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors:
                        return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient:
                    case ParticleSystemGradientMode.RandomColor:
                        return m_GradientMax != null ? m_GradientMax.Evaluate(m_Mode == ParticleSystemGradientMode.RandomColor ? lerpFactor : time) : Color.white;
                    default:
                        Color lo = m_GradientMin != null ? m_GradientMin.Evaluate(time) : Color.white;
                        Color hi = m_GradientMax != null ? m_GradientMax.Evaluate(time) : Color.white;
                        return Color.Lerp(lo, hi, lerpFactor);
                }
            }
        }

        // ---------------------------------------------------------------- modules (views of the system)

        public struct MainModule
        {
            internal readonly ParticleSystem m_ParticleSystem;
            internal MainModule(ParticleSystem ps) { m_ParticleSystem = ps; }
            ParticleSystem ps => m_ParticleSystem;

            public float duration { get { return ps.m_Duration; } set { ps.m_Duration = Math.Max(0.05f, value); } }
            public bool loop { get { return ps.m_Loop; } set { ps.m_Loop = value; } }
            public MinMaxCurve startDelay { get { return ps.m_StartDelay; } set { ps.m_StartDelay = value; } }
            public MinMaxCurve startLifetime { get { return ps.m_StartLifetime; } set { ps.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return ps.m_StartSpeed; } set { ps.m_StartSpeed = value; } }
            public float startSpeedMultiplier { get { return ps.m_StartSpeed.multiplier; } set { ps.m_StartSpeed.multiplier = value; } }
            public MinMaxCurve startSize { get { return ps.m_StartSize; } set { ps.m_StartSize = value; } }
            public float startSizeMultiplier { get { return ps.m_StartSize.multiplier; } set { ps.m_StartSize.multiplier = value; } }
            public MinMaxCurve startRotation { get { return ps.m_StartRotation; } set { ps.m_StartRotation = value; } }
            public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
            public bool playOnAwake { get { return ps.m_PlayOnAwake; } set { ps.m_PlayOnAwake = value; } }
        }

        /// <summary>
        /// Empty in this stub, so scripts cannot reach m_EmissionEnabled or m_RateOverTime:
        /// emission stays on at ten particles a second. Unity's EmissionModule lets scripts set
        /// enabled, rateOverTime and bursts.
        /// </summary>
        public struct EmissionModule
        {
        }

        public struct ShapeModule
        {
            internal readonly ParticleSystem m_ParticleSystem;
            internal ShapeModule(ParticleSystem ps) { m_ParticleSystem = ps; }
            ParticleSystem ps => m_ParticleSystem;

            public float angle { get { return ps.m_ShapeAngle; } set { ps.m_ShapeAngle = value; } }
        }

        // ---------------------------------------------------------------- settings (copied with the object)

        float m_Duration = 5f;
        bool m_Loop = true;
        MinMaxCurve m_StartDelay = 0f;
        MinMaxCurve m_StartLifetime = 5f;
        MinMaxCurve m_StartSpeed = 5f;
        MinMaxCurve m_StartSize = 1f;
        MinMaxCurve m_StartRotation = 0f;
        MinMaxGradient m_StartColor = Color.white;
        float m_SimulationSpeed = 1f;
        bool m_PlayOnAwake = true;
        int m_MaxParticles = 1000;

        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;

        float m_ShapeAngle = 25f;

        // ---------------------------------------------------------------- run-time state (not copied)

        /// <summary>One live particle: what it was emitted with and how long it has left.</summary>
        struct Particle
        {
            /// <summary>
            /// Particles here have no position, velocity or rotation. So startSpeed, startRotation
            /// and the shape angle are stored but never used, unlike Unity, where they set how each
            /// particle moves.
            /// </summary>
            public float remainingLifetime;
            public float startLifetime;
            public Color startColor;
            public float startSize;
        }

        [NonSerialized] bool m_Playing;
        [NonSerialized] bool m_Emitting;
        [NonSerialized] bool m_Paused;
        [NonSerialized] float m_Elapsed;
        [NonSerialized] float m_Delay;
        [NonSerialized] float m_EmitCarry;
        [NonSerialized] bool m_WasActive;
        [NonSerialized] bool m_Commanded;
        [NonSerialized] List<Particle> m_Particles = new List<Particle>();

        static readonly List<ParticleSystem> s_Live = new List<ParticleSystem>();
        /// <summary>
        /// The seed is fixed and is restored on reset, so every run draws the same random values.
        /// Unity by default gives each system its own random seed (useAutoRandomSeed), so its runs
        /// differ.
        /// </summary>
        static System.Random s_Random = new System.Random(7);

        static ParticleSystem()
        {
            EngineHost.s_UpdateHooks.Add(AdvanceAll);
            EngineHost.s_ResetHooks.Add(() =>
            {
                s_Live.Clear();
                s_Random = new System.Random(7);
            });
        }

        internal override void OnRegistered()
        {
            if (!s_Live.Contains(this)) s_Live.Add(this);
        }

        internal override void OnEngineAwake()
        {
            // Plays on awake unless a script already told it what to do (Play / Stop / Pause / Simulate).
            m_WasActive = true;
            if (m_PlayOnAwake && !m_Commanded) PlayThis();
        }

        internal override void OnDestroyedByEngine() => s_Live.Remove(this);

        // Each frame: systems switched off stop and clear; systems switched back on play again
        // when they play on awake; the others advance by the frame's time.
        static void AdvanceAll()
        {
            foreach (var ps in s_Live.ToArray())
            {
                if (ps.m_Destroyed || ps.gameObject == null) continue;
                bool active = ps.gameObject.activeInHierarchy;
                if (!active)
                {
                    if (ps.m_WasActive) ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                    ps.m_WasActive = false;
                    continue;
                }
                if (!ps.m_WasActive)
                {
                    ps.m_WasActive = true;
                    if (EngineHost.IsAwake(ps) && ps.m_PlayOnAwake) ps.Play(false);
                }
                ps.Advance(Time.deltaTime * ps.m_SimulationSpeed);
            }
        }

        void Advance(float dt)
        {
            if (m_Paused || dt <= 0f) return;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i);
                else m_Particles[i] = p;
            }
            if (!m_Playing) return;

            float before = m_Elapsed;
            m_Elapsed += dt;
            if (m_Emitting)
            {
                // Emission runs from the start delay for one duration (for ever when looping).
                float from = Math.Max(before, m_Delay);
                float to = m_Loop ? m_Elapsed : Math.Min(m_Elapsed, m_Delay + m_Duration);
                if (to > from && m_EmissionEnabled)
                {
                    float rate = m_RateOverTime.Evaluate(NormalizedTime(to), (float)s_Random.NextDouble());
                    m_EmitCarry += rate * (to - from);
                    int n = (int)m_EmitCarry;
                    if (n > 0)
                    {
                        m_EmitCarry -= n;
                        EmitParticles(n);
                    }
                }
                if (!m_Loop && m_Elapsed >= m_Delay + m_Duration) m_Emitting = false;
            }
            if (!m_Emitting && m_Particles.Count == 0) Finish();
        }

        float NormalizedTime(float elapsed) => m_Duration > 0f ? Mathf.Clamp01(PlaybackTime(elapsed) / m_Duration) : 0f;

        float PlaybackTime(float elapsed)
        {
            float t = Math.Max(0f, elapsed - m_Delay);
            if (m_Loop) return m_Duration > 0f ? t % m_Duration : 0f;
            return Math.Min(t, m_Duration);
        }

        void Finish()
        {
            m_Playing = false;
            m_Emitting = false;
            m_Elapsed = 0f;
        }

        void EmitParticles(int count)
        {
            float normalized = NormalizedTime(m_Elapsed);
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
            {
                float r = (float)s_Random.NextDouble();
                var p = new Particle
                {
                    startLifetime = m_StartLifetime.Evaluate(normalized, r),
                    startColor = m_StartColor.Evaluate(normalized, r),
                    startSize = m_StartSize.Evaluate(normalized, r),
                };
                p.remainingLifetime = p.startLifetime;
                if (p.remainingLifetime > 0f) m_Particles.Add(p);
            }
        }

        IEnumerable<ParticleSystem> WithChildren(bool withChildren)
        {
            if (!withChildren || gameObject == null)
            {
                yield return this;
                yield break;
            }
            foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                yield return ps;
        }

        // ---------------------------------------------------------------- API

        public MainModule main => new MainModule(this);
        public EmissionModule emission => default;
        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => m_Playing && !m_Paused;

        /// <summary>Playback position in seconds (within the current loop).</summary>
        public float time
        {
            get { return m_Playing || m_Paused ? PlaybackTime(m_Elapsed) : 0f; }
            set { m_Elapsed = m_Delay + Math.Max(0f, value); }
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in WithChildren(withChildren)) ps.PlayThis();
        }

        void PlayThis()
        {
            m_Commanded = true;
            m_Paused = false;
            if (!m_Playing)
            {
                m_Playing = true;
                m_Elapsed = 0f;
                m_EmitCarry = 0f;
                m_Delay = m_StartDelay.Evaluate(0f, (float)s_Random.NextDouble());
            }
            else if (!m_Emitting)
            {
                m_Elapsed = 0f;
            }
            m_Emitting = true;
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in WithChildren(withChildren))
            {
                ps.m_Commanded = true;
                ps.m_Emitting = false;
                ps.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles.Clear();
                if (ps.m_Particles.Count == 0)
                {
                    ps.m_Playing = false;
                    ps.m_Elapsed = 0f;
                }
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            foreach (var ps in WithChildren(withChildren)) ps.m_Particles.Clear();
        }

        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in WithChildren(withChildren))
                if (ps.m_Particles.Count > 0 || ps.m_Playing && ps.m_Emitting) return true;
            return false;
        }

        /// <summary>Emits particles now with the start settings (playing or not).</summary>
        public void Emit(int count) => EmitParticles(count);

        public void Simulate(float t) => Simulate(t, true, true, true);

        /// <summary>Fast-forwards by t seconds (from the start when restarting) and leaves the system paused.</summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in WithChildren(withChildren))
            {
                if (restart)
                {
                    ps.m_Particles.Clear();
                    ps.m_Playing = false;
                    ps.PlayThis();
                }
                else if (!ps.m_Playing) ps.PlayThis();
                ps.m_Paused = false;
                // fixedTimeStep is ignored here: every simulation steps in sixtieths of a second,
                // at most 100000 steps, so a t beyond about 1667 seconds is cut short. Unity, with
                // fixedTimeStep true, steps by Time.fixedDeltaTime.
                const float step = 1f / 60f;
                float left = Math.Max(0f, t);
                for (int i = 0; left > 0f && i < 100000; i++)
                {
                    float dt = Math.Min(step, left);
                    ps.Advance(dt);
                    left -= dt;
                }
                ps.m_Paused = true;
            }
        }
    }
}
