// Stands in for the Unity engine's JsonUtility over System.Text.Json: the fields the engine would
// serialize (public or [SerializeField]), nested [Serializable] classes, arrays and lists, enums as
// numbers. Written for this project.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                    WriteObject(writer, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            // Unlike Unity, which throws ArgumentException when asked to create a MonoBehaviour or
            // ScriptableObject from JSON, this stub builds an instance of any type it is given.
            if (string.IsNullOrEmpty(json)) return null;
            object target = New(type);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            using (var doc = JsonDocument.Parse(json))
                ReadInto(doc.RootElement, objectToOverwrite, 0);
        }

        static object New(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Cloner.FieldsOf(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            switch (value)
            {
                // A null field of a nested class is written as JSON null in this stub. Unity does
                // not keep null for such classes and writes an object of default values instead.
                case null:
                    if (type == typeof(string)) w.WriteStringValue(string.Empty);
                    else if (type.IsArray || Cloner.IsList(type)) { w.WriteStartArray(); w.WriteEndArray(); }
                    else w.WriteNullValue();
                    return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case int i: w.WriteNumberValue(i); return;
                case long l: w.WriteNumberValue(l); return;
                case uint ui: w.WriteNumberValue(ui); return;
                case ulong ul: w.WriteNumberValue(ul); return;
                case short sh: w.WriteNumberValue(sh); return;
                case ushort us: w.WriteNumberValue(us); return;
                case byte by: w.WriteNumberValue(by); return;
                case sbyte sb: w.WriteNumberValue(sb); return;
                case char c: w.WriteNumberValue(c); return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
            }
            if (value is IList list)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (var item in list) WriteValue(w, item, element, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (depth > 10) { w.WriteNullValue(); return; }
            WriteObject(w, value, depth);
        }

        static void ReadInto(JsonElement e, object target, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Cloner.FieldsOf(target.GetType()))
            {
                if (!e.TryGetProperty(f.Name, out var v)) continue;
                object current = f.GetValue(target);
                f.SetValue(target, Read(v, f.FieldType, current, depth + 1));
            }
        }

        static object Read(JsonElement v, Type type, object current, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type)) return current;
            if (type.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt64()) : current;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : current;
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? v.GetBoolean() : current;
            if (type.IsPrimitive)
                return v.ValueKind == JsonValueKind.Number ? Convert.ChangeType(v.GetDouble(), type) : current;
            if (type.IsArray || Cloner.IsList(type))
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new System.Collections.Generic.List<object>();
                foreach (var item in v.EnumerateArray()) items.Add(Read(item, element, element.IsValueType ? Activator.CreateInstance(element) : null, depth + 1));
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object || depth > 10) return current;
            object target = current ?? New(type);
            ReadInto(v, target, depth);
            return target;
        }
    }
}
