using UnityEngine;

/// <summary>
/// The drawn edge of the level boundary, a closed line through its four corners, with a glow
/// over the boxed area that flashes when the boundary starts to shrink.
/// </summary>
public class LevelBoundaryLine : MonoBehaviour
{
    /// <summary>
    /// Depth of the line above the floor.
    /// </summary>
    public Vector3 zOffset = new Vector3(0f, 0f, -0.05f);
    public LineRenderer line;
    public Renderer glow;
    public Color flashColor = Color.white;
    public float flashDuration = 0.6f;

    private Color lineColor;
    private float flashTimer;

    private void Awake()
    {
        lineColor = line.startColor;
    }

    public void SetLineCorners(Vector2[] corners)
    {
        line.loop = true;
        line.positionCount = corners.Length;
        for (int i = 0; i < corners.Length; i++)
        {
            line.SetPosition(i, (Vector3)corners[i] + zOffset);
        }
    }

    /// <summary>
    /// Fits the glow over the boundary box.
    /// </summary>
    public void SetGlowSize(Vector3 position, Vector2 size)
    {
        glow.transform.position = new Vector3(position.x, position.y, zOffset.z);
        glow.transform.localScale = new Vector3(size.x, size.y, 1f);
    }

    public void HideGlow()
    {
        glow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the glow and flashes the line, fading back to its colour.
    /// </summary>
    public void Flash()
    {
        glow.gameObject.SetActive(true);
        flashTimer = flashDuration;
    }

    private void Update()
    {
        if (flashTimer <= 0f)
        {
            return;
        }
        flashTimer = Mathf.Max(0f, flashTimer - Time.deltaTime);
        Color color = Color.Lerp(lineColor, flashColor, Easing.EaseOut(flashTimer / flashDuration));
        line.startColor = color;
        line.endColor = color;
    }
}
