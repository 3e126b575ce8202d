/*
 * A melee enemy set up by constructor defaults. It lunges at a speed that decays to zero, shows a
 * trail while attacking, and is knocked back and stunned when it hits an obstacle at speed
 * mid-lunge. Stuns it takes while lunging are tripled and cancel the attack.
 */
using UnityEngine;

public class Charger : Enemy
{
	public ParticleSystem meleeTrail;

	public Charger()
	{
		characterOffset = new Vector3(0f, 0f, 0f);
		walkSpeed = 190f;
		attackDuration = 0.5f;
		attackCooldownDuration = 2f;
		lungeSpeed = 600f;
		lungeDuration = 0.5f;
		lungeCooldownDuration = 1f;
		dashDuration = 0.05f;
		aimDuration = 0.8f;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Init();
	}

	public override void Init()
	{
		base.Init();
	}

	protected override void Update()
	{
		base.Update();
		// Outside the attack cooldown it refills to exactly one attack every frame, so it never
		// banks more.
		if (!isCoolingAttack)
		{
			attacksLeft = 1;
		}
	}

	public override bool Attack()
	{
		if (base.Attack())
		{
			meleeTrail.Play();
			return true;
		}
		return false;
	}

	public override void Aim()
	{
		if (!IsFrozen)
		{
			// Advances aimTimer by scaled frame time unless frozen. ChargerAI compares this timer
			// against aimDuration to decide when the lunge fires.
			aimTimer += Time.deltaTime * timeScaler;
		}
		base.Aim();
	}

	protected override Vector2 CalculateLunge()
	{
		if (lungeTimer > 0f)
		{
			// The speed ratio is the remaining lunge fraction. As lungeTimer counts down the eased
			// value falls, so speed drops from near lungeSpeed toward 0; a slimed charger is
			// scaled further by slimedFactor.
			float speed = Mathf.Lerp(0f, lungeSpeed, Easing.CubicOut(lungeTimer / lungeDuration));
			if (IsSlimed)
			{
				speed *= slimedFactor;
			}
			// Counts down by fixedDeltaTime, so this is meant to be called from the physics step.
			lungeTimer -= Time.fixedDeltaTime * timeScaler;
			return lungeDirection * speed;
		}
		return Vector2.zero;
	}

	public override void CollisionEnter2D(Vector2 normal, Collider2D collider)
	{
		base.CollisionEnter2D(normal, collider);
		// Only a real slam counts: the charger must be lunging faster than 40% of speedLimit into
		// a collider whose layer is set in the obstacleLayer mask.
		if (isLunging && velocityStored.magnitude > speedLimit * 0.4f && ((int)obstacleLayer & (1 << collider.gameObject.layer)) != 0)
		{
			InterruptAttack();
			StartPushback(normal, 0.4f, 0.66f, true, false);
			StopLunge();
		}
	}

	public override void StartPushback(Vector2 direction, float duration, float stunDuration = 0f, bool emitFootstep = true, bool pushDeadBodies = false)
	{
		// A stun taken while lunging lasts three times as long. The collision pushback above (0.66
		// s) therefore stuns for about 2 s.
		if (isLunging && stunDuration > 0f)
		{
			stunDuration *= 3f;
			InterruptAttack();
		}
		base.StartPushback(direction, duration, stunDuration, emitFootstep, pushDeadBodies);
	}

	protected override void StopLunge(bool reduceVelocity = true)
	{
		base.StopLunge(reduceVelocity);
	}

	protected override bool HasWeapon()
	{
		return true;
	}

	protected override void InterruptAttack()
	{
		base.InterruptAttack();
		meleeTrail.Stop();
	}

	protected override void InterruptAttackAnimation()
	{
		base.InterruptAttackAnimation();
		meleeTrail.Stop();
	}
}
