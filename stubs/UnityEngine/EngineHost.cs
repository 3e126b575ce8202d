// Stands in for the Unity engine's player loop. It keeps every live component, sends the script
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), runs
// coroutines, destroys objects at the end of the frame, and advances the simulated clock.
// EngineHost is not an engine API: it is the small entry that the host (start/) and the tests call
// to run frames. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<Component> s_Live = new List<Component>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> s_TimedDestroy = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int s_DeferDepth;
        internal static bool s_CreatingPrefab;

        /// <summary>Length of one simulated frame in unscaled seconds (1/60 unless the host sets another).</summary>
        public static float FrameStep = 1f / 60f;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Counts the exceptions that scripts threw into the loop (they are logged and the loop goes on).</summary>
        public static int ExceptionCount { get; internal set; }

        // Other stand-ins hook into the loop through these (same assembly).
        internal static readonly List<Action> s_FixedStepHooks = new List<Action>();
        internal static readonly List<Action> s_UpdateHooks = new List<Action>();
        internal static readonly List<Action> s_LateUpdateHooks = new List<Action>();
        internal static readonly List<Action> s_ResetHooks = new List<Action>();

        internal static bool DeferringActivation => s_DeferDepth > 0;

        // ---------------------------------------------------------------- frames

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            float unscaled = FrameStep;
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = unscaled;
            Time.s_UnscaledTime += unscaled;
            // Unlike Unity, where realtimeSinceStartup follows the wall clock, it moves here by
            // exactly FrameStep per frame, the same as unscaled time, so real-time waits depend
            // only on the number of frames run.
            Time.s_RealtimeSinceStartup += unscaled;
            float scaled = Math.Min(unscaled, Time.maximumDeltaTime) * Time.timeScale;

            CallPendingStarts();

            // Fixed steps catch the fixed clock up with the scaled clock.
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + scaled + 1e-6f && Time.fixedDeltaTime > 0f)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                try
                {
                    ForEachLive(c => c.m_FixedUpdate);
                    foreach (var hook in s_FixedStepHooks.ToArray()) Guard(hook);
                    Coroutines.ResumeFixed();
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
                CallPendingStarts();
            }

            Time.s_Time += scaled;
            Time.s_DeltaTime = scaled;
            Time.s_TimeSinceLevelLoad += scaled;

            CallPendingStarts();
            ForEachLive(c => c.m_Update);
            Coroutines.ResumeUpdate();
            foreach (var hook in s_UpdateHooks.ToArray()) Guard(hook);
            ForEachLive(c => c.m_LateUpdate);
            foreach (var hook in s_LateUpdateHooks.ToArray()) Guard(hook);
            Coroutines.ResumeEndOfFrame();
            RunTimedDestroys();
            FlushDestroyQueue();
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 60 * 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (QuitRequested) return false;
                Step();
            }
            return condition();
        }

        /// <summary>Runs frames for the given number of simulated unscaled seconds.</summary>
        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / FrameStep));

        /// <summary>
        /// Tears everything down: every object, scene, coroutine and clock, and the state the other
        /// stand-ins keep, so that a test starts from nothing.
        /// </summary>
        public static void Reset()
        {
            foreach (var scene in SceneManagement.SceneManager.AllScenes())
                foreach (var go in scene.roots.ToArray())
                    MarkDestroyed(go);
            SceneManagement.SceneManager.ResetAll();
            s_Live.Clear();
            s_DestroyQueue.Clear();
            s_TimedDestroy.Clear();
            s_DeferDepth = 0;
            s_CreatingPrefab = false;
            Coroutines.Clear();
            Time.ResetClock();
            // A fixed seed, unlike Unity, which seeds Random differently on each run, so every
            // reset replays the same random sequence.
            Random.InitState(12345);
            QuitRequested = false;
            ExceptionCount = 0;
            foreach (var hook in s_ResetHooks.ToArray()) hook();
        }

        /// <summary>
        /// This teardown does not go through DestroyGameObject's SendDisable and OnDestroy calls,
        /// whereas Unity sends OnDisable and OnDestroy to scripts when it unloads a scene's
        /// objects.
        /// </summary>
        static void MarkDestroyed(GameObject go)
        {
            foreach (var t in go.m_Transform.m_Children.ToArray()) MarkDestroyed(t.m_GameObject);
            foreach (var c in go.m_Components)
            {
                c.m_Destroyed = true;
                c.OnDestroyedByEngine();
            }
            go.m_Destroyed = true;
        }

        /// <summary>
        /// Builds prefabs: GameObjects created inside the action are assets, not scene objects. They
        /// are never active in a hierarchy and get no messages; Instantiate makes live copies.
        /// </summary>
        public static T CreatePrefab<T>(Func<T> build)
        {
            bool was = s_CreatingPrefab;
            s_CreatingPrefab = true;
            try { return build(); }
            finally { s_CreatingPrefab = was; }
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { ReportException(e); }
        }

        internal static void ReportException(Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            ExceptionCount++;
            Debug.LogException(e);
        }

        static Component[] s_Snapshot = new Component[256];

        static void ForEachLive(Func<Component, Action> pick)
        {
            int n = s_Live.Count;
            if (s_Snapshot.Length < n) s_Snapshot = new Component[n * 2];
            s_Live.CopyTo(s_Snapshot);
            var snap = s_Snapshot;
            for (int i = 0; i < n; i++)
            {
                var c = snap[i];
                snap[i] = null;
                if (c.m_Destroyed || !c.m_Started) continue;
                var a = pick(c);
                if (a == null) continue;
                if (!((Behaviour)c).isActiveAndEnabled) continue;
                try { a(); }
                catch (Exception e) { ReportException(e); }
            }
        }

        static void CallPendingStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var c in s_Live.ToArray())
                {
                    if (c.m_Started || c.m_Destroyed || !c.m_Awake) continue;
                    if (!((Behaviour)c).isActiveAndEnabled) continue;
                    c.m_Started = true;
                    any = true;
                    var start = FindMethod(c.GetType(), "Start", 0);
                    if (start == null) continue;
                    try
                    {
                        var result = start.Invoke(c, null);
                        if (result is IEnumerator routine && c is MonoBehaviour mb)
                            mb.StartCoroutine(routine);
                    }
                    catch (Exception e) { ReportException(e); }
                }
            }
        }

        // ---------------------------------------------------------------- components and messages

        internal static void RegisterComponent(Component c)
        {
            c.OnRegistered();
            if (!(c is Behaviour)) return;
            var t = c.GetType();
            c.m_Update = MakeAction(c, FindMethod(t, "Update", 0));
            c.m_FixedUpdate = MakeAction(c, FindMethod(t, "FixedUpdate", 0));
            c.m_LateUpdate = MakeAction(c, FindMethod(t, "LateUpdate", 0));
            s_Live.Add(c);
        }

        static Action MakeAction(Component c, MethodInfo m)
        {
            if (m == null || m.ReturnType != typeof(void)) return null;
            return (Action)Delegate.CreateDelegate(typeof(Action), c, m);
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (s_Methods.TryGetValue(key, out var found)) return found;
            MethodInfo result = null;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length != parameterCount) continue;
                    result = m;
                    break;
                }
                if (result != null) break;
            }
            s_Methods[key] = result;
            return result;
        }

        internal static bool IsAwake(Component c) => c.m_Awake;

        /// <summary>Calls a script method by name on one object, as the engine's messages do.</summary>
        internal static bool SendMessage(object target, string methodName, object value, bool hasValue)
        {
            MethodInfo m = null;
            if (hasValue) m = FindMethod(target.GetType(), methodName, 1);
            object[] args = null;
            if (m != null) args = new[] { value };
            else m = FindMethod(target.GetType(), methodName, 0);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine(routine);
            }
            catch (Exception e) { ReportException(e); }
            return true;
        }

        /// <summary>Sends a physics message to every script on the object, enabled or not, as the engine does.</summary>
        public static void SendPhysicsMessage(GameObject go, string methodName, object value)
        {
            if (go == null) return;
            foreach (var c in go.m_Components.ToArray())
                if (!c.m_Destroyed && c is MonoBehaviour) SendMessage(c, methodName, value, true);
        }

        internal static void ActivateComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awake)
            {
                c.m_Awake = true;
                if (c is MonoBehaviour) SendMessage(c, "Awake", null, false);
                else c.OnEngineAwake();
            }
            if (c is Behaviour b && b.m_Enabled && !c.m_Destroyed && c.m_GameObject.activeInHierarchy)
                SendEnable(b);
        }

        internal static void SendEnable(Behaviour b)
        {
            if (b.m_OnEnableSent) return;
            b.m_OnEnableSent = true;
            if (b is MonoBehaviour) SendMessage(b, "OnEnable", null, false);
            else b.OnEngineEnable(true);
        }

        internal static void SendDisable(Behaviour b)
        {
            if (!b.m_OnEnableSent) return;
            b.m_OnEnableSent = false;
            if (b is MonoBehaviour) SendMessage(b, "OnDisable", null, false);
            else b.OnEngineEnable(false);
        }

        static void CollectSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var t in go.m_Transform.m_Children.ToArray())
                CollectSubtree(t.m_GameObject, into);
        }

        /// <summary>Applies a change that may switch objects on or off and sends the messages that follow.</summary>
        internal static void ChangeActivation(GameObject go, Action change)
        {
            var subtree = new List<GameObject>();
            CollectSubtree(go, subtree);
            var was = new bool[subtree.Count];
            for (int i = 0; i < subtree.Count; i++) was[i] = subtree[i].activeInHierarchy;
            change();
            if (DeferringActivation) return;
            for (int i = 0; i < subtree.Count; i++)
            {
                var g = subtree[i];
                if (g.m_Destroyed) continue;
                bool now = g.activeInHierarchy;
                if (!was[i] && now)
                {
                    foreach (var c in g.m_Components.ToArray())
                        if (g.activeInHierarchy) ActivateComponent(c);
                }
                else if (was[i] && !now)
                {
                    foreach (var c in g.m_Components.ToArray())
                    {
                        if (c is Behaviour b && !c.m_Destroyed) SendDisable(b);
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
            }
        }

        /// <summary>Sends Awake and OnEnable to whatever became live while activation was held back.</summary>
        internal static void BeginDeferActivation() => s_DeferDepth++;

        internal static void EndDeferActivation()
        {
            if (--s_DeferDepth > 0) return;
            foreach (var scene in SceneManagement.SceneManager.AllScenes())
                foreach (var root in scene.roots.ToArray())
                    ActivateTree(root);
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
                if (go.activeInHierarchy && (!c.m_Awake || (c is Behaviour b && b.m_Enabled && !b.m_OnEnableSent)))
                    ActivateComponent(c);
            foreach (var t in go.m_Transform.m_Children.ToArray())
                ActivateTree(t.m_GameObject);
        }

        // ---------------------------------------------------------------- finding

        internal static IEnumerable<GameObject> EnumerateGameObjects(bool includeInactive)
        {
            foreach (var scene in SceneManagement.SceneManager.AllScenes())
                foreach (var root in scene.roots.ToArray())
                    foreach (var go in Walk(root, includeInactive))
                        yield return go;
        }

        static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (go.m_Destroyed) yield break;
            if (!includeInactive && !go.activeInHierarchy) yield break;
            yield return go;
            foreach (var t in go.m_Transform.m_Children.ToArray())
                foreach (var g in Walk(t.m_GameObject, includeInactive))
                    yield return g;
        }

        internal static IEnumerable<Object> EnumerateSceneObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var go in EnumerateGameObjects(includeInactive)) yield return go;
                yield break;
            }
            foreach (var go in EnumerateGameObjects(includeInactive))
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
        }

        // ---------------------------------------------------------------- destruction

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                s_TimedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
                return;
            }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        static void RunTimedDestroys()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_TimedDestroy[i].Key > Time.time) continue;
                var o = s_TimedDestroy[i].Value;
                s_TimedDestroy.RemoveAt(i);
                QueueDestroy(o, 0f);
            }
        }

        static void FlushDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            // A Transform passed here destroys its whole GameObject, whereas Unity refuses to
            // destroy a Transform component and logs an error instead.
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform tr) DestroyGameObject(tr.m_GameObject);
            else if (obj is Component c) DestroyComponent(c, true);
            else
            {
                obj.m_Destroyed = true;
                if (obj is ScriptableObject) SendMessage(obj, "OnDestroy", null, false);
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var subtree = new List<GameObject>();
            CollectSubtree(go, subtree);
            if (go.activeInHierarchy)
            {
                foreach (var g in subtree)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is Behaviour b && !c.m_Destroyed) SendDisable(b);
            }
            foreach (var g in subtree)
                foreach (var c in g.m_Components.ToArray())
                    if (!(c is Transform)) DestroyComponent(c, false);
            var parent = go.m_Transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.m_Transform);
            go.MoveToScene(null);
            foreach (var g in subtree)
            {
                g.m_Transform.m_Destroyed = true;
                g.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool sendDisable)
        {
            if (c.m_Destroyed) return;
            if (sendDisable && c is Behaviour b) SendDisable(b);
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (c.m_Awake && c is MonoBehaviour) SendMessage(c, "OnDestroy", null, false);
            c.m_Destroyed = true;
            c.OnDestroyedByEngine();
            c.m_GameObject?.m_Components.Remove(c);
            s_Live.Remove(c);
        }
    }
}
