/*
 * Drives a computer-controlled Actor through a state machine of wandering, collecting, attacking,
 * fleeing and related states, while subclasses supply scoring, state choice and actions through
 * virtual hooks. Each frame Update advances timers. A randomized scan scores threats, victims and
 * desirables and then calls ConsiderChangingState, and a separate randomized action tick calls
 * TakeAction. Movement runs through targetPosition: CreatePath asks the A* Seeker for a path,
 * OnPathComplete stores it, and MoveOnPath steers moveDir along its waypoints, converting from
 * moving-floor local space when needed. When a live target cannot be reached, the AI can reroute
 * to the nearest manhole instead.
 */
using System;
using UnityEngine;
using MonsterLove.StateMachine;
using Pathfinding;

public class AI : MonoBehaviour
{
    #region State
    /// <summary>
    /// Keys of the state machine. Dead is the start state set in Awake, and Update forces it
    /// whenever the actor dies during play.
    /// </summary>
    public enum AIState
    {
        Wandering,
        Collecting,
        Attacking,
        Fleeing,
        Diverting,
        Retrieving,
        FlickingSwitch,
        Idle,
        Dead,
        Seeking,
    }
    /// <summary>
    /// Value that stateChangeReluctance falls back to on every frame once
    /// stateChangeReluctanceCooldown has run out.
    /// </summary>
    public float stateChangeReluctanceDefault = 0.7f;
    [SerializeField]
    protected string reasonForLastDash;
    #endregion
    // cache
    protected Actor actor;

    // fsm
    protected StateMachine<AIState> fsm;

    // nav'ing
    public float stateChangeReluctanceCooldown; // can't change state as frequently as the normal ActionDelay;
    public float stateChangeReluctance; // resets to default when cooldown is over
    /// <summary>
    /// Destination that CreatePath plans to. It is kept in world space and converted to
    /// moving-floor local space only for the path request.
    /// </summary>
    public Vector3 targetPosition = Vector3.zero;
    /// <summary>
    /// Set in OnPathComplete when the path belongs to a moving floor's graph. While it is set,
    /// waypoints are stored local to that floor and must be transformed back to world space before
    /// use.
    /// </summary>
    protected MovingFloor currentGraphMovingFloor;

    protected Seeker seeker;
    protected SimpleSmoothModifier smoothModifier;
    protected PathEdgeModifier pathEdgeModifier;
    public GameObject targetObject;
    public Path path;
    /// <summary>
    /// Written by InitPathSettings into the Seeker as the entry cost for tag 1, so nodes with that
    /// tag are expensive to cross rather than forbidden.
    /// </summary>
    protected int outOfBoundsReluctance = 4000;
    public int currentWaypoint = 0;
    /// <summary>
    /// Radius at which a waypoint counts as reached, doubled on wet floors. It is also the "already
    /// there" radius in CreatePath and the match radius in DoesPathEndAt.
    /// </summary>
    protected float nextWaypointDistance = 1.5f;
    /// <summary>
    /// Beyond this distance from the current waypoint, ReactToTeleportal treats the actor as having
    /// jumped.
    /// </summary>
    protected float currentWaypointTooFarDistance = 3f;
    protected float divertingDistance = 3f;
    public float pathLength;
    /// <summary>
    /// Passed to FleePath as its flee length; fleeSpread and fleeAimStrength tune how the random
    /// flee path is picked.
    /// </summary>
    protected int fleeDistance = 15000;
    protected int fleeSpread = 1000;
    protected float fleeAimStrength = 0.75f;
    /// <summary>
    /// Minimum seconds between path requests, roughly 1/60 s. CreatePath and
    /// TryWalkingToManholeInstead both check createPathTimer against it.
    /// </summary>
    protected static float createPathDelay = 0.01666f;
    /// <summary>
    /// Reused buffer for NearbyPlant; its length of 8 caps how many plants one query can return.
    /// </summary>
    protected Collider2D[] nearbyPlants = new Collider2D[8];
    public bool reachedEndOfPath = false;
    public bool recalculatingPath = false;
    /// <summary>
    /// Set while the actor dashes, so that a fresh path is requested on the first frame after the
    /// dash ends.
    /// </summary>
    protected bool createPathAfterDash;
    [SerializeField]
    protected Vector2 moveDir = Vector2.zero;
    protected float moveInputSpeed = 20f;
    protected Manhole manholeDestination;
    protected RaycastHit2D raycastHit;

