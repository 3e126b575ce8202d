// Stands in for the geometry inside Unity's 2D physics engine: the world-space shapes of the 2D
// colliders (circle, oriented box, polygon, edge chain) and the tests the queries are answered
// with (point, overlap, circle and ray sweeps, separation). Internal; written for this project.
using System;

namespace UnityEngine
{
    /// <summary>A collider's shape in world space: a circle, or loops of points (closed) or a chain (open).</summary>
    internal sealed class Shape2D
    {
        internal bool circle;
        internal Vector2 center;
        internal float radius;

        internal Vector2[] pts = new Vector2[4];
        internal int count;
        internal int[] loops = new int[2];      // loop starts; loops[loopCount] == count
        internal int loopCount;
        internal bool closed;
        internal bool convex;

        // Edges: from ea[i] to eb[i]; en[i] is the unit outward normal (closed) or the left normal (open).
        internal Vector2[] ea = new Vector2[4];
        internal Vector2[] eb = new Vector2[4];
        internal Vector2[] en = new Vector2[4];
        internal float[] elen = new float[4];
        internal int edgeCount;

        internal float minX, minY, maxX, maxY;
        internal float z;

        internal bool IsEmpty => !circle && count == 0;

        internal void SetCircle(Vector2 c, float r)
        {
            circle = true;
            center = c;
            radius = Math.Abs(r);
            count = 0;
            loopCount = 0;
            edgeCount = 0;
            closed = true;
            convex = true;
            minX = c.x - radius; maxX = c.x + radius;
            minY = c.y - radius; maxY = c.y + radius;
        }

        /// <summary>
        /// An open chain built through this method has no thickness of its own: only its points and
        /// edges are kept. Unity's EdgeCollider2D can carry an edgeRadius, and Shape2D has no field
        /// that holds one.
        /// </summary>
        internal void BeginPoly(bool closedLoops)
        {
            circle = false;
            count = 0;
            loopCount = 0;
            loops[0] = 0;
            edgeCount = 0;
            closed = closedLoops;
        }

        internal void AddPoint(Vector2 p)
        {
            if (count == pts.Length) Array.Resize(ref pts, count * 2);
            pts[count++] = p;
        }

        /// <summary>Ends the current loop; closed loops are turned counter-clockwise.</summary>
        internal void EndLoop()
        {
            int start = loops[loopCount];
            int n = count - start;
            if (n < 2 || (closed && n < 3))
            {
                count = start;
                return;
            }
            if (closed)
            {
                float area = 0f;
                for (int i = 0; i < n; i++)
                {
                    var a = pts[start + i];
                    var b = pts[start + (i + 1) % n];
                    area += a.x * b.y - b.x * a.y;
                }
                if (area < 0f) Array.Reverse(pts, start, n);
            }
            loopCount++;
            if (loops.Length < loopCount + 1) Array.Resize(ref loops, loops.Length * 2);
            loops[loopCount] = count;
        }

