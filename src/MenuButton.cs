/*
 * Restyles a menu button on UI selection events. Selecting shows the background, switches the text
 * color, sets the optional animator's Selected flag, shows the optional helper text and fires the
 * Highlighted trigger. Deselecting reverses everything except the trigger. Start applies the
 * deselected look.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class MenuButton : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler
{
	TextMeshProUGUI text;
	Image background;

	public Color textColorDeselected;
	public Color textColorSelected;

	public GameObject helperText;

	public Animator anim;
	public Animator highlightAnim;

	private void Start()
	{
		// Replaces any highlightAnim assigned in the inspector with this object's own Animator.
		highlightAnim = GetComponent<Animator>();

		background = GetComponent<Image>();
		text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
		background.enabled = false;
		text.color = textColorDeselected;

		if (anim != null)
		{
			anim.SetBool("Selected", false);
		}

		if (helperText != null)
		{
			helperText.SetActive(false);
		}
	}

	public void OnSelect(BaseEventData eventData)
	{
		background.enabled = true;
		text.color = textColorSelected;

		if (anim != null)
		{
			anim.SetBool("Selected", true);
		}

		if (helperText != null)
		{
			helperText.SetActive(true);
		}

		if (highlightAnim != null)
		{
			highlightAnim.SetTrigger("Highlighted");
		}
	}

	public void OnDeselect(BaseEventData eventData)
	{
		background.enabled = false;
		text.color = textColorDeselected;

		if (anim != null)
		{
			anim.SetBool("Selected", false);
		}

		if (helperText != null)
		{
			helperText.SetActive(false);
		}
	}

	public void OnSubmit(BaseEventData eventData)
	{

	}
}
