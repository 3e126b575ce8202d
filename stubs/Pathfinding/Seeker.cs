// Stands in for the A* Pathfinding Project's Seeker component and path modifiers (Pathfinding
// namespace): StartPath queues a path for the active AstarPath with the seeker's graph mask,
// traversable tags and tag entry costs; once it is computed (after this frame's Update) the
// enabled MonoModifiers on the same object are applied in ascending Order, then the callbacks run.
// SimpleSmoothModifier subdivides and smooths vectorPath. Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>Requests paths for its GameObject and post-processes them with the modifiers beside it.</summary>
    public class Seeker : VersionedMonoBehaviour
    {
        /// <summary>The graphs paths may use.</summary>
        public GraphMask graphMask = GraphMask.everything;

        /// <summary>The tags paths may enter (bit per tag).</summary>
        public int traversableTags = -1;

        /// <summary>Extra cost (world units times 1000) of entering a node with each tag.</summary>
        public uint[] tagEntryCosts = new uint[32];

        /// <summary>Called for every path this seeker completes, after the per-request callback.</summary>
        [NonSerialized]
        public OnPathDelegate pathCallback;

        [NonSerialized]
        Path m_Path;

        public Path StartPath(Path p) => StartPath(p, null);

        /// <summary>
        /// Queues p (cancelling this seeker's unfinished request); it is computed after this frame's
        /// Update, then the modifiers run, then p.callback and callback are called.
        /// </summary>
        public Path StartPath(Path p, OnPathDelegate callback)
        {
            if (p == null) return null;
            if (m_Path != null && !m_Path.IsDone())
            {
                PathQueue.Cancel(m_Path);
                m_Path.FailWithError("Canceled by a newer path request");
            }
            if (p.nnConstraint == null) p.nnConstraint = NNConstraint.Default;
            p.nnConstraint.graphMask = graphMask;
            p.enabledTags = traversableTags;
            p.tagPenalties = (uint[])(tagEntryCosts ?? new uint[32]).Clone();
            m_Path = p;
            PathQueue.Add(new PathQueue.Request { seeker = this, path = p, callback = callback, fromSeeker = true });
            return p;
        }

        /// <summary>Runs the modifiers on p (lowest Order first).</summary>
        public void RunModifiers(Path p)
        {
            var mods = new List<MonoModifier>();
            foreach (var m in GetComponents<MonoModifier>())
                if (m != null && m.enabled) mods.Add(m);
            mods.Sort((a, b) => a.Order.CompareTo(b.Order));
            foreach (var m in mods)
            {
                try { m.Apply(p); }
                catch (Exception e) { EngineHost.ReportException(e); }
            }
        }

        internal void OnPathComputed(Path p, OnPathDelegate callback)
        {
            if (!p.error) RunModifiers(p);
            p.PipelineState = PathState.Returned;
            try { p.callback?.Invoke(p); }
            catch (Exception e) { EngineHost.ReportException(e); }
            try { callback?.Invoke(p); }
            catch (Exception e) { EngineHost.ReportException(e); }
            try { pathCallback?.Invoke(p); }
            catch (Exception e) { EngineHost.ReportException(e); }
        }

        void OnDestroy()
        {
            if (m_Path != null && !m_Path.IsDone()) PathQueue.Cancel(m_Path);
        }
    }

    /// <summary>A component beside a Seeker that post-processes its paths.</summary>
    public abstract class MonoModifier : VersionedMonoBehaviour
    {
        /// <summary>Modifiers run from the lowest Order to the highest.</summary>
        public abstract int Order { get; }

        public abstract void Apply(Path path);
    }

    /// <summary>Smooths vectorPath: splits segments to at most maxSegmentLength, then pulls each inner point toward its neighbours' midpoint.</summary>
    public class SimpleSmoothModifier : MonoModifier
    {
        public bool uniformLength = true;
        public float maxSegmentLength = 2f;
        public int iterations = 2;
        public float strength = 0.5f;

        public override int Order => 50;

        public override void Apply(Path path)
        {
            if (path == null || path.error || path.vectorPath == null || path.vectorPath.Count <= 2) return;
            var pts = new List<Vector3>();
            var src = path.vectorPath;
            pts.Add(src[0]);
            for (int i = 1; i < src.Count; i++)
            {
                Vector3 a = src[i - 1], b = src[i];
                float len = Vector3.Distance(a, b);
                int parts = uniformLength && maxSegmentLength > 0f ? Math.Max(1, Mathf.CeilToInt(len / maxSegmentLength)) : 1;
                for (int k = 1; k < parts; k++) pts.Add(Vector3.Lerp(a, b, k / (float)parts));
                pts.Add(b);
            }
            for (int it = 0; it < iterations; it++)
            {
                var prev = pts.ToArray();
                for (int i = 1; i < pts.Count - 1; i++)
                {
                    Vector3 mid = (prev[i - 1] + prev[i + 1]) * 0.5f;
                    pts[i] = Vector3.Lerp(prev[i], mid, strength);
                }
            }
            src.Clear();
            src.AddRange(pts);
        }
    }
}
