/*
 * Provides static 2D vector and rotation helpers: angle and vector conversion, rotating a point
 * about a pivot, swapping the y and z components, turning a force into a velocity change, finding
 * the closest edge point of a rotated box collider, and placing a point on a circle.
 */
using UnityEngine;
using System;

//=======================================================================
// Helper methods for vectors
//-----------------------------------------------------------------------

public static class VectorExt
{
	/// <summary>
	/// Measures the angle in degrees counterclockwise from +X; 90 gives (0, 1).
	/// </summary>
	public static Vector2 VectorFromAngle(float input)
	{
		input *= Mathf.Deg2Rad;
		return new Vector2(Mathf.Cos(input), Mathf.Sin(input));
	}

	/// <summary>
	/// Atan2(x, y) measures from the +Y axis toward +X, so (1, 0) gives 90 and (0, 1) gives 0.
	/// </summary>
	public static float AngleFromVector(Vector2 input)
	{
		return Mathf.Atan2(input.x, input.y) * Mathf.Rad2Deg;
	}

	public static Quaternion RotationZFromVectorDirection(Vector2 direction)
    {
		// Subtracting 90 turns local +Y toward the direction; for (1, 0) the result is a -90
		// degree rotation, which maps +Y onto +X.
		return Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90, Vector3.forward);
	}

	public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angles) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }

	public static Vector3 FlipYAndZ (Vector3 input)
	{
		return new Vector3(input.x, input.z, input.y);
	}

	/// <summary>
	/// Returns the velocity change: amount divided by mass for Impulse, also scaled by
	/// fixedDeltaTime otherwise. For (10, 0), mass 2 and step 0.02, the result is (0.1, 0); a mass
	/// of zero gives infinite components.
	/// </summary>
	public static Vector2 AddForce(Vector2 amount, ForceMode2D forceMode = ForceMode2D.Force, float mass = 1.0f)
	{
		if (forceMode == ForceMode2D.Impulse)
		{
			return amount * (1/mass);
		}

		return amount * (1 / mass) * Time.fixedDeltaTime;
	}

	public static Vector2 ClosestPointOnBoxColliderEdge (Vector2 position, BoxCollider2D boxCollider)
	{
		// The box is built from the transform position and localScale, and the collider offset is
		// not used.
		Bounds b = new Bounds();
		b.size = new Vector2(boxCollider.size.x * boxCollider.transform.localScale.x, boxCollider.size.y * boxCollider.transform.localScale.y);
		b.center = (Vector2)boxCollider.transform.position;

		// Unrotates the point about the box centre, so the tests below work against an
		// axis-aligned box.
		Vector2 localPosition = RotatePointAroundPivot(position, b.center, new Vector3(0.0f, 0.0f, -boxCollider.transform.eulerAngles.z));

		Vector2 finalPosition = Vector2.zero;

		// An inside point snaps to the nearest of the four edges. For a box centred at the origin
		// with size (4, 2), the point (1.5, 0.2) is 0.5 from the right edge, the smallest
		// distance, so it becomes (2, 0.2).
		if (b.Contains(localPosition))
        {
			float delta = Mathf.Abs(localPosition.x - b.min.x);
			finalPosition = new Vector2(b.min.x, localPosition.y);

            if (Mathf.Abs(b.max.x - localPosition.x) < delta)
            {
				delta = Mathf.Abs(b.max.x - localPosition.x);
				finalPosition = new Vector2(b.max.x, localPosition.y);
			}

            if (Mathf.Abs(b.max.y - localPosition.y) < delta)
            {
				delta = Mathf.Abs(b.max.y - localPosition.y);
				finalPosition = new Vector2(localPosition.x, b.max.y);
			}

            if (Mathf.Abs(b.min.y - localPosition.y) < delta)
            {
				delta = Mathf.Abs(b.min.y - localPosition.y);
				finalPosition = new Vector2(localPosition.x, b.min.y);
			}
		} 
		else
        {
			// A point outside the box maps to the nearest point on its boundary.
			finalPosition = b.ClosestPoint(localPosition);
        }

		// Rotates the result back into world orientation around the same centre.
		return RotatePointAroundPivot(finalPosition, b.center, new Vector3(0.0f, 0.0f, boxCollider.transform.eulerAngles.z));
	}

	public static Vector2 GetPointOnCircle(float angle, float radius)
    {
		angle *= Mathf.Deg2Rad;
		// The point is relative to the origin, with the angle in degrees; 90 with radius 2 gives
		// (0, 2).
		return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
    }
}
