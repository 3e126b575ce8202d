// Stands in for the Unity engine's Instantiate: copies a GameObject with its children and
// components (or a ScriptableObject), copying the fields the engine would serialize and pointing
// references that lead inside the original at the copy. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies in two passes. CloneTree first builds the whole new tree and records each
    /// original-to-copy pair in a map that compares by reference. Field values are copied only
    /// after that, so a field that points anywhere inside the original finds its copy already in
    /// the map, while a reference to something outside keeps pointing at the original. FieldsOf
    /// chooses which fields count and caches them per type, and IsSerializableType and CopyValue
    /// decide what is copied deeply. After the root is placed, each copied component is registered
    /// and the tree is activated unless activation is being deferred.
    /// </summary>
    internal static class Cloner
    {
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (srcRoot == null)
            {
                var copy = (Object)CopyValue(original, map, 0, true, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneTree(srcRoot, map, pairs);
            foreach (var p in pairs)
            {
                if (p.Key is Transform) continue;
                CopyFields(p.Key, p.Value, map);
            }
            Func<Object, Object> remap = o => o != null && map.TryGetValue(o, out var m) ? m : o;
            foreach (var p in pairs)
                p.Value.CopyEngineStateFrom(p.Key, remap);

            root.name = srcRoot.name + "(Clone)";
            var rt = root.m_Transform;
            Vector3 srcWorldPos = srcRoot.m_Transform.position;
            Quaternion srcWorldRot = srcRoot.m_Transform.rotation;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (worldPositionStays && !position.HasValue)
                {
                    rt.position = srcWorldPos;
                    rt.rotation = srcWorldRot;
                }
            }
            else
            {
                if (EngineHost.s_CreatingPrefab) root.m_IsPrefab = true;
                else root.MoveToScene(SceneManagement.SceneManager.SceneForNewObjects());
                rt.m_LocalPosition = srcWorldPos;
                rt.m_LocalRotation = srcWorldRot;
                rt.m_LocalScale = srcRoot.m_Transform.lossyScale;
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }

            foreach (var p in pairs)
                EngineHost.RegisterComponent(p.Value);
            if (!EngineHost.DeferringActivation)
                EngineHost.ActivateTree(root);

            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(true);
            dst.name = src.name;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.isStatic = src.isStatic;
            map[src] = dst;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component nc;
                if (c is Transform t)
                {
                    var nt = t is RectTransform ? new RectTransform() : new Transform();
                    nt.m_LocalPosition = t.m_LocalPosition;
                    nt.m_LocalRotation = t.m_LocalRotation;
                    nt.m_LocalScale = t.m_LocalScale;
                    dst.m_Transform = nt;
                    nc = nt;
                }
                else
                {
                    nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                }
                nc.m_GameObject = dst;
                dst.m_Components.Add(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                var cc = CloneTree(child.m_GameObject, map, pairs);
                cc.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return dst;
        }

        static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        internal static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))
                        break;
                    bool engine = IsEngineType(t);
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.IsLiteral || f.IsNotSerialized) continue;
                        if (engine)
                        {
                            list.Add(f);
                            continue;
                        }
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !f.IsDefined(typeof(SerializeReference), true)) continue;
                        if (!IsSerializableType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                var arr = list.ToArray();
                s_Fields[type] = arr;
                return arr;
            }
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray)
            {
                var e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (IsList(t))
            {
                var e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || IsEngineType(t) && t.IsValueType;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in FieldsOf(src.GetType()))
            {
                bool engine = IsEngineType(f.DeclaringType);
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth, engine, false));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool engineField, bool forceCopy)
        {
            if (value == null) return null;
            if (value is Object o && !forceCopy)
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (depth > 10) return engineField ? value : null;
            if (t.IsArray)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(CopyValue(src.GetValue(i), map, depth + 1, engineField, false), i);
                return arr;
            }
            if (IsList(t))
            {
                var src = (IList)value;
                var list = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var item in src) list.Add(CopyValue(item, map, depth + 1, engineField, false));
                return list;
            }
            bool copyDeep = forceCopy || t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
            if (!copyDeep) return value;
            object dst;
            if (t.IsValueType) dst = RuntimeHelpers.GetUninitializedObject(t);
            else
            {
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                dst = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
            }
            if (t.IsValueType && !HasReferenceFields(t))
            {
                return value;
            }
            CopyFields(value, dst, map, depth + 1);
            return dst;
        }

        static readonly Dictionary<Type, bool> s_HasRefs = new Dictionary<Type, bool>();

        static bool HasReferenceFields(Type t)
        {
            lock (s_HasRefs)
            {
                if (s_HasRefs.TryGetValue(t, out var r)) return r;
                s_HasRefs[t] = false;
                bool any = false;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var ft = f.FieldType;
                    if (ft.IsPrimitive || ft.IsEnum) continue;
                    if (ft.IsValueType && !HasReferenceFields(ft)) continue;
                    any = true;
                    break;
                }
                s_HasRefs[t] = any;
                return any;
            }
        }
    }
}
