// Stands in for the Unity engine's renderers and meshes (Renderer, MeshRenderer, SpriteRenderer,
// LineRenderer, MeshFilter, Mesh): plain components that keep what is set on them. A renderer hands
// out its own copy of a shared material on first access of .material, as the engine does, and its
// bounds are the world box of its mesh or sprite (or of a unit box). Nothing is drawn. Written for
// this project.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        ShaderProperties m_PropertyBlock = new ShaderProperties();

        // The materials this renderer made (or was handed through .material / .materials): a clone
        // does not own them, so its first .material makes its own copy.
        [NonSerialized] List<Material> m_Owned = new List<Material>();

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        // ---- materials ----

        Material Owned(int index)
        {
            var m = m_Materials[index];
            if (IsNull(m)) return null;
            if (m_Owned.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            m_Materials[index] = copy;
            m_Owned.Add(copy);
            return copy;
        }

        void Own(Material m)
        {
            if (!IsNull(m) && !m_Owned.Contains(m)) m_Owned.Add(m);
        }

        /// <summary>This renderer's own material: a copy of the shared one, made on first access.</summary>
        public Material material
        {
            get { return m_Materials.Length == 0 ? null : Owned(0); }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                Own(value);
            }
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++) result[i] = Owned(i);
                return result;
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                foreach (var m in m_Materials) Own(m);
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length == 0 ? null : m_Materials[0]; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        internal bool HasMaterials => m_Materials.Length > 0;

        // ---- property blocks ----

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_PropertyBlock.CopyFrom(properties?.m_Properties);

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) throw new ArgumentNullException(nameof(dest));
            dest.m_Properties.CopyFrom(m_PropertyBlock);
        }

        // ---- bounds ----

        /// <summary>The box of what this renderer draws, in its own space.</summary>
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.one);

        /// <summary>The world axis-aligned box around localBounds under the transform.</summary>
        public virtual Bounds bounds => ToWorld(localBounds, transform);

        internal static Bounds ToWorld(Bounds local, Transform t)
        {
            if (t == null) return local;
            var m = t.localToWorldMatrix;
            Vector3 c = local.center, e = local.extents;
            var result = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    c.x + ((i & 1) == 0 ? -e.x : e.x),
                    c.y + ((i & 2) == 0 ? -e.y : e.y),
                    c.z + ((i & 4) == 0 ? -e.z : e.z));
                result.Encapsulate(m.MultiplyPoint3x4(corner));
            }
            return result;
        }

        internal static Bounds MeshBounds(Mesh mesh)
        {
            if (IsNull(mesh) || mesh.vertexCount == 0) return new Bounds(Vector3.zero, Vector3.one);
            return mesh.bounds;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds localBounds => MeshBounds(GetComponent<MeshFilter>()?.sharedMesh);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        // Sprites are drawn with the engine's default sprite material unless another is given.
        internal override void OnRegistered()
        {
            if (!HasMaterials) sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
        }

        public override Bounds localBounds
        {
            get
            {
                if (IsNull(sprite) || sprite.bounds.size == Vector3.zero) return new Bounds(Vector3.zero, Vector3.one);
                return sprite.bounds;
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2] { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        Bounds PointsBounds()
        {
            if (m_Positions.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (var p in m_Positions) b.Encapsulate(p);
            return b;
        }

        public override Bounds localBounds => PointsBounds();

        public override Bounds bounds => useWorldSpace ? PointsBounds() : ToWorld(PointsBounds(), transform);
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        // Whether m_Mesh is this filter's own (made by .mesh or handed to it): a clone's is not.
        [NonSerialized] bool m_Owned;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set
            {
                m_Mesh = value;
                m_Owned = false;
            }
        }

        /// <summary>This filter's own mesh: a copy of the shared one made on first access (a new one when there is none).</summary>
        public Mesh mesh
        {
            get
            {
                if (IsNull(m_Mesh))
                {
                    m_Mesh = new Mesh();
                    m_Owned = true;
                }
                else if (!m_Owned)
                {
                    m_Mesh = Mesh.CopyOf(m_Mesh);
                    m_Owned = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Owned = true;
            }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_UV = new Vector2[0];
        Vector2[] m_UV2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[][] m_SubMeshes = { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        internal static Mesh CopyOf(Mesh source)
        {
            var m = new Mesh { name = source.name + " Instance" };
            m.m_Vertices = (Vector3[])source.m_Vertices.Clone();
            m.m_Normals = (Vector3[])source.m_Normals.Clone();
            m.m_Tangents = (Vector4[])source.m_Tangents.Clone();
            m.m_UV = (Vector2[])source.m_UV.Clone();
            m.m_UV2 = (Vector2[])source.m_UV2.Clone();
            m.m_Colors = (Color[])source.m_Colors.Clone();
            m.m_SubMeshes = new int[source.m_SubMeshes.Length][];
            for (int i = 0; i < m.m_SubMeshes.Length; i++) m.m_SubMeshes[i] = (int[])source.m_SubMeshes[i].Clone();
            m.m_Bounds = source.m_Bounds;
            return m;
        }

        public int vertexCount => m_Vertices.Length;

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        // The arrays are handed out and taken in as copies, as the engine does.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Color32[] colors32
        {
            get
            {
                var result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++) result[i] = m_Colors[i];
                return result;
            }
            set
            {
                if (value == null) { m_Colors = new Color[0]; return; }
                m_Colors = new Color[value.Length];
                for (int i = 0; i < value.Length; i++) m_Colors[i] = value[i];
            }
        }

        /// <summary>All sub-meshes' triangles; setting it makes one sub-mesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                m_SubMeshes = new int[1][];
                m_SubMeshes[0] = new int[0];
                SetTriangles(value ?? new int[0], 0, true);
            }
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length)
                throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            foreach (int i in triangles)
                if (i < 0 || i >= m_Vertices.Length)
                    throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
            m_SubMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
    }
}
