// Stands in for the A* Pathfinding Project's pathfinder component (the global AstarPath) and its
// graph data (Pathfinding.AstarData): the active instance, the graphs, Scan, queued graph updates
// and work items that run once per frame after Update (IsAnyGraphUpdateQueued reports pending
// ones), GetNearest across graphs, and the flood-fill areas. Written for this project.
//
// Graph data. In the engine, a level's pathfinding TextAsset holds the library's baked graphs;
// here AstarData.DeserializeGraphs reads a small JSON settings text instead and scans the graphs
// against the colliders present at that moment (so build the level's floors first):
//
//   { "graphs": [
//       { "type": "GridGraph", "name": "Level",
//         "center": [0, 0, 0],          // world centre of the grid; z = the plane the characters walk on
//         "rotation": [0, 0, 0],        // Euler degrees; zero keeps the grid in the world XY plane
//         "width": 40, "depth": 30,     // node counts along x and y
//         "nodeSize": 1,                // world units per node
//         "collisionDiameter": 1,       // obstacle test diameter, in nodes
//         "cutCorners": false,          // diagonal links past blocked corners
//         "walkableLayers": ["Floor", "MovingFloor", "WetFloor"],   // [] = walkable everywhere
//         "obstacleLayers": ["Obstacle"] } ] }
//
// Every field is optional (the defaults are those shown, width/depth 0). Graph i answers to
// GraphMask.FromGraphIndex(i); graph 0 is the level's. AstarData.SerializeGraphs writes this text.
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace Pathfinding
{
    /// <summary>The library's base for its components.</summary>
    public abstract class VersionedMonoBehaviour : MonoBehaviour
    {
    }

    /// <summary>The graphs of an AstarPath.</summary>
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        internal bool m_AreasDirty = true;

        /// <summary>The first grid graph, if any.</summary>
        public GridGraph gridGraph
        {
            get
            {
                foreach (var g in graphs)
                    if (g is GridGraph gg) return gg;
                return null;
            }
        }

        internal void AddGraph(NavGraph g)
        {
            var list = new List<NavGraph>(graphs) { g };
            graphs = list.ToArray();
            g.graphIndex = (uint)(graphs.Length - 1);
            g.m_Data = this;
            m_AreasDirty = true;
        }

        /// <summary>Replaces the graphs with those in the settings text (see the file header) and scans them.</summary>
        public void DeserializeGraphs(byte[] bytes)
        {
            foreach (var old in graphs) old.m_Data = null;
            graphs = new NavGraph[0];
            string text = bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes).Trim();
            if (text.Length > 0)
            {
                using (var doc = System.Text.Json.JsonDocument.Parse(text, new System.Text.Json.JsonDocumentOptions
                {
                    CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
                    AllowTrailingCommas = true,
                }))
                {
                    var root = doc.RootElement;
                    if (root.ValueKind == System.Text.Json.JsonValueKind.Object && root.TryGetProperty("graphs", out var list))
                        root = list;
                    if (root.ValueKind == System.Text.Json.JsonValueKind.Object)
                        ReadGraph(root);
                    else
                        foreach (var e in root.EnumerateArray()) ReadGraph(e);
                }
            }
            foreach (var g in graphs) g.Scan();
            m_AreasDirty = true;
        }

        void ReadGraph(System.Text.Json.JsonElement e)
        {
            string type = e.TryGetProperty("type", out var t) ? t.GetString() : "GridGraph";
            NavGraph g;
            switch (type)
            {
                case "GridGraph": g = new GridGraph(); break;
                default: throw new NotSupportedException("Pathfinding stand-in: unknown graph type " + type);
            }
            g.ReadSettings(e);
            AddGraph(g);
        }

        /// <summary>The nearest suitable node over the graphs the constraint allows.</summary>
        public NNInfoInternal GetNearest(Vector3 position, NNConstraint constraint)
        {
            var best = new NNInfoInternal(null);
            float bestSqr = float.MaxValue;
            for (int i = 0; i < graphs.Length; i++)
            {
                var g = graphs[i];
                if (g == null || (constraint != null && !constraint.SuitableGraph(i, g))) continue;
                var info = g.GetNearest(position, constraint);
                if (info.node == null) continue;
                float d = (info.clampedPosition - position).sqrMagnitude;
                if (d < bestSqr)
                {
                    bestSqr = d;
                    best = info;
                }
            }
            return best;
        }

        /// <summary>Recomputes the flood-fill areas (connected walkable components) if out of date.</summary>
        internal void EnsureAreas()
        {
            if (!m_AreasDirty) return;
            m_AreasDirty = false;
            var all = new List<GraphNode>();
            foreach (var g in graphs)
                g?.GetNodes(n => { n.m_TmpIndex = all.Count; all.Add(n); });
            var parent = new int[all.Count];
            for (int i = 0; i < parent.Length; i++) parent[i] = i;
            int Find(int i)
            {
                while (parent[i] != i)
                {
                    parent[i] = parent[parent[i]];
                    i = parent[i];
                }
                return i;
            }
            var conns = new List<KeyValuePair<GraphNode, uint>>();
            for (int i = 0; i < all.Count; i++)
            {
                var n = all[i];
                if (!n.Walkable) continue;
                conns.Clear();
                n.AppendConnections(conns);
                foreach (var c in conns)
                {
                    var o = c.Key;
                    int j = o.m_TmpIndex;
                    if (!o.Walkable || j < 0 || j >= all.Count || all[j] != o) continue;
                    int ri = Find(i), rj = Find(j);
                    if (ri != rj) parent[ri] = rj;
                }
            }
            var ids = new Dictionary<int, uint>();
            for (int i = 0; i < all.Count; i++)
            {
                var n = all[i];
                if (!n.Walkable)
                {
                    n.m_Area = 0;
                    continue;
                }
                int r = Find(i);
                if (!ids.TryGetValue(r, out var id))
                {
                    id = (uint)ids.Count + 1;
                    ids[r] = id;
                }
                n.m_Area = id;
            }
        }
    }

    sealed class WorkItemContext : IWorkItemContext
    {
        readonly AstarData m_Data;
        public WorkItemContext(AstarData data) { m_Data = data; }
        public void QueueFloodFill() => m_Data.m_AreasDirty = true;
    }

    /// <summary>Runs the pathfinder's queued work each frame (after Update) and resets with the engine.</summary>
    static class PathfindingLoop
    {
        static bool s_Hooked;

        internal static void Ensure()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineHost.s_UpdateHooks.Add(Tick);
            EngineHost.s_ResetHooks.Add(Reset);
        }

        static void Tick()
        {
            var active = AstarPath.active;
            if (active != null) active.FlushWorkItems();
            PathQueue.ProcessAll();
        }

        static void Reset()
        {
            AstarPath.active = null;
            PathQueue.Clear();
        }
    }
}

