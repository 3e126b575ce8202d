/*
 * Plays the tram bell attached to this object when something enters its trigger, at most once
 * every six seconds by TimeKeeper time.
 */
using UnityEngine;

public class TramBellDetector : MonoBehaviour
{
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (Singleton<TimeKeeper>.Instance.TimeSince(this.bellTimestamp) < TramBellDetector.bellCooldown)
		{
			return;
		}
		this.bellTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;
		Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/environment/tram_bell", base.gameObject);
	}

	private float bellTimestamp;

	private static float bellCooldown = 6f;
}
