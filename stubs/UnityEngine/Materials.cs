// Stands in for the Unity engine's materials and shaders (Material, MaterialPropertyBlock, Shader,
// RenderSettings): they keep the colours, values and keywords set on them, and the shader globals
// in one static table; nothing is drawn. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Named shader values (floats, vectors and colours) as a material keeps them.</summary>
    [Serializable]
    internal sealed class ShaderProperties
    {
        internal const int KindFloat = 0;
        internal const int KindVector = 1;

        [Serializable]
        internal struct Entry
        {
            public int id;
            public int kind;
            public Vector4 vector;
        }

        // A list rather than a dictionary, so that cloning a material or renderer copies it.
        public List<Entry> entries = new List<Entry>();

        int IndexOf(int id, int kind)
        {
            for (int i = 0; i < entries.Count; i++)
                if (entries[i].id == id && entries[i].kind == kind) return i;
            return -1;
        }

        internal bool TryGet(int id, int kind, out Entry entry)
        {
            int i = IndexOf(id, kind);
            entry = i >= 0 ? entries[i] : default;
            return i >= 0;
        }

        internal void Set(int id, int kind, Vector4 vector)
        {
            var e = new Entry { id = id, kind = kind, vector = vector };
            int i = IndexOf(id, kind);
            if (i >= 0) entries[i] = e;
            else entries.Add(e);
        }

        internal void SetFloat(int id, float value) => Set(id, KindFloat, new Vector4(value, 0f, 0f, 0f));
        internal Vector4 GetVector(int id) => TryGet(id, KindVector, out var e) ? e.vector : default;
        internal void SetVector(int id, Vector4 value) => Set(id, KindVector, value);

        internal void CopyFrom(ShaderProperties other)
        {
            entries.Clear();
            if (other != null) entries.AddRange(other.entries);
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_PropertyIDs = new Dictionary<string, int>();
        static readonly List<string> s_PropertyNames = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly List<string> s_GlobalKeywords = new List<string>();
        static readonly ShaderProperties s_Globals = new ShaderProperties();

        static Shader()
        {
            EngineHost.s_ResetHooks.Add(() =>
            {
                s_Shaders.Clear();
                s_GlobalKeywords.Clear();
                s_Globals.entries.Clear();
            });
        }

        Shader() { }

        /// <summary>The shader of that name (one object per name; any name is found).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // A name that is missing, or whose shader was destroyed, gets a new Shader of that
            // name. So Find never gives null for a non-null name here, unlike Unity, which returns
            // null when no shader of that name is available.
            if (!s_Shaders.TryGetValue(name, out var shader) || IsNull(shader))
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable number for a property name (kept across resets, as scripts cache them).</summary>
        public static int PropertyToID(string name)
        {
            name = name ?? string.Empty;
            lock (s_PropertyIDs)
            {
                if (!s_PropertyIDs.TryGetValue(name, out int id))
                {
                    s_PropertyNames.Add(name);
                    id = s_PropertyNames.Count;
                    s_PropertyIDs[name] = id;
                }
                return id;
            }
        }

        internal static string PropertyName(int nameID)
        {
            lock (s_PropertyIDs)
                return nameID >= 1 && nameID <= s_PropertyNames.Count ? s_PropertyNames[nameID - 1] : "#" + nameID;
        }

        public static void EnableKeyword(string keyword)
        {
            if (!s_GlobalKeywords.Contains(keyword)) s_GlobalKeywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword) => s_GlobalKeywords.Remove(keyword);

        public static bool IsKeywordEnabled(string keyword) => s_GlobalKeywords.Contains(keyword);

        public static void SetGlobalColor(string name, Color value) => SetGlobalColor(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => s_Globals.SetVector(nameID, value);
        public static Color GetGlobalColor(string name) => GetGlobalColor(PropertyToID(name));
        public static Color GetGlobalColor(int nameID) => s_Globals.GetVector(nameID);
    }

    public class Material : Object
    {
        static readonly int s_ColorID = Shader.PropertyToID("_Color");
        static readonly int s_MainTexID = Shader.PropertyToID("_MainTex");
        static readonly int s_MainTexSTID = Shader.PropertyToID("_MainTex_ST");

        Shader m_Shader;
        ShaderProperties m_Properties = new ShaderProperties();
        List<string> m_Keywords = new List<string>();
        int m_RenderQueue = -1;

        // For the engine's copier (Object.Instantiate of a material).
        Material() { }

        /// <summary>A material for the shader; like most shaders, its main colour starts white.</summary>
        public Material(Shader shader)
        {
            m_Shader = shader;
            m_Properties.SetVector(s_ColorID, Color.white);
        }

        public Material(Material source)
        {
            if (IsNull(source)) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyState(source);
        }

        void CopyState(Material source)
        {
            m_Shader = source.m_Shader;
            m_Properties.CopyFrom(source.m_Properties);
            m_Keywords = new List<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
        }

        public Color color
        {
            get { return GetColor(s_ColorID); }
            set { SetColor(s_ColorID, value); }
        }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.SetVector(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Properties.GetVector(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.SetFloat(nameID, value);

        // A texture's scale and offset live in the "<name>_ST" vector (scale in xy, offset in zw).
        int STid(int nameID) => nameID == s_MainTexID ? s_MainTexSTID : Shader.PropertyToID(Shader.PropertyName(nameID) + "_ST");

        Vector4 GetST(int nameID)
        {
            return m_Properties.TryGet(STid(nameID), ShaderProperties.KindVector, out var e) ? e.vector : new Vector4(1f, 1f, 0f, 0f);
        }

        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            var st = GetST(nameID);
            m_Properties.SetVector(STid(nameID), new Vector4(st.x, st.y, value.x, value.y));
        }
    }

    /// <summary>Per-renderer values that override the material's (as SetPropertyBlock hands them over).</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties m_Properties = new ShaderProperties();

        public void SetColor(string name, Color value) => m_Properties.SetVector(Shader.PropertyToID(name), value);

        public void SetVector(string name, Vector4 value) => m_Properties.SetVector(Shader.PropertyToID(name), value);
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    /// <summary>The scene's lighting and fog settings, kept in one static table.</summary>
    public sealed class RenderSettings : Object
    {
        static RenderSettings()
        {
            Restore();
            EngineHost.s_ResetHooks.Add(Restore);
        }

        RenderSettings() { }

        static void Restore()
        {
            ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientIntensity = 1f;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogMode = FogMode.ExponentialSquared;
            fogDensity = 0.01f;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            skybox = null;
            sun = null;
        }

        public static Color ambientLight { get; set; }

        public static float ambientIntensity { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}