        internal void Finish()
        {
            edgeCount = 0;
            minX = minY = float.PositiveInfinity;
            maxX = maxY = float.NegativeInfinity;
            for (int l = 0; l < loopCount; l++)
            {
                int s = loops[l], e = loops[l + 1], n = e - s;
                int edges = closed ? n : n - 1;
                for (int i = 0; i < edges; i++)
                {
                    var a = pts[s + i];
                    var b = pts[s + (i + 1) % n];
                    var d = b - a;
                    float len = (float)Math.Sqrt(d.x * d.x + d.y * d.y);
                    if (len < 1e-9f) continue;
                    if (edgeCount == ea.Length)
                    {
                        Array.Resize(ref ea, edgeCount * 2);
                        Array.Resize(ref eb, edgeCount * 2);
                        Array.Resize(ref en, edgeCount * 2);
                        Array.Resize(ref elen, edgeCount * 2);
                    }
                    ea[edgeCount] = a;
                    eb[edgeCount] = b;
                    // Right-hand normal: outward for a counter-clockwise loop.
                    en[edgeCount] = new Vector2(d.y / len, -d.x / len);
                    elen[edgeCount] = len;
                    edgeCount++;
                }
            }
            for (int i = 0; i < count; i++)
            {
                var p = pts[i];
                if (p.x < minX) minX = p.x;
                if (p.x > maxX) maxX = p.x;
                if (p.y < minY) minY = p.y;
                if (p.y > maxY) maxY = p.y;
            }
            convex = false;
            // Only a single closed loop can be marked convex. Unity's physics engine keeps only
            // convex polygons, so its PolygonCollider2D breaks a concave outline into convex
            // pieces. Here a concave or multi-loop shape is kept whole instead, and Geo2D answers
            // for it with the even-odd crossing test, distances to the outline and edge-by-edge
            // checks.
            if (closed && loopCount == 1)
            {
                convex = true;
                int n = count;
                for (int i = 0; i < n && convex; i++)
                {
                    var a = pts[i];
                    var b = pts[(i + 1) % n];
                    var c = pts[(i + 2) % n];
                    float cross = (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
                    if (cross < -1e-6f) convex = false;
                }
            }
        }

        /// <summary>Fills this shape with an oriented box (used for box queries).</summary>
        internal void SetBox(Vector2 c, Vector2 size, float angleDeg)
        {
            float rad = angleDeg * Mathf.Deg2Rad;
            float cs = (float)Math.Cos(rad), sn = (float)Math.Sin(rad);
            float hx = Math.Abs(size.x) * 0.5f, hy = Math.Abs(size.y) * 0.5f;
            BeginPoly(true);
            AddPoint(c + Rot(-hx, -hy, cs, sn));
            AddPoint(c + Rot(hx, -hy, cs, sn));
            AddPoint(c + Rot(hx, hy, cs, sn));
            AddPoint(c + Rot(-hx, hy, cs, sn));
            EndLoop();
            Finish();
        }

        static Vector2 Rot(float x, float y, float cs, float sn) => new Vector2(x * cs - y * sn, x * sn + y * cs);

        internal bool AabbOverlaps(float x0, float y0, float x1, float y1) =>
            minX <= x1 && maxX >= x0 && minY <= y1 && maxY >= y0;

        internal bool AabbOverlaps(Shape2D o) => AabbOverlaps(o.minX, o.minY, o.maxX, o.maxY);
    }

    internal static class Geo2D
    {
        /// <summary>Tolerance for touching: closer than this counts as touching, not overlapping.</summary>
        internal const float Eps = 1e-4f;

        static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        static float Len(Vector2 a) => (float)Math.Sqrt(a.x * a.x + a.y * a.y);

        static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            float l2 = Dot(ab, ab);
            if (l2 < 1e-18f) return a;
            float t = Dot(p - a, ab) / l2;
            if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
            return a + ab * t;
        }

