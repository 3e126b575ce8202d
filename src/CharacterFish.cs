/*
 * Eggplant variant that also drives a mouth plate from the facial-expression sheet. It hides its
 * limbs and melee discs while falling, and shows them again on reset or when a fall is saved.
 */
using UnityEngine;

public class CharacterFish : CharacterEggplant
{
    [Header("Fish")]
    public Renderer mouthPlate;
    public GameObject[] limbs;
    protected MaterialPropertyBlock mouthplatePropertyBlock;
    public override void SetFaceSheetOffset(FacialExpression expression)
    {
        base.SetFaceSheetOffset(expression);
        float gridSize = 4f;
        // Expressions index a 4 by 4 sheet with rows counted from the top: expression 6 gives
        // column 2 and row 1, so the offset is (0.5, 0.5).
        float column = (float)expression % gridSize;
        float row = Mathf.Floor((float)expression / gridSize);
        Vector2 offset = new Vector2(column / gridSize, (gridSize - 1f) / gridSize - row / gridSize);
        // The property block is created once and reused for later expressions.
        if (this.mouthplatePropertyBlock == null)
        {
            this.mouthplatePropertyBlock = new MaterialPropertyBlock();
        }
        this.mouthplatePropertyBlock.SetVector("_MainTex_ST", new Vector4(0.25f, 0.25f, offset.x, offset.y));
        this.mouthPlate.SetPropertyBlock(this.mouthplatePropertyBlock);
    }

    public override void Reset()
    {
        base.Reset();
        this.ShowLimbs();
    }

    public override void FallSaved()
    {
        base.FallSaved();
        this.ShowLimbs();
    }

    private void HideLimbs()
    {
        foreach (GameObject limb in this.limbs)
        {
            limb.SetActive(false);
        }
        this.SetMeleeDiscs(0);
    }

    private void ShowLimbs()
    {
        foreach (GameObject limb in this.limbs)
        {
            limb.SetActive(true);
        }
        if (this.actor != null)
        {
            Player player = this.actor as Player;
            if (player != null)
            {
                // The disc count is restored from the player's current HasDiscs.
                this.SetMeleeDiscs(player.HasDiscs);
            }
        }
    }

    public override void StartFalling()
    {
        base.StartFalling();
        this.HideLimbs();
    }

    public override void SetMeleeDiscs(int numDiscs)
    {
        // While the actor is falling, any request is turned into 0 discs.
        if (this.actor != null && this.actor.actorState == Actor.ActorState.Falling)
        {
            base.SetMeleeDiscs(0);
        }
        else
        {
            base.SetMeleeDiscs(numDiscs);
        }
    }
}
