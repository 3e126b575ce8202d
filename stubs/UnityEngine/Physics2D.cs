// Stands in for the Unity engine's 2D physics queries and contact messages (Physics2D,
// RaycastHit2D, ContactFilter2D, ColliderDistance2D, Collision2D). No solver: queries are answered
// from the enabled colliders on active objects, with their transforms, offsets and layers, as
// synced at each fixed step and at SyncTransforms (a grid finds the nearby ones); each fixed step
// sends OnTriggerEnter2D/Stay2D/Exit2D and OnCollisionEnter2D/Stay2D/Exit2D for the overlapping
// pairs that have a Rigidbody2D on at least one side. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal Vector2 m_Centroid;
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        /// <summary>
        /// The distance is kept only to order casts and has no public distance property here.
        /// Unity's RaycastHit2D also exposes distance, fraction, rigidbody and transform.
        /// </summary>
        internal float m_Distance;
        internal Collider2D m_Collider;

        /// <summary>Where the cast shape's centre was at the hit (the point itself for a ray).</summary>
        public Vector2 centroid { get { return m_Centroid; } set { m_Centroid = value; } }
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public Collider2D collider => m_Collider;

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }
    }

    public struct ColliderDistance2D
    {
        public Vector2 pointA { get; set; }
        public Vector2 pointB { get; set; }
        /// <summary>Unit vector from pointB to pointA.</summary>
        public Vector2 normal { get; internal set; }
        /// <summary>Negative when the colliders overlap.</summary>
        public float distance { get; set; }
        public bool isValid { get; set; }
        public bool isOverlapped => isValid && distance < 0f;
    }

    /// <summary>What a collision message receives: m_Collider is the other collider.</summary>
    public class Collision2D
    {
        /// <summary>
        /// Only the other collider is kept. Unity's Collision2D also gives collider, otherCollider,
        /// contacts and relativeVelocity, none of which this stub offers; here the other side is
        /// reachable only through rigidbody, transform or gameObject.
        /// </summary>
        internal Collider2D m_Collider;

        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        public Transform transform
        {
            get
            {
                var body = rigidbody;
                if (body != null) return body.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }

        public GameObject gameObject
        {
            get
            {
                var body = rigidbody;
                if (body != null) return body.gameObject;
                return m_Collider != null ? m_Collider.gameObject : null;
            }
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>Brings every collider to its transform's current pose.</summary>
        public static void SyncTransforms()
        {
            PhysicsWorld2D.Ensure();
            PhysicsWorld2D.SyncAll();
        }

        // ---- casts ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            int n = PhysicsWorld2D.Cast(origin, 0f, direction, distance, layerMask, minDepth, maxDepth, true);
            return n > 0 ? PhysicsWorld2D.s_Hits[0] : default;
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            int n = PhysicsWorld2D.Cast(origin, Math.Max(0f, radius), direction, distance, layerMask, minDepth, maxDepth, true);
            return n > 0 ? PhysicsWorld2D.s_Hits[0] : default;
        }

        /// <summary>Every collider the circle meets along the cast, nearest first; returns how many were stored.</summary>
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results,
            float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            int n = PhysicsWorld2D.Cast(origin, Math.Max(0f, radius), direction, distance, layerMask, minDepth, maxDepth, false);
            n = Math.Min(n, results.Length);
            Array.Copy(PhysicsWorld2D.s_Hits, results, n);
            return n;
        }

        // ---- overlaps ----

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers,
            float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            var q = PhysicsWorld2D.Query.Point(point);
            return PhysicsWorld2D.Overlap(q, PhysicsWorld2D.Filter(layerMask, minDepth, maxDepth), null, 1) > 0 ? PhysicsWorld2D.s_Found[0] : null;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            var q = PhysicsWorld2D.Query.Circle(point, radius);
            return PhysicsWorld2D.Overlap(q, PhysicsWorld2D.Filter(layerMask, minDepth, maxDepth), null, 1) > 0 ? PhysicsWorld2D.s_Found[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            var q = PhysicsWorld2D.Query.Circle(point, radius);
            int n = PhysicsWorld2D.Overlap(q, PhysicsWorld2D.Filter(layerMask, minDepth, maxDepth), null, int.MaxValue);
            var result = new Collider2D[n];
            PhysicsWorld2D.s_Found.CopyTo(0, result, 0, n);
            return result;
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            var q = PhysicsWorld2D.Query.Circle(point, radius);
            int n = PhysicsWorld2D.Overlap(q, PhysicsWorld2D.Filter(layerMask, minDepth, maxDepth), null, results.Length);
            PhysicsWorld2D.s_Found.CopyTo(0, results, 0, n);
            return n;
        }

        /// <summary>Colliders overlapping a box centred on point, rotated by angle degrees.</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers,
            float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            var q = PhysicsWorld2D.Query.Box(point, size, angle);
            int n = PhysicsWorld2D.Overlap(q, PhysicsWorld2D.Filter(layerMask, minDepth, maxDepth), null, int.MaxValue);
            var result = new Collider2D[n];
            PhysicsWorld2D.s_Found.CopyTo(0, result, 0, n);
            return result;
        }

        /// <summary>Colliders overlapping the given one (itself excluded), filtered by the contact filter.</summary>
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            PhysicsWorld2D.BeginQuery();
            if (collider == null || !collider.IsLiveForPhysics) return 0;
            var shape = collider.SyncedShape();
            var q = PhysicsWorld2D.Query.Of(shape);
            var f = new PhysicsWorld2D.QueryFilter
            {
                mask = contactFilter.useLayerMask ? contactFilter.layerMask.value : AllLayers,
                triggers = contactFilter.useTriggers,
                minDepth = contactFilter.useDepth ? contactFilter.minDepth : float.NegativeInfinity,
                maxDepth = contactFilter.useDepth ? contactFilter.maxDepth : float.PositiveInfinity,
            };
            int n = PhysicsWorld2D.Overlap(q, f, collider, results.Length);
            PhysicsWorld2D.s_Found.CopyTo(0, results, 0, n);
            return n;
        }

        // ---- contact settings ----

        /// <summary>Makes the two colliders ignore each other for contact messages (queries still see both).</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            PhysicsWorld2D.Ensure();
            if (collider1 is null || collider2 is null) return;
            long key = PhysicsWorld2D.PairKey(collider1, collider2);
            if (ignore) PhysicsWorld2D.s_Ignored.Add(key);
            else PhysicsWorld2D.s_Ignored.Remove(key);
        }

        /// <summary>The layer collision matrix: contacts between these layers are not reported.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            PhysicsWorld2D.Ensure();
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentOutOfRangeException("layer");
            if (ignore)
            {
                PhysicsWorld2D.s_LayerMatrix[layer1] &= ~(1 << layer2);
                PhysicsWorld2D.s_LayerMatrix[layer2] &= ~(1 << layer1);
            }
            else
            {
                PhysicsWorld2D.s_LayerMatrix[layer1] |= 1 << layer2;
                PhysicsWorld2D.s_LayerMatrix[layer2] |= 1 << layer1;
            }
        }
    }

    /// <summary>
    /// The registry of colliders and bodies, a grid over the synced collider shapes, the queries and
    /// the per-step contact pass.
    /// </summary>
    internal static class PhysicsWorld2D
    {
        static bool s_Hooked;

        internal static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        internal static int s_BodyStamp;

        internal static readonly HashSet<long> s_Ignored = new HashSet<long>();
        internal static readonly int[] s_LayerMatrix = NewLayerMatrix();

        internal static RaycastHit2D[] s_Hits = new RaycastHit2D[16];
        internal static readonly List<Collider2D> s_Found = new List<Collider2D>();

        static readonly List<Collider2D> s_Pending = new List<Collider2D>();

        static int[] NewLayerMatrix()
        {
            var m = new int[32];
            for (int i = 0; i < 32; i++) m[i] = ~0;
            return m;
        }

        internal static void Ensure()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineHost.s_FixedStepHooks.Add(Step);
            EngineHost.s_ResetHooks.Add(ResetAll);
        }

        static void ResetAll()
        {
            foreach (var c in s_Colliders)
            {
                c.m_RegistryIndex = -1;
                c.m_InGrid = false;
                c.m_InBigList = false;
                c.m_Pending = false;
            }
            s_Colliders.Clear();
            s_BodyStamp++;
            s_Ignored.Clear();
            for (int i = 0; i < 32; i++) s_LayerMatrix[i] = ~0;
            s_Pairs.Clear();
            s_Found.Clear();
            s_Pending.Clear();
            s_Cells.Clear();
            s_Big.Clear();
            s_Candidates.Clear();
            Array.Clear(s_Hits, 0, s_Hits.Length);
            Rigidbody.ResetAll();
        }

        // ---------------------------------------------------------------- registry and sync

        internal static void Register(Collider2D c)
        {
            Ensure();
            if (c.m_RegistryIndex >= 0) return;
            c.m_RegistryIndex = s_Colliders.Count;
            s_Colliders.Add(c);
        }

        internal static void Unregister(Collider2D c)
        {
            RemoveFromGrid(c);
            int i = c.m_RegistryIndex;
            if (i < 0 || i >= s_Colliders.Count || !ReferenceEquals(s_Colliders[i], c)) return;
            int last = s_Colliders.Count - 1;
            var moved = s_Colliders[last];
            s_Colliders[i] = moved;
            moved.m_RegistryIndex = i;
            s_Colliders.RemoveAt(last);
            c.m_RegistryIndex = -1;
        }

        /// <summary>A body came or went: each collider looks for its body again.</summary>
        internal static void BodiesChanged()
        {
            Ensure();
            s_BodyStamp++;
        }

        /// <summary>The collider was enabled or its shape settings changed: it syncs before the next query.</summary>
        internal static void MarkPending(Collider2D c)
        {
            if (c.m_Pending || c.m_RegistryIndex < 0) return;
            c.m_Pending = true;
            s_Pending.Add(c);
        }

        /// <summary>Called by every query: brings the changes that apply at once (or everything) into the world.</summary>
        internal static void BeginQuery()
        {
            Ensure();
            if (s_Pending.Count == 0) return;
            for (int i = 0; i < s_Pending.Count; i++)
            {
                var c = s_Pending[i];
                c.m_Pending = false;
                if (c.m_Destroyed || c.m_RegistryIndex < 0) continue;
                if (c.IsLiveForPhysics) SyncOne(c);
            }
            s_Pending.Clear();
        }

        /// <summary>Every collider takes its transform's current pose.</summary>
        internal static void SyncAll()
        {
            foreach (var c in s_Pending) c.m_Pending = false;
            s_Pending.Clear();
            for (int i = 0; i < s_Colliders.Count; i++)
            {
                var c = s_Colliders[i];
                if (c.IsLiveForPhysics) SyncOne(c);
                else if (c.m_InGrid) RemoveFromGrid(c);
            }
        }

        static void SyncOne(Collider2D c)
        {
            var s = c.Refresh();
            if (s.IsEmpty) RemoveFromGrid(c);
            else FileInGrid(c, s);
        }

        internal static long PairKey(Collider2D a, Collider2D b)
        {
            long x = (uint)a.GetInstanceID(), y = (uint)b.GetInstanceID();
            return x < y ? (x << 32) | y : (y << 32) | x;
        }

        // ---------------------------------------------------------------- the grid

        const float CellSize = 4f;
        const int MaxCellsPerCollider = 64;
        const int MaxCellsPerQuery = 256;

        static readonly Dictionary<long, List<Collider2D>> s_Cells = new Dictionary<long, List<Collider2D>>();
        static readonly List<Collider2D> s_Big = new List<Collider2D>();
        static readonly List<Collider2D> s_Candidates = new List<Collider2D>();
        static int s_QueryStamp;

        static long CellKey(int x, int y) => ((long)x << 32) | (uint)y;

        static bool CellRange(float x0, float y0, float x1, float y1, out int gx0, out int gy0, out int gx1, out int gy1)
        {
            gx0 = gy0 = gx1 = gy1 = 0;
            if (!(x0 > -1e7f && y0 > -1e7f && x1 < 1e7f && y1 < 1e7f)) return false;
            gx0 = (int)Math.Floor(x0 / CellSize);
            gy0 = (int)Math.Floor(y0 / CellSize);
            gx1 = (int)Math.Floor(x1 / CellSize);
            gy1 = (int)Math.Floor(y1 / CellSize);
            return true;
        }

        static void FileInGrid(Collider2D c, Shape2D s)
        {
            bool ok = CellRange(s.minX, s.minY, s.maxX, s.maxY, out int gx0, out int gy0, out int gx1, out int gy1);
            bool big = !ok || (long)(gx1 - gx0 + 1) * (gy1 - gy0 + 1) > MaxCellsPerCollider;
            if (big)
            {
                if (c.m_InBigList) return;
                RemoveFromGrid(c);
                c.m_InBigList = true;
                s_Big.Add(c);
                return;
            }
            if (c.m_InGrid && c.m_GX0 == gx0 && c.m_GY0 == gy0 && c.m_GX1 == gx1 && c.m_GY1 == gy1) return;
            RemoveFromGrid(c);
            for (int x = gx0; x <= gx1; x++)
            {
                for (int y = gy0; y <= gy1; y++)
                {
                    long key = CellKey(x, y);
                    if (!s_Cells.TryGetValue(key, out var list))
                    {
                        list = new List<Collider2D>(4);
                        s_Cells[key] = list;
                    }
                    list.Add(c);
                }
            }
            c.m_InGrid = true;
            c.m_GX0 = gx0; c.m_GY0 = gy0; c.m_GX1 = gx1; c.m_GY1 = gy1;
        }

        static void RemoveFromGrid(Collider2D c)
        {
            if (c.m_InBigList)
            {
                s_Big.Remove(c);
                c.m_InBigList = false;
            }
            if (!c.m_InGrid) return;
            for (int x = c.m_GX0; x <= c.m_GX1; x++)
                for (int y = c.m_GY0; y <= c.m_GY1; y++)
                    if (s_Cells.TryGetValue(CellKey(x, y), out var list)) list.Remove(c);
            c.m_InGrid = false;
        }

        static void BeginGather()
        {
            s_Candidates.Clear();
            s_QueryStamp++;
            foreach (var c in s_Big) AddCandidate(c);
        }

        static void AddCandidate(Collider2D c)
        {
            if (c.m_QueryStamp == s_QueryStamp) return;
            c.m_QueryStamp = s_QueryStamp;
            s_Candidates.Add(c);
        }

        /// <summary>Adds the colliders filed under the cells of a box; false when the box is too large for the grid.</summary>
        static bool GatherBox(float x0, float y0, float x1, float y1)
        {
            if (!CellRange(x0, y0, x1, y1, out int gx0, out int gy0, out int gx1, out int gy1)) return false;
            if ((long)(gx1 - gx0 + 1) * (gy1 - gy0 + 1) > MaxCellsPerQuery) return false;
            for (int x = gx0; x <= gx1; x++)
                for (int y = gy0; y <= gy1; y++)
                    if (s_Cells.TryGetValue(CellKey(x, y), out var list))
                        foreach (var c in list) AddCandidate(c);
            return true;
        }

        /// <summary>Falls back to every filed collider, in registry order.</summary>
        static void GatherAll()
        {
            s_Candidates.Clear();
            s_QueryStamp++;
            foreach (var c in s_Colliders)
                if (c.m_InGrid || c.m_InBigList) AddCandidate(c);
        }

        // ---------------------------------------------------------------- queries

        internal struct QueryFilter
        {
            internal int mask;
            internal bool triggers;
            internal float minDepth;
            internal float maxDepth;
        }

        /// <summary>
        /// Triggers are always included here. Unity takes this from Physics2D.queriesHitTriggers,
        /// which defaults to true but can be switched off; this stub has no such setting.
        /// </summary>
        internal static QueryFilter Filter(int mask, float minDepth, float maxDepth) => new QueryFilter
        {
            mask = mask,
            triggers = true,
            minDepth = minDepth,
            maxDepth = maxDepth,
        };

        internal struct Query
        {
            internal int kind; // 0 point, 1 circle, 2 shape
            internal Vector2 c;
            internal float r;
            internal Shape2D shape;
            internal float x0, y0, x1, y1;

            internal static Query Point(Vector2 p) => new Query { kind = 0, c = p, x0 = p.x, y0 = p.y, x1 = p.x, y1 = p.y };

            internal static Query Circle(Vector2 p, float r)
            {
                r = Math.Abs(r);
                return new Query { kind = 1, c = p, r = r, x0 = p.x - r, y0 = p.y - r, x1 = p.x + r, y1 = p.y + r };
            }

            internal static Query Box(Vector2 p, Vector2 size, float angle)
            {
                s_QueryBox.SetBox(p, size, angle);
                return Of(s_QueryBox);
            }

            internal static Query Of(Shape2D s) => new Query { kind = 2, shape = s, x0 = s.minX, y0 = s.minY, x1 = s.maxX, y1 = s.maxY };
        }

        static readonly Shape2D s_QueryBox = new Shape2D();

        /// <summary>The collider's synced shape if it takes part in queries under this filter; else null.</summary>
        static Shape2D Candidate(Collider2D c, in QueryFilter f)
        {
            var go = c.m_GameObject;
            if (go is null || (f.mask & (1 << go.layer)) == 0) return null;
            if (!f.triggers && c.m_IsTrigger) return null;
            if (!c.IsLiveForPhysics) return null;
            var s = c.m_Shape;
            if (s == null || s.IsEmpty || s.z < f.minDepth || s.z > f.maxDepth) return null;
            return s;
        }

        /// <summary>Fills s_Found with the colliders the query overlaps; returns the count.</summary>
        internal static int Overlap(in Query q, in QueryFilter f, Collider2D exclude, int max)
        {
            BeginQuery();
            s_Found.Clear();
            if (max <= 0) return 0;
            float e = Geo2D.Eps;
            BeginGather();
            if (!GatherBox(q.x0 - e, q.y0 - e, q.x1 + e, q.y1 + e)) GatherAll();
            foreach (var c in s_Candidates)
            {
                if (ReferenceEquals(c, exclude)) continue;
                var s = Candidate(c, f);
                if (s == null || !s.AabbOverlaps(q.x0 - e, q.y0 - e, q.x1 + e, q.y1 + e)) continue;
                bool hit;
                if (q.kind == 0) hit = Geo2D.ContainsPoint(s, q.c);
                else if (q.kind == 1) hit = Geo2D.OverlapsCircle(s, q.c, q.r);
                else hit = Geo2D.Overlaps(q.shape, s);
                if (!hit) continue;
                s_Found.Add(c);
                if (s_Found.Count >= max) break;
            }
            s_Candidates.Clear();
            return s_Found.Count;
        }

        /// <summary>
        /// Casts a circle (radius 0: a ray) and fills s_Hits nearest first (only the nearest when
        /// nearestOnly); returns the count.
        /// </summary>
        internal static int Cast(Vector2 origin, float radius, Vector2 direction, float distance, int mask, float minDepth, float maxDepth, bool nearestOnly)
        {
            BeginQuery();
            var f = Filter(mask, minDepth, maxDepth);
            float dl = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            Vector2 d = dl > 1e-9f ? direction / dl : Vector2.zero;
            if (float.IsNaN(distance) || distance < 0f) distance = 0f;
            // An infinite distance reaches only a million units here, while Unity's casts have no
            // such bound.
            float reach = float.IsPositiveInfinity(distance) ? 1e6f : distance;
            float pad = radius + Geo2D.Eps;

            // Broad phase: the cells along the sweep, one cell-length piece at a time.
            BeginGather();
            int pieces = Math.Max(1, (int)Math.Ceiling(reach / CellSize));
            bool gathered = pieces <= MaxCellsPerQuery;
            for (int i = 0; i < pieces && gathered; i++)
            {
                var a = origin + d * (reach * i / pieces);
                var b = origin + d * (reach * (i + 1) / pieces);
                gathered = GatherBox(Math.Min(a.x, b.x) - pad, Math.Min(a.y, b.y) - pad, Math.Max(a.x, b.x) + pad, Math.Max(a.y, b.y) + pad);
            }
            if (!gathered) GatherAll();

            var end = origin + d * reach;
            float x0 = Math.Min(origin.x, end.x) - pad, x1 = Math.Max(origin.x, end.x) + pad;
            float y0 = Math.Min(origin.y, end.y) - pad, y1 = Math.Max(origin.y, end.y) + pad;
            int n = 0;
            foreach (var c in s_Candidates)
            {
                var s = Candidate(c, f);
                if (s == null || !s.AabbOverlaps(x0, y0, x1, y1)) continue;
                // Colliders that already contain the cast's start are skipped. In Unity, with
                // Physics2D.queriesStartInColliders at its default of true, such a collider is
                // reported as a hit at distance zero.
                if (Geo2D.StartOverlap(s, origin, radius)) continue;
                if (!Geo2D.Cast(s, origin, d, radius, reach, out float t, out Vector2 point, out Vector2 normal)) continue;
                var hit = new RaycastHit2D
                {
                    m_Centroid = origin + d * t,
                    m_Point = point,
                    m_Normal = normal,
                    m_Distance = t,
                    m_Collider = c,
                };
                if (nearestOnly)
                {
                    if (n == 0 || hit.m_Distance < s_Hits[0].m_Distance) s_Hits[0] = hit;
                    n = 1;
                }
                else
                {
                    if (n == s_Hits.Length) Array.Resize(ref s_Hits, n * 2);
                    s_Hits[n++] = hit;
                }
            }
            s_Candidates.Clear();
            if (!nearestOnly && n > 1) Array.Sort(s_Hits, 0, n, s_HitOrder);
            return n;
        }

        sealed class HitOrder : IComparer<RaycastHit2D>
        {
            public int Compare(RaycastHit2D a, RaycastHit2D b)
            {
                int byDistance = a.m_Distance.CompareTo(b.m_Distance);
                return byDistance != 0 ? byDistance : a.m_Collider.GetInstanceID().CompareTo(b.m_Collider.GetInstanceID());
            }
        }

        static readonly HitOrder s_HitOrder = new HitOrder();

        // ---------------------------------------------------------------- the fixed step

        sealed class Pair
        {
            internal Collider2D a;
            internal Collider2D b;
            internal bool trigger;
            internal bool announced;
            internal int stamp;
            internal Collision2D forA;
            internal Collision2D forB;
        }

        struct LiveEntry
        {
            internal Collider2D c;
            internal Shape2D s;
            internal Rigidbody2D body;
        }

        static readonly Dictionary<long, Pair> s_Pairs = new Dictionary<long, Pair>();
        static LiveEntry[] s_Live = new LiveEntry[64];
        static readonly List<Pair> s_Current = new List<Pair>();
        static readonly List<Pair> s_Ended = new List<Pair>();
        static readonly List<long> s_EndedKeys = new List<long>();
        static int s_Stamp;

        sealed class LiveOrder : IComparer<LiveEntry>
        {
            public int Compare(LiveEntry x, LiveEntry y) => x.s.minX.CompareTo(y.s.minX);
        }

        static readonly LiveOrder s_LiveOrder = new LiveOrder();

        static void Step()
        {
            Rigidbody.StepAll(Time.fixedDeltaTime);
            // The step syncs every collider with its transform, then looks for contacts.
            SyncAll();
            FindPairs();
            SendMessages();
        }

        static void FindPairs()
        {
            int n = 0;
            for (int i = 0; i < s_Colliders.Count; i++)
            {
                var c = s_Colliders[i];
                if (!c.IsLiveForPhysics) continue;
                var s = c.m_Shape;
                var body = c.CachedBody;
                if (s == null || s.IsEmpty) continue;
                if (n == s_Live.Length) Array.Resize(ref s_Live, n * 2);
                s_Live[n++] = new LiveEntry { c = c, s = s, body = body };
            }
            Array.Sort(s_Live, 0, n, s_LiveOrder);
            s_Stamp++;
            s_Current.Clear();
            s_Ended.Clear();
            for (int i = 0; i < n; i++)
            {
                var ei = s_Live[i];
                for (int j = i + 1; j < n; j++)
                {
                    var ej = s_Live[j];
                    if (ej.s.minX > ei.s.maxX) break;
                    if (ej.s.minY > ei.s.maxY || ej.s.maxY < ei.s.minY) continue;
                    Consider(ei, ej);
                }
            }
            s_EndedKeys.Clear();
            foreach (var kv in s_Pairs)
            {
                if (kv.Value.stamp == s_Stamp) continue;
                s_Ended.Add(kv.Value);
                s_EndedKeys.Add(kv.Key);
            }
            foreach (var k in s_EndedKeys) s_Pairs.Remove(k);
            for (int i = 0; i < n; i++) s_Live[i] = default;
        }

        static void Consider(in LiveEntry x, in LiveEntry y)
        {
            var a = x.c;
            var b = y.c;
            if (ReferenceEquals(a.m_GameObject, b.m_GameObject)) return;
            if (!(x.body is null) && ReferenceEquals(x.body, y.body)) return;
            // Contacts, triggers included, need a Rigidbody2D on at least one side.
            if (x.body is null && y.body is null) return;
            bool trigger = a.m_IsTrigger || b.m_IsTrigger;
            if ((s_LayerMatrix[a.m_GameObject.layer] & (1 << b.m_GameObject.layer)) == 0) return;
            long key = PairKey(a, b);
            if (s_Ignored.Count > 0 && s_Ignored.Contains(key)) return;
            if (!Geo2D.Overlaps(x.s, y.s)) return;
            if (!s_Pairs.TryGetValue(key, out var pair) || pair.trigger != trigger)
            {
                if (pair != null)
                {
                    // The pair changed kind (a collider became a trigger or stopped being one).
                    s_Ended.Add(pair);
                }
                pair = new Pair { a = a, b = b, trigger = trigger, stamp = -1 };
                s_Pairs[key] = pair;
            }
            pair.stamp = s_Stamp;
            s_Current.Add(pair);
        }

        static void SendMessages()
        {
            // Ended contacts first, so that leaving one trigger and entering another in the same
            // step reads as exit, then enter.
            var ended = s_Ended.ToArray();
            var current = s_Current.ToArray();
            s_Ended.Clear();
            s_Current.Clear();
            foreach (var p in ended)
            {
                if (p.trigger)
                {
                    SendTo(p.a, "OnTriggerExit2D", p.b);
                    SendTo(p.b, "OnTriggerExit2D", p.a);
                }
                else
                {
                    if (p.forA != null) SendTo(p.a, "OnCollisionExit2D", p.forA);
                    if (p.forB != null) SendTo(p.b, "OnCollisionExit2D", p.forB);
                }
            }
            foreach (var p in current)
            {
                if (p.trigger)
                {
                    string msg = p.announced ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    p.announced = true;
                    SendTo(p.a, msg, p.b);
                    SendTo(p.b, msg, p.a);
                }
                else
                {
                    bool first = p.forA == null;
                    if (first)
                    {
                        p.forA = new Collision2D { m_Collider = p.b };
                        p.forB = new Collision2D { m_Collider = p.a };
                    }
                    string msg = first ? "OnCollisionEnter2D" : "OnCollisionStay2D";
                    SendTo(p.a, msg, p.forA);
                    SendTo(p.b, msg, p.forB);
                }
            }
        }

        /// <summary>Sends to the collider's object and, when it differs, to its Rigidbody2D's object.</summary>
        static void SendTo(Collider2D self, string message, object argument)
        {
            if (self.m_Destroyed) return;
            var go = self.m_GameObject;
            if (go != null && !go.m_Destroyed && go.activeInHierarchy)
                EngineHost.SendPhysicsMessage(go, message, argument);
            var body = self.CachedBody;
            if (body != null && !body.m_Destroyed)
            {
                var bgo = body.m_GameObject;
                if (bgo != null && !ReferenceEquals(bgo, go) && !bgo.m_Destroyed && bgo.activeInHierarchy)
                    EngineHost.SendPhysicsMessage(bgo, message, argument);
            }
        }
    }
}
