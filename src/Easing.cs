using UnityEngine;

/// <summary>
/// Easing curves over a 0..1 progress value; each returns 0 at 0 and 1 at 1.
/// </summary>
public static class Easing
{
    public static float EaseIn(float t)
    {
        return t * t;
    }

    public static float EaseOut(float t)
    {
        return 1f - (1f - t) * (1f - t);
    }

    public static float EaseInOut(float t)
    {
        return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
    }

    public static float CubicIn(float t)
    {
        return t * t * t;
    }

    public static float CubicOut(float t)
    {
        float u = 1f - t;
        return 1f - u * u * u;
    }

    public static float CubicInOut(float t)
    {
        return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
    }

    public static float QuartIn(float t)
    {
        return t * t * t * t;
    }

    public static float QuartOut(float t)
    {
        float u = 1f - t;
        return 1f - u * u * u * u;
    }

    public static float ExpoIn(float t)
    {
        return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
    }

    /// <summary>
    /// Fast out of the start, slow through the middle, fast into the end; half way between that
    /// cubic curve and a straight line, so the pause is subtle.
    /// </summary>
    public static float SubtleOutIn(float t)
    {
        float outIn = t < 0.5f ? 0.5f * CubicOut(2f * t) : 0.5f + 0.5f * CubicIn(2f * t - 1f);
        return Mathf.Lerp(t, outIn, 0.5f);
    }
}
