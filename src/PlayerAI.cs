using UnityEngine;

/// <summary>
/// The bot that plays a Player. It scans the level like every AI (opponents as victims and
/// threats, explosives and fire as threats, powerups, dropped discs and dead teammates as things to
/// collect), walks A* paths toward what matters most, throws at victims in sight, swipes at those
/// within reach, deflects or dodges discs coming at it, dashes away from danger and pulls its
/// dropped discs back. It drives its Player as a human's PlayerInput would: moveDir goes into
/// playerInput.inputMove, and the actions are the Player's Dash, Attack, Aim, ThrowDisc and
/// StopAiming. SettingsManager.botDifficulty sets its reaction times, aim and how often it reacts.
/// </summary>
public class PlayerAI : AI
{
    private Player player;
    private PlayerInput playerInput;

    // Per difficulty (easy, medium, hard, impossible)
    private static readonly float[][] reactionTimesByDifficulty =
    {
        new float[] { 0.35f, 0.45f, 0.55f },
        new float[] { 0.2f, 0.3f, 0.4f },
        new float[] { 0.1f, 0.2f, 0.3f },
        new float[] { 0.07f, 0.12f, 0.18f },
    };
    private static readonly float[] aimErrorByDifficulty = { 14f, 8f, 4f, 1f };
    private static readonly float[] blockChanceByDifficulty = { 15f, 35f, 60f, 85f };
    private static readonly float[] dashChanceByDifficulty = { 20f, 40f, 60f, 80f };
    private static readonly float[] attackChanceByDifficulty = { 50f, 70f, 85f, 95f };
    private static readonly float[] throwChanceByDifficulty = { 40f, 60f, 80f, 95f };

    private int difficulty;
    private static float discTravelSpeed = 40f;
    private static float maxRetrieveTime = 4f;
    private static float retrieveMinDistance = 8f;

    // Aiming a throw
    [SerializeField]
    private bool isAiming;
    private Player aimTarget;
    private float aimHoldTime;
    private float aimErrorAngle;
    private float aimingTimer;
    private Vector2 aimDirection;

    private float retrieveTimer;

    // A disc coming at the bot
    private enum IncomingReaction { None, Dodge, Block }
    private Disc incomingDisc;
    private float incomingNoticedTime;
    private IncomingReaction incomingReaction;
    private static float blockLeadTime = 0.12f;
    private int unsafeDashAttempts = 0;

    #region Init

    protected override void Awake()
    {
        base.Awake();
        player = actor as Player;
        playerInput = GetComponent<PlayerInput>();
    }

    public override void Init()
    {
        StopAimingThrow();
        base.Init();
        unsafeDashAttempts = 0;
        fsm.ChangeState(AIState.Wandering);
    }

    protected override void SetDifficulty()
    {
        difficulty = (int)Singleton<SettingsManager>.Instance.botDifficulty;
        reactionTimes = (float[])reactionTimesByDifficulty[difficulty].Clone();
    }

    #endregion

    #region Update

    private bool IsPlaying
    {
        get { return Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing && actor.actorState != Actor.ActorState.Dead; }
    }

    protected override void Update()
    {
        base.Update();
        if (!IsPlaying)
        {
            if (isAiming)
                StopAimingThrow();
            moveDir = Vector2.zero;
            playerInput.inputMove = Vector2.zero;
        }
    }

    protected override void UpdateBehaviour()
    {
        // Back in play after a death or a respawn.
        if (fsm.State == AIState.Dead)
            fsm.ChangeState(AIState.Wandering);

        dashDistance = actor.dashDistance;
        WatchIncomingDiscs();
        if (isAiming)
            UpdateAiming();

        base.UpdateBehaviour();
    }

    private void LateUpdate()
    {
        // The states have steered by now; the player walks this way next physics step.
        if (IsPlaying)
            playerInput.inputMove = isAiming ? aimDirection : moveDir;
    }

    #endregion

    #region States

    void Dead_Enter()
    {
        StopAimingThrow();
        moveDir = Vector2.zero;
    }

    void Wandering_Enter()
    {
        targetObject = null;
        SetRandomTargetPos();
        CreatePath();
        SetStateChangeReluctance(1.25f, 1.5f);
    }

    void Wandering_Update()
    {
        if (!IsPlaying)
            return;
        if (reachedEndOfPath)
        {
            ScanPointsOfInterest();
            ConsiderChangingState();
            if (fsm.State != AIState.Wandering)
                return;
            // Hiders stop where they are once their spot is reached, to blend in.
            if (player.IsHider)
            {
                fsm.ChangeState(AIState.Idle);
                return;
            }
            SetRandomTargetPos();
            CreatePath();
        }
        MoveOnPath();
    }

