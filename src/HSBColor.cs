using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness (each 0..1) with alpha, for shifting a colour's
/// brightness or saturation and converting it back.
/// </summary>
[System.Serializable]
public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a = 1f)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public static HSBColor FromColor(Color color)
    {
        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);
        return new HSBColor(h, s, v, color.a);
    }

    /// <summary>
    /// Saturation and brightness are clamped to 0..1 and the hue wraps.
    /// </summary>
    public static Color ToColor(HSBColor hsbColor)
    {
        Color color = Color.HSVToRGB(Mathf.Repeat(hsbColor.h, 1f), Mathf.Clamp01(hsbColor.s), Mathf.Clamp01(hsbColor.b));
        color.a = hsbColor.a;
        return color;
    }

    public Color ToColor()
    {
        return ToColor(this);
    }
}
