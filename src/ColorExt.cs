using UnityEngine;

public static class ColorExt
{
	/// <summary>
	/// The same colour with another alpha.
	/// </summary>
	public static Color SetAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	/// <summary>
	/// Sets the alpha of the material's main colour and keeps its hue.
	/// </summary>
	public static void SetAlpha(this Material material, float alpha)
	{
		material.color = material.color.SetAlpha(alpha);
	}
}
