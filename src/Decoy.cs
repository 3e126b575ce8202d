using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Decoy : Actor {
    #region Public Variables

    public PlayerType playerType;

    [Header("Player input")]
    public DecoyInput decoyInput;

    [Header("Player appearance")]
    #endregion

    #region Private Variables

    private Animator outOfBoundsEffect;

    public OutOfBoundsArrow outOfBoundsArrow;
    public Animator shieldAnimator;
    public GameObject shield;
    /// <summary>
    /// Time in seconds the player has trouble moving after spawning.
    /// </summary>
    private static float combatDelayAtStart = 1.2f;
    /// <summary>
    /// Total duration of OutOfBounds timer
    /// </summary>
    public static float outOfBoundsDuration = 3.0f;

    [SerializeField] private Canvas goldenTimeUI;
    [SerializeField] private Image goldenTimeUIClock;
    [SerializeField] private GameObject goldenPlayerPFX;

    public ParticleSystem moveFasterPFX;
    public Player owner;
    public float spawnedTimestamp;

    // Powerups
    [SerializeField]
    private bool _isShielded;
    /// <summary>
    /// Setting the flag always toggles the shield object, but the animator's IsOn parameter is only
    /// written while that animator is active and enabled.
    /// </summary>
    public bool IsShielded {
        get {
            return _isShielded;
        }
        set {
            if (shieldAnimator.isActiveAndEnabled) {
                shieldAnimator.SetBool("IsOn", value);
            }
            shield.SetActive(value);
            _isShielded = value;
        }
    }

    // Player states
    public override bool IsDashing {
        get {
            return base.IsDashing;
        }
        set {
            base.IsDashing = value;
        }
    }

    [Header("Player states")]
    [SerializeField] private bool _isHidden = false;
    /// <summary>
    /// A false assignment over a false value does nothing, so the per-frame call from Update does
    /// no work while visible; every true assignment re-sends the animator flag and the hat squash.
    /// </summary>
    public bool IsHidden {
        get { return _isHidden; }
        set {
            if (_isHidden == false && value == false) return;
            _isHidden = value;
            if (character.anim.isActiveAndEnabled) {
                character.anim.SetBool("IsHiddenByPlants", value);
            }
            character.SquashTallHat(value);
        }
    }

    [SerializeField] private int _hasDiscs = 0;
    /// <summary>
    /// Unchanged values are ignored; otherwise the animator count and the melee disc display are
    /// updated before the backing field is stored.
    /// </summary>
    public int HasDiscs {
        get {
            return _hasDiscs;
        }
        set {
            if (_hasDiscs == value) return;
            character.anim.SetInteger("HasDiscs", value);
            character.SetMeleeDiscs(value);
            _hasDiscs = value;
        }
    }

    private bool hasGoldenDisc;

    [Header("Player combat")]
    public float outOfBoundsTimer;
    public bool isOutOfBounds;

    [Header("Powerups")]

    [BitMask(typeof(PowerupType))]
    public PowerupType activePowerup;

    #endregion

    #region Initialisation

    /// <summary>
    /// Replaces any previous character with a fresh instance of the prefab for setCharacter's type,
    /// parented under appearance. A Crown that setCharacter currently wears is kept as the equipped
    /// hat; otherwise its equippedHat is copied.
    /// </summary>
    public void SetupCharacter (Character setCharacter) {
        if (character != null) Destroy(character.gameObject);
        character = Instantiate(Singleton<GameManager>.Instance.GetCharacterPrefab(setCharacter.characterType), appearance);
        character.actor = this;
        // Setting hat
        if (setCharacter.CurrentHat != null && setCharacter.CurrentHat.hatType == HatType.Crown) {
            character.equippedHat = HatType.Crown;
        }
        else {
            character.equippedHat = setCharacter.equippedHat;
        }
        character.InitCharacter(Character.CharacterMode.Gameplay);
    }

    protected override void Start() {
        decoyInput = GetComponent<DecoyInput>();
        base.Start();
    }

    /// <summary>
    /// Resets the decoy for a fresh spawn. It restores walking and rotation, stops aiming and every
    /// running coroutine, including a pending disc respawn and any invulnerability blink, and sets
    /// the disc count to startDiscs.
    /// </summary>
    public void Init(int startDiscs = 0, bool resetPowerups = false, bool respawn = false, bool spawnNewDisc = true) {
        base.Init();

        // State behaviour
        collisionLayer = obstacleLayer;
        damageCollider.enabled = true;
        gameObject.layer = LayerMask.NameToLayer("Player");

        #region Status
        canWalk = true;
        canRotate = true;
        attacksLeft = HasDiscs;
        timeScaler = 1.0f;
        StopAiming();
        if (respawnDiscRoutine != null) StopCoroutine(respawnDiscRoutine);
        StopAllCoroutines();
        HasDiscs = startDiscs;
        character.SetMeleeDiscs(HasDiscs);
        #endregion

        SetAppearanceColors(character.Color);

        #region Animations

        character.anim.SetBool("IsRetrieving", false);

        #endregion

        #region States
        character.IsVisible = true;
        #endregion

        // The shield follows the Shield bit of activePowerup, so activePowerup must be set before
        // Init for the decoy to spawn shielded.
        IsShielded = activePowerup.HasPowerup(PowerupType.Shield);

        Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/decoy_spawn", gameObject);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DecoyPuff, transform.position, character.Color);

        // PenetrateActors compares against this stamp to ignore overlaps within 0.4 of spawning,
        // as measured by TimeKeeper.
        spawnedTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;
        goldenTimeUI.GetComponent<Animator>().SetTrigger("Init");
    }

    /// <summary>
    /// Shows or hides the golden timer canvas and drives its animator's IsVisible flag to match.
    /// </summary>
    public void ShowGoldenTimer(bool show) {
        goldenTimeUI.enabled = show;
        goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", show);
    }
    #endregion

    #region Per Tick Updates

    /// <summary>
    /// Copies the move vector held by DecoyInput into inputMove before the base physics step
    /// consumes it.
    /// </summary>
    protected override void FixedUpdate() {
        inputMove = decoyInput.inputMove;
        base.FixedUpdate();
    }
    #endregion

    #region Status

    /// <summary>
    /// Catching fire kills the decoy outright instead of starting a burn; only extinguishing is
    /// passed on to the base.
    /// </summary>
    protected override void ToggleFire (bool onFire, bool extinguishPFX = false) {
        if (onFire) {
            Die(DeathType.outofbounds);
        }
        else {
            base.ToggleFire(onFire, extinguishPFX);
        }
    }

    #endregion

    protected override void Update() {
        base.Update();

        // timeScaler is forced back to 1 each frame; GetMoveSpeed clamps it into the range 1 to
        // 1.75.
        timeScaler = 1.0f;

        // The bounds countdown runs only while Playing and not dead. In Setup or after death a
        // running warning is cleared; in any other state it is left as it was.
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing && actorState != ActorState.Dead) {
            CheckIfPlayerIsInBounds();
        }
        else if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Setup || actorState == ActorState.Dead) {
            if (isOutOfBounds) {
                isOutOfBounds = false;
                StopOutOfBoundsEffect();
            }
        }

        if (actorState == ActorState.Alive && activePowerup.HasPowerup(PowerupType.MoveFaster)) {
            moveFasterPFX.gameObject.SetActive(true);
        }
        else {
            moveFasterPFX.gameObject.SetActive(false);
        }

        // Wading with a velocity below 12 while not attacking hides the decoy in plants; any other
        // case reveals it.
        if (isWading && velocity.magnitude < 12f && !IsAttacking) {
            IsHidden = true;
        }
        else {
            IsHidden = false;
        }

        // The timer UI and golden effect are shown while the owner holds or has thrown the golden
        // disc. They are toggled only when that differs from the canvas state, so the animator is
        // not re-triggered every frame.
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc) {
            hasGoldenDisc = owner.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding || owner.HasGoldenDisc == Player.HoldingGoldenDisc.IsThrown;
            if (hasGoldenDisc != goldenTimeUI.enabled) {
                goldenTimeUI.enabled = hasGoldenDisc;
                goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", hasGoldenDisc);
                goldenPlayerPFX.gameObject.SetActive(hasGoldenDisc);
            }

            // The clock fill is the owner's progress toward goldenGoalScore: hold time under
            // Survival, golden-disc kills under KillCount.
            if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Survival) {
                goldenTimeUIClock.fillAmount = owner.goldenHoldTime / Singleton<GameManager>.Instance.goldenGoalScore;
            }
            else if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.KillCount) {
                goldenTimeUIClock.fillAmount = owner.goldenDiscKills / Singleton<GameManager>.Instance.goldenGoalScore;
            }
        }
    }

    /// <summary>
    /// Multiplies walkSpeed by 1.4 with MoveFaster, by wadeFactor when wading, and by timeScaler
    /// clamped to 1–1.75. Example: walkSpeed 10 with MoveFaster, wading with wadeFactor 0.5 and
    /// timeScaler 1 gives 10 × 1.4 × 0.5 × 1 = 7.
    /// </summary>
    protected override float GetMoveSpeed() {
        float factor = walkSpeed;
        factor = walkSpeed;
        if (activePowerup.HasPowerup(PowerupType.MoveFaster)) {
            factor *= 1.4f;
        }
        if (isWading) {
            factor *= wadeFactor;
        }
        factor *= Mathf.Clamp(timeScaler, 1f, 1.75f);
        return factor;
    }

    #region Movement

    /// <summary>
    /// A decoy that has been falling for longer than fallAffordance can no longer dash; a
    /// successful dash shows an aggressive face for 0.7.
    /// </summary>
    public override bool Dash() {
        if (actorState == ActorState.Falling && fallTimer > fallAffordance) {
            return false;
        }
        bool success = base.Dash();
        if (success) {
            character.SetFacialExpression(FacialExpression.aggressive, 0.7f);
            return true;
        }
        else return false;
    }

    #endregion

    #region Collision

    /// <summary>
    /// Triggered by actorCollider
    /// </summary>
    /// <param name="normal">Collision normal vector.</param>
    /// <param name="collider">Colliding 2D Collider.</param>
    public override void CollisionEnter2D (Vector2 normal, Collider2D collider) {
        if (actorState == ActorState.Dead) return;

        // Touching any living player other than the owner while not dashing destroys the decoy.
        // While dashing, or for any other collider, the base collision handling runs.
        if (collider.CompareTag("Player")) {
            Actor hitActor = collider.GetComponent<Actor>();

            Player hitPlayer = hitActor as Player;
            if (hitActor.actorState == ActorState.Dead) return;
            if (owner != null && hitPlayer == owner) return;

            if (!IsDashing) {
                Die(DeathType.outofbounds);
                return;
            }
        }
        base.CollisionEnter2D(normal, collider);
    }

    /// <summary>
    /// Runs only while alive, not dashing and more than 0.4 after spawning. Any overlap with the
    /// player layer, other than itself or its owner, kills the decoy.
    /// </summary>
    protected override void PenetrateActors () {
        if (actorState != ActorState.Alive) return;
        if (IsDashing) return;
        if (Singleton<TimeKeeper>.Instance.TimeSince(spawnedTimestamp) <= 0.4f) return;

        // Results go into the shared touchingObstacles buffer, so only the first numColliders
        // entries are valid for this call.
        int numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, physicsColliderRadius, touchingObstacles, playerLayer);
        for (int i = 0; i < numColliders; i++) {
            if (touchingObstacles[i].transform == transform) continue;

            // Ignore the owning player
            Player hitPlayer = touchingObstacles[i].transform.GetComponent<Player>();
            if (hitPlayer != null && hitPlayer == owner) continue;

            // If we hit another decoy, destroy that decoy
            // Only destroy child decoys - don't destroy original player!
            if (Singleton<GameManager>.Instance.activeDecoys.Count > 1) {
                Decoy hitDecoy = touchingObstacles[i].transform.GetComponent<Decoy>();
                if (hitDecoy != null) {
                    hitDecoy.Die(DeathType.outofbounds);
                }
            }

            // An overlapped player is credited as killer with the Suicide killer type.
            if (hitPlayer != null) {
                SetKiller(hitPlayer, KillerType.Suicide);
            }

            Die(DeathType.outofbounds);
        }
    }
    #endregion

    /// <summary>
    /// Left empty; explosions reach the decoy through OnDamageColliderStay instead.
    /// </summary>
    protected override void GetExploded () {
        // Invuln
    }

    #region Force Application

    /// <summary>
    /// A pushback that stuns a decoy that is not frozen shows a hurt face for 0.7.
    /// </summary>
    public override void StartPushback (Vector2 direction, float duration, float stunDuration = 0f, bool emitFootstep = true, bool pushDeadBodies = false) {
        base.StartPushback(direction, duration, stunDuration, emitFootstep, pushDeadBodies);
        if (stunDuration > 0f && !IsFrozen) {
            character.SetFacialExpression(FacialExpression.hurt, 0.7f);
        }
    }
    /// <summary>
    /// Once the stun timer reaches pushStunDuration, the facial expression timer is cut to 0.1 so
    /// the hurt face ends shortly after.
    /// </summary>
    protected override void CooldownStun () {
        base.CooldownStun();
        if (IsStunned) {
            if (stunTimer >= pushStunDuration) {
                character.facialExpressionTimer = 0.1f;
            }
        }
    }
    #endregion

    #region Powerups

    #endregion

    #region Boundaries

    /// <summary>
    /// Triggers countdown before Die if player has exited level boundaries
    /// </summary>
    void CheckIfPlayerIsInBounds () {
        // If player is out of bounds
        if (!Singleton<LevelManager>.Instance.IsInBounds(transform.position)) {
            // Leaving the bounds starts the countdown at 3.75 seconds while the level boundary is
            // shrinking, or 3.0 otherwise. outOfBoundsDuration is static, so this value is shared
            // by every decoy.
            if (!isOutOfBounds) {
                isOutOfBounds = true;
                if (Singleton<LevelManager>.Instance.isLevelBoundaryShrinking) {
                    outOfBoundsDuration = 3.75f;
                }
                else {
                    outOfBoundsDuration = 3.0f;
                }
                outOfBoundsTimer = outOfBoundsDuration;
            }
        }
        else {
            // Returning in bounds only clears the flag; the next exit restarts the timer from
            // full.
            if (isOutOfBounds) {
                isOutOfBounds = false;
            }
        }

        // Process bounds state
        if (isOutOfBounds) {
            // t is Easing.EaseIn of the countdown progress, which is 0 on entry and 1 at expiry.
            // It is taken before this frame's decrement.
            if (outOfBoundsTimer > 0.0f && actorState == ActorState.Alive) {
                // Show out of bounds arrow
                float t = Easing.EaseIn(1f - outOfBoundsTimer / outOfBoundsDuration);
                outOfBoundsTimer -= Time.deltaTime;
                // The warning appears once 20% of the countdown has passed. With 3.0, that is when
                // the timer falls to 2.4, 0.6 seconds after leaving.
                if (outOfBoundsTimer <= outOfBoundsDuration * 0.8f) {
                    StartOutOfBoundsEffect();
                    // alpha = 0.5 + 0.5·sin(3π/2 + elapsed·(3 + 17t)), where elapsed counts from
                    // the warning start. It begins at 0, since sin(3π/2) is −1, and the pulse
                    // speeds up from 3 toward 20 radians per second as t rises from 0 to 1.
                    float alpha = 0.5f + Mathf.Sin(3 * Mathf.PI * 0.5f + (outOfBoundsDuration * 0.8f - outOfBoundsTimer) * (3 + t * 17)) * 0.5f;

                    // Play incremental SFX when warning is extremely obvious
                    if (alpha > 0.8f && character.DangerEffect <= 0.8f) {
                        Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/death/outofbounds_warning", "pitch", t, transform);
                    }

                    character.DangerEffect = alpha;
                    outOfBoundsArrow.alpha = alpha;
                }
                else {
                    character.DangerEffect = 0f;
                }
            }
            else if (outOfBoundsTimer <= 0.0f) {
                StopOutOfBoundsEffect();
                if (!Singleton<LevelManager>.Instance.IsInBounds(transform.position)) {
                    Die(DeathType.outofbounds);
                }
            }
        }
        else {
            StopOutOfBoundsEffect();
        }
    }
    #endregion

    #region TriggerEnter

    /// <summary>
    /// When canUseTeleportal is set, entering a teleportal hides the move-faster effect; Update
    /// turns it back on the next frame if the decoy is alive with MoveFaster.
    /// </summary>
    public override void OnTriggerEnter2D (Collider2D collider) {
        if (canUseTeleportal) {
            if (collider.CompareTag("Teleportal")) {
                moveFasterPFX.gameObject.SetActive(false);
            }
        }

        base.OnTriggerEnter2D(collider);
    }
    #endregion

    protected override bool HasWeapon () {
        return HasDiscs > 0;
    }

    #region Disarm

    public override void GetDisarmed (Vector3 disarmDirection) {
        base.GetDisarmed(disarmDirection);
    }
    #endregion

    #region Level Objects

    /// <summary>
    /// Checks if a GameObject is in a position likely to be squished by another GameObject. Recursive method.
    /// </summary>
    /// <param name="newPosition">New position.</param>
    public override void CheckForSquishing (ref Vector3 newPosition, int recursionDepth = 0) {
        // Returns at once when the physics collider is off or the depth exceeds 5; newPosition
        // itself is not modified here.
        if (!physicsCollider.enabled) return;
        if (recursionDepth > 5) {
            return;
        }

        // The probe radius is shrunk by 0.01 so surfaces merely touching the collider edge are not
        // counted.
        float positionDeltaMagnitude = -0.01f;

        // Hit environment?
        int numColliders = Physics2D.OverlapCircleNonAlloc(newPosition, physicsColliderRadius + positionDeltaMagnitude, touchingObstacles, obstacleLayer);

        MovingObstacle movingObstacle = null;
        for (int i = 0; i < numColliders; i++) {
            Vector2 surfaceNormal = touchingObstacles[i].Distance(physicsCollider).normal;

            // Any overlapping moving obstacle that is currently Moving kills the decoy, crediting
            // its moveOwner when there is one.
            if (touchingObstacles[i].CompareTag("MovingObstacle")) {
                movingObstacle = touchingObstacles[i].GetComponent<MovingObstacle>();
                if (movingObstacle.movementState == MovingObstacle.MovementState.Moving) {
                    if (movingObstacle.moveOwner != null) {
                        SetKiller(movingObstacle.moveOwner, KillerType.MovingObstacle, 1.5f);
                    }
                    Die(DeathType.outofbounds);
                }
            }
        }
    }

    #endregion

    #region Colliders

    /// <summary>
    /// Dead or dashing decoys ignore damage triggers. A projectile kills with a disc death credited
    /// to its owner; a melee or disarm collider kills only if no obstacle lies on the straight line
    /// to it.
    /// </summary>
    public override void OnDamageColliderTriggered(Collider2D collider) {
        if (actorState == ActorState.Dead) return;
        if (IsDashing) return;

        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile")) {
            Projectile projectile = collider.GetComponent<Projectile>();
            if (projectile == null) return;
            SetKiller(projectile.owner, KillerType.Disc);
            Die(DeathType.disc);
        }
        else if (collider.CompareTag("MeleeCollider") || collider.CompareTag("DisarmCollider")) {
            // Check if the attack path is obstructed
            bool trajectoryObstructed = Physics2D.Raycast(transform.position, (Vector2)(collider.transform.position - transform.position).normalized, (collider.transform.position - transform.position).magnitude, obstacleLayer);
            if (!trajectoryObstructed) {
                // The attacker is read from the collider's parent object. A missing parent or
                // Actor logs a warning and the hit is ignored.
                if (collider.transform.parent == null) {
                    Debug.LogWarning("MeleeCollider was missing parent transform");
                    return;
                }
                Actor attacker = collider.transform.parent.gameObject.GetComponent<Actor>();
                if (attacker == null) {
                    Debug.LogWarning("Attacker could not be found on MeleeCollider");
                    return;
                }

                SetKiller(attacker, KillerType.Melee);

                Die(DeathType.melee);
            }
        }
    }

    /// <summary>
    /// On each frame an explosion, fire explosion or freeze explosion overlaps the damage collider,
    /// the decoy dies with the explosion's owner credited, unless it is dashing or invulnerable.
    /// </summary>
    public override void OnDamageColliderStay(Collider2D collider) {
        if (IsDashing || IsInvulnerable) return;

        if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFire") || collider.CompareTag("ExplosionFreeze")) {
            Explosion explosion = collider.GetComponent<Explosion>();
            SetKiller(explosion.owner, KillerType.Explosion);

            Die(DeathType.explosion);
        }
    }
    #endregion

    #region Disc Pickup

    /// <summary>
    /// Blocked when dead or falling past fallAffordance. The spawn effect uses the character colour
    /// with brightness lowered by 0.2. It sits on the right disc when none is held and on the left
    /// when one is; at two discs the effect still plays but the count stays at 2.
    /// </summary>
    public void PickUpDisc () {
        if (actorState == ActorState.Dead || (actorState == ActorState.Falling && fallTimer > fallAffordance)) return;

        HSBColor color = HSBColor.FromColor(character.Color);
        color.b -= 0.2f;
        Color pfxColor = HSBColor.ToColor(color);
        Transform diskTrans = (HasDiscs == 1) ? character.leftDisc.transform : character.rightDisc.transform;
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, diskTrans.position, pfxColor, diskTrans);

        if (HasDiscs < 2) {
            HasDiscs += 1;
        }
    }

    /// <summary>
    /// respawnDiscRoutine holds only the most recently started routine, and that is the one Init
    /// and Die stop.
    /// </summary>
    public void RespawnDisc (float waitTime, int numDiscs = 1) {
        if (actorState == ActorState.Dead) return;
        respawnDiscRoutine = RespawnDiscRoutine(waitTime, numDiscs);
        StartCoroutine(respawnDiscRoutine);

    }
    IEnumerator respawnDiscRoutine;
    /// <summary>
    /// The cap is checked before waiting and again for each disc. Example: holding 1 with numDiscs
    /// 2 makes one PickUpDisc call to reach 2, and the second iteration is skipped.
    /// </summary>
    IEnumerator RespawnDiscRoutine (float waitTime, int numDiscs = 1) {
        if (HasDiscs < 2) {
            yield return new WaitForSeconds(waitTime);
            if (actorState == ActorState.Dead || (actorState == ActorState.Falling && fallTimer > fallAffordance)) yield break;
            for (int i = 0; i < numDiscs; i++) {
                if (HasDiscs < 2) PickUpDisc();
            }
        }
    }
    #endregion

    #region Temporary Invulnerability

    /// <summary>
    /// Blinks the character while invulnerable, with a timer in unscaled time that does not advance
    /// while Paused. Round(timer × 40) changes parity about every 1/40 second: a timer of 0.03
    /// rounds to 1 and is visible, 0.05 rounds to 2 and is hidden.
    /// </summary>
    protected override IEnumerator TemporaryInvulnerability (float duration) {
        IsInvulnerable = true;

        float invulnTimer = 0f;
        while (invulnTimer < duration) {
            // Leaving Alive ends the blink at once, with the character visible and its discs
            // redrawn.
            if (actorState != ActorState.Alive) {
                character.IsVisible = true;
                character.SetMeleeDiscs(HasDiscs);
                yield break;
            }

            if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Paused) {
                invulnTimer += Time.unscaledDeltaTime;
            }
            if (Mathf.Round(invulnTimer * 40f) % 2f == 1f) {
                character.IsVisible = true;
            }
            else {
                character.IsVisible = false;
            }
            yield return null;
        }
        // At the end the character is shown, invulnerability is cleared and justBecomeVulernable
        // is raised.
        character.IsVisible = true;
        character.SetMeleeDiscs(HasDiscs);
        IsInvulnerable = false;
        justBecomeVulernable = true;
    }
    #endregion Temporary Invulnerability

    #region Destruction
    /// <summary>
    /// Ignored when already dead or outside Playing. The base always receives
    /// DeathType.outofbounds, whatever deathType was passed. The shield is dropped first, and the
    /// object is recycled last, after the decoy leaves activeDecoys, which PenetrateActors counts.
    /// </summary>
    public override void Die (DeathType deathType) {
        if (actorState == ActorState.Dead) return;
        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing) return;

        IsShielded = false;

        base.Die(DeathType.outofbounds);

        if (respawnDiscRoutine != null) StopCoroutine(respawnDiscRoutine);

        // State switchers
        ToggleFire(false, true);
        physicsCollider.enabled = false;
        character.IsVisible = false;

        // Sound and particle effects
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/decoy_die", transform.position);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DecoyPuff, transform.position, character.Color);

        // Camera
        Singleton<Camera3D>.Instance.RemoveCameraTarget(transform);

        // Hides the pips of the owner's decoy health bar if it is currently displayed.
        HealthBar hb = Singleton<GameManager>.Instance.GetDecoyHealthBar(owner);
        if (hb != null && hb.IsDisplayed) {
            hb.HidePips();
        }

        Singleton<GameManager>.Instance.activeDecoys.Remove(this);

        gameObject.Recycle();
    }
    #endregion

    /// <summary>
    /// Falling stops aiming, shows a panic face and forces the character visible.
    /// </summary>
    public override void StartFall () {
        base.StartFall();
        StopAiming();
        character.SetFacialExpression(FacialExpression.panic, 0.7f);
        character.IsVisible = true;
    }

    /// <summary>
    /// The shield rim is the team colour with brightness −0.4 and saturation +0.2; the inner colour
    /// keeps those values but sets brightness to 0.1. Renderer.material gives this renderer its own
    /// material instance. The character must be a CharacterPlayer for SetTeam.
    /// </summary>
    void SetAppearanceColors (Color targetColor) {
        var shieldRend = shield.GetComponent<Renderer>();
        HSBColor rimHB = HSBColor.FromColor(targetColor);
        rimHB.b -= 0.4f;
        rimHB.s += 0.2f;
        shieldRend.material.SetColor("_RimColor", HSBColor.ToColor(rimHB));
        rimHB.b = 0.1f;
        shieldRend.material.SetColor("_InnerColor", HSBColor.ToColor(rimHB));
        (character as CharacterPlayer).SetTeam(team);

        // The dash trail takes the raw colour; the move-faster effect keeps its hue and saturation
        // at full brightness.
        var dashTrailMain = dashTrail.main;
        dashTrailMain.startColor = targetColor;
        rimHB = HSBColor.FromColor(targetColor);
        rimHB.b = 1f;
        var dashMain = moveFasterPFX.main;
        dashMain.startColor = HSBColor.ToColor(rimHB);
    }

    #region Out of Bounds

    void StartOutOfBoundsEffect () {
        outOfBoundsArrow.Enable();
    }
    /// <summary>
    /// Also clears the character's danger tint.
    /// </summary>
    void StopOutOfBoundsEffect () {
        outOfBoundsArrow.Disable();
        character.DangerEffect = 0f;
    }
    #endregion
}
