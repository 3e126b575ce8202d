/*
 * Provides two static helpers: one checks whether a transform's local scale is equal on all three
 * axes, and one draws an axis-aligned rectangle with debug lines.
 */
using UnityEngine;

//=======================================================================
// Helper methods for transforms and debug drawing
//-----------------------------------------------------------------------

public static class TransformExt
{
	public static bool IsUniformScale(Transform tf)
	{
		// Uses exact float equality, so values such as 1 and 1.0001 count as non-uniform.
		if (tf.localScale.x == tf.localScale.y && tf.localScale.y == tf.localScale.z)
		{
			return true;
		}

		return false;
	}

	public static void DrawBox (Vector2 center, Vector2 size, Color color, float duration = 1.0f) 
	{
		// For center (0, 0) and size (2, 4), the corners are (-1, -2) and (1, 2); the four lines
		// are drawn for duration seconds.
		Vector2 v1 = center - (size * 0.5f);
		Vector2 v2 = center + (size * 0.5f);
		Debug.DrawLine(v1, new Vector2(v1.x, v2.y), color, duration);
		Debug.DrawLine(new Vector2(v1.x, v2.y), new Vector2(v2.x, v2.y), color, duration);
		Debug.DrawLine(new Vector2(v2.x, v2.y), new Vector2(v2.x, v1.y), color, duration);
		Debug.DrawLine(new Vector2(v2.x, v1.y), v1, color, duration);
	}


}
