// Stands in for the Unity engine's Animator: it keeps the parameters set on it (bools, floats,
// integers and triggers, which stay set until reset, as no state machine consumes them) and its
// update mode. Nothing is animated. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode { get; set; }

        // The values set at run time belong to this instance: a copy starts from nothing, as a
        // freshly loaded controller does.
        [NonSerialized] Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] HashSet<int> m_Triggers = new HashSet<int>();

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

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Ints[id] = value;
    }
}
