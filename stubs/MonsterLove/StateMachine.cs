// Stands in for MonsterLove StateMachine (MonsterLove.StateMachine): a state machine over an enum
// that calls its owner's methods by name: <State>_Enter and <State>_Exit (and <State>_Finally) when
// the state changes, and <State>_Update, <State>_FixedUpdate and <State>_LateUpdate every frame
// (after the owners' own Update / FixedUpdate / LateUpdate) while the owner is active and enabled.
// The methods may be private; an _Enter or _Exit that returns IEnumerator runs as a coroutine on
// the owner. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    public enum StateTransition
    {
        /// <summary>Stops a running enter/exit coroutine and changes at once.</summary>
        Overwrite,
        /// <summary>Same here: the change is made at once.</summary>
        Safe,
    }

    /// <summary>The machines alive, driven from the engine loop.</summary>
    static class StateMachineRunner
    {
        internal interface IDriven
        {
            bool IsDead { get; }
            bool OwnerActive { get; }
            void Tick(int phase);
        }

        static bool s_Hooked;
        static readonly List<IDriven> s_Machines = new List<IDriven>();

        internal static void Register(IDriven machine)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineHost.s_FixedStepHooks.Add(() => Run(1));
                EngineHost.s_UpdateHooks.Add(() => Run(0));
                EngineHost.s_LateUpdateHooks.Add(() => Run(2));
                EngineHost.s_ResetHooks.Add(() => s_Machines.Clear());
            }
            s_Machines.Add(machine);
        }

        static void Run(int phase)
        {
            s_Machines.RemoveAll(m => m.IsDead);
            foreach (var m in s_Machines.ToArray())
            {
                if (m.IsDead || !m.OwnerActive) continue;
                try { m.Tick(phase); }
                catch (Exception e) { EngineHost.ReportException(e); }
            }
        }
    }

    public class StateMachine<T> : StateMachineRunner.IDriven where T : struct, IConvertible, IComparable
    {
        sealed class StateMapping
        {
            public T state;
            public MethodInfo enter;
            public MethodInfo exit;
            public Action finallyAction;
            public Action update;
            public Action fixedUpdate;
            public Action lateUpdate;
        }

        /// <summary>Raised with the new state after each change.</summary>
        public event Action<T> Changed;

        readonly MonoBehaviour m_Component;
        readonly Dictionary<T, StateMapping> m_States = new Dictionary<T, StateMapping>();
        StateMapping m_Current;
        StateMapping m_Last;
        Coroutine m_EnterRoutine;
        Coroutine m_ExitRoutine;

        StateMachine(MonoBehaviour component)
        {
            if (!typeof(T).IsEnum) throw new ArgumentException("StateMachine: " + typeof(T).Name + " is not an enum");
            m_Component = component;
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (m_States.ContainsKey(value)) continue;
                string name = value.ToString();
                m_States[value] = new StateMapping
                {
                    state = value,
                    enter = FindMethod(component, name + "_Enter"),
                    exit = FindMethod(component, name + "_Exit"),
                    finallyAction = MakeAction(component, FindMethod(component, name + "_Finally")),
                    update = MakeAction(component, FindMethod(component, name + "_Update")),
                    fixedUpdate = MakeAction(component, FindMethod(component, name + "_FixedUpdate")),
                    lateUpdate = MakeAction(component, FindMethod(component, name + "_LateUpdate")),
                };
            }
        }

        /// <summary>Makes a machine that drives component's state methods; it has no state yet.</summary>
        public static StateMachine<T> Initialize(MonoBehaviour component)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            var machine = new StateMachine<T>(component);
            StateMachineRunner.Register(machine);
            return machine;
        }

        /// <summary>Makes a machine and changes to startState (calling its _Enter).</summary>
        public static StateMachine<T> Initialize(MonoBehaviour component, T startState)
        {
            var machine = Initialize(component);
            machine.ChangeState(startState);
            return machine;
        }

        static MethodInfo FindMethod(MonoBehaviour component, string name)
        {
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }

        static Action MakeAction(MonoBehaviour component, MethodInfo m)
        {
            if (m == null) return null;
            if (m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), component, m);
            return () => m.Invoke(component, null);
        }

        /// <summary>The current state (the enum's default before the first change).</summary>
        public T State => m_Current != null ? m_Current.state : default(T);

        /// <summary>The state before the current one (the enum's default if none).</summary>
        public T LastState => m_Last != null ? m_Last.state : default(T);

        public void ChangeState(T newState) => ChangeState(newState, StateTransition.Safe);

        /// <summary>Calls the old state's _Exit and _Finally, then the new state's _Enter. Changing to the current state does nothing.</summary>
        public void ChangeState(T newState, StateTransition transition)
        {
            if (!m_States.TryGetValue(newState, out var next))
                throw new ArgumentException("No state with the name " + newState + " can be found. Please make sure you are called the correct type the statemachine was initialized with");
            if (m_Current == next) return;

            StopRoutine(ref m_EnterRoutine);
            StopRoutine(ref m_ExitRoutine);
            if (m_Current != null)
            {
                m_ExitRoutine = Call(m_Current.exit);
                m_Current.finallyAction?.Invoke();
            }
            m_Last = m_Current;
            m_Current = next;
            Changed?.Invoke(next.state);
            m_EnterRoutine = Call(next.enter);
        }

        Coroutine Call(MethodInfo m)
        {
            if (m == null) return null;
            object result;
            try { result = m.Invoke(m_Component, null); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is IEnumerator routine && m_Component != null && m_Component.gameObject.activeInHierarchy)
                return m_Component.StartCoroutine(routine);
            return null;
        }

        void StopRoutine(ref Coroutine routine)
        {
            if (routine != null && m_Component != null) m_Component.StopCoroutine(routine);
            routine = null;
        }

        bool StateMachineRunner.IDriven.IsDead => m_Component == null;

        bool StateMachineRunner.IDriven.OwnerActive => m_Component != null && m_Component.isActiveAndEnabled;

        void StateMachineRunner.IDriven.Tick(int phase)
        {
            var s = m_Current;
            if (s == null) return;
            var a = phase == 0 ? s.update : phase == 1 ? s.fixedUpdate : s.lateUpdate;
            a?.Invoke();
        }
    }
}
