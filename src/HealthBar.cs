/*
 * Shows a player's remaining lives as a row of pips that follows the player on screen. Init must
 * run first: it caches the RectTransforms, hides the bar when lives are disabled, and otherwise
 * rebuilds one pip per starting life, tinted with the character color. UpdatePips sets pip
 * visibility by count, and ShowPips and HidePips animate the pips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	public Player player;
	public Transform followTarget;

	public HealthPip healthPipPrefab;
	public Transform healthPipRoot;
	private List<HealthPip> healthPips = new List<HealthPip>();

	private RectTransform rectTransform;
	private RectTransform parentRect;
	private Canvas canvas;
	private bool _isDisplayed = false;

	public bool IsDisplayed
	{
		get { return _isDisplayed; }
		set
		{
			_isDisplayed = value;
			gameObject.SetActive(value);
		}
	}

	public void Init(Player player, Transform followTarget)
	{
		this.player = player;
		this.followTarget = followTarget;

		rectTransform = GetComponent<RectTransform>();
		parentRect = transform.parent.GetComponent<RectTransform>();

		// With lives disabled no pips are rebuilt, and Update does no positioning because
		// IsDisplayed is false.
		if (!Singleton<SettingsManager>.Instance.PlayersHaveLives)
		{
			IsDisplayed = false;
			return;
		}

		IsDisplayed = true;

		// Destroys the pips from an earlier Init so repeated calls don't stack extra pips.
		if (healthPips.Count > 0)
		{
			foreach (HealthPip pip in healthPips)
			{
				Destroy(pip.gameObject);
			}

			healthPips.Clear();
		}

		for (int i = 0; i < Singleton<SettingsManager>.Instance.numStartingLives; i++)
		{
			HealthPip pip = Instantiate(healthPipPrefab, healthPipRoot);
			healthPips.Add(pip);
		}

		foreach (HealthPip pip in healthPips)
		{
			pip.SetColor(player.character.Color);
		}
	}

	private void Update()
	{
		if (!IsDisplayed) return;

		if (followTarget != null)
		{
			// Projects a point 3 units toward negative z from the target into screen space, then
			// converts it into the parent's local space.
			Vector2 followPos = Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(followTarget.transform.position + new Vector3(0, 0, -3f));

			Vector2 localPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, followPos, Singleton<Camera3D>.Instance.gameCamera, out localPos);
			transform.localPosition = localPos;
		}
	}

	public void UpdatePips(int numPips)
	{
		for (int i = 0; i < healthPips.Count; i++)
		{
			// A pip stays visible when its index is below numPips; with 3 pips and numPips 2, only
			// the third is hidden.
			healthPips[i].SetVisible(i < numPips);
		}
	}

	public void ShowPips(bool immediate = false)
	{
		if (immediate)
		{
			foreach (HealthPip pip in healthPips)
			{
				if (pip.IsVisible)
					pip.ShowPip();
			}
		}
		else
		{
			StartCoroutine(ShowPipsRoutine());
		}
	}

	private IEnumerator ShowPipsRoutine()
	{
		float delayBetweenPips = 0.1f;

		foreach (HealthPip pip in healthPips)
		{
			if (pip.IsVisible)
			{
				pip.ShowPip();
				// The wait follows visible pips only, so hidden pips add no gap to the sequence.
				yield return new WaitForSecondsRealtime(delayBetweenPips);
			}
		}
	}

	public void HidePips(float duration = 0f)
	{
		foreach (HealthPip pip in healthPips)
		{
			pip.HidePip(duration);
		}
	}
}
