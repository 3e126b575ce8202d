// Stands in for the A* Pathfinding Project's path types (Pathfinding namespace): Path, ABPath
// (an A* search from the node nearest the start to the reachable node nearest the end), RandomPath
// (a reachable node about searchLength away) and FleePath (a reachable node about searchLength
// away that lies far from the point to avoid). Costs are world units times 1000, plus the seeker's
// tag entry costs. Paths requested through a Seeker are computed after this frame's Update and
// handed to their callbacks then. Written for this project from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState
    {
        NotCalculated = 0,
        Error = 1,
        Complete = 2,
        Partial = 3,
    }

    public enum PathState
    {
        Created = 0,
        PathQueue = 1,
        Processing = 2,
        ReturnQueue = 3,
        Returned = 4,
    }

    /// <summary>A path request and, once computed, its result.</summary>
    public abstract class Path
    {
        /// <summary>Called when the path has been computed (after the seeker's modifiers).</summary>
        public OnPathDelegate callback;

        /// <summary>The nodes of the path, first to last.</summary>
        public List<GraphNode> path = new List<GraphNode>();

        /// <summary>The points of the path, first to last (modifiers change these).</summary>
        public List<Vector3> vectorPath = new List<Vector3>();

        /// <summary>Which nodes may be used; the seeker sets its graphMask here.</summary>
        public NNConstraint nnConstraint = NNConstraint.Default;

        /// <summary>Tags that may be entered (bit per tag).</summary>
        public int enabledTags = -1;

        /// <summary>Extra cost of entering a node with each tag.</summary>
        public uint[] tagPenalties = new uint[32];

        public float heuristicScale = 1f;

        public float duration;
        public int searchedNodes;

        public PathCompleteState CompleteState { get; protected set; }

        public PathState PipelineState { get; internal set; }

        public bool error => CompleteState == PathCompleteState.Error;

        public string errorLog { get; private set; } = "";

        public bool IsDone() => PipelineState == PathState.Returned;

        /// <summary>Length of vectorPath in world units.</summary>
        public float GetTotalLength()
        {
            if (vectorPath == null) return float.PositiveInfinity;
            float total = 0f;
            for (int i = 0; i < vectorPath.Count - 1; i++) total += Vector3.Distance(vectorPath[i], vectorPath[i + 1]);
            return total;
        }

        public void FailWithError(string msg)
        {
            errorLog += msg;
            CompleteState = PathCompleteState.Error;
        }

        internal void Compute(AstarData data)
        {
            PipelineState = PathState.Processing;
            var started = DateTime.UtcNow;
            path.Clear();
            vectorPath.Clear();
            if (data == null || data.graphs.Length == 0)
                FailWithError("No graphs to search (is there an AstarPath with graphs in the scene?)");
            else
                Calculate(data);
            duration = (float)(DateTime.UtcNow - started).TotalMilliseconds;
        }

        internal abstract void Calculate(AstarData data);

        internal bool CanTraverse(GraphNode node) =>
            node != null && node.Walkable && ((enabledTags >> (int)node.Tag) & 1) != 0;

        internal uint EntryCost(GraphNode node, uint connectionCost)
        {
            uint tag = node.Tag;
            uint penalty = tagPenalties != null && tag < tagPenalties.Length ? tagPenalties[tag] : 0u;
            return connectionCost + penalty + node.Penalty;
        }

        /// <summary>Sets path and vectorPath from the search parents, ending at end.</summary>
        internal void Trace(GraphNode end, Dictionary<GraphNode, GraphNode> parents)
        {
            var nodes = new List<GraphNode>();
            for (var n = end; n != null; n = parents.TryGetValue(n, out var p) ? p : null)
                nodes.Add(n);
            nodes.Reverse();
            path.AddRange(nodes);
            foreach (var n in nodes) vectorPath.Add((Vector3)n.position);
        }

        /// <summary>A constraint for the start node: the path's own, with its enabled tags.</summary>
        internal NNConstraint StartConstraint()
        {
            var c = (nnConstraint ?? NNConstraint.Default).Clone();
            c.tags = enabledTags;
            return c;
        }
    }

    /// <summary>A path from a start point to an end point.</summary>
    public class ABPath : Path
    {
        public Vector3 originalStartPoint;
        public Vector3 originalEndPoint;
        public Vector3 startPoint;
        public Vector3 endPoint;
        public GraphNode startNode;
        public GraphNode endNode;

        protected virtual bool hasEndPoint => true;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var p = new ABPath();
            p.Setup(start, end, callback);
            return p;
        }

        protected void Setup(Vector3 start, Vector3 end, OnPathDelegate callbackDelegate)
        {
            callback = callbackDelegate;
            originalStartPoint = startPoint = start;
            originalEndPoint = endPoint = end;
        }

        /// <summary>Finds the start node; false (and an error) if there is none.</summary>
        protected bool FindStart(AstarData data)
        {
            var nn = data.GetNearest(originalStartPoint, StartConstraint());
            startNode = nn.node;
            if (startNode == null)
            {
                FailWithError("Could not find a node close to the start point");
                return false;
            }
            startPoint = nn.clampedPosition;
            return true;
        }

        internal override void Calculate(AstarData data)
        {
            if (!FindStart(data)) return;

            // The end node is the node nearest the end point among those reachable from the start.
            var endConstraint = StartConstraint();
            endConstraint.constrainArea = true;
            endConstraint.area = (int)startNode.Area;
            var nn = data.GetNearest(originalEndPoint, endConstraint);
            endNode = nn.node;
            if (endNode == null)
            {
                FailWithError("Could not find a node close to the end point that can be reached from the start");
                return;
            }
            endPoint = nn.clampedPosition;

            var parents = Search(startNode, endNode);
            if (parents == null)
            {
                FailWithError("Searched all reachable nodes, but could not find the target");
                return;
            }
            Trace(endNode, parents);
            FinishPoints();
            CompleteState = PathCompleteState.Complete;
        }

        /// <summary>Replaces the first and last points by the closest points on the end nodes.</summary>
        protected void FinishPoints()
        {
            if (vectorPath.Count == 0) return;
            if (vectorPath.Count == 1) vectorPath.Add(vectorPath[0]);
            vectorPath[0] = startNode.ClosestPointOnNode(originalStartPoint);
            var last = path[path.Count - 1];
            vectorPath[vectorPath.Count - 1] = hasEndPoint && last == endNode
                ? last.ClosestPointOnNode(originalEndPoint)
                : (Vector3)last.position;
        }

        /// <summary>A* from start to goal; the parent links, or null when goal is not reached.</summary>
        Dictionary<GraphNode, GraphNode> Search(GraphNode start, GraphNode goal)
        {
            var g = new Dictionary<GraphNode, long> { [start] = 0 };
            var parents = new Dictionary<GraphNode, GraphNode>();
            var closed = new HashSet<GraphNode>();
            var open = new PriorityQueue<GraphNode, long>();
            Vector3 goalPos = goal.position;
            long H(GraphNode n) => (long)(Vector3.Distance(n.position, goalPos) * Int3.FloatPrecision * heuristicScale);
            open.Enqueue(start, H(start));
            var conns = new List<KeyValuePair<GraphNode, uint>>();
            while (open.TryDequeue(out var node, out _))
            {
                if (!closed.Add(node)) continue;
                searchedNodes++;
                if (node == goal) return parents;
                long gNode = g[node];
                conns.Clear();
                node.AppendConnections(conns);
                foreach (var c in conns)
                {
                    var next = c.Key;
                    if (closed.Contains(next) || !CanTraverse(next)) continue;
                    long cost = gNode + EntryCost(next, c.Value);
                    if (g.TryGetValue(next, out var old) && old <= cost) continue;
                    g[next] = cost;
                    parents[next] = node;
                    open.Enqueue(next, cost + H(next));
                }
            }
            return null;
        }
    }

    /// <summary>A path that wanders about searchLength (world units times 1000) from the start.</summary>
    public class RandomPath : ABPath
    {
        /// <summary>Cost at which the end node is chosen.</summary>
        public int searchLength;
        /// <summary>Extra cost window above searchLength from which the end node is picked.</summary>
        public int spread = 5000;
        /// <summary>0..1: how strongly the end node is picked toward aim (or, for a flee path, away from the point to avoid).</summary>
        public float aimStrength;
        /// <summary>The point to head toward when aimStrength is above zero.</summary>
        public Vector3 aim;

        protected override bool hasEndPoint => false;

        public RandomPath() { }

        /// <summary>Higher is better: how well a candidate end node fits (0..1).</summary>
        protected virtual float Fitness(Vector3 nodePosition, float maxDistance)
        {
            if (aimStrength <= 0f || maxDistance <= 0f) return 0f;
            // Closer to aim is better.
            return 1f - Vector3.Distance(nodePosition, aim) / maxDistance;
        }

        protected virtual float DistanceScale(Vector3 nodePosition) => Vector3.Distance(nodePosition, aim);

        internal override void Calculate(AstarData data)
        {
            if (!FindStart(data)) return;

            // Dijkstra from the start, up to searchLength + spread.
            long limit = (long)Math.Max(0, searchLength) + Math.Max(0, spread);
            var g = new Dictionary<GraphNode, long> { [startNode] = 0 };
            var parents = new Dictionary<GraphNode, GraphNode>();
            var closed = new List<GraphNode>();
            var closedSet = new HashSet<GraphNode>();
            var open = new PriorityQueue<GraphNode, long>();
            open.Enqueue(startNode, 0);
            var conns = new List<KeyValuePair<GraphNode, uint>>();
            while (open.TryDequeue(out var node, out var cost))
            {
                if (!closedSet.Add(node)) continue;
                closed.Add(node);
                searchedNodes++;
                conns.Clear();
                node.AppendConnections(conns);
                foreach (var c in conns)
                {
                    var next = c.Key;
                    if (closedSet.Contains(next) || !CanTraverse(next)) continue;
                    long nc = cost + EntryCost(next, c.Value);
                    if (nc > limit) continue;
                    if (g.TryGetValue(next, out var old) && old <= nc) continue;
                    g[next] = nc;
                    parents[next] = node;
                    open.Enqueue(next, nc);
                }
            }

            // Candidates: the nodes in the [searchLength, searchLength + spread] window, else the
            // farthest half of what was reached.
            var candidates = new List<GraphNode>();
            foreach (var n in closed)
                if (g[n] >= searchLength) candidates.Add(n);
            if (candidates.Count == 0)
            {
                long far = 0;
                foreach (var n in closed) far = Math.Max(far, g[n]);
                foreach (var n in closed)
                    if (n != startNode && g[n] * 2 >= far) candidates.Add(n);
            }
            if (candidates.Count == 0) candidates.Add(startNode);

            float maxDistance = 0f;
            foreach (var n in candidates) maxDistance = Math.Max(maxDistance, DistanceScale(n.position));
            GraphNode best = null;
            float bestScore = float.MinValue;
            foreach (var n in candidates)
            {
                float score = aimStrength * Fitness(n.position, maxDistance) + (1f - aimStrength) * UnityEngine.Random.value;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = n;
                }
            }

            endNode = best;
            endPoint = (Vector3)best.position;
            Trace(best, parents);
            FinishPoints();
            CompleteState = PathCompleteState.Complete;
        }
    }

    /// <summary>A path that runs about searchLength (world units times 1000) away from a point to avoid.</summary>
    public class FleePath : RandomPath
    {
        /// <summary>The point fled from.</summary>
        public Vector3 avoid;

        public static FleePath Construct(Vector3 start, Vector3 avoid, int searchLength, OnPathDelegate callback = null)
        {
            var p = new FleePath();
            p.Setup(start, start, callback);
            p.avoid = avoid;
            p.aim = avoid;
            p.searchLength = searchLength;
            p.aimStrength = 1f;
            return p;
        }

        // Farther from avoid is better.
        protected override float Fitness(Vector3 nodePosition, float maxDistance) =>
            maxDistance <= 0f ? 0f : Vector3.Distance(nodePosition, avoid) / maxDistance;

        protected override float DistanceScale(Vector3 nodePosition) => Vector3.Distance(nodePosition, avoid);
    }

    /// <summary>The paths waiting to be computed (after Update each frame).</summary>
    static class PathQueue
    {
        internal sealed class Request
        {
            public Seeker seeker;
            public Path path;
            public OnPathDelegate callback;
            public bool fromSeeker;
        }

        static readonly List<Request> s_Requests = new List<Request>();

        internal static void Add(Request r)
        {
            PathfindingLoop.Ensure();
            r.path.PipelineState = PathState.PathQueue;
            s_Requests.Add(r);
        }

        internal static void Cancel(Path p)
        {
            s_Requests.RemoveAll(r => r.path == p);
        }

        internal static void Clear() => s_Requests.Clear();

        internal static void ProcessAll()
        {
            while (s_Requests.Count > 0)
            {
                var r = s_Requests[0];
                s_Requests.RemoveAt(0);
                // A seeker destroyed meanwhile drops its request.
                if (r.fromSeeker && r.seeker == null) continue;
                try
                {
                    var active = AstarPath.active;
                    r.path.Compute(active != null ? active.data : null);
                }
                catch (Exception e)
                {
                    r.path.FailWithError(e.Message);
                    EngineHost.ReportException(e);
                }
                if (r.fromSeeker) r.seeker.OnPathComputed(r.path, r.callback);
                else
                {
                    r.path.PipelineState = PathState.Returned;
                    try { r.path.callback?.Invoke(r.path); }
                    catch (Exception e) { EngineHost.ReportException(e); }
                }
            }
        }
    }
}
