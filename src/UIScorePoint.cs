/*
 * Shows one score pip whose scale, colour and sprite mark it as scored or not. SetActive applies
 * the change either instantly or as a DOTween animation, and ResetScaleAndIcon restores the point
 * sprite and the resting scale for the last state set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIScorePoint : MonoBehaviour
{
	public Color activeColor;
	public Color inactiveColor;
	public Image image;

	public Sprite pointSprite;
	public Sprite skullSprite;

	private float scaleInactive = 1.0f;
	private float scaleActive = 1.3f;
	private float scaleSkull = 1.5f;

	private bool isActive;

	public void SetActive(bool active, bool animate = true)
    {
		if (animate)
		{
			if (active)
			{
				transform.localScale = Vector3.one * scaleActive;
				// From() plays the tween from half size up to the scaleActive just assigned, which
				// gives a pop-in.
				transform.DOScale(Vector3.one * 0.5f, 0.3f).SetEase(Ease.OutBack).From (); 
			}
			else
			{
                transform.localScale = Vector3.one * scaleSkull;
                // Starts at 2.25 and eases down to scaleSkull 1.5; that size stays until
                // ResetScaleAndIcon runs.
                transform.DOScale(Vector3.one * scaleSkull * 1.5f, 0.5f).SetEase(Ease.InExpo).From (); 
			}
		}
		else if (active)
		{
			transform.localScale = Vector3.one * scaleActive;
		}
		else
		{
			transform.localScale = Vector3.one * scaleInactive;
		}

		SetColor(active, animate);

		isActive = active;
    }

	void SetColor(bool active, bool animate)
    {
		if (image != null)
		{
			if (animate && !active)
			{
				// Finishes any running colour tween so it cannot overwrite the flash; Lerp at t=1
				// is plain white, which then fades to inactiveColor.
				image.DOComplete();
				image.color = Color.Lerp(activeColor, Color.white, 1);
				image.DOColor(inactiveColor, 0.66f).SetEase(Ease.InExpo);
			}
			else
            {
				image.color = active ? activeColor : inactiveColor;
			}
		}
        else
        {
			Debug.Log("Image is null");
		}
    }

	public void ResetScaleAndIcon()
	{
		image.sprite = pointSprite;

        if (isActive)
		{
			transform.localScale = Vector3.one * scaleActive;
		}
		else
		{
			transform.localScale = Vector3.one * scaleInactive;
		}
	}
}
