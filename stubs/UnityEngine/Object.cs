// Stands in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): objects, components, activation and the script messages, with a
// destroyed Object comparing equal to null as in the engine. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Models Unity's object model so scripts can run outside the engine: destruction, activation
    /// changes, component registration and script messages are handed on to EngineHost, while each
    /// GameObject keeps its components in a list, with the Transform added first, and follows the
    /// parent and child links of its Transform when searching a hierarchy.
    /// </summary>
    public class Object
    {
        static int s_NextInstanceID;

        internal bool m_Destroyed;
        internal bool m_DestroyQueued;
        readonly int m_InstanceID = ++s_NextInstanceID;
        string m_Name = string.Empty;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value ?? string.Empty; }
        }

        public int GetInstanceID() => m_InstanceID;

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (ReferenceEquals(this, other)) return true;
            return other == null && m_Destroyed;
        }

        public override int GetHashCode() => m_InstanceID;

        /// <summary>
        /// This prints the short type name, as "Player (GameObject)", where Unity prints the
        /// namespace-qualified one, as "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        // ---- creation and destruction ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineHost.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
        }

        public static T Instantiate<T>(T original) where T : Object =>
            (T)Cloner.Instantiate(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Cloner.Instantiate(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Instantiate(original, parent, true, position, rotation);

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in EngineHost.EnumerateSceneObjects(type, includeInactive))
                return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in EngineHost.EnumerateSceneObjects(typeof(T), includeInactive))
                list.Add((T)o);
            return list.ToArray();
        }

        internal virtual void OnDestroyedByEngine() { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefab;
        internal SceneManagement.SceneData m_Scene;
        int m_Layer;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (EngineHost.s_CreatingPrefab)
                m_IsPrefab = true;
            else
                MoveToScene(SceneManagement.SceneManager.SceneForNewObjects());
            foreach (var t in components)
            {
                if (t == typeof(Transform) || t == typeof(RectTransform)) continue;
                AddComponent(t);
            }
        }

        /// <summary>Only for the engine's clone path: no transform, no scene.</summary>
        internal GameObject(bool bare) { }

        public GameObject gameObject => this;

        public Transform transform => m_Transform;

        public int layer
        {
            get { return m_Layer; }
            // Any int is stored here, whereas Unity accepts only layers 0 to 31 and reports an
            // error for any other value.
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_IsPrefab) return false;
                if (!m_ActiveSelf) return false;
                var p = m_Transform.m_Parent;
                return p == null || p.m_GameObject.activeInHierarchy;
            }
        }

        public bool isStatic { get; set; }

        internal void MoveToScene(SceneManagement.SceneData data)
        {
            m_Scene?.roots.Remove(this);
            m_Scene = data;
            data?.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            EngineHost.ChangeActivation(this, () => m_ActiveSelf = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform existing) return existing;
                var rt = new RectTransform();
                rt.m_GameObject = this;
                rt.CopyTransformFrom(m_Transform);
                m_Components[0] = rt;
                m_Transform = rt;
                return rt;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineHost.RegisterComponent(c);
            if (activeInHierarchy && !EngineHost.DeferringActivation)
                EngineHost.ActivateComponent(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !m_IsPrefabTree()) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                var found = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        // A prefab is never active in a hierarchy; its own tree is searched by activeSelf.
        bool m_IsPrefabTree()
        {
            var t = m_Transform;
            while (t != null)
            {
                if (!t.m_GameObject.m_ActiveSelf) return false;
                if (t.m_GameObject.m_IsPrefab) return true;
                t = t.m_Parent;
            }
            return false;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results, true);
        }

        void CollectInChildren<T>(bool includeInactive, List<T> results, bool top)
        {
            if (!includeInactive && (top ? !(activeInHierarchy || m_IsPrefabTree()) : !m_ActiveSelf)) return;
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) results.Add(t);
            foreach (var child in m_Transform.m_Children)
                child.m_GameObject.CollectInChildren(includeInactive, results, false);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            var t = m_Transform;
            while (t != null)
            {
                var go = t.m_GameObject;
                if (includeInactive || go.activeInHierarchy || go.m_IsPrefabTree())
                {
                    var c = go.GetComponent<T>();
                    if (c != null) return c;
                }
                t = t.m_Parent;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        // Loop state, kept here so the loop needs no lookups.
        internal bool m_Awake;
        internal bool m_Started;
        internal Action m_Update;
        internal Action m_FixedUpdate;
        internal Action m_LateUpdate;

        /// <summary>Engine components hear of their own life here (scripts get the messages by name).</summary>
        internal virtual void OnRegistered() { }
        internal virtual void OnEngineAwake() { }

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        /// <summary>Engine components copy their own state here when cloned; scripts go through the field copier.</summary>
        internal virtual void CopyEngineStateFrom(Component source, Func<Object, Object> remap) { }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_OnEnableSent;

        internal virtual void OnEngineEnable(bool enabled) { }

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null) return;
                if (m_GameObject.activeInHierarchy && EngineHost.IsAwake(this) && !EngineHost.DeferringActivation)
                {
                    if (value) EngineHost.SendEnable(this);
                    else EngineHost.SendDisable(this);
                }
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // New instances are named after their type here, while Unity leaves the name of a
            // newly created ScriptableObject empty.
            so.name = type.Name;
            EngineHost.SendMessage(so, "Awake", null, false);
            EngineHost.SendMessage(so, "OnEnable", null, false);
            return so;
        }
    }
}