    void Idle_Enter()
    {
        reachedEndOfPath = true;
        targetObject = null;
        SetStateChangeReluctance(1.25f, 1f);
    }

    void Idle_Update()
    {
        moveDir = Vector2.Lerp(actor.inputMove, Vector2.zero, moveInputSpeed * 3f * Time.deltaTime);
    }

    void Attacking_Enter()
    {
        LocateTarget();
        CreatePath();
        SetStateChangeReluctance(1.25f, 2f);
    }

    void Attacking_Update()
    {
        if (!IsPlaying)
            return;
        // Attacking is not rescanned by the base, so the chase re-plans at each path end and
        // every scanDelay.
        if (reachedEndOfPath || scanTimer > scanDelay)
        {
            scanTimer = 0f;
            ScanPointsOfInterest();
            ConsiderChangingState();
            if (fsm.State != AIState.Attacking)
                return;
            LocateTarget();
            CreatePath();
        }
        MoveOnPath();
    }

    void Collecting_Enter()
    {
        LocateTarget();
        CreatePath();
        SetStateChangeReluctance(1.5f, 1.5f);
    }

    void Collecting_Update()
    {
        if (!IsPlaying)
            return;
        if (IsTargetGone())
        {
            // Collected (by anyone), revived or gone.
            reachedEndOfPath = true;
            ScanPointsOfInterest();
            ConsiderChangingState();
            if (fsm.State == AIState.Collecting && IsTargetGone())
                fsm.ChangeState(AIState.Wandering);
            return;
        }
        Vector2 toTarget = targetObject.transform.position - transform.position;
        if (reachedEndOfPath)
        {
            // The last steps go straight at the pickup (or stay on a teammate being revived).
            if (toTarget.magnitude < nextWaypointDistance * 2f && actor.IsInLineOfSight(targetObject.transform.position))
            {
                moveDir = Vector2.Lerp(actor.inputMove, toTarget.normalized * Mathf.Clamp01(toTarget.magnitude), moveInputSpeed * Time.deltaTime);
                return;
            }
            ScanPointsOfInterest();
            ConsiderChangingState();
            if (fsm.State == AIState.Collecting)
            {
                LocateTarget();
                CreatePath();
            }
        }
        MoveOnPath();
    }

    void Fleeing_Enter()
    {
        StopAimingThrow();
        path = null;
        LocateTarget();
        CreatePath();
        SetStateChangeReluctance(3f, 1f);
    }

    void Fleeing_Update()
    {
        if (!IsPlaying)
            return;
        if (reachedEndOfPath)
        {
            ScanPointsOfInterest();
            ConsiderChangingState();
            if (fsm.State != AIState.Fleeing)
                return;
            LocateTarget();
            CreatePath();
        }
        MoveOnPath();
    }

    void Diverting_Enter()
    {
        CreatePath();
        SetStateChangeReluctance(2f, 1f);
    }

    void Diverting_Update()
    {
        if (!IsPlaying)
            return;
        MoveOnPath();
        // A detour returns to the state it came from.
        if (reachedEndOfPath)
            fsm.ChangeState(fsm.LastState == AIState.Diverting ? AIState.Wandering : fsm.LastState);
    }

    void Retrieving_Enter()
    {
        path = null;
        retrieveTimer = 0f;
        playerInput.inputThrowHeld = true;
        SetStateChangeReluctance(2f, 1f);
    }

    void Retrieving_Update()
    {
        if (!IsPlaying)
            return;
        moveDir = Vector2.Lerp(actor.inputMove, Vector2.zero, moveInputSpeed * 3f * Time.deltaTime);
        retrieveTimer += Time.deltaTime;
        // Holding throw with no disc in hand pulls the thrown discs back. The Player lets go of
        // the button for the bot when something interrupts it.
        if (player.HasDiscs > 0 || player.thrownDiscs.Count == 0 || retrieveTimer > maxRetrieveTime || !playerInput.inputThrowHeld)
        {
            fsm.ChangeState(AIState.Wandering);
            return;
        }
        player.Aim();
    }

    void Retrieving_Exit()
    {
        playerInput.inputThrowHeld = false;
        player.StopAiming();
    }

    #endregion

    #region Decisions

