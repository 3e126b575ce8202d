/*
 * Simulates a 2D projectile that moves its own transform from a private velocity each physics step
 * and resolves hits with circle casts instead of relying on contact callbacks. Init starts either
 * a throw or a drop. The movement state then steps from Throwing, which adds a fading push for
 * throwDuration, to Free, which coasts with decaying force, to Dropped, which makes the projectile
 * collectable. Each FixedUpdate clears collisionsThisFrame and calls MoveProjectile.
 * MoveProjectile applies drag and the speed cap, pushes out of overlaps in CheckForSquishing, and
 * then sweeps in CheckForCollisions, which routes hits into CollisionEnter2D or OnTriggerEnter2D.
 * Those handlers end in Bounce. The shared flag canCollideWithOwner decides whether the owner's
 * own melee collider is ignored, and the shared list collisionsThisFrame stops one collider from
 * being handled twice in a step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : CollisionBehaviour
{
    /// <summary>
    /// One static radius shared by every instance. It is used for all sweeps and overlap tests and
    /// for the teleportal exit offset, so changing it changes all projectiles.
    /// </summary>
    public static float projectileColliderRadius = 0.5f;
    /// <summary>
    /// FixedUpdate turns on owner collision once the projectile is farther than this from its
    /// owner. CollisionEnter2D also uses twice this value as the range for the owner's immediate
    /// deflect.
    /// </summary>
    public float minDistanceFromOwner = 4.5f;
    /// <summary>
    /// Seconds that wasJustDeflected stays true after a deflection; Update counts
    /// wasJustDeflectedTimer down from this value.
    /// </summary>
    protected float wasJustDeflectedDuration = 0.15f;
    public Movement movement;
    public Actor owner;
    /// <summary>
    /// While false, the owner's MeleeCollider is skipped in CheckForCollisions and
    /// OnTriggerEnter2D. It becomes true with distance, after a bounce, or when the projectile
    /// drops, except for explosives.
    /// </summary>
    public bool canCollideWithOwner;
    public bool wasJustDeflected;
    protected float wasJustDeflectedTimer;
    /// <summary>
    /// Set only by StartDropped. While true, sweeps use collisionLayersDropped and bounces do not
    /// enable owner collision. FixedUpdate clears it once a Dropped projectile falls below speed 1.
    /// </summary>
    public bool projectileStartedDropped;
    protected bool isFloatingOutOfBounds;
    public Collider2D projectileCollider;
    public LayerMask collisionLayers;
    public LayerMask collisionLayersDropped;
    public LayerMask playerLayer;
    public LayerMask obstacleLayer;

    // Autonomous
    public Vector2 velocity = Vector2.zero;
    /// <summary>
    /// Holds the velocity from the end of the last MoveProjectile. Another projectile's
    /// CollisionEnter2D subtracts it to get the relative impact velocity.
    /// </summary>
    public Vector2 velocityStored
    {
        get { return this._velocityStored; }
        set { this._velocityStored = value; }
    }
    protected Vector2 _velocityStored = Vector2.zero;
    /// <summary>
    /// Mass passed to every VectorExt.AddForce call, so it scales how much velocity each throw
    /// force, free force and impulse adds.
    /// </summary>
    protected float mass = 0.6f;
    /// <summary>
    /// Fraction of speed removed per second before timeScaler is applied; see MoveProjectile.
    /// </summary>
    protected float drag = 2.8f;
    public float bounciness = 0.8f;
    /// <summary>
    /// Offset that CheckForCollisions returns. MoveProjectile multiplies it by fixedDeltaTime when
    /// it moves the transform.
    /// </summary>
    protected Vector2 moveAmount;
    public InterpolatedTransform interpolatedTransform;
    /// <summary>
    /// Colliders already handled in this physics step. CollisionEnter2D and OnTriggerEnter2D check
    /// and fill it. It is cleared before each move and in Init.
    /// </summary>
    protected List<Collider2D> collisionsThisFrame = new List<Collider2D>(32);
    /// <summary>
    /// Fixed-size buffers for the non-allocating queries; any results beyond 16 are not returned.
    /// </summary>
    protected Collider2D[] touchingObstacles = new Collider2D[16];
    protected RaycastHit2D[] touchingTriggers = new RaycastHit2D[16];
    /// <summary>
    /// Set false right after a teleport and restored two frames later, so the exit portal does not
    /// send the projectile straight back.
    /// </summary>
    protected bool canUseTeleportal = true;
    protected CircleCollider2D obstacleCircleCollider;
    protected BoxCollider2D obstacleBoxCollider;

    // Drilling
    public bool isDrilling;
    protected bool disableDrillingInFreeMovement;
    /// <summary>
    /// While isDrilling, MoveProjectile scales the swept velocity by this, so a drilling projectile
    /// covers a quarter of the distance.
    /// </summary>
    protected float drillSpeedModifier = 0.25f;
    /// <summary>
    /// False unless a subclass overrides it. When true, obstacle hits no longer stop the move,
    /// squish resolution is skipped, and drilling through an obstacle leaves owner collision off.
    /// </summary>
    protected virtual bool CanDrill { get; set; }
    /// <summary>
    /// Speed cap, set to 45 on enable and doubled by each non-reset StartThrow. It also normalises
    /// the audio "velocity" parameter and the minimum bounce speed.
    /// </summary>
    public float speedLimit;

    // Throwing
    public float throwDuration = 0.45f;
    public float throwSpeed = 190f;
    protected float throwStrength;
    /// <summary>
    /// Seconds elapsed in the current throw. Bounce can rewind it slightly to stretch the throw.
    /// </summary>
    protected float throwTimer;
    public Vector2 throwDirection;

    // Free
    protected Vector2 freeDirection;
    /// <summary>
    /// Magnitude of the coasting force in Free movement. CalculateFreeform decays it each step.
    /// </summary>
    protected float freeStrength;
    public Color projectileColor;

    public bool canBePickedUp = true;


    /// <summary>
    /// Multiplies throw force and speed boosts. It also scales drag after being clamped to 1..2.
    /// </summary>
    public float timeScaler = 1;
    public enum Movement { Throwing, Returning, Free, Dropped, Squished, Controlled }

    /// <summary>
    /// Restores default values each time the object is enabled. Setting speedLimit back to 45
    /// undoes the doubling from earlier throws.
    /// </summary>
    protected virtual void OnEnable()
    {
        this.gameObject.layer = LayerMask.NameToLayer("Projectile");
        this.speedLimit = 45;
        this.minDistanceFromOwner = 4.5f;
        this.canBePickedUp = true;
        this.canCollideWithOwner = false;
        this.projectileStartedDropped = false;
        this.isFloatingOutOfBounds = false;
    }
    /// <summary>
    /// Callers must set owner and throwDirection first, because StartThrow and StartDropped read
    /// them. Forgetting the earlier transforms stops interpolation from blending in from a previous
    /// position. The squish check pushes a freshly spawned projectile out of any obstacle it
    /// overlaps.
    /// </summary>
    public virtual void Init(bool isDropped = false)
    {
        this.interpolatedTransform.ForgetPreviousTransforms();
        this.velocity = Vector2.zero;
        this.velocityStored = Vector2.zero;
        this.canUseTeleportal = true;
        this.wasJustDeflected = false;
        this.projectileCollider.enabled = true;
        this.canCollideWithOwner = false;
        if (!isDropped)
        {
            this.StartThrow();
        }
        else
        {
            this.StartDropped();
        }
        this.CheckForSquishing(0);
        this.collisionsThisFrame.Clear();
    }
    /// <summary>
    /// Counts the deflection window down in frame time; at 60 fps, 0.15 s lasts about nine frames.
    /// </summary>
    protected virtual void Update()
    {
        if (this.movement == Movement.Dropped)
        {
            this.canBePickedUp = true;
        }
        if (this.wasJustDeflected && this.wasJustDeflectedTimer > 0)
        {
            this.wasJustDeflectedTimer -= Time.deltaTime;
        }
        else if (this.wasJustDeflected)
        {
            this.wasJustDeflected = false;
            this.wasJustDeflectedTimer = 0;
        }
    }

    /// <summary>
    /// Runs the state step and the move only while the game state is Playing.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
        {
            return;
        }
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionOut || Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionIn || Singleton<GameManager>.Instance.gameState == GameManager.GameState.Loading)
        {
            return;
        }

        switch (this.movement)
        {
            case Movement.Throwing:
                // Adds this step's share of the fading throw force. CalculateThrow can call
                // EndThrow here, which switches the state to Free for the next step.
                this.velocity += VectorExt.AddForce(this.CalculateThrow(), ForceMode2D.Force, mass) * this.timeScaler;
                break;
            case Movement.Free:
                this.velocity += VectorExt.AddForce(this.CalculateFreeform(), ForceMode2D.Force, mass);
                // For example, a Free projectile slowing from 10.5 to 9.8 becomes Dropped on the
                // Collectables layer and may now touch its owner. A drilling projectile keeps Free
                // at any speed.
                if (this.velocity.magnitude < 10 && !this.isDrilling)
                {
                    this.movement = Movement.Dropped;
                    this.canCollideWithOwner = true;
                    this.gameObject.layer = LayerMask.NameToLayer("Collectables");
                }
                break;
            case Movement.Dropped:
                // Once a dropped projectile has nearly stopped, the flag is cleared so later
                // bounces may enable owner collision again.
                if (this.velocity.magnitude < 1 && this.projectileStartedDropped)
                {
                    this.projectileStartedDropped = false;
                }
                break;
        }
        // Cleared before the move so each collider can be reported once per step.
        this.collisionsThisFrame.Clear();
        this.MoveProjectile();
        // Explosives never gain owner collision from distance alone.
        if (!this.canCollideWithOwner && this.owner != null)
        {
            float distanceFromOwner = (base.transform.position - owner.transform.position).magnitude;
            if (distanceFromOwner > minDistanceFromOwner && !IsAnExplosive())
            {
                this.canCollideWithOwner = true;
            }
        }
    }
    /// <summary>
    /// Drag acts as a per-step factor. With drag 2.8, a 0.02 s step and timeScaler 1, velocity is
    /// multiplied by 0.944. Clamp01 keeps the factor from going negative on long steps, and
    /// clamping timeScaler to 1..2 means a timeScaler below 1 never weakens drag.
    /// </summary>
    protected virtual void MoveProjectile()
    {
        if (this.velocity.magnitude > 0)
        {
            this.velocity *= Mathf.Clamp01(1f - this.drag * Time.fixedDeltaTime * Mathf.Clamp(timeScaler,1,2));
        }
        if (this.velocity.magnitude > this.speedLimit)
        {
            this.velocity = Vector2.ClampMagnitude(this.velocity, this.speedLimit);
        }
        // Resolves overlaps before sweeping, so the casts start from a position clear of
        // obstacles.
        this.CheckForSquishing(0);
        Vector2 vel = this.velocity;
        if (this.isDrilling)
        {
            vel *= this.drillSpeedModifier;
        }
        // The drill slowdown applies only to the swept distance; the stored velocity keeps full
        // speed.
        this.moveAmount = this.CheckForCollisions(vel);
        this.transform.position += (Vector3)this.moveAmount * Time.fixedDeltaTime;
        this.velocityStored = this.velocity;
    }

    /// <summary>
    /// Runs three sweeps over this step's travel distance: first the teleportal layer, then
    /// obstacles, then the trigger layers along the adjusted move. An obstacle hit cuts the move
    /// short unless CanDrill, and an unblocked melee hit or a qualifying DamageCollider hit
    /// redirects it.
    /// </summary>
    protected Vector2 CheckForCollisions(Vector2 vel)
    {
        RaycastHit2D portalHit = Physics2D.CircleCast(transform.position, projectileColliderRadius, vel.normalized, vel.magnitude * Time.fixedDeltaTime, 1 << LayerMask.NameToLayer("Teleportal"));
        if (portalHit)
        {
            // A portal hit is passed to OnTriggerEnter2D, which may move the transform before the
            // obstacle sweep runs from transform.position.
            this.OnTriggerEnter2D(portalHit.collider);
        }
        RaycastHit2D obstacleHit = Physics2D.CircleCast(transform.position, projectileColliderRadius, vel.normalized, vel.magnitude * Time.fixedDeltaTime, obstacleLayer);
        if (obstacleHit)
        {
            // Both sides are told: this projectile gets the surface normal, and the other
            // CollisionBehaviour gets the direction from this projectile to the obstacle's
            // transform.
            this.CollisionEnter2D(obstacleHit.normal, obstacleHit.collider);
            CollisionBehaviour cb = obstacleHit.collider.GetComponent<CollisionBehaviour>();
            if (cb != null)
            {
                cb.CollisionEnter2D((obstacleHit.collider.transform.position - transform.position).normalized, this.projectileCollider);
            }

            if (CanDrill)
            {
                this.moveAmount = vel;
            }
            else
            {
                // The move stops where the cast circle touched, backed off 0.001 along the travel
                // direction so the next cast does not start inside the surface.
                this.moveAmount = obstacleHit.centroid - ((Vector2)transform.position) - vel.normalized * 0.001f;
            }
        }
        else
        {
            this.moveAmount = vel;
        }

        LayerMask collisionLayers;
        // Dropped projectiles, and those that started dropped, sweep a separate layer set.
        if (this.movement == Movement.Dropped || projectileStartedDropped)
        {
            collisionLayers = this.collisionLayersDropped;
        }
        else
        {
            collisionLayers = this.collisionLayers;
        }

        // This sweep follows moveAmount, so it covers only the path left after an obstacle cut.
        int numTriggers = Physics2D.CircleCastNonAlloc(transform.position, projectileColliderRadius, moveAmount.normalized, touchingTriggers, moveAmount.magnitude * Time.fixedDeltaTime, collisionLayers);
        if (numTriggers > 0)
        {
            for (int i = 0; i < numTriggers; i++)
            {
                if (touchingTriggers[i].collider.isTrigger)
                {
                    CollisionBehaviour cb = touchingTriggers[i].collider.GetComponent<CollisionBehaviour>();
                    if (cb != null)
                    {
                        // This test lets the hit through unless it is the owner's own
                        // MeleeCollider while owner collision is still off.
                        if (this.canCollideWithOwner || !touchingTriggers[i].collider.CompareTag("MeleeCollider") || this.owner == null || cb.transform.parent.GetComponent<Actor>() != this.owner)
                        {

                            // Projectiles whose Disc has isMiniDisc set are ignored entirely by
                            // this sweep.
                            if (cb is Disc disc && disc.isMiniDisc)
                            {
                                continue;
                            }
                            // Both sides handle the trigger. For a projectile collider,
                            // OnTriggerEnter2D goes through CollisionEnter2D.
                            cb.OnTriggerEnter2D(this.projectileCollider);
                            this.OnTriggerEnter2D(touchingTriggers[i].collider);
                            // After this test, the move is redirected only for a MeleeCollider
                            // with no obstacle between, or for a DamageCollider of an actor other
                            // than the owner that AreOpponents does not report. Every other hit
                            // moves on to the next result.
                            if (!touchingTriggers[i].collider.CompareTag("MeleeCollider") || Physics2D.Raycast(this.transform.position, (touchingTriggers[i].collider.transform.position - this.transform.position).normalized, (touchingTriggers[i].collider.transform.position - this.transform.position).magnitude, this.obstacleLayer))
                            {
                                if (!touchingTriggers[i].collider.CompareTag("DamageCollider") || this.owner == null || cb.transform.parent.GetComponent<Actor>() == this.owner || Singleton<GameManager>.Instance.AreOpponents(cb.transform.parent.GetComponent<Actor>(), this))
                                {
                                    continue;
                                }
                            }
                            // The new move goes to the hit point and adds the step velocity
                            // reflected off the direction from the trigger's object to this
                            // projectile. break ignores any later hits in this step.
                            this.moveAmount = touchingTriggers[i].centroid - (Vector2)transform.position + Vector2.Reflect(vel, (transform.position - cb.transform.position).normalized);
                            break;
                        }
                    }
                }
            }
        }
        return this.moveAmount;
    }
    /// <summary>
    /// Pushes the projectile out of overlapping obstacles one at a time, recursing after each push,
    /// with a recursion depth capped at 5. A moving obstacle also passes on its velocity, but only
    /// on the first pass. If the projectile is still touching a moving obstacle after more than
    /// three push-outs, it counts as crushed.
    /// </summary>
    public virtual void CheckForSquishing(int recursionDepth = 0)
    {
        if (!this.projectileCollider.enabled)
        {
            return;
        }
        if (recursionDepth > 5)
        {
            return;
        }
        if (CanDrill)
        {
            return;
        }
        // Shrinking the test radius by 0.01 keeps contacts that only graze the surface from
        // counting as overlaps.
        float separation = -0.01f;
        int numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, projectileColliderRadius + separation, touchingObstacles, this.obstacleLayer);
        MovingObstacle squishedBy = null;
        for (int i = 0; i < numColliders; i++)
        {
            ColliderDistance2D colliderDistance2D = touchingObstacles[i].Distance(this.projectileCollider);
            if (touchingObstacles[i].CompareTag("MovingObstacle"))
            {
                squishedBy = touchingObstacles[i].GetComponent<MovingObstacle>();
                if (squishedBy.movementState == MovingObstacle.MovementState.Moving)
                {
                    if (recursionDepth == 0)
                    {
                        if (squishedBy.isRotatingObstacle)
                        {
                            // The contact's tangential speed is distance times angular velocity.
                            // For example, a contact offset of (2,0) with angularVelocity 3 gives
                            // speed 6; the clockwise direction (0,-2) normalised then adds (0,-6)
                            // to velocity.
                            Vector2 center = Vector2.Lerp(colliderDistance2D.pointA, colliderDistance2D.pointB, 0.5f) - (Vector2)squishedBy.transform.position;
                            float rotSpeed = center.magnitude * squishedBy.angularVelocity;
                            Vector2 rotDir = new Vector2(center.y, -center.x);
                            if (!squishedBy.isRotatingClockwise)
                            {
                                rotDir = new Vector2(-center.y, center.x);
                            }
                            this.velocity += rotDir.normalized * rotSpeed;
                        }
                        else
                        {
                            // Adds the obstacle's velocity scaled by its alignment with the
                            // contact normal, clamped to 0..1. An obstacle moving along the other
                            // side of the normal adds nothing.
                            this.velocity += squishedBy.velocity * Mathf.Clamp01(Vector3.Dot(squishedBy.velocity.normalized, colliderDistance2D.normal));
                        }
                    }
                    // Reached only while a moving obstacle is moving; the crush check runs from
                    // recursion level 4 onward.
                    if (recursionDepth > 3)
                    {
                        this.GetSquished();
                        return;
                    }
                }
            }
            if (colliderDistance2D.isOverlapped)
            {
                // distance is negative when overlapping, so this vector points out of the obstacle
                // by the overlap depth. The cast then removes any part that would push into a
                // second obstacle, so the push slides along it. If the cast hits nothing, its
                // normal is zero and the full push is kept.
                Vector2 separationAmount = -colliderDistance2D.normal * colliderDistance2D.distance;
                RaycastHit2D obstacleHit = Physics2D.CircleCast(transform.position, projectileColliderRadius + separation, separationAmount.normalized, separationAmount.magnitude, this.obstacleLayer);
                Vector2 moveAmount = separationAmount - obstacleHit.normal * Vector3.Dot(separationAmount, obstacleHit.normal);
                transform.position += (Vector3)moveAmount;
                this.velocity += moveAmount * Time.fixedDeltaTime;
                // Physics queries would otherwise still see the old position on the next recursive
                // overlap test.
                Physics2D.SyncTransforms();
                this.CheckForSquishing(recursionDepth + 1);
                return;
            }
        }
    }
    /// <summary>
    /// A crushed projectile is recycled at once rather than fading out.
    /// </summary>
    protected virtual void GetSquished()
    {
        this.GetPickedUp(vanish: false);
    }
    /// <summary>
    /// Sets the launch velocity and enters Throwing. With reset false, speedLimit doubles, for
    /// example from 45 to 90. With reset true, as in a redirect by the owner's melee, the cap is
    /// unchanged. The owner's velocity is added after velocityStored is set, so the stored value
    /// leaves it out.
    /// </summary>
    public virtual void StartThrow(bool reset = false, bool inheritOwnerVelocity = false)
    {
        this.movement = Movement.Throwing;
        this.throwTimer = 0;
        this.throwStrength = this.throwSpeed;
        if (!reset)
        {
            this.speedLimit += this.speedLimit;
        }
        this.velocity = VectorExt.AddForce(throwDirection * throwStrength, ForceMode2D.Force, mass) * 9f * this.timeScaler;
        this.velocityStored = this.velocity;

        if (inheritOwnerVelocity)
        {
            this.velocity += owner.velocity;
        }
    }

    /// <summary>
    /// The push fades from throwStrength to 0 over throwDuration along the EaseIn curve. With 0.45
    /// s and 0.02 s steps, that is about 23 steps. When time runs out, EndThrow switches to Free
    /// and this step adds no force.
    /// </summary>
    protected Vector2 CalculateThrow()
    {
        if (this.throwTimer < this.throwDuration)
        {
            this.throwTimer += Time.fixedDeltaTime;
            float strength = Mathf.Lerp(this.throwStrength, 0, Easing.EaseIn(this.throwTimer / this.throwDuration));
            return this.throwDirection * strength;
        }
        else
        {
            this.EndThrow();
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Hands over to Free movement. Pinning throwTimer at throwDuration and zeroing throwStrength
    /// leave no throw force behind.
    /// </summary>
    protected virtual void EndThrow()
    {
        this.freeDirection = velocity.normalized;
        this.freeStrength = velocity.magnitude * 0.1f;
        this.StartFreeform(0, false, false);
        this.throwTimer = throwDuration;
        this.throwStrength = 0;
    }
    /// <summary>
    /// Launches at half throwSpeed; with 190 that is 95, which MoveProjectile later caps to
    /// speedLimit. The projectile is collectable from the start. Because StartFreeform is called
    /// with stayDropped false, the state becomes Free, and the projectile slides until FixedUpdate
    /// drops it below speed 10.
    /// </summary>
    protected virtual void StartDropped()
    {
        this.projectileStartedDropped = true;
        this.velocity = this.throwDirection * this.throwSpeed * 0.5f;
        this.gameObject.layer = LayerMask.NameToLayer("Collectables");
        this.movement = Movement.Dropped;
        this.StartFreeform(0, stayDropped: false, disableDrilling: true);
    }
    /// <summary>
    /// Records the coasting direction and strength from the current velocity. A positive speedBoost
    /// adds an impulse along that direction. With stayDropped true, the Dropped state is kept.
    /// </summary>
    protected virtual void StartFreeform(float speedBoost = 0, bool stayDropped = false, bool disableDrilling = false)
    {
        this.freeDirection = velocity.normalized;
        this.freeStrength = velocity.magnitude * bounciness;

        if (!stayDropped)
        {
            this.movement = Movement.Free;
        }

        if (speedBoost > 0)
        {
            this.velocity += VectorExt.AddForce(freeDirection * speedBoost, ForceMode2D.Impulse, mass) * timeScaler;
        }
    }

    /// <summary>
    /// freeStrength loses 40% per 0.02 s step (factor 0.02*20). The force points along the current
    /// velocity, so it keeps following the heading after bounces.
    /// </summary>
    protected Vector2 CalculateFreeform()
    {
        this.freeStrength = Mathf.Lerp(this.freeStrength, 0, Time.fixedDeltaTime * 20f);
        return this.velocity.normalized * this.freeStrength;
    }
    /// <summary>
    /// Speeds below 5% of speedLimit are raised to that value (2.25 at a limit of 45), so even slow
    /// hits bounce clear. The result is reflected and scaled by bounciness. During a throw, the
    /// timer is rewound by 0.01 once past 10% of throwDuration, and the throw force is turned to
    /// the new heading.
    /// </summary>
    public virtual void Bounce(Vector2 collisionVelocity, Vector2 collisionNormal, bool collidedWithObstacle)
    {
        if (collisionVelocity.magnitude < this.speedLimit * 0.05f)
        {
            collisionVelocity = collisionVelocity.normalized * this.speedLimit * 0.05f;
        }
        this.velocity = Vector2.Reflect(collisionVelocity, collisionNormal) * bounciness;
        if (this.movement == Movement.Throwing)
        {
            if(this.throwTimer > this.throwDuration * 0.1f)
            {
                this.throwTimer -= 0.01f;
            }
            this.throwDirection = velocity.normalized;
        }
    }
    /// <summary>
    /// Handles a solid hit. It skips colliders already seen this step, spawns ricochet effects and
    /// sound, and then bounces with a local copy of velocity. That copy is relative to the other
    /// projectile when two projectiles meet, and it is cut by 20% for a fast hit on an interactive
    /// obstacle.
    /// </summary>
    public override void CollisionEnter2D(Vector2 normal, Collider2D collider)
    {
        if (this.collisionsThisFrame.Contains(collider))
        {
            return;
        }
        this.collisionsThisFrame.Add(collider);
        Vector2 velocity = this.velocity;

        Singleton<GameManager>.Instance.newVFXRico = Singleton<GameManager>.Instance.VFXRico.Spawn(this.transform.position, Quaternion.LookRotation(Vector3.forward, normal));
        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            Projectile otherProjectile = collider.gameObject.GetComponent<Projectile>();
            if (otherProjectile != null)
            {
                velocity -= otherProjectile.velocityStored;
                this.wasJustDeflectedTimer = this.wasJustDeflectedDuration;
                this.wasJustDeflected = true;


                Singleton<GameManager>.Instance.newVFXRico.Emit(this.projectileColor, 90f);
                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/environment/disc_rico_disc", "velocity", velocity.magnitude / this.speedLimit, base.transform);

                // Only hits between projectiles of different owners trigger slow motion. The owner
                // also deflects the other projectile at once when this one is closer to the owner
                // than that one and within twice minDistanceFromOwner.
                if (otherProjectile.owner != this.owner)
                {
                    if (!Singleton<TimeKeeper>.Instance.slowMo)
                    {
                        Singleton<TimeKeeper>.Instance.SlowMoEffect(0.1f, 0.075f, 0.5f, false);
                    }
                    if (this.owner != null)
                    {
                        float distanceFromOwner = (base.transform.position - owner.transform.position).magnitude;
                        if (distanceFromOwner < minDistanceFromOwner * 2f && distanceFromOwner < (otherProjectile.transform.position - owner.transform.position).magnitude)
                        {
                            owner.DeflectColliderImmediately(collider, 10);
                        }
                    }
                }

                // atan2 gives the normal's angle; subtracting 90 degrees turns the impact line
                // perpendicular to it.
                float impactLineAngle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90;
                var impactLineMini = Singleton<GameManager>.Instance.impactLineMini.Spawn((Vector3)((Vector2)base.transform.position + normal * 0.25f), Quaternion.AngleAxis(impactLineAngle, Vector3.forward));
                impactLineMini.GetComponent<ImpactLine>().Play(projectileColor);
            }
        }
        else if (!this.isDrilling)
        {
            // A drilling projectile emits no obstacle effects or sound. Emission strength follows
            // speed but stops at 80.
            Singleton<GameManager>.Instance.newVFXRico.Emit(this.projectileColor, Mathf.Clamp(this.velocity.magnitude, 0, 80));
            if (!collider.CompareTag("InteractiveObstacle"))
            {
                if (collider.GetComponent<MovingObstacleBull>() != null)
                {

                    Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/environment/disc_rico_soft", "velocity", this.velocity.magnitude / this.speedLimit, base.transform);
                }
                else
                {
                    Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/environment/disc_rico_stone", "velocity", this.velocity.magnitude / this.speedLimit, base.transform);
                }
            }
        }

        if (collider.CompareTag("InteractiveObstacle"))
        {
            InteractiveObstacle obstacle = collider.GetComponent<InteractiveObstacle>();
            if (obstacle != null)
            {
                // Only fast, non-dropped hits above 15 push the obstacle, and they lose 20% of the
                // bounce speed.
                if (this.movement != Movement.Dropped && this.velocity.magnitude > 15f)
                {
                    obstacle.Interact((collider.transform.position - base.transform.position).normalized * this.velocity.magnitude);
                    velocity *= 0.8f;
                }

                // Stone is the fallback for any material not listed below.
                string bounceSoundEffect = "event:/environment/disc_rico_stone";
                switch(obstacle.obstacleMaterial)
                {
                    case InteractiveObstacle.ObstacleMaterial.Bamboo:
                        bounceSoundEffect = "event:/environment/disc_rico_bamboo";
                        break;
                    case InteractiveObstacle.ObstacleMaterial.Tree:
                        bounceSoundEffect = "event:/environment/disc_rico_tree";
                        break;
                    case InteractiveObstacle.ObstacleMaterial.Wood:
                        bounceSoundEffect = "event:/environment/disc_rico_wood";
                        break;
                    case InteractiveObstacle.ObstacleMaterial.Shrub:
                        bounceSoundEffect = "event:/environment/disc_rico_shrub";
                        break;
                    case InteractiveObstacle.ObstacleMaterial.Metal:
                        bounceSoundEffect = "event:/environment/disc_rico_metal";
                        break;
                    case InteractiveObstacle.ObstacleMaterial.MetalHollow:
                        bounceSoundEffect = "event:/environment/disc_rico_metal_hollow";
                        break;
                }
                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter(bounceSoundEffect, "velocity", this.velocity.magnitude / this.speedLimit, base.transform);
            }
        }
        if (collider.CompareTag("MovingObstacle"))
        {
            MovingObstacleBull bull = collider.GetComponent<MovingObstacleBull>();
            if (bull != null)
            {
                if (this.movement != Movement.Dropped && this.velocity.magnitude > 15)
                {
                    bull.Jiggle();
                }
            }
        }

        bool collidedWithObstacle = collider.gameObject.layer == LayerMask.NameToLayer("Obstacle");
        // The first bounce lets the owner be hit. This does not happen for explosives, while
        // overlapping a teleportal, for a projectile that started dropped, or while drilling
        // through an obstacle.
        if (!this.canCollideWithOwner && !IsAnExplosive() && !Physics2D.OverlapCircle(
            transform.position, projectileColliderRadius, 1 << LayerMask.NameToLayer("Teleportal")
            ) && !projectileStartedDropped && !(this.CanDrill && collidedWithObstacle))
        {
            this.canCollideWithOwner = true;
        }

        this.Bounce(velocity, normal, collidedWithObstacle);
    }

    /// <summary>
    /// Handles trigger hits: teleportals, actor melee, shield and damage colliders, and powerups. A
    /// projectile collider goes through CollisionEnter2D first, which adds it to
    /// collisionsThisFrame, so the check below then returns for it.
    /// </summary>
    public override void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            this.CollisionEnter2D((collider.transform.position - transform.position).normalized, collider);
        }
        if (this.collisionsThisFrame.Contains(collider))
        {
            return;
        }
        this.collisionsThisFrame.Add(collider);
        if (this.canUseTeleportal && !this.isDrilling && collider.CompareTag("Teleportal"))
        {
            this.RemoveTrail();

            Teleportal enteredPortal = collider.GetComponent<Teleportal>();
            if (enteredPortal != null)
            {
                // The exit point is the exit portal's position plus its up direction times the
                // radius plus the portal thickness, so the projectile appears just clear of it.
                // Velocity is unchanged.
                Vector2 exitVector = enteredPortal.exit.transform.position + enteredPortal.exit.transform.up * (Projectile.projectileColliderRadius + enteredPortal.exit.thickness);

                transform.position = new Vector3(exitVector.x, exitVector.y, transform.position.z);
                this.interpolatedTransform.ForgetPreviousTransforms();

                enteredPortal.Flash(this.projectileColor);
                enteredPortal.exit.Flash(this.projectileColor);

                this.canUseTeleportal = false;
                StartCoroutine(this.EnableTeleportalCollisionAfterFrames());
                this.AddTrail();

                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/teleportal_disc", this.transform.position);
                return;
            }
        }
        if (this.owner != null)
        {
            // This branch handles any MeleeCollider, a ShieldCollider of another actor, or a
            // DamageCollider of another actor that is not an opponent.
            if (collider.CompareTag("MeleeCollider") || (collider.CompareTag("ShieldCollider") && collider.transform.parent.GetComponent<Actor>() != this.owner) || (collider.CompareTag("DamageCollider") && collider.transform.parent.GetComponent<Actor>() != this.owner && !Singleton<GameManager>.Instance.AreOpponents(collider.transform.parent.GetComponent<Actor>(), this)))
            {
                Actor actor = collider.transform.parent.GetComponent<Actor>();
                // Dead actors and actors that have already deflected this collider are ignored.
                if (actor.actorState == Actor.ActorState.Dead || actor.deflectedColliders.Contains(GetComponent<Collider2D>()))
                {
                    return;
                }
                if (!this.canCollideWithOwner && collider.CompareTag("MeleeCollider") && this.owner != null && actor == this.owner)
                {
                    return;
                }
                if (collider.CompareTag("MeleeCollider"))
                {
                    // A melee swing blocked by an obstacle between it and the projectile does
                    // nothing.
                    if (Physics2D.Raycast(base.transform.position, (collider.transform.position - base.transform.position).normalized, (collider.transform.position - base.transform.position).magnitude, this.obstacleLayer))
                    {
                        return;
                    }
                }
                if (!this.projectileStartedDropped && !this.IsAnExplosive())
                {
                    this.canCollideWithOwner = true;
                }

                // normal points from the actor to the projectile. Bounce reflects about it, so a
                // velocity of -normal*speed leaves straight away from the actor. Moving away
                // already gives that full reversal. Grazing motion between -0.5 and 0 in the dot
                // product gets a 25/75 blend. A nearly still projectile gets a unit push that
                // Bounce raises to its minimum speed.
                Vector2 normal = (base.transform.position - collider.transform.parent.transform.position).normalized;
                Vector2 deflectVelocity = velocity;
                Vector2 reverseVelocity = this.velocity.magnitude * -normal;
                if (Vector2.Dot(deflectVelocity.normalized, normal) > 0f)
                {
                    deflectVelocity = reverseVelocity;
                }
                else if (Vector2.Dot(deflectVelocity.normalized, normal) > -0.5f)
                {
                    deflectVelocity = deflectVelocity * 0.25f + reverseVelocity * 0.75f;
                }
                if (this.velocity.magnitude < 0.1f)
                {
                    deflectVelocity = -normal;
                }

                if (collider.CompareTag("MeleeCollider"))
                {
                    // If the reflected path would head within about 26 degrees (dot 0.9) of the
                    // owner, it is turned 45 degrees. If it would head back at the swinging actor,
                    // the normal is flipped instead.
                    if (Vector2.Dot(Vector2.Reflect(deflectVelocity, normal).normalized, (owner.transform.position - base.transform.position).normalized) > 0.9f)
                    {
                        deflectVelocity = Quaternion.AngleAxis(-45f, Vector3.forward) * deflectVelocity;
                    }
                    if (Vector2.Dot(Vector2.Reflect(deflectVelocity, normal).normalized, (collider.transform.parent.transform.position - base.transform.position).normalized) > 0.9f)
                    {
                        normal *= -1f;
                    }

                    this.wasJustDeflectedTimer = this.wasJustDeflectedDuration;
                    this.wasJustDeflected = true;

                    this.Bounce(deflectVelocity, normal, false);

                    if (movement != Movement.Dropped)
                    {
                        // The owner's own melee restarts a throw along the new heading without
                        // raising speedLimit. Another actor's melee sends it coasting with a 2000
                        // impulse.
                        if (collider.transform.parent.GetComponent<Actor>() == this.owner)
                        {
                            throwDirection = velocity.normalized;
                            StartThrow(true);
                        }
                        else
                        {
                            StartFreeform(2000, false, true);
                            if (this.owner != null)
                            {
                                if ((base.transform.position - owner.transform.position).magnitude < (collider.transform.position - owner.transform.position).magnitude)
                                {
                                    owner.DeflectColliderImmediately(collider, 10);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A dropped projectile gets only a small push and stays Dropped;
                        // explosives get half the push.
                        if (!IsAnExplosive())
                        {
                            StartFreeform(24, true, true);
                        }
                        else
                        {
                            StartFreeform(12, true, true); // The explosive was deflected when dropped 
                        }
                    }
                    // StartCoroutine needs an active object. The pause uses real time, so slow
                    // motion does not stretch it.
                    if (base.gameObject.activeSelf)
                    {
                        StartCoroutine(DisableColliderForOneFrame());
                    }
                }
                else if (collider.CompareTag("ShieldCollider") || collider.CompareTag("DamageCollider"))
                {
                    // Dashing actors do not deflect the projectile with their shield or damage
                    // collider.
                    if (actor.IsDashing)
                    {
                        return;
                    }
                    this.Bounce(deflectVelocity, normal, false);
                }
                // Any actor branch ends here, so the powerup and damage effects below are skipped.
                return;
            }
        }
        if (collider.CompareTag("Powerup"))
        {
            // Bounces away from the powerup's center using the current velocity.
            Bounce(velocity, (base.transform.position - collider.transform.position).normalized, false);
        }
        if (collider.CompareTag("DamageCollider"))
        {
            Actor actor = collider.transform.parent.GetComponent<Actor>();
            // Shows a ricochet effect against an actor other than the owner when AreOpponents does
            // not report that actor and the owner; no bounce is applied here.
            if (this.owner != null && this.owner != actor && !Singleton<GameManager>.Instance.AreOpponents(actor, this.owner))
            {
                Singleton<GameManager>.Instance.newVFXRico = Singleton<GameManager>.Instance.VFXRico.Spawn(transform.position, Quaternion.LookRotation(Vector3.forward, (collider.transform.position - transform.position).normalized));
                Singleton<GameManager>.Instance.newVFXRico.Emit(this.projectileColor, 90f);
            }
        }
    }

    /// <summary>
    /// A dropped projectile whose center lies on a moving floor is parented to it and carries its
    /// world position over, so it rides along. Interpolation history is reparented to match.
    /// </summary>
    public override void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.CompareTag("MovingFloor") && collider.OverlapPoint(transform.position))
        {
            if (movement == Movement.Dropped && !this.isFloatingOutOfBounds)
            {
                if (transform.parent == null || transform.parent != collider.transform)
                {
                    Transform oldparent = transform.parent;
                    this.transform.SetParent(collider.transform, true);
                    this.interpolatedTransform.ReparentPreviousTransforms(oldparent, collider.transform);
                }
            }
        }
    }

    /// <summary>
    /// Leaving a moving floor unparents the projectile, keeps its world position and reparents
    /// interpolation history. This happens only while the object is active.
    /// </summary>
    public override void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.CompareTag("MovingFloor") && this.gameObject.activeSelf)
        {
            Transform oldparent = transform.parent;
            transform.SetParent(null, true);
            this.interpolatedTransform.ReparentPreviousTransforms(oldparent);
        }
    }

    /// <summary>
    /// Waits the given number of frames, two by default, before the projectile can use a teleportal
    /// again.
    /// </summary>
    protected IEnumerator EnableTeleportalCollisionAfterFrames(int frames = 2)
    {
        for(int i = 0; i < frames; i++)
        {
            yield return null;
        }
        this.canUseTeleportal = true;
    }

    /// <summary>
    /// With vanish, the collider switches off for half a second before recycling. Otherwise all
    /// pending coroutines are stopped and the object is recycled at once.
    /// </summary>
    public virtual void GetPickedUp(bool vanish = false)
    {
        this.RemoveTrail();
        if (vanish)
        {
            StartCoroutine(this.Vanish());
        }
        else
        {
            StopAllCoroutines();
            gameObject.Recycle();
        }
    }


    /// <summary>
    /// The collider is re-enabled before recycling so a reused object starts with it on. Recycle
    /// runs only if the object is still active after the wait.
    /// </summary>
    public IEnumerator Vanish()
    {

        this.projectileCollider.enabled = false;
        yield return new WaitForSeconds(0.5f);
        this.projectileCollider.enabled = true;

        if (this.gameObject.activeSelf)
        {
            this.gameObject.Recycle();
        }
    }

    /// <summary>
    /// Switches the collider off for 0.02 real seconds, whatever the time scale.
    /// </summary>
    protected IEnumerator DisableColliderForOneFrame()
    {
        this.projectileCollider.enabled = false;
        yield return new WaitForSecondsRealtime(0.02f);
        this.projectileCollider.enabled = true;
    }

    /// <summary>
    /// Empty hooks; the teleport code calls RemoveTrail before moving and AddTrail after.
    /// </summary>
    protected virtual void RemoveTrail() { }
    protected virtual void AddTrail() { }

    /// <summary>
    /// Returns false here. A true result keeps owner collision off in FixedUpdate and in both hit
    /// handlers, and halves the dropped melee push.
    /// </summary>
    public virtual bool IsAnExplosive()
    {
        return false;
    }
}
