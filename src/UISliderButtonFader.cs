/*
 * Adds a sliding handle whose target x is interpolated between minHandleXPos and maxHandleXPos by
 * value/maxValue. The target is set on every visuals refresh and snapped to on enable, and Update
 * eases the handle toward it in real time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UISliderButtonFader : UISliderButton
{
	static float handleSpeed = 20.0f;

	public RectTransform handle;
	public float minHandleXPos;
	public float maxHandleXPos;

	private float targetHandleXPos;

    protected override void OnEnable()
    {
		base.OnEnable();

		targetHandleXPos = Mathf.Lerp(this.minHandleXPos, this.maxHandleXPos, ((float) this.value / (float) this.maxValue));
		this.handle.anchoredPosition = new Vector2(targetHandleXPos, this.handle.anchoredPosition.y);
    }

    protected override void UpdateVisuals()
    {
		base.UpdateVisuals();

		this.targetHandleXPos = Mathf.Lerp(this.minHandleXPos, this.maxHandleXPos, ((float)this.value / (float)this.maxValue));
    }

    private void Update()
    {
        if (this.handle != null)
        {
			// Covers a fraction of the remaining gap each frame, 20 times the frame time, so the
			// handle slows as it nears the target.
			this.handle.anchoredPosition = new Vector2(Mathf.Lerp(this.handle.anchoredPosition.x, this.targetHandleXPos, Time.unscaledDeltaTime * UISliderButtonFader.handleSpeed), this.handle.anchoredPosition.y);
        }
    }
}