    protected override void TakeAction()
    {
        if (isAiming || player.IsHider)
            return;

        // Frozen: swipe to chip out.
        if (actor.IsFrozen)
        {
            if (Chance.PercentageTrue(attackChanceByDifficulty[difficulty]))
                Attack();
            return;
        }

        Player victim = victimTarget;
        if (victim != null && victim.actorState == Actor.ActorState.Alive && CanISeeTarget(victim) && actor.IsInLineOfSight(victim.transform.position))
        {
            Vector2 toVictim = victim.transform.position - transform.position;
            // Close enough to swipe: with discs it is a kill, without it disarms.
            if (toVictim.magnitude < attackRadius && !victim.IsInvulnerable && Chance.PercentageTrue(attackChanceByDifficulty[difficulty]))
            {
                actor.RotateSnapTo(toVictim.normalized);
                Attack();
                return;
            }
            if (player.HasDiscs > 0 && toVictim.magnitude < throwRadius && Chance.PercentageTrue(throwChanceByDifficulty[difficulty]))
            {
                Throw(victim.gameObject);
                return;
            }
            // Close in with a dash: armed to swipe next, empty-handed to knock the victim's disc
            // loose when dashes disarm.
            bool dashDisarms = Singleton<SettingsManager>.Instance.MatchSettings.dashDisarmsOpponents && victim.HasDiscs > 0;
            if (toVictim.magnitude < dashDistance && (player.HasDiscs > 0 || dashDisarms) && Chance.PercentageTrue(dashChanceByDifficulty[difficulty] * 0.5f)
                && Dash(toVictim.normalized, true, false, false, false))
            {
                reasonForLastDash = "dashed at a victim";
                return;
            }
        }

        // Get away from what is closing in.
        if (fsm.State == AIState.Fleeing && IsObjectStillThere(threatTarget) && Vector2.Distance(threatTarget.transform.position, transform.position) < dashDistance && Chance.PercentageTrue(dashChanceByDifficulty[difficulty]))
        {
            Vector2 away = (transform.position - threatTarget.transform.position).normalized;
            if (Dash(away, true, false, false))
            {
                reasonForLastDash = "dashed away from threat";
                return;
            }
        }

        // Empty-handed with a disc lying far away: pull it back.
        if (fsm.State != AIState.Retrieving && fsm.State != AIState.Fleeing && CanRetrieveDiscs())
            fsm.ChangeState(AIState.Retrieving);
    }

    /// <summary>
    /// Watches for an opponent's disc on course to hit the bot. Once per disc it decides (by
    /// difficulty) whether it noticed; after its reaction time it dashes out of the line, or, when
    /// armed, may wait for the disc and deflect it with a swipe just before impact.
    /// </summary>
    private void WatchIncomingDiscs()
    {
        float timeToImpact;
        Disc disc = FindIncomingDisc(out timeToImpact);
        if (disc != incomingDisc)
        {
            incomingDisc = disc;
            incomingNoticedTime = Time.time + reactionTimes[0];
            incomingReaction = disc == null || !Chance.PercentageTrue(blockChanceByDifficulty[difficulty]) ? IncomingReaction.None
                : (player.attacksLeft > 0 && Chance.PercentageTrue(50f) ? IncomingReaction.Block : IncomingReaction.Dodge);
        }
        if (incomingReaction == IncomingReaction.None || Time.time < incomingNoticedTime)
            return;

        Vector2 toDisc = disc.transform.position - transform.position;
        if (incomingReaction == IncomingReaction.Block)
        {
            if (timeToImpact > blockLeadTime)
                return;
            StopAimingThrow();
            Block(disc.gameObject);
        }
        else
        {
            // Sideways: a side with a clear run first, else one where a wall cuts the dash short.
            Vector2 side = Vector2.Perpendicular(toDisc.normalized);
            if (Dash(side, true, false, false, false) || Dash(-side, true, false, false, false)
                || Dash(side, false, false, false, false) || Dash(-side, false, false, false, false))
                reasonForLastDash = "dodged an incoming disc";
        }
        incomingReaction = IncomingReaction.None;
    }

