/*
 * Player character with extra debris pieces that are thrown along with the base slice, and hair
 * that a head hat can hide. InitCharacter stores each piece's starting local position and Reset
 * restores it. Slice hands the direction to a virtual SliceExtraSlices, which subclasses replace
 * to change the spread. The IsSliced setter swaps the normal and sliced body parts.
 */
using UnityEngine;

public class CharacterCarrot : CharacterPlayer
{
    public DeathSlice[] extraSlices;
    public GameObject[] hair;
    private Vector3[] extraSlicesInitPos;
    public override bool IsSliced
    {
        get
        {
            return base.IsSliced;
        }
        set
        {
            // Setting true shows only the sliced body objects, and setting false shows only the
            // normal ones.
            base.IsSliced = value;
            for (int i = 0; i < this.bodyNormal.Length; i++)
            {
                this.bodyNormal[i].SetActive(!value);
            }
            for (int j = 0; j < this.bodySliced.Length; j++)
            {
                this.bodySliced[j].SetActive(value);
            }
            // On un-slicing with a hair-hiding hat, ShowCurrentHat runs again, which re-applies
            // the hat and hides the hair.
            if (!value && this.ShouldCurrentHatHideHair())
            {
                this.ShowCurrentHat();
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlices[i].Reset();
            // Relies on extraSlicesInitPos from InitCharacter, so InitCharacter must have run
            // first.
            this.extraSlices[i].transform.localPosition = this.extraSlicesInitPos[i];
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
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlices[i].InitDebris(this.Color);
            if (this.actor != null)
            {
                // Pieces ignore collisions with the actor's own physics collider.
                Physics2D.IgnoreCollision(this.extraSlices[i].GetComponent<Collider2D>(), this.actor.physicsCollider);
            }
        }
    }

    public override void Slice(Vector3 sliceVector)
    {
        base.Slice(sliceVector);
        this.SliceExtraSlices(sliceVector);
    }

    protected virtual void SliceExtraSlices(Vector3 sliceVector)
    {
        // One coin flip picks the turn direction for the whole fan.
        float d = (!Chance.PercentageTrue(50f)) ? -5f : 5f;
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            // Rotation accumulates because each step turns the already rotated vector by d*(i+1):
            // with d = 5 the pieces end up 5, 15 and 30 degrees from the incoming vector.
            sliceVector = Quaternion.AngleAxis(d * (float)(i + 1), Vector3.forward) * sliceVector;
            this.extraSlices[i].Slice(sliceVector);
        }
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

    public override void AddHat(HatType targetHatType)
    {
        base.AddHat(targetHatType);
        for (int i = 0; i < this.hair.Length; i++)
        {
            this.hair[i].SetActive(!this.ShouldCurrentHatHideHair());
        }
    }

    public override void RemoveCurrentHat()
    {
        base.RemoveCurrentHat();
        for (int i = 0; i < this.hair.Length; i++)
        {
            // Removing the hat always brings every hair object back.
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
    /// Returns true only for a head-attached hat that is neither Crown nor None and has hideHair
    /// set. No hat or no hair array gives false.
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
}