/// <summary>The pathfinder: holds the graphs, applies graph updates and work items, answers GetNearest.</summary>
public class AstarPath : VersionedMonoBehaviour
{
    /// <summary>The pathfinder in the scene (set in Awake).</summary>
    public static AstarPath active;

    [NonSerialized]
    public AstarData data = new AstarData();

    /// <summary>Scan the graphs in Awake (when there are any).</summary>
    public bool scanOnStartup = true;

    [NonSerialized]
    readonly List<KeyValuePair<Action<IWorkItemContext>, bool>> m_Queue = new List<KeyValuePair<Action<IWorkItemContext>, bool>>();

    [NonSerialized]
    bool m_Flushing;

    public NavGraph[] graphs => data.graphs;

    /// <summary>Whether a graph update is waiting to be applied.</summary>
    public bool IsAnyGraphUpdateQueued
    {
        get
        {
            foreach (var item in m_Queue)
                if (item.Value) return true;
            return false;
        }
    }

    void Awake()
    {
        active = this;
        PathfindingLoop.Ensure();
        if (scanOnStartup && data.graphs.Length > 0) Scan();
    }

    void OnDestroy()
    {
        if (active == this) active = null;
    }

    /// <summary>Scans every graph.</summary>
    public void Scan() => Scan(data.graphs);

    public void Scan(NavGraph graphToScan)
    {
        if (graphToScan == null) return;
        Scan(new[] { graphToScan });
    }

    public void Scan(NavGraph[] graphsToScan)
    {
        if (graphsToScan == null) return;
        foreach (var g in graphsToScan)
            if (g != null) g.Scan();
        data.m_AreasDirty = true;
    }

    /// <summary>Queues a graph update; it is applied after this frame's Update (or at FlushGraphUpdates).</summary>
    public void UpdateGraphs(GraphUpdateObject ob)
    {
        if (ob == null) return;
        PathfindingLoop.Ensure();
        m_Queue.Add(new KeyValuePair<Action<IWorkItemContext>, bool>(ctx => ApplyGraphUpdate(ob), true));
    }

    void ApplyGraphUpdate(GraphUpdateObject ob)
    {
        var graphsNow = data.graphs;
        for (int i = 0; i < graphsNow.Length; i++)
        {
            var g = graphsNow[i];
            if (g == null) continue;
            if (ob.nnConstraint != null && !ob.nnConstraint.SuitableGraph(i, g)) continue;
            g.UpdateArea(ob);
        }
        data.m_AreasDirty = true;
    }

    /// <summary>Queues work on the graphs; it runs, in order with the graph updates, after this frame's Update.</summary>
    public void AddWorkItem(Action<IWorkItemContext> callback)
    {
        if (callback == null) return;
        PathfindingLoop.Ensure();
        m_Queue.Add(new KeyValuePair<Action<IWorkItemContext>, bool>(callback, false));
    }

    public void FlushWorkItems()
    {
        if (m_Flushing) return;
        m_Flushing = true;
        try
        {
            var ctx = new WorkItemContext(data);
            while (m_Queue.Count > 0)
            {
                var item = m_Queue[0];
                m_Queue.RemoveAt(0);
                try { item.Key(ctx); }
                catch (Exception e) { EngineHost.ReportException(e); }
            }
        }
        finally
        {
            m_Flushing = false;
        }
    }

    /// <summary>The nearest node to position on any graph, with no constraint.</summary>
    public NNInfo GetNearest(Vector3 position) => GetNearest(position, NNConstraint.None);

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint) => new NNInfo(data.GetNearest(position, constraint));
}
