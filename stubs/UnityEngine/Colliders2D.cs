// Stands in for the Unity engine's 2D colliders and 2D rigidbody (Collider2D, BoxCollider2D,
// CircleCollider2D, Rigidbody2D): each collider keeps its shape settings and gives its world shape
// from its transform (position, rotation about z, lossy scale) for the queries in Physics2D.cs; a
// Rigidbody2D owns the colliders on its object and children. There is no solver. Written for this
// project.
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal bool m_IsTrigger;
        internal Vector2 m_Offset;

        // Runtime state: the registry slot and the cached world shape with what it was built from.
        [NonSerialized] internal int m_RegistryIndex = -1;
        [NonSerialized] internal int m_ShapeVersion;
        [NonSerialized] internal Shape2D m_Shape;
        [NonSerialized] int m_BuiltVersion = -1;
        [NonSerialized] Transform[] m_ChainT;
        [NonSerialized] Vector3[] m_ChainP;
        [NonSerialized] Quaternion[] m_ChainR;
        [NonSerialized] Vector3[] m_ChainS;
        [NonSerialized] int m_ChainN;
        [NonSerialized] Rigidbody2D m_Body;
        [NonSerialized] int m_BodyStamp = -1;

        // Broad phase: the grid cells this collider is filed under, and the query stamp for dedup.
        [NonSerialized] internal bool m_InGrid;
        [NonSerialized] internal bool m_InBigList;
        [NonSerialized] internal int m_GX0, m_GY0, m_GX1, m_GY1;
        [NonSerialized] internal int m_QueryStamp;
        [NonSerialized] internal bool m_Pending;

        internal Collider2D() { }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Vector2 offset
        {
            get { return m_Offset; }
            set { m_Offset = value; ShapeChanged(); }
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent, if any.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                if (m_GameObject == null) return null;
                SyncedShape();
                return m_Body;
            }
        }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                if (m_GameObject == null) return default;
                var s = SyncedShape();
                if (s.IsEmpty) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds();
                b.SetMinMax(new Vector3(s.minX, s.minY, s.z), new Vector3(s.maxX, s.maxY, s.z));
                return b;
            }
        }

        /// <summary>Whether the world point lies inside this collider (its outline counts as inside).</summary>
        public bool OverlapPoint(Vector2 point)
        {
            if (m_GameObject == null) return false;
            return Geo2D.ContainsPoint(SyncedShape(), point);
        }

        /// <summary>The separation (or overlap) of the given collider from this one.</summary>
        public ColliderDistance2D Distance(Collider2D collider)
        {
            if (IsNull(this) || IsNull(collider) || ReferenceEquals(this, collider)) return new ColliderDistance2D();
            if (!isActiveAndEnabled || !collider.isActiveAndEnabled) return new ColliderDistance2D();
            return Geo2D.Distance(SyncedShape(), collider.SyncedShape());
        }

        // ---- the world shape ----

        /// <summary>Fills the shape from the collider's settings and its 2D pose.</summary>
        internal virtual void BuildShape(Shape2D s, in Pose2D pose)
        {
            s.BeginPoly(true);
            s.Finish();
        }

        /// <summary>Enabled and on an object active in the scene (prefabs never are).</summary>
        internal bool IsLiveForPhysics =>
            m_Enabled && !m_Destroyed && !(m_GameObject is null) && m_GameObject.activeInHierarchy;

        /// <summary>The world shape, rebuilt when the transform chain or the settings changed.</summary>
        internal Shape2D Refresh()
        {
            if (m_Shape == null) m_Shape = new Shape2D();
            bool chainSame = ChainUnchanged();
            if (!chainSame || m_BuiltVersion != m_ShapeVersion)
            {
                if (!chainSame) RecordChain();
                m_BuiltVersion = m_ShapeVersion;
                var t = transform;
                var pose = new Pose2D(t.position, t.rotation.eulerAngles.z, t.lossyScale);
                BuildShape(m_Shape, pose);
                m_Shape.z = t.position.z;
                if (!chainSame) m_BodyStamp = -1;
            }
            if (m_BodyStamp != PhysicsWorld2D.s_BodyStamp)
            {
                m_BodyStamp = PhysicsWorld2D.s_BodyStamp;
                m_Body = FindBody();
            }
            return m_Shape;
        }

        internal Rigidbody2D CachedBody => m_Body;

        /// <summary>
        /// The shape the physics world holds: as of the last sync (see Physics2D.autoSyncTransforms),
        /// or the current one when the collider was just enabled or changed.
        /// </summary>
        internal Shape2D SyncedShape()
        {
            PhysicsWorld2D.BeginQuery();
            if (m_Shape == null || m_Pending) return Refresh();
            return m_Shape;
        }

        /// <summary>A shape setting changed: the engine applies that at once.</summary>
        internal void ShapeChanged()
        {
            m_ShapeVersion++;
            PhysicsWorld2D.MarkPending(this);
        }

        internal override void OnEngineEnable(bool enabled)
        {
            if (enabled) PhysicsWorld2D.MarkPending(this);
        }

        Rigidbody2D FindBody()
        {
            for (var t = transform; !(t is null); t = t.m_Parent)
                foreach (var c in t.m_GameObject.m_Components)
                    if (!c.m_Destroyed && c is Rigidbody2D rb) return rb;
            return null;
        }

        bool ChainUnchanged()
        {
            var chainT = m_ChainT;
            if (chainT == null) return false;
            var chainP = m_ChainP;
            var chainR = m_ChainR;
            var chainS = m_ChainS;
            int n = m_ChainN;
            var t = m_GameObject.m_Transform;
            for (int i = 0; i < n; i++)
            {
                if (!ReferenceEquals(chainT[i], t)) return false;
                ref Vector3 p = ref t.m_LocalPosition;
                ref Vector3 cp = ref chainP[i];
                if (p.x != cp.x || p.y != cp.y || p.z != cp.z) return false;
                ref Quaternion r = ref t.m_LocalRotation;
                ref Quaternion cr = ref chainR[i];
                if (r.x != cr.x || r.y != cr.y || r.z != cr.z || r.w != cr.w) return false;
                ref Vector3 sc = ref t.m_LocalScale;
                ref Vector3 cs = ref chainS[i];
                if (sc.x != cs.x || sc.y != cs.y || sc.z != cs.z) return false;
                t = t.m_Parent;
            }
            return t is null;
        }

        void RecordChain()
        {
            int n = 0;
            for (var t = m_GameObject.m_Transform; t != null; t = t.m_Parent) n++;
            if (m_ChainT == null || m_ChainT.Length < n)
            {
                m_ChainT = new Transform[n];
                m_ChainP = new Vector3[n];
                m_ChainR = new Quaternion[n];
                m_ChainS = new Vector3[n];
            }
            int i = 0;
            for (var t = m_GameObject.m_Transform; t != null; t = t.m_Parent, i++)
            {
                m_ChainT[i] = t;
                m_ChainP[i] = t.m_LocalPosition;
                m_ChainR[i] = t.m_LocalRotation;
                m_ChainS[i] = t.m_LocalScale;
            }
            m_ChainN = n;
        }

        internal override void OnRegistered() => PhysicsWorld2D.Register(this);

        internal override void OnDestroyedByEngine() => PhysicsWorld2D.Unregister(this);
    }

    /// <summary>A 2D pose: position, rotation about z and scale, as the 2D physics reads a transform.</summary>
    internal readonly struct Pose2D
    {
        internal readonly Vector2 position;
        internal readonly float cos;
        internal readonly float sin;
        internal readonly Vector2 scale;

        internal Pose2D(Vector3 position, float angleDeg, Vector3 scale)
        {
            this.position = position;
            float rad = angleDeg * Mathf.Deg2Rad;
            cos = (float)Math.Cos(rad);
            sin = (float)Math.Sin(rad);
            this.scale = new Vector2(scale.x, scale.y);
        }

        internal Vector2 Apply(Vector2 local)
        {
            float x = local.x * scale.x, y = local.y * scale.y;
            return new Vector2(position.x + x * cos - y * sin, position.y + x * sin + y * cos);
        }

        internal float MaxScale => Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
    }

    public class BoxCollider2D : Collider2D
    {
        internal Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; ShapeChanged(); }
        }

        internal override void BuildShape(Shape2D s, in Pose2D pose)
        {
            float hx = m_Size.x * 0.5f, hy = m_Size.y * 0.5f;
            var o = m_Offset;
            s.BeginPoly(true);
            s.AddPoint(pose.Apply(new Vector2(o.x - hx, o.y - hy)));
            s.AddPoint(pose.Apply(new Vector2(o.x + hx, o.y - hy)));
            s.AddPoint(pose.Apply(new Vector2(o.x + hx, o.y + hy)));
            s.AddPoint(pose.Apply(new Vector2(o.x - hx, o.y + hy)));
            s.EndLoop();
            s.Finish();
        }
    }

    public class CircleCollider2D : Collider2D
    {
        internal float m_Radius = 0.5f;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; ShapeChanged(); }
        }

        internal override void BuildShape(Shape2D s, in Pose2D pose)
        {
            s.SetCircle(pose.Apply(m_Offset), m_Radius * pose.MaxScale);
        }
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    /// <summary>
    /// Colliders on this object and its children belong to it: they never touch each other, and
    /// their messages also go to this object. It does not move by itself (there is no solver).
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        internal override void OnRegistered() => PhysicsWorld2D.BodiesChanged();

        internal override void OnDestroyedByEngine() => PhysicsWorld2D.BodiesChanged();
    }
}