    // brain
    [SerializeField]
    protected float scanTimer = 0f;
    /// <summary>
    /// Pool from which both the scan interval and the action interval are drawn, each pick uniform
    /// among the three values.
    /// </summary>
    protected float[] reactionTimes = new float[] { 0.1f, 0.2f, 0.3f };
    protected float scanDelay = 0.3f;
    [SerializeField]
    protected float actionTimer = 0f;
    [SerializeField]
    protected float actionDelay = 0.2f;
    /// <summary>
    /// Stops increasing once it passes inputDelay, so it never grows more than one frame's delta
    /// above that delay.
    /// </summary>
    protected float inputTimer = 0f;
    protected float inputDelay = 0.15f;
    protected float createPathTimer = 0f;
    public GameObject desireTarget;
    public Player victimTarget;
    public GameObject threatTarget;
    protected float interestLevel;
    public float ambientInterestLevel = 0f;
    public float ambientInterestMod = 1f;
    public float aggressionMod = 1f;
    public float nervousMod = 1f;
    public float greedyMod = 1f;
    /// <summary>
    /// Best single scores from the latest scan. They are reset to zero at the start of each scan,
    /// so only a positive interest can pick a target.
    /// </summary>
    public float bestDesireSoFar;
    public float bestVictimSoFar;
    public float bestThreatSoFar;
    /// <summary>
    /// Sums of every interest scored in the latest scan, one per kind, including candidates that
    /// were not picked.
    /// </summary>
    public float totalDesireLevel = 0f;
    public float totalVictimLevel = 0f;
    public float totalThreatLevel = 0f;
    protected float attackRadius = 5f;
    protected float throwRadius = 34f;
    protected float throwRadiusAimed = 41f;
    protected float blockRadiusDiscs = 10f;
    protected float blockRadiusPlayers = 2f;
    protected float throwMinDotProduct = 0.85f;
    protected float dashDistance;

    /// <summary>
    /// Optional callback that MoveOnPath runs in place of its default end-of-path handling.
    /// </summary>
    protected delegate bool PathEndDelegate();

    public enum InterestType { None, Desirable, Victim, Threat, Diversion};

    public enum DesirableType { Powerup, DroppedDisc, DeadTeammate};

    public enum ThreatType { Player, Explosive, Fire};

    /// <summary>
    /// Reused buffer holding the five probe points for IsPositionHiddenByPlants.
    /// </summary>
    private Vector2[] plantCollisionPoints = new Vector2[5];

    public string printState; // debug

    #region Unity Functions
    /// <summary>
    /// Caches the Actor, starts the FSM in Dead and copies the actor's dash distance once, so later
    /// changes to actor.dashDistance are not seen here.
    /// </summary>
    protected virtual void Awake()
    {
        actor = GetComponent<Actor>();
        fsm = StateMachine<AIState>.Initialize(this, AIState.Dead);
        dashDistance = actor.dashDistance;
    }
    #endregion

    #region Init Functions

    /// <summary>
    /// Adds the Seeker and both path modifiers only on the first call, while seeker is still null,
    /// then reapplies the smoothing settings on every call.
    /// </summary>
    public virtual void InitPathSettings()
    {
        if (seeker == null)
        {
            seeker = gameObject.AddComponent<Seeker>();
            smoothModifier = gameObject.AddComponent<SimpleSmoothModifier>();
            pathEdgeModifier = gameObject.AddComponent<PathEdgeModifier>();
            seeker.tagEntryCosts[1] = (uint)outOfBoundsReluctance;
        }
        smoothModifier.maxSegmentLength = 1f;
        smoothModifier.strength = 0.5f;
        smoothModifier.iterations = 1;
    }

    /// <summary>
    /// Resets the AI by stopping coroutines and clearing the path, input and every target, then
    /// requests a path and applies difficulty. CreatePath still obeys its play-state and timer
    /// checks, so it may request nothing here.
    /// </summary>
    public virtual void Init()
    {
        StopAllCoroutines();

        DestroyPath();
        moveDir = Vector2.zero;
        threatTarget = null;
        victimTarget = null;
        desireTarget = null;
        targetObject = null;

        CreatePath();
        SetDifficulty();
    }

    /// <summary>
    /// Empty hook that Init calls last, for subclasses to override.
    /// </summary>
    protected virtual void SetDifficulty()
    {

    }
    #endregion

    #region Update Functions

