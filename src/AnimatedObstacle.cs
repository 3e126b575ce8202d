/*
 * After the base interaction, plays an animator trigger picked by the hit direction and a one-shot
 * sound at the obstacle. Both are skipped while the optional cooldown is running.
 */
using FMODUnity;
using UnityEngine;

public class AnimatedObstacle : InteractiveObstacle
{
	public Animator anim;

	public float animationCooldown = 0f;

	private float lastAnimationTime = 0f;

	[EventRef]
	public string soundEvent;

	public override void Interact(Vector2 force)
	{
		base.Interact(force);
		// A cooldown of 0 turns the check off. Otherwise a hit that lands before animationCooldown
		// seconds have passed returns early and does not restart the timer.
		if (animationCooldown > 0f && Singleton<TimeKeeper>.Instance.TimeSince(lastAnimationTime) < animationCooldown)
		{
			return;
		}
		lastAnimationTime = Singleton<TimeKeeper>.Instance.CurrentTime;
		if (anim != null)
		{
			// An angle above 90° from the obstacle's down vector means the force has a component
			// along its up side, so "Hit" plays; otherwise "HitBack" plays.
			if (Vector2.Angle(force, -base.transform.up) > 90f)
			{
				anim.SetTrigger("Hit");
			}
			else
			{
				anim.SetTrigger("HitBack");
			}
		}
		if (!string.IsNullOrEmpty(soundEvent))
		{
			Singleton<AudioManager>.Instance.PlayOneShotAt(soundEvent, base.transform.position);
		}
	}
}
