/*
 * A path modifier at order 49. For paths of more than two points whose last grid node lacks
 * connections to all eight neighbours, it removes the final waypoint, so the path stops one point
 * short.
 */
using Pathfinding;
using UnityEngine;

public class PathEdgeModifier : MonoModifier
{
	public override int Order => 49;

	public override void Apply(Pathfinding.Path path)
	{
		if (!path.error && path.vectorPath != null && path.vectorPath.Count > 2 && !(path.path[path.path.Count - 1] as GridNode).HasConnectionsToAllEightNeighbours)
		{
			path.vectorPath.RemoveAt(path.vectorPath.Count - 1);
		}
	}
}
