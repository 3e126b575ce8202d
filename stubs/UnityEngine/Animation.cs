// Stands in for the Unity engine's Animator (with RuntimeAnimatorController and AnimatorStateInfo):
// it keeps the parameters set on it (bools, floats, integers and triggers, which stay set until
// reset, as no state machine consumes them) and the state last played, whose time runs with the
// clock at the animator's speed. Nothing is animated. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal int m_NameHash;
        internal int m_TagHash;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;

        public bool IsName(string name) => Animator.StringToHash(name) == m_NameHash;
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_TagHash;
        public int shortNameHash => m_NameHash;
        public int fullPathHash => m_NameHash;
        public int tagHash => m_TagHash;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public bool loop => false;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }

        // The values set at run time belong to this instance: a copy starts from nothing, as a
        // freshly loaded controller does.
        [NonSerialized] Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] HashSet<int> m_Triggers = new HashSet<int>();
        [NonSerialized] float[] m_LayerWeights = { 1f };
        [NonSerialized] int m_State;
        [NonSerialized] float m_StateStart;
        [NonSerialized] float m_StateOffset;

        /// <summary>The number a parameter or state name is known by (FNV-1a of its characters).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? string.Empty)
                {
                    h ^= c;
                    h *= 16777619;
                }
                return (int)h;
            }
        }

        public bool isInitialized => isActiveAndEnabled;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public int layerCount => m_LayerWeights.Length;

        // ---- parameters ----

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));

        /// <summary>A bool's value, or whether a trigger of that name is set.</summary>
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool b) ? b : m_Triggers.Contains(id);

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Floats[id] = value;

        /// <summary>Moves the float toward the value, reaching most of the way in dampTime.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            if (dampTime <= 0f)
            {
                m_Floats[id] = value;
                return;
            }
            float current = GetFloat(id);
            m_Floats[id] = current + (value - current) * Mathf.Clamp01(deltaTime / (dampTime + deltaTime));
        }

        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float f) ? f : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out int i) ? i : 0;

        // ---- states ----

        float Clock => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_State = stateNameHash;
            m_StateStart = Clock;
            m_StateOffset = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) =>
            Play(stateName, layer, normalizedTimeOffset);

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) =>
            Play(stateHashName, layer, normalizedTimeOffset);

        /// <summary>The state last played; its time runs one unit per second at speed 1.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo
            {
                m_NameHash = m_State,
                m_NormalizedTime = m_StateOffset + (Clock - m_StateStart) * speed,
                m_Length = 1f,
                m_Speed = speed,
            };
        }

        public bool IsInTransition(int layerIndex) => false;

        public float GetLayerWeight(int layerIndex) => m_LayerWeights[layerIndex];

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex >= m_LayerWeights.Length) Array.Resize(ref m_LayerWeights, layerIndex + 1);
            m_LayerWeights[layerIndex] = weight;
        }

        /// <summary>Advances the current state's time by deltaTime (at the animator's speed).</summary>
        public void Update(float deltaTime) => m_StateOffset += deltaTime * speed;

        /// <summary>Starts over: parameters cleared and the default state.</summary>
        public void Rebind()
        {
            m_Bools.Clear();
            m_Floats.Clear();
            m_Ints.Clear();
            m_Triggers.Clear();
            m_State = 0;
            m_StateStart = Clock;
            m_StateOffset = 0f;
        }
    }
}
