using UnityEngine;

// Token: 0x0200046D RID: 1133
public class TramBellDetector : MonoBehaviour
{
	// Token: 0x0600155B RID: 5467 RVA: 0x00087298 File Offset: 0x00085498
	private void OnTriggerEnter2D(Collider2D other)
	{
		// Rings at most once per 6 seconds, whatever enters the trigger. Entries during the
		// cooldown are dropped, not queued.
		if (Singleton<TimeKeeper>.Instance.TimeSince(this.bellTimestamp) < TramBellDetector.bellCooldown)
		{
			return;
		}
		this.bellTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;
		Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/environment/tram_bell", base.gameObject);
	}

	// Token: 0x040017A5 RID: 6053
	private float bellTimestamp;

	// Token: 0x040017A6 RID: 6054
	private static float bellCooldown = 6f;
}