    /// <summary>
    /// The opponent disc in flight that will hit the bot soonest, within the next second.
    /// </summary>
    private Disc FindIncomingDisc(out float timeToImpact)
    {
        Disc incoming = null;
        timeToImpact = float.MaxValue;
        foreach (Disc disc in Singleton<GameManager>.Instance.activeDiscs)
        {
            if (disc == null || disc.owner == actor || !Singleton<GameManager>.Instance.AreOpponents(actor, disc))
                continue;
            if (disc.movement != Projectile.Movement.Throwing && disc.movement != Projectile.Movement.Returning && disc.movement != Projectile.Movement.Controlled)
                continue;
            Vector2 velocity = disc.velocityStored;
            Vector2 toMe = transform.position - disc.transform.position;
            if (velocity.sqrMagnitude < 1f)
                continue;
            float t = Vector2.Dot(toMe, velocity) / velocity.sqrMagnitude;
            if (t < 0f || t > 1f || t > timeToImpact || (toMe - velocity * t).magnitude > actor.physicsColliderRadius * 2f)
                continue;
            incoming = disc;
            timeToImpact = t;
        }
        return incoming;
    }

    private bool CanRetrieveDiscs()
    {
        if (player.HasDiscs > 0 || player.pendingDiscs > 0 || player.thrownDiscs.Count == 0)
            return false;
        if (!Singleton<SettingsManager>.Instance.MatchSettings.canRetrieveDiscs && !player.activePowerup.HasPowerup(PowerupType.ControlledDisc))
            return false;
        // Discs still flying come back by themselves; one lying close is quicker to walk to.
        foreach (Disc disc in player.thrownDiscs)
        {
            if (disc != null && disc.movement == Projectile.Movement.Dropped && Vector2.Distance(disc.transform.position, transform.position) > retrieveMinDistance)
                return true;
        }
        return false;
    }

    protected override void ConsiderChangingState()
    {
        if (!IsPlaying || isAiming)
            return;

        // Hiders find a spot during the hiding phase and then keep still.
        if (player.IsHider)
        {
            if (!Singleton<GameManager>.Instance.IsInHidingPhase && fsm.State != AIState.Idle)
                fsm.ChangeState(AIState.Idle);
            return;
        }

        if (fsm.State == AIState.Retrieving && bestThreatSoFar < 3f)
            return;

        if (bestThreatSoFar > bestDesireSoFar && bestThreatSoFar > bestVictimSoFar && bestThreatSoFar > ambientInterestLevel && bestThreatSoFar > stateChangeReluctance)
        {
            GoFor(AIState.Fleeing, threatTarget);
        }
        else if (bestDesireSoFar > bestVictimSoFar && bestDesireSoFar > ambientInterestLevel && bestDesireSoFar > stateChangeReluctance)
        {
            GoFor(AIState.Collecting, desireTarget);
        }
        else if (bestVictimSoFar > ambientInterestLevel && bestVictimSoFar > stateChangeReluctance)
        {
            GoFor(AIState.Attacking, victimTarget.gameObject);
        }
        else if (fsm.State == AIState.Idle || IsTargetGone())
        {
            fsm.ChangeState(AIState.Wandering);
        }
    }

    /// <summary>
    /// The chased, collected or fled thing is gone: an actor that died (or, for a teammate being
    /// revived, one that lives again), a disc that is no longer lying there, anything removed.
    /// </summary>
    private bool IsTargetGone()
    {
        if (!IsObjectStillThere(targetObject))
            return true;
        Actor targetActor = targetObject.GetComponent<Actor>();
        if (targetActor != null)
            return (targetActor.actorState == Actor.ActorState.Dead) != (fsm.State == AIState.Collecting);
        Disc targetDisc = targetObject.GetComponent<Disc>();
        return targetDisc != null && targetDisc.movement != Projectile.Movement.Dropped;
    }

    /// <summary>
    /// Switches to state with a new target; staying in the same state re-plans the path.
    /// </summary>
    private void GoFor(AIState state, GameObject target)
    {
        bool newTarget = targetObject != target;
        targetObject = target;
        if (fsm.State != state)
        {
            fsm.ChangeState(state);
        }
        else if (newTarget)
        {
            LocateTarget();
            CreatePath();
        }
    }

    #endregion

    #region Scanning

