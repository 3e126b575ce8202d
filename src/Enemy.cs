/*
 * An enemy actor carrying exclamation, question and stun particle effects. The IsStunned setter
 * shows the stun effect only for stuns whose pushStunDuration exceeds 0.5, and hides it on
 * recovery.
 */
using UnityEngine;

public class Enemy : Actor
{
	[Header("Enemy particle effects")]
	public ParticleSystem exclamPFX;

	public ParticleSystem questionPFX;

	public ParticleSystem stunnedPFX;

	public override bool IsStunned
	{
		get
		{
			return base.IsStunned;
		}
		set
		{
			// Acts only on a real change, so setting the same value again leaves the effect alone.
			if (base.IsStunned != value)
			{
				base.IsStunned = value;
				if (value && pushStunDuration > 0.5f)
				{
					stunnedPFX.gameObject.SetActive(value: true);
				}
				if (!value)
				{
					stunnedPFX.gameObject.SetActive(value: false);
				}
			}
		}
	}
}
