/*
 * Base AI for enemies. It keeps a per-player memory of seconds since each was last noticed, senses
 * players through a distance-limited vision cone and a personal-space radius, and picks the
 * nearest attackable remembered player. BecomeAwareOfPlayer adds or refreshes entries.
 * ForgetPlayerOverTime ages entries until memoryDuration, then ForgetPlayerNow drops them.
 * IsAwareOfPlayer also purges dead players on lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyAI : AI
{
	/// <summary>
	/// The value is seconds since the player was last noticed, and is 0 at the moment of noticing.
	/// </summary>
	public Dictionary<Player, float> playersInMemory = new Dictionary<Player, float>();

	protected float visionDistance = 25f;

	protected float visionCone;

	protected float personalSpaceRadius = 10f;

	protected float wanderRadius = 20f;

	/// <summary>
	/// Static, so it is shared by every enemy AI rather than set per instance.
	/// </summary>
	public static float memoryDuration;

	protected override void Awake()
	{
		base.Awake();
		fsm = MonsterLove.StateMachine.StateMachine<AIState>.Initialize(this, AIState.Idle);
	}

	protected virtual void Start()
	{
		InitPathSettings();
	}

	public override void Init()
	{
		base.Init();
		playersInMemory.Clear();
	}

	protected override void UpdateBehaviour()
	{
		base.UpdateBehaviour();
		actor.inputMove = moveDir;
	}

	public bool IsAwareOfPlayer(Player player)
	{
		if (playersInMemory.ContainsKey(player))
		{
			if (player.actorState == Actor.ActorState.Dead)
			{
				playersInMemory.Remove(player);
				return false;
			}
			return true;
		}
		return false;
	}

	protected virtual void BecomeAwareOfPlayer(Player player)
	{
		if (!playersInMemory.ContainsKey(player) && player.actorState == Actor.ActorState.Alive)
		{
			// On the first remembered player, the enemy flashes an exclamation (unless stunned).
			// Outside Attacking it also snaps its input to face that player.
			if (playersInMemory.Count == 0)
			{
				Enemy enemy = actor as Enemy;
				if (!actor.IsStunned && enemy != null)
				{
					enemy.exclamPFX.Emit(1);
				}
				if (fsm.State != AIState.Attacking)
				{
					actor.inputMove = (player.transform.position - base.transform.position).normalized;
					moveDir = actor.inputMove;
				}
			}
			playersInMemory.Add(player, 0f);
		}
		else if (playersInMemory.ContainsKey(player))
		{
			// Seeing an already remembered player restarts its forget timer.
			playersInMemory[player] = 0f;
		}
	}

	protected void ForgetPlayerOverTime(Player player)
	{
		if (IsAwareOfPlayer(player))
		{
			// Adds frame time per call, so a player is forgotten after memoryDuration seconds of
			// calls made while unseen.
			playersInMemory[player] += Time.deltaTime;
			if (playersInMemory[player] >= memoryDuration)
			{
				ForgetPlayerNow(player);
			}
		}
	}

	protected void ForgetPlayerNow(Player player)
	{
		if (IsAwareOfPlayer(player))
		{
			playersInMemory.Remove(player);
			if (fsm.State != AIState.Attacking && playersInMemory.Count == 0)
			{
				Enemy enemy = actor as Enemy;
				if (!actor.IsStunned && enemy != null)
				{
					enemy.questionPFX.Emit(1);
				}
			}
		}
	}

	protected void ApproachTargetFromNewAngle()
	{
		// Detours once by shifting the target up to 5 units on each axis. If the previous state
		// was already Diverting, it re-evaluates instead, so detours never chain.
		if (fsm.LastState != AIState.Diverting)
		{
			targetPosition += new Vector3(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), 0f);
			fsm.ChangeState(AIState.Diverting);
		}
		else
		{
			ConsiderChangingState();
		}
	}

	protected bool IsInVisionCone(Vector3 targetPos)
	{
		if ((targetPos - base.transform.position).magnitude > visionDistance)
		{
			return false;
		}
		// visionCone is a minimum cosine. The default of 0 covers the whole half-plane in front,
		// out to visionDistance.
		if (Vector2.Dot((targetPos - base.transform.position).normalized, base.transform.up) >= visionCone)
		{
			return true;
		}
		return false;
	}

	protected bool IsInPersonalSpace(Vector3 targetPos)
	{
		if ((targetPos - base.transform.position).magnitude <= personalSpaceRadius)
		{
			return true;
		}
		return false;
	}

	protected virtual GameObject BestObjectToAttack()
	{
		GameObject result = null;
		// Starts at attackRadius and shrinks to each accepted candidate's distance. The result is
		// the nearest living, visible, unobstructed player in range whose direction has a dot
		// above 0.25 (about 75°) with the facing.
		float nearestDistance = attackRadius;
		foreach (KeyValuePair<Player, float> item in playersInMemory)
		{
			if (!((item.Key.transform.position - base.transform.position).magnitude <= nearestDistance) || !(Vector2.Dot((item.Key.transform.position - base.transform.position).normalized, base.transform.up) > 0.25f) || item.Key.actorState != Actor.ActorState.Alive || !CanISeeTarget(item.Key) || !actor.IsInLineOfSight(item.Key.transform.position))
			{
				continue;
			}
			nearestDistance = (item.Key.transform.position - base.transform.position).magnitude;
			result = item.Key.gameObject;
		}
		return result;
	}
}