    /// <summary>
    /// Nothing runs outside play. During play a dead actor drops its path and manhole goal and the
    /// FSM is moved to Dead, and ChangeState is called again on every such frame.
    /// </summary>
    protected virtual void Update()
    {
        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing || actor.actorState == Actor.ActorState.Dead) {
            if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing) {
                path = null;
                manholeDestination = null;
                fsm.ChangeState(AIState.Dead);
            }
            return;
        }
        UpdateBehaviour();
    }

    /// <summary>
    /// Advances all timers by the frame time and fires the scan and action ticks when their random
    /// delays pass. Scans are skipped while Attacking. Reluctance returns to its default once its
    /// cooldown is spent, a manhole goal is cleared once the actor is inside one, and a path is
    /// requested once right after each dash.
    /// </summary>
    protected virtual void UpdateBehaviour()
    {
        // check the radar for stuff to react to
        if (scanTimer > scanDelay && fsm.State != AIState.Attacking)
        {
            ScanPointsOfInterest();
            ConsiderChangingState(); // after scanning
            scanTimer = 0f;
            scanDelay = GetRandomReactionTime();
            // At impossible difficulty or above the scan interval is tripled, so for example a 0.2
            // s pick becomes 0.6 s.
            if ((int)Singleton<SettingsManager>.Instance.botDifficulty >= (int)SettingsManager.BotDifficulty.impossible)
                scanDelay *= 3f;
        }
        scanTimer += Time.deltaTime;

        // act periodically, not every frame
        actionTimer += Time.deltaTime;

        // refresh path
        createPathTimer += Time.deltaTime;

        // refresh input
        if (inputTimer <= inputDelay) inputTimer += Time.deltaTime;

        // reduce state change reluctance cooldown
        if (stateChangeReluctanceCooldown > 0f) stateChangeReluctanceCooldown -= Time.deltaTime;
        else stateChangeReluctance = stateChangeReluctanceDefault;

        // update manhole
        if (actor.IsInManhole)
            manholeDestination = null;
        
        // reset the path
        if (actor.IsDashing) createPathAfterDash = true;
        else if (createPathAfterDash) { CreatePath(); createPathAfterDash = false; }
        
        // if we're at an interval where its time to make a decision, act accordingly
        if (actionTimer > actionDelay)
        {
            actionTimer = 0f;
            // A new random delay is drawn after each action, so consecutive actions are spaced
            // 0.1, 0.2 or 0.3 s apart.
            actionDelay = GetRandomReactionTime();
            TakeAction();
        }
    }

    /// <summary>
    /// Random.Range with int arguments excludes its upper bound, so every index drawn is valid.
    /// </summary>
    protected virtual float GetRandomReactionTime()
    {
        return reactionTimes[UnityEngine.Random.Range(0, reactionTimes.Length)];
    }

    #endregion

    #region Events

    public void OnEnterMovingFloor(MovingFloor movingFloor)
    {

    }

    public void OnExitMovingFloor()
    {

    }

    /// <summary>
    /// A destroyed object, which Unity compares as null, or a deactivated one counts as gone.
    /// activeSelf ignores whether parent objects are active.
    /// </summary>
    protected bool IsObjectStillThere(GameObject target)
    {
        return target != null && target.activeSelf;
    }

    /// <summary>
    /// Follows the live target's position. If the target has vanished, it resets reluctance to
    /// default and rescans and chooses a state at once, without waiting for the scan timer.
    /// </summary>
    protected virtual void LocateTarget()
    {
        if (IsObjectStillThere(targetObject)) {
            targetPosition = targetObject.transform.position;
        } else {
            // the thing that we're trying to chase, flick or whatever is gone, repick (like if a player dies but its the player you're chasing)
            stateChangeReluctance = stateChangeReluctanceDefault;
            ScanPointsOfInterest();
            ConsiderChangingState(); // after scanning
        }
    }

    #endregion

    #region Pathfinding

    /// <summary>
    /// Requests a new path to targetPosition. It returns early outside play or when less than
    /// createPathDelay has passed since the last request, so callers cannot assume that a path was
    /// started.
    /// </summary>
    public virtual void CreatePath()
    {
        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing) return;

        // check if there's enough time
        if (createPathTimer < createPathDelay) return;
        createPathTimer = 0f;

        // Within 1.5 units of the goal no path is requested and reachedEndOfPath is set. An active
        // switch is attacked from here while flicking switches, and a collection that ends here
        // turns into Diverting.
        if (Vector3.Distance(transform.position, targetPosition) < nextWaypointDistance)
        {
            if (fsm.State == AIState.FlickingSwitch && IsObjectStillThere(targetObject) && targetObject.GetComponent<Switch>().isActive)
            {
                // send an input to attack the switch
                actor.RotateSnapTo((Vector2)(targetObject.transform.position - transform.position).normalized);
                Attack();
            }
            else if (fsm.State == AIState.Collecting)
            {
                // collection likely broke, might as well move on
                fsm.ChangeState(AIState.Diverting);
            }
            reachedEndOfPath = true;
            return;
        }

        Path newPath = null;
        Vector3 start = transform.position;
        Vector3 end = targetPosition;
        seeker.graphMask = Singleton<LevelManager>.Instance.GetBestGraphForTarget(transform.position, targetPosition);

        if (seeker.graphMask != GraphMask.FromGraphIndex(0)) {
            // If it's a movingfloor then we'll need to move the start/end position into local space
            // we have to iterate to find matching moving floor because we don't want to get multiple references to the same mask,
            // but different transforms in the cases of 2+ moving floors
            for (int i = 0; i < Singleton<LevelManager>.Instance.level.allMovingFloors.Length; i++) {
                if (Singleton<LevelManager>.Instance.level.allMovingFloors[i].graphMask == seeker.graphMask) {
                    start = Singleton<LevelManager>.Instance.level.allMovingFloors[i].GetInverseTransformPoint(start);
                    end = Singleton<LevelManager>.Instance.level.allMovingFloors[i].GetInverseTransformPoint(end);
                    break;
                }
            }
        }

        // Idle requests nothing. Dead has no case, so newPath stays null, no request is made and
        // the flags keep their values.
        switch (fsm.State)
        {
            case AIState.Idle: return;
            case AIState.Wandering:
            case AIState.Collecting:
            case AIState.Attacking:
            case AIState.Diverting:
            case AIState.Retrieving:
            case AIState.FlickingSwitch:
            case AIState.Seeking:
                newPath = ABPath.Construct(start, end, OnPathComplete);
                break;
            case AIState.Fleeing:
                // FleePath searches for a route leading away from end rather than toward it,
                // shaped by the flee length, aim strength and spread fields.
                RandomPath rp = FleePath.Construct(start, end, fleeDistance, OnPathComplete);
                rp.aimStrength = fleeAimStrength;
                rp.spread = fleeSpread;
                newPath = rp;
                break;
        }

        if (newPath != null)
        {
            // The seeker calls OnPathComplete later. Until then recalculatingPath stays true, and
            // MoveOnPath and IsHeadingToManhole read it.
            seeker.StartPath(newPath);
            recalculatingPath = true;
            reachedEndOfPath = false;
        }
    }

    /// <summary>
    /// Seeker callback. On error the previous path is kept and only the pending flag clears. The
    /// moving-floor lookup uses the path's own graph mask, and without a break the last matching
    /// floor wins. A pending manhole goal is dropped when the resulting path does not finish at
    /// that manhole.
    /// </summary>
    protected virtual void OnPathComplete(Path p)
    {
        recalculatingPath = false;
        if (!p.error)
        {
            path = p;
            currentWaypoint = 0;
            pathLength = path.GetTotalLength();
        }

        currentGraphMovingFloor = null;

        if (path == null) return;

        if (path.nnConstraint.graphMask != GraphMask.FromGraphIndex(0)) {
            for (int i = 0; i < Singleton<LevelManager>.Instance.level.allMovingFloors.Length; i++) {
                if (Singleton<LevelManager>.Instance.level.allMovingFloors[i].graphMask == path.nnConstraint.graphMask) {
                    currentGraphMovingFloor = Singleton<LevelManager>.Instance.level.allMovingFloors[i];
                }
            }
        }

        if (manholeDestination != null)
        {
            if (!DoesPathEndAt(manholeDestination.transform.position))
                manholeDestination = null;
        }
    }

    /// <summary>
    /// A grid node counts as an edge whenever it lacks a connection to any of its eight neighbours.
    /// </summary>
    private bool IsGraphNodeOnEdge(GridNode node)
    {
        if (node.HasConnectionsToAllEightNeighbours) return false;
        return true;
    }

    /// <summary>
    /// Snaps the actor and targetPosition to their nearest graph nodes. A missing or unwalkable
    /// node on either side means unreachable; otherwise the library's connectivity check decides
    /// without running a search.
    /// </summary>
    protected bool IsTargetPathable()
    {
        // get the endpoints of the path
        NNInfo start = AstarPath.active.GetNearest(transform.position, NNConstraint.Default);
        NNInfo end = AstarPath.active.GetNearest(targetPosition, NNConstraint.Default);
        if (start.node == null || !start.node.Walkable || end.node == null || !end.node.Walkable) return false;

        return PathUtilities.IsPathPossible(start.node, end.node);
    }

    /// <summary>
    /// Clears the path and marks it finished, so that MoveOnPath and its callers see no route in
    /// progress.
    /// </summary>
    protected void DestroyPath()
    {
        reachedEndOfPath = true;
        path = null;
    }

    /// <summary>
    /// Checks nodes from index 1 onward, skipping the start node. A null path, or one with fewer
    /// than two nodes, counts as walkable.
    /// </summary>
    public bool IsPathOnWalkableNodes()
    {
        if (path == null)
            return true;

        if (path.path.Count < 2)
            return true;

        for (int i = 1; i < path.path.Count; i++)
        {
            if (!path.path[i].Walkable)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Steers along the path one frame at a time and does nothing while aiming. Input first decays
    /// toward zero, twice as fast unless fleeing (at 60 fps t is about 0.67 against 0.33). Reached
    /// waypoints are then skipped. At the end of the path the callback runs, or else a hazard dash
    /// and the manhole fallback are tried. Otherwise input is pulled toward the next waypoint and
    /// bent away from nearby actors and fire.
    /// </summary>
    protected virtual void MoveOnPath(PathEndDelegate OnEndReached = null)
    {
        if (actor.IsAiming)
            return;

        if (fsm.State != AIState.Fleeing)
            moveDir = Vector2.Lerp(actor.inputMove, Vector2.zero, moveInputSpeed * Time.deltaTime * 2);
        else
            moveDir = Vector2.Lerp(actor.inputMove, Vector2.zero, moveInputSpeed * Time.deltaTime);

        if (path == null)
        {
            // With no path and no request in flight the end counts as reached; a request in flight
            // leaves the flag unchanged.
            if (!recalculatingPath)
                reachedEndOfPath = true;
            return;
        }

        // Several waypoints can be passed in one frame when they lie close together.
        while (currentWaypoint < path.vectorPath.Count && IsPositionCloseToCurrentWaypoint())
        {
            currentWaypoint++;
            // if we're mulling around right before the end of the path, and are at a hazard, just move on
            if (currentWaypoint == path.vectorPath.Count - 1 && Singleton<LevelManager>.Instance.IsPointOnHazard(GetCurrentWaypointPosition()))
            {
                // When the final waypoint lies on a hazard, a parented actor has a 25% chance of
                // going Idle. Otherwise the index is pushed past the end, so the end handling
                // below runs.
                if (Chance.PercentageTrue(25f) && transform.parent != null)
                    fsm.ChangeState(AIState.Idle);
                else
                    currentWaypoint = path.vectorPath.Count;
            }
        }

        // if we've hit the end of the path
        if (currentWaypoint >= path.vectorPath.Count)
        {
            path = null;
            reachedEndOfPath = true;
            moveDir = Vector2.zero;

            // A supplied callback replaces the hazard dash. Without one, if the point one unit
            // ahead touches a hazard and the target is more than 5 units away, a forward dash is
            // tried that must not end just before a hazard.
            if (OnEndReached != null)
                OnEndReached();
            else if (!actor.IsDashing && actor.IsPositionTouchingHazard(transform.position + transform.up))
            {
                // try a dodge toward the target pos on the other side of the hazard
                if ((targetPosition - transform.position).magnitude > 5 &&
                    Dash(transform.up, true, true, false))
                {
                    reasonForLastDash = "AI.cs:395 - dashed because target is on other side of hazard";
                    return;
                }
            }

            // Reached when no dash was started: if the target still exists but cannot be reached,
            // the AI reroutes to a manhole.
            TryWalkingToManholeInstead();
            return;
        }

        PushControllerTowardsNextWaypoint();

        AvoidOtherActors();
        AvoidFire();
    }

    /// <summary>
    /// Wet floors double the reach radius, from 1.5 to 3 units.
    /// </summary>
    protected bool IsPositionCloseToCurrentWaypoint()
    {
        float distOffset = nextWaypointDistance;
        if (actor.IsOnWetFloor) distOffset *= 2f;
        return Vector3.Distance(transform.position, GetCurrentWaypointPosition()) < distOffset;
    }

    protected bool IsPositionTooFarFromCurrentWaypoint()
    {
        return Vector3.Distance(transform.position, GetCurrentWaypointPosition()) > currentWaypointTooFarDistance;
    }

    /// <summary>
    /// Points on a moving floor's graph are stored in that floor's local space and are mapped to
    /// world space here using the floor's current pose, so they move with the floor.
    /// </summary>
    protected Vector3 GetCurrentWaypointPosition()
    {
        if (currentGraphMovingFloor != null) {
            return currentGraphMovingFloor.GetTransformPoint(path.vectorPath[currentWaypoint]);
        } else {
            return path.vectorPath[currentWaypoint];
        }
    }

    protected Vector3 GetFinalWaypointPosition()
    {
        Vector3 wayPoint = path.vectorPath[path.vectorPath.Count - 1];
        if (currentGraphMovingFloor != null) {
            wayPoint = currentGraphMovingFloor.GetTransformPoint(wayPoint);
        }
        return wayPoint;
    }

    /// <summary>
    /// Blends the current input toward the unit direction of the waypoint. At 60 fps t is about
    /// 0.33, so turning takes a few frames; at very low frame rates t clamps to 1 and the input
    /// snaps.
    /// </summary>
    protected virtual void PushControllerTowardsNextWaypoint()
    {
        moveDir = Vector2.Lerp(actor.inputMove,
            ((Vector2)(GetCurrentWaypointPosition() - transform.position).normalized),
            moveInputSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Skipped while dashing; otherwise it casts along moveDir against the actor's player layer.
    /// </summary>
    protected void AvoidOtherActors()
    {
        if (actor.IsDashing) return;

        DivertAroundObjectsOnLayer(actor.playerLayer);
    }

    /// <summary>
    /// Probes a point 3 units ahead along the actor's facing and diverts around it when that point
    /// is on a fire cell. It is skipped while dashing or invulnerable.
    /// </summary>
    protected void AvoidFire()
    {
        if (actor.IsDashing || actor.IsInvulnerable)
            return;

        Vector2 localPos = transform.TransformPoint(new Vector2(0f, 3f));
        if (Singleton<CellManager>.Instance.IsPositionTouchingCellType(localPos, CellManager.CellType.Fire))
            DivertPath(localPos);
    }

    protected void DivertAroundObjectsOnLayer(LayerMask layer)
    {
        // Casts 3 units along the current move direction. Hits that the actor has no line of sight
        // to are ignored.
        raycastHit = Physics2D.Raycast(transform.position, moveDir.normalized, divertingDistance, layer);
        if (raycastHit) {
            if (actor.IsInLineOfSight(raycastHit.point) == false)
                return;
            DivertPath(raycastHit.point);
        }

    }

    /// <summary>
    /// Sets a detour and enters Diverting, unless Diverting was the previous state; in that case it
    /// asks for a fresh state choice rather than starting another detour. The obstacle point is
    /// rotated about the actor by 40 to 70 degrees, to the side given by the sign of the cross
    /// product, then pushed 3 to 6 units further out. An obstacle dead ahead gives z = 0 and a
    /// positive rotation.
    /// </summary>
    protected void DivertPath(Vector3 avoidPosition) {
        if (fsm.LastState != AIState.Diverting)
        {
            Vector3 dir = Vector3.Cross(transform.up, avoidPosition - transform.position);
            float deflect = UnityEngine.Random.Range(40f, 70f);
            targetPosition = VectorExt.RotatePointAroundPivot(avoidPosition, transform.position, new Vector3(0, 0, dir.z < 0 ? -deflect : deflect));
            targetPosition += (targetPosition - transform.position).normalized * UnityEngine.Random.Range(3, 6f);
            fsm.ChangeState(AIState.Diverting);
        }
        else
        {
            ConsiderChangingState();
        }
    }

    /// <summary>
    /// False without a manhole goal or when the actor is not Alive. Otherwise it is true within 3
    /// units of the manhole (twice the waypoint distance, compared squared), while a new path is
    /// still pending, or when the current path ends at the manhole.
    /// </summary>
    protected bool IsHeadingToManhole {
        get {
            if (manholeDestination == null || actor.actorState != Actor.ActorState.Alive) return false;
            Vector2 testDest = manholeDestination.transform.position;
            float realErr = nextWaypointDistance * 2;
            if (((Vector2)transform.position - testDest).sqrMagnitude < (realErr * realErr))
                return true;

            if (recalculatingPath)
                return true;

            if (DoesPathEndAt(testDest))
                return true;
            return false;
        }
    }

    /// <summary>
    /// Compares in 2D against the final waypoint in world space, within 1.5 units. A null or empty
    /// path never matches.
    /// </summary>
    protected bool DoesPathEndAt(Vector2 position)
    {
        if (path != null && path.vectorPath != null && path.vectorPath.Count > 0) {
            return ((Vector2)GetFinalWaypointPosition() - position).sqrMagnitude < (nextWaypointDistance * nextWaypointDistance);
        } else {
            return false;
        }
    }

    /// <summary>
    /// Returns true only when it starts a reroute. That needs the path timer to be ready, a target
    /// that exists but cannot be reached, more than 1.5 units left to it, and an enterable nearest
    /// pathable manhole. Reluctance is then set to 3 for 2 seconds. The timer check matches the one
    /// in CreatePath, so the CreatePath call below is not throttled.
    /// </summary>
    protected bool TryWalkingToManholeInstead() {
        // if we can't reach the object, make a path to a manhole instead
        if (createPathTimer < createPathDelay) return false;
        if (IsObjectStillThere(targetObject) && !IsTargetPathable()) {
            // sometimes it's ok to end early, such as when chasing a powerup that is in an unpathable area
            if ((targetPosition - transform.position).magnitude > nextWaypointDistance) {
                Manhole nearestPathableManhole = Singleton<LevelManager>.Instance.GetNearestPathableManhole(transform.position);
                if (nearestPathableManhole != null && nearestPathableManhole.IsEnterable) {
                    Debug.Log(string.Format("Reached end of path in {0}, walking to nearest manhole", fsm.State));
                    targetPosition = nearestPathableManhole.transform.position;
                    manholeDestination = nearestPathableManhole;
                    SetStateChangeReluctance(3f, 2f);
                    CreatePath();
                    return true;
                }
            }
        }
        return false;
    }

    #endregion

    #region Decision Making
    /// <summary>
    /// With a 1% chance heads for the nearest pathable manhole and holds reluctance at 3 for 3
    /// seconds. Otherwise it samples three points inside the level boundary, inset 2 units from
    /// each edge, rotates them by the level's rotation about the origin, and keeps the one whose
    /// direction best matches the actor's facing. A point straight ahead scores a dot of 1 and one
    /// directly behind scores -1.
    /// </summary>
    protected virtual void SetRandomTargetPos()
    {
        // sometimes I like to wander to manholes for funsies
        if (Chance.PercentageTrue(1)) {
            Manhole nearestPathableManhole = Singleton<LevelManager>.Instance.GetNearestPathableManhole(transform.position);
            if (nearestPathableManhole != null) {
                Debug.Log("Wandering to nearest manhole");
                targetPosition = nearestPathableManhole.transform.position;
                manholeDestination = nearestPathableManhole;
                SetStateChangeReluctance(3f, 3f);
                return;
            }
        }

        // otherwise wander naturally
        float bestPointDot = -1f;
        Vector2 newTargetPos;
        float pointDot;
        for (int i = 0; i < 3; i++) {
            newTargetPos = new Vector2(UnityEngine.Random.Range(-Singleton<LevelManager>.Instance.levelBoundary.size.x * .5f + 2, Singleton<LevelManager>.Instance.levelBoundary.size.x * .5f - 2),
                UnityEngine.Random.Range(-Singleton<LevelManager>.Instance.levelBoundary.size.y * .5f + 2, Singleton<LevelManager>.Instance.levelBoundary.size.y * .5f - 2));
            newTargetPos = VectorExt.RotatePointAroundPivot((Vector3)newTargetPos, Vector3.zero, Singleton<LevelManager>.Instance.level.transform.eulerAngles);
            pointDot = Vector2.Dot((newTargetPos - (Vector2)transform.position).normalized, transform.up);
            if (pointDot > bestPointDot) {
                targetPosition = newTargetPos;
                bestPointDot = pointDot;
            }
        }
    }

    /// <summary>
    /// Picks a uniform point in the axis-aligned bounds of the floor's collider, which can fall
    /// outside the collider itself. A null floor leaves the target unchanged.
    /// </summary>
    protected virtual void SetRandomTargetPosOnMovingFloor(MovingFloor mf)
    {
        if (mf == null) return;
        targetPosition = new Vector2(UnityEngine.Random.Range(mf.collider.bounds.min.x, mf.collider.bounds.max.x),
            UnityEngine.Random.Range(mf.collider.bounds.min.y, mf.collider.bounds.max.y));
    }

    /// <summary>
    /// After a teleport, if the actor is more than 3 units from its current waypoint, scans ahead
    /// for a waypoint 1.5 to 3 units from the point one unit in front of it, and the last match
    /// wins. With no match, no path, or when the actor was not far off, it falls back to
    /// CreatePath.
    /// </summary>
    public virtual void ReactToTeleportal()
    {
        // update the current waypoint since we may have jumped
        bool updatedWaypoint = false;
        if (path != null && currentWaypoint < path.vectorPath.Count && IsPositionTooFarFromCurrentWaypoint()) {
            // find what waypoint we should be heading to now
            for (int i = currentWaypoint; i < path.vectorPath.Count; i++) {
                Vector3 pathVector = path.vectorPath[i];
                if (currentGraphMovingFloor != null) {
                    pathVector = currentGraphMovingFloor.GetTransformPoint(pathVector);
                }

                // to get a proper measurement, use our true velocity to estimate what our collider's front is
                float dist = Vector3.Distance(transform.position + transform.up, pathVector);

                // determine whether we've crossed a tele-boundary into a region further on the current path by comparing
                // lengths to our current waypoint vs. how far away the path vector is from us
                if (dist < currentWaypointTooFarDistance && dist >= nextWaypointDistance) {
                    currentWaypoint = i;
                    updatedWaypoint = true;
                }
            }
            // assume the destination is unchanged
        }
        if (!updatedWaypoint) {
            CreatePath();
        }
    }
    #endregion
    #region Actions
    /// <summary>
    /// Action hooks left empty for subclasses. TakeAction runs on each action tick, and Attack is
    /// called when CreatePath arrives at an active switch.
    /// </summary>
    protected virtual void TakeAction() {}

    protected virtual void Block(GameObject go) {}

    protected virtual void Attack() {}
    protected virtual void Throw(GameObject go) {}

    /// <summary>
    /// Refuses when the actor cannot dash or IsDashSafe rejects the direction. On success it only
    /// snaps facing, sets moveDir and the actor's input to the direction, and drops the path. If
    /// the actor then dashes, UpdateBehaviour requests a path after the dash.
    /// </summary>
    protected virtual bool Dash(Vector2 dashDirection, bool avoidObstacles = true, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool trackFailedAttempts = true)
    {
        if (!actor.canDash || !actor.IsDashSafe(dashDirection, avoidObstacles, allowOutOfBounds, allowHazardInFrontOfEndPoint))
            return false;

        actor.RotateSnapTo(dashDirection);
        moveDir = dashDirection;
        actor.inputMove = dashDirection;
        path = null; // typically we dash to avoid something in the path

        return true;
    }


    #endregion

    #region Pattern Recognition
    /// <summary>
    /// Clears the best and total scores, then scores as threats every non-null active explosive
    /// tagged Grenade or Explosion, plus a sample of active fires. Target fields are not cleared,
    /// so an earlier target stays when nothing scores above zero. This base scan scores threats
    /// only.
    /// </summary>
    protected virtual void ScanPointsOfInterest()
    {
        bestDesireSoFar = 0f;
        bestVictimSoFar = 0f;
        bestThreatSoFar = 0f;
        interestLevel = 0f;
        totalDesireLevel = 0f;
        totalThreatLevel = 0f;
        totalVictimLevel = 0f;
        for (int i = 0; i < Singleton<GameManager>.Instance.activeExplosives.Count; i++) {
            if (Singleton<GameManager>.Instance.activeExplosives[i] != null) {
                if (Singleton<GameManager>.Instance.activeExplosives[i].CompareTag("Grenade") || Singleton<GameManager>.Instance.activeExplosives[i].CompareTag("Explosion")) {
                    ScanAsThreat(Singleton<GameManager>.Instance.activeExplosives[i], ThreatType.Explosive);
                }
            }
        }

        int x = 0;
        // Samples every Nth fire so at most about 5 are checked; with fewer than 10 fires, every
        // fire is scanned.
        int threatModulo = Mathf.Max(1, Singleton<GameManager>.Instance.activeFires.Count / 5); // maximum of 5 fire checks
        if (threatModulo > 0) {
            foreach (var activeFire in Singleton<GameManager>.Instance.activeFires) {
                if (x % threatModulo == 0)
                    ScanAsThreat(activeFire, ThreatType.Fire);
                x++;
            }
        }
    }

    /// <summary>
    /// Keeps the highest-scoring candidate. The strict comparison keeps the first of equal scores,
    /// and a zero score never replaces a target. Every score, picked or not, adds to the total, and
    /// ScanAsVictim and ScanAsDesirable follow the same rule.
    /// </summary>
    protected virtual void ScanAsThreat(GameObject go, ThreatType threatType)
    {
        interestLevel = GetInterestOfThreat(go, threatType);
        if (interestLevel > bestThreatSoFar)
        {
            threatTarget = go;
            bestThreatSoFar = interestLevel;
        }
        totalThreatLevel += interestLevel;
    }

    protected virtual void ScanAsVictim(Player otherPlayer)
    {
        interestLevel = GetInterestOfVictim(otherPlayer);
        if (interestLevel > bestVictimSoFar)
        {
            victimTarget = otherPlayer;
            bestVictimSoFar = interestLevel;
        }
        totalVictimLevel += interestLevel;
    }

    protected virtual void ScanAsDesirable(GameObject go, DesirableType desirableType)
    {
        interestLevel = GetInterestOfDesire(go, desirableType);
        if (interestLevel > bestDesireSoFar)
        {
            desireTarget = go;
            bestDesireSoFar = interestLevel;
        }
        totalDesireLevel += interestLevel;
    }

    /// <summary>
    /// Scoring hooks return zero here, so without overrides no target is ever picked.
    /// </summary>
    protected virtual float GetInterestOfThreat(GameObject threat, ThreatType threatType) { return 0f; }

    protected virtual float GetInterestOfVictim(Player otherPlayer) { return 0f; }

    protected virtual float GetInterestOfDesire(GameObject desirable, DesirableType desirableType) { return 0f; }

    protected virtual void ConsiderChangingState() {}

    /// <summary>
    /// UpdateBehaviour counts the duration down and restores stateChangeReluctanceDefault when it
    /// runs out.
    /// </summary>
    protected void SetStateChangeReluctance(float changeReluctance, float duration)
    {
        stateChangeReluctance = changeReluctance;
        stateChangeReluctanceCooldown = duration;
    }

    /// <summary>
    /// Impossible difficulty always sees. A disguised or shadowed player is seen when holding the
    /// golden disc, when moving faster than 6 minus twice the difficulty value, or while the
    /// disguise is younger than disguiseStartDuration × (5 + difficulty) × 5. At difficulty value 1
    /// that means speed over 4 or disguise time under 30 × disguiseStartDuration. Anyone else is
    /// seen unless hidden and fully covered by plants.
    /// </summary>
    protected bool CanISeeTarget(Player targetPlayer)
    {
        if (targetPlayer == null) return false;

        if (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.impossible) return true;

        if (targetPlayer.IsDisguised || targetPlayer.IsInTheShadows) {
            if (targetPlayer.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding) return true;
            if (targetPlayer.velocityStored.magnitude > 6 - (int)Singleton<SettingsManager>.Instance.botDifficulty * 2
                || targetPlayer.timeInCurrentDisguise < Player.disguiseStartDuration * (5 + (int)Singleton<SettingsManager>.Instance.botDifficulty) * 5) {
                return true;
            }
            return false;
        }
     
        // not hiding in a plant or in shadows
        return !IsTargetHiddenByPlants(targetPlayer);
    }

    /// <summary>
    /// Requires both the player's hidden flag and full plant cover at the player's collider radius.
    /// </summary>
    protected bool IsTargetHiddenByPlants(Player targetPlayer) {
        return targetPlayer.IsHidden && IsPositionHiddenByPlants(targetPlayer.transform.position, targetPlayer.physicsColliderRadius);
    }

    /// <summary>
    /// Hidden only when all five probes overlap the Plant layer: the centre and one point at the
    /// collider radius in each axis direction. A single uncovered probe means visible.
    /// </summary>
    protected bool IsPositionHiddenByPlants(Vector3 pos, float colliderRadius)
    {
        // collider checkpoint grid:
        // o o o o center
        // o o 
        // o o o o d
        // o o
        // o o o o
        // desired radius should be something like 2 so checkpoints are at
        // 0,0 (center),
        // 0,2
        // 2,0
        // 0,-2
        // -2,0

        plantCollisionPoints[0] = pos;
        plantCollisionPoints[1] = (Vector2)pos + new Vector2(0, colliderRadius);
        plantCollisionPoints[2] = (Vector2)pos + new Vector2(colliderRadius, 0);
        plantCollisionPoints[3] = (Vector2)pos + new Vector2(0, -colliderRadius);
        plantCollisionPoints[4] = (Vector2)pos + new Vector2(-colliderRadius, 0);
        int plantHits = 0;
        for (int i = 0; i < plantCollisionPoints.Length; i++)
            if (Physics2D.OverlapPoint(plantCollisionPoints[i], 1 << LayerMask.NameToLayer("Plant")))
                plantHits++;

        if (plantHits == 5) { return true; //(surrounded by plants
        } else {  return false; }           // 5/5 plants hit)
    }

    /// <summary>
    /// Finds up to eight plants within 10 units and returns null only when none is in range. Only
    /// plants tilted beyond 0.33 are candidates, and on hard the most tilted wins, later ties
    /// replacing earlier ones. When no candidate is chosen, a random plant from the hits is
    /// returned.
    /// </summary>
    protected GameObject NearbyPlant(Vector3 pos)
    {
        float radius = 10f;
        int results = Physics2D.OverlapCircleNonAlloc(pos, radius, nearbyPlants, 1 << LayerMask.NameToLayer("Plant"));
        if (results == 0)
            return null;

        GameObject bestPlantSoFar = null;
        float bestTilt = 0f;
        for (int i = 0; i < results; i++) {
            Plant p = nearbyPlants[i].GetComponent<Plant>();
            if (p.tiltFactor > 0.33f) {
                if (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.hard) {
                    if (p.tiltFactor >= bestTilt) {
                        bestPlantSoFar = nearbyPlants[i].gameObject;
                        bestTilt = p.tiltFactor;
                    }
                } else {
                    if ((p.transform.position - pos).magnitude > bestTilt) {
                        bestPlantSoFar = nearbyPlants[i].gameObject;
                        bestTilt = p.tiltFactor;
                    }
                }
            }
        }

        if (bestPlantSoFar == null)
            bestPlantSoFar = nearbyPlants[UnityEngine.Random.Range(0, results)].gameObject;
        
        return bestPlantSoFar;
    }

    #endregion
}
