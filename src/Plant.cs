/*
 * Simulates a plant that tilts when bumped and can be cut or set burning. OnTriggerStay2D ranks
 * what touches it and records a push strength and direction; explosions instead cut the plant or
 * add burn time. Update, on staggered frames, checks for fire and ice cells and drains burnHealth
 * while burnTime lasts. Once burnHealth is gone, Update calls CatchFire, and it also eases the
 * trunk's tilt back to zero. DetectDeath feeds the same tilt path from outside. Cut hides the
 * trunk and disables the collider, and once isCut is set, further disturbance and burning are
 * ignored.
 */
using UnityEngine;

public class Plant : CollisionBehaviour
{

    /// <summary>
    /// Values rise in priority: death outranks melee, which outranks dash, then player, then
    /// projectile. OnTriggerStay2D ignores any contact ranked below the type already recorded for
    /// the current frame.
    /// </summary>
    public enum DisturberType
    {
        none,
        projectile,
        player,
        dash,
        melee,
        death
    }

    [Header("General")]
    public Transform trunkTransform;
    /// <summary>
    /// Euler angles the trunk eases toward; they are rebuilt on each tilt update.
    /// </summary>
    [SerializeField] private Vector3 targetRotation = Vector3.zero;

    [Header("Tilt")]
    public Vector3 initRotation = Vector3.zero;
    public float tiltDuration = 1f;

    [Header("Disturbance")]
    [SerializeField] private Vector3 disturbDirection;
    public float disturbAmt;
    /// <summary>
    /// Time elapsed in the settle-back phase after the strongest push.
    /// </summary>
    private float tiltTimer;
    /// <summary>
    /// A tilt factor of 1 maps to 25 degrees of trunk rotation.
    /// </summary>
    private float maxTilt = 25f;
    /// <summary>
    /// While true, Update skips tilt work; each disturbance clears it and a finished settle sets it
    /// again.
    /// </summary>
    private bool isAtRest = true;
    /// <summary>
    /// Current tilt strength, from 0 at rest up to the largest push seen. While it is nonzero, tilt
    /// updates run every frame instead of every plantUpdateFrame frames.
    /// </summary>
    [SerializeField] public float tiltFactor;
    /// <summary>
    /// The highest-ranked disturber since the last tilt update; it is reset to none after each
    /// update.
    /// </summary>
    private DisturberType disturberType;
    public DisturberType lastDisturberType;

    private Actor disturberActor;
    private Projectile disturberProjectile;

    private Vector3 lastDisturbDirection;
    private float maxDisturbAmt;

    private bool isCut;

    private float growthTimer;
    private float growthDuration = 0.25f;

    public Collider2D plantCollider;
    public bool isAutumnPlant;

    [Header("Burning")]
    public float burnHealth = 0.4f;
    public float burnTime;
    private bool isBurnt;

    private Actor fireOwner;
    private int fireSpread = 1;

    [Header("Art")]
    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;
    public Mesh[] plantMeshes;
    private Transform plantTransform;

    /// <summary>
    /// These are static, so every plant shares the intervals; each plant's Start sets them again.
    /// </summary>
    [SerializeField] private static int plantUpdateFrame;
    [SerializeField] private static int cellUpdateFrame;
    /// <summary>
    /// A per-plant frame counter, seeded randomly so that plants do their cell checks on different
    /// frames.
    /// </summary>
    [SerializeField] private int currentFrame;

    private void Start()
    {
        plantTransform = transform;

        if (plantCollider == null)
        {
            plantCollider = GetComponent<Collider2D>();
        }

        isBurnt = false;
        isCut = false;

        // The int overload of Random.Range excludes the upper bound, so every index is valid, but
        // plantMeshes must not be empty.
        meshFilter.mesh = plantMeshes[Random.Range(0, plantMeshes.Length)];

        plantUpdateFrame = 3;
        cellUpdateFrame = 30;

        // The starting value falls between 1 and 29, which spreads plants across the 30-frame
        // check cycle.
        currentFrame = Random.Range(1, Mathf.Max(plantUpdateFrame, cellUpdateFrame));

        if (Singleton<SettingsManager>.Instance.currentPlatform != SettingsManager.Platform.Switch)
        {
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }
    }

