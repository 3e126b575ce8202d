using UnityEngine;

/// <summary>
/// A rope drawn between two anchors. It keeps the length it had at the start: pulled apart it
/// runs straight, pushed together it sags.
/// </summary>
public class DynamicRope : MonoBehaviour
{
    public Transform startAnchor;
    public Transform endAnchor;
    public int segments = 8;

    private LineRenderer line;
    private float length;

    private void Awake()
    {
        line = GetComponent<LineRenderer>();
        length = Vector3.Distance(startAnchor.position, endAnchor.position);
        UpdateConnection();
    }

    /// <summary>
    /// Redraws the rope between where the anchors are now.
    /// </summary>
    public void UpdateConnection()
    {
        Vector3 a = startAnchor.position;
        Vector3 b = endAnchor.position;
        float span = Vector3.Distance(a, b);
        // The slack hangs as a curve whose depth grows with the length to spare; positive z is
        // down, towards the floor.
        float sag = 0.5f * Mathf.Sqrt(Mathf.Max(0f, length * length - span * span));
        line.positionCount = segments + 1;
        for (int i = 0; i <= segments; i++)
        {
            float t = (float)i / segments;
            line.SetPosition(i, Vector3.Lerp(a, b, t) + new Vector3(0f, 0f, sag * 4f * t * (1f - t)));
        }
    }
}
