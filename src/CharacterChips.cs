/*
 * Chips character whose slice does not call the base slice. Instead it flags the sliced state,
 * drops the hat, and starts the faceplant and a sliced particle effect. After 0.9 seconds it hides
 * the whole-bag model and throws every extra piece. The pending coroutine handle lets Reset or
 * another Slice cancel that delayed throw, and Reset also restores the bag, the piece positions
 * and the particles.
 */
using System.Collections;

using UnityEngine;

public class CharacterChips : CharacterPlayer
{
    public GameObject chipsNormal;
    public DeathSlice[] extraSlices;
    public ParticleSystem slicedPFX;
    /// <summary>
    /// Written by InitCharacter and read by index in Reset.
    /// </summary>
    private Vector3[] extraSlicesInitPos;
    private IEnumerator sliceCoroutine;
    public override void Reset()
    {
        base.Reset();
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlices[i].Reset();
            this.extraSlices[i].transform.localPosition = this.extraSlicesInitPos[i];
        }
        // Cancels a throw that is still waiting, so the bag is not hidden after the reset.
        if (this.sliceCoroutine != null)
        {
            base.StopCoroutine(this.sliceCoroutine);
        }
        this.chipsNormal.SetActive(true);
        // Clear removes any particles left over from the last slice.
        this.slicedPFX.Clear();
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
                Physics2D.IgnoreCollision(this.extraSlices[i].GetComponent<Collider2D>(), this.actor.physicsCollider);
            }
        }
    }

    public override void Slice(Vector3 sliceVector)
    {
        // The animator flag is set only while the actor is alive.
        if (this.actor != null && this.actor.actorState == Actor.ActorState.Alive)
        {
            this.anim.SetBool("IsSliced", true);
        }
        this.IsSliced = true;
        this.LoseCurrentHat(sliceVector);
        base.StartCoroutine(this.DelayFaceplant());
        // A repeated slice restarts the 0.9-second delay instead of adding a second throw.
        if (this.sliceCoroutine != null)
        {
            base.StopCoroutine(this.sliceCoroutine);
        }
        this.sliceCoroutine = this.SliceAfterDelay(0.9f);
        base.StartCoroutine(this.sliceCoroutine);
        this.slicedPFX.Play();
    }

    private IEnumerator SliceAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // The bag model disappears at the moment the pieces fly.
        this.chipsNormal.SetActive(false);
        // Every piece is thrown straight down relative to the actor (or the model itself when it
        // has none), all in the same direction.
        Vector3 v = -(this.actor != null ? this.actor.transform : base.transform).up;
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            this.extraSlices[i].Slice(v);
        }
        yield break;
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
}
