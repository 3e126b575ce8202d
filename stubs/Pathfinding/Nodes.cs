// Stands in for the A* Pathfinding Project (Pathfinding namespace): integer positions, graph
// masks, tags, the nearest-node constraints and results, and the graph nodes (grid nodes with
// their eight grid neighbours plus custom connections, as used for teleportals). Written for this
// project from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>An integer position: world units times 1000, as the library stores node positions.</summary>
    [Serializable]
    public struct Int3 : IEquatable<Int3>
    {
        public const float FloatPrecision = 1000f;
        public const float PrecisionFactor = 0.001f;

        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static explicit operator Int3(Vector3 v) =>
            new Int3((int)Math.Round(v.x * FloatPrecision), (int)Math.Round(v.y * FloatPrecision), (int)Math.Round(v.z * FloatPrecision));

        public static implicit operator Vector3(Int3 i) => new Vector3(i.x * PrecisionFactor, i.y * PrecisionFactor, i.z * PrecisionFactor);

        public static bool operator ==(Int3 a, Int3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Int3 a, Int3 b) => !(a == b);

        public bool Equals(Int3 other) => this == other;
        public override bool Equals(object obj) => obj is Int3 o && this == o;
        public override int GetHashCode() => (x * 73856093) ^ (y * 19349669) ^ (z * 83492791);
        public override string ToString() => $"( {x}, {y}, {z})";
    }

    /// <summary>A set of graphs by index (bit i = graph i).</summary>
    [Serializable]
    public struct GraphMask : IEquatable<GraphMask>
    {
        public uint value;

        public GraphMask(uint value) { this.value = value; }

        public static GraphMask everything => new GraphMask(0xFFFFFFFFu);

        public static GraphMask FromGraphIndex(uint graphIndex) => new GraphMask(1u << (int)graphIndex);

        public static GraphMask FromGraph(NavGraph graph) => graph == null ? new GraphMask(0) : FromGraphIndex(graph.graphIndex);

        public bool Contains(int graphIndex) => graphIndex >= 0 && graphIndex < 32 && ((value >> graphIndex) & 1u) != 0;

        /// <summary>Whether the graph's index is in the mask (src passes the graph itself).</summary>
        public bool Contains(NavGraph graph) => graph != null && Contains((int)graph.graphIndex);

        public static GraphMask operator |(GraphMask a, GraphMask b) => new GraphMask(a.value | b.value);
        public static bool operator ==(GraphMask a, GraphMask b) => a.value == b.value;
        public static bool operator !=(GraphMask a, GraphMask b) => a.value != b.value;

        public bool Equals(GraphMask other) => value == other.value;
        public override bool Equals(object obj) => obj is GraphMask o && o.value == value;
        public override int GetHashCode() => (int)value;
        public override string ToString() => Convert.ToString(value, 2);
    }

    /// <summary>One of the 32 node tags.</summary>
    [Serializable]
    public struct PathfindingTag : IEquatable<PathfindingTag>
    {
        public uint value;

        public PathfindingTag(uint value) { this.value = value; }

        public static implicit operator uint(PathfindingTag tag) => tag.value;
        public static explicit operator PathfindingTag(uint value) => new PathfindingTag(value);

        public bool Equals(PathfindingTag other) => value == other.value;
        public override bool Equals(object obj) => obj is PathfindingTag o && o.value == value;
        public override int GetHashCode() => (int)value;
        public override string ToString() => value.ToString();
    }

    /// <summary>Which nodes a nearest-node query or a path may use.</summary>
    public class NNConstraint
    {
        public GraphMask graphMask = GraphMask.everything;
        public bool constrainArea;
        public int area = -1;
        public bool constrainWalkability = true;
        public bool walkable = true;
        public bool constrainTags = true;
        public int tags = -1;

        /// <summary>Walkable nodes with any tag on any graph (a new object each time).</summary>
        public static NNConstraint Default => new NNConstraint();

        /// <summary>No constraint at all (a new object each time).</summary>
        public static NNConstraint None => new NNConstraint
        {
            constrainWalkability = false,
            constrainTags = false,
            constrainArea = false,
        };

        public virtual bool SuitableGraph(int graphIndex, NavGraph graph) => graphMask.Contains(graphIndex);

        public virtual bool Suitable(GraphNode node)
        {
            if (node == null) return false;
            if (constrainWalkability && node.Walkable != walkable) return false;
            if (constrainTags && ((tags >> (int)node.Tag) & 1) == 0) return false;
            if (constrainArea && area >= 0 && node.Area != (uint)area) return false;
            return true;
        }

        internal NNConstraint Clone() => (NNConstraint)MemberwiseClone();
    }

    /// <summary>The nearest-node constraint that a graph's own GetNearest takes.</summary>
    public class NearestNodeConstraint
    {
        public enum WalkabilityConstraint
        {
            Any,
            Walkable,
            Unwalkable,
        }

        public WalkabilityConstraint walkable = WalkabilityConstraint.Walkable;
        public int tags = -1;

        public static NearestNodeConstraint None => new NearestNodeConstraint { walkable = WalkabilityConstraint.Any };

        public virtual bool Suitable(GraphNode node)
        {
            if (node == null) return false;
            if (walkable == WalkabilityConstraint.Walkable && !node.Walkable) return false;
            if (walkable == WalkabilityConstraint.Unwalkable && node.Walkable) return false;
            return ((tags >> (int)node.Tag) & 1) != 0;
        }
    }

    /// <summary>Result of AstarPath.GetNearest: the node and the closest point on it.</summary>
    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;

        public NNInfo(NNInfoInternal internalInfo)
        {
            node = internalInfo.node;
            position = internalInfo.clampedPosition;
        }
    }

    /// <summary>Result of a graph's GetNearest.</summary>
    public struct NNInfoInternal
    {
        public GraphNode node;
        public GraphNode constrainedNode;
        public Vector3 clampedPosition;
        public Vector3 constClampedPosition;

        public NNInfoInternal(GraphNode node)
        {
            this.node = node;
            constrainedNode = node;
            clampedPosition = node != null ? (Vector3)node.position : Vector3.zero;
            constClampedPosition = clampedPosition;
        }
    }

    /// <summary>A node of a graph.</summary>
    public abstract class GraphNode
    {
        internal NavGraph m_Graph;
        internal uint m_Area;
        internal int m_TmpIndex = -1;
        bool m_Walkable = true;
        uint m_Tag;

        /// <summary>World position (times 1000).</summary>
        public Int3 position;

        public int NodeIndex { get; internal set; }

        public uint Penalty { get; set; }

        public bool Walkable
        {
            get { return m_Walkable; }
            set
            {
                if (m_Walkable == value) return;
                m_Walkable = value;
                MarkAreasDirty();
            }
        }

        /// <summary>The node's tag (0..31).</summary>
        public uint Tag
        {
            get { return m_Tag; }
            set { m_Tag = value & 31u; }
        }

        /// <summary>The connected component (flood-fill area) that the node belongs to; 0 when unwalkable.</summary>
        public uint Area
        {
            get
            {
                m_Graph?.m_Data?.EnsureAreas();
                return m_Area;
            }
        }

        internal void MarkAreasDirty()
        {
            var data = m_Graph?.m_Data;
            if (data != null) data.m_AreasDirty = true;
        }

        /// <summary>The outgoing connections with their costs (world units times 1000).</summary>
        internal abstract void AppendConnections(List<KeyValuePair<GraphNode, uint>> into);

        public abstract void AddConnection(GraphNode node, uint cost);

        public abstract void RemoveConnection(GraphNode node);

        public abstract bool ContainsConnection(GraphNode node);

        /// <summary>The point on the node's surface closest to p.</summary>
        public virtual Vector3 ClosestPointOnNode(Vector3 p) => (Vector3)position;
    }

    /// <summary>A node with custom connections (links added by scripts) besides its graph's own.</summary>
    public abstract class GridNodeBase : GraphNode
    {
        internal readonly List<KeyValuePair<GraphNode, uint>> m_Custom = new List<KeyValuePair<GraphNode, uint>>();

        internal GridGraph GridGraph => m_Graph as GridGraph;

        public int NodeInGridIndex { get; internal set; }

        public int XCoordinateInGrid => GridGraph != null ? NodeInGridIndex % GridGraph.width : 0;

        public int ZCoordinateInGrid => GridGraph != null ? NodeInGridIndex / GridGraph.width : 0;

        /// <summary>Adds (or re-costs) a one-way custom connection to node.</summary>
        public override void AddConnection(GraphNode node, uint cost)
        {
            if (node == null || node == this) return;
            for (int i = 0; i < m_Custom.Count; i++)
            {
                if (m_Custom[i].Key != node) continue;
                m_Custom[i] = new KeyValuePair<GraphNode, uint>(node, cost);
                return;
            }
            m_Custom.Add(new KeyValuePair<GraphNode, uint>(node, cost));
            MarkAreasDirty();
        }

        public override void RemoveConnection(GraphNode node)
        {
            for (int i = m_Custom.Count - 1; i >= 0; i--)
            {
                if (m_Custom[i].Key != node) continue;
                m_Custom.RemoveAt(i);
                MarkAreasDirty();
            }
        }

        /// <summary>Removes the custom connections (and, if asked, the ones that lead back here).</summary>
        public void ClearCustomConnections(bool alsoReverse)
        {
            if (alsoReverse)
                foreach (var c in m_Custom)
                    c.Key.RemoveConnection(this);
            if (m_Custom.Count > 0) MarkAreasDirty();
            m_Custom.Clear();
        }

        public override bool ContainsConnection(GraphNode node)
        {
            if (node == null) return false;
            foreach (var c in m_Custom)
                if (c.Key == node) return true;
            return false;
        }

        internal override void AppendConnections(List<KeyValuePair<GraphNode, uint>> into) => into.AddRange(m_Custom);
    }

    /// <summary>A cell of a GridGraph: connects to up to eight grid neighbours plus custom links.</summary>
    public class GridNode : GridNodeBase
    {
        // Neighbour directions: 0..3 straight (-z, +x, +z, -x), 4..7 diagonal.
        internal static readonly int[] s_DX = { 0, 1, 0, -1, 1, 1, -1, -1 };
        internal static readonly int[] s_DZ = { -1, 0, 1, 0, -1, 1, 1, -1 };

        internal int m_GridConnections;

        /// <summary>Whether the node is connected to each of its eight grid neighbours (it is not at an edge).</summary>
        public bool HasConnectionsToAllEightNeighbours => (m_GridConnections & 0xFF) == 0xFF;

        public bool HasConnectionInDirection(int dir) => dir >= 0 && dir < 8 && ((m_GridConnections >> dir) & 1) != 0;

        public GridNode GetNeighbourAlongDirection(int direction)
        {
            var g = GridGraph;
            if (g == null || !HasConnectionInDirection(direction)) return null;
            return g.GetNode(XCoordinateInGrid + s_DX[direction], ZCoordinateInGrid + s_DZ[direction]);
        }

        public override bool ContainsConnection(GraphNode node)
        {
            if (base.ContainsConnection(node)) return true;
            for (int d = 0; d < 8; d++)
                if (node != null && GetNeighbourAlongDirection(d) == node) return true;
            return false;
        }

        internal override void AppendConnections(List<KeyValuePair<GraphNode, uint>> into)
        {
            var g = GridGraph;
            if (g != null && m_GridConnections != 0)
            {
                uint straight = (uint)Math.Round(g.nodeSize * Int3.FloatPrecision);
                uint diagonal = (uint)Math.Round(g.nodeSize * Int3.FloatPrecision * 1.41421356);
                int x = XCoordinateInGrid, z = ZCoordinateInGrid;
                for (int d = 0; d < 8; d++)
                {
                    if (((m_GridConnections >> d) & 1) == 0) continue;
                    var n = g.GetNode(x + s_DX[d], z + s_DZ[d]);
                    if (n != null) into.Add(new KeyValuePair<GraphNode, uint>(n, d < 4 ? straight : diagonal));
                }
            }
            base.AppendConnections(into);
        }

        public override Vector3 ClosestPointOnNode(Vector3 p)
        {
            var g = GridGraph;
            return g != null ? g.ClampToCell(this, p) : (Vector3)position;
        }
    }
}
