// Stands in for the Unity engine's UnityEngine.Events: UnityAction delegates and UnityEvent with
// listeners added at run time (Invoke calls them in order). Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

        internal List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Calls.Add(call);
        public void Invoke()
        {
            foreach (var d in Calls.ToArray()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Calls.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (var d in Calls.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