    protected override void ScanPointsOfInterest()
    {
        threatTarget = null;
        victimTarget = null;
        desireTarget = null;
        base.ScanPointsOfInterest();

        GameManager gameManager = Singleton<GameManager>.Instance;
        foreach (Player other in gameManager.players)
        {
            if (other == player || other == null)
                continue;
            if (other.actorState == Actor.ActorState.Dead)
            {
                // A teammate lying dead can be revived by standing on them.
                if (Singleton<SettingsManager>.Instance.MatchSettings.teamRevives && !gameManager.AreOpponents(other, player))
                    ScanAsDesirable(other.gameObject, DesirableType.DeadTeammate);
                continue;
            }
            if (gameManager.AreOpponents(other, player))
            {
                ScanAsVictim(other);
                ScanAsThreat(other.gameObject, ThreatType.Player);
            }
        }

        foreach (GameObject powerup in gameManager.spawnedPowerups)
        {
            if (powerup != null && powerup.GetComponent<Powerup>().powerupState == Powerup.PowerupState.Idle)
                ScanAsDesirable(powerup, DesirableType.Powerup);
        }

        if (player.HasDiscs + player.pendingDiscs < 2)
        {
            foreach (Disc disc in gameManager.activeDiscs)
            {
                if (disc != null && disc.movement == Projectile.Movement.Dropped && CanPickUp(disc))
                    ScanAsDesirable(disc.gameObject, DesirableType.DroppedDisc);
            }
        }
    }

    /// <summary>
    /// Whether the player's pickup would take this resting disc (as Player.OnPickupColliderTriggered
    /// decides).
    /// </summary>
    private bool CanPickUp(Disc disc)
    {
        if (disc.DiscOwner == player)
            return true;
        if (disc.isMiniDisc)
            return false;
        return disc.DiscOwner == null || Singleton<SettingsManager>.Instance.MatchSettings.canStealOpponentDiscs
            || (Singleton<SettingsManager>.Instance.teamMatch && !Singleton<GameManager>.Instance.AreOpponents(disc.DiscOwner, player));
    }

    /// <summary>
    /// 1.5 right here, falling to 0 at half the level's diagonal.
    /// </summary>
    private float Closeness(Vector3 position)
    {
        return Mathf.Max(1.5f - Vector2.Distance(transform.position, position) / Singleton<LevelManager>.Instance.level.box.size.magnitude * 3f, 0f);
    }

    private bool IsHoldingGoldenDisc
    {
        get { return player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding; }
    }

    protected override float GetInterestOfVictim(Player otherPlayer)
    {
        float visible = CanISeeTarget(otherPlayer) ? 1f : 0.2f;
        float inSight = actor.IsInLineOfSight(otherPlayer.transform.position) ? 1.5f : 1f;
        // Without a disc only a disarming swipe is left.
        float armed = player.HasDiscs > 0 ? 1f : 0.4f;
        float golden = otherPlayer.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding ? 2f : (IsHoldingGoldenDisc ? 0.5f : 1f);
        float vulnerable = otherPlayer.IsDisarmed ? 1.3f : 1f;
        return Closeness(otherPlayer.transform.position) * visible * inSight * armed * golden * vulnerable * aggressionMod;
    }

    protected override float GetInterestOfThreat(GameObject threat, ThreatType threatType)
    {
        float distance = Vector2.Distance(transform.position, threat.transform.position);
        switch (threatType)
        {
            case ThreatType.Player:
                Player other = threat.GetComponent<Player>();
                if (!actor.IsInLineOfSight(threat.transform.position) || !CanISeeTarget(other) || other.IsFrozen)
                    return 0f;
                // The golden disc holder runs from everyone.
                if (IsHoldingGoldenDisc)
                    return Closeness(threat.transform.position) * 3f * nervousMod;
                if (other.HasDiscs == 0)
                    return 0f;
                float aimedAt = other.IsAiming && Vector2.Dot(threat.transform.up, (transform.position - threat.transform.position).normalized) > 0.75f ? 2f : 1f;
                // Empty-handed and within a few steps of an armed opponent: get away.
                if (player.HasDiscs == 0 && distance < actor.physicsColliderRadius * 6f)
                    return 3f * nervousMod;
                return Closeness(threat.transform.position) * aimedAt * (player.HasDiscs == 0 ? 1.5f : 0.4f) * nervousMod;
            case ThreatType.Explosive:
                return distance < 17f && actor.IsInLineOfSight(threat.transform.position) ? 6f * nervousMod : 0f;
            case ThreatType.Fire:
                return distance < 5f ? 1.5f * nervousMod : 0f;
        }
        return 0f;
    }

    protected override float GetInterestOfDesire(GameObject desirable, DesirableType desirableType)
    {
        float closeness = Closeness(desirable.transform.position);
        switch (desirableType)
        {
            case DesirableType.Powerup:
                return closeness * 1.5f * greedyMod;
            case DesirableType.DroppedDisc:
                float golden = desirable.GetComponent<Disc>().IsGoldenDisc ? 3f : 1f;
                return closeness * (player.HasDiscs == 0 ? 3f : 1f) * golden * greedyMod;
            case DesirableType.DeadTeammate:
                return closeness * 2f;
        }
        return 0f;
    }

