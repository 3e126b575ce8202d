/*
 * Coffee character that spills liquid when sliced or squished. Pieces fly along per-piece vectors
 * set on the object, the pour and splat effects switch on, and after a short wait coffee-coloured
 * decals are printed at marker transforms. While the actor is dead during play or a transition,
 * the Color property returns the coffee colour. Start and Reset keep both effects off until a
 * slice, and the optional splat effect is null-checked in Start, Reset and SpillCoffee.
 */
using System;
using System.Collections;

using UnityEngine;

public class CharacterCoffee : CharacterPlayer
{
    /// <summary>
    /// Z depth for spill decals; subclasses may change it before printing.
    /// </summary>
    protected float decalOffset = -0.02f;
    [Header("Death Effects")]
    public DeathSlice[] extraSlices;
    /// <summary>
    /// Local-space directions: entry 0 is the main body's and entry i+1 belongs to extraSlices[i],
    /// so this array needs one more entry than extraSlices.
    /// </summary>
    public Vector2[] sliceVectors;
    public GameObject milkPourPFX;
    public GameObject milkSplatPFX;
    public Transform[] milkDecalPositions;
    public Color coffeeLiquidColor;
    private Vector3[] extraSlicesInitPos;
    public override bool IsSquished
    {
        get
        {
            return base.IsSquished;
        }
        set
        {
            // Squishing prints the decals before the base state changes, because PrintSpillDecals
            // skips them while the actor is alive.
            if (value)
            {
                this.PrintSpillDecals();
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/sliced_coffee", base.transform.position);
            }
            base.IsSquished = value;
        }
    }

    public override Color Color
    {
        get
        {
            // Coffee colour applies only when the actor is dead and the game is Playing,
            // TransitionOut or TransitionIn; otherwise the base colour is returned.
            if (this.actor != null && Singleton<GameManager>.Instance != null && this.actor.actorState == Actor.ActorState.Dead && (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing || Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionOut || Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionIn))
            {
                return this.coffeeLiquidColor;
            }
            return base.Color;
        }
    }

    protected virtual void Start()
    {
        this.milkPourPFX.SetActive(false);
        if (this.milkSplatPFX != null)
        {
            this.milkSplatPFX.SetActive(false);
        }
    }

    public override void Reset()
    {
        base.Reset();
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlices[i].Reset();
            this.extraSlices[i].transform.localPosition = this.extraSlicesInitPos[i];
        }
        this.milkPourPFX.SetActive(false);
        if (this.milkSplatPFX != null)
        {
            this.milkSplatPFX.SetActive(false);
        }
    }

    public override void InitCharacter(Character.CharacterMode mode)
    {
        this.extraSlicesInitPos = new Vector3[this.extraSlices.Length];
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlicesInitPos[i] = this.extraSlices[i].transform.localPosition;
        }
        base.InitCharacter(mode);
        // Debris colour and collision ignoring are set up only when an actor exists.
        if (this.actor != null)
        {
            for (int i = 0; i < this.extraSlices.Length; i++)
            {
                this.extraSlices[i].InitDebris(this.Color);
                Physics2D.IgnoreCollision(this.extraSlices[i].GetComponent<Collider2D>(), this.actor.physicsCollider);
            }
        }
    }

    public override void Slice(Vector3 sliceVector)
    {
        // The incoming direction is discarded: the main body flies along sliceVectors[0], turned
        // into world space by this transform.
        sliceVector = base.transform.TransformDirection(this.sliceVectors[0]);
        base.Slice(sliceVector);
        bool flag = Chance.PercentageTrue(50f);
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            Vector3 extraSliceVector = this.sliceVectors[i + 1];
            // Each extra piece's vector gets a random tilt of up to 15 degrees either way around z
            // before it is converted to world space.
            extraSliceVector = VectorExt.RotatePointAroundPivot(extraSliceVector, Vector3.zero, new Vector3(0f, 0f, UnityEngine.Random.Range(-15f, 15f)));
            this.extraSlices[i].Slice(base.transform.TransformDirection(extraSliceVector));
        }
        // The spill runs as a coroutine so that the decals print a moment after the effects start.
        base.StartCoroutine(this.SpillCoffee());
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/sliced_coffee", base.transform.position);
    }

    public override void EvaporateSlice()
    {
        base.EvaporateSlice();
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            if (this.extraSlices[i].gameObject.activeSelf)
            {
                Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SpawnBurst, this.extraSlices[i].transform.position, null);
            }
        }
    }

    protected virtual IEnumerator SpillCoffee()
    {
        if (this.milkSplatPFX != null)
        {
            this.milkSplatPFX.SetActive(true);
        }
        this.milkPourPFX.SetActive(true);
        // Decals wait 0.05 seconds after the effects switch on.
        yield return new WaitForSeconds(0.05f);
        this.PrintSpillDecals();
        yield break;
    }

    /// <summary>
    /// Replaces the base faceplant with only the liquid-spill sound.
    /// </summary>
    protected override void Faceplant()
    {
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/spill_liquid", base.transform.position);
    }

    protected virtual void PrintSpillDecals()
    {
        if (this.actor != null && this.actor.actorState == Actor.ActorState.Alive)
        {
            return;
        }
        // True only in a deathmatch without player lives that is either not a team match or has
        // team revives off; each decal then gets lifetime 0.
        bool keepDecals = Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch && (!Singleton<SettingsManager>.Instance.teamMatch || !Singleton<SettingsManager>.Instance.MatchSettings.teamRevives) && !Singleton<SettingsManager>.Instance.PlayersHaveLives;
        for (int i = 0; i < this.milkDecalPositions.Length; i++)
        {
            // Decals use coffeeLiquidColor rather than the Color property, and sit at decalOffset
            // depth.
            SplatDecal splatDecal = Singleton<DecalManager>.Instance.SpawnSplatDecal(null, new Vector3(this.milkDecalPositions[i].position.x, this.milkDecalPositions[i].position.y, this.decalOffset), this.milkDecalPositions[i].localRotation, this.coffeeLiquidColor);
            if (splatDecal != null)
            {
                splatDecal.SetLocalScale(this.milkDecalPositions[i].localScale);
                splatDecal.SetScaleInDuration(0.85f);
                if (keepDecals)
                {
                    splatDecal.lifetime = 0f;
                }
            }
        }
    }
}
