/*
 * Evaluates a chain of cubic Bezier segments whose endpoints are shared between neighbours, and
 * maps distance along the chain back to the curve parameter. GetPoint and GetTangent split a
 * global t in [0,1] evenly across segments, so equal t steps are not equal distances.
 * RebuildArcLengthTable samples GetPoint into a cumulative-distance table that GetTByDistance and
 * GetPointByDistance depend on. It must run before distance lookups and again after any control
 * point moves.
 */
using UnityEngine;

public class BezierCurve : MonoBehaviour
{
	[Tooltip("All control points, must be 4 + 3n in length (e.g. 4, 7, 10, 13, ...).")]
	public Transform[] controlPoints;

	private float[] arcDistances;

	private float[] arcTValues;

	public float TotalLength { get; private set; }

	public int CurveCount
	{
		get
		{
			if (controlPoints == null || controlPoints.Length < 4)
				return 0;
			// Each segment adds three points after the first. For example, 7 points give (7-1)/3 =
			// 2 segments, and any leftover points beyond 4+3n are ignored by the integer division.
			return (controlPoints.Length - 1) / 3;
		}
	}

	public Vector3 GetPoint(float t)
	{
		if (CurveCount == 0)
			return transform.position;
		t = Mathf.Clamp01(t);
		float u = t * CurveCount;
		// The Min keeps t = 1 inside the last segment. With 2 segments, u = 2 floors to 2, is
		// capped to 1, and localT becomes 1.
		int idx = Mathf.Min(Mathf.FloorToInt(u), CurveCount - 1);
		float localT = u - idx;
		// Segment i starts at point 3i. Segment 1 therefore uses points 3 to 6 and shares point 3
		// with segment 0.
		int cp = idx * 3;
		return GetBezierPoint(
			controlPoints[cp].position,
			controlPoints[cp + 1].position,
			controlPoints[cp + 2].position,
			controlPoints[cp + 3].position,
			localT
		);
	}

	public Vector3 GetTangent(float t)
	{
		if (CurveCount == 0)
			return transform.forward;
		t = Mathf.Clamp01(t);
		float u = t * CurveCount;
		int idx = Mathf.Min(Mathf.FloorToInt(u), CurveCount - 1);
		float localT = u - idx;
		int cp = idx * 3;
		return GetBezierTangent(
			controlPoints[cp].position,
			controlPoints[cp + 1].position,
			controlPoints[cp + 2].position,
			controlPoints[cp + 3].position,
			localT
		);
	}

	private Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1f - t;
		return u * u * u * p0
				+ 3f * u * u * t * p1
				+ 3f * u * t * t * p2
				+ t * t * t * p3;
	}

	private Vector3 GetBezierTangent(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1f - t;
		// Derivative of the cubic. Its length grows with control-point spacing and is not
		// normalized.
		return 3f * u * u * (p1 - p0)
				+ 6f * u * t * (p2 - p1)
				+ 3f * t * t * (p3 - p2);
	}

	public void RebuildArcLengthTable(int samples = 300)
	{
		if (CurveCount == 0)
		{
			TotalLength = 0f;
			return;
		}

		// Distances are sums of straight chords between samples, so TotalLength comes out slightly
		// under the true arc length. More samples narrow the gap.
		arcDistances = new float[samples + 1];
		arcTValues = new float[samples + 1];

		arcDistances[0] = 0f;
		arcTValues[0] = 0f;

		Vector3 lastPos = GetPoint(0f);
		float currentLength = 0f;

		for (int i = 1; i <= samples; i++)
		{
			float t = (float)i / samples;
			Vector3 currentPos = GetPoint(t);
			currentLength += Vector3.Distance(lastPos, currentPos);

			arcDistances[i] = currentLength;
			arcTValues[i] = t;
			lastPos = currentPos;
		}

		TotalLength = currentLength;
	}

	public float GetTByDistance(float d)
	{
		// Returns 0 until RebuildArcLengthTable has filled the table.
		if (arcDistances == null || arcDistances.Length <= 1)
			return 0f;

		if (d <= 0f)
			return 0f;
		if (d >= TotalLength)
			return 1f;

		int low = 0, high = arcDistances.Length - 1;

		// The search ends with arcDistances[low] < d <= arcDistances[high] in adjacent entries.
		// This guarantees segmentLength is positive, and the t values are then linearly
		// interpolated between the two entries.
		while (high - low > 1)
		{
			int mid = (low + high) / 2;
			if (arcDistances[mid] < d)
				low = mid;
			else
				high = mid;
		}

		float segmentLength = arcDistances[high] - arcDistances[low];
		float fraction = (d - arcDistances[low]) / segmentLength;

		return Mathf.Lerp(arcTValues[low], arcTValues[high], fraction);
	}

	public Vector3 GetPointByDistance(float d)
	{
		return GetPoint(GetTByDistance(d));
	}
}