    private void Update()
    {
        // The counter wraps to 1 instead of letting the increment overflow.
        if (currentFrame >= int.MaxValue)
        {
            currentFrame = 1;
        }
        else
        {
            currentFrame++;
        }

        // Every 30th frame the plant samples cells, with time scaled by the interval; at 60 fps
        // each check counts about 0.5 s. Fire is checked before ice, so a plant touching both
        // burns.
        if (currentFrame % cellUpdateFrame == 0)
        {
            if (Singleton<CellManager>.Instance.IsPositionTouchingCellType(transform.position, CellManager.CellType.Fire, false))
            {
                Burn(Time.deltaTime * cellUpdateFrame);
            }
            else if (Singleton<CellManager>.Instance.IsPositionTouchingCellType(transform.position, CellManager.CellType.Ice, false))
            {
                Cut(true);
            }

            // At 60 fps one check subtracts about 0.5, so the default burnHealth of 0.4 is used up
            // at the first check that finds burn time.
            if (burnTime > 0)
            {
                burnHealth -= Time.deltaTime * cellUpdateFrame;
                burnTime -= Time.deltaTime * cellUpdateFrame;
            }
        }

        // This is checked every frame. When the game is Playing, CatchFire ends by cutting the
        // plant, so ignition happens once.
        if ((burnHealth <= 0) && (!isCut))
        {
            CatchFire();
        }

        // At rest, tilt work runs every third frame; while the plant is still tilted, it runs
        // every frame.
        if ((currentFrame % plantUpdateFrame != 0) &&
            (tiltFactor == 0))
        {
            return;
        }

        // tilt the trunk
        // return because this is all when tilted
        if (isAtRest || isCut || isBurnt)
        {
            return;
        }

        float tiltSpeed = 20f;

        // A push stronger than the current tilt restarts the tilt at full strength, with a
        // duration and snap speed set by type. For example, a melee push of 1.333 lasts about 0.27
        // s at speed 35.
        if (disturbAmt > tiltFactor)
        {
            maxDisturbAmt = disturbAmt;
            tiltFactor = disturbAmt;

            switch (disturberType)
            {
                case DisturberType.death:
                    tiltSpeed = 50f;
                    tiltDuration = disturbAmt;
                    break;
                case DisturberType.player:
                    tiltDuration = disturbAmt * 0.25f;
                    break;
                case DisturberType.melee:
                    tiltSpeed = 35f;
                    tiltDuration = disturbAmt * 0.2f;
                    break;
                case DisturberType.projectile:
                case DisturberType.dash:
                    tiltSpeed = 50f;
                    tiltDuration = disturbAmt * 0.4f;
                    break;
            }

            tiltTimer = 0f;
            lastDisturbDirection = disturbDirection;
        }
        else
        {
            // With no stronger push, the tilt eases from maxDisturbAmt down to zero over
            // tiltDuration, and then the plant rests.
            disturbAmt = 0f;

            if (tiltTimer <= tiltDuration)
            {
                tiltTimer += Time.deltaTime;
                tiltFactor = Mathf.Lerp(maxDisturbAmt, 0f, Easing.EaseOut(tiltTimer / tiltDuration));
            }
            else
            {
                tiltFactor = 0f;
                isAtRest = true;
            }

            if (tiltTimer >= tiltDuration)
            {
                maxDisturbAmt = 0f;
            }
        }

        // applies neg(x) and y modifications via 2d vector swap
        targetRotation = new Vector2(-lastDisturbDirection.y, lastDisturbDirection.x) * tiltFactor * maxTilt;
        // Each update moves a fraction Time.deltaTime * tiltSpeed of the remaining way. For
        // example, a push direction of (1, 0) at tilt factor 1 targets 25 degrees about local y.
        trunkTransform.localRotation = Quaternion.Lerp(trunkTransform.localRotation, Quaternion.Euler(targetRotation), Time.deltaTime * tiltSpeed);

        // dead things do not live forever
        disturberType = DisturberType.none;
    }

    /// <summary>
    /// Forces the top-ranked type with a fixed push of 1.75, pointing from the plant toward the
    /// given position.
    /// </summary>
    public void DetectDeath(Vector3 position)
    {
        if ((trunkTransform != null) && (plantTransform != null))
        {
            isAtRest = false;
            disturberType = DisturberType.death;
            disturbDirection = trunkTransform.InverseTransformDirection(((position - plantTransform.position)).normalized);
            disturbAmt = 1.75f;
        }
    }

