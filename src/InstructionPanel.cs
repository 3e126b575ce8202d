/*
 * Shows a controls panel for one Rewired player, choosing keyboard or controller graphics based on
 * whether that player has a valid joystick. It then fades and scales the panel in after a delay.
 * Awake starts it hidden with zero alpha, and Hide only deactivates the object.
 */
using DG.Tweening;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InstructionPanel : MonoBehaviour
{
	public GameObject iconKeyboard;
	public GameObject iconController;

	public GameObject moveKeyboard;
	public GameObject moveController;

	private CanvasGroup canvasGroup;
	private Rewired.Player rewiredPlayer;

    private void Awake()
    {
		 canvasGroup = GetComponent<CanvasGroup>();
		 canvasGroup.alpha = 0;
		 gameObject.SetActive(false);
	}

	public void Show(Rewired.Player rewiredPlayer, float delay = 0f)
	{
		if (rewiredPlayer == null)
			return;

		this.rewiredPlayer = rewiredPlayer;

		gameObject.SetActive(true);

		// Keeps the panel invisible until the delayed fade begins.
		canvasGroup.alpha = 0;

		if (GameManager.Instance.DoesPlayerHaveValidJoystick(rewiredPlayer))
        {
			moveKeyboard.SetActive(false);
			iconKeyboard.SetActive(false);

			moveController.SetActive(true);
			iconController.SetActive(true);

			foreach (ButtonPrompt bp in transform.GetComponentsInChildren<ButtonPrompt>())
            {
				bp.Init(rewiredPlayer);
            }
        }
        else
        {
			moveKeyboard.SetActive(true);
			iconKeyboard.SetActive(true);

			moveController.SetActive(false);
			iconController.SetActive(false);

			foreach (ButtonPrompt bp in transform.GetComponentsInChildren<ButtonPrompt>())
			{
				bp.Init(rewiredPlayer);
			}
		}

		// Every requested delay gets an extra 0.1 s, and the wait uses real time, so a zero
		// timeScale doesn't stall it.
		StartCoroutine(ShowAnimated(delay + 0.1f));
	}

	IEnumerator ShowAnimated(float delay)
    {
		yield return new WaitForSecondsRealtime(delay);

		canvasGroup.alpha = 0f;
		canvasGroup.DOFade(1f, 0.16f);

		transform.localScale = Vector3.one;
		// From() tweens the scale from 0.8 up to the scale of one set just above.
		transform.DOScale(0.8f, 0.16f).From().SetEase(Ease.OutBack);
	}

	public void Hide()
    {
		gameObject.SetActive(false);
	}
}
