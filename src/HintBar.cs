/*
 * Shows one control hint at a time near a player, with a button prompt and translated text, and
 * hides it after a set duration. ShowHint checks a cooldown, a per-type limit and any active
 * alert. If all checks pass, it fills in the prompt and text, triggers the Show animation,
 * schedules the hide and restarts the cooldown. LateUpdate keeps the bar following the player
 * while a hint is showing. Init resets the counters and state for a new player.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HintBar : MonoBehaviour
{
	public enum HintType : int
	{
		None,
		Dash,
		Attack,
		Throw,
		Telekinesis,
		Teleport,
		ChipOut,
		ControlledDisc,
		Decoy
	}

	public Player player;
	public HintType currentHint;
	/// <summary>
	/// Init fills this with zero for every type except None.
	/// </summary>
	public Dictionary<HintType, int> hintCounter = new Dictionary<HintType, int>();
	public ButtonPrompt buttonPrompt;
	public TMPro.TextMeshProUGUI text;
	public Animator anim;

	private float hintTimer;
	/// <summary>
	/// Static, so every instance shares the same cooldown of seconds between hints.
	/// </summary>
	private static float minTimeBetweenHints = 3f;

	private RectTransform parentRect;

	private void Start()
	{
		parentRect = transform.parent.GetComponent<RectTransform>();
	}

	public void Init(Player player)
	{
		this.player = player;

		hintCounter.Clear();
		hintCounter = new Dictionary<HintType, int>()
		{
			{ HintType.Dash, 0 },
			{ HintType.Attack, 0 },
			{ HintType.Throw, 0 },
			{ HintType.Telekinesis, 0 },
			{ HintType.Teleport, 0 },
			{ HintType.ChipOut, 0 },
			{ HintType.ControlledDisc, 0 },
			{ HintType.Decoy, 0 }
		};

		transform.GetComponent<RectTransform>().localScale = Vector3.one;
		currentHint = HintType.None;
		hintTimer = 0f;
	}

	private void Update()
	{
		if (hintTimer >= 0f)
		{
			// Counts down in scaled time and only while nonnegative, so it settles just below
			// zero.
			hintTimer -= Time.deltaTime;
		}
	}

	private void LateUpdate()
	{
		if (currentHint == HintType.None)
			return;

		FollowCandidate();
	}

	private void FollowCandidate()
	{
		if (player != null)
		{
			Vector2 followPos = Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(player.transform.position + new Vector3(0, 0, -3f));

			Vector2 localPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, followPos, Singleton<Camera3D>.Instance.gameCamera, out localPos);
			// Raises the bar 50 units in parent local space above the projected player point.
			transform.localPosition = localPos + new Vector2(0, 50);
		}
	}

	public void ShowHint(HintType hintType, float duration = 5f)
	{
		// Only the cooldown blocks a new hint here; once the cooldown has run out, a hint that is
		// still showing is replaced.
		if (currentHint != HintType.None || hintTimer > 0f)
		{
			if (hintTimer > 0f)
				return;
		}

		RewiredController rc = player.GetComponent<RewiredController>();

		// A type is refused after it has been shown three times, because the count must be 2 or
		// less to pass. A player without a RewiredController is refused as well.
		if (rc == null || hintCounter[hintType] > 2)
		{
			Debug.Log("Too many " + hintType.ToString() + " hints. I've already shown " + hintCounter[hintType].ToString());
			return;
		}

		if (player.alertBar != null && player.alertBar.currentAlert != AlertBar.AlertType.None)
			return;

		// Cancels a pending delayed hide so it cannot cut the new hint short.
		StopAllCoroutines();
		FollowCandidate();

		switch (hintType)
		{
			case HintType.Dash:
				buttonPrompt.Init(rc.rewiredPlayer, "Dash");
				text.text = LocalizationManager.GetTranslation("hint_dash");
				break;
			case HintType.Attack:
				buttonPrompt.Init(rc.rewiredPlayer, "Swipe");
				text.text = LocalizationManager.GetTranslation("hint_slash");
				break;
			case HintType.Telekinesis:
				buttonPrompt.Init(rc.rewiredPlayer, "Throw");
				text.text = LocalizationManager.GetTranslation("hint_pullback");
				break;
			case HintType.Teleport:
				buttonPrompt.Init(rc.rewiredPlayer, "Dash");
				text.text = LocalizationManager.GetTranslation("hint_teleport");
				break;
			case HintType.Throw:
				buttonPrompt.Init(rc.rewiredPlayer, "Throw");
				text.text = LocalizationManager.GetTranslation("hint_throw");
				break;
			case HintType.ChipOut:
				buttonPrompt.Init(rc.rewiredPlayer, "Swipe");
				text.text = LocalizationManager.GetTranslation("hint_struggle");
				break;
			case HintType.ControlledDisc:
				buttonPrompt.Init(rc.rewiredPlayer, "Throw");
				text.text = LocalizationManager.GetTranslation("hint_telekinesis");
				break;
			case HintType.Decoy:
				buttonPrompt.Init(rc.rewiredPlayer, "Dash");
				text.text = LocalizationManager.GetTranslation("powerup_decoy");
				break;
		}

		hintCounter[hintType]++;
		currentHint = hintType;

		anim.ResetTrigger("Hide");
		anim.SetTrigger("Show");

		// The hide waits in real time, while the cooldown counts down in scaled time.
		HideHint(duration);

		hintTimer = minTimeBetweenHints;
	}

	public void HideHint(float delay = 0f)
	{
		StopAllCoroutines();
		StartCoroutine(HideHintAfterDelay(delay));
	}

	private IEnumerator HideHintAfterDelay(float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSecondsRealtime(delay);
		}

		anim.ResetTrigger("Show");
		anim.SetTrigger("Hide");
		currentHint = HintType.None;
		yield return new WaitForSecondsRealtime(0.2f);
	}
}
