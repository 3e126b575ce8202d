// Stands in for the A* Pathfinding Project's Pathfinding.Util.GraphTransform: a matrix that maps
// graph space to world space, with its inverse. Written for this project.
using UnityEngine;

namespace Pathfinding.Util
{
    public class GraphTransform
    {
        public readonly Matrix4x4 matrix;
        public readonly Matrix4x4 inverseMatrix;

        public GraphTransform(Matrix4x4 matrix)
        {
            this.matrix = matrix;
            inverseMatrix = matrix.inverse;
        }

        /// <summary>Graph space to world space.</summary>
        public Vector3 Transform(Vector3 point) => matrix.MultiplyPoint3x4(point);

        /// <summary>World space to graph space.</summary>
        public Vector3 InverseTransform(Vector3 point) => inverseMatrix.MultiplyPoint3x4(point);
    }
}
