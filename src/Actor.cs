/*
 * Simulates one actor in a top-down 2D arena. Each physics step it builds a velocity from walking,
 * dashing, lunging and pushback, resolves it against obstacles with circle casts, and reacts to
 * the floor underneath: hazards, wet floor, fire and ice cells, moving floors, manholes and
 * teleportals. FixedUpdate moves the actor in this order: pushback, then ApplyForces, then
 * MoveActor, which runs CheckForSquishing and then CheckForCollisions. Update runs the timers
 * (attack, stun, killer credit, falling, manhole travel, burning, freezing) and then places the
 * visual character and its shadow. Hits arrive through OnDamageColliderTriggered,
 * OnDamageColliderStay and OnMeleeColliderTriggered, which record a timed killer with SetKiller
 * before calling Die; Init resets the shared flags and timers so the actor can be reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using FMODUnity;

/// <summary>
/// Base behaviour for anything that walks, dashes and dies. It overrides the CollisionBehaviour
/// callbacks, and CollideWithObstacles calls CollisionEnter2D on both this actor and the collider
/// it hit, so contact between two actors is handled from both sides.
/// </summary>
public class Actor : CollisionBehaviour
{
    /// <summary>
    /// Z coordinate the actor is pulled toward while sinking into a manhole in FixedUpdate; it is
    /// static, so every actor shares it.
    /// </summary>
    public static float zPos = -0.25f;
    /// <summary>
    /// Other players within this world distance of a manhole are shoved away when this actor enters
    /// or leaves it (see PushOtherPlayersAwayFromPosition).
    /// </summary>
    private static float manholePushbackRadius = 2.5f;

    /// <summary>
    /// Falling lasts from StartFall until FallSaved returns the actor to Alive or Update calls
    /// Die(fall) once fallTimer reaches fallDuration. Dead actors can still run the fall timer
    /// through isFalling.
    /// </summary>
    public enum ActorState { Alive, Dead, Falling }
    /// <summary>
    /// Die picks its effects from this value: fall goes to FallInHazard, squished and telefrag go
    /// to GetSquished, explosion goes to GetExploded, fire plays a fire burst, and every other type
    /// splatters, with outofbounds also hiding the body.
    /// </summary>
    public enum DeathType { disc, melee, squished, explosion, fall, outofbounds, teamkill, telefrag, fire }
    /// <summary>
    /// Stored alongside killer by SetKiller, so the last credited actor and the kind of kill stay
    /// together until killerTimer runs out.
    /// </summary>
    public enum KillerType { Suicide, Disc, Melee, Push, MovingObstacle, GoldenDisc, Explosion, Fire, Freeze, Telefrag }

    [Header("Identity")]
    public int characterID;
    public int playerID;
    public int team;

    /// <summary>
    /// physicsCollider is the movement body. While it is disabled (manhole, squished, out of
    /// bounds, evaporated or disabled actor), FixedUpdate skips all movement except the manhole
    /// sink.
    /// </summary>
    [Header("Collision")]
    public Collider2D physicsCollider;
    /// <summary>
    /// meleeCollider is enabled exactly while IsAttacking is true, because the IsAttacking setter
    /// mirrors the flag. damageCollider receives hits, and OnEnable makes it ignore this actor's
    /// own melee collider.
    /// </summary>
    public Collider2D meleeCollider;
    public Collider2D damageCollider;
    public LayerMask obstacleLayer;
    /// <summary>
    /// World-space radius worked out in Start from the CircleCollider2D radius times lossyScale.x.
    /// Every circle cast, overlap and hazard probe in this class uses it, either as is or scaled
    /// (1.15 for hazards, 0.95 for contact points).
    /// </summary>
    public float physicsColliderRadius;
    protected float damageColliderRadius;

    /// <summary>
    /// Units per second. MoveActor moves the transform by the collision-resolved velocity times
    /// fixedDeltaTime, and timeScaler is applied only for the duration of that step.
    /// </summary>
    public Vector2 velocity = Vector2.zero;
    [Range(0,1)]
    protected float edgeAssist = 0.5f;
    protected float mass = 1;
    /// <summary>
    /// Fraction of speed removed per second. With drag 11 and a 0.02 s fixed step, MoveActor
    /// multiplies velocity by 1 - 0.22 = 0.78 each step. FixedUpdate lowers drag to 1 on wet floor
    /// and to 2 while frozen, then eases it back to 11.
    /// </summary>
    protected float drag = 11;
    /// <summary>
    /// Scales the reflected velocity when bouncing off another player in CollisionEnter2D and when
    /// deflecting a disc in OnMeleeColliderTriggered.
    /// </summary>
    protected float bounciness = 1;

    /// <summary>
    /// These three locks gate CalculateWalk, Dash and the rotation in ApplyForces. Dash and
    /// CooldownAttack clear them, and CooldownDash, StopDash(rechargeDash) and the end of a lunge
    /// in CooldownAttack set them again.
    /// </summary>
    public bool canWalk = true;
    public bool canDash = true;
    public bool canRotate = true;

    /// <summary>
    /// Mask that CollideWithObstacles casts against. Init rebuilds it as playerLayer |
    /// obstacleLayer, and CheckForCollisions strips playerLayer while the actor is not alive, so
    /// dead bodies pass through living players.
    /// </summary>
    protected LayerMask collisionLayer;
    public LayerMask playerLayer;
    public LayerMask hazardLayers;
    public LayerMask floorLayers;
    public LayerMask destructablesLayer;
    /// <summary>
    /// Cast each step in CheckForCollisions so that plants and debris along the path get a trigger
    /// call, even though the actor moves by transform rather than through rigidbody physics.
    /// </summary>
    public LayerMask triggerLayers;
    /// <summary>
    /// Smooths rendering between physics steps. Every snap (teleport, RotateSnapTo, Init,
    /// DisableActor) tells it to forget previous transforms so the jump is not interpolated;
    /// parenting changes re-base its stored transforms instead.
    /// </summary>
    public InterpolatedTransform interpolatedTransform;

    /// <summary>
    /// This step's velocity after obstacle resolution, in units per second. It is written by
    /// CollideWithObstacles and is read by MoveActor on the following step to accumulate
    /// fireDistance.
    /// </summary>
    protected Vector2 moveAmount;

    [Header("State")]
    public ActorState actorState;
    /// <summary>
    /// Setting the flag always stores it, but the IsStunned animator bool is only switched on when
    /// the actor is neither frozen nor attacking; switching it off always goes through. For
    /// example, a frozen actor that gets pushed is stunned in logic (it cannot walk or dash) but
    /// keeps its frozen pose.
    /// </summary>
    public virtual bool IsStunned {
        set {
            if (_isStunned == value) { return; }
            if ((!IsFrozen && !IsAttacking && value) || (!value)) {
                character.anim.SetBool("IsStunned", value);
            }
            _isStunned = value;
        }
        get {
            return _isStunned;
        }
    }
    bool _isStunned;
    /// <summary>
    /// Assigning the same value does nothing. On the true-to-false transition, _isDashing is
    /// cleared before EmitFootstep is called; that order matters because EmitFootstep returns early
    /// while IsDashing is true. The landing dust (3 particles at scale 2) only appears because of
    /// it, and the dash trail is stopped afterwards.
    /// </summary>
    public virtual bool IsDashing {
        set {
            if (value == _isDashing) { return; }
            _isDashing = value;
            if (_isDashing) {
                character.anim.SetBool("IsDashing", true);
            } else {
                character.anim.SetBool("IsDashing", false);
                EmitFootstep(3, 2, true);
                dashTrail.Stop();
            }
        }
        get {
            return _isDashing;
        }
    }
    protected bool _isDashing;
    public bool isShowingOff;
    public bool isSpawningIn;
    public bool isWading;
    /// <summary>
    /// Only a change of value does anything. Entering starts the looping wet-floor sound, but only
    /// for a living actor, and leaving stops it if it is playing. Each entry also colours the
    /// sliding particles from the level and emits a burst of 3 (integer Random.Range excludes its
    /// upper bound).
    /// </summary>
    public bool IsOnWetFloor {
        set {
            if (_isOnWetFloor == value) {
                return;
            }
            if (value && actorState == ActorState.Alive) {
                wetFloorAudioLoop = AudioManager.Instance.PlayLooping("event:/environment/wet_floor", transform);
            } else if (wetFloorAudioLoop.isValid()) {
                AudioManager.Instance.StopLooping(wetFloorAudioLoop, true);
            }
            if(value) {
                if (LevelManager.InstanceExists && LevelManager.Instance.level != null) {
                    slidingPFXMain.startColor = LevelManager.Instance.level.slidingColor;
                }
                slidingPFX.Emit(Random.Range(3, 4));
            }
            _isOnWetFloor = value;
        }
        get {
            return _isOnWetFloor;
        }
    }
    bool _isOnWetFloor;
    FMOD.Studio.EventInstance wetFloorAudioLoop;
    /// <summary>
    /// isFalling drives the fall timer in Update independently of actorState. An actor that dies
    /// while falling (for example by explosion) still finishes the timer, and then FallInHazard
    /// runs instead of Die.
    /// </summary>
    protected bool isFalling;
    /// <summary>
    /// Number of falls rescued by a dash since the last landing. Dash can save a fall only while
    /// this is 0, and CalculateDash resets it once a dash ends over solid ground, so each dash can
    /// rescue at most one fall.
    /// </summary>
    protected int fallsSaved;
    protected bool isEnteringManhole;
    protected bool isExitingManhole;
    /// <summary>
    /// True from EnterManhole until FinishExitingManhole. While it holds, walking, dashing and
    /// attacking are refused and the move-speed animation is not driven.
    /// </summary>
    public bool IsInManhole {
        get {
            return isEnteringManhole || isExitingManhole;
        }
    }
    protected Manhole enteredManhole;
    protected Manhole targetManhole;
    /// <summary>
    /// Entering lasts enteringManholeDur seconds of shrinking before the teleport; exiting grows
    /// the character back over exitingManholeDur. Both timers count up in Update using unscaled
    /// frame time (Time.deltaTime without timeScaler).
    /// </summary>
    protected float enteringManholeDur = 0.5f;
    protected float enteringManholeTimer;
    protected float exitingManholeDur = 0.1f;
    protected float exitingManholeTimer;
    /// <summary>
    /// The AimStart and AimStop triggers fire only on a real transition, and the opposite trigger
    /// is reset first so a trigger still queued from a quick press and release cannot play late. If
    /// the animator is inactive, only the field changes.
    /// </summary>
    public virtual bool IsAiming {
        set {
            if (character.anim.isActiveAndEnabled) {
                if (value) {
                    character.anim.SetFloat("AttackSpeed", 1);
                }
                if (_isAiming && !value) {
                    character.anim.ResetTrigger("AimStart");
                    character.anim.SetTrigger("AimStop");
                } else if(!_isAiming && value) {
                    character.anim.ResetTrigger("AimStop");
                    character.anim.SetTrigger("AimStart");
                }
            }
            _isAiming = value;
        }
        get {
            return _isAiming;
        }
    }
    [SerializeField] protected bool _isAiming;

    protected bool _isAttacking;
    public bool isCoolingAttack;
    public bool isLunging;
    public int attacksLeft;
    /// <summary>
    /// Writing the flag also enables or disables meleeCollider, so InterruptAttack,
    /// DisableColliders and the meleeTimer expiry in CooldownAttack all turn the hitbox off through
    /// this setter.
    /// </summary>
    public virtual bool IsAttacking {
        set {
            _isAttacking = value;
            meleeCollider.enabled = _isAttacking;
        }
        get {
            return _isAttacking;
        }
    }
    protected bool _isInvulnerable;
    public bool IsInvulnerable {
        set {
            if (value == _isInvulnerable) { return; }
            _isInvulnerable = value;
        }
        get {
            return _isInvulnerable;
        }
    }

    /// <summary>
    /// Set when TemporaryInvulnerability ends. The next OnDamageColliderStay consumes it and
    /// replays OnDamageColliderTriggered for whatever is still overlapping, so a hazard that
    /// entered during invulnerability is not skipped forever.
    /// </summary>
    public bool justBecomeVulernable = false;

    /// <summary>
    /// While dashCooldownTimer is above this fraction of dashCooldown, CooldownDash keeps walking
    /// and turning locked. It is never assigned in this class, so it stays 0 unless something else
    /// sets it.
    /// </summary>
    protected float dashCooldownMoveThreshold;
    /// <summary>
    /// Walking force used while aiming, and the speed GetMoveSpeed eases back from after aiming
    /// stops. It is never assigned here, so it is 0 unless set elsewhere.
    /// </summary>
    protected float aimSpeed;

    /// <summary>
    /// Lowest slideFactor, reached on wet floor. The same constant also scales the manhole pushback
    /// falloff and the shadow depth range while in a manhole.
    /// </summary>
    protected const float slideFactorMin = 0.25f;
    protected float retrieveSpeed;

    // Rotation
    [SerializeField]
    protected Vector2 lastInputMove;
    /// <summary>
    /// lastRotation is the last direction passed to a rotate method. lastInputMove (above) is the
    /// last non-zero move input and is the default facing target; snaps overwrite it too, so
    /// walking does not turn the actor straight back.
    /// </summary>
    public Vector2 lastRotation;
    

    // Movement
    protected float dashTimer;
    /// <summary>
    /// dashTimer counts up from 0 to dashDuration while dash force is applied, and a value equal to
    /// dashDuration means no dash is in progress. dashCooldownTimer counts down from dashCooldown
    /// to gate the next dash.
    /// </summary>
    protected float dashCooldownTimer;
    protected float dashForce;
    protected Vector2 dashDirection;
    protected float currentDashAmt;
    /// <summary>
    /// Velocity captured in MoveActor after clamping and before timeScaler is divided out.
    /// Collision handlers reflect this value because velocity may already have been overwritten
    /// earlier in the same step.
    /// </summary>
    public Vector2 velocityStored;
    /// <summary>
    /// Decided once per dash by IsDashSafe. When true, StopDashOnHazards may cut the dash short
    /// once it is past half way.
    /// </summary>
    protected bool stopDashOnHazards;

    // Status effects
    protected float pushDuration;
    /// <summary>
    /// Pushback state shared by StartPushback and CalculatePushback. pushTimer counts down from
    /// pushDuration, the force fades linearly with it, and pushStunDuration is how long
    /// CooldownStun keeps the actor stunned.
    /// </summary>
    protected float pushStunDuration;
    protected Vector2 pushDirection;
    protected float pushTimer;
    protected float pushStrength;

    /// <summary>
    /// stunTimer counts up toward pushStunDuration. stunnedDirection is the direction the actor
    /// turns toward while stunned, which is the opposite of the push.
    /// </summary>
    protected float stunTimer;
    protected Vector2 stunnedDirection;

    /// <summary>
    /// Show-off state. CooldownShowOff clears isShowingOff once showOffTimer reaches
    /// showOffDuration, and ApplyForces turns toward showOffDirection meanwhile.
    /// </summary>
    protected float showOffDuration;
    protected float showOffTimer = 0;
    protected Vector2 showOffDirection;

    // Obstacles & Walking in Water & Moving floors
    protected Collider2D[] touchingObstacles = new Collider2D[16];
    /// <summary>
    /// Fixed 16-entry buffers for the non-allocating physics queries. Together with
    /// touchingObstacles above, they are shared between CheckForSquishing and PenetrateActors, and
    /// any hits beyond 16 are ignored.
    /// </summary>
    protected RaycastHit2D[] touchingTriggers = new RaycastHit2D[16];
    /// <summary>
    /// Floor the actor is currently parented to, set in OnTriggerStay2D and cleared by
    /// UnparentFromMovingFloor.
    /// </summary>
    public MovingFloor movingFloor;

    protected Vector3 measuringTape;
    protected float measuringTime;

    // Attack & Lunge
    public float attackCooldownTimer;
    /// <summary>
    /// Attack, melee-window and lunge timers all count down in CooldownAttack. lungeTimer instead
    /// counts down in CalculateLunge on the physics step.
    /// </summary>
    public float meleeTimer;
    public float lungeCooldownTimer;
    public float lungeTimer;
    protected Vector2 lungeDirection;
    protected bool stopLungeOnHazards;

    // Falling
    protected float fallDuration = 0.66f;
    /// <summary>
    /// fallAffordance is the grace window at the start of a fall: until fallTimer passes it, a dash
    /// or stepping back onto solid ground cancels the fall. fallDuration is set by StartFall to
    /// 0.74 off a cliff and 0.66 otherwise.
    /// </summary>
    protected float fallAffordance = 0.33f;
    protected float fallTimer;
    
    // Aiming
    public float aimTimer;
    public float aimMaxPower = 1;
    public float aimDuration = 0.9f;
    public float aimPower;
    /// <summary>
    /// Aiming stays invisible until aimTimer reaches aimStartTime (0.1 s). After that, Aim ramps
    /// power and the assistant marker over aimDuration. The assistant slides between the two local
    /// positions and is drawn at aimAssistantZPos.
    /// </summary>
    protected float aimStartTime = 0.1f;
    protected Vector2 aimAssistantStartPos = new Vector3(0, 1.25f);
    protected Vector2 aimAssistantEndPos = new Vector3(0, 5f);
    protected float aimAssistantZPos = -0.1f;
    /// <summary>
    /// Set to 1 by StopAiming when the player was moving while aiming. GetMoveSpeed then drains it
    /// over aimMoveLagDuration so speed eases from aimSpeed back to walkSpeed instead of jumping.
    /// </summary>
    protected float aimMoveLag;
    protected float aimMoveLagDuration = 0.5f;

    // Teleporting
    protected Collider2D[] teleportDestColliders = new Collider2D[16];
    /// <summary>
    /// Cleared for two frames after every teleport so that landing on the exit portal does not send
    /// the actor straight back.
    /// </summary>
    protected bool canUseTeleportal = true;

    // Death
    [Header("Death and debuffs")]
    public Actor killer;
    /// <summary>
    /// killer stays credited for killerTimer seconds; RunKillerTimer then clears it. With duration
    /// 0 the credit is dropped on the next Update.
    /// </summary>
    protected float killerTimer;
    protected KillerType killerType;

    // Deflected colliders
    public HashSet<Collider2D> deflectedColliders = new HashSet<Collider2D>();

    // Fire
    [SerializeField] protected bool _isSlimed;
    /// <summary>
    /// slimeTimer drains from slimeDuration to 0 while the actor stands on ice and refills off it.
    /// Reaching 0 freezes the actor, as FixedUpdate shows.
    /// </summary>
    [SerializeField] public float slimeTimer;
    /// <summary>
    /// True from the first ice contact until the timer has refilled to slimeDuration after leaving
    /// the ice. While it holds, fire cannot ignite the actor.
    /// </summary>
    [SerializeField] protected bool isSlimeTiming;
    protected ParticleSystem onFirePFX;
    /// <summary>
    /// With slimeDuration 0.5 and slimeBuffer 0.1, the slowed IsSlimed state starts once the timer
    /// has drained below 0.4, which is 0.1 s after first touching enemy ice.
    /// </summary>
    [SerializeField] protected static float slimeDuration = 0.5f;
    protected static float slimeBuffer = 0.1f;
    /// <summary>
    /// While burning, Update counts burnTimer toward burnDuration (2.5 s) and then kills the actor,
    /// credited to fireOwner. fireDistance collects distance travelled so FixedUpdate can drop a
    /// fire cell every 0.5 units.
    /// </summary>
    public bool isOnFire = false;
    public Actor fireOwner;
    protected float burnDuration = 2.5f;
    protected float burnTimer;
    public float fireDistance;
    /// <summary>
    /// Read in MoveActor so distance keeps accumulating even while a fire is being put out.
    /// </summary>
    protected bool isBeingExtinguished;
    FMOD.Studio.EventInstance fireAudioLoop;

    // Slow time
    public float timeScaler = 1;

    // Freeze
    [SerializeField]
    protected static float freezeDuration = 7;
    /// <summary>
    /// freezeDuration (7 s, static) is how long a freeze lasts. freezeTimer counts up in Update and
    /// each ChipOutOfFrozen adds a twelfth of the duration.
    /// </summary>
    protected bool _isFrozen = false;
    [SerializeField]
    protected float freezeTimer;
    /// <summary>
    /// Cooldown between chips. A chip is refused while chipTimer is still positive, and Update
    /// reduces it only while the actor is frozen.
    /// </summary>
    protected float chipTimer = 0;
    protected ParticleSystem frozenParticles;
    protected Animator frozenBlockAnimator;

    /// <summary>
    /// The field always follows the value, but the character's slimed look is only updated while
    /// not frozen, because IsFrozen itself drives character.IsSlimed for the frozen look.
    /// </summary>
    public virtual bool IsSlimed {
        set {
            _isSlimed = value;
            if (!IsFrozen) {
                character.IsSlimed = value;
            }
        }
        get {
            return _isSlimed;
        }
    }

    /// <summary>
    /// Only a change of value does anything. Freezing first zeroes MoveSpeed so the pose does not
    /// keep walking, then toggles the slimed look, the frozen-block animator and the animator's
    /// IsFrozen bool together.
    /// </summary>
    [SerializeField]
    public virtual bool IsFrozen {
        set {
            if (_isFrozen == value) { return; }
            if (value) {
                character.anim.SetFloat("MoveSpeed", 0);
            }
            character.IsSlimed = value;
            frozenBlockAnimator.SetBool("IsOn", value);
            character.anim.SetBool("IsFrozen", value);
            _isFrozen = value;
        }
        get {
            return _isFrozen;
        }
    }
    
    // Revive
    public static float reviveDuration = 1.68f;
    public float reviveTimer;
    public bool gettingRevivedThisFrame;

    [Header("Appearance")]
    public Character character;
    public Transform appearance;
    public Transform actorPFX;
    /// <summary>
    /// Shadow object placed by TiltActorTowardsCamera. After death it follows the hip joint, and
    /// FixedUpdate tests it instead of the body when deciding whether a dead body falls into a
    /// hazard.
    /// </summary>
    public GameObject shadow;
    protected Vector3 characterOffset = new Vector3(0.4f, 0,0);
    protected GameObject aimAssistant;
    protected SpriteRenderer aimAssistantRenderer;
    /// <summary>
    /// Standing-still tracking for ApplyForces. After 0.2 s below the walk threshold, walkOffset
    /// flips and WalkOffset alternates between 0 and 0.5, so the next walk cycle starts at a
    /// different phase.
    /// </summary>
    protected bool isStandingStill = true;
    protected float standingStillDuration = 0.2f;
    protected bool walkOffset = false;
    protected float standingStillTimer = 0;
    /// <summary>
    /// tiltFactor is 1 while alive and decays at tiltSpeed per second after death, so from 1 it
    /// reaches 0 in one second. It scales the character's 25 degree tilt and offset in
    /// TiltActorTowardsCamera.
    /// </summary>
    protected float tiltFactor = 1;
    protected float tiltSpeed = 1;

    [Header("Particle FX")]
    public ParticleSystem onFirePFXPrefab;
    public Animator frozenBlockPrefab;
    public ParticleSystem frozenParticlesPrefab;
    public ParticleSystem dustTrailPrefab;
    public ParticleSystem slidingPFXPrefab;
    public ParticleSystem dashTrail;
    protected ParticleSystem dustTrail;
    protected ParticleSystem.MainModule dustTrailMain;
    protected ParticleSystem slidingPFX;
    protected ParticleSystem.MainModule slidingPFXMain;
    /// <summary>
    /// Throttle for wet-floor particles. FixedUpdate recomputes the interval from slide speed, and
    /// EmitSlidingPFX records when it last fired.
    /// </summary>
    protected float timeBetweenSlidingPFX = 1;
    protected float timeOfLastSlidingPFX = 0;

    protected float walkSpeed = 200;
    protected float walkSpeedUnarmed = 230;
    protected float dashSpeed = 660;
    protected float dashDuration = 0.2f;
    protected float dashCooldown = 0.55f;
    /// <summary>
    /// 1 on normal ground and as low as slideFactorMin (0.25) on wet floor. Every force added to
    /// velocity is multiplied by it, so steering on wet floor is weak.
    /// </summary>
    public float slideFactor = 1;
    protected float wadeFactor = 1;
    /// <summary>
    /// Multiplier applied to walking and lunge force while slimed. Dash cooldown is lengthened by
    /// 1.5 instead.
    /// </summary>
    protected float slimedFactor = 0.33f;
    protected float controlledSpeed = 0.1f;
    /// <summary>
    /// StartPushback sets pushStrength to pushSpeed times the length of the push vector, so a push
    /// of length 12 gives 6000 before the fade and the fixedDeltaTime factor.
    /// </summary>
    protected float pushSpeed = 500;
    protected float lungeSpeed = 800;

    /// <summary>
    /// speedLimit caps velocity in MoveActor (doubled while dashing, times timeScaler) and sets
    /// many thresholds: 80% of it blocks falling, 66% lets a stunned actor smash obstacles, and 40%
    /// shatters a frozen actor.
    /// </summary>
    [Header("Movement settings")]
    public float speedLimit = 40;
    /// <summary>
    /// Slerp rate for RotateSmoothlyTo. At 12 with a 0.02 s step the actor turns 24% of the
    /// remaining angle each step.
    /// </summary>
    protected float turningSpeed = 12;

    /// <summary>
    /// Move input. Its length scales the walking force in CalculateWalk and it picks the dash, exit
    /// and manhole direction when longer than 0.1 (exit) or zero (dash).
    /// </summary>
    public Vector2 inputMove = Vector2.zero;

    [Header("Combat settings")]
    protected float attackDuration = 0.2f;
    protected float attackCooldownDuration = 0.66f;
    protected float lungeCooldownDuration = 0.5f;
    protected float lungeDuration = 0.1125f;

    /// <summary>
    /// Distances IsDashSafeFromPosition projects along a dash: the point where invulnerability ends
    /// and the full end point. attackDistance is the reach IsLungeSafe checks.
    /// </summary>
    public float dashDistanceInvulnerable = 9.45f;
    public float dashDistance = 11.06f;
    public float attackDistance = 4.4f;

    public float walkVelocity = 14.25f;

    /// <summary>
    /// Makes the physics engine skip contacts between this actor's own melee hitbox and its own
    /// damage collider, so its own swing cannot hit itself.
    /// </summary>
    protected virtual void OnEnable()
    {
        Physics2D.IgnoreCollision(meleeCollider, damageCollider);
    }

    /// <summary>
    /// Caches world radii, finds the aim assistant and PFX root by child path, and instantiates the
    /// fire, frozen-particle, dust, sliding and frozen-block helpers as children. Init checks
    /// dustTrail and frozenBlockAnimator for null, so it copes with running before these exist.
    /// </summary>
    protected virtual void Start()
    {
        // Radii are converted to world units once. For example, a collider radius of 0.5 on an
        // actor scaled by 2 gives 1, and later changes of scale are not picked up.
        damageColliderRadius = damageCollider.GetComponent<CircleCollider2D>().radius * transform.lossyScale.x;
        physicsColliderRadius = physicsCollider.GetComponent<CircleCollider2D>().radius * transform.lossyScale.x;
        aimAssistant = transform.Find("Appearance/AimAssistant").gameObject;
        aimAssistantRenderer = aimAssistant.GetComponent<SpriteRenderer>();
        actorPFX = transform.Find("Appearance/ActorPFX").transform;
        // The fire effect is parented to actorPFX, whose rotation TiltActorTowardsCamera copies
        // from the tilted character each frame, so the flames follow the tilt.
        onFirePFX = Instantiate(onFirePFXPrefab, transform.position + new Vector3(0,0,-1 * transform.localScale.z), onFirePFXPrefab.transform.rotation, actorPFX);
        frozenParticles = Instantiate(frozenParticlesPrefab, transform.position + new Vector3(0,0,-0.5f * transform.localScale.z), frozenParticlesPrefab.transform.rotation, transform);
        dustTrail = Instantiate(dustTrailPrefab, transform.position, dustTrailPrefab.transform.rotation, transform);
        dustTrailMain = dustTrail.main;
        slidingPFX = Instantiate(slidingPFXPrefab, transform.position, slidingPFXPrefab.transform.rotation, transform);
        slidingPFXMain = slidingPFX.main;
        frozenBlockAnimator = Instantiate(frozenBlockPrefab, transform.position + new Vector3(0,-0.2f,-0.5f * transform.localScale.z), frozenBlockPrefab.transform.rotation, transform);
        // Places the character and shadow once so that the first rendered frame is already tilted
        // and offset, before the first Update.
        TiltActorTowardsCamera();
    }

    /// <summary>
    /// Returns the actor to a fresh alive state. Several assignments go through property setters
    /// and so have side effects: turning off IsDashing stops the dash trail, IsOnWetFloor stops its
    /// sound loop, and IsAiming and IsFrozen update the animator.
    /// </summary>
    public virtual void Init()
    {
        interpolatedTransform.ForgetPreviousTransforms();
        physicsCollider.enabled = true;
        // collisionLayer is rebuilt here because CheckForCollisions clears playerLayer from it
        // while the actor is not alive.
        collisionLayer = playerLayer | obstacleLayer;
        deflectedColliders.Clear();

        // dashTimer equal to dashDuration marks no dash in progress, so CalculateDash applies no
        // force. Resetting it before IsDashing = false means no leftover dash force is applied.
        dashTimer = dashDuration;
        meleeTimer = 0;
        attackCooldownTimer = 0;
        lungeCooldownTimer = 0;
        burnTimer = 0;
        fireDistance = 0;
        actorState = ActorState.Alive;
        IsStunned = false;
        isShowingOff = false;
        isSpawningIn = false;
        canWalk = true;
        canDash = true;
        canRotate = true;
        IsDashing = false;
        slideFactor = 1;
        isWading = false;
        IsOnWetFloor = false;
        IsAiming = false;
        isFalling = false;
        fallsSaved = 0;
        IsFrozen = false;
        // A single swing is available. Attack plays AttackRight when attacksLeft is 1 and
        // AttackLeft when it is 2, then decrements.
        attacksLeft = 1;
        IsAttacking = false;
        isCoolingAttack = false;
        isLunging = false;
        IsInvulnerable = false;
        canUseTeleportal = true;
        velocity = Vector2.zero;
        pushTimer = 0;
        isEnteringManhole = false;
        isExitingManhole = false;

        // Stops the fire effect and loop without the steam burst, because extinguishPFX defaults
        // to false.
        ToggleFire(false);
        character.Reset();
        if (dustTrail != null) {
            dustTrail.Clear();
        }
        UpdateDustTrailColor();

        character.anim.SetFloat("MoveSpeed", 0);
        character.anim.SetBool("IsFrozen", false);
        character.anim.SetBool("IsFalling", false);
        character.anim.SetBool("IsEnteringManhole", false);
        if (frozenBlockAnimator != null) {
            frozenBlockAnimator.SetBool("IsOn", false);
            frozenBlockAnimator.SetTrigger("Init");
        }

        // The manhole transition shrinks the character to (0,0,1), so its scale is restored here
        // in case the actor was reset mid-transition.
        character.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Runs the per-step simulation in order: manhole sink, hazards, wet floor, dead-body drift,
    /// plants, pushback, fire and ice cells, then ApplyForces and MoveActor. Dead actors return
    /// early after their pushback move, so cells and walking do not affect them.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        // Sink into the manhole we're entering
        if (isEnteringManhole && enteredManhole != null) {
            // Runs before the collider check because physicsCollider is disabled while entering.
            // Each step closes fixedDeltaTime*15 of the remaining gap, which is 30% at a 0.02 s
            // step.
            transform.position = Vector3.Lerp(transform.position, new Vector3(enteredManhole.transform.position.x, enteredManhole.transform.position.y, zPos), Time.fixedDeltaTime * 15);
        }
        // With the physics body off, the actor neither moves nor collides. The walk animation is
        // zeroed so it does not keep running in place.
        if (!physicsCollider.enabled) {
            if (character.anim.isActiveAndEnabled) {
                character.anim.SetFloat("MoveSpeed", 0);
            }
            return;
        }

        // Hazards
        if (!IsDashing && !isFalling && actorState != ActorState.Falling) {
            // A living actor only starts to fall while slower than 80% of speedLimit (32 with
            // speedLimit 40), so a fast actor can cross a gap. A dead body drops in when its
            // shadow, which follows the hip, is over a hazard.
            if (actorState == ActorState.Alive && IsPositionOverHazard(transform.position) && velocity.magnitude < speedLimit * 0.8f) {
                StartFall();
            } else if (actorState == ActorState.Dead && IsPositionOverHazard(shadow.transform.position)) {
                FallInHazard();
            }
        }

        // Wet floor sliding
        IsOnWetFloor = Physics2D.OverlapPoint(transform.position, 1 << LayerMask.NameToLayer("WetFloor")) != null;
        // Wet floor is found by point overlap with the WetFloor layer. Sliding takes over whenever
        // the actor is not dashing or is in the last 20% of a dash (dashTimer > 0.16 of 0.2).
        if ((!IsDashing || dashTimer > dashDuration * 0.8f) && IsOnWetFloor) {
            slideFactor = slideFactorMin;
            drag = 1;
            // Particle rate follows speed times 10, damped when moving forward: a dot with
            // transform.up of 1 gives the floor factor 0.25, and moving backward gives 1. For
            // example, speed 20 forward gives 50 per second, an interval of 0.02 s. A stopped
            // actor gives 1/0, which is infinity for floats, so nothing is emitted.
            float slideSpeed = velocity.magnitude * 10;
            slideSpeed *= Mathf.Clamp(1 - (Vector2.Dot(velocity.normalized, transform.up) * 0.5f + 0.5f), slideFactorMin, 1);
            timeBetweenSlidingPFX = Mathf.Max(1 / slideSpeed, 0.0166f);
            if (Singleton<TimeKeeper>.Instance.TimeSince(timeOfLastSlidingPFX) > timeBetweenSlidingPFX) {
                EmitSlidingPFX();
            }
        } else if (1 - slideFactor < 0.1f) {
            slideFactor = 1;
            drag = 11;
        } else {
            float recovery = Time.fixedDeltaTime * 7;
            slideFactor = Mathf.Lerp(slideFactor, 1, recovery);
            drag = Mathf.Lerp(drag, 11, recovery);
        }
        // Low drag keeps a frozen block sliding, which is what allows CollisionEnter2D to shatter
        // it against a wall at over 40% of speedLimit.
        if (IsFrozen && !isFalling) {
            drag = 2;
        }

        // Dead bodies still drift from pushback and can be squished, but skip walking, rotation
        // and cell effects.
        if (actorState == ActorState.Dead && physicsCollider.enabled) {
            velocity += VectorExt.AddForce(CalculatePushback(), ForceMode2D.Force, 1) * slideFactor;
            MoveActor();
            return;
        }

        // Wading through plants
        Collider2D plant = Physics2D.OverlapCircle(transform.position, physicsColliderRadius, 1 << LayerMask.NameToLayer("Plant"));
        // isWading only multiplies walking speed by wadeFactor in GetMoveSpeed. Dashing never
        // counts as wading.
        if (!IsDashing && plant != null && plant.CompareTag("Plant")) {
            isWading = true;
        } else {
            isWading = false;
        }

        // Pushback is added before ApplyForces, so the walking force of the same step adds on top
        // of it.
        velocity += VectorExt.AddForce(CalculatePushback(), ForceMode2D.Force, 1) * slideFactor;

        // Fire cells
        Actor fireCellOwner = null;
        // Fire cells can only ignite an actor that is not already burning and not in an ice
        // countdown. Dashing, invulnerable or wet actors put the cell out instead of catching
        // fire.
        if (!isOnFire && !isSlimeTiming && Singleton<CellManager>.Instance.IsPositionTouchingCellType(transform.position, CellManager.CellType.Fire, out fireCellOwner, true)) {
            if (IsDashing || IsInvulnerable || IsOnWetFloor) {
                Singleton<CellManager>.Instance.ExtinguishCellsAt(transform.position, CellManager.CellType.Fire, true, 1);
            } else {
                // A shielded player is not set alight. The shield takes the hit, the actor is
                // stopped and nudged with a zero-length push (no stun and no footstep), the
                // controller vibrates, and any fire still underfoot is put out with its owner
                // credited for 1.5 s.
                Player player = this as Player;
                if (player != null && player.IsShielded) {
                    StopAiming();
                    velocity = Vector2.zero;
                    player.ShieldTakesDamage();
                    StartPushback(Vector2.zero, 0.15f, 0, true, false);
                    player.playerInput.StartVibration(0.2f, 0.1f);
                    Actor shieldFireOwner = null;
                    if (Singleton<CellManager>.Instance.IsPositionTouchingCellType(transform.position, CellManager.CellType.Fire, out shieldFireOwner, true)) {
                        Singleton<CellManager>.Instance.ExtinguishCellsAt(transform.position, CellManager.CellType.Fire, true, 1);
                        if (shieldFireOwner != null) {
                            SetKiller(shieldFireOwner, KillerType.Fire, 1.5f);
                        }
                    }
                } else {
                    ToggleFire(true);
                    if (fireCellOwner != null) {
                        fireOwner = fireCellOwner;
                    }
                }
            }
        }
        // A burning actor leaves a trail: every 0.5 units travelled it registers a fire cell owned
        // by itself and starts measuring again from 0.
        if (isOnFire && fireDistance > 0.5f) {
            fireDistance = 0;
            Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Fire, transform.position, 0.66f, this, true);
        }

        // Ice cells
        Actor iceCellOwner = null;
        // First contact with ice starts the countdown at slimeDuration and puts out any fire,
        // counting it in the player's FiresExtinguished. On later steps the timer drains, and
        // reaching 0 freezes the actor and credits the ice owner.
        if (!IsDashing && !IsInvulnerable && !IsFrozen && Singleton<CellManager>.Instance.IsPositionTouchingCellType(transform.position, CellManager.CellType.Ice, out iceCellOwner, true)) {
            if (!isSlimeTiming) {
                isSlimeTiming = true;
                slimeTimer = slimeDuration;
                if (isOnFire) {
                    ToggleFire(false, true);
                    Player player = this as Player;
                    if (player != null) {
                        player.metadata.FiresExtinguished++;
                    }
                }
            } else if (slimeTimer > 0) {
                // The actor's own ice drains the timer at a fifth of the rate. With slimeDuration
                // 0.5, that is about 0.5 s to freeze on enemy ice and about 2.5 s on one's own.
                slimeTimer -= Time.fixedDeltaTime * (iceCellOwner != null && iceCellOwner == this ? 0.2f : 1);
            } else {
                Singleton<CellManager>.Instance.ExtinguishCellsAt(transform.position, CellManager.CellType.Ice, true, 1);
                Freeze();
                SetKiller(iceCellOwner, KillerType.Freeze, 1);
            }
        } else if (isSlimeTiming) {
            if (slimeTimer < slimeDuration) {
                slimeTimer += Time.fixedDeltaTime * 0.5f;
            } else {
                isSlimeTiming = false;
                slimeTimer = 0;
                if (IsSlimed) {
                    IsSlimed = false;
                }
            }
        }
        // The slowed state starts once the countdown has drained past slimeBuffer, so a brief
        // touch of ice does not slow the actor.
        if (isSlimeTiming && !IsSlimed && slimeTimer < slimeDuration - slimeBuffer) {
            IsSlimed = true;
        }

        // Forces are added first, then MoveActor applies drag, clamps, resolves collisions and
        // moves the transform.
        ApplyForces();
        MoveActor();

        // The wet-floor loop's velocity parameter is the 0 to 1 facing factor (1 when moving
        // backward) times an eased fraction of speedLimit.
        if ((!IsDashing || dashTimer > dashDuration * 0.8f) && IsOnWetFloor && wetFloorAudioLoop.isValid()) {
            Singleton<AudioManager>.Instance.SetEventInstanceParameter(wetFloorAudioLoop, "velocity", (Vector2.Dot(velocity.normalized, transform.up) * 0.5f + 0.5f) * Easing.EaseOut(Mathf.Clamp01(velocityStored.magnitude / speedLimit)));
        }
    }

    /// <summary>
    /// Integrates one step. Velocity is multiplied by timeScaler for the step and divided back at
    /// the end, so the stored value stays unscaled while the position moves at the scaled rate.
    /// </summary>
    protected void MoveActor()
    {
        // This drag multiplier also scales with timeScaler clamped to 1..4: with drag 11, a 0.02 s
        // step and timeScaler 1, it is 0.78, and with timeScaler 2 it is 0.56.
        velocity *= timeScaler;
        if (velocity.magnitude > 0) {
            velocity *= Mathf.Clamp01(1 - drag * Time.fixedDeltaTime * Mathf.Clamp(timeScaler, 1, 4));
            if (isOnFire || isBeingExtinguished) {
                fireDistance += (moveAmount * Time.fixedDeltaTime).magnitude;
            }
        } else {
            velocity = Vector2.zero;
        }

        // Pushes transform changes made this step (parenting, teleports, manhole lerp) into the
        // physics scene before the overlap queries below read it.
        Physics2D.SyncTransforms();
        Vector3 newPosition = transform.position;
        // Squish correction works on a copy of the position and is written back before the swept
        // move, so the move starts from a position clear of obstacles.
        CheckForSquishing(ref newPosition, 0);
        transform.position = newPosition;

        // Caps speed at speedLimit (twice that while dashing) times timeScaler. For example, with
        // speedLimit 40 a dash is capped at 80.
        velocity = Vector2.ClampMagnitude(velocity, speedLimit * (IsDashing ? 2 : 1) * timeScaler);
        moveAmount = velocity;
        // Collision resolution can shorten the move and also rewrite velocity through
        // CollideWithObstacles.
        moveAmount = CheckForCollisions(moveAmount);
        transform.position += (Vector3)moveAmount * Time.fixedDeltaTime;
        // Recorded while still scaled by timeScaler. CollisionEnter2D and the disc deflect compare
        // actors' stored velocities, with the penalty factor correcting for different time scales.
        velocityStored = velocity;
        velocity /= timeScaler;
    }

    /// <summary>
    /// Adds the walking, dash and lunge forces, each scaled by timeScaler and slideFactor, so on
    /// wet floor each is quartered. The dash hazard stop and the cooldown run between the dash and
    /// lunge forces, and dead actors get no forces at all.
    /// </summary>
    protected void ApplyForces()
    {
        if (actorState == ActorState.Dead) {
            return;
        }
        velocity += VectorExt.AddForce(CalculateWalk(), ForceMode2D.Force, 1) * timeScaler * slideFactor;
        velocity += VectorExt.AddForce(CalculateDash(), ForceMode2D.Force, 1) * timeScaler * slideFactor;
        StopDashOnHazards();
        CooldownDash();
        velocity += VectorExt.AddForce(CalculateLunge(), ForceMode2D.Force, 1) * timeScaler * slideFactor;
        StopLungeOnHazards();

        // Facing priority: while stunned, face away from the push (stunnedDirection); while
        // showing off, face showOffDirection; otherwise face the last move input. Lunges and
        // freezes hold the current facing.
        if (canRotate && !isLunging && !IsFrozen && actorState == ActorState.Alive) {
            if (IsStunned) {
                RotateSmoothlyTo(stunnedDirection);
            } else if (isShowingOff) {
                RotateSmoothlyTo(showOffDirection);
            } else {
                RotateSmoothlyTo(lastInputMove);
            }
        }

        // MoveSpeed is speed divided by 11, capped at 2. For example, speed 22 gives 2 and speed 2
        // gives 0.18, which counts as standing.
        if (character.anim.isActiveAndEnabled && !IsStunned && !isShowingOff && !IsFrozen && !IsDashing && !IsInManhole) {
            // PaddlePop characters never play the walk slower than 1 once above 0.25, and sliding
            // scales the walk by 2*slideFactor (0.5 at the wet-floor minimum).
            float moveSpeed = Mathf.Min(velocity.magnitude / 11, 2);
            if (moveSpeed > 0.25f && character.characterType == CharacterType.PaddlePop) {
                moveSpeed = Mathf.Max(moveSpeed, 1);
            }
            if (slideFactor < 1) {
                moveSpeed *= Mathf.Clamp01(slideFactor * 2);
            } else if (isLunging) {
                moveSpeed = 0;
            }
            // A speed of 0.25 or less counts as standing still, but only after 0.2 s of it does
            // the walk phase flip. Any movement above it resets the timer.
            if (moveSpeed <= 0.25f) {
                moveSpeed = 0;
                if (standingStillTimer < standingStillDuration) {
                    standingStillTimer += Time.fixedDeltaTime;
                } else if (!isStandingStill) {
                    isStandingStill = true;
                    walkOffset = !walkOffset;
                    character.anim.SetFloat("WalkOffset", walkOffset ? 0 : 0.5f);
                }
            } else {
                isStandingStill = false;
                standingStillTimer = 0;
            }
            character.anim.SetFloat("MoveSpeed", moveSpeed);
        }
    }

    /// <summary>
    /// Resolves this step's move: teleportal sweep, obstacle sliding, trigger notifications, then
    /// the SlowDownForHazards hook. A zero move skips all of it.
    /// </summary>
    protected Vector2 CheckForCollisions(Vector2 moveAmount)
    {
        // Once playerLayer is removed, a dead actor stops colliding with living players until the
        // next Init rebuilds the mask.
        if (actorState != ActorState.Alive)
        {
            // Cleared while not alive; it is only rebuilt in Init.
            collisionLayer = collisionLayer & ~playerLayer;
        }

        // A zero move returns unchanged, because normalizing a zero vector gives no cast
        // direction.
        if (moveAmount.magnitude > 0)
        {
            // Sweeps the exact path of this step against the Teleportal layer so a fast actor
            // cannot pass over a thin portal between two physics updates. A hit is handled by the
            // actor's own trigger method.
            var teleportHit = Physics2D.CircleCast(transform.position, physicsColliderRadius, moveAmount.normalized, moveAmount.magnitude * Time.fixedDeltaTime, 1 << LayerMask.NameToLayer("Teleportal"));
            if (teleportHit) {
                OnTriggerEnter2D(teleportHit.collider);
            }
            // Obstacles are resolved before triggers so that plants and debris are only notified
            // along the path actually taken.
            moveAmount = CollideWithObstacles(moveAmount);

            // Set touchingTriggers
            var hits = Physics2D.CircleCastNonAlloc(transform.position, physicsColliderRadius, moveAmount.normalized, touchingTriggers, moveAmount.magnitude * Time.fixedDeltaTime, triggerLayers);
            if (hits > 0) { // If we hit something
                for (int i = 0; i < hits; i++) { // Iterate through them and
                    CollisionBehaviour col = touchingTriggers[i].collider.GetComponent<CollisionBehaviour>();

                    if (col != null) {
                        if (col as Plant != null) { // Tell plants they're being touched by something
                            col.OnTriggerEnter2D(damageCollider);
                        } else if (col as Debris3D != null) {
                            col.OnTriggerEnter2D(physicsCollider);
                        }
                    }
                }
            }

            // Base implementation returns the move unchanged; subclasses can shorten it near
            // hazards.
            moveAmount = SlowDownForHazards(moveAmount);
            
        }
        return moveAmount;
    }

    protected virtual Vector2 SlowDownForHazards(Vector2 moveAmount)
    {
        return moveAmount;
    }

    /// <summary>
    /// Casts the move against obstacles, destructibles and (while alive) players, and returns the
    /// part that can actually be travelled. Both sides of a hit are notified before the move is
    /// changed, so bounce logic sees the velocity from before the collision.
    /// </summary>
    protected Vector2 CollideWithObstacles(Vector2 moveAmount, int recursionDepth = 0)
    {
        recursionDepth++;
        // If moving will cause us to collide with an obstacle
        var circleCast = Physics2D.CircleCast(transform.position, physicsColliderRadius, moveAmount.normalized, moveAmount.magnitude * Time.fixedDeltaTime, collisionLayer | destructablesLayer);
        // Reading the hit fields before testing the cast is harmless: on a miss they are simply
        // unused.
        Vector2 normal = circleCast.normal;
        Collider2D normalCol = circleCast.collider;
        Vector2 centroid = circleCast.centroid;

        if (circleCast)
        {
            // The other side receives the direction from this actor to it rather than the cast
            // normal.
            CollisionEnter2D(normal, normalCol);

            CollisionBehaviour col = normalCol.GetComponent<CollisionBehaviour>();
            if (col != null) {
                col.CollisionEnter2D((Vector2)(normalCol.transform.position - this.transform.position).normalized, physicsCollider);
            }
            // Decoys do not block: the full move is kept and velocity is left alone.
            if (col != null && col as Decoy != null) {
                this.moveAmount = moveAmount;
                return this.moveAmount;
            }
            Player otherPlayer = col as Player;
            // A visible player blocks movement: the move is cut to the circle centre at contact
            // minus 0.01 along the move. Velocity is not overwritten here, so the bounce
            // CollisionEnter2D set up stands.
            if (otherPlayer != null && !otherPlayer.IsHider) {
                // Our new moveAmount is as far as we can get before the collision
                this.moveAmount = centroid - (Vector2)transform.position - moveAmount.normalized * 0.01f;
            } else {
                // Other obstacles are slid along, with one recursion allowed: the normal component
                // is removed and the cast repeats. For example, a move of (10,10) into a wall with
                // normal (-1,0) becomes roughly (0,10); a second hit in the slide stops the actor.
                if (recursionDepth < 2) {
                    // Slide the rest of the way along the object
                    Vector2 slideAlternative = CollideWithObstacles(moveAmount - (normal * Vector3.Dot(moveAmount, normal)) - moveAmount.normalized * 0.01f, recursionDepth);
                    this.moveAmount = slideAlternative;
                } else {
                    this.moveAmount = Vector2.zero;
                }
                // Velocity becomes the resolved move, so speed into a wall is lost rather than
                // stored for the next step.
                this.velocity = this.moveAmount;
            }
        }
        else
        {
            this.moveAmount = moveAmount;
        }
        return this.moveAmount;
    }

    /// <summary>
    /// Separates this actor from the first overlapping player that is not itself and not a decoy,
    /// by adding the vector between their centres to velocity. Hiders during seeking and seekers
    /// during hiding skip this; the method assumes the actor is a Player.
    /// </summary>
    protected virtual void PenetrateActors()
    {
        if (actorState != ActorState.Alive) {
            return;
        }

        if ((this as Player).IsHider && GameManager.Instance.IsInSeekingPhase) {
            return;
        }

        if (GameManager.Instance.IsInHidingPhase && (this as Player).IsSeeker) {
            return;
        }

        int touchingActors = Physics2D.OverlapCircleNonAlloc(transform.position, physicsColliderRadius, touchingObstacles, playerLayer);
        for (int i = 0; i < touchingActors; i++) {
            if (touchingObstacles[i].transform.root != transform) {
                if (GameManager.Instance.activeDecoys.Count > 0 && touchingObstacles[i].transform.root.GetComponent<Decoy>()) {
                    continue;
                }
                // Only the first overlapping player affects this call. A closer overlap gives a
                // smaller separating push, because the push is the raw distance between centres.
                velocity += (Vector2)(transform.position - touchingObstacles[i].transform.position) * slideFactor;
                return;
            }
        }
    }
    
    /// <summary>
    /// Pushes the actor out of any obstacle it overlaps at newPosition, applying moving-obstacle
    /// bounces and kill credit along the way. It recurses after each correction, up to depth 5, and
    /// a body still overlapping a moving obstacle past depth 3 is crushed.
    /// </summary>
    public virtual void CheckForSquishing(ref Vector3 newPosition, int recursionDepth = 0)
    {
        if (!physicsCollider.enabled) { return; }
        // Limits recursion to six levels so that corrections between two obstacles cannot loop
        // forever.
        if (recursionDepth > 5) { return; }
        // Shrinking the probe by 0.01 keeps an actor resting exactly against a wall from counting
        // as overlapping it.
        float delta = -0.01f;

        int touchingObstaclesCount = Physics2D.OverlapCircleNonAlloc(newPosition, physicsColliderRadius + delta, touchingObstacles, obstacleLayer);
        MovingObstacle movingObs = null; // For getting bounced back
        for (int i = 0; i < touchingObstaclesCount; i++) {
            var distance = touchingObstacles[i].Distance(physicsCollider);
            if (touchingObstacles[i].CompareTag("MovingObstacle")) {
                movingObs = touchingObstacles[i].GetComponent<MovingObstacle>();
                if (movingObs.movementState == MovingObstacle.MovementState.Moving) {
                    if (movingObs.moveOwner) {
                        SetKiller(movingObs.moveOwner, KillerType.MovingObstacle, 1.5f);
                    }
                    if (recursionDepth == 0) {
                        // Apply bounce from obstacle
                        if (movingObs.isRotatingObstacle) {
                            // Contact speed on a rotating obstacle is the distance from its pivot
                            // to the contact midpoint times angularVelocity. For example, 3 units
                            // at 2 gives 6, applied along the perpendicular (y, -x), which is
                            // flipped for counter-clockwise rotation.
                            Vector2 distanceToPlayer = Vector2.Lerp(distance.pointA, distance.pointB, 0.5f) - (Vector2)movingObs.transform.position;
                            float collisionSpeed = distanceToPlayer.magnitude * movingObs.angularVelocity;
                            Vector2 collisionAngle = new Vector2(distanceToPlayer.y, -distanceToPlayer.x);
                            if (!movingObs.isRotatingClockwise) {
                                collisionAngle *= -1;
                            }
                            velocity += collisionAngle.normalized * collisionSpeed;
                        } else {
                            // A linearly moving obstacle passes on its velocity scaled by how
                            // directly it drives along the contact normal, clamped at 0 so it
                            // never pulls.
                            velocity += movingObs.velocity * Mathf.Clamp01(Vector3.Dot(movingObs.velocity.normalized, distance.normal));
                            if (movingObs.bouncePlayer) {
                                // A dead body hit by a bouncing obstacle is splattered at once,
                                // and the break ends the loop.
                                if (actorState == ActorState.Dead) {
                                    GetSquished();
                                    break;
                                }
                                var hittingAngle = Vector3.Dot(movingObs.velocity.normalized, distance.normal);
                                // Knockback only fires when the obstacle moves within about 60
                                // degrees of the contact normal (dot > 0.5). Contacts within 45
                                // degrees are turned further out by 45 minus that angle; for
                                // example, a 10 degree contact is rotated 35 degrees toward the
                                // side of the obstacle's up axis the actor is on.
                                if (hittingAngle > 0.5f) {
                                    // And apply a PushBack
                                    Vector2 knockbackAngle = distance.normal;
                                    float bounceAngleMaximum = 45;
                                    float contactAngle = Vector2.Angle(knockbackAngle, movingObs.velocity);
                                    if (contactAngle < bounceAngleMaximum) {
                                        float pushangle = bounceAngleMaximum - contactAngle;
                                        var y = new Vector2(movingObs.transform.up.x, movingObs.transform.up.y);
                                        var x = new Vector2(transform.position.x - movingObs.transform.position.x, transform.position.y - movingObs.transform.position.y);
                                        if (Vector3.Dot(x,y) > 0) {
                                            knockbackAngle = Quaternion.Euler(0, 0, pushangle) * (Vector3)knockbackAngle;
                                        } else {
                                            knockbackAngle = Quaternion.Euler(0, 0, -pushangle) * (Vector3)knockbackAngle;                                         
                                        }
                                    }
                                    // Strength scales with how head-on the hit is: 40 times the
                                    // dot product, with a 0.6 s stun.
                                    StartPushback(knockbackAngle * 40 * hittingAngle, 0.5f, 0.6f, true);
                                    Player player = this as Player;
                                    if (player != null) {
                                        player.playerInput.StartVibration(0.5f, 0.2f);
                                    }
                                    Singleton<ParticleManager>.Instance.PlayPFX(PFXType.HitByObstacle, transform.position, character.Color, movingObs.transform);
                                    // Play sound of getting bounced
                                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/tram_hit", transform.position);
                                    // Setting dashTimer to its end stops any dash force, so a
                                    // bounced actor cannot dash straight back through the
                                    // obstacle.
                                    dashTimer = dashDuration;
                                    movingObs.OnBounce();
                                }
                            }
                        }
                    }
                    // Still overlapping after four corrections means no free position was found,
                    // so a living actor dies by squishing and a dead one splatters.
                    if (distance.isOverlapped && recursionDepth > 3) {
                        // Squished against moving obstacle
                        if (actorState == ActorState.Alive) {
                            Die(DeathType.squished);
                        } else {
                            GetSquished();
                        }
                        return;
                    }
                }
            }
            // The correction is clipped by a cast against obstacles so that pushing out of one
            // obstacle does not push into another; the recursion then re-checks from the corrected
            // position.
            if (distance.isOverlapped) {
                // Undo the error
                Vector2 undoVector = -distance.normal * distance.distance;
                RaycastHit2D circleCast = Physics2D.CircleCast(newPosition, physicsColliderRadius + delta, undoVector.normalized, undoVector.magnitude, obstacleLayer);
                Vector2 undoVectorPostCollision = undoVector - circleCast.normal * Vector3.Dot(undoVector, circleCast.normal);
                newPosition += (Vector3)undoVectorPostCollision;
                CheckForSquishing(ref newPosition, recursionDepth + 1);
                break; // We've done all the checks we need when we've corrected
            }
        }
    }

    /// <summary>
    /// Handles this actor hitting something. Interactive obstacles, bull obstacles and players each
    /// have their own branch, and contact with anything that is not a player can shatter a frozen
    /// actor.
    /// </summary>
    public override void CollisionEnter2D(Vector2 normal, Collider2D collider)
    {
        if (actorState == ActorState.Dead) { return; }
        // Outside hide and seek, a dash knocks interactive obstacles that are not destructible,
        // and a stunned actor flying faster than 66% of speedLimit (26.4 at 40) knocks them too
        // and loses half its speed.
        if (collider.CompareTag("InteractiveObstacle") && SettingsManager.Instance.matchType != SettingsManager.MatchType.HideAndSeek) {
            InteractiveObstacle interactable = collider.GetComponent<InteractiveObstacle>();
            if (IsDashing && !(interactable is DestructableObstacle)) {
                interactable.Interact((Vector2)(collider.transform.position - transform.position).normalized * velocity.magnitude);
            } else if (IsStunned && velocity.magnitude > speedLimit * 0.66f) {
                interactable.Interact((Vector2)(collider.transform.position - transform.position).normalized * velocity.magnitude);
                velocity *= 0.5f;
            }
        }
        if (collider.CompareTag("MovingObstacle")) {
            MovingObstacleBull movingObstacle = collider.GetComponent<MovingObstacleBull>();
            if (movingObstacle != null && IsDashing) {
                movingObstacle.Jiggle();
            }
        }
        if (collider.CompareTag("Player")) {
            Actor otherPlayer = collider.GetComponent<Actor>();
            if (otherPlayer as Decoy != null) {
                return;
            }
            // An existing credit held by this actor itself or by the player it touched is
            // refreshed as a 2.5 s push credit to that player.
            if (killer != null) {
                if (killer == this || killer == otherPlayer) {
                    SetKiller(otherPlayer, KillerType.Push, 2.5f);
                }
            }
            // Fire spreads on contact to an actor that is not burning and not in an ice countdown,
            // and the burning player becomes the owner.
            if (otherPlayer.isOnFire && !isOnFire && !isSlimeTiming) {
                ToggleFire(true);
                fireOwner = otherPlayer;
            }
            // During seeking, contacts involving a hider end here without any bounce or push.
            if (GameManager.Instance.IsInSeekingPhase) {
                if ((this as Player).IsHider || (otherPlayer as Player).IsHider) {
                    return;
                }
            }

            // Bounce off the stored pre-collision velocity, except while lunging so the lunge is
            // not reversed.
            if (!isLunging) {
                velocity = Vector2.Reflect(velocityStored, normal) * bounciness * slideFactor;
            }
            // penalty is the larger ratio of the two time scales: actors at 1 and 0.5 give
            // max(0.5, 2) = 2, so a slowed-down actor is hit harder.
            var reflection = Vector2.Reflect(velocityStored - otherPlayer.velocityStored, normal);
            var penalty = Mathf.Max(1/timeScaler*otherPlayer.timeScaler, 1/otherPlayer.timeScaler*timeScaler);

            // Being rammed by a dash cancels aim and lunge, pushes the actor along the dasher's
            // direction and stuns it for 0.4 s. Two walkers trade velocity and a short push. Two
            // dashers bounce each other with a 0.66 s stun.
            if (!IsDashing) {
                if (otherPlayer.IsDashing) {
                    StopAiming();
                    StopLunge();
                    StartPushback(otherPlayer.velocityStored.normalized * penalty * dashSpeed * 0.5f, 0.19f, 0.4f);
                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/dash_slam", transform.position);
                } else {
                    velocity += otherPlayer.velocityStored * penalty * slideFactor; // Push away from other player
                    StartPushback(reflection, 0.2f);
                }
            } else {
                if (otherPlayer.IsDashing) {
                    StartPushback(reflection * 0.75f, 0.2f, 0.66f);
                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/dash_slam", transform.position);
                } else {
                    // A dasher hitting a walker jumps to 66% of the dash, so only the weak
                    // eased-off tail of the force remains, and it stops dead.
                    if (dashTimer < dashDuration * 0.66f) {
                        dashTimer = dashDuration * 0.66f; // pause the dash
                    }
                    velocity = Vector2.zero;
                }
            }
        } else {
            // A frozen block hitting a non-player faster than 40% of speedLimit (16 at 40)
            // shatters: the actor dies, its body is disabled and hidden.
            if (IsFrozen && velocityStored.magnitude > speedLimit * 0.4f) {
                Die(DeathType.melee);
                physicsCollider.enabled = false;
                character.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Attaches the actor to a moving floor it is really standing on, and triggers trap floors
    /// under an actor that is not on solid ground.
    /// </summary>
    public override void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.CompareTag("MovingFloor") && transform.parent == null) {
            // Parents to the floor only when not already parented and either more than 4 hazard
            // contact points surround the actor or its centre is over the floor. Interpolation is
            // re-based so the reparent does not show as a jump.
            if (LevelManager.Instance.HazardContactPoints(transform.position, physicsColliderRadius * 0.95f, true) > 4 || collider.OverlapPoint(transform.position)) {
                var oldTransform = transform.parent;
                transform.SetParent(collider.transform, true);
                interpolatedTransform.ReparentPreviousTransforms(oldTransform, collider.transform);

                movingFloor = collider.transform.GetComponent<MovingFloor>();
                if (movingFloor != null) {
                    AI ai = GetComponent<AI>();
                    if (ai != null) {
                        ai.OnEnterMovingFloor(movingFloor);
                    }
                }
            }
        }
        // Dashing over a trap floor never triggers it. Otherwise it starts falling once the actor
        // is not over solid ground.
        if (collider.CompareTag("TrapFloor") && !IsDashing && !LevelManager.Instance.IsPointOnSolidGround(transform.position, physicsColliderRadius * 0.95f)) {
            collider.GetComponent<TrapFloor>().StartFalling();
        }
    }

    /// <summary>
    /// Routes a portal contact: an enterable manhole takes the actor when it is not dashing, frozen
    /// or dead. Anything else tagged Teleportal with a Teleportal component sends the actor to the
    /// exit.
    /// </summary>
    public override void OnTriggerEnter2D(Collider2D collider)
    {
        if (canUseTeleportal && collider.CompareTag("Teleportal")) {
            var manhole = collider.GetComponent<Manhole>();
            if (manhole != null && !IsDashing && !IsFrozen && actorState != ActorState.Dead && manhole.IsEnterable) {
                EnterManhole(manhole);
            } else {
                Teleportal teleporter = collider.GetComponent<Teleportal>();
                if (teleporter != null) {
                    // The destination sits out from the exit along its up axis by the actor radius
                    // plus the portal thickness, so the actor lands clear of the exit trigger.
                    Vector2 teleportDestination = teleporter.exit.transform.position + teleporter.exit.transform.up * (physicsColliderRadius + teleporter.exit.thickness);
                    this.TeleportalToTargetPosition(teleportDestination);
                    if (IsDashing) {
                        dashTrail.Play();
                    } else {
                        character.anim.SetTrigger("Teleport");
                    }
                    teleporter.Flash(character.Color);
                    teleporter.exit.Flash(character.Color);
                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/teleportal", transform.position);
                    Singleton<Camera3D>.Instance.Shake(0.25f, 0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Leaving a moving floor unparents the actor, except squished dead bodies, which stay attached
    /// to ride along with their splat.
    /// </summary>
    public override void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.CompareTag("MovingFloor")) {
            if (actorState == ActorState.Dead && character.IsSquished) {
                return;
            }
            UnparentFromMovingFloor();
        }
    }

    /// <summary>
    /// Detaches from a moving floor. Interpolation and the AI are updated even for an inactive
    /// object, where only the SetParent call is skipped.
    /// </summary>
    private void UnparentFromMovingFloor() {
        Transform oldTransform = transform.parent;
        if (oldTransform == null) {
            return;
        }
        if (gameObject.activeSelf) {
            transform.SetParent(null, true);
        }
        interpolatedTransform.ReparentPreviousTransforms(oldTransform, null);
        AI ai = GetComponent<AI>();
        if (ai != null) {
            ai.OnExitMovingFloor();
        }
        movingFloor = null;
    }

    // Manhole -----------------------------------------------------------------
    protected virtual void EnterManhole(Manhole manhole) {
        // Starts the manhole trip: the body and hurtbox are switched off so FixedUpdate only sinks
        // the actor, and nearby players are shoved away. Update then shrinks the character and,
        // after enteringManholeDur, teleports it to another manhole.
        enteredManhole = manhole;
        enteredManhole.OnActorEnter(this);
        isEnteringManhole = true;
        enteringManholeTimer = 0;
        character.anim.SetBool("IsEnteringManhole", true);
        physicsCollider.enabled = false;
        character.SetFacialExpression(FacialExpression.happy, 0.7f);
        DisableColliders();
        PushOtherPlayersAwayFromPosition(manhole.transform.position);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/manhole_enter", manhole.transform.position);
    }

    /// <summary>
    /// Leaves a manhole facing the move input if it is longer than 0.1, otherwise the last facing.
    /// The body comes back at once but the hurtbox and pickup stay off until FinishExitingManhole,
    /// exitingManholeDur later.
    /// </summary>
    protected virtual void ExitManhole(Manhole manhole) {
        PushOtherPlayersAwayFromPosition(manhole.transform.position);
        Vector2 exitRotation = lastRotation.normalized;
        if (inputMove.magnitude > 0.1f) {
            exitRotation = inputMove.normalized;
        }
        isEnteringManhole = false;
        isExitingManhole = true;
        manhole.OnActorExit(this, exitRotation);
        exitingManholeTimer = 0;
        character.anim.SetBool("IsEnteringManhole", false);
        enteredManhole = null;
        targetManhole = null;
        physicsCollider.enabled = true;
        RotateSnapTo(exitRotation);
        // A short push out of the manhole, with no footstep and no stun.
        StartPushback(exitRotation * 25f, 0.2f, 0, false, false);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/manhole_exit", transform.position);
    }
    
    /// <summary>
    /// Pushes every other player within manholePushbackRadius that has no obstacle between it and
    /// the manhole, dead bodies included, and credits this actor for 2 s. Strength is 30 times
    /// clamp01((2.5 - d*0.25)/2.5): a player at 2 units gets 24, one at 0 gets 30.
    /// </summary>
    protected void PushOtherPlayersAwayFromPosition(Vector3 pos) {
        for (int i = 0; i < GameManager.Instance.players.Count; i++) {
            if (GameManager.Instance.players[i] != this) {
                Vector2 diff = GameManager.Instance.players[i].transform.position - pos;
                if (diff.magnitude < manholePushbackRadius) {
                    if (!Physics2D.Raycast(pos, diff.normalized, diff.magnitude, obstacleLayer)) {
                        GameManager.Instance.players[i].StartPushback(diff.normalized * (Mathf.Clamp01((manholePushbackRadius - diff.magnitude * slideFactorMin) / manholePushbackRadius)) * 30, 0.2f, 0, true, true);
                        GameManager.Instance.players[i].SetKiller(this, KillerType.Push, 2f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends the manhole trip by restoring colliders. The shield collider comes back only if the
    /// player is still shielded.
    /// </summary>
    protected void FinishExitingManhole() {
        isEnteringManhole = false;
        isExitingManhole = false;
        physicsCollider.enabled = true;
        damageCollider.enabled = true;
        character.anim.SetBool("IsEnteringManhole", false);
        Player player = this as Player;
        if (player != null) {
            player.pickupCollider.enabled = true;
            if (player.IsShielded) {
                player.shieldCollider.enabled = true;
            }
        }
    }

    // Other teleportal usage --------------------------------------------------
    protected virtual void TeleportalToTargetPosition(Vector2 pos) {
        // The dash trail is stopped so it does not streak across the map. OnTriggerEnter2D
        // restarts it after the move when the actor is dashing.
        if (IsDashing) {
            dashTrail.Stop();
        }
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        interpolatedTransform.ForgetPreviousTransforms();
        canUseTeleportal = false;
        StartCoroutine(EnableTeleportalCollisionAfterFrames(2));

        AI ai = GetComponent<AI>();
        if (ai != null) {
            ai.ReactToTeleportal();
        }
    }

    /// <summary>
    /// Each yield waits one rendered frame, so with the default of 2 the portal stays off for two
    /// Update frames.
    /// </summary>
    IEnumerator EnableTeleportalCollisionAfterFrames(int frames = 2) {
        for (int i = 0; i < frames; i++) {
            yield return null;
        }
        canUseTeleportal = true;
    }

    /// <summary>
    /// Returns the walking force, which is the input vector times GetMoveSpeed, so partial stick
    /// input walks slower. The facing target is still recorded while walking is blocked, as long as
    /// turning is allowed.
    /// </summary>
    protected virtual Vector2 CalculateWalk()
    {
        // Releasing the stick clears the post-aim slowdown immediately.
        if (canRotate) {
            if (inputMove.magnitude > 0) {
                lastInputMove = inputMove;
            } else {
                aimMoveLag = 0;
            }
        }
        // Are we in a state where we shouldn't be able to walk right now?
        if (!canWalk || IsStunned || isShowingOff || IsFrozen || isLunging || actorState != ActorState.Alive || isSpawningIn || IsInManhole) {
            return Vector2.zero;
        }
        
        // Reached only when no lock, stun, show-off, freeze, lunge, death, spawn-in or manhole
        // state applies.
        return inputMove * GetMoveSpeed();
    }

    /// <summary>
    /// Walking force after modifiers: the aiming speed or the eased post-aim speed, then slide,
    /// wading and slime multipliers, then a boost from timeScaler clamped to 1..1.75. For example,
    /// walkSpeed 200 while slimed gives 66.
    /// </summary>
    protected virtual float GetMoveSpeed() {
        float moveSpeed = walkSpeed;
        if (IsAiming) {
            moveSpeed = aimSpeed;
        } else if (aimMoveLag > 0) {
            aimMoveLag -= Time.fixedDeltaTime * timeScaler*(1/aimMoveLagDuration);
            moveSpeed = Mathf.Lerp(moveSpeed, aimSpeed, Easing.EaseOut(aimMoveLag));
        }
        if (slideFactor < 1) {
            moveSpeed *= slideFactor;
        }
        if (isWading) {
            moveSpeed *= wadeFactor;
        }
        if (IsSlimed) {
            moveSpeed *= slimedFactor;
        }
        
        moveSpeed *= Mathf.Clamp(timeScaler, 1, 1.75f);
        return moveSpeed;
    }

    // Pushback
    public virtual void StartPushback(Vector2 direction, float duration, float stunDuration = 0, bool emitFootstep = true, bool pushDeadBodies = false)
    {
        // Pushes on non-living actors are ignored unless pushDeadBodies is set. Each call
        // overwrites the previous push's timer, direction and strength.
        if (actorState != ActorState.Alive && !pushDeadBodies) {
            return;
        }
        // An instant impulse of 2.5 times the push vector, followed by the fading push force from
        // CalculatePushback over the duration.
        velocity += VectorExt.AddForce(direction * 2.5f * timeScaler) * slideFactor;

        // Move
        pushDuration = duration;
        pushTimer = pushDuration;
        pushDirection = direction.normalized;
        pushStrength = pushSpeed * direction.magnitude;

        // Sound
        if (emitFootstep) {
            EmitFootstep(3, 2, true);
        }

        // Stun
        if (stunDuration > 0) {
            // Stun turns the actor toward where the push came from and restarts the stun clock; a
            // stunDuration of 0 leaves any current stun untouched.
            stunnedDirection = -direction;
            character.anim.SetFloat("MoveSpeed", 0);
            pushStunDuration = stunDuration;
            IsStunned = true;
            stunTimer = 0;
            isShowingOff = false;
        }
    }

    /// <summary>
    /// Returns this step's push force, fading linearly with the remaining time: the force is
    /// pushStrength times pushTimer/pushDuration times fixedDeltaTime. For example, strength 6000,
    /// half way through a 0.1 s push and a 0.02 s step gives 60. The push is suspended while
    /// falling.
    /// </summary>
    protected Vector2 CalculatePushback()
    {
        var pushVector = Vector2.zero;
        if (pushTimer > 0 && !isFalling) {
            // pushTimer is only positive after StartPushback has set pushDuration to at least that
            // value, so a zero duration never reaches this division.
            var weight = pushTimer / pushDuration;
            var pushSpeedWeighted = Mathf.Lerp(0, pushStrength, weight);
            pushTimer -= Time.fixedDeltaTime*timeScaler;
            pushVector = pushDirection * pushSpeedWeighted * Time.fixedDeltaTime;
        } else {
            pushTimer = 0;
            pushStrength = 0;
            pushVector = Vector2.zero;
        }
        return pushVector;
    }

    // Rotation
    protected void RotateSmoothlyTo(Vector2 direction)
    {
        // Records the requested direction even though the actual rotation only gets part of the
        // way this step.
        lastRotation = direction;
        // The -90 makes transform.up the facing: direction (1,0) maps to -90 degrees and (0,1) to
        // 0.
        var newQuaternion = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90, Vector3.forward);
        transform.rotation = Quaternion.Slerp(transform.rotation, newQuaternion, Time.fixedDeltaTime*timeScaler*turningSpeed);
    }

    /// <summary>
    /// Turns instantly and also overwrites lastInputMove, so the smooth turn toward the old input
    /// does not undo the snap on the next step.
    /// </summary>
    public void RotateSnapTo(Vector2 direction)
    {
        lastRotation = direction;
        var newAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
        transform.rotation = Quaternion.AngleAxis(newAngle, Vector3.forward);
        interpolatedTransform.ForgetPreviousTransforms();
        lastInputMove = direction;
    }

    public void RotateSnapToLastInputMove() {
        RotateSnapTo(lastInputMove);
    }

    /// <summary>
    /// Places the visual character and shadow relative to the physics transform each frame. While
    /// alive the character is tilted 25 degrees and offset; after death tiltFactor decays so the
    /// body lies flat, and the shadow follows the hip and scales with height.
    /// </summary>
    protected void TiltActorTowardsCamera()
    {
        if (actorState != ActorState.Dead) {
            tiltFactor = 1;
        } else {
            // Raise and lower the character to look like tilting
            if (tiltFactor > 0 && !character.IsSquished) {
                tiltFactor -= Time.deltaTime * tiltSpeed;
            } else {
                tiltFactor = 0;
            }
        }

        // After death, the shadow takes 80% of the hip position and 20% of its old position each
        // frame, which smooths it toward the ragdoll.
        if (actorState == ActorState.Dead && character.hipJoint != null) {
            var hipPos = new Vector3(character.hipJoint.transform.position.x, character.hipJoint.transform.position.y, shadow.transform.position.z);
            shadow.transform.position = Vector3.Lerp(hipPos, shadow.transform.position, 0.2f) + character.characterOffset * tiltFactor + character.shadowOffset * tiltFactor;
        } else {
            shadow.transform.position = transform.position + character.characterOffset + character.shadowOffset;
        }
        if (character.hipJoint != null) {
            // Shadow size shrinks with hip height: scale is 1.5*(1 - clamp01(rise/8)). For
            // example, a hip 4 units above rest gives 0.75, and 8 or more gives 0.
            float zLowPoint = 8;
            var newShadowScale = 1.5f*(1 - Mathf.Clamp01((-(character.hipJoint.transform.position.z) + character.hipJointPosZ)/zLowPoint));
            // While falling, the shadow shrinks by 5 of its base scale per second until it is
            // gone.
            if (actorState == ActorState.Falling) {
                newShadowScale = Mathf.Max((shadow.transform.localScale.x/character.shadowScale) - Time.deltaTime*5, 0);
            } else if (actorState == ActorState.Dead && (character.characterType == CharacterType.Coffee || character.characterType == CharacterType.Ramen || character.characterType == CharacterType.HotSauce || character.characterType == CharacterType.BubbleTea || character.characterType == CharacterType.SaltAndPepper)) {
                newShadowScale = 0;
            } else if (IsInManhole) {
                // In a manhole the depth check is reversed and the range is 2 (8 times 0.25), so
                // sinking 1 unit gives a shadow scale of 0.75.
                newShadowScale = 1.5f*(1 - Mathf.Clamp01(((character.hipJoint.transform.position.z) - character.hipJointPosZ)/(zLowPoint*slideFactorMin)));
            }
            shadow.transform.localScale = Vector3.one*newShadowScale*character.shadowScale;
        }
        
        // The character's local position is the offset scaled by tiltFactor, and its rotation
        // tilts by 25*tiltFactor about x while facing the transform's z angle minus 90.
        character.transform.localPosition = transform.InverseTransformPoint(transform.position + character.characterOffset * tiltFactor);
        character.transform.rotation = Quaternion.Euler(25 * tiltFactor, 0, transform.eulerAngles.z - 90);

        // Off a cliff, the character drops away after 0.35 s of falling, moving 7 units per second
        // along (0, 0.25, 1) for each second beyond that.
        if (actorState == ActorState.Falling && LevelManager.Instance.IsPositionOffCliff(transform.position)) {
            character.transform.localPosition += new Vector3(0, 0.25f, 1) * Mathf.Max(0, fallTimer - 0.35f) * 7;
        }

        actorPFX.rotation = character.transform.rotation;
    }

    // Hazards
    public Vector2 GetHazardNormal(Vector2 position, float radius, float circleRadius, out int hits)
    {
        // Samples 16 points every 22.5 degrees around position, starting straight below. Each
        // point with no floor counts as a hit and adds the vector from that point back to the
        // centre. The normalized sum points away from the hazard; it is zero both when all points
        // have floor and when hazard surrounds every point (hits is then 16).
        hits = 0;
        int touches = 16;
        // The samples are spread evenly around the whole circle.
        float deltaTouches = 360f / touches;
        Vector2[] touchingPoints = new Vector2[touches];
        Vector2 touchingNormal = Vector2.zero;

        for (int i = 0; i < touches; i++) {
            float angle = -90 + deltaTouches * i;
            touchingPoints[i] = position + radius * new Vector2(Mathf.Cos(angle*Mathf.Deg2Rad), Mathf.Sin(angle*Mathf.Deg2Rad));
            if (Physics2D.OverlapCircle(touchingPoints[i], circleRadius, floorLayers)) {
            } else {
                touchingNormal += position - touchingPoints[i];
                hits++;
            }
        }
        if (touchingNormal == Vector2.zero) {
            return Vector2.zero;
        }
        return touchingNormal.normalized;
    }

    /// <summary>
    /// Hazard tests use a radius 15% larger than the body, so an actor counts as over a hazard
    /// slightly before it visually is.
    /// </summary>
    public bool IsPositionOverHazard(Vector2 position)
    {
        return LevelManager.Instance.IsPositionOverHazard(position, physicsColliderRadius * 1.15f);
    }

    public bool IsPositionTouchingHazard(Vector2 position, int minContactPoints = 0)
    {
        return LevelManager.Instance.IsPositionTouchingHazard(position, physicsColliderRadius * 1.15f, minContactPoints); 
    }

    public bool ActorWillMoveIntoHazard()
    {
        // Predicts a step into a hazard: the next step's position touches hazard, fewer than 8
        // contact points exist at the current position (the actor is not already mostly over it),
        // and the point two radii ahead along velocity is over hazard.
        if (LevelManager.Instance.HazardContactPoints(
        (Vector2)transform.position + (velocity * Time.fixedDeltaTime), physicsColliderRadius*0.95f, false) 
        > 0 && LevelManager.Instance.HazardContactPoints(transform.position, physicsColliderRadius*0.95f, true) < 8 && IsPositionOverHazard((Vector2)transform.position + (velocity.normalized * physicsColliderRadius * 2)
        )) {
            return true;
        }
        return false;
    }

    private IEnumerator FallOffCliff()
    {
        float timer = 0;
        while (timer < 0.3f) {
            timer += Time.deltaTime;
            yield return null;
        }
        timer = 0;
        // Waits 0.3 s, then lowers the animator transform from z 0 to 5 over 0.45 s, and finally
        // resets it.
        float duration = 0.45f;
        while (timer < duration) {
            timer += Time.deltaTime;
            character.anim.transform.localPosition = new Vector3(0, 0, Mathf.Lerp(0, 5, timer / duration));
            yield return null;
        }
        character.anim.transform.localPosition = Vector3.zero;
    }

    // Dashing
    public virtual bool Dash()
    {
        // Dash rules while falling: past fallAffordance it is refused; within it, the first dash
        // rescues the fall and the dash proceeds, and any later rescue is refused. Frozen actors
        // chip at the ice instead.
        if (actorState == ActorState.Falling && fallTimer > fallAffordance) {
            return false;
        }
        if (IsFrozen) {
            ChipOutOfFrozen();
            return false;
        }
        if (!canDash || IsStunned || isLunging || isShowingOff || IsInManhole) {
            return false;
        }
        if (actorState == ActorState.Falling) {
            if (fallsSaved == 0) {
                FallSaved();
            } else {
                return false;
            }
        }
        measuringTape = transform.position;
        // The dash follows the stick, or the current facing if the stick is at rest.
        if (inputMove.magnitude > 0) {
            dashDirection = inputMove.normalized;
        } else {
            dashDirection = lastRotation.normalized;
        }
        // All three locks stay on until CooldownDash or StopDash releases them.
        canWalk = false;
        canRotate = false;
        canDash = false;
        StopAiming();

        dashTimer = 0;
        // Cooldown is 0.55 s, or 0.825 s while slimed.
        dashCooldownTimer = dashCooldown;
        dashForce = dashSpeed;
        if (IsSlimed) { // Wind-up to dash is slower
            dashCooldownTimer *= 1.5f;
        }
        // Safety is judged once per dash, with gizmos off. An unsafe path arms StopDashOnHazards.
        stopDashOnHazards = !IsDashSafe(dashDirection, false, true, true, false);
        IsDashing = true;
        // The launch impulse is 1.5 times speedLimit (60 with 40). velocityStored is pre-set to
        // one step of drag so collisions in this very step have a velocity to reflect.
        velocity += (speedLimit * 1.5f) * dashDirection * timeScaler;
        velocityStored = velocity * Mathf.Clamp01(1-drag*Time.fixedDeltaTime);
        RotateSnapTo(dashDirection);

        dashTrail.Play();

        return true;
    }

    /// <summary>
    /// Returns the dash force while dashTimer is below dashDuration, easing from dashSpeed down to
    /// 0. On the first step after that, it ends the dash: it plays the landing sound if on ground,
    /// resets fall rescues if on solid ground, and enters a manhole the dash ended on.
    /// </summary>
    protected virtual Vector2 CalculateDash()
    {
        if (dashTimer < dashDuration)
        {
            var emission = dashTrail.main;
            // The trail's particle rotation matches the actor's facing, converted from degrees to
            // radians.
            emission.startRotation = (360 - transform.rotation.eulerAngles.z) * Mathf.Deg2Rad;
            currentDashAmt = Mathf.Lerp(dashForce, 0, Easing.EaseIn((dashTimer / dashDuration)));
            dashTimer += Time.fixedDeltaTime * timeScaler;

            return dashDirection * currentDashAmt;
        }

        if (IsDashing)
        {
            if (!IsPositionOverHazard(transform.position)) {
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/dash_end", transform.position);
            }
            IsDashing = false;
            dashTimer = dashDuration;
            if (fallsSaved > 0 && !IsPositionOverHazard(transform.position)) {
                fallsSaved = 0;
            }

            // Dashes skip manhole entry in OnTriggerEnter2D, so a dash that ends on top of a
            // manhole enters it here.
            var teleportHit = Physics2D.OverlapCircle(transform.position, physicsColliderRadius, 1 << LayerMask.NameToLayer("Teleportal"));
            if (teleportHit != null && teleportHit.GetComponent<Manhole>()) {
                OnTriggerEnter2D(teleportHit);
            }
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Counts the dash cooldown down. While the timer is above
    /// dashCooldownMoveThreshold*dashCooldown, walking and turning stay locked; once it drops below
    /// dashDuration, everything unlocks. For example, with a threshold of 0.5: locked from 0.55
    /// down to 0.275, unchanged between 0.275 and 0.2, and unlocked below 0.2.
    /// </summary>
    protected void CooldownDash()
    {
        if (dashCooldownTimer > 0)
        {
            dashCooldownTimer -= Time.fixedDeltaTime * timeScaler;

            if (dashCooldownTimer > dashCooldownMoveThreshold * dashCooldown)
            {
                canWalk = false;
                canRotate = false;
            }
            else if (dashCooldownTimer < dashDuration)
            {
                canWalk = true;
                canRotate = true;
                canDash = true;
            }
        }
        else
        {
            dashCooldownTimer = 0;
        }

    }

    protected void StopDash(bool rechargeDash = false, bool reduceVelocity = false)
    {
        character.anim.SetBool("IsDashing", false);
        // Ending early shortens the cooldown by the unused dash time. For example, stopping at
        // 0.05 of 0.2 s takes 0.15 s off.
        if (dashTimer < dashDuration) {
            dashCooldownTimer -= dashDuration - dashTimer;
            dashTimer = dashDuration;
        }
        if (reduceVelocity) {
            // Reverses and shrinks the motion: speed is clamped to half of speedLimit, then halved
            // again and flipped, so a speed of 60 becomes 10 backwards.
            velocity = -0.5f * Vector2.ClampMagnitude(velocity, speedLimit*0.5f);
        }
        // Recharge skips re-enabling movement while lunging, so the lunge locks from
        // CooldownAttack stay in force.
        if (rechargeDash) {
            dashCooldownTimer = 0;
            if (!isLunging) {
                canWalk = true;
                canRotate = true;
                canDash = true;
            }
        }
    }

    protected virtual void StopDashOnHazards()
    {
        // Stops only a dash flagged unsafe at its start, still in its movement lock, not stunned,
        // more than half done, and about to enter a hazard.
        if (stopDashOnHazards && !canWalk && !IsStunned && dashTimer > dashDuration*0.5f && ActorWillMoveIntoHazard()) {
            StopDash(false, true);
        }
    }

    /// <summary>
    /// Turns the dash around by resetting velocity rather than adding to it. Progress is capped at
    /// half so at least half the eased dash force remains.
    /// </summary>
    public void ReverseDash() {
        dashDirection = -dashDirection;
        IsDashing = true;
        velocity = speedLimit*1.5f * dashDirection * timeScaler;
        velocityStored = velocity * Mathf.Clamp01(1-drag*Time.fixedDeltaTime);
        RotateSnapTo(dashDirection);
        if (dashTimer > dashDuration*0.5f) {
            dashTimer = dashDuration*0.5f;
        }
    }

    public virtual bool IsDashSafe(Vector2 dashDirection, bool andNoObstaclesInTheWay = false, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool debugGizmos = true) {
        return IsDashSafeFromPosition(transform.position, dashDirection, andNoObstaclesInTheWay, allowOutOfBounds, allowHazardInFrontOfEndPoint, debugGizmos);
    }

    /// <summary>
    /// Predicts where a dash from startingPosition would end and returns true only if neither the
    /// invulnerability point, the end point nor the point between them is over a hazard. Wall hits,
    /// moving floors and the optional bounds and stricter checks adjust or reject the prediction.
    /// </summary>
    public virtual bool IsDashSafeFromPosition(Vector2 startingPosition, Vector2 dashDirection, bool andNoObstaclesInTheWay = false, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool debugGizmos = true)
    {
        dashDirection = dashDirection.normalized;
        // Any sliding counts as unsafe, since wet-floor steering makes the end point
        // unpredictable.
        if (slideFactor < 1) {
            return false;
        }
        // Carry-over momentum after the dash is current velocity times the per-step drag factor
        // raised to the number of steps in a dash, times 0.8. With drag 11 and a 0.02 s step:
        // 0.78^10 is about 0.083, times 0.8 is about 0.067.
        var velocityAfterDash = velocity * Mathf.Pow(Mathf.Clamp01(1-drag*Time.fixedDeltaTime), dashDuration/Time.fixedDeltaTime) * 0.8f;
        Vector2 invulnerabilityDestination = startingPosition + (dashDirection * dashDistanceInvulnerable) + velocityAfterDash;
        Vector2 dashDestination = startingPosition + (dashDirection * dashDistance) + velocityAfterDash;

        // Prevent overly conservative dash if destination is embedded in a moving floor
        MovingFloor movingFloor = null;
        // A destination on a moving floor the actor is not standing on is moved back by that
        // floor's travel during the dash, so a floor moving away does not look like a hazard.
        if (IsPointOnMovingFloor(invulnerabilityDestination, ref movingFloor) || IsPointOnMovingFloor(dashDestination, ref movingFloor)) {
            if (movingFloor != null && movingFloor.transform != transform.parent) {
                invulnerabilityDestination -= movingFloor.velocity * dashDuration;
                dashDestination -= movingFloor.velocity * dashDuration;
            }
        }

        // When standing on a moving floor, the actor keeps its motion for the part of the dash
        // spent over it. A raycast back from the destination finds the floor edge; for example, an
        // edge 4.725 units out of 9.45 gives a fraction of 0.5.
        if (transform.parent != null) {
            movingFloor = transform.parent.GetComponent<MovingFloor>();
            if (movingFloor != null) {
                float fraction = 1;
                RaycastHit2D fractionCast = Physics2D.Raycast(invulnerabilityDestination, (startingPosition - invulnerabilityDestination).normalized, (startingPosition - invulnerabilityDestination).magnitude, floorLayers);
                if (fractionCast && fractionCast.collider == movingFloor.collider) {
                    fraction = (fractionCast.point - startingPosition).magnitude / (invulnerabilityDestination - startingPosition).magnitude;
                }
                invulnerabilityDestination += movingFloor.velocity * dashDuration * fraction;
                dashDestination += movingFloor.velocity * dashDuration * fraction;
            }
        }

        // Sweeps the body along the whole dash against obstacles to find the first wall.
        var hit = Physics2D.CircleCast(startingPosition, physicsColliderRadius, dashDirection, (dashDestination - startingPosition).magnitude, obstacleLayer);
        
        // Check if I have an ability to dash through walls!

        if (hit) {
            // With the dash-through-walls powerup, a wall only matters when the caller asks for a
            // path clear of obstacles.
            Player player = this as Player;
            if (player != null && player.activePowerup.HasPowerup(PowerupType.DashThroughWalls)) {
                if (andNoObstaclesInTheWay) {
                    if (debugGizmos) {
                        Debug.DrawLine(invulnerabilityDestination, dashDestination, Color.red, 3f);
                    }
                    return false;
                }
            } else {
                if (andNoObstaclesInTheWay) {
                    // When a clear path is required, the dash is rejected if the wall is more than
                    // 30% of dashDistance (about 3.3) short of the end point.
                    if ((hit.point - dashDestination).magnitude > dashDistance * 0.3f) {
                        // We're trying to dash more than 30% past this obstacle
                        if (debugGizmos) {
                            Debug.DrawLine(invulnerabilityDestination, dashDestination, Color.red, 3f);
                        }
                        return false;
                    }
                }
                // A wall with no floor at the hit point or one unit back is treated as a drop, and
                // the dash is rejected.
                if (!Physics2D.OverlapPoint(hit.point, floorLayers) || !Physics2D.OverlapPoint(hit.point - dashDirection.normalized, floorLayers)) {
                    if (debugGizmos) {
                        Debug.DrawLine(invulnerabilityDestination, dashDestination, Color.red, 3f);
                    }
                    return false;
                }
                else { 
                    Vector2 invulnerabilityVector = invulnerabilityDestination - startingPosition;
                    // Backs the contact point off the wall by 1.05 radii along the average of the
                    // inward normal and the current motion, so the slide starts clear of the
                    // corner.
                    Vector2 hitPos = hit.point - Vector2.Lerp(-hit.normal, velocity.normalized, 0.5f) * physicsColliderRadius * 1.05f; //Error compensation on corner
                    Vector2 tillHitVector = hitPos - startingPosition;
                    Vector2 distLeft = invulnerabilityVector - tillHitVector;
                    // Slide the remaining distance along the wall
                    Vector2 wallslideVector = distLeft - hit.normal * Vector3.Dot(distLeft, hit.normal);
                    
                    invulnerabilityDestination = hitPos + wallslideVector;
                    dashDestination = invulnerabilityDestination + wallslideVector.normalized * (dashDistance - dashDistanceInvulnerable);
                }

            } 
        } else {
            hit = Physics2D.CircleCast(startingPosition, physicsColliderRadius, dashDirection, (dashDestination - startingPosition).magnitude, obstacleLayer);
            if (hit) {
                dashDestination = hit.point + Vector2.Reflect(dashDirection, hit.normal) * physicsColliderRadius * 1.5f;
            }
        }

        // The midpoint is checked as well, so a dash over a narrow gap between two solid end
        // points is still caught.
        Vector2 middlePos = (invulnerabilityDestination + dashDestination)/2;

        // Optional stricter checks: both points inside level bounds, and no hazard one unit past
        // the end point.
        if (!allowOutOfBounds) {
            if (!LevelManager.Instance.IsInBounds(invulnerabilityDestination) || !LevelManager.Instance.IsInBounds(dashDestination)) {
                return false;
            }
        }

        if (!allowHazardInFrontOfEndPoint) {
            if (IsPositionOverHazard(dashDestination + dashDirection)) {
                if (debugGizmos) {
                    Debug.DrawLine(invulnerabilityDestination, dashDestination, Color.yellow, 3.0f);
                }
                return false;
            }
        }

        if (!IsPositionOverHazard(invulnerabilityDestination) && !IsPositionOverHazard(middlePos) && !IsPositionOverHazard(dashDestination))
        {
            if (debugGizmos) {
                Debug.DrawLine(invulnerabilityDestination, dashDestination, Color.green, 3.0f);
            }
            return true;
        } else {
            if (debugGizmos) {
                Debug.DrawLine(invulnerabilityDestination, dashDestination, Color.red, 3.0f);
            }
            return false;
        }
    }

    /// <summary>
    /// Reports whether a body-sized circle at position overlaps a tagged moving floor. The ref
    /// argument receives its MovingFloor, or null when there is none.
    /// </summary>
    protected bool IsPointOnMovingFloor(Vector2 position, ref MovingFloor movingFloor)
    {
        var floorOverlap = Physics2D.OverlapCircle(position, physicsColliderRadius, floorLayers);
        if (floorOverlap && floorOverlap.CompareTag("MovingFloor"))
        {
            movingFloor = floorOverlap.GetComponent<MovingFloor>();
            if (movingFloor == null) {
                return false;
            }
            return true;
        }
        movingFloor = null;
        return false;
    }

     /// <summary>
     /// Dropping IsAttacking disables the melee collider through its setter.
     /// </summary>
     protected virtual void InterruptAttack() {
        IsAttacking = false;
    }

    /// <summary>
    /// Waits two rendered frames before interrupting.
    /// </summary>
    protected IEnumerator InterruptAttackDelayed() {
        yield return null;
        yield return null;
        InterruptAttack();
    }

    // Attacking
    protected virtual void InterruptAttackAnimation() { }

    /// <summary>
    /// Counts the attack timers down on frame time scaled by timeScaler. When the melee window ends
    /// the hitbox is turned off; while the lunge cooldown runs, walking and turning are forced off
    /// every frame, and they are released with the trail once a lunge ends.
    /// </summary>
    protected virtual void CooldownAttack()
    {
        if (attackCooldownTimer > 0)
        {
            attackCooldownTimer -= Time.deltaTime*timeScaler;
        } else {
            attackCooldownTimer = 0;
            if (isCoolingAttack) {
                isCoolingAttack = false;
            }
        }

        if (meleeTimer <= 0)
        {
            meleeTimer = 0;
            IsAttacking = false;
        } else {
            meleeTimer -= Time.deltaTime*timeScaler;
        }

        if (lungeCooldownTimer > 0)
        {
            lungeCooldownTimer -= Time.deltaTime*timeScaler;
            canWalk = false;
            canRotate = false;
        } else {
            lungeCooldownTimer = 0;
            if (isLunging) {
                canWalk = true;
                canRotate = true;
                dashTrail.Stop();
            }
            isLunging = false;
        }
    }

    /// <summary>
    /// Lunge force eases in on the remaining fraction: CubicIn gives the full 800 at the start, 100
    /// at half way (0.5 cubed is 0.125) and almost nothing at the end. Slime cuts it to a third.
    /// </summary>
    protected virtual Vector2 CalculateLunge()
    {
        if (lungeTimer > 0) {
            var lungePower = Mathf.Lerp(0, lungeSpeed, Easing.CubicIn(lungeTimer/lungeDuration));
            if (IsSlimed) {
                lungePower *= slimedFactor;
            }
            lungeTimer -= Time.fixedDeltaTime*timeScaler;
            return lungeDirection * lungePower;
        } else {
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Cutting a lunge short can also bleed speed: clamped to speedLimit*timeScaler, then times 0.5
    /// and 0.3, so 40 becomes 6.
    /// </summary>
    protected virtual void StopLunge(bool reduceVelocity = true)
    {
        if (lungeTimer > 0) {
            // Lunge got interrupted so reset the relevant stuff
            lungeTimer = 0;
            if (reduceVelocity) {
                velocity = Vector2.ClampMagnitude(velocity, speedLimit*timeScaler)*0.5f;
                velocity *= 0.3f;
            }
        }
    }

    /// <summary>
    /// Stops only a lunge that IsLungeSafe flagged at its start, and only when the next step would
    /// enter a hazard.
    /// </summary>
    protected void StopLungeOnHazards()
    {
        if (isLunging && stopLungeOnHazards && ActorWillMoveIntoHazard()) {
            StopLunge();
        }
    }

    /// <summary>
    /// Safe when the lunge end point, which is attackDistance ahead or the first Obstacle-layer
    /// wall before that, is not over a hazard.
    /// </summary>
    public bool IsLungeSafe(Vector2 attackDirection) {
        Vector2 lungeEndPoint = (Vector2)transform.position + attackDirection * attackDistance;
        var endRaycast = Physics2D.Raycast(transform.position, attackDirection, attackDistance, 1 << LayerMask.NameToLayer("Obstacle"));
        if (endRaycast) {
            lungeEndPoint = endRaycast.point;
        }
        if (!IsPositionOverHazard(lungeEndPoint)) {
            return true;
        } else {
            return false;
        }
    }

    // Aiming
    public virtual void Aim()
    {
        // Expected to run every frame while aim is held, with aimTimer advanced by the caller. The
        // marker appears after aimStartTime, its power and distance ease in over aimDuration, and
        // it is pulled short of walls.
        if (aimTimer >= aimStartTime) {
            if (IsAiming == false) {
                IsAiming = true;
                aimAssistant.SetActive(true);
                aimAssistantRenderer.material.color = character.Color.SetAlpha(0);
            }
            // alpha is 0..1 over aimDuration after the start delay. For example, with aimTimer
            // 0.55, aimStartTime 0.1 and aimDuration 0.9, alpha is 0.5.
            float alpha = Mathf.Clamp01((aimTimer-aimStartTime)/aimDuration);
            aimPower = Mathf.Clamp01(Mathf.Lerp(0, aimMaxPower, Easing.EaseIn(alpha)));
            // The marker glides toward its eased target at 20 times frame time, so it trails the
            // power curve smoothly.
            var newAssistantPos = Vector2.Lerp(aimAssistant.transform.localPosition, Vector2.Lerp(aimAssistantStartPos, aimAssistantEndPos, Easing.EaseIn(alpha)),Time.deltaTime*timeScaler*20);

            if (aimTimer < aimDuration) {
                aimAssistantRenderer.material.SetAlpha(Mathf.Lerp(0.4f, 1, alpha));
            } else {
                aimAssistantRenderer.material.SetAlpha(1);
            }
            // A projectile-sized cast finds walls between the actor and the marker. A wall beyond
            // the start position pulls the marker to 0.7 before it, and a nearer wall tucks it 0.6
            // behind the start position.
            var secondHit = Physics2D.CircleCast(transform.position, Projectile.projectileColliderRadius, transform.up, (transform.TransformPoint(newAssistantPos) - transform.position).magnitude+0.5f, obstacleLayer);
            if (secondHit) {
                if (transform.InverseTransformPoint(secondHit.point).magnitude > aimAssistantStartPos.magnitude) {
                    newAssistantPos = transform.InverseTransformPoint(secondHit.point - (Vector2)transform.up * 0.7f);
                } else {
                    newAssistantPos = aimAssistantStartPos - aimAssistantStartPos.normalized  * 0.6f;
                }
            }
            // Jitter grows with power: up to ±0.075 sideways and ±0.1 along the aim at full
            // charge.
            newAssistantPos += new Vector2(Random.Range(-0.075f, 0.075f), Random.Range(-0.1f, 0.1f)) * Easing.EaseIn(alpha);
            aimAssistant.transform.localPosition = new Vector3(newAssistantPos.x, newAssistantPos.y, aimAssistantZPos);
            aimAssistant.transform.localScale = Vector3.Lerp(Vector3.one*1.15f, Vector3.one*1.5f, alpha);
        } else {
            aimAssistantRenderer.material.SetAlpha(0);
        }
    }
    
    public virtual void StopAiming()
    {
        // Releasing aim while moving starts the aimMoveLag blend so speed does not jump.
        if (IsAiming && inputMove.magnitude > 0) {
            aimMoveLag = 1;
        }
        IsAiming = false;
        aimTimer = 0;
        aimPower = 0;
        if (aimAssistant != null) {
            aimAssistant.transform.localPosition = aimAssistantStartPos;
            aimAssistantRenderer.material.color = new Color(0, 0, 0, 0);
        
            aimAssistant.SetActive(false);
        }
    }

    // Attacking
    public virtual bool Attack()
    {
        // Stunned, showing-off, aiming or in-manhole actors cannot attack.
        if (IsStunned || isShowingOff || IsAiming || IsInManhole) {
            return false;
        } else if (IsFrozen) {
            ChipOutOfFrozen();
            return true;
        }

        // && binds tighter than ||, so an attack starts with swings left, or with no weapon when
        // disarming is allowed.
        if (attacksLeft > 0 || !HasWeapon() && CanDisarm()) {
            if (IsDashing) {
                StopDash();
            }
            isCoolingAttack = true;
            attackCooldownTimer = attackCooldownDuration;
            meleeTimer = attackDuration;
            isLunging = true;
            lungeCooldownTimer = lungeCooldownDuration;
            lungeTimer = lungeDuration;
            // During a dash lock canWalk is false, so a dash attack follows the facing. Otherwise
            // it follows the last input.
            if (canWalk) { // Dash attack
                lungeDirection = lastInputMove.normalized;
            } else { // Idle attack
                lungeDirection = lastRotation.normalized;
            }
            RotateSnapTo(lungeDirection);
            // Is there a hazard directly in front of the attack? Stop the lunge before it
            stopLungeOnHazards = !IsLungeSafe(lungeDirection);
            // Adds a lunge impulse of 66% of speedLimit (26.4 at 40) at once, on top of the eased
            // lunge force.
            velocity += speedLimit * 0.66f * lungeDirection * timeScaler * slideFactor;
            velocityStored = velocity * Mathf.Clamp01(1-drag*Time.fixedDeltaTime);
            character.anim.SetFloat("AttackSpeed", 1);
            
            // Only armed actors enable the hitbox. The dust burst uses double size and speed, and
            // the multipliers are put back for footsteps.
            if (HasWeapon()) {
                IsAttacking = true;
                UpdateDustTrailColor();
                dustTrailMain.startSizeMultiplier = 2;
                dustTrailMain.startSpeedMultiplier = 2;
                dustTrail.Emit(3);
                dustTrailMain.startSizeMultiplier = 1;
                dustTrailMain.startSpeedMultiplier = 1;
                if (attacksLeft == 1) {
                    character.anim.SetTrigger("AttackRight");
                } else if (attacksLeft == 2) {
                    character.anim.SetTrigger("AttackLeft");
                }
                attacksLeft--;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Base actors are unarmed and cannot disarm, so Attack only starts when attacksLeft &gt; 0;
    /// subclasses override these.
    /// </summary>
    protected virtual bool HasWeapon()
    {
        return false;
    }

    protected virtual bool CanDisarm()
    {
        return false;
    }

    protected virtual void GetNotifiedOfSuccessfulMeleeKill()
    {
        
    }

    public virtual void GetDisarmed(Vector3 disarmDirection)
    {
        GetStunned(disarmDirection, GetDisarmedStunDuration());
    }

    /// <summary>
    /// Frozen or armed actors are stunned 0.8 s by a disarm, others 0.5 s.
    /// </summary>
    protected virtual float GetDisarmedStunDuration()
    {
        if (IsFrozen || HasWeapon()) {
            return 0.8f;
        }
        return 0.5f;
    }

    /// <summary>
    /// Cancels attack and aim, spawns a pooled burst in the actor's colour, stops the actor and
    /// pushes it for 0.5 s. An actor already stunned gets no new stun time.
    /// </summary>
    protected virtual void GetStunned(Vector3 disarmDirection, float stunDuration = 0.66f)
    {
        InterruptAttack();
        InterruptAttackAnimation();
        Singleton<GameManager>.Instance.newVFXRico = ObjectPoolExtensions.Spawn<VFXRico>(Singleton<GameManager>.Instance.VFXRico, transform.position, Quaternion.LookRotation(Vector3.forward, disarmDirection.normalized));
        Singleton<GameManager>.Instance.newVFXRico.Emit(character.Color, 80);

        // Stun
        StopAiming();
        velocity = Vector3.zero;
        StartPushback(disarmDirection, 0.5f, IsStunned ? 0 : stunDuration);
    }

    protected virtual void ToggleFire(bool onFire, bool extinguishPFX = false)
    {
        // Steam and the extinguish sound play only when a burning actor is put out with
        // extinguishPFX set; the sound only during play.
        if (extinguishPFX && isOnFire && !onFire) {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SteamBurst, transform.position, transform);
            if (GameManager.Instance.gameState == GameManager.GameState.Playing) {
                Debug.Log("EXTINGUISH");
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/fire_extinguish", transform.position);
            }
        }
        // Wet floor prevents ignition entirely: the flag and burnTimer are left unchanged.
        if (onFire && IsOnWetFloor) {
            return;
        }
        if (onFire) {
            if (onFirePFX != null) {
                onFirePFX.gameObject.SetActive(true);
                onFirePFX.Play();
            }
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/fire_ignite", transform.position);
            fireAudioLoop = Singleton<AudioManager>.Instance.PlayLooping("event:/combat/fire_loop", transform);
        } else {
            // When extinguishing with steam, the fire object stays active so its emitted particles
            // finish fading, and only emission stops.
            if (onFirePFX != null && !extinguishPFX) {
                onFirePFX.gameObject.SetActive(false);
            }
            if (onFirePFX != null) {
                onFirePFX.Stop();
            }
            if (fireAudioLoop.isValid()) {
                AudioManager.Instance.StopLooping(fireAudioLoop, true);
            }
        }
        isOnFire = onFire;
        burnTimer = 0;
    }

    protected virtual void Freeze()
    {
        // An actor not facing roughly down (dot < 0.2) is snapped to face down, with a little
        // random sideways lean.
        if (Vector2.Dot(transform.up, new Vector2(0, -1)) < 0.2f) {
            RotateSnapTo(new Vector2(Random.Range(-0.4f, 0.4f), -1).normalized); // Freeze straight towards camera
        }
        IsFrozen = true;
        freezeTimer = 0;
        chipTimer = 0;
        ToggleFire(false, true);
        Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/ice_freeze", gameObject);
    }

    /// <summary>
    /// Clears the slime countdown together with the freeze, so the frozen look is not followed by a
    /// slowdown.
    /// </summary>
    protected virtual void Unfreeze()
    {
        frozenParticles.Play();
        IsFrozen = false;
        freezeTimer = 0;
        IsSlimed = false;
        isSlimeTiming = false;
        slimeTimer = 0;
    }

    /// <summary>
    /// Each chip, at most one per 0.2 s, wiggles the block and advances freezeTimer by a twelfth of
    /// freezeDuration (7/12, about 0.58 s). Twelve chips end a freeze.
    /// </summary>
    protected virtual void ChipOutOfFrozen() {
        if (chipTimer > 0) { return; }
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/hop", transform.position);
        velocity += new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized * slideFactor;
        character.anim.SetTrigger("ChipOut");
        frozenBlockAnimator.SetTrigger("Jiggle");
        chipTimer = 0.2f;
        freezeTimer += freezeDuration/12;
    }

    /// <summary>
    /// Plays the falling-in effect: a cloud puff 8 units along the character's local z off a cliff,
    /// or a splash and bubbles elsewhere. It also switches off colliders and fire.
    /// </summary>
    protected virtual void FallInHazard()
    {
        IsFrozen = false;
        character.anim.SetBool("IsFalling", false);
        character.FallInHazard();
        physicsCollider.enabled = false;
        DisableColliders();
        ToggleFire(false, true);
        if (LevelManager.Instance.IsPositionOffCliff(transform.position)) {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.CloudPuff, character.transform.position + character.transform.TransformDirection(new Vector3(0, 0, 8f)), LevelManager.Instance.level.cloudColor);
        } else {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Splash, transform.position);
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.WaterBubbles, transform.position);
        }
    }

    /// <summary>
    /// Splatters and also disables the body, so the squished actor no longer moves.
    /// </summary>
    public virtual void GetSquished()
    {
        GetExploded();
        physicsCollider.enabled = false;
    }

    /// <summary>
    /// Flattens the actor facing down and leaves splat decals.
    /// </summary>
    protected virtual void GetExploded()
    {
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Splatter, transform.position, character.Color);
        character.IsSquished = true;

        RotateSnapTo(new Vector2(0, -1));

        PrintSplatDecalsOnFloor();
    }

    /// <summary>
    /// Tries 3 random points within 1.5 units. Points inside obstacles are skipped, and decals on a
    /// moving floor are parented to it so they ride along.
    /// </summary>
    protected void PrintSplatDecalsOnFloor() {
        // Print splat decals on floor
        for (int i = 0; i < 3; i++) {
            Vector3 pos = transform.position + new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(-1.5f, 1.5f), 0);
            if (Physics2D.OverlapPoint(pos, obstacleLayer)) {
                continue;
            }
            MovingFloor movingFloor = null;
            if (IsPointOnMovingFloor(pos, ref movingFloor)) {
                Singleton<DecalManager>.Instance.SpawnSplatDecal(movingFloor.transform, pos, Quaternion.identity, character.Color);
            } else {
                Singleton<DecalManager>.Instance.SpawnSplatDecal(null, pos, Quaternion.identity, character.Color);
            }
        }
    }

    /// <summary>
    /// Uses unscaled time so slow motion and freeze frames do not lengthen invulnerability.
    /// </summary>
    protected virtual IEnumerator TemporaryInvulnerability(float duration)
    {
        IsInvulnerable = true;
        float timer = 0;
        while (timer < duration) {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        IsInvulnerable = false;
        justBecomeVulernable = true;
    }

    /// <summary>
    /// Kills the actor. The reset of aim, stun, slime, attack, dash and velocity runs even when
    /// already dead or during intro and loading; only afterwards do those cases return without a
    /// state change. Otherwise the actor becomes Dead, moves to the PlayerInsides layer and plays
    /// effects chosen by deathType.
    /// </summary>
    public virtual void Die(DeathType deathType)
    {
        StopAiming();
        IsStunned = false;
        isShowingOff = false;
        IsSlimed = false;
        slimeTimer = 0;
        isSlimeTiming = false;
        if (character.anim.isActiveAndEnabled) {
            character.anim.SetBool("IsFrozen", false);
            character.anim.SetFloat("MoveSpeed", 0);
        }
        InterruptAttack();
        IsDashing = false;
        velocity = Vector2.zero;

        // A repeat call still stops the body, because the reset above runs before this check.
        if (actorState == ActorState.Dead) {
            return;
        }
        if (GameManager.Instance.gameState == GameManager.GameState.Intro || GameManager.Instance.gameState == GameManager.GameState.Loading) {
            return;
        }
        actorState = ActorState.Dead;
        DisableColliders();
        gameObject.layer = LayerMask.NameToLayer("PlayerInsides");

        // Decoys get no splatter in the fallback branch. Out-of-bounds deaths also hide the actor,
        // disable the body and knock the hat off against the last motion.
        if (deathType == DeathType.fall) {
            FallInHazard();
        } else if (deathType == DeathType.squished || deathType == DeathType.telefrag) {
            GetSquished();
        } else if (deathType == DeathType.explosion) {
            GetExploded();
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/exploded", transform.position);
        } else if (deathType == DeathType.fire) {
            if (character.hipJoint != null) {
                Singleton<ParticleManager>.Instance.PlayPFX(PFXType.FireBurst, character.hipJoint.position, character.hipJoint);
            } else {
                Singleton<ParticleManager>.Instance.PlayPFX(PFXType.FireBurst, transform.position);
            }
        } else if (!(this is Decoy)) {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Splatter, transform.position, character.Color, transform);
            if (deathType == DeathType.outofbounds) {
                Singleton<ParticleManager>.Instance.PlayPFX(PFXType.OOBBurst, transform.position, character.Color);
                physicsCollider.enabled = false;
                character.IsVisible = false;
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/outofbounds", transform.position);
                character.LoseCurrentHat(-velocityStored.normalized);
            }
        }
        if (this as Player != null) {
            Singleton<Camera3D>.Instance.Shake(0.4f, 0.4f);
        }
        // A frozen actor shatters on any death: hidden, with an extra splatter and its hat flying
        // off in a random direction.
        if (IsFrozen && !(this is Decoy)) {
            character.IsVisible = false;
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/shatter", transform.position);
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Splatter, transform.position, character.Color, transform);
            character.LoseCurrentHat(Random.insideUnitCircle);
        }

        InterruptAttackAnimation();

        dashTrail.Stop();
        NotifyPlantsOfDeath();

        StopAllSoundLoops();
    }

    /// <summary>
    /// Turns off the hurtbox and, through InterruptAttack, the melee hitbox. The physics body is
    /// handled separately by callers.
    /// </summary>
    public virtual void DisableColliders()
    {
        damageCollider.enabled = false;
        InterruptAttack();
    }

    /// <summary>
    /// Plants within three body radii are told where the death happened.
    /// </summary>
    protected void NotifyPlantsOfDeath() {
        Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, physicsColliderRadius * 3, 1 << LayerMask.NameToLayer("Plant"));
        foreach(Collider2D col in cols) {
            Plant plant = col.GetComponent<Plant>();
            if (plant != null) {
                plant.DetectDeath(transform.position);
            }
        }
    }

    /// <summary>
    /// Starts a fall: resets the animator states, sets the falling state and a fall duration (0.74
    /// off a cliff, 0.66 otherwise), and faces the actor down. The velocity it keeps depends on how
    /// the fall began.
    /// </summary>
    public virtual void StartFall()
    {
        character.anim.SetBool("IsStunned", false);
        character.anim.SetBool("IsFrozen", false);
        character.anim.SetBool("IsFalling", true);
        character.StartFalling();

        // Falling after dash
        if (transform.parent != null) {
            // Falling off a moving floor adds 12 times the floor's velocity, weighted by how well
            // it lines up with the current motion. Any other parent caps speed at a third of
            // speedLimit.
            MovingFloor movingFloor = transform.parent.GetComponent<MovingFloor>();
            if (movingFloor != null) {
                velocity += movingFloor.velocity * 12f * Mathf.Clamp01(Vector3.Dot(movingFloor.velocity.normalized, velocity.normalized)) * slideFactor;
            } else {
                velocity = Vector2.ClampMagnitude(velocity, speedLimit*0.33f);
            }
        } else if (!IsPositionOverHazard(transform.position - (Vector3)velocityStored.normalized) && IsPositionOverHazard(transform.position + (Vector3)velocityStored.normalized * 2)) {
            // Stepping off an edge (solid ground one unit behind, hazard two units ahead) carries
            // the actor in at 60% of speedLimit (24 at 40). Otherwise speed is capped at 33%
            // (13.2).
            velocity = velocity.normalized * speedLimit * 0.6f;
        } else {
            velocity = Vector2.ClampMagnitude(velocity, speedLimit*0.33f);
        }

        fallTimer = 0;
        actorState = ActorState.Falling;
        slideFactor = 1;
        isFalling = true;
        if (LevelManager.Instance.IsPositionOffCliff(transform.position)) {
            fallDuration = 0.74f;
        } else {
            fallDuration = 0.66f;
        }
        RotateSnapTo(new Vector2(0, -1).normalized);
    }

    protected virtual void FallSaved()
    {
        // Sliced actors cannot be saved, and a fall can only be saved once until fallsSaved is
        // reset.
        if (character.IsSliced) {return;}
        if (fallsSaved > 0) { return; }
        character.anim.SetBool("IsFalling", false);
        if (IsFrozen) {
            character.anim.SetBool("IsFrozen", true);
        }
        actorState = ActorState.Alive;
        isFalling = false;
        fallsSaved++;
    }

    /// <summary>
    /// Plays the falling animation for fallDuration before the falling-in effect, for bodies killed
    /// while over a hazard.
    /// </summary>
    protected IEnumerator StartFallAfterDeath()
    {
        character.anim.SetBool("IsFalling", true);
        yield return new WaitForSeconds(fallDuration);    
        FallInHazard();
    }

    /// <summary>
    /// Removes the actor from view: unless it was squished, a spawn burst and slice effect play.
    /// The body is disabled and unparented from any moving floor.
    /// </summary>
    public virtual void Evaporate()
    {
        if (!character.IsSquished) {
            if (character.IsVisible) {
                Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SpawnBurst, transform.position);
            }
            character.EvaporateSlice();
        }
        physicsCollider.enabled = false;
        character.IsVisible = false;
        UnparentFromMovingFloor();
    }

    /// <summary>
    /// Takes the actor out of play: stops and detaches it, disables its colliders and sound loops,
    /// and forgets interpolation so a later respawn does not slide in from the old position.
    /// </summary>
    public virtual void DisableActor()
    {
        character.Reset();

        velocity = Vector2.zero;
        physicsCollider.enabled = false;
        DisableColliders();

        transform.SetParent(null, true);
        interpolatedTransform.ForgetPreviousTransforms();

        StopAllSoundLoops();
    }

    /// <summary>
    /// Dust under the feet: nothing while dashing, sliding particles on wet floor, otherwise dust
    /// tinted to the ground. The footstep sound is chosen by floor tag and pitched by playerID*2.
    /// </summary>
    public void EmitFootstep(int quantity = 1, float scale = 1, bool withSound = true)
    {
        if (IsDashing) {
            return;
        }
        if (IsOnWetFloor) {
            EmitSlidingPFX();
            return;
        }
        UpdateDustTrailColor();
        dustTrailMain.startSizeMultiplier = scale;
        dustTrailMain.startSpeedMultiplier = scale;
        dustTrail.Emit(quantity);
        if (withSound) {
            Collider2D floor = Physics2D.OverlapPoint(transform.position, 1 << LayerMask.NameToLayer("Floor"));
            if (floor != null && floor.CompareTag("WoodFloor")) {
                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/combat/footstep_wood", "pitch", playerID * 2f, transform);
            } else {
                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/combat/footstep", "pitch", playerID * 2f, transform);
            }
        }
    }

    /// <summary>
    /// Tints dust by the colour sampled under the actor, and does nothing before a level or dust
    /// trail exists.
    /// </summary>
    protected void UpdateDustTrailColor()
    {
        if (LevelManager.Instance.level == null) {
            return;
        }
        if (dustTrail == null) {
            return;
        }
        dustTrailMain.startColor = Singleton<ColorManager>.Instance.GetDustColorAtPosition(transform.position);
    }

    /// <summary>
    /// Emits a single sliding particle (integer Random.Range excludes 2), with speed max(eased
    /// speed fraction*8, 3), and stamps the time that FixedUpdate's throttle compares against.
    /// </summary>
    public void EmitSlidingPFX()
    {
        if (IsDashing) {
            return;
        }
        if (LevelManager.InstanceExists && LevelManager.Instance.level != null) {
            slidingPFXMain.startColor = LevelManager.Instance.level.slidingColor;
        }
        slidingPFXMain.startSpeed = Mathf.Max(Easing.EaseOut(velocity.magnitude / speedLimit) * 8, 3);
        timeOfLastSlidingPFX = Singleton<TimeKeeper>.Instance.CurrentTime;
        slidingPFX.Emit(Random.Range(1, 2));
    }

    /// <summary>
    /// Stops both looping sounds if they are playing. Die, DisableActor and OnDisable all call this
    /// so loops do not outlive the actor.
    /// </summary>
    protected virtual void StopAllSoundLoops()
    {
        if (fireAudioLoop.isValid()) {
            Singleton<AudioManager>.Instance.StopLooping(fireAudioLoop, true);
        }
        if (wetFloorAudioLoop.isValid()) {
            Singleton<AudioManager>.Instance.StopLooping(wetFloorAudioLoop, true);
        }
    }

    private void OnDisable()
    {
        StopAllSoundLoops();
    }

    /// <summary>
    /// Only the Obstacle layer blocks sight.
    /// </summary>
    public bool IsInLineOfSight(Vector3 targetPos)
    {
        if (Physics2D.Raycast(transform.position, (targetPos - transform.position).normalized, (targetPos - transform.position).magnitude, 1 << LayerMask.NameToLayer("Obstacle"))) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// On screen means strictly inside the viewport; an actor exactly on an edge counts as off.
    /// </summary>
    public bool IsOnCamera()
    {
        Vector3 viewportPos = Singleton<Camera3D>.Instance.gameCamera.WorldToViewportPoint(transform.position);
        return viewportPos.x > 0 && viewportPos.x < 1 && viewportPos.y > 0 && viewportPos.y < 1;
    }

    /// <summary>
    /// Resolves hits on the hurtbox. Dead, dashing or invulnerable actors and deflected colliders
    /// are ignored. Projectiles, melee hitboxes and disarm hitboxes each have a branch that
    /// parries, kills, credits or stuns.
    /// </summary>
    public virtual void OnDamageColliderTriggered(Collider2D collider)
    {
        if (actorState == ActorState.Dead) { return; }
        if (!IsDashing && !IsInvulnerable) {
            if (deflectedColliders.Contains(collider)) { return; }
            // Discs with no Projectile component and the actor's own discs do nothing.
            if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile")) {
                Projectile disc = collider.GetComponent<Projectile>();
                if (disc == null) { return; }
                if (disc.owner != this) {
                    // If attacking, parry with melee
                    if (IsAttacking && Vector3.Dot((disc.transform.position - transform.position).normalized, transform.up) > 0) {
                        // A disc hitting the front half of an attacking actor is parried. When the
                        // actor is closer to the disc than the disc's owner, the owner briefly
                        // ignores this actor's melee collider.
                        if (disc.owner != null && (transform.position - disc.transform.position).magnitude < (disc.transform.position - disc.owner.transform.position).magnitude) {
                            disc.owner.DeflectColliderImmediately(meleeCollider);
                        }
                        return;
                    }
                    // Opponents, or anyone with friendly fire on, die to the disc with Disc or
                    // GoldenDisc credit. A controlled disc adds to its owner's ControlledKills.
                    if (GameManager.Instance.AreOpponents(this, disc) || Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire) {
                        Disc realDisc = disc as Disc;
                        if (realDisc != null && realDisc.IsGoldenDisc)
                            SetKiller(disc.owner, KillerType.GoldenDisc);
                        else
                            SetKiller(disc.owner, KillerType.Disc);
                        if (disc.movement == Projectile.Movement.Controlled) {
                            Player p = killer as Player;
                            if (p != null) {
                                p.metadata.ControlledKills++;
                            }
                        }
                        if (!IsFrozen) {
                            character.Slice((transform.position - disc.transform.position).normalized);
                        }

                        Die(DeathType.disc);
                        return;
                    } else { // Player is frozen (which counts as disc deflect)
                        // A disc from a teammate without friendly fire still shatters a frozen
                        // actor.
                        if (IsFrozen) {
                            Die(DeathType.disc);
                            return;
                        }
                    }
                }
            } else if (collider.CompareTag("MeleeCollider")) {
                // Unintentional collision? RAYCAST TO MELEE COLLIDER CENTER
                if (Physics2D.Raycast(transform.position, (collider.transform.position - transform.position).normalized, (collider.transform.position - transform.position).magnitude, obstacleLayer)) {
                    return;
                }
                // A melee hit through a wall is ignored, as are colliders without a parent or an
                // Actor on the parent.
                if (collider.transform.parent == null) {
                    Debug.LogWarning("MeleeCollider was missing parent transform");
                    return;
                }
                    
                Actor disarmer = collider.transform.parent.gameObject.GetComponent<Actor>();
                if (disarmer == null) {
                    Debug.LogWarning("Attacker could not be found on MeleeCollider");
                    return;
                }

                // If attacking, parry instead of die
                if (IsAttacking && Vector3.Dot((disarmer.transform.position - transform.position).normalized, transform.up) > 0) {
                    // An actor that is itself attacking with the swinger in front parries instead
                    // of dying.
                    return;
                }

                // Only an armed swinger can kill.
                if (!disarmer.HasWeapon()) { return; }

                // Opponents are sliced and killed with melee credit, and the swinger is told of
                // the kill.
                if(GameManager.Instance.AreOpponents(disarmer, this) || Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire){
                    if(!IsFrozen) character.Slice(transform.position - disarmer.transform.position);
                    
                    SetKiller(disarmer, KillerType.Melee);
                    Die(DeathType.melee);
                    disarmer.GetNotifiedOfSuccessfulMeleeKill();
                } else {
                    // A teammate only gets a 2 s push credit, unless the target is frozen, in
                    // which case it shatters with melee credit.
                    SetKiller(disarmer, KillerType.Push, 2);
                    if (IsFrozen) {
                        SetKiller(disarmer, KillerType.Melee);
                        Die(DeathType.melee);
                        disarmer.GetNotifiedOfSuccessfulMeleeKill();
                        return;
                    }
                }
            } else if (collider.CompareTag("DisarmCollider")){
                // Disarm hits need a parent actor that is alive, do nothing in hide and seek, and
                // are blocked by walls.
                if (collider.transform.parent == null) {
                    return;
                }
                if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek) {
                    return; // Disarm does nothing.
                }
                var disarmer = collider.transform.parent.gameObject.GetComponent<Actor>();
                if (disarmer == null) { return; }
                if (disarmer.actorState == ActorState.Dead) { return; }
                // Unintentional collision? RAYCAST TO MELEE COLLIDER CENTER
                if (Physics2D.Raycast(transform.position, ((Vector2)collider.transform.position - (Vector2)transform.position).normalized, (collider.transform.position - transform.position).magnitude, obstacleLayer)) {
                    return;
                }
                
                if (GameManager.Instance.AreOpponents(disarmer, this) || Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire) {
                    SetKiller(disarmer, KillerType.Push, 2);
                    // The push is 30 units away from the disarm hitbox, times timeScaler.
                    // Opponents go through GetDisarmed (0.5 or 0.8 s stun); teammates take a fixed
                    // 0.66 s stun.
                    Vector3 disarmDirection = -((collider.transform.position - transform.position).normalized) * 30f * timeScaler;
                    if (HasWeapon() && !IsFrozen) {
                        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Disarm, transform.position - disarmDirection.normalized, disarmer.character.Color);
                    }
                    GetDisarmed(disarmDirection);
                } else {
                    SetKiller(disarmer, KillerType.Push, 2);
                    Vector3 disarmDirection = -((collider.transform.position - transform.position).normalized) * 30f * timeScaler;
                    GetStunned(disarmDirection, 0.66f);
                }
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/disarm_hit", transform.position);
            }
        }
    }
    
    /// <summary>
    /// Handles hazards that stay overlapped. Explosions kill, burn and may drop the body into a
    /// hazard; freeze explosions freeze. A replay of the trigger handler follows when
    /// invulnerability has just ended.
    /// </summary>
    public virtual void OnDamageColliderStay(Collider2D collider)
    {
        if (!IsDashing && !IsInvulnerable) {
            // Explosion tags kill with explosion credit, knock the hat away from the blast and
            // mark the character burnt.
            if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFire")) {
                var explosion = collider.GetComponent<Explosion>();
                SetKiller(explosion.owner, KillerType.Explosion);
                Die(DeathType.explosion);
                if (character != null) {
                    character.LoseCurrentHat((transform.position - explosion.transform.position).normalized);
                }
                // Over a hazard the burnt body falls in after fallDuration; otherwise it shows the
                // burnt pose unless it is falling or sliced.
                character.IsBurnt = true;
                if (IsPositionOverHazard(transform.position)) {
                    StartCoroutine(StartFallAfterDeath());
                } else {
                    if (!isFalling && !character.IsSliced) {
                        character.anim.SetBool("IsFalling", false);
                        character.anim.SetBool("IsBurnt", true);
                    }
                }
            }
        }
        // Freeze explosions are not gated by IsFrozen, so each step inside one calls Freeze again
        // and resets freezeTimer. The credit lasts freezeDuration + 0.01 (7.01 s), longer than the
        // freeze itself.
        if (!IsDashing && !IsInvulnerable && collider.CompareTag("ExplosionFreeze")) { 
            Freeze();
            SetKiller(collider.GetComponent<Explosion>().owner, KillerType.Freeze, freezeDuration+0.01f);
        }
        // Just became vulnerable and collided with something?
        if (justBecomeVulernable) {
            // Cleared before the replay so the replay happens only once.
            justBecomeVulernable = false;
            OnDamageColliderTriggered(collider);
        }
    }

    /// <summary>
    /// Resolves this actor's own swing touching something. Interactive and bull obstacles bounce
    /// the swinger back. Anything behind a wall is ignored for the rest. Discs and opposing
    /// hitboxes are deflected with a cooldown penalty.
    /// </summary>
    public virtual void OnMeleeColliderTriggered(Collider2D collider)
    {
        if (actorState == ActorState.Dead) {
            return;
        }
        // Collision between an obstacle and this object, and not any other attacking/colliding object
        var hit = Physics2D.Raycast(transform.position, ((Vector2)collider.transform.position - (Vector2)transform.position).normalized, ((Vector2)collider.transform.position - (Vector2)transform.position).magnitude, obstacleLayer);

        // The ray to the collider's centre tells whether a wall lies between; an interactive
        // obstacle only reacts when it is itself the first obstacle hit.
        if (collider.CompareTag("InteractiveObstacle")) {
            if (hit.collider != collider) {
                return;
            }
            InteractiveObstacle obstacle = collider.GetComponent<InteractiveObstacle>();
            if (obstacle != null) {
                // The interaction pushes the obstacle away at speedLimit. Wobbly obstacles also
                // play a hit sound chosen by material.
                obstacle.Interact((Vector2)((collider.transform.position - transform.position).normalized * speedLimit));
                if (obstacle is WobblyObstacle) {
                    // Stone is the default for materials not listed in the switch.
                    string materialSource = "event:/environment/disc_rico_stone";
                    switch (obstacle.obstacleMaterial) {
                        case InteractiveObstacle.ObstacleMaterial.Bamboo:
                            materialSource = "event:/environment/disc_rico_bamboo";
                            break;
                        case InteractiveObstacle.ObstacleMaterial.Tree:
                            materialSource = "event:/environment/disc_rico_tree";
                            break;
                        case InteractiveObstacle.ObstacleMaterial.Wood:
                            materialSource = "event:/environment/disc_rico_wood";
                            break;
                        case InteractiveObstacle.ObstacleMaterial.Shrub:
                            materialSource = "event:/environment/disc_rico_shrub";
                            break;
                        case InteractiveObstacle.ObstacleMaterial.Metal:
                            materialSource = "event:/environment/disc_rico_metal";
                            break;
                        case InteractiveObstacle.ObstacleMaterial.MetalHollow:
                            materialSource = "event:/environment/disc_rico_metal_hollow";
                            break;
                    }
                    Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter(materialSource, "velocity", 1, transform);
                }
            }
            // The lunge stops without bleeding speed and the swinger is pushed back with strength
            // 12 for 0.1 s.
            StopLunge(false);
            StartPushback((Vector2)(transform.position - collider.transform.position).normalized * 12, 0.1f);
        }
        if (collider.CompareTag("MovingObstacle"))
        {
            var movingObstacle = collider.GetComponent<MovingObstacleBull>();
            if (movingObstacle != null) {
                movingObstacle.Jiggle();
                movingObstacle.OnBounce();
                StopLunge(false);
                StartPushback((Vector2)(transform.position - collider.transform.position).normalized * 12, 0.1f);
            }
        }

        // From here on, only contacts with no obstacle in between count.
        if (hit) {
            return;
        }

        if (collider.CompareTag("DamageCollider")) {
            var enemy = collider.transform.parent.GetComponent<Actor>();
            // If colliding with a player and right now they're not a valid target, abandon ship!
            if (enemy.IsInvulnerable || !GameManager.Instance.AreOpponents(enemy, this)) {
                // Swinging into an invulnerable or friendly hurtbox ends the lunge so the swinger
                // does not plough through.
                StopLunge(false);
            }
        } else if (collider.CompareTag("Disc") && !deflectedColliders.Contains(collider)) {
            // Discs already deflected are skipped. The actor's own disc is only hit when it is
            // allowed to collide with its owner.
            var disc = collider.GetComponent<Disc>();
            
            if (disc.DiscOwner == this && !disc.canCollideWithOwner) { return; }
            DeflectCollider(collider);
            // Dropped discs are just knocked aside, with none of the penalties below.
            if (disc.movement == Projectile.Movement.Dropped || disc.projectileStartedDropped) { return; }
            meleeTimer = 0;
            // A blocked disc costs 1.2 times the normal cooldown (0.792 s). If swings were still
            // left, they are forfeited but the cooldown shrinks to 0.15 s.
            attackCooldownTimer = attackCooldownDuration*1.2f;
            if (attacksLeft > 0) {
                attacksLeft = 0;
                isCoolingAttack = true;
                attackCooldownTimer = 0.15f;
            }
            StopLunge();
            CreateImpactLine(collider.transform.position);
            Singleton<GameManager>.Instance.newVFXRico = ObjectPoolExtensions.Spawn<VFXRico>(Singleton<GameManager>.Instance.VFXRico, collider.transform.position, Quaternion.LookRotation(Vector3.forward, (collider.transform.position - transform.position).normalized));
            Singleton<GameManager>.Instance.newVFXRico.Emit(character.Color, 90);
            // Deflect disc
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/block_disc", transform.position);
            // A full-power disc hits hard: screen shake, freeze frame, slow motion, and a push
            // from the relative velocity with a 0.8 s stun. If that push would be shorter than 1,
            // a fixed 80 away from the disc is used.
            if (disc.aimPower >= 1) {
                Singleton<Camera3D>.Instance.Shake(1, 0.5f);
                Singleton<TimeKeeper>.Instance.FreezeFrame(0.25f);
                Singleton<TimeKeeper>.Instance.SlowMoEffect(0.3f, 0.1f, 0.2f, false);
                // Weaker discs just bounce the swinger off the disc with a shake and a freeze
                // frame.
                velocity = (Vector2.Reflect(velocityStored, (collider.transform.position - transform.position).normalized) * bounciness);
                var penalty = Mathf.Max(1/timeScaler*disc.timeScaler, 1/disc.timeScaler*timeScaler);
                var reflection = -(velocityStored - disc.velocityStored)*1.2f*penalty;
                if (reflection.magnitude < 1) {
                    reflection = ((Vector2)(transform.position - collider.transform.position).normalized * 80);
                }
                StartPushback(reflection, 0.3f, 0.8f);
            } else {
                Singleton<Camera3D>.Instance.Shake(0.5f, 1);
                Singleton<TimeKeeper>.Instance.FreezeFrame(0.25f);
                velocity = (Vector2.Reflect(velocityStored, (collider.transform.position - transform.position).normalized) * bounciness);
            }
        } else if (collider.CompareTag("MeleeCollider") || collider.CompareTag("ShieldCollider")) {
            // Consider angle
            if (collider.CompareTag("MeleeCollider")) {
                // A melee hitbox only clashes when this actor is not well behind it: a dot below
                // -0.25 between the swing's up axis and the direction to this actor ignores it.
                if (Vector2.Dot((Vector2)(transform.position - collider.transform.position).normalized, (Vector2)collider.transform.up) < -0.25f) {
                    return;
                }
            }

            // A clash gets the same cooldown penalty as blocking a disc, stops the actor, and
            // pushes it 24 away (36 against a melee swing) with a 0.4 s stun.
            DeflectCollider(collider);
            meleeTimer = 0;
            attackCooldownTimer = attackCooldownDuration*1.2f;
            if (attacksLeft > 0) {
                attacksLeft = 0;
                isCoolingAttack = true;
                attackCooldownTimer = 0.15f;
            }
            StopLunge();
            var pushAngle = -(Vector2)(((collider.transform.position - transform.position).normalized * 24) * timeScaler);
            velocity = Vector2.zero;

            // Deflect melee
            if (collider.CompareTag("MeleeCollider")) {
                pushAngle *= 1.5f;
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/block_melee", transform.position);
            } else if (collider.CompareTag("ShieldCollider")) {
                // Against a shield, a burst is spawned 2.5 units toward the shield and turned to
                // face it.
                Vector2 relativePosition = (Vector2)(collider.transform.position - transform.position).normalized;
                float angle = Mathf.Atan2(relativePosition.y, relativePosition.x)*Mathf.Rad2Deg - 90;

                Vector2 partPosition = (Vector2)transform.position + relativePosition*2.5f;
                
                Singleton<GameManager>.Instance.newVFXRico = ObjectPoolExtensions.Spawn<VFXRico>(Singleton<GameManager>.Instance.VFXRico, partPosition, Quaternion.AngleAxis(angle, Vector3.forward));
                Singleton<GameManager>.Instance.newVFXRico.Emit(character.Color, 90);
            }
            StartPushback(pushAngle, 0.4f, 0.4f, true);
        }
    }

    /// <summary>
    /// Starts the timed ignore for col. The collider is added after the next physics step, and
    /// DeflectColliderImmediately adds it at once as well.
    /// </summary>
    public virtual void DeflectCollider(Collider2D col, int physicsFrameDelay = 10) {
        StartCoroutine(AllowCollisionAfterDelay(col, physicsFrameDelay));
    }
    /// <summary>
    /// Adds col right away so the current contact is already ignored, then schedules its removal.
    /// </summary>
    public virtual void DeflectColliderImmediately(Collider2D col, int physicsFrameDelay = 10) {
        deflectedColliders.Add(col);
        DeflectCollider(col, physicsFrameDelay);
    }

    /// <summary>
    /// Adds col after one fixed step if absent, waits physicsFrameDelay - 1 more steps, then
    /// removes it. With the default of 10, the collider is ignored for ten physics steps in all.
    /// </summary>
    protected IEnumerator AllowCollisionAfterDelay(Collider2D col, int physicsFrameDelay) {
        // Deflect this one instantly
        yield return new WaitForFixedUpdate();
        if (!deflectedColliders.Contains(col)) {
            deflectedColliders.Add(col);
        }
        
        for (int i = 0; i < physicsFrameDelay-1; i++) {
            yield return new WaitForFixedUpdate();
        }
        if (deflectedColliders.Contains(col)) {
            deflectedColliders.Remove(col);
        }
    }

     protected void CreateImpactLine(Vector3 location)
    {
        Vector2 relativePosition = (Vector2)(location - transform.position).normalized;
        float angle = Mathf.Atan2(relativePosition.y, relativePosition.x) * Mathf.Rad2Deg - 90;

        Vector2 partPosition = (Vector2)transform.position + relativePosition * 2.5f;
        GameObject impactLineObject = ObjectPoolExtensions.Spawn(Singleton<GameManager>.Instance.impactLine, partPosition, Quaternion.AngleAxis(angle, Vector3.forward));

        ImpactLine impactLine = impactLineObject.GetComponent<ImpactLine>();

        impactLine.Play(character.Color);
    }

    /// <summary>
    /// Base actors ignore pickups; subclasses override this.
    /// </summary>
    public virtual void OnPickupColliderTriggered(Collider2D collider)
    {
    }

    /// <summary>
    /// Runs the frame-timed logic in order: attack, stun, show-off and killer timers, then falling,
    /// manhole travel, burning and freezing, and finally the visual placement.
    /// </summary>
    protected virtual void Update()
    {
        CooldownAttack();
        CooldownStun();
        CooldownShowOff();
        RunKillerTimer();

        if (isFalling) {
            if (fallTimer < fallDuration) {
                // Within the grace window and only at normal time scale, a falling actor that is
                // no longer over a hazard is saved automatically with a footstep.
                if (timeScaler == 1 && fallTimer < fallAffordance && !IsPositionOverHazard(transform.position) && actorState == ActorState.Falling){
                    FallSaved();
                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/footstep", transform.position);
                }
                // A hop sound plays once, on the frame where fallTimer crosses 15% of fallDuration
                // (about 0.1 s of a 0.66 s fall).
                if (fallTimer < fallDuration * 0.15f && fallTimer + Time.deltaTime * timeScaler > fallDuration * 0.15f) {
                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/hop", transform.position);
                }
                fallTimer += Time.deltaTime * timeScaler;
            } else {
                // At the end of the fall, an actor still in the Falling state dies by falling. One
                // that already died another way just plays the falling-in effect.
                isFalling = false;
                if (actorState == ActorState.Falling) {
                    Die(DeathType.fall);
                } else {
                    FallInHazard();
                }
            }
        }

        if (isEnteringManhole) {
            enteringManholeTimer += Time.deltaTime;
            // The easing input reaches 1 at 0.2 s, so the character collapses well before the 0.5
            // s teleport.
            character.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0,0,1), Easing.ExpoIn(enteringManholeTimer*2.5f/enteringManholeDur));
            if (enteringManholeTimer >= enteringManholeDur) {
                character.transform.localScale = new Vector3(0,0,1);
                // A target manhole is chosen using the stick direction. If none is returned, the
                // actor stays in the entering state and the pick is retried each frame.
                targetManhole = LevelManager.Instance.GetRandomOtherManhole(enteredManhole, inputMove);
                if (targetManhole != null) {
                    TeleportalToTargetPosition(targetManhole.transform.position);
                    ExitManhole(targetManhole);
                }
            }
        } else if (isExitingManhole) {
            // Exiting grows the character back linearly over exitingManholeDur, then
            // FinishExitingManhole restores the colliders.
            exitingManholeTimer += Time.deltaTime;
            character.transform.localScale = Vector3.Lerp(new Vector3(0,0,1), Vector3.one, exitingManholeTimer/exitingManholeDur);
            if (exitingManholeTimer >= exitingManholeDur) {
                character.transform.localScale = Vector3.one;
                FinishExitingManhole();
            }
        }

        // Player fire stuff
        if (isOnFire && burnTimer < burnDuration) {
            burnTimer += Time.deltaTime * timeScaler;
            if (IsOnWetFloor || isSlimeTiming) {
                ToggleFire(false, true);
            }
        } else if (isOnFire) {
            // The burnt visuals, sound and fire reset run even for a body that was already dead
            // when its burn finished.
            if (actorState != ActorState.Dead) {
                if (fireOwner != null) {
                    SetKiller(fireOwner, KillerType.Fire);
                }
                Die(DeathType.fire);
            }
            if (IsPositionOverHazard(transform.position)) {
                StartCoroutine(StartFallAfterDeath());
            } else {
                if (!isFalling && !character.IsSliced) {
                    character.anim.SetBool("IsFalling", false);
                    character.anim.SetBool("IsBurnt", true);
                }
            }
            character.IsBurnt = true;
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/burnt", transform.position);
            burnTimer = 0;
            ToggleFire(false);
        }

        // Player frozen stuff
        if (IsFrozen && freezeTimer < freezeDuration) {
            // Freeze time uses unscaled frame time (Time.deltaTime without timeScaler), so a
            // frozen actor thaws after 7 s minus any chip progress.
            freezeTimer += Time.deltaTime;
        }
        else if (IsFrozen) {
            Unfreeze();
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/unfreeze", transform.position);
        }
        // The chip cooldown only ticks while frozen.
        if (IsFrozen && chipTimer > 0) {
            chipTimer -= Time.deltaTime;
        }
        TiltActorTowardsCamera();
    }

    /// <summary>
    /// The stun lasts pushStunDuration of scaled frame time, then clears through the setter, which
    /// also updates the animator.
    /// </summary>
    protected virtual void CooldownStun()
    {
        if (IsStunned && stunTimer < pushStunDuration) {
            stunTimer += Time.deltaTime * timeScaler;
        }
        else if (IsStunned) {
            IsStunned = false;
        }
    }

    /// <summary>
    /// Clears isShowingOff once showOffTimer reaches showOffDuration, or at once if it was not
    /// counting.
    /// </summary>
    protected virtual void CooldownShowOff()
    {
        if (isShowingOff && showOffTimer < showOffDuration) {
            showOffTimer += Time.deltaTime * timeScaler;
        }
        else {
            isShowingOff = false;
        }
    }

    /// <summary>
    /// Overwrites any earlier credit. The defaults (Suicide, 0 s) clear the credit on the next
    /// Update.
    /// </summary>
    public virtual void SetKiller(Actor killer, KillerType type = KillerType.Suicide, float duration = 0)
    {
        this.killer = killer;
        killerType = type;
        killerTimer = duration;
    }

    /// <summary>
    /// Counts credit time down on scaled frame time and clears the killer once it runs out.
    /// </summary>
    protected virtual void RunKillerTimer()
    {
        if (killer != null) {
            if (killerTimer > 0) {
                killerTimer -= Time.deltaTime * timeScaler;
            } else {
                SetKiller(null);
                killerTimer = 0;
            }
        }
    }
}
