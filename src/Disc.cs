/*
 * Drives a thrown disc through the movement states it inherits from Projectile: Throwing,
 * Returning, Free, Dropped, Controlled and Squished. Init must run after the spawner has set
 * DiscOwner, discPowerup, throwDirection and aimPower, because it reads them to pick colors,
 * camera weight and whether to throw or drop. Update makes the state changes that depend on the
 * owner (retrieve charge, telekinesis, orbit shield), handles golden-disc respawn and keeps
 * effects and looping sounds in step. FixedUpdate adds the forces for the current state plus spin
 * and retrieve pull and decides the fire and slime flags before calling base.FixedUpdate, while
 * MoveProjectile decides drilling and lays fire or ice cells along the distance moved. The owner's
 * thrownDiscs list or thrownGoldenDisc slot is filled in Init and cleared when the disc is picked
 * up, turns public or loses its owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;

public class Disc : Projectile
{
    public GameObject discPrefab;

    /// <summary>
    /// Bit-flag set of powerups tested with HasPowerup. OnEnable resets it to None, so it has to be
    /// assigned after the object is enabled and before Init, which reads it for camera weight,
    /// explosive rules and the first throw.
    /// </summary>
    public PowerupType discPowerup;

    private Rigidbody2D discBody;

    /// <summary>
    /// Trail effect fetched from ParticleManager by AddTrail and parented to the disc; its start
    /// color shows the charge state, so both the orbit charge in Update and SetDiscColors rewrite
    /// it.
    /// </summary>
    public ParticleSystem discTrail;

    /// <summary>
    /// Spin glow whose alpha follows spinAmt; its GameObject is switched on and off through
    /// TogglePFXDiscSpin.
    /// </summary>
    public ParticleSystem pfxDiscSpin;

    public Animator discAnimator;

    public Renderer discRenderer;

    /// <summary>
    /// Shown while the owner holds retrieve; its start size switches between retrievePFXDefaultSize
    /// and retrievePFXControlledSize depending on whether telekinesis applies.
    /// </summary>
    public ParticleSystem retrievePFX;

    public ParticleSystem controlledPFX;

    /// <summary>
    /// Shown only in fixed steps where a controlled disc presses outward against the tether radius,
    /// rotated to face away from the owner.
    /// </summary>
    public ParticleSystem controlledBoundaryPFX;

    /// <summary>
    /// Non-null while a floating effect is attached; Update creates it once per stay in a hazard
    /// and recycles it when the disc leaves, so the null check is what stops a new effect being
    /// spawned every frame.
    /// </summary>
    public ParticleSystem floatingPFX;

    /// <summary>
    /// Charge level: 0 for a plain throw and 1 when charged by orbiting, by a melee hit from the
    /// owner or by TriggerOrbiter. StartThrow turns it into extra strength, speed limit, a shorter
    /// throw and a wider homing radius; entering Controlled or Dropped sets it back to 0.
    /// </summary>
    public float aimPower;

    /// <summary>
    /// Signed curve angle in degrees: the sign picks which side the disc bends to and
    /// |spinAngle|/90 scales the sideways force in ApplySpin, so 90 gives a full throwSpeed
    /// sideways push and 0 none.
    /// </summary>
    public float spinAngle;

    private float spinFactor;

    private Vector2 spinDirection;

    /// <summary>
    /// Scaled time since the throw began, advanced in ApplySpin; compared with 1.2 × throwDuration
    /// to switch the curve from the throw heading to the return heading.
    /// </summary>
    private float spinTimer;

    private float spinDuration;

    /// <summary>
    /// Spin intensity read only by SetDiscColors for the glow alpha: aimPower normally, 0.5 for
    /// mini discs, 0 for explosives or dropped discs.
    /// </summary>
    private float spinAmt;

    /// <summary>
    /// While true, FixedUpdate calls ApplySpin every step; Init sets it, and a bounce or taking
    /// telekinetic control clears it for the rest of the flight.
    /// </summary>
    private bool isSpinning;

    /// <summary>
    /// Scaled seconds a returning disc has spent within 10 units of its owner; passing
    /// orbitDuration charges the disc and passing twice that within 5 units raises the owner's
    /// shield. Any frame outside that range or outside Returning resets it to 0.
    /// </summary>
    private float orbitTimer;

    /// <summary>
    /// Set once the orbit timer passes orbitDuration; it also counts as a flight state for the fire
    /// and slime trails.
    /// </summary>
    public bool orbitIsCharged;

    /// <summary>
    /// Scaled time since StartReturn, used by CalculateReturn to ease the return force in over
    /// throwDuration and held at throwDuration afterwards.
    /// </summary>
    private float returnTimer;

    /// <summary>
    /// Unit vector toward the owner blended with the current heading. Written by CalculateReturn
    /// and CalculateRetrieve, whichever ran last, and read by ApplySpin after the curve turns and
    /// by Bounce.
    /// </summary>
    private Vector2 returnDirection;

    /// <summary>
    /// Peak return force, copied from throwSpeed in OnEnable; it also scales the retrieve pull in
    /// CalculateRetrieve and Bounce.
    /// </summary>
    private float returnStrength;

    /// <summary>
    /// Nearest valid opponent found by ApplyHoming in the current step; cleared at the start of
    /// every scan and by Init.
    /// </summary>
    private GameObject targetEnemy;

    private Vector2 homingDirection;

    private float homingStrength;

    /// <summary>
    /// The owner's raw move input, copied every controlled step.
    /// </summary>
    private Vector2 controlledDirection;

    /// <summary>
    /// Ramps the telekinesis force from 0 to 1 at 4 per second of scaled time, so full control
    /// takes 0.25 s; StartThrow, Bounce and leaving Controlled reset it.
    /// </summary>
    private float controlledFactor;

    /// <summary>
    /// Gates entry into Controlled and the telekinesis effect. Cleared when dropped, squished,
    /// deflected, hit by melee or when the owner dies mid-return; a returning disc gets it back
    /// once the owner's retrieve charge exceeds 0.15.
    /// </summary>
    public bool canBeControlled;

    public GameObject explosionPrefab;

    /// <summary>
    /// Set at throw time from the match setting or forced by TriggerOrbiter; any processed
    /// collision, melee hit, shield or damage trigger turns it off for the rest of the flight.
    /// </summary>
    private bool canHome;

    /// <summary>
    /// Set for discs spawned by MultiDiscBurst: they do not inherit owner velocity, use a fixed
    /// short throw, are skipped by the slow-drop ownership release, vanish instead of turning
    /// public and ignore projectile-layer triggers.
    /// </summary>
    public bool isMiniDisc;

    public Sprite shardSprite;

    /// <summary>
    /// Grenade child enabled only on mini discs from an explosive multi-disc burst; while active, a
    /// dropped disc cannot be picked up. Init hides it on full discs.
    /// </summary>
    public Grenade grenadeInstance;

    /// <summary>
    /// Distance travelled since the last fire cell, added in MoveProjectile whenever FireDisc is
    /// held and reset to 0 each time a cell is placed.
    /// </summary>
    public float fireDistance;

    /// <summary>
    /// Decided each fixed step in FixedUpdate; MoveProjectile lays fire cells only while this is
    /// true.
    /// </summary>
    public bool isBurning;

    /// <summary>
    /// Counterpart of fireDistance for ice cells; it only grows when FireDisc is absent, because
    /// the fire branch is tested first.
    /// </summary>
    public float slimeDistance;

    /// <summary>
    /// True while an ice trail is laid; turning it on starts the slime loop and turning it off
    /// stops and releases it.
    /// </summary>
    public bool isSliming;

    /// <summary>
    /// Played while drilling and turned every frame to face along the velocity.
    /// </summary>
    public ParticleSystem drillingPFX;

    /// <summary>
    /// Backing field for IsGoldenDisc; writing through the property also toggles goldenDiscPFX.
    /// </summary>
    [SerializeField]
    private bool _isGoldenDisc;

    public GameObject goldenDiscPFX;

    public GameObject goldenDiscSpawnPFX;

    /// <summary>
    /// Seconds a dropped golden disc has been outside the level bounds or without floor under its
    /// collider; a frame inside and on floor resets it, and reaching outOfBoundsDuration respawns
    /// the golden disc.
    /// </summary>
    private float outOfBoundsTimer;

    /// <summary>
    /// Countdown started by StartThrow when timeScaler is not 1; while it runs and the owner is
    /// TimeImmune, Update raises timeScaler above 1 to offset slow motion, fading back to 1 as it
    /// reaches 0.
    /// </summary>
    private float timeScalerCooldown;

    /// <summary>
    /// FMOD loops created on first need through AudioManager and reused while isValid reports true;
    /// OnDisable stops any still running.
    /// </summary>
    private EventInstance retrieveSoundInstance;

    private EventInstance telekinesisSoundInstance;

    private EventInstance slimeSoundInstance;

    private EventInstance drillSoundInstance;

    /// <summary>
    /// Typed view of owner; reads null when there is no owner or the owner is not a Player, and
    /// setting null is how the disc becomes unowned.
    /// </summary>
    public Player DiscOwner
    {
        get
        {
            return owner as Player;
        }
        set
        {
            owner = value;
        }
    }

    /// <summary>
    /// Drilling needs DrillDisc plus two gates. In Free or Dropped, disableDrillingInFreeMovement
    /// (set by StartFreeform) blocks it; in any other movement the getter clears that flag, so the
    /// block lasts only until the disc is thrown or returns again. A Dropped disc can keep drilling
    /// but never start. Example: a deflected disc goes Free with drilling disabled and CanDrill
    /// stays false until its next throw.
    /// </summary>
    protected override bool CanDrill
    {
        get
        {
            if (movement == Movement.Free || movement == Movement.Dropped)
            {
                if (disableDrillingInFreeMovement)
                {
                    return false;
                }
            }
            else
            {
                disableDrillingInFreeMovement = false;
            }

            if (movement == Movement.Dropped && !isDrilling)
            {
                return false;
            }

            return discPowerup.HasPowerup(PowerupType.DrillDisc);
        }
    }

    /// <summary>
    /// The setter shows or hides the golden glow object along with the flag, so goldenDiscPFX must
    /// be assigned before Init.
    /// </summary>
    public bool IsGoldenDisc
    {
        get
        {
            return _isGoldenDisc;
        }
        set
        {
            goldenDiscPFX.SetActive(value);
            _isGoldenDisc = value;
        }
    }

    /// <summary>
    /// Clears per-flight state whenever the object is enabled: powerups back to None, returning
    /// allowed, homing off, retrieve and controlled effects hidden and the out-of-bounds timer
    /// zeroed. These run after base.OnEnable, so they override anything it set for these fields.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        discPowerup = PowerupType.None;
        canReturn = true;
        canHome = false;
        explosiveTimer = 1.5f;
        returnStrength = throwSpeed;
        bounciness = 0.8f;
        retrievePFX.gameObject.SetActive(false);
        controlledPFX.gameObject.SetActive(false);
        outOfBoundsTimer = 0;
    }

    /// <summary>
    /// Fades out any looping sound still playing so none outlives the disc. Only the slime loop is
    /// released here; the other handles stay valid and are started again by Update or StartDrilling
    /// on their next use.
    /// </summary>
    protected void OnDisable()
    {
        if (retrieveSoundInstance.isValid())
        {
            retrieveSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        if (telekinesisSoundInstance.isValid())
        {
            telekinesisSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        if (slimeSoundInstance.isValid())
        {
            slimeSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            slimeSoundInstance.release();
        }
        if (drillSoundInstance.isValid())
        {
            drillSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// Arms the disc for one flight: golden flag and colors first, then base.Init, owner
    /// registration, coloring, the throw or drop, and last the spin effect and grenade state.
    /// </summary>
    public void Init(bool isDropped = false, bool isMiniDisc = false, bool isGoldenDisc = false)
    {
        this.isMiniDisc = isMiniDisc;
        IsGoldenDisc = isGoldenDisc;
        targetEnemy = null;
        isSpinning = true;
        canBeControlled = true;
        spinTimer = 0f;
        orbitTimer = 0f;
        isBurning = false;
        isSliming = false;
        fireDistance = 0f;
        // Camera weight: 1.5 for golden discs, 1 for explosives, 0.66 otherwise.
        float discCameraSize = 0.66f;
        if (IsGoldenDisc)
        {
            discCameraSize = 1.50f;
        }
        else if (discPowerup.HasPowerup(PowerupType.ExplosiveDisc))
        {
            discCameraSize = 1f;
        }
        Singleton<Camera3D>.Instance.AddCameraTarget(transform, discCameraSize, 0.25f);
        base.Init(isDropped);
        // Owned discs get a trail and go into the owner's slot: thrownGoldenDisc for golden ones,
        // thrownDiscs otherwise. GetPickedUp, the ownership release in FixedUpdate, StartFreeform
        // and BecomePublic take them out again.
        if (DiscOwner != null)
        {
            AddTrail();
            if (isGoldenDisc)
            {
                DiscOwner.thrownGoldenDisc = this;
            }
            else
            {
                DiscOwner.thrownDiscs.Add(this);
            }
        }
        // Color priority: the golden color, then the owner's disc color when the character is a
        // CharacterPlayer, then the plain character color, and public grey for unowned discs. The
        // spawn burst shows only for a golden disc that arrives dropped.
        if (IsGoldenDisc)
        {
            projectileColor = Singleton<GameManager>.Instance.goldenDiscColor;
            SetDiscColors(projectileColor, false);
            if (isDropped)
            {
                goldenDiscSpawnPFX.SetActive(true);
            }
            else
            {
                goldenDiscSpawnPFX.SetActive(false);
            }
        }
        else if (DiscOwner != null)
        {
            CharacterPlayer characterPlayer = owner.character as CharacterPlayer;

            if (characterPlayer != null)
            {
                projectileColor = characterPlayer.DiscColor;
            }
            else
            {
                projectileColor = owner.character.Color;
            }
            SetDiscColors(projectileColor, false);
            goldenDiscSpawnPFX.SetActive(false);
        }
        else
        {
            SetDiscColors(discColorPublic, false);
            goldenDiscSpawnPFX.SetActive(false);
        }
        TogglePFXDiscSpin(false);
        // Explosive throws cannot return, be picked up or hit their owner; homing follows the
        // match setting; full discs add the owner's velocity to the launch, mini discs do not.
        if (!isDropped)
        {
            if (IsAnExplosive())
            {
                canReturn = false;
                canBePickedUp = false;
                canCollideWithOwner = false;
            }
            if (Singleton<SettingsManager>.Instance.MatchSettings.homingEnabled)
            {
                canHome = true;
            }
            if (!isMiniDisc)
            {
                StartThrow(false, true);
            }
            else
            {
                StartThrow(false, false);
            }
        }
        else
        {
            StartDropped();
        }
        // collisionsThisFrame is emptied so entries left from an earlier use of this object cannot
        // make CollisionEnter2D skip collisions on the new flight. The spin effect ends switched
        // on whichever branch ran, including after StartDropped turned it off.
        CheckForSquishing();
        collisionsThisFrame.Clear();
        TogglePFXDiscSpin(true);
        // Only full discs hide the grenade here; SpawnMiniDisc enables it after Init for explosive
        // bursts.
        if (!isMiniDisc)
        {
            grenadeInstance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Frame-rate work: state changes driven by the owner, animator speed, hazard and retrieve
    /// effects and sounds; forces are applied in FixedUpdate.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        // A returning disc whose owner is dead flies off freely with a -10 speed boost and
        // drilling disabled, and can no longer be taken over.
        if (movement == Movement.Returning && DiscOwner != null && DiscOwner.actorState == Actor.ActorState.Dead)
        {
            StartFreeform(-10f, false, true);
            canBeControlled = false;
        }
        // Telekinesis takes over a throwing or returning disc as soon as an owner with
        // ControlledDisc holds retrieve; aimPower drops to 0 and the colors are reapplied so the
        // spin glow falls to its minimum alpha of 0.1.
        if ((movement == Movement.Throwing || movement == Movement.Returning) && canBeControlled &&
            DiscOwner != null && discPowerup.HasPowerup(PowerupType.ControlledDisc) && DiscOwner.retrieveCharge > 0f)
        {
            movement = Movement.Controlled;
            aimPower = 0f;
            if (IsGoldenDisc)
            {
                SetDiscColors(Singleton<ColorManager>.Instance.goldenDiscColor, false);
            }
            else
            {
                SetDiscColors(projectileColor, false);
            }
        }
        // For a TimeImmune owner, timeScaler starts at 1/Time.timeScale and eases back to 1 as the
        // cooldown runs out. Example: timeScale 0.25 with half of the 1 s cooldown left gives
        // Lerp(1, 4, 0.5) = 2.5. A timeScale of 0 uses 1 to avoid dividing by zero.
        if (DiscOwner != null && DiscOwner.activePowerup.HasPowerup(PowerupType.TimeImmune) && timeScalerCooldown > 0)
        {
            timeScalerCooldown -= Time.deltaTime;
            timeScaler = Mathf.Lerp(1f, Time.timeScale > 0f ? 1f/Time.timeScale : 1f, timeScalerCooldown/timeScalerDuration);
        }
        else
        {
            timeScaler = 1f;
        }
        // Animator spin speed: 1 + aimPower by default, speed ratio plus half aimPower when Free,
        // half the speed ratio when Dropped, 0 when Squished and 1 when Controlled, then
        // multiplied by 1.5 × timeScaler. Example: a fully charged throw at timeScaler 1 gives (1
        // + 1) × 1.5 = 3.
        float spinAnimatorSpeed = 1f + aimPower;
        switch (movement)
        {
            case Movement.Free:
            spinAnimatorSpeed = (velocity.magnitude/speedLimit)+(aimPower*0.5f);
            break;
            case Movement.Dropped:
            spinAnimatorSpeed = (velocity.magnitude/speedLimit)*0.5f;
            TogglePFXDiscSpin(false);
            break;
            case Movement.Squished:
            spinAnimatorSpeed = 0f;
            break;
            case Movement.Controlled:
            spinAnimatorSpeed = 1;
            break;
        }
        spinAnimatorSpeed *= 1.5f * timeScaler;
        discAnimator.SetFloat("SpinSpeed", spinAnimatorSpeed);
        // While in a hazard one floating effect is attached: clouds in the level's cloud color off
        // a cliff, otherwise water in the level's water color when a level is loaded. On leaving,
        // the effect is unparented before recycling so it is not left attached to the disc.
        if (IsDroppedInHazard())
        {
            if (Singleton<LevelManager>.Instance.IsPositionOffCliff(transform.position))
            {
                if (floatingPFX == null)
                {
                    floatingPFX = Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscFloatingOnClouds, transform.position, Singleton<LevelManager>.Instance.level.cloudColor, transform);
                }
            }
            else if (floatingPFX == null)
            {
                if (Singleton<LevelManager>.Instance.level != null)
                {
                    floatingPFX = Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscFloatingOnWater, transform.position, Singleton<LevelManager>.Instance.level.waterColor, transform);
                }
                else
                {
                    floatingPFX = Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscFloatingOnWater, transform.position, transform);
                }
            }
            discAnimator.SetBool("IsFloating", true);
        }
        else
        {
            if (floatingPFX != null)
            {
                floatingPFX.transform.SetParent(null);
                Singleton<ParticleManager>.Instance.StopPFXAndRecycle(floatingPFX);
                floatingPFX = null;
            }

            discAnimator.SetBool("IsFloating", false);
        }
        // Orbit charging: a returning disc within 10 units accumulates scaled time; after
        // orbitDuration it charges once, recoloring the trail, setting aimPower to 1 and
        // refreshing colors. While charged and within 5 units the timer keeps running, and past
        // twice orbitDuration the owner's shield starts if not already up.
        if (movement == Movement.Returning)
        {
            if ((DiscOwner.transform.position - transform.position).magnitude < 10)
            {
                if (orbitTimer < orbitDuration && !orbitIsCharged)
                {
                    orbitTimer += Time.deltaTime * timeScaler;
                }
                if (orbitTimer > orbitDuration && !orbitIsCharged)
                {
                    orbitIsCharged = true;
                    if (discTrail != null)
                    {
                        ParticleSystem.MainModule discTrailSettings = discTrail.main;
                        discTrailSettings.startColor = owner.character.Color - new Color(0f, 0f, 0f, 0.3f);
                    }
                    aimPower = 1f;
                    SetDiscColors((IsGoldenDisc) ? Singleton<GameManager>.Instance.goldenDiscColor : projectileColor);
                }
                if (orbitIsCharged && (DiscOwner.transform.position - transform.position).magnitude < 5)
                {
                    orbitTimer += Time.deltaTime * timeScaler;
                    if (orbitTimer > orbitDuration * 2 && !DiscOwner.IsShielded)
                    {
                        DiscOwner.StartShield(IsGoldenDisc);
                    }
                }
            }
            else
            {
                orbitIsCharged = false;
                orbitTimer = 0f;
            }
        }
        else
        {
            orbitIsCharged = false;
            orbitTimer = 0f;
        }
        if (movement == Movement.Squished)
        {
            // A squished disc stays pinned only while one of the obstacles it overlaps is tagged
            // MovingObstacle; once none is, it falls back to Dropped, uncharged and
            // uncontrollable, and can collide with its owner again.
            int count = Physics2D.OverlapCircleNonAlloc(transform.position, projectileColliderRadius, touchingObstacles, obstacleLayer);
            bool squishObstacleMoving = false;
            for (int i = 0; i < count; i++)
            {
                touchingObstacles[i].Distance(projectileCollider);
                if (touchingObstacles[i].CompareTag("MovingObstacle"))
                {
                    squishObstacleMoving = true;
                    break;
                }
            }
            if (!squishObstacleMoving)
            {
                aimPower = 0f;
                canBeControlled = false;
                movement = Movement.Dropped;
                orbitIsCharged = false;
                TogglePFXDiscSpin(false);
                canCollideWithOwner = true;
            }
        }
        if (movement == Movement.Dropped)
        {
            // A dropped disc carrying an active grenade cannot be picked up.
            if (grenadeInstance.gameObject.activeSelf)
            {
                canBePickedUp = false;
            }
            // Golden respawn: after outOfBoundsDuration outside the bounds or off the floor, the
            // disc is removed and a new golden disc spawned. The effect depends on what lies under
            // its center: a cloud puff (pushed 8 along z) off a cliff, a splash where there is no
            // floor otherwise, debris where floor is present.
            if (IsGoldenDisc)
            {
                if (!Singleton<LevelManager>.Instance.IsInBounds(transform.position))
                {
                    outOfBoundsTimer += Time.deltaTime;
                }
                else if (!Physics2D.OverlapCircle(transform.position, projectileColliderRadius, Singleton<LevelManager>.Instance.floorLayers))
                {
                    outOfBoundsTimer += Time.deltaTime;
                }
                else
                {
                    outOfBoundsTimer = 0f;
                }
                if (outOfBoundsTimer >= outOfBoundsDuration)
                {
                    GetPickedUp();
                    Singleton<GameManager>.Instance.SpawnGoldenDisc(0.4f);
                    if (Physics2D.OverlapPoint(transform.position, Singleton<LevelManager>.Instance.floorLayers) == null)
                    {
                        if (Singleton<LevelManager>.Instance.IsPositionOffCliff(transform.position))
                        {
                            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.CloudPuff, transform.position + new Vector3(0, 0, 8), Singleton<LevelManager>.Instance.level.cloudColor, null);
                        }
                        else
                        {
                            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Splash, transform.position, null);
                        }
                    }
                    else
                    {
                        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Debris, transform.position, Singleton<GameManager>.Instance.goldenDiscColor, null, transform.rotation);
                    }
                    outOfBoundsTimer = 0f;
                }
            }
        }
        // Retrieve feedback runs while the owner holds a positive charge and the disc is not
        // squished. Loop pitch keeps players and discs apart: playerID × 1.5 + thrownDiscs.Count ×
        // 0.25, plus 6 for mini discs; player 2 with one thrown full disc gives 3.25.
        if (movement != Movement.Squished && DiscOwner != null && DiscOwner.retrieveCharge > 0f)
        {
            if (!retrievePFX.gameObject.activeSelf)
            {
                if (!retrieveSoundInstance.isValid())
                {
                    retrieveSoundInstance = Singleton<AudioManager>.Instance.CreateLoop("event:/combat/retrieve", this.transform);
                    Singleton<AudioManager>.Instance.SetEventInstanceParameter(retrieveSoundInstance, "pitch", DiscOwner.playerID * 1.5f + DiscOwner.thrownDiscs.Count * 0.25f + (isMiniDisc ? 6 : 0));
                }
                if (retrieveSoundInstance.isValid())
                {
                    retrieveSoundInstance.start();
                }
                retrievePFX.gameObject.SetActive(true);
            }
            // With telekinesis available the controlled effect and its loop run too, charge and
            // normalized speed drive the sound parameters and the retrieve effect uses the larger
            // controlled size; otherwise only the retrieve loop's charge parameter is set and the
            // default size is used.
            if (discPowerup.HasPowerup(PowerupType.ControlledDisc) && canBeControlled)
            {
                if (!controlledPFX.gameObject.activeSelf)
                {
                    controlledPFX.gameObject.SetActive(true);
                    if (!telekinesisSoundInstance.isValid())
                    {
                        telekinesisSoundInstance = Singleton<AudioManager>.Instance.CreateLoop("event:/combat/telekinesis", this.transform);
                        Singleton<AudioManager>.Instance.SetEventInstanceParameter(telekinesisSoundInstance, "pitch", DiscOwner.playerID * 1.5f + DiscOwner.thrownDiscs.Count * 0.25f + (isMiniDisc ? 6 : 0));
                    }
                    telekinesisSoundInstance.start();
                }
                if (telekinesisSoundInstance.isValid())
                {
                    Singleton<AudioManager>.Instance.SetEventInstanceParameter(retrieveSoundInstance, "retrieveCharge", DiscOwner.retrieveCharge);
                    Singleton<AudioManager>.Instance.SetEventInstanceParameter(telekinesisSoundInstance, "velocity", Mathf.Max(0f, (velocity.magnitude/speedLimit)));
                }
                ParticleSystem.MainModule retrievePFXSettings = retrievePFX.main;
                retrievePFXSettings.startSize = retrievePFXControlledSize;
            }
            else
            {
                controlledPFX.gameObject.SetActive(false);
                if (retrieveSoundInstance.isValid())
                {
                    Singleton<AudioManager>.Instance.SetEventInstanceParameter(retrieveSoundInstance, "retrieveCharge", DiscOwner.retrieveCharge);
                }
                ParticleSystem.MainModule retrievePFXSettings = retrievePFX.main;
                retrievePFXSettings.startSize = retrievePFXDefaultSize;
            }
        }
        else
        {
            // Releasing retrieve hides both effects and fades both loops out; their handles stay
            // valid and are started again on the next retrieve.
            retrievePFX.gameObject.SetActive(false);
            controlledPFX.gameObject.SetActive(false);
            if (retrieveSoundInstance.isValid())
            {
                retrieveSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            if (telekinesisSoundInstance.isValid())
            {
                telekinesisSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        // The 0.01 threshold keeps a near-zero velocity from being normalized for the drill
        // effect's facing.
        if (isDrilling && velocity.magnitude > 0.01f)
        {
            drillingPFX.transform.rotation = Quaternion.LookRotation(velocity.normalized) * Quaternion.Euler(0, 0, 0);
        }
    }

    /// <summary>
    /// Adds this step's forces to velocity by state, then spin, retrieve pull and the fire and
    /// slime flags, before base.FixedUpdate. Nothing runs, not even the base update, unless the
    /// game state is Playing.
    /// </summary>
    protected override void FixedUpdate()
    {
        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
        {
            return;
        }

        // Set only when a controlled disc is at the tether edge and not heading back inward; every
        // other step hides the boundary effect.
        bool showControlledPFX = false;

        switch (movement)
        {
            case Movement.Throwing:
                ApplyHoming();
                break;

            case Movement.Returning:
                // Return force toward the owner, eased in by CalculateReturn. Once the owner's
                // charge exceeds 0.15 and no recent deflection blocks it, a disc that lost control
                // can be taken over again.
                velocity += VectorExt.AddForce(CalculateReturn(), ForceMode2D.Force, mass) * timeScaler;
                if (!canBeControlled && !wasJustDeflected)
                {
                    if (DiscOwner.retrieveCharge > 0.15f)
                    {
                        canBeControlled = true;
                    }
                }
                break;

            case Movement.Free:
                velocity += VectorExt.AddForce(CalculateFreeform(), ForceMode2D.Force, mass) * timeScaler;
                // Free flight ends when speed drops below 10 × timeScaler unless drilling, and the
                // disc becomes a Dropped collectable. The camera keeps it at 0.75 influence while
                // it is in range and more than one opponent stands, and drops it when it is far
                // outside the arena.
                if (velocity.magnitude < 10 * timeScaler && !isDrilling)
                {
                    if (!IsWayOutOfBounds() && Singleton<GameManager>.Instance.OpponentsLeftStandingNow(true) > 1)
                    {
                        Singleton<Camera3D>.Instance.SetCameraTargetInfluence(transform, 0.75f, 2f);
                    }
                    else if (IsWayOutOfBounds())
                    {
                        Singleton<Camera3D>.Instance.RemoveCameraTarget(transform, 1.5f);
                    }
                    aimPower = 0f;
                    movement = Movement.Dropped;
                    canBeControlled = false;
                    canCollideWithOwner = true;
                    TogglePFXDiscSpin(false);
                    gameObject.layer = LayerMask.NameToLayer("Collectables");
                    // An unowned non-golden disc turns public grey with a spawn burst; an owned
                    // disc whose owner holds no discs may prompt the telekinesis hint.
                    if (DiscOwner == null && !IsGoldenDisc)
                    {
                        SetDiscColors(discColorPublic, false);
                        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, transform.position, discColorPublicPFX, transform);
                    }
                    else if (DiscOwner != null && DiscOwner.HasDiscs == 0)
                    {
                        DiscOwner.playerInput.ConsiderShowingTelekinesisHint(this);
                    }
                    // A drill disc that comes to rest overlapping an obstacle starts drilling,
                    // unless drilling was disabled for this free flight.
                    if (!isDrilling && !disableDrillingInFreeMovement && discPowerup.HasPowerup(PowerupType.DrillDisc) && Physics2D.OverlapCircle(transform.position, projectileColliderRadius, obstacleLayer) != null)
                    {
                        StartDrilling();
                        isDrilling = true;
                    }
                }
                break;

            case Movement.Dropped:
                // Ownership release: an owned full disc slower than 8 that started dropped, or is
                // golden, leaves its owner's slot and becomes unowned, turning public grey unless
                // explosive or golden. Clearing projectileStartedDropped makes this happen once.
                if (DiscOwner != null && velocity.magnitude < 8 && !isMiniDisc)
                {
                    if (projectileStartedDropped || IsGoldenDisc)
                    {
                        if (IsGoldenDisc)
                        {
                            DiscOwner.thrownGoldenDisc = null;
                        }
                        else
                        {
                            DiscOwner.thrownDiscs.Remove(this);
                        }
                        DiscOwner = null;
                        if (!IsAnExplosive() && !IsGoldenDisc)
                        {
                            SetDiscColors(discColorPublic, false);
                        }
                        projectileStartedDropped = false;
                    }
                }
                if (DiscOwner != null)
                {
                    // Pulling back a dropped disc: when velocityStored, which StartThrow sets to
                    // the launch velocity, exceeds 22.5 and the owner's charge exceeds 0.1, it
                    // rejoins the Projectile layer as Returning.
                    if (velocityStored.magnitude > 22.5f && DiscOwner.retrieveCharge > 0.1f)
                    {
                        gameObject.layer = LayerMask.NameToLayer("Projectile");
                        movement = Movement.Returning;
                        TogglePFXDiscSpin(true);
                        SetDiscColors(projectileColor, false);
                        if (isMiniDisc && !discPowerup.HasPowerup(PowerupType.ExplosiveDisc))
                        {
                            SetDiscColors(projectileColor, false);
                        }
                    }
                }
                // A disc riding a MovingFloor is detached, keeping its world position, once it
                // leaves the initial bounds, and its interpolation history is reparented from the
                // old parent; isFloatingOutOfBounds marks that state until it is back inside.
                if (transform.parent != null && transform.parent.CompareTag("MovingFloor") && !Singleton<LevelManager>.Instance.IsInInitialBounds(transform.position))
                {
                    Transform oldParent = transform.parent;
                    transform.SetParent(null, true);
                    interpolatedTransform.ReparentPreviousTransforms(oldParent);
                    isFloatingOutOfBounds = true;
                }
                else if (isFloatingOutOfBounds && Singleton<LevelManager>.Instance.IsInInitialBounds(transform.position))
                {
                    isFloatingOutOfBounds = false;
                }
                // On levels with destroyDiscsOOB a dropped disc outside bounds is removed through
                // Explode, giving the owner a new disc after 3 s.
                if (Singleton<LevelManager>.Instance.level.destroyDiscsOOB && !Singleton<LevelManager>.Instance.IsInBounds(transform.position))
                {
                    Explode(respawnTime: 3);
                }
                break;

            case Movement.Controlled:
                // Input force first, then a soft tether at controlledRadius around the owner: past
                // it, the outward part of velocity is removed in proportion to the overshoot,
                // fully at controlledRadiusPadding beyond. Example: at 32 units moving outward at
                // 20, half is removed, leaving 10.
                velocity += VectorExt.AddForce(CalculateControlled(), ForceMode2D.Force, mass) * timeScaler;
                Vector2 offsetVector = transform.position - DiscOwner.transform.position;
                if (offsetVector.magnitude >= controlledRadius)
                {
                    velocity -= offsetVector.normalized * Mathf.Max(0f, Vector2.Dot(velocity, offsetVector.normalized) * Mathf.Clamp01((offsetVector.magnitude - controlledRadius)/controlledRadiusPadding));
                    // The boundary effect shows unless the disc is clearly heading back (dot not
                    // above -0.25), rotated by the offset angle minus 90° so its up axis points
                    // away from the owner.
                    if (Vector2.Dot(offsetVector.normalized, velocity.normalized) > -0.25f)
                    {
                        showControlledPFX = true;
                        float controlledBoundaryAngle = Mathf.Atan2(offsetVector.y, offsetVector.x) * Mathf.Rad2Deg - 90f;
                        controlledBoundaryPFX.transform.rotation = Quaternion.AngleAxis(controlledBoundaryAngle, Vector3.forward);
                    }
                }
                // Adds to the owner's record of time spent controlling a disc.
                DiscOwner.metadata.TimeControllingDisc += Time.deltaTime;
                break;
        }
        controlledBoundaryPFX.gameObject.SetActive(showControlledPFX);

        // Disc is spinning
        if (isSpinning)
        {
            ApplySpin();
        }

        // Retrieve pull applies in every state except Squished and Controlled, and not during a
        // recent deflection.
        if (movement != Movement.Squished && DiscOwner != null && DiscOwner.retrieveCharge > 0f && movement != Movement.Controlled && !wasJustDeflected)
        {
            velocity += VectorExt.AddForce(CalculateRetrieve(), ForceMode2D.Force, mass) * timeScaler;
        }

        // Fire trail needs FireDisc without ExplosiveDisc, and with MultiDisc only minis burn.
        // flightDistance is twice minDistanceFromOwner shifted by the owner's motion: dot of the
        // owner's heading with the direction to the disc × speed ratio × 10. Example: with
        // minDistanceFromOwner 2 and the owner at full speed toward the disc, it is 4 + 10 = 14;
        // running away gives -6, so any distance counts.
        if (DiscOwner != null && discPowerup.HasPowerup(PowerupType.FireDisc) && !discPowerup.HasPowerup(PowerupType.ExplosiveDisc))
        {
            if (!discPowerup.HasPowerup(PowerupType.MultiDisc) || isMiniDisc)
            {
                float flightDistance = minDistanceFromOwner * 2f + Vector2.Dot(DiscOwner.velocity.normalized, (transform.position - DiscOwner.transform.position).normalized) * (DiscOwner.velocity.magnitude / DiscOwner.speedLimit) * 10f;
                bool startedBurning = false;
                // Burning starts only outside dark levels, in a flight state or orbit-charged, not
                // drilling, beyond flightDistance and faster than 9. It stops only when dropped or
                // back within flightDistance, so a far disc that slows below 9 in flight keeps
                // burning.
                if (!Singleton<LevelManager>.Instance.level.isDarkLevel)
                {
                    if ((movement == Movement.Throwing || movement == Movement.Returning || movement == Movement.Controlled || orbitIsCharged) && !isDrilling)
                    {
                        if ((transform.position - DiscOwner.transform.position).magnitude > flightDistance && velocity.magnitude > 9)
                        {
                            isBurning = true;
                            startedBurning = true;
                        }
                    }
                }

                if (!startedBurning && (movement == Movement.Dropped || (transform.position - DiscOwner.transform.position).magnitude <= flightDistance))
                {
                    isBurning = false;
                }
            }
        }

        // The slime trail uses the same distance rule without the dark-level and drilling checks;
        // the loop is created only when sliming starts and stopped and released when it ends.
        if (DiscOwner != null && discPowerup.HasPowerup(PowerupType.SlimeDisc))
        {
            if (!discPowerup.HasPowerup(PowerupType.MultiDisc) || isMiniDisc)
            {
                float flightDistance = minDistanceFromOwner*2f + Vector2.Dot(DiscOwner.velocity.normalized, (transform.position - DiscOwner.transform.position).normalized)*(DiscOwner.velocity.magnitude/DiscOwner.speedLimit)*10;
                bool startedSliming = false;
                if (movement == Movement.Throwing || movement == Movement.Returning || movement == Movement.Controlled || orbitIsCharged)
                {
                    if ((transform.position - DiscOwner.transform.position).magnitude > flightDistance && velocity.magnitude > 9)
                    {
                        if (!isSliming)
                        {
                            slimeSoundInstance = Singleton<AudioManager>.Instance.CreateLoop("event:/environment/icecell_loop", this.transform);
                            slimeSoundInstance.start();
                        }
                        isSliming = true;
                        startedSliming = true;
                    }
                }

                if (!startedSliming && (movement == Movement.Dropped || (transform.position - DiscOwner.transform.position).magnitude <= flightDistance))
                {
                    if (slimeSoundInstance.isValid())
                    {
                        slimeSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                        slimeSoundInstance.release();
                    }
                    isSliming = false;
                }
            }
        }

        // The base update runs after the velocity changes above.
        base.FixedUpdate();
    }

    /// <summary>
    /// Drilling holds while CanDrill is true and the collider overlaps an obstacle; StartDrilling
    /// and StopDrilling run only on a change. A drilling disc in Free or Dropped is kept at
    /// minDrillSpeed or more, taking throwDirection when velocity is near zero, so it does not come
    /// to rest inside the obstacle.
    /// </summary>
    protected override void MoveProjectile()
    {
        if (CanDrill && Physics2D.OverlapCircle(transform.position, projectileColliderRadius, obstacleLayer) != null)
        {
            if (!isDrilling)
            {
                StartDrilling();
            }
            isDrilling = true;
        }
        else
        {
            if (isDrilling)
            {
                StopDrilling();
            }
            isDrilling = false;
        }


        if (isDrilling)
        {
            if (movement == Movement.Free || movement == Movement.Dropped)
            {
                if (velocity.magnitude < minDrillSpeed)
                {
                    Vector2 preemptiveMovementDirection = velocity.sqrMagnitude > 0.0001f ? velocity.normalized : throwDirection.normalized;
                    velocity = preemptiveMovementDirection * minDrillSpeed;
                }
            }
        }

        base.MoveProjectile();

        // After the base move, the distance covered this step goes to fireDistance, or to
        // slimeDistance when FireDisc is absent.
        if (discPowerup.HasPowerup(PowerupType.FireDisc))
        {
            fireDistance += (moveAmount * Time.fixedDeltaTime).magnitude;
        }
        else if (discPowerup.HasPowerup(PowerupType.SlimeDisc))
        {
            slimeDistance += (moveAmount * Time.fixedDeltaTime).magnitude;
        }

        // Every 0.4 units of burning travel a fire cell is registered at the disc and the counter
        // resets. If one step covered more than twice the spacing, extra cells are placed
        // backwards along the move every 0.4 units until the step length is passed: a 1.0 step
        // adds cells 0.4, 0.8 and 1.2 behind. Drilling discs lay none.
        if (isBurning && fireDistance > distanceBetweenFireCells && !isDrilling)
        {
            Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Fire, transform.position, 1.25f, owner, true);
            fireDistance = 0;
            float traversedDistance = (moveAmount * Time.fixedDeltaTime).magnitude;
            if (traversedDistance > distanceBetweenFireCells * 2f)
            {
                float negativeTraversal = 0f;
                while (negativeTraversal < traversedDistance)
                {
                    negativeTraversal += distanceBetweenFireCells;
                    Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Fire, ((Vector2)transform.position) - moveAmount.normalized * negativeTraversal, 1.25f, owner, true);
                }
            }
        }

        // Ice cells use the same spacing and backfill with a size argument of 4; the slime loop's
        // velocity parameter follows speed as a fraction of speedLimit, floored at 0.
        if (isSliming)
        {
            if (slimeSoundInstance.isValid())
            {
                slimeSoundInstance.setParameterByName("velocity", Mathf.Max(0f, (velocity.magnitude/speedLimit)));
            }
            if (slimeDistance > distanceBetweenSlimeCells && !isDrilling)
            {
                Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Ice, transform.position, 4f, owner, true);
                slimeDistance = 0;
                float traversedDistance = (moveAmount * Time.fixedDeltaTime).magnitude;
                if (traversedDistance > distanceBetweenSlimeCells * 2f)
                {
                    float negativeTraversal = 0f;
                    while (negativeTraversal < traversedDistance)
                    {
                        negativeTraversal += distanceBetweenSlimeCells;
                        Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Ice, ((Vector2)transform.position) - moveAmount.normalized * negativeTraversal, 4f, owner, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A golden disc shatters and respawns instead of being pinned. Others become Squished
    /// collectables with zero velocity and a stopped spin animation, and Update releases them to
    /// Dropped once no moving obstacle holds them.
    /// </summary>
    protected override void GetSquished()
    {
        if (IsGoldenDisc)
        {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Debris, transform.position, Singleton<GameManager>.Instance.goldenDiscColor, null, transform.rotation);
            GetPickedUp();
            Singleton<GameManager>.Instance.SpawnGoldenDisc(0.4f);
            return;
        }
        gameObject.layer = LayerMask.NameToLayer("Collectables");
        movement = Movement.Squished;
        velocity = Vector2.zero;
        discAnimator.SetFloat("SpinSpeed", 0f);
    }

    /// <summary>
    /// Plays the drill effect, starts the drill loop (created once, with aimPower as its velocity
    /// parameter) and plays the impact sound.
    /// </summary>
    private void StartDrilling()
    {
        drillingPFX.Play();
        if (!drillSoundInstance.isValid())
        {
            drillSoundInstance = Singleton<AudioManager>.Instance.CreateLoop("event:/combat/drill", this.transform);
            Singleton<AudioManager>.Instance.SetEventInstanceParameter(drillSoundInstance, "velocity", aimPower);
        }
        drillSoundInstance.start();
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/drill_impact", transform.position);
    }

    /// <summary>
    /// Ends drilling with a ricochet burst in the disc color facing along the velocity, emission
    /// set by speed capped at 80, then stops the drill loop and plays the impact sound.
    /// </summary>
    private void StopDrilling()
    {
        drillingPFX.Stop();
        Singleton<GameManager>.Instance.newVFXRico = Singleton<GameManager>.Instance.VFXRico.Spawn(transform.position, Quaternion.LookRotation(Vector3.forward, velocity.normalized));
        Singleton<GameManager>.Instance.newVFXRico.Emit(projectileColor, Mathf.Clamp(velocity.magnitude, 0f, 80f));
        if (drillSoundInstance.isValid())
        {
            Singleton<AudioManager>.Instance.StopLooping(drillSoundInstance, true);
        }
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/drill_impact", transform.position);
    }

    /// <summary>
    /// Raises trigger-enter callbacks by hand for trigger colliders the disc already overlaps, on
    /// the other object's CollisionBehaviour and on this disc. The dropped layer mask applies to
    /// dropped discs or ones that started dropped, and colliders whose parent is the owning Player
    /// are skipped. StartThrow calls this when a throw starts with timeScaler not 1.
    /// </summary>
    private void CheckForCollisionsAtCurrentLocation()
    {
        LayerMask piercedLayerMask;
        if (movement == Movement.Dropped || projectileStartedDropped)
        {
            piercedLayerMask = collisionLayersDropped;
        }
        else
        {
            piercedLayerMask = collisionLayers;
        }
        int numPiercedObstacles = Physics2D.OverlapCircleNonAlloc(transform.position, projectileColliderRadius, touchingObstacles, piercedLayerMask);
        if (numPiercedObstacles > 0)
        {
            for (int i = 0; i < numPiercedObstacles; i++)
            {
                if (touchingObstacles[i].isTrigger && touchingObstacles[i] != projectileCollider)
                {
                    CollisionBehaviour collisionBehaviour = touchingObstacles[i].GetComponent<CollisionBehaviour>();
                    if (collisionBehaviour != null)
                    {
                        if (DiscOwner != null && collisionBehaviour.transform.parent != null && collisionBehaviour.transform.parent.GetComponent<Player>() == DiscOwner)
                        {
                            continue;
                        }
                        if (canCollideWithOwner || !touchingObstacles[i].CompareTag("MeleeCollider") || (DiscOwner == null || collisionBehaviour.transform.parent.GetComponent<Player>() != DiscOwner))
                        {
                            collisionBehaviour.OnTriggerEnter2D(projectileCollider);
                            OnTriggerEnter2D(touchingObstacles[i]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the disc is farther from the boundary's center than the length of its extents,
    /// outside the circle through the box corners. Example: a 60 × 40 boundary has extents (30,
    /// 20), so the cutoff is about 36.1 units.
    /// </summary>
    public bool IsWayOutOfBounds()
    {
        if ((transform.position - Singleton<LevelManager>.Instance.levelBoundary.bounds.center).magnitude > Singleton<LevelManager>.Instance.levelBoundary.bounds.extents.magnitude)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Launches along throwDirection with throwSpeed × (1 + aimPower). Homing radius starts at 7,
    /// or 11 when the owner's controllers include a keyboard. Without reset, aimPower raises
    /// speedLimit by half its share, trims throwDuration by 0.15 × aimPower and grows the radius: a
    /// full charge on keyboard gives radius 22, duration 0.3 and speedLimit × 1.5.
    /// </summary>
    public override void StartThrow(bool reset = false, bool inheritOwnerVelocity = false)
    {
        movement = Movement.Throwing;
        throwTimer = 0f;
        orbitTimer = 0f;
        orbitIsCharged = false;
        throwStrength = throwSpeed * (1f + aimPower);
        homingRadius = 7;
        if (DiscOwner != null && DiscOwner.playerInput.rewiredController != null && DiscOwner.playerInput.rewiredController.rewiredPlayer.controllers.hasKeyboard)
        {
            homingRadius = 11;
        }
        throwDuration = 0.45f;
        controlledFactor = 0f;
        if (!reset)
        {
            speedLimit += speedLimit * aimPower * 0.5f;
            throwDuration -= aimPower * 0.15f;
            homingRadius += homingRadius * aimPower;
        }
        // Mini discs use a fixed 0.3378 s throw, a fifth of that (about 0.068 s) when explosive,
        // whatever aimPower was.
        if (isMiniDisc)
        {
            throwDuration = 0.3378f;
            if (discPowerup.HasPowerup(PowerupType.ExplosiveDisc))
            {
                throwDuration *= 0.2f;
            }
        }
        spinDuration = throwDuration * 2f;
        spinFactor = Easing.EaseIn(Mathf.Abs(spinAngle)/90f);
        // The launch replaces any previous velocity; velocityStored keeps it before the owner's
        // velocity is added.
        velocity = VectorExt.AddForce(throwDirection*throwStrength, ForceMode2D.Force, mass) * 9 * timeScaler;
        velocityStored = velocity;
        if (inheritOwnerVelocity)
        {
            velocity += owner.velocity;
        }
        if (DiscOwner != null && discPowerup.HasPowerup(PowerupType.ControlledDisc))
        {
            DiscOwner.playerInput.ConsiderShowingControlledDiscHint(this);
        }

        // A throw started with timeScaler not 1 begins the TimeImmune cooldown and processes
        // triggers the disc already overlaps.
        if (timeScaler != 1f)
        {
            timeScalerCooldown = timeScalerDuration;
            CheckForCollisionsAtCurrentLocation();
        }
    }

    /// <summary>
    /// After the throw phase a lone explosive disc flies free, a multi disc bursts into minis, a
    /// returnable disc heads back, and anything else flies free with a tenth of its speed as
    /// freeStrength. The first two return before throwTimer and throwStrength are set.
    /// </summary>
    protected override void EndThrow()
    {
        if (discPowerup.HasPowerup(PowerupType.ExplosiveDisc) && !discPowerup.HasPowerup(PowerupType.MultiDisc))
        {
            StartFreeform();
            return;
        }
        else if (discPowerup.HasPowerup(PowerupType.MultiDisc))
        {
            MultiDiscBurst();
            return;
        }
        else if (canReturn)
        {
            StartReturn();
        }
        else
        {
            freeDirection = velocity.normalized;
            freeStrength = velocity.magnitude * 0.1f;
            StartFreeform();
        }
        throwTimer = throwDuration;
        throwStrength = 0f;
    }

    /// <summary>
    /// Each throwing step picks the nearest opponent among up to 16 colliders within homingRadius
    /// that is alive, not dashing, not the owner and inside a forward cone (dot above 0.75, about
    /// 41°). With clear line of sight, a force of throwSpeed × (1.25 + 3 × aimPower) bends velocity
    /// toward it and the result is clamped to the previous speed, so homing turns the disc without
    /// speeding it up.
    /// </summary>
    private void ApplyHoming()
    {
        if (canHome)
        {
            targetEnemy = null;
            int numTargets = Physics2D.OverlapCircleNonAlloc(transform.position, homingRadius, possibleTargets, playerLayer);
            Actor possibleTarget;
            float minDistance = homingRadius;
            for (int i = 0; i < numTargets; i++)
            {
                possibleTarget = possibleTargets[i].GetComponent<Actor>();
                if (possibleTarget != DiscOwner && possibleTarget.actorState != Actor.ActorState.Dead && !possibleTarget.IsDashing)
                {
                    if (Vector2.Dot((possibleTargets[i].transform.position - transform.position).normalized, velocity.normalized) > 0.75f)
                    {
                        if (Singleton<GameManager>.Instance.AreOpponents(possibleTarget, this))
                        {
                            if ((possibleTargets[i].transform.position - transform.position).magnitude < minDistance)
                            {
                                minDistance = (possibleTargets[i].transform.position - transform.position).magnitude;
                                targetEnemy = possibleTargets[i].gameObject;
                            }
                        }
                    }
                }
            }
            if (targetEnemy != null)
            {
                Vector2 homingTargetPositionOffset = (targetEnemy.transform.position - transform.position);
                // The offset is not normalized here, so this compares a distance along the throw
                // direction rather than an angle.
                float targetEnemyOffsetDOT = Vector2.Dot(homingTargetPositionOffset, throwDirection);
                if (homingTargetPositionOffset.magnitude <= homingRadius)
                {
                    if (targetEnemyOffsetDOT < 0.75f)
                    {
                        // The rescale keeps the offset's direction and shortens it to between 75%
                        // and 95% of its length depending on aimPower, which shortens the
                        // line-of-sight ray below.
                        homingTargetPositionOffset = homingTargetPositionOffset.magnitude * (homingTargetPositionOffset.normalized * (0.75f + Mathf.Clamp(aimPower*0.8f, 0f, 1f) * 0.25f));
                    }
                    if (!Physics2D.Raycast(transform.position, homingTargetPositionOffset.normalized, homingTargetPositionOffset.magnitude, obstacleLayer))
                    {
                        float velocityMagnitude = velocity.magnitude;
                        velocity += VectorExt.AddForce(homingTargetPositionOffset.normalized * (throwSpeed * 1.25f + throwSpeed * aimPower * 3f), ForceMode2D.Force, mass) * timeScaler;
                        velocity = Vector2.ClampMagnitude(velocity, velocityMagnitude);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bends the path by throwSpeed × |spinAngle|/90, so spinAngle 45 pushes at half throwSpeed.
    /// Until 1.2 × throwDuration the push is perpendicular to throwDirection (rotated -90° times
    /// the sign of spinAngle) and eased in with CubicOut; after that it is perpendicular to
    /// returnDirection, rotated the other way, at full strength. Velocity is clamped to its prior
    /// speed, so spin only curves the path.
    /// </summary>
    private void ApplySpin()
    {
        spinTimer += Time.fixedDeltaTime * timeScaler;
        float spinReturnTime = throwDuration * 1.2f;
        float tangentialStrength = throwSpeed * (Mathf.Abs(spinAngle)/90f);
        float maxMagnitude = velocity.magnitude;
        Vector2 spinStrength = Quaternion.AngleAxis(Mathf.Sign(spinAngle) * -90f, Vector3.forward) * (Vector3)throwDirection.normalized * tangentialStrength;
        if (spinTimer > spinReturnTime)
        {
            spinStrength = Quaternion.AngleAxis(Mathf.Sign(spinAngle) * 90f, Vector3.forward) * (Vector3)returnDirection.normalized * tangentialStrength;
        }
        if (spinTimer < spinReturnTime)
        {
            velocity += VectorExt.AddForce(spinStrength*Easing.CubicOut(spinTimer/spinReturnTime), ForceMode2D.Force, mass) * timeScaler;
        }
        else if (spinTimer < spinDuration)
        {
            velocity += VectorExt.AddForce(spinStrength, ForceMode2D.Force, mass) * timeScaler;
        }
        else
        {
            velocity += VectorExt.AddForce(spinStrength, ForceMode2D.Force, mass) * timeScaler;
        }

        velocity = Vector2.ClampMagnitude(velocity, maxMagnitude);
    }

    private void StartReturn()
    {
        canCollideWithOwner = true;
        movement = Movement.Returning;
        returnTimer = 0f;
    }

    /// <summary>
    /// The heading blends toward the owner with t = fixedDeltaTime × 60, which is 1 at a 60 Hz
    /// physics step, so the force then aims straight at the owner. Its size eases from 0 to
    /// returnStrength over throwDuration and is throwSpeed afterwards.
    /// </summary>
    private Vector2 CalculateReturn()
    {
        returnDirection = (DiscOwner.transform.position - transform.position).normalized;
        returnDirection = Vector2.Lerp(velocity.normalized, returnDirection, Time.fixedDeltaTime * 60);
        float returnSpeed;
        if (returnTimer < throwDuration)
        {
            returnSpeed = Mathf.Lerp(0f, returnStrength, Easing.EaseIn(returnTimer/throwDuration));
            returnTimer += Time.fixedDeltaTime * timeScaler;
        }
        else
        {
            returnTimer = throwDuration;
            returnSpeed = throwSpeed;
        }
        return returnDirection * returnSpeed;
    }

    /// <summary>
    /// The owner's eased charge minus 0.2, clamped to 0–1, so eased values of 0.2 or less give no
    /// pull. With fastStart the charge is tripled before easing and nothing is subtracted.
    /// </summary>
    private Vector2 CalculateRetrieve(bool fastStart = false)
    {
        returnDirection = (DiscOwner.transform.position - transform.position).normalized;
        returnDirection = Vector2.Lerp(velocity.normalized, returnDirection, Time.fixedDeltaTime * 60);

        float retrieveCharge = Mathf.Clamp01(Easing.QuartOut(DiscOwner.retrieveCharge) - 0.2f);
        if (fastStart)
        {
            retrieveCharge = Mathf.Clamp01(Easing.QuartOut(DiscOwner.retrieveCharge * 3f));
        }


        return returnDirection * returnStrength * retrieveCharge;
    }

    /// <summary>
    /// Leaving telekinesis when the owner is dead or releases retrieve: a disc moving faster than 1
    /// resumes Throwing along its velocity with throwTimer from speed and charge; at zero charge
    /// that term is 0, so throwTimer is EaseOut(1) × throwDuration. A near-stopped disc resumes
    /// Throwing if throw time remains, else returns or goes free. No force is added this step.
    /// </summary>
    private Vector2 CalculateControlled()
    {
        if (DiscOwner.actorState == Actor.ActorState.Dead || DiscOwner.retrieveCharge == 0f)
        {
            if (velocity.magnitude > 1f)
            {
                movement = Movement.Throwing;
                throwTimer = Easing.EaseOut(1f - Mathf.Clamp01(velocity.magnitude/speedLimit * DiscOwner.retrieveCharge * 4f)) * throwDuration;
                throwDirection = velocity.normalized;
            }
            else if (throwTimer < throwDuration)
            {
                movement = Movement.Throwing;
            }
            else if (canReturn)
            {
                StartReturn();
            }
            else
            {
                freeDirection = velocity.normalized;
                freeStrength = velocity.magnitude * 0.1f;
                StartFreeform();
            }
            controlledFactor = 0f;
            return Vector2.zero;
        }
        // Otherwise control ramps in, spin stops for the rest of the flight, and the force is move
        // input × controlledSpeed × controlledFactor.
        if (controlledFactor < 1f)
        {
            controlledFactor += Time.fixedDeltaTime * timeScaler * 4f;
        }
        else
        {
            controlledFactor = 1f;
        }
        controlledDirection = DiscOwner.playerInput.inputMove;
        isSpinning = false;
        return controlledDirection * controlledSpeed * controlledFactor;
    }

    /// <summary>
    /// Relaunches the disc along its current heading as a fully charged homing throw with no curve
    /// and speedLimit 60. StartThrow runs with reset, so the aimPower bonuses to speedLimit,
    /// duration and radius are not added on top; a ricochet burst and a brief slow-motion effect
    /// follow.
    /// </summary>
    public void TriggerOrbiter()
    {
        canHome = true;
        orbitIsCharged = false;
        spinAngle = 0f;
        throwDirection = velocity.normalized;
        aimPower = 1f;
        speedLimit = 60;
        velocity *= 2f;
        StartThrow(true);
        Singleton<GameManager>.Instance.newVFXRico = Singleton<GameManager>.Instance.VFXRico.Spawn(transform.position, Quaternion.identity);
        Singleton<GameManager>.Instance.newVFXRico.Emit(projectileColor, Mathf.Clamp(velocity.magnitude, 0f, 90f));
        Singleton<TimeKeeper>.Instance.SlowMoEffect(0.1f, 0.1f, 0.2f, false);
    }

    /// <summary>
    /// After the base drop the disc is uncontrollable, uncharged and uncurved, its spin effect is
    /// off, and the camera keeps it at 0.75 influence.
    /// </summary>
    protected override void StartDropped()
    {
        base.StartDropped();
        canBeControlled = false;
        aimPower = 0;
        spinAngle = 0f;
        TogglePFXDiscSpin(false);
        Singleton<Camera3D>.Instance.SetCameraTargetInfluence(transform, 0.75f, 2f);
    }

    /// <summary>
    /// Records disableDrilling for CanDrill and hides the controlled-disc hint. An owner with no
    /// discs in hand becomes disarmed. A golden disc leaves its owner's slot, moving the owner from
    /// IsThrown to IsDropped, and becomes unowned; a mini disc takes the dropped-mini look.
    /// </summary>
    protected override void StartFreeform(float speedBoost = 0f, bool stayDropped = false, bool disableDrilling = false)
    {
        base.StartFreeform(speedBoost, stayDropped, disableDrilling);
        disableDrillingInFreeMovement = disableDrilling;
        if (DiscOwner != null)
        {
            DiscOwner.playerInput.ConsiderHidingControlledDiscHint();
        }

        if (DiscOwner != null && DiscOwner.HasDiscs == 0)
        {
            DiscOwner.IsDisarmed = true;
        }
        if (DiscOwner != null && IsGoldenDisc)
        {
            if (DiscOwner.HasGoldenDisc == Player.HoldingGoldenDisc.IsThrown)
            {
                DiscOwner.HasGoldenDisc = Player.HoldingGoldenDisc.IsDropped;
            }
            DiscOwner.thrownGoldenDisc = null;
            DiscOwner = null;
        }
        if (isMiniDisc)
        {
            SetDiscColors(projectileColor, true);
        }
    }

    /// <summary>
    /// Obstacles are ignored while CanDrill holds, so a drill disc passes through. A returning disc
    /// whose collision velocity points along the return direction (dot above 0.01) goes free. Any
    /// bounce stops spin and resets the control ramp, and for a retrieving owner a force of
    /// returnStrength × eased charge along returnDirection, scaled by 0.66 (0.33 when dropped), is
    /// subtracted.
    /// </summary>
    public override void Bounce(Vector2 collisionVelocity, Vector2 collisionNormal, bool collidedWithObstacle)
    {
        if (collidedWithObstacle && CanDrill)
        {
            return;
        }

        base.Bounce(collisionVelocity, collisionNormal, collidedWithObstacle);
        if (movement == Movement.Returning && Vector2.Dot(returnDirection, collisionVelocity.normalized) > 0.01f)
        {
            StartFreeform();
        }
        isSpinning = false;
        controlledFactor = 0f;
        if (DiscOwner != null && DiscOwner.retrieveCharge > 0f)
        {
            velocity -= VectorExt.AddForce(returnDirection * returnStrength * Easing.QuartOut(DiscOwner.retrieveCharge) * (movement == Movement.Dropped ? 0.33f : 0.66f), ForceMode2D.Force, mass) * timeScaler;
        }
    }

    /// <summary>
    /// An interactive obstacle hit by a moving disc is pushed in the disc-to-obstacle direction
    /// with speed × aimPower × 0.5, which is zero when uncharged. Colliders already in
    /// collisionsThisFrame end processing after the base call, leaving homing on. Another owner's
    /// projectile deflects the disc into free flight with a 2000 boost, no drilling or control and
    /// a deflection timer three times the usual. Every other processed collision ends homing.
    /// </summary>
    public override void CollisionEnter2D(Vector2 normal, Collider2D collider)
    {
        if (collider.CompareTag("InteractiveObstacle") && movement != Movement.Dropped)
        {
            collider.GetComponent<InteractiveObstacle>().Interact((collider.transform.position - transform.position).normalized * velocity.magnitude * aimPower * 0.5f);
        }
        base.CollisionEnter2D(normal, collider);
        if (collisionsThisFrame.Contains(collider))
        {
            return;
        }
        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            Projectile projectile = collider.gameObject.GetComponent<Projectile>();
            if (projectile != null && projectile.owner != owner)
            {
                canBeControlled = false;
                StartFreeform(speedBoost: 2000, disableDrilling: true);
                wasJustDeflectedTimer = wasJustDeflectedDuration * 3f;
                Singleton<AudioManager>.Instance.PlaySting();
            }
        }
        canHome = false;
    }

    /// <summary>
    /// Mini discs ignore projectile-layer triggers entirely, base handling included. For owned
    /// discs, a melee collider in clear line of sight removes control and homing, and the owner's
    /// own melee fully charges a disc that is not dropped; shield and damage colliders end homing.
    /// </summary>
    public override void OnTriggerEnter2D(Collider2D collider)
    {
        if (isMiniDisc)
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
            {
                return;
            }
        }
        if (DiscOwner != null)
        {
            if (collider.CompareTag("MeleeCollider"))
            {
                if (!Physics2D.Raycast(transform.position, (collider.transform.position - transform.position).normalized, (collider.transform.position - transform.position).magnitude, obstacleLayer))
                {
                    canBeControlled = false;
                    canHome = false;
                    if (movement != Movement.Dropped)
                    {
                        if (collider.transform.parent.GetComponent<Player>() == DiscOwner)
                        {
                            aimPower = 1f;
                        }
                    }
                }
            }
            else if (collider.CompareTag("ShieldCollider") || collider.CompareTag("DamageCollider"))
            {
                canHome = false;
            }
        }

        base.OnTriggerEnter2D(collider);

        // After base handling, touching the owner's pickup collider while able to collide with the
        // owner sends the disc off free when the owner already holds two discs, or one with
        // another pending.
        if (DiscOwner != null && collider.CompareTag("PickupCollider"))
        {
            if (collider.transform.parent.gameObject.GetComponent<Player>() == DiscOwner)
            {
                if (canCollideWithOwner)
                {
                    if (DiscOwner.HasDiscs >= 2 || (DiscOwner.HasDiscs == 1 && DiscOwner.pendingDiscs > 0))
                    {
                        StartFreeform();
                    }
                }
            }
            return;
        }
    }

    /// <summary>
    /// Hides any grenade and removes the disc from the camera, the game's active list and its
    /// owner's slot before the base finishes, with vanish passed through.
    /// </summary>
    public override void GetPickedUp(bool vanish = false)
    {
        if (grenadeInstance.gameObject.activeSelf)
        {
            grenadeInstance.gameObject.SetActive(false);
        }
        Singleton<Camera3D>.Instance.RemoveCameraTarget(transform, 1.5f);
        Singleton<GameManager>.Instance.activeDiscs.Remove(this);
        goldenDiscSpawnPFX.SetActive(false);
        if (DiscOwner != null)
        {
            if (IsGoldenDisc)
            {
                DiscOwner.thrownGoldenDisc = null;
            }
            else
            {
                DiscOwner.thrownDiscs.Remove(this);
            }
        }
        base.GetPickedUp(vanish);
    }

    /// <summary>
    /// Unparents and recycles the trail, and clears the golden glow particles.
    /// </summary>
    protected override void RemoveTrail()
    {
        if (discTrail != null)
        {
            discTrail.transform.SetParent(null);
            Singleton<ParticleManager>.Instance.StopPFXAndRecycle(discTrail);
        }
        if (IsGoldenDisc)
        {
            goldenDiscPFX.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// A trail is fetched only when none is held. Non-golden trails take the character color with
    /// alpha reduced by 1, or by 0.65 when aimPower is at least 1, so an opaque color gives alpha 0
    /// or 0.35.
    /// </summary>
    protected override void AddTrail()
    {
        if (discTrail == null)
        {
            if (IsGoldenDisc)
            {
                discTrail = Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscTrail, transform.position, Singleton<GameManager>.Instance.goldenDiscColor, transform);
            }
            else
            {
                discTrail = Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscTrail, transform.position, owner.character.Color - new Color(0f, 0f, 0f, 1f - ((aimPower >= 1f) ? 0.35f : 0f)), transform);
            }
        }
        if (IsGoldenDisc)
        {
            goldenDiscPFX.GetComponent<ParticleSystem>().Play();
        }
    }

    /// <summary>
    /// True when dropped, or free and slower than 15, with no floor layer under 90% of the collider
    /// radius.
    /// </summary>
    public bool IsDroppedInHazard()
    {
        if ((movement == Movement.Dropped || (movement == Movement.Free && velocity.magnitude < 15)) && Physics2D.OverlapCircle(transform.position, projectileColliderRadius*0.9f, Singleton<LevelManager>.Instance.floorLayers) == null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A full owned disc has the owner spawn a replacement after respawnTime seconds; every disc is
    /// then removed through GetPickedUp.
    /// </summary>
    public void Explode(float respawnTime)
    {
        if (!isMiniDisc && DiscOwner != null)
        {
            DiscOwner.RespawnDisc(respawnTime);
        }
        GetPickedUp();
    }

    /// <summary>
    /// Replaces the disc with a fan of minis: 5, or 4 when explosive or fire is also held, spread
    /// evenly over 180° around the heading; 5 gives -90, -45, 0, 45 and 90 and 4 gives -90, -30, 30
    /// and 90. The owner learns how many to expect, the parent is marked mini and removed, and an
    /// explosive burst gives the owner a new disc after 3.25 s.
    /// </summary>
    public void MultiDiscBurst()
    {
        if (discPowerup.HasPowerup(PowerupType.MultiDisc))
        {
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/multidisc_burst", transform.position);
            int discAmount = (discPowerup.HasPowerup(PowerupType.ExplosiveDisc) || discPowerup.HasPowerup(PowerupType.FireDisc)) ? 4 : 5;
            DiscOwner.miniDiscsRequired = discAmount;
            float startAngle = -90f;
            for (int m = 0; m < discAmount; m++)
            {
                startAngle = m / (discAmount - 1f) * 180f - 90f;
                SpawnMiniDisc(startAngle, m);
            }
            isMiniDisc = true;
            GetPickedUp();
            if (discPowerup.HasPowerup(PowerupType.ExplosiveDisc))
            {
                DiscOwner.RespawnDisc(3.25f);
            }
        }
    }

    public void SpawnMiniDisc(float angle, int index)
    {
        // The heading angle minus 90° points the spawned disc's up axis along the velocity, offset
        // by angle; throwDirection is then read from that up axis.
        Vector3 instantiationRotation = new Vector3(0f, 0f, Mathf.Atan2(velocity.normalized.y, velocity.normalized.x) * Mathf.Rad2Deg - 90f);
        instantiationRotation.z += angle;
        Disc discScript = Singleton<GameManager>.Instance.discPrefab.Spawn(transform.position, Quaternion.Euler(instantiationRotation));
        discScript.DiscOwner = DiscOwner;
        // MultiDisc is stripped so minis do not burst again; the other flags carry over before
        // Init reads them.
        discScript.discPowerup = discPowerup & ~PowerupType.MultiDisc;
        discScript.throwDirection = discScript.transform.up;
        discScript.aimPower = 0f;
        discScript.Init(false, true);
        if (discPowerup.HasPowerup(PowerupType.ExplosiveDisc))
        {
            discScript.grenadeInstance.gameObject.SetActive(true);
            discScript.grenadeInstance.discOwner = DiscOwner;
            discScript.grenadeInstance.parentDisc = discScript;
            // Grenades are staggered 0.1 s apart by index: 0.931, 1.031, 1.131, and so on.
            discScript.grenadeInstance.explosiveTimer = 0.931f;
            discScript.grenadeInstance.explosiveTimer += index * 0.1f;
        }
        Singleton<GameManager>.Instance.activeDiscs.Add(discScript);
    }

    /// <summary>
    /// Starts the ownership hand-off on this disc.
    /// </summary>
    public void OwnerJustDied()
    {
        StartCoroutine(BecomePublic());
    }

    /// <summary>
    /// Explosives are left as they are. In golden-disc matches for non-golden discs, in tutorials
    /// the owner has not finished, in king of the hill or when players have lives, owned or mini
    /// discs vanish after 0.5 s. Otherwise, one frame later, the disc leaves the camera; a golden
    /// disc loses its owner after 0.5 s, a mini vanishes after 0.5 s, and a full disc still owned
    /// after 1 s leaves the owner's list and turns public grey with a spawn burst.
    /// </summary>
    private IEnumerator BecomePublic()
    {
        if (IsAnExplosive())
        {
            yield break;
        }
        if ((Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc && !IsGoldenDisc) ||
            (DiscOwner != null && !DiscOwner.hasCompletedTutorial && Singleton<LevelManager>.Instance.level.isTutorialLevel) ||
            (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.KingOfTheHill ||
            Singleton<SettingsManager>.Instance.PlayersHaveLives))
        {
            if (DiscOwner != null || isMiniDisc)
            {
                yield return new WaitForSeconds(0.5f);
                GetPickedUp(true);
                yield break;
            }
        }
        yield return null;
        Singleton<Camera3D>.Instance.RemoveCameraTarget(this.transform, 1.5f);
        if (IsGoldenDisc)
        {
            yield return new WaitForSeconds(0.5f);
            // A golden disc that went freeform during the wait has already lost its owner.
            if (DiscOwner != null)
            {
                DiscOwner.thrownGoldenDisc = null;
            }
            DiscOwner = null;
        }
        else if (isMiniDisc)
        {
            yield return new WaitForSeconds(0.5f);
            SetDiscColors(projectileColor, true);
            GetPickedUp(true);
        }
        else
        {
            yield return new WaitForSeconds(1f);
            // this != null uses Unity's destroyed-object comparison, so a disc removed during the
            // wait is skipped.
            if (DiscOwner != null && this != null)
            {
                DiscOwner.thrownDiscs.Remove(this);
                DiscOwner = null;
                SetDiscColors(discColorPublic);
                Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, this.transform.position, discColorPublicPFX, this.transform);
            }
        }
    }

    /// <summary>
    /// Applies one color to the renderer and every effect. Glow alpha is Clamp01(spinAmt) × 0.5 +
    /// 0.1, from 0.1 uncharged to 0.6 fully charged, while the glow material takes projectileColor.
    /// The glow is cleared and, when not playing, simulated for one duration so the color shows at
    /// once. The trail loses 0.85 alpha, or 0.45 when charged; the drill effect gets the color with
    /// brightness capped at 0.9 and saturation × 1.25.
    /// </summary>
    private void SetDiscColors(Color targetColor, bool isDroppedMiniDisc = false)
    {
        spinAmt = aimPower;
        if (IsAnExplosive() || movement == Movement.Dropped)
        {
            spinAmt = 0f;
        }
        else if (isMiniDisc)
        {
            spinAmt = 0.5f;
        }
        Singleton<ColorManager>.Instance.SetDiscColor(discRenderer, targetColor, isDroppedMiniDisc, IsGoldenDisc);
        pfxDiscSpin.GetComponent<ParticleSystemRenderer>().material.color = projectileColor;
        ParticleSystem.MainModule mainpfxDiscGlow = pfxDiscSpin.main;
        mainpfxDiscGlow.startColor = new Color(targetColor.r, targetColor.g, targetColor.b, Mathf.Clamp01(spinAmt) * 0.5f + 0.1f);
        pfxDiscSpin.Clear();
        if (!pfxDiscSpin.isPlaying)
        {
            pfxDiscSpin.Simulate(pfxDiscSpin.main.duration);
        }
        if (discTrail != null)
        {
            mainpfxDiscGlow = discTrail.main;
            mainpfxDiscGlow.startColor = targetColor - new Color(0f, 0f, 0f, 0.85f - ((aimPower >= 1f) ? 0.4f : 0f));
        }
        mainpfxDiscGlow = retrievePFX.main;
        mainpfxDiscGlow.startColor = targetColor;
        mainpfxDiscGlow = controlledPFX.main;
        mainpfxDiscGlow.startColor = targetColor;
        mainpfxDiscGlow = controlledBoundaryPFX.main;
        mainpfxDiscGlow.startColor = targetColor;
        HSBColor hsbColor = HSBColor.FromColor(targetColor);
        hsbColor.b = Mathf.Min(hsbColor.b, 0.9f);
        hsbColor.s *= 1.25f;
        mainpfxDiscGlow = drillingPFX.main;
        mainpfxDiscGlow.startColor = hsbColor.ToColor();
    }

    private void TogglePFXDiscSpin(bool value)
    {
        pfxDiscSpin.gameObject.SetActive(value);
    }

    /// <summary>
    /// With MultiDisc the parent does not count as explosive; its minis keep ExplosiveDisc without
    /// MultiDisc and do.
    /// </summary>
    public override bool IsAnExplosive()
    {
        return discPowerup.HasPowerup(PowerupType.ExplosiveDisc) && !discPowerup.HasPowerup(PowerupType.MultiDisc);
    }

    /// <summary>
    /// Neutral grey for unowned discs, with a darker tint for their spawn burst.
    /// </summary>
    public Color discColorPublic = new Color(0.7f, 0.7f, 0.7f);

    Color discColorPublicPFX = new Color(0.1f, 0.1f, 0.1f);

    /// <summary>
    /// Start sizes of the retrieve effect without and with telekinesis.
    /// </summary>
    public float retrievePFXDefaultSize = 2;

    public float retrievePFXControlledSize = 4;

    /// <summary>
    /// Seconds of close orbit needed to charge; twice this raises the shield.
    /// </summary>
    private float orbitDuration = 1f;

    public float homingRadius = 7;

    /// <summary>
    /// Fixed buffer for homing scans; OverlapCircleNonAlloc fills at most 16 entries, so further
    /// colliders in range are not considered.
    /// </summary>
    private Collider2D[] possibleTargets = new Collider2D[16];

    public float explosiveTimer = 1.5f;

    /// <summary>
    /// Cleared for explosive throws in Init; when false, EndThrow and CalculateControlled send the
    /// disc free instead of back.
    /// </summary>
    private bool canReturn = true;

    /// <summary>
    /// Spacing, in world units, between consecutive trail cells.
    /// </summary>
    private float distanceBetweenFireCells = 0.4f;

    private float distanceBetweenSlimeCells = 0.4f;

    private float outOfBoundsDuration = 2f;

    /// <summary>
    /// Static tuning shared by every disc: telekinesis force, tether radius and its soft padding,
    /// minimum drilling speed and the TimeImmune cooldown length.
    /// </summary>
    private static float controlledSpeed = 110f;

    private static float controlledRadius = 30f;

    private static float controlledRadiusPadding = 4f;

    private static float minDrillSpeed = 15f;

    private static float timeScalerDuration = 1f;
}