        /// <summary>Even-odd crossing test over every loop (closed shapes only).</summary>
        static bool Crossing(Shape2D s, Vector2 p)
        {
            bool inside = false;
            for (int i = 0; i < s.edgeCount; i++)
            {
                var a = s.ea[i];
                var b = s.eb[i];
                if ((a.y > p.y) != (b.y > p.y))
                {
                    float x = a.x + (p.y - a.y) * (b.x - a.x) / (b.y - a.y);
                    if (p.x < x) inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>Distance from p to the shape's outline; q is the nearest outline point, n that edge's normal.</summary>
        internal static float BoundaryClosest(Shape2D s, Vector2 p, out Vector2 q, out Vector2 n)
        {
            if (s.circle)
            {
                var d = p - s.center;
                float l = Len(d);
                n = l > 1e-9f ? d / l : new Vector2(0f, 1f);
                q = s.center + n * s.radius;
                return Math.Abs(l - s.radius);
            }
            float best = float.PositiveInfinity;
            q = p;
            n = new Vector2(0f, 1f);
            for (int i = 0; i < s.edgeCount; i++)
            {
                var c = ClosestOnSegment(p, s.ea[i], s.eb[i]);
                var d = p - c;
                float d2 = Dot(d, d);
                if (d2 < best)
                {
                    best = d2;
                    q = c;
                    n = s.en[i];
                }
            }
            if (s.count == 1)
            {
                q = s.pts[0];
                best = Dot(p - q, p - q);
            }
            return (float)Math.Sqrt(best);
        }

        /// <summary>Point inside (boundary included, within a small tolerance). Edge chains hold no points.</summary>
        internal static bool ContainsPoint(Shape2D s, Vector2 p)
        {
            if (s.circle)
            {
                var d = p - s.center;
                float r = s.radius + Eps;
                return Dot(d, d) <= r * r;
            }
            if (!s.closed || s.edgeCount == 0) return false;
            if (p.x < s.minX - Eps || p.x > s.maxX + Eps || p.y < s.minY - Eps || p.y > s.maxY + Eps) return false;
            if (s.convex)
            {
                for (int i = 0; i < s.edgeCount; i++)
                    if (Dot(s.en[i], p - s.ea[i]) > Eps) return false;
                return true;
            }
            if (Crossing(s, p)) return true;
            return BoundaryClosest(s, p, out _, out _) <= Eps;
        }

        /// <summary>Point strictly inside (farther than the tolerance from the outline).</summary>
        internal static bool InsideStrict(Shape2D s, Vector2 p)
        {
            if (s.circle)
            {
                var d = p - s.center;
                float r = s.radius - Eps;
                return r > 0f && Dot(d, d) < r * r;
            }
            if (!s.closed || s.edgeCount == 0) return false;
            if (p.x <= s.minX || p.x >= s.maxX || p.y <= s.minY || p.y >= s.maxY) return false;
            if (s.convex)
            {
                for (int i = 0; i < s.edgeCount; i++)
                    if (Dot(s.en[i], p - s.ea[i]) > -Eps) return false;
                return true;
            }
            return Crossing(s, p) && BoundaryClosest(s, p, out _, out _) > Eps;
        }

        /// <summary>Whether a circle overlaps the shape (touching does not count).</summary>
        internal static bool OverlapsCircle(Shape2D s, Vector2 c, float r)
        {
            if (s.circle)
            {
                var d = c - s.center;
                float rr = s.radius + r - Eps;
                return rr > 0f && Dot(d, d) < rr * rr;
            }
            if (s.IsEmpty) return false;
            if (c.x < s.minX - r || c.x > s.maxX + r || c.y < s.minY - r || c.y > s.maxY + r) return false;
            if (s.closed)
            {
                if (s.convex)
                {
                    // Separating axis by the edge normals, then the nearest outline point.
                    bool inside = true;
                    for (int i = 0; i < s.edgeCount; i++)
                    {
                        float h = Dot(s.en[i], c - s.ea[i]);
                        if (h >= r - Eps) return false;
                        if (h > 0f) inside = false;
                    }
                    if (inside) return true;
                }
                else if (Crossing(s, c)) return true;
            }
            return BoundaryClosest(s, c, out _, out _) < r - Eps;
        }

        static bool SegmentsCross(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            var da = a2 - a1;
            var db = b2 - b1;
            float o1 = Cross(da, b1 - a1);
            float o2 = Cross(da, b2 - a1);
            float o3 = Cross(db, a1 - b1);
            float o4 = Cross(db, a2 - b1);
            float ea = Eps * Len(da), eb = Eps * Len(db);
            return ((o1 > ea && o2 < -ea) || (o1 < -ea && o2 > ea)) && ((o3 > eb && o4 < -eb) || (o3 < -eb && o4 > eb));
        }

        static void Project(Shape2D s, Vector2 axis, out float min, out float max)
        {
            min = float.PositiveInfinity;
            max = float.NegativeInfinity;
            for (int i = 0; i < s.count; i++)
            {
                float d = Dot(axis, s.pts[i]);
                if (d < min) min = d;
                if (d > max) max = d;
            }
        }

        /// <summary>Whether two shapes overlap (touching does not count).</summary>
        internal static bool Overlaps(Shape2D a, Shape2D b)
        {
            if (a.IsEmpty || b.IsEmpty) return false;
            if (a.circle) return OverlapsCircle(b, a.center, a.radius);
            if (b.circle) return OverlapsCircle(a, b.center, b.radius);
            if (!a.AabbOverlaps(b)) return false;
            if (a.convex && b.convex)
            {
                for (int pass = 0; pass < 2; pass++)
                {
                    var s = pass == 0 ? a : b;
                    for (int i = 0; i < s.edgeCount; i++)
                    {
                        Project(a, s.en[i], out float a0, out float a1);
                        Project(b, s.en[i], out float b0, out float b1);
                        if (Math.Min(a1, b1) - Math.Max(a0, b0) <= Eps) return false;
                    }
                }
                return true;
            }
            for (int i = 0; i < a.edgeCount; i++)
                for (int j = 0; j < b.edgeCount; j++)
                    if (SegmentsCross(a.ea[i], a.eb[i], b.ea[j], b.eb[j])) return true;
            if (b.closed)
            {
                for (int i = 0; i < a.count; i++)
                    if (InsideStrict(b, a.pts[i])) return true;
                if (a.closed && InsideStrict(b, Middle(a))) return true;
            }
            if (a.closed)
            {
                for (int i = 0; i < b.count; i++)
                    if (InsideStrict(a, b.pts[i])) return true;
                if (b.closed && InsideStrict(a, Middle(b))) return true;
            }
            return false;
        }

        static Vector2 Middle(Shape2D s) => new Vector2((s.minX + s.maxX) * 0.5f, (s.minY + s.maxY) * 0.5f);

        /// <summary>
        /// Whether a circle of radius r (0: a ray point) starting at o overlaps the shape at the start.
        /// </summary>
        internal static bool StartOverlap(Shape2D s, Vector2 o, float r)
        {
            if (r > 0f) return OverlapsCircle(s, o, r);
            return InsideStrict(s, o);
        }

        /// <summary>
        /// Sweeps a circle of radius r (0 for a ray) from o along the unit direction d for at most
        /// maxT, against a shape it does not overlap at the start. Gives the first contact: t (the
        /// distance travelled), the contact point on the shape and the surface normal there.
        /// </summary>
        internal static bool Cast(Shape2D s, Vector2 o, Vector2 d, float r, float maxT, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f;
            point = default;
            normal = default;
            if (s.IsEmpty || Dot(d, d) < 1e-12f) return false;
            if (s.circle)
            {
                float R = s.radius + r;
                var m = o - s.center;
                float b = Dot(m, d);
                float c = Dot(m, m) - R * R;
                if (b >= 0f) return false;
                float disc = b * b - c;
                if (disc < 0f) return false;
                float tt = -b - (float)Math.Sqrt(disc);
                if (tt < 0f) tt = 0f;
                if (tt > maxT) return false;
                var centroid = o + d * tt;
                var nv = centroid - s.center;
                float nl = Len(nv);
                normal = nl > 1e-9f ? nv / nl : -d;
                point = s.center + normal * s.radius;
                t = tt;
                return true;
            }
            float best = float.PositiveInfinity;
            bool hit = false;
            for (int i = 0; i < s.edgeCount; i++)
            {
                var a = s.ea[i];
                float len = s.elen[i];
                var e = (s.eb[i] - a) / len;
                for (int side = 0; side < (s.closed ? 1 : 2); side++)
                {
                    var nn = side == 0 ? s.en[i] : -s.en[i];
                    float denom = Dot(d, nn);
                    if (denom >= -1e-7f) continue;
                    float h = Dot(o - a, nn);
                    if (h < r - Eps) continue;
                    float tt = (r - h) / denom;
                    if (tt < 0f) tt = 0f;
                    if (tt > maxT || tt >= best) continue;
                    var centroid = o + d * tt;
                    float proj = Dot(centroid - a, e);
                    if (proj < -1e-5f || proj > len + 1e-5f) continue;
                    best = tt;
                    hit = true;
                    normal = nn;
                    point = centroid - nn * r;
                }
            }
            if (r > 0f)
            {
                for (int i = 0; i < s.count; i++)
                {
                    var v = s.pts[i];
                    var m = o - v;
                    float b = Dot(m, d);
                    if (b >= 0f) continue;
                    float c = Dot(m, m) - r * r;
                    float disc = b * b - c;
                    if (disc < 0f) continue;
                    float tt = -b - (float)Math.Sqrt(disc);
                    if (tt < -Eps) continue;
                    if (tt < 0f) tt = 0f;
                    if (tt > maxT || tt >= best) continue;
                    var centroid = o + d * tt;
                    var nv = centroid - v;
                    float nl = Len(nv);
                    best = tt;
                    hit = true;
                    normal = nl > 1e-9f ? nv / nl : -d;
                    point = v;
                }
            }
            t = best;
            return hit;
        }

        static void ClosestSegmentSegment(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2, out Vector2 c1, out Vector2 c2)
        {
            var d1 = q1 - p1;
            var d2 = q2 - p2;
            var r = p1 - p2;
            float a = Dot(d1, d1), e = Dot(d2, d2), f = Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { c1 = p1; c2 = p2; return; }
            if (a <= 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom != 0f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        /// <summary>
        /// Separation of B from A as Unity reports it: pointA on A, pointB on B, distance between
        /// them (negative when overlapped), normal pointing from pointB to pointA. When overlapped,
        /// pointB is B's deepest point inside A and the normal is the direction that pushes B out.
        /// </summary>
        internal static ColliderDistance2D Distance(Shape2D a, Shape2D b)
        {
            var r = new ColliderDistance2D();
            if (a.IsEmpty || b.IsEmpty) return r;
            r.isValid = true;
            if (b.circle)
            {
                var c = b.center;
                float rb = b.radius;
                Vector2 u, qa;
                float gap;
                if (a.circle)
                {
                    var dv = c - a.center;
                    float dl = Len(dv);
                    u = dl > 1e-9f ? dv / dl : new Vector2(0f, 1f);
                    qa = a.center + u * a.radius;
                    gap = dl - a.radius - rb;
                }
                else
                {
                    float bd = BoundaryClosest(a, c, out qa, out Vector2 en);
                    bool inside = a.closed && (a.convex ? InsideConvex(a, c) : Crossing(a, c));
                    if (inside)
                    {
                        u = bd > 1e-9f ? (qa - c) / bd : en;
                        r.pointA = qa;
                        r.pointB = c - u * rb;
                        r.distance = -(bd + rb);
                        r.normal = u;
                        return r;
                    }
                    if (bd > 1e-9f) u = (c - qa) / bd;
                    else u = a.closed || Dot(en, c - qa) >= 0f ? en : -en;
                    gap = bd - rb;
                }
                r.pointA = qa;
                r.pointB = c - u * rb;
                r.distance = gap;
                r.normal = gap >= 0f ? -u : u;
                return r;
            }
            if (a.circle)
            {
                var swapped = Distance(b, a);
                r.pointA = swapped.pointB;
                r.pointB = swapped.pointA;
                r.distance = swapped.distance;
                r.normal = -swapped.normal;
                return r;
            }
            if (!Overlaps(a, b))
            {
                float best = float.PositiveInfinity;
                Vector2 pa = default, pb = default, na = new Vector2(0f, 1f);
                for (int i = 0; i < a.edgeCount; i++)
                {
                    for (int j = 0; j < b.edgeCount; j++)
                    {
                        ClosestSegmentSegment(a.ea[i], a.eb[i], b.ea[j], b.eb[j], out Vector2 c1, out Vector2 c2);
                        float d2 = Dot(c1 - c2, c1 - c2);
                        if (d2 < best) { best = d2; pa = c1; pb = c2; na = a.en[i]; }
                    }
                }
                float dist = (float)Math.Sqrt(best);
                r.pointA = pa;
                r.pointB = pb;
                r.distance = dist;
                r.normal = dist > 1e-9f ? (pa - pb) / dist : -na;
                return r;
            }
            // Overlapped: the smallest push of B out of A over the edge normals of both shapes.
            float depth = float.PositiveInfinity;
            Vector2 dir = new Vector2(0f, 1f);
            for (int pass = 0; pass < 2; pass++)
            {
                var s = pass == 0 ? a : b;
                for (int i = 0; i < s.edgeCount; i++)
                {
                    var axis = s.en[i];
                    Project(a, axis, out float a0, out float a1);
                    Project(b, axis, out float b0, out float b1);
                    float plus = a1 - b0;
                    float minus = b1 - a0;
                    if (plus < depth) { depth = plus; dir = axis; }
                    if (minus < depth) { depth = minus; dir = -axis; }
                }
            }
            float low = float.PositiveInfinity;
            Vector2 deepest = b.pts[0];
            for (int i = 0; i < b.count; i++)
            {
                float d = Dot(b.pts[i], dir);
                if (d < low) { low = d; deepest = b.pts[i]; }
            }
            r.pointB = deepest;
            r.pointA = deepest + dir * depth;
            r.distance = -depth;
            r.normal = dir;
            return r;
        }

        static bool InsideConvex(Shape2D s, Vector2 p)
        {
            for (int i = 0; i < s.edgeCount; i++)
                if (Dot(s.en[i], p - s.ea[i]) > 0f) return false;
            return true;
        }
    }
}
