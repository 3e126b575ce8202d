using UnityEngine;

// Token: 0x02000469 RID: 1129
public class Teleportal : MonoBehaviour
{
	// Token: 0x06001538 RID: 5432 RVA: 0x00086A90 File Offset: 0x00084C90
	private void Start()
	{
		BoxCollider2D component = base.GetComponent<BoxCollider2D>();
		// Distance from the pivot to the collider's top edge. For example, size.y 2 and offset.y
		// 0.5 give 1 + 0.5 = 1.5.
		this.thickness = component.size.y * 0.5f + component.offset.y;
		this.rend = base.transform.Find("Teleport_Wall_Exit").GetComponent<Renderer>();
		this.glowRend = this.rend.transform.Find("GroundGlow").GetComponent<Renderer>();
		this.initColor = this.rend.material.GetColor("_Color");
		// The ground glow is the wall colour at brightness 0.25. Flash applies the same rule to
		// the flash colour.
		HSBColor hsbcolor = HSBColor.FromColor(this.initColor);
		hsbcolor.b = 0.25f;
		this.initGlowColor = HSBColor.ToColor(hsbcolor);
		this.glowRend.material.SetColor("_Color", this.initGlowColor);
		this.scrollingUV = base.transform.GetComponentInChildren<ScrollingUV>();
		this.initScrollSpeed = this.scrollingUV.scrollSpeed;
	}

	// Token: 0x06001539 RID: 5433 RVA: 0x00086B78 File Offset: 0x00084D78
	private void Update()
	{
		// flashTime counts down from 0.5 s. The blend eases from the flash colour, glow and
		// reversed scroll speed back toward the resting values.
		if (this.flashTime > 0f)
		{
			this.flashTime -= Time.deltaTime;
			this.rend.material.SetColor("_Color", Color.Lerp(this.initColor, this.flashColor, Easing.EaseOut(this.flashTime / Teleportal.flashDuration)));
			this.glowRend.material.SetColor("_Color", Color.Lerp(this.initGlowColor, this.glowColor, Easing.EaseOut(this.flashTime / Teleportal.flashDuration)));
			this.scrollingUV.scrollSpeed = Vector2.Lerp(this.initScrollSpeed, this.flashScrollSpeed, Easing.EaseOut(this.flashTime / Teleportal.flashDuration));
		}
	}

	// Token: 0x0600153A RID: 5434 RVA: 0x00086C58 File Offset: 0x00084E58
	public void Flash(Color inputColor)
	{
		// Calling this during a flash restarts the full half second with the new colour.
		this.flashTime = Teleportal.flashDuration;
		this.flashColor = inputColor;
		HSBColor hsbcolor = HSBColor.FromColor(inputColor);
		hsbcolor.b = 0.25f;
		this.glowColor = HSBColor.ToColor(hsbcolor);
	}

	// Token: 0x04001785 RID: 6021
	public Teleportal exit;

	// Token: 0x04001786 RID: 6022
	[HideInInspector]
	public float thickness;

	// Token: 0x04001787 RID: 6023
	public bool isSafeForAIs = true;

	// Token: 0x04001788 RID: 6024
	private static float flashDuration = 0.5f;

	// Token: 0x04001789 RID: 6025
	private Color flashColor;

	// Token: 0x0400178A RID: 6026
	private Color glowColor;

	// Token: 0x0400178B RID: 6027
	public Color initColor;

	// Token: 0x0400178C RID: 6028
	private Color initGlowColor;

	// Token: 0x0400178D RID: 6029
	private float flashTime;

	// Token: 0x0400178E RID: 6030
	private Renderer rend;

	// Token: 0x0400178F RID: 6031
	private Renderer glowRend;

	// Token: 0x04001790 RID: 6032
	private ScrollingUV scrollingUV;

	// Token: 0x04001791 RID: 6033
	private Vector2 initScrollSpeed;

	// Token: 0x04001792 RID: 6034
	private Vector2 flashScrollSpeed = new Vector2(-0.5f, 0f);
}