    /// <summary>
    /// This runs for each overlapping collider on every physics step, so contacts compete; the
    /// highest rank wins until Update resets disturberType.
    /// </summary>
    public override void OnTriggerStay2D(Collider2D collider)
    {
        if (isCut || isBurnt)
        {
            return;
        }

        // determine the type of disturber for prioritisation
        DisturberType newDisturberType = DisturberType.none;

        if (collider.CompareTag("ExplosionFire"))
        {
            Explosion explosion = collider.GetComponent<Explosion>();

            if ((explosion != null) && (explosion.owner != null))
            {
                // Only explosions with an owner add burn time, and that owner is kept for any fire
                // the plant later spawns.
                Burn(2.66f, explosion.owner);
            }

            return;
        }
        else if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFreeze"))
        {
            Cut(true);
            return;
        }
        else if (collider.CompareTag("MeleeCollider"))
        {
            newDisturberType = DisturberType.melee;
        }
        else if (collider.CompareTag("Player") || collider.CompareTag("Enemy"))
        {
            disturberActor = collider.GetComponent<Actor>();

            if ((disturberActor != null) && (disturberActor.IsDashing || disturberActor.isLunging))
            {
                newDisturberType = DisturberType.dash;
            }
            else if (disturberActor != null)
            {
                newDisturberType = DisturberType.player;
            }
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            newDisturberType = DisturberType.projectile;
        }

        // Lower-ranked contacts are ignored, while an equal rank overwrites the earlier one.
        if (newDisturberType < disturberType)
        {
            return;
        }

        disturberType = newDisturberType;

        if ((trunkTransform == null) || (plantTransform == null))
        {
            isAtRest = true;
            return;
        }

        switch (disturberType)
        {
            case DisturberType.melee:
                disturbDirection = trunkTransform.InverseTransformDirection(((collider.transform.position - plantTransform.position)).normalized);
                disturbAmt = 1.333f;
                break;
            case DisturberType.dash:
                disturbAmt = 1f;
                disturbDirection = trunkTransform.InverseTransformDirection((collider.transform.position - plantTransform.position));
                break;
            case DisturberType.player:
                // A walking actor counts only above speed 5. The push is the speed as a fraction
                // of walkVelocity, capped at 1, so a speed of 6 with walkVelocity 8 gives 0.75.
                if (disturberActor.velocity.magnitude > 5.0f)
                {
                    disturbAmt = Mathf.Clamp01(disturberActor.velocity.magnitude / disturberActor.walkVelocity);
                }
                else
                {
                    disturbAmt = 0;
                }

                disturbDirection = trunkTransform.InverseTransformDirection((collider.transform.position - plantTransform.position)).normalized;
                break;
            case DisturberType.projectile:
                disturberProjectile = collider.GetComponent<Projectile>();

                // Dropped or squished projectiles leave the push at 0, which cannot start a new
                // tilt.
                if ((disturberProjectile != null) && (disturberProjectile.movement != Projectile.Movement.Dropped) && (disturberProjectile.movement != Projectile.Movement.Squished))
                {
                    disturbAmt = 1f;
                    disturbDirection = trunkTransform.InverseTransformDirection((collider.transform.position - plantTransform.position)).normalized;
                }
                else
                {
                    disturbAmt = 0;
                }
                break;
        }

        // A contact is recorded only if its push at least matches the current tilt.
        if (disturbAmt >= tiltFactor)
        {
            lastDisturberType = disturberType;
        }

        isAtRest = false;
    }

    /// <summary>
    /// Ice cells, non-fire explosions and CatchFire all end the plant through here; repeat calls do
    /// nothing.
    /// </summary>
    public void Cut(bool spawnLeafLitter = false)
    {
        if (isCut)
        {
            return;
        }

        isCut = true;

        if (spawnLeafLitter)
        {
            // The leaf burst is placed 3 units toward negative z from the trunk.
            Singleton<CellManager>.Instance.PlayLeafBurstPFXAt(trunkTransform.position + new Vector3(0f, 0f, -3f), isAutumnPlant);
        }

        trunkTransform.gameObject.SetActive(false);
        plantCollider.enabled = false;
    }

    public void Burn(float lifetime)
    {
        if (isCut || isBurnt)
        {
            return;
        }

        // Burn time accumulates, so repeated fire contacts extend the burning.
        burnTime += lifetime;
    }

    public void Burn(float lifetime, Actor fireOwner)
    {
        if (isCut || isBurnt)
        {
            return;
        }

        burnTime += lifetime;
        this.fireOwner = fireOwner;
    }

    /// <summary>
    /// Outside the Playing state this does nothing and the plant stays uncut, so Update calls it
    /// again every frame until play resumes.
    /// </summary>
    private void CatchFire()
    {
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
        {
            // obtain the scorch owner; a plant set alight by Burn keeps the owner it was given
            if (Singleton<CellManager>.Instance.IsPositionTouchingCellType(transform.position, CellManager.CellType.Fire, out Actor cellOwner, false))
                fireOwner = cellOwner;

            // register the new scorch at this point
            Vector3 spawnPos = transform.position + new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f), 0f);
            // The scorch lands within 0.25 of the plant on each axis, with a lifetime value
            // between 1.25 and 1.5.
            Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Fire, spawnPos, Random.Range(1.25f, 1.5f), fireOwner, false);

            // play pfx
            Singleton<CellManager>.Instance.PlayFirePFXAt(transform.position - new Vector3(0, 0, 3));
            Singleton<CellManager>.Instance.SetPlantOnFire();

            // code to spawn other plants on fire if they're nearby
            if (Chance.PercentageTrue(60.0f))
            {
                int finalAmt = Random.Range(0, fireSpread - 1);

                for (int i = 0; i < finalAmt; i++)
                {
                    // pick random point within grass area
                    spawnPos = transform.position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0f);

                    // check the point is not already on fire
                    if ((!Physics2D.OverlapPoint(spawnPos, 1 << LayerMask.NameToLayer("Fire"))) &&
                        (Singleton<LevelManager>.Instance.CanFireSpawnAt(spawnPos)))
                    {
                        // A point is skipped if a Fire-layer collider already covers it or if
                        // LevelManager rejects it.
                        Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Fire, spawnPos, Random.Range(1.25f, 1.5f), fireOwner, true);
                    }
                }
            }

            // Cutting without leaf litter ends the plant, so CatchFire cannot run for it again.
            Cut();
        }
    }
}
