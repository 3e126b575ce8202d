/*
 * A portal whose Flash call briefly tints the exit mesh and its ground glow and changes the child
 * ScrollingUV's scroll speed. Update then eases all three back to their resting values over
 * flashDuration. Start caches the renderers, the resting colours and the scroll speed, and derives
 * thickness from the box collider.
 */
using UnityEngine;

public class Teleportal : MonoBehaviour
{
	private void Start()
	{
		BoxCollider2D box = base.GetComponent<BoxCollider2D>();
		// thickness is the collider's top edge in local Y: half its height plus its vertical
		// offset. For example, size.y 2 and offset.y 0.5 give 1.5.
		this.thickness = box.size.y * 0.5f + box.offset.y;
		this.rend = base.transform.Find("Teleport_Wall_Exit").GetComponent<Renderer>();
		this.glowRend = this.rend.transform.Find("GroundGlow").GetComponent<Renderer>();
		this.initColor = this.rend.material.GetColor("_Color");
		// The ground glow keeps the hue and saturation of the portal colour, with brightness fixed
		// at 0.25.
		HSBColor glowHsb = HSBColor.FromColor(this.initColor);
		glowHsb.b = 0.25f;
		this.initGlowColor = HSBColor.ToColor(glowHsb);
		this.glowRend.material.SetColor("_Color", this.initGlowColor);
		this.scrollingUV = base.transform.GetComponentInChildren<ScrollingUV>();
		this.initScrollSpeed = this.scrollingUV.scrollSpeed;
	}

	private void Update()
	{
		if (this.flashTime > 0f)
		{
			this.flashTime -= Time.deltaTime;
			// flashTime counts down from flashDuration, so the lerp factor falls from 1 toward 0
			// and each value moves from its flash state back to rest.
			this.rend.material.SetColor("_Color", Color.Lerp(this.initColor, this.flashColor, Easing.EaseOut(this.flashTime / Teleportal.flashDuration)));
			this.glowRend.material.SetColor("_Color", Color.Lerp(this.initGlowColor, this.glowColor, Easing.EaseOut(this.flashTime / Teleportal.flashDuration)));
			this.scrollingUV.scrollSpeed = Vector2.Lerp(this.initScrollSpeed, this.flashScrollSpeed, Easing.EaseOut(this.flashTime / Teleportal.flashDuration));
		}
	}

	/// <summary>
	/// Calling Flash during a flash resets the timer, so the new colour takes over at full
	/// strength.
	/// </summary>
	public void Flash(Color inputColor)
	{
		this.flashTime = Teleportal.flashDuration;
		this.flashColor = inputColor;
		HSBColor glowHsb = HSBColor.FromColor(inputColor);
		glowHsb.b = 0.25f;
		this.glowColor = HSBColor.ToColor(glowHsb);
	}

	public Teleportal exit;

	[HideInInspector]
	public float thickness;

	public bool isSafeForAIs = true;

	private static float flashDuration = 0.5f;

	private Color flashColor;

	private Color glowColor;

	public Color initColor;

	private Color initGlowColor;

	private float flashTime;

	private Renderer rend;

	private Renderer glowRend;

	private ScrollingUV scrollingUV;

	private Vector2 initScrollSpeed;

	private Vector2 flashScrollSpeed = new Vector2(-0.5f, 0f);
}
