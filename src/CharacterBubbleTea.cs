/*
 * Extends the milk character with team-coloured liquid, hair that a hat can hide, and extra debris
 * pieces that fly off in a fan shortly after a slice. InitCharacter records each piece's local
 * position so Reset can put it back. A single stored coroutine handle lets Reset or a repeated
 * Slice cancel a fan that is still waiting. The Color property feeds the debris, the darkened
 * particle colours and the spill decals alike.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CharacterBubbleTea : CharacterMilk
{
    public Color teaLiquidColor;
    public GameObject[] hair;
    public DeathSlice[] extraSlices;
    /// <summary>
    /// Z coordinate given to every spill decal this class prints, in place of the fixed depth the
    /// milk base uses.
    /// </summary>
    protected float decalOffset = -0.024f;
    /// <summary>
    /// Filled by InitCharacter and read by index in Reset, so InitCharacter has to run first and
    /// the array must match extraSlices in length.
    /// </summary>
    private Vector3[] extraSlicesInitPos;
    /// <summary>
    /// Handle of the pending SliceAfterDelay run, kept so it can be stopped before a new one starts
    /// or when the character resets.
    /// </summary>
    private IEnumerator sliceCoroutine;
    public override Color Color
    {
        // Picks the colour by the actor's team alone: team 1 and team 2 get their team colours,
        // and any other team or no actor gets the default. This replaces the milk base's
        // white-when-dead colour.
        get
        {
            if (this.actor == null)
            {
                return this.colorDefault;
            }
            if (this.actor != null && this.actor.team == 1)
            {
                return this.colorTeamOne;
            }
            if (this.actor != null && this.actor.team == 2)
            {
                return this.colorTeamTwo;
            }
            return this.colorDefault;
        }
    }

    protected override void PrintSpillDecals()
    {
        // Nothing is printed while the actor is alive.
        if (this.actor != null && this.actor.actorState == Actor.ActorState.Alive)
        {
            return;
        }
        // True only in a deathmatch without player lives that is either not a team match or has
        // team revives off; in that case each decal's lifetime is set to 0.
        bool keepDecals = Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch && (!Singleton<SettingsManager>.Instance.teamMatch || !Singleton<SettingsManager>.Instance.MatchSettings.teamRevives) && !Singleton<SettingsManager>.Instance.PlayersHaveLives;
        for (int i = 0; i < this.milkDecalPositions.Length; i++)
        {
            // Each decal takes the x and y of its marker transform, this class's decalOffset as
            // depth, and the team colour; a null return just skips that marker.
            SplatDecal splatDecal = Singleton<DecalManager>.Instance.SpawnSplatDecal(null, new Vector3(this.milkDecalPositions[i].position.x, this.milkDecalPositions[i].position.y, this.decalOffset), this.milkDecalPositions[i].localRotation, this.Color);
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

    public override void AddHat(HatType targetHatType)
    {
        base.AddHat(targetHatType);
        for (int i = 0; i < this.hair.Length; i++)
        {
            // Hair visibility follows ShouldCurrentHatHideHair, checked after the base has set the
            // new hat.
            this.hair[i].SetActive(!this.ShouldCurrentHatHideHair());
        }
    }

    public override void RemoveCurrentHat()
    {
        base.RemoveCurrentHat();
        for (int i = 0; i < this.hair.Length; i++)
        {
            // With no hat nothing can hide the hair, so every hair object is shown.
            this.hair[i].SetActive(true);
        }
    }

    public override void ShowCurrentHat()
    {
        base.ShowCurrentHat();
        for (int i = 0; i < this.hair.Length; i++)
        {
            this.hair[i].SetActive(!this.ShouldCurrentHatHideHair());
        }
    }

    /// <summary>
    /// Hair is hidden only for a hat that is neither None nor a Crown, sits on the head and has
    /// hideHair set.
    /// </summary>
    private bool ShouldCurrentHatHideHair()
    {
        if (this._currentHat == null || this.hair == null)
        {
            return false;
        }
        if (this._currentHat.hatType == HatType.Crown || this._currentHat.hatType == HatType.None)
        {
            return false;
        }
        if (this._currentHat.hatAttachment == Hat.Attachment.Head && this._currentHat.hideHair)
        {
            return true;
        }
        return false;
    }

    public override void Reset()
    {
        base.Reset();
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlices[i].Reset();
            // Returns each piece to the local position recorded in InitCharacter.
            this.extraSlices[i].transform.localPosition = this.extraSlicesInitPos[i];
        }
        if (this.sliceCoroutine != null)
        {
            // Stops a fan that is still waiting, so no pieces are thrown after the reset.
            base.StopCoroutine(this.sliceCoroutine);
        }
    }

    public override void InitCharacter(Character.CharacterMode mode)
    {
        // Positions are captured before base.InitCharacter runs.
        this.extraSlicesInitPos = new Vector3[this.extraSlices.Length];
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlicesInitPos[i] = this.extraSlices[i].transform.localPosition;
        }
        base.InitCharacter(mode);
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            // Debris takes whatever colour the Color property gives at init time, and each piece
            // ignores collisions with the actor's own physics collider.
            this.extraSlices[i].InitDebris(this.Color);
            if (this.actor != null)
            {
                Physics2D.IgnoreCollision(this.extraSlices[i].GetComponent<Collider2D>(), this.actor.physicsCollider);
            }
        }
    }

    public override void Slice(Vector3 sliceVector)
    {
        // The particle colour is the character colour with its HSB brightness lowered by 0.36, so
        // the splash reads darker than the body.
        HSBColor hscolor = HSBColor.FromColor(this.Color);
        hscolor.b -= 0.36f;
        Color color = HSBColor.ToColor(hscolor);
        ParticleSystem.MainModule main;
        ParticleSystem splatParticles = this.milkSplatPFX.GetComponent<ParticleSystem>();
        if (splatParticles != null)
        {
            main = splatParticles.main;
            main.startColor = color;
        }
        ParticleSystem pourParticles = this.milkPourPFX.GetComponent<ParticleSystem>();
        if (pourParticles != null)
        {
            main = pourParticles.main;
            main.startColor = color;
            // GetComponentsInChildren also returns the root system, and child systems are
            // recoloured only when the root has a particle system.
            foreach (ParticleSystem particleSystem in this.milkPourPFX.GetComponentsInChildren<ParticleSystem>())
            {
                main = particleSystem.main;
                main.startColor = color;
            }
        }
        // The base slice runs after the recolouring, so the spill effects it switches on already
        // use the dark colour.
        base.Slice(sliceVector);
        if (this.sliceCoroutine != null)
        {
            // A second slice cancels the previous pending fan instead of running two.
            base.StopCoroutine(this.sliceCoroutine);
        }
        this.sliceCoroutine = this.SliceAfterDelay(0.8f);
        base.StartCoroutine(this.sliceCoroutine);
    }

    private IEnumerator SliceAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        float angle = 3f;
        Vector3 sliceVector = -(this.actor != null ? this.actor.transform : base.transform).up;
        // The fan is centred on the actor's down direction. With three pieces the start is rotated
        // by -(3+2)*3/2 = -7.5 degrees. Each step then adds 3*(i+1) degrees to the already rotated
        // vector, giving -4.5, 1.5 and 10.5 degrees.
        sliceVector = Quaternion.AngleAxis((float)(this.extraSlices.Length + 2) * angle * -0.5f, Vector3.forward) * sliceVector;
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            sliceVector = Quaternion.AngleAxis(angle * (float)(i + 1), Vector3.forward) * sliceVector;
            this.extraSlices[i].Slice(sliceVector);
            // Pieces leave 0.05 seconds apart.
            yield return new WaitForSeconds(0.05f);
        }
        yield break;
    }

    public override void EvaporateSlice()
    {
        base.EvaporateSlice();
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            // Only pieces that are still active get a burst effect at their position.
            if (this.extraSlices[i].gameObject.activeSelf)
            {
                Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SpawnBurst, this.extraSlices[i].transform.position, null);
            }
        }
    }
}
