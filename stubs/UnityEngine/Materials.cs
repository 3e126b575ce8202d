// Stands in for the Unity engine's materials and shaders (Material, MaterialPropertyBlock, Shader,
// RenderSettings): they keep the colours, values, textures and keywords set on them, and the
// shader globals in one static table; nothing is drawn. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Named shader values (floats, vectors and colours, textures) as a material keeps them.</summary>
    [Serializable]
    internal sealed class ShaderProperties
    {
        internal const int KindFloat = 0;
        internal const int KindVector = 1;
        internal const int KindTexture = 2;

        [Serializable]
        internal struct Entry
        {
            public int id;
            public int kind;
            public Vector4 vector;
            public Texture texture;
        }

        // A list rather than a dictionary, so that cloning a material or renderer copies it.
        public List<Entry> entries = new List<Entry>();

        int IndexOf(int id, int kind)
        {
            for (int i = 0; i < entries.Count; i++)
                if (entries[i].id == id && entries[i].kind == kind) return i;
            return -1;
        }

        internal bool Has(int id)
        {
            foreach (var e in entries)
                if (e.id == id) return true;
            return false;
        }

        internal bool TryGet(int id, int kind, out Entry entry)
        {
            int i = IndexOf(id, kind);
            entry = i >= 0 ? entries[i] : default;
            return i >= 0;
        }

        internal void Set(int id, int kind, Vector4 vector, Texture texture)
        {
            var e = new Entry { id = id, kind = kind, vector = vector, texture = texture };
            int i = IndexOf(id, kind);
            if (i >= 0) entries[i] = e;
            else entries.Add(e);
        }

        internal float GetFloat(int id) => TryGet(id, KindFloat, out var e) ? e.vector.x : 0f;
        internal void SetFloat(int id, float value) => Set(id, KindFloat, new Vector4(value, 0f, 0f, 0f), null);
        internal Vector4 GetVector(int id) => TryGet(id, KindVector, out var e) ? e.vector : default;
        internal void SetVector(int id, Vector4 value) => Set(id, KindVector, value, null);
        internal Texture GetTexture(int id) => TryGet(id, KindTexture, out var e) ? e.texture : null;
        internal void SetTexture(int id, Texture value) => Set(id, KindTexture, default, value);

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

        public int renderQueue => 2000;
        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;

        /// <summary>The shader of that name (one object per name; any name is found).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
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

        public static void SetGlobalVector(string name, Vector4 value) => s_Globals.SetVector(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals.SetVector(nameID, value);
        public static Vector4 GetGlobalVector(string name) => s_Globals.GetVector(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => s_Globals.GetVector(nameID);

        public static void SetGlobalFloat(string name, float value) => s_Globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => s_Globals.SetFloat(nameID, value);
        public static float GetGlobalFloat(string name) => s_Globals.GetFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => s_Globals.GetFloat(nameID);

        public static void SetGlobalInt(string name, int value) => SetGlobalFloat(name, value);
        public static int GetGlobalInt(string name) => (int)GetGlobalFloat(name);

        public static void SetGlobalTexture(string name, Texture value) => s_Globals.SetTexture(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals.SetTexture(nameID, value);
        public static Texture GetGlobalTexture(string name) => s_Globals.GetTexture(PropertyToID(name));
        public static Texture GetGlobalTexture(int nameID) => s_Globals.GetTexture(nameID);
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

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public Color color
        {
            get { return GetColor(s_ColorID); }
            set { SetColor(s_ColorID, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(s_MainTexID); }
            set { SetTexture(s_MainTexID, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(s_MainTexID); }
            set { SetTextureOffset(s_MainTexID, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(s_MainTexID); }
            set { SetTextureScale(s_MainTexID, value); }
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : m_Shader != null ? m_Shader.renderQueue : 2000; }
            set { m_RenderQueue = value; }
        }

        public bool enableInstancing { get; set; }

        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set { m_Keywords = new List<string>(value ?? new string[0]); }
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Properties.Has(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.SetVector(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Properties.GetVector(nameID);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.SetVector(nameID, value);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Properties.GetVector(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.SetFloat(nameID, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Properties.GetFloat(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Properties.SetTexture(nameID, value);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Properties.GetTexture(nameID);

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

        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));

        public Vector2 GetTextureOffset(int nameID)
        {
            var st = GetST(nameID);
            return new Vector2(st.z, st.w);
        }

        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);

        public void SetTextureScale(int nameID, Vector2 value)
        {
            var st = GetST(nameID);
            m_Properties.SetVector(STid(nameID), new Vector4(value.x, value.y, st.z, st.w));
        }

        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));

        public Vector2 GetTextureScale(int nameID)
        {
            var st = GetST(nameID);
            return new Vector2(st.x, st.y);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (IsNull(mat)) return;
            m_Properties.CopyFrom(mat.m_Properties);
            m_Keywords = new List<string>(mat.m_Keywords);
        }
    }

    /// <summary>Per-renderer values that override the material's (as SetPropertyBlock hands them over).</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties m_Properties = new ShaderProperties();

        public bool isEmpty => m_Properties.entries.Count == 0;

        public void Clear() => m_Properties.entries.Clear();

        public bool HasProperty(string name) => m_Properties.Has(Shader.PropertyToID(name));

        public void SetColor(string name, Color value) => m_Properties.SetVector(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.SetVector(nameID, value);
        public Color GetColor(string name) => m_Properties.GetVector(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Properties.GetVector(nameID);

        public void SetVector(string name, Vector4 value) => m_Properties.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Properties.SetVector(nameID, value);
        public Vector4 GetVector(string name) => m_Properties.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Properties.GetVector(nameID);

        public void SetFloat(string name, float value) => m_Properties.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.SetFloat(nameID, value);
        public float GetFloat(string name) => m_Properties.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Properties.GetFloat(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);

        public void SetTexture(string name, Texture value) => m_Properties.SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Properties.SetTexture(nameID, value);
        public Texture GetTexture(string name) => m_Properties.GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Properties.GetTexture(nameID);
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

        public static Color ambientSkyColor
        {
            get { return ambientLight; }
            set { ambientLight = value; }
        }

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
