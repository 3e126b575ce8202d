/*
 * Milk character that spills when sliced or squished. A slice shows the liquid surface and starts
 * a coroutine that switches on the pour and splat effects, prints white decals at marker
 * transforms after 0.45 seconds, and hides the surface 0.1 seconds later. Squishing prints the
 * decals at once. While the actor is dead during play or a transition, the Color property is
 * near-white.
 */
using System.Collections;

using UnityEngine;

public class CharacterMilk : CharacterPlayer
{
    [Header("Death Effects")]
    public GameObject milkPourPFX;
    public GameObject milkSplatPFX;
    public GameObject liquidSurface;
    public Transform[] milkDecalPositions;
    public override bool IsSquished
    {
        get
        {
            return base.IsSquished;
        }
        set
        {
            // Decals are printed before the base setter runs.
            if (value)
            {
                this.PrintSpillDecals();
            }
            base.IsSquished = value;
        }
    }

    public override Color Color
    {
        get
        {
            if (this.actor != null && Singleton<GameManager>.Instance != null && this.actor.actorState == Actor.ActorState.Dead && (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing || Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionOut || Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionIn))
            {
                // Near-white is used while the dead actor's game is Playing, TransitionOut or
                // TransitionIn.
                return new Color(0.98f, 0.98f, 0.98f);
            }
            return base.Color;
        }
    }

    protected void Start()
    {
        this.milkPourPFX.SetActive(false);
        this.milkSplatPFX.SetActive(false);
        // The liquid surface is optional, while the pour and splat effects are not null-checked.
        if (this.liquidSurface != null)
        {
            this.liquidSurface.SetActive(false);
        }
    }

    public override void Reset()
    {
        base.Reset();
        this.milkPourPFX.SetActive(false);
        this.milkSplatPFX.SetActive(false);
    }

    public override void Slice(Vector3 sliceVector)
    {
        base.Slice(sliceVector);
        if (this.liquidSurface != null)
        {
            this.liquidSurface.SetActive(true);
        }
        base.StartCoroutine(this.SpillMilk());
    }

    private IEnumerator SpillMilk()
    {
        this.milkSplatPFX.SetActive(true);
        this.milkPourPFX.SetActive(true);
        yield return new WaitForSeconds(0.45f);
        // Subclasses that override PrintSpillDecals change what this step prints.
        this.PrintSpillDecals();
        yield return new WaitForSeconds(0.1f);
        if (this.liquidSurface != null)
        {
            this.liquidSurface.SetActive(false);
        }
        yield break;
    }

    protected virtual void PrintSpillDecals()
    {
        // No decals are printed while the actor is alive.
        if (this.actor != null && this.actor.actorState == Actor.ActorState.Alive)
        {
            return;
        }
        // True only in a deathmatch without player lives that is either not a team match or has
        // team revives off; each decal then gets lifetime 0.
        bool keepDecals = Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch && (!Singleton<SettingsManager>.Instance.teamMatch || !Singleton<SettingsManager>.Instance.MatchSettings.teamRevives) && !Singleton<SettingsManager>.Instance.PlayersHaveLives;
        for (int i = 0; i < this.milkDecalPositions.Length; i++)
        {
            // Milk decals use a fixed depth of -0.022 and plain white, whatever the Color property
            // returns.
            SplatDecal splatDecal = Singleton<DecalManager>.Instance.SpawnSplatDecal(null, new Vector3(this.milkDecalPositions[i].position.x, this.milkDecalPositions[i].position.y, -0.022f), this.milkDecalPositions[i].localRotation, Color.white);
            if (splatDecal != null)
            {
                splatDecal.SetLocalScale(this.milkDecalPositions[i].localScale);
                splatDecal.SetScaleInDuration(1f);
                if (keepDecals)
                {
                    splatDecal.lifetime = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the base faceplant with only the spill sound.
    /// </summary>
    protected override void Faceplant()
    {
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/spill_liquid", base.transform.position);
    }
}