    #endregion

    #region Actions

    protected override void Attack()
    {
        player.Attack();
    }

    protected override void Block(GameObject go)
    {
        actor.RotateSnapTo((go.transform.position - transform.position).normalized);
        player.Attack();
    }

    /// <summary>
    /// Starts aiming at a player: the bot turns to where the target will be, holds for a while (a
    /// longer hold throws harder) and lets go.
    /// </summary>
    protected override void Throw(GameObject go)
    {
        aimTarget = go.GetComponent<Player>();
        isAiming = true;
        aimingTimer = 0f;
        // Harder bots charge longer throws, and always at distance.
        float maxHold = actor.aimDuration * (0.35f + 0.2f * difficulty);
        aimHoldTime = Random.Range(0.15f, maxHold);
        if (difficulty >= (int)SettingsManager.BotDifficulty.hard && Vector2.Distance(go.transform.position, transform.position) > throwRadius * 0.5f)
            aimHoldTime = actor.aimDuration;
        aimErrorAngle = Random.Range(-aimErrorByDifficulty[difficulty], aimErrorByDifficulty[difficulty]);
        playerInput.inputThrowHeld = true;
        path = null;
    }

    private void UpdateAiming()
    {
        aimingTimer += Time.deltaTime;
        // Given up when the disc is gone, the target is gone, or the Player let go of the button.
        if (player.HasDiscs == 0 || aimTarget == null || aimTarget.actorState == Actor.ActorState.Dead || !playerInput.inputThrowHeld
            || actor.IsStunned || actor.IsDashing || aimingTimer > aimHoldTime + 1.5f)
        {
            StopAimingThrow();
            return;
        }

        Vector2 targetPosition = aimTarget.transform.position;
        // Harder bots lead a moving target.
        if (difficulty >= (int)SettingsManager.BotDifficulty.medium)
            targetPosition += aimTarget.velocityStored * (Vector2.Distance(targetPosition, transform.position) / discTravelSpeed);
        aimDirection = Quaternion.Euler(0f, 0f, aimErrorAngle) * (targetPosition - (Vector2)transform.position).normalized;
        playerInput.inputMove = aimDirection;
        player.inputMove = aimDirection;
        player.Aim();

        if (actor.aimTimer >= aimHoldTime && Vector2.Dot(transform.up, aimDirection) > throwMinDotProduct)
        {
            player.ThrowDisc();
            StopAimingThrow();
        }
    }

    private void StopAimingThrow()
    {
        isAiming = false;
        aimTarget = null;
        if (playerInput != null && playerInput.inputThrowHeld)
        {
            playerInput.inputThrowHeld = false;
            player.StopAiming();
        }
    }

    protected override bool Dash(Vector2 dashDirection, bool avoidObstacles = true, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool trackFailedAttempts = true)
    {
        if (base.Dash(dashDirection, avoidObstacles, allowOutOfBounds, allowHazardInFrontOfEndPoint, trackFailedAttempts))
        {
            StopAimingThrow();
            playerInput.inputMove = dashDirection;
            player.Dash();
            unsafeDashAttempts = 0;
            return true;
        }
        // After a run of refused dashes the bot looks around for any safe way out.
        if (trackFailedAttempts && ++unsafeDashAttempts > 7)
            FindSafePlaceToDash(VectorExt.AngleFromVector(transform.up));
        return false;
    }

    /// <summary>
    /// Stalemate prevention: tries sixteen directions for a dash that lands on solid ground off
    /// the floor the bot is stuck on.
    /// </summary>
    private void FindSafePlaceToDash(float startingAngle)
    {
        if (actor.IsDashing)
            return;
        unsafeDashAttempts = 0;
        int increments = 16;
        for (int i = 0; i < increments; i++)
        {
            Vector2 direction = VectorExt.VectorFromAngle(360f / increments * i + startingAngle) * actor.dashDistanceInvulnerable;
            if (Singleton<LevelManager>.Instance.IsPointOnHazard((Vector2)transform.position + direction))
                continue;
            if (actor.movingFloor != null && Physics2D.OverlapPoint((Vector2)transform.position + direction, 1 << LayerMask.NameToLayer("MovingFloor")) == actor.movingFloor.collider)
                continue;
            if (Dash(direction.normalized, false, true, true, false))
            {
                reasonForLastDash = "dashed to escape a spot I was stuck on";
                return;
            }
        }
    }

    #endregion
}
