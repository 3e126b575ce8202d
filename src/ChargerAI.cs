/*
 * Decision logic for the charger, built on a MonsterLove state machine whose X_Enter/X_Update
 * methods are bound by name, with an aiming phase layered over any state. TakeAction notices
 * players and flying discs, then may start aiming at the best target. Each frame UpdateBehaviour
 * steers toward that target while the actor's aim timer fills and fires the lunge when it runs
 * out. It also forgets unseen players and attacks anyone at touching range. Scores from
 * GetInterestOfThreat and GetInterestOfVictim feed ConsiderChangingState, which chooses fleeing,
 * attacking or a random rest state.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChargerAI : EnemyAI
{
	[SerializeField]
	private Vector2 targetDirection;

	[SerializeField]
	private bool isAiming;

	public ChargerAI()
	{
		// These start at the easy values; SetDifficulty overwrites them according to the bot
		// difficulty.
		reactionTimes[0] = 0.6f;
		reactionTimes[1] = 0.7f;
		reactionTimes[2] = 0.85f;
		visionDistance = 30f;
		memoryDuration = 2.25f;
		// Attack range starts equal to vision distance (30).
		attackRadius = visionDistance;
	}

	public void OnEnable()
	{
		Init();
	}

	public override void Init()
	{
		base.Init();
		fsm.ChangeState(AIState.Wandering);
	}

	protected override void UpdateBehaviour()
	{
		if (isAiming)
		{
			// A stun or freeze cancels the aim outright, with no attack.
			if (actor.IsStunned || actor.IsFrozen)
			{
				StopAiming();
			}
			else if (actor.aimTimer < actor.aimDuration)
			{
				if (victimTarget != null && CanISeeTarget(victimTarget) && actor.IsInLineOfSight(victimTarget.transform.position))
				{
					// Turns moveDir gradually toward a visible target at a rate of moveInputSpeed
					// × 0.25 × (1 + difficulty) per second. Harder bots therefore track a moving
					// target faster.
					moveDir = Vector2.Lerp(actor.inputMove, (victimTarget.transform.position - base.transform.position).normalized, moveInputSpeed * 0.25f * (float)(1 + Singleton<SettingsManager>.Instance.botDifficulty) * Time.deltaTime);
				}
				actor.Aim();
			}
			else
			{
				// Once aimTimer reaches aimDuration the aim ends and the lunge fires along
				// moveDir, unless a hazard lies a quarter of the attack distance ahead.
				StopAiming();
				if (!IsHazardInFront(moveDir.normalized))
				{
					Attack();
				}
			}
		}
		base.UpdateBehaviour();
		// Reset every frame so later scoring compares against the base ambient level.
		ambientInterestLevel = ambientInterestMod;
		for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
		{
			// Memory only fades while the charger is neither aiming nor stunned. It fades only for
			// remembered players it cannot see, who are outside its cone, or who are blocked from
			// line of sight.
			if (!isAiming && !actor.IsStunned && playersInMemory.ContainsKey(Singleton<GameManager>.Instance.players[i]) && (!CanISeeTarget(Singleton<GameManager>.Instance.players[i]) || !IsInVisionCone(Singleton<GameManager>.Instance.players[i].transform.position) || !actor.IsInLineOfSight(Singleton<GameManager>.Instance.players[i].transform.position)))
			{
				ForgetPlayerOverTime(Singleton<GameManager>.Instance.players[i]);
			}
			// A player within 2.2 collider radii triggers an immediate attack if any valid target
			// exists, and resets actionTimer. The loop stops at the first such player, so later
			// players are not aged this frame.
			if ((Singleton<GameManager>.Instance.players[i].transform.position - base.transform.position).magnitude < actor.physicsColliderRadius * 2.2f)
			{
				if (BestObjectToAttack() != null)
				{
					Attack();
					actionTimer = 0f;
				}
				break;
			}
		}
	}

	public void Wandering_Enter()
	{
		targetObject = null;
		// A charger standing in a level scene enters this on enable, before its level is loaded;
		// Wandering_Update picks the target then.
		if (Singleton<LevelManager>.Instance.level != null)
		{
			SetRandomTargetPos();
		}
		CreatePath();
		SetStateChangeReluctance(1.25f, 1.5f);
	}

	public void Wandering_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			if (reachedEndOfPath)
			{
				ScanPointsOfInterest();
				ConsiderChangingState();
				SetRandomTargetPos();
				CreatePath();
			}
			MoveOnPath();
			// Wandering moves at half the path-following speed.
			moveDir *= 0.5f;
		}
	}

	public void Idle_Enter()
	{
		reachedEndOfPath = true;
		targetObject = null;
		FaceRandomDirection();
		SetStateChangeReluctance(1.25f, 3f);
	}

	public void Idle_Update()
	{
		// Turns toward targetDirection with a small input until facing within a dot of 0.9 (about
		// 26°), then eases the input to zero.
		if (Vector2.Dot(base.transform.up, targetDirection) < 0.9f)
		{
			moveDir = targetDirection * 0.1f;
		}
		else
		{
			moveDir = Vector2.Lerp(actor.inputMove, Vector2.zero, moveInputSpeed * 3f * Time.deltaTime);
		}
	}

	private void Attacking_Enter()
	{
		LocateTarget();
		CreatePath();
		SetStateChangeReluctance(1.25f, 2f);
		// Reads victimTarget directly, so entering Attacking requires a victim to have been
		// chosen.
		moveDir = (victimTarget.transform.position - base.transform.position).normalized;
	}

	private void Attacking_Update()
	{
		if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
		{
			return;
		}
		// Replans whenever the path ends or scanTimer passes scanDelay.
		if (reachedEndOfPath || scanTimer > scanDelay)
		{
			scanTimer = 0f;
			if (victimTarget != null && victimTarget.actorState == Actor.ActorState.Alive)
			{
				ScanPointsOfInterest();
				ConsiderChangingState();
				// If plants hide the victim, the charger gives up and rests two times in three.
				if (IsTargetHiddenByPlants(victimTarget) && Chance.PercentageTrue(66f))
				{
					ChangeToRestState();
				}
				else
				{
					LocateTarget();
					CreatePath();
				}
			}
			else
			{
				// With no living victim it marks the path finished and clears targets. This lets
				// ConsiderChangingState reach its rest branch.
				reachedEndOfPath = true;
				victimTarget = null;
				targetObject = null;
				ScanPointsOfInterest();
				ConsiderChangingState();
			}
		}
		MoveOnPath();
	}

	private void Fleeing_Enter()
	{
		if (isAiming)
		{
			StopAiming();
		}
		// Drops the old path so the flee route is built fresh from LocateTarget.
		path = null;
		LocateTarget();
		CreatePath();
		SetStateChangeReluctance(3f, 1f);
	}

	private void Fleeing_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			if (reachedEndOfPath)
			{
				ScanPointsOfInterest();
				ConsiderChangingState();
				LocateTarget();
				CreatePath();
			}
			MoveOnPath();
		}
	}

	private void Diverting_Enter()
	{
		CreatePath();
		SetStateChangeReluctance(2f, 1f);
	}

	private void Diverting_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			MoveOnPath();
			if (reachedEndOfPath)
			{
				// A detour ends by returning to whichever state came before Diverting.
				fsm.ChangeState(fsm.LastState);
			}
		}
	}

	protected override void TakeAction()
	{
		base.TakeAction();
		// New sightings are only registered while the charger is on camera and not stunned.
		if (actor.IsOnCamera() && !actor.IsStunned)
		{
			for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
			{
				if (!playersInMemory.ContainsKey(Singleton<GameManager>.Instance.players[i]) && actor.actorState == Actor.ActorState.Alive && actor.IsInLineOfSight(Singleton<GameManager>.Instance.players[i].transform.position) && (IsInVisionCone(Singleton<GameManager>.Instance.players[i].transform.position) || IsInPersonalSpace(Singleton<GameManager>.Instance.players[i].transform.position)))
				{
					BecomeAwareOfPlayer(Singleton<GameManager>.Instance.players[i]);
				}
			}
			for (int j = 0; j < Singleton<GameManager>.Instance.activeDiscs.Count; j++)
			{
				// A disc in flight (neither dropped nor squished) that is seen in the cone or
				// within personal space reveals its living owner, even if the owner is hidden.
				if (Singleton<GameManager>.Instance.activeDiscs[j].movement != Projectile.Movement.Dropped && Singleton<GameManager>.Instance.activeDiscs[j].movement != Projectile.Movement.Squished && Singleton<GameManager>.Instance.activeDiscs[j].DiscOwner != null && !playersInMemory.ContainsKey(Singleton<GameManager>.Instance.activeDiscs[j].DiscOwner) && Singleton<GameManager>.Instance.activeDiscs[j].DiscOwner.actorState == Actor.ActorState.Alive && actor.IsInLineOfSight(Singleton<GameManager>.Instance.activeDiscs[j].transform.position) && (IsInVisionCone(Singleton<GameManager>.Instance.activeDiscs[j].transform.position) || IsInPersonalSpace(Singleton<GameManager>.Instance.activeDiscs[j].transform.position)))
				{
					BecomeAwareOfPlayer(Singleton<GameManager>.Instance.activeDiscs[j].DiscOwner);
				}
			}
		}
		// Below medium difficulty, a quarter of actions end here, before any dash or aim.
		if (Singleton<SettingsManager>.Instance.botDifficulty < SettingsManager.BotDifficulty.medium && Chance.PercentageTrue(25f))
		{
			return;
		}
		// Above the lowest difficulty, a frozen charger tries to dash out two times in three.
		if (actor.IsFrozen && Singleton<SettingsManager>.Instance.botDifficulty > 0 && Chance.PercentageTrue(66f))
		{
			actor.Dash();
		}

		GameObject attackTarget = BestObjectToAttack();
		// Starts aiming nine times in ten when a target is in range and in sight, with no hazard
		// directly ahead.
		if (attackTarget != null && Chance.PercentageTrue(90f) && IsAimingReasonable(attackTarget))
		{
			moveDir = (attackTarget.transform.position - base.transform.position).normalized;
			StartAiming();
		}
	}

	protected override void Attack()
	{
		base.Attack();
		actor.Attack();
	}

	protected void StartAiming()
	{
		// Aiming needs an attack in hand and the actor on camera; otherwise the call does nothing.
		if (actor.attacksLeft > 0 && actor.IsOnCamera())
		{
			isAiming = true;
		}
	}

	protected void StopAiming()
	{
		isAiming = false;
		actor.StopAiming();
	}

	protected override void OnPathComplete(Pathfinding.Path p)
	{
		base.OnPathComplete(p);
		if (!p.error)
		{
			if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
			{
				return;
			}
			// Keeps Idle treating any newly computed path as already finished, so Idle never walks
			// it.
			if (fsm.State == AIState.Idle)
			{
				reachedEndOfPath = true;
			}
			// An unreachable target drops the charger back to Wandering, except while fleeing.
			if (fsm.State != AIState.Fleeing && !IsTargetPathable())
			{
				fsm.ChangeState(AIState.Wandering);
			}
		}
	}

	private void FaceRandomDirection()
	{
		targetDirection = Random.insideUnitCircle.normalized;
	}

	protected override void ScanPointsOfInterest()
	{
		base.ScanPointsOfInterest();
		// Each living opponent in memory is scored both as a victim and as a threat.
		foreach (KeyValuePair<Player, float> item in playersInMemory)
		{
			if (item.Key != actor && item.Key.actorState == Actor.ActorState.Alive && Singleton<GameManager>.Instance.AreOpponents(item.Key, actor))
			{
				ScanAsVictim(item.Key);
				ScanAsThreat(item.Key.gameObject, ThreatType.Player);
			}
		}
	}

	protected override float GetInterestOfThreat(GameObject threat, ThreatType threatType)
	{
		if (threatType == ThreatType.Player)
		{
			// While aiming, players never score as threats, so a player cannot scare the charger
			// out of its lunge.
			if (isAiming)
			{
				return 0f;
			}
			if (!actor.IsInLineOfSight(threat.transform.position))
			{
				return 0f;
			}
			Player threatPlayer = threat.GetComponent<Player>();
			if (!CanISeeTarget(threatPlayer))
			{
				return 0f;
			}
			if (threatPlayer.IsDisarmed || threatPlayer.IsFrozen)
			{
				return 0f;
			}
			// The score is (0.45 − 0.05 × dot) × max(1 − 2 × dist / level diagonal, 0) ×
			// nervousMod, doubled when the player aims roughly at the charger (dot > 0.25). For
			// example, a player directly behind at a quarter of the diagonal with nervousMod 1
			// scores 0.5 × 0.5 = 0.25.
			float interest = (0f - Vector2.Dot((threat.transform.position - base.transform.position).normalized, base.transform.up) * 0.05f + 0.45f) * Mathf.Max(1f - Vector2.Distance(base.transform.position, threat.transform.position) / Singleton<LevelManager>.Instance.level.box.size.magnitude * 2f, 0f) * nervousMod * (threatPlayer.IsAiming && Vector2.Dot(threat.transform.up, (base.transform.position - threat.transform.position).normalized) > 0.25f ? 2f : 1f);
			// Within 4 collider radii the score jumps to a fixed 4 × nervousMod, regardless of
			// facing.
			if ((threatPlayer.transform.position - base.transform.position).magnitude <= actor.physicsColliderRadius * 4f)
			{
				return 4f * nervousMod;
			}
			return interest;
		}
		if (threatType == ThreatType.Explosive)
		{
			// A visible explosive within 17 units scores 6 × nervousMod; any other explosive
			// scores 1 × nervousMod.
			if (actor.IsInLineOfSight(threat.transform.position) && Vector2.Distance(base.transform.position, threat.transform.position) < 17f)
			{
				return 6f * nervousMod;
			}
			return 1f * nervousMod;
		}
		if (threatType == ThreatType.Fire)
		{
			float distanceFactor = Mathf.Max(1f - Vector2.Distance(base.transform.position, threat.transform.position) / Singleton<LevelManager>.Instance.level.box.size.magnitude * 2f, 0f);
			// The distance factor falls below 0.5 beyond a quarter of the level diagonal, so fire
			// that far away is ignored. Nearer fire scores 1 behind the charger and 0 straight
			// ahead, before the distance factor is applied.
			if (distanceFactor < 0.5f)
			{
				return 0f;
			}
			return (0f - Vector2.Dot((threat.transform.position - base.transform.position).normalized, base.transform.up) * 0.5f + 0.5f) * distanceFactor * nervousMod;
		}
		return 0f;
	}

	protected override float GetInterestOfVictim(Player otherPlayer)
	{
		// Facing gives 1 ahead and 0.8 behind. For example, a visible target straight ahead, in
		// line of sight and at half the diagonal scores 1 × 1.5 × 1.0 × 1 = 1.5 × aggressionMod.
		float facing = Mathf.Min(Vector2.Dot((otherPlayer.transform.position - base.transform.position).normalized, base.transform.up) * 0.2f + 1f, 1f);
		float inSight = (actor.IsInLineOfSight(otherPlayer.transform.position) ? 1.5f : 1f);
		float visible = (CanISeeTarget(otherPlayer) ? 1f : 0.25f);
		float distanceFactor = Mathf.Min(Mathf.Max(1.5f - Vector2.Distance(base.transform.position, otherPlayer.transform.position) / Singleton<LevelManager>.Instance.level.box.size.magnitude, 0f), 2f);
		return facing * inSight * distanceFactor * aggressionMod * visible;
	}

	protected override void ConsiderChangingState()
	{
		// Fleeing wins only when the threat beats desire, victim, ambient interest and reluctance.
		// If already fleeing, the flee target switches just one time in three.
		if (bestThreatSoFar > bestDesireSoFar && bestThreatSoFar > bestVictimSoFar && bestThreatSoFar > ambientInterestLevel && bestThreatSoFar > stateChangeReluctance)
		{
			if (fsm.State != AIState.Fleeing || Chance.PercentageTrue(33f))
			{
				targetObject = threatTarget;
			}
			fsm.ChangeState(AIState.Fleeing);
			return;
		}
		// Resting here does not return early, so the victim and ambient checks below can still
		// change the state again.
		if (playersInMemory.Count == 0 && reachedEndOfPath)
		{
			ChangeToRestState();
		}
		if (bestVictimSoFar > bestDesireSoFar && bestVictimSoFar > bestThreatSoFar && bestVictimSoFar > ambientInterestLevel && bestVictimSoFar > stateChangeReluctance)
		{
			// When the victim is hidden in plants, the charger heads for a nearby plant instead of
			// the victim.
			targetObject = victimTarget.gameObject;
			if (IsTargetHiddenByPlants(victimTarget))
			{
				targetObject = NearbyPlant(victimTarget.transform.position);
			}
			fsm.ChangeState(AIState.Attacking);
		}
		else if (ambientInterestLevel > stateChangeReluctance)
		{
			ChangeToRestState();
		}
	}

	protected override void BecomeAwareOfPlayer(Player player)
	{
		// Scales aggression by 5 only for this one evaluation, so a first sighting strongly
		// favours attacking. The value is restored before the base records the player.
		aggressionMod *= 5f;
		ConsiderChangingState();
		aggressionMod /= 5f;
		base.BecomeAwareOfPlayer(player);
	}

	protected override void LocateTarget()
	{
		// At the end of a path, with the target out of sight, it rescans half the time instead of
		// locating the target again.
		if (reachedEndOfPath && targetObject != null && !actor.IsInLineOfSight(targetObject.transform.position) && Chance.PercentageTrue(50f))
		{
			ScanPointsOfInterest();
			ConsiderChangingState();
		}
		else
		{
			base.LocateTarget();
		}
	}

	private bool ChangeToRestState()
	{
		// A question mark appears only when leaving Attacking while idle-handed: not stunned,
		// aiming or attacking.
		if (fsm.State == AIState.Attacking && !actor.IsStunned && !actor.IsAiming && !actor.IsAttacking)
		{
			Enemy enemy = actor as Enemy;
			if (!(enemy == null))
			{
				enemy.questionPFX.Emit(1);
			}
		}
		// Picks Wandering one time in three, otherwise Idle. An already idle charger picks a new
		// facing half the time.
		if (Chance.PercentageTrue(33f))
		{
			fsm.ChangeState(AIState.Wandering);
		}
		else
		{
			if (fsm.State == AIState.Idle && Chance.PercentageTrue(50f))
			{
				FaceRandomDirection();
			}
			fsm.ChangeState(AIState.Idle);
		}
		return true;
	}

	private bool IsAimingReasonable(GameObject targetObject)
	{
		if ((targetObject.transform.position - base.transform.position).magnitude < attackRadius * 1.25f && actor.IsInLineOfSight(targetObject.transform.position) && !IsHazardInFront((targetObject.transform.position - base.transform.position).normalized))
		{
			return true;
		}
		return false;
	}

	private bool IsHazardInFront(Vector2 direction)
	{
		// Probes a single point a quarter of the attack distance along the direction.
		if (actor.IsPositionTouchingHazard((Vector2)base.transform.position + direction.normalized * actor.attackDistance * 0.25f))
		{
			return true;
		}
		return false;
	}

	protected override void SetDifficulty()
	{
		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
		case SettingsManager.BotDifficulty.easy:
			reactionTimes[0] = 0.6f;
			reactionTimes[1] = 0.7f;
			reactionTimes[2] = 0.85f;
			break;
		case SettingsManager.BotDifficulty.medium:
			reactionTimes[0] = 0.41f;
			reactionTimes[1] = 0.52f;
			reactionTimes[2] = 0.63f;
			break;
		case SettingsManager.BotDifficulty.hard:
			reactionTimes[0] = 0.1f;
			reactionTimes[1] = 0.25f;
			reactionTimes[2] = 0.35f;
			break;
		case SettingsManager.BotDifficulty.impossible:
			reactionTimes[0] = 0.07f;
			reactionTimes[1] = 0.13f;
			reactionTimes[2] = 0.2f;
			break;
		}
		// memoryDuration is static, so every EnemyAI shares it and the last SetDifficulty call
		// wins. For example, a difficulty value of 2 gives 3.25 s of memory and 40 units of
		// vision.
		EnemyAI.memoryDuration = 2.25f + (float)Singleton<SettingsManager>.Instance.botDifficulty * 0.5f;
		visionDistance = 30f + (float)Singleton<SettingsManager>.Instance.botDifficulty * 5f;
	}
}
