/*
 * Carrot variant that spreads up to three extra pieces evenly around the actor's down direction.
 */
using UnityEngine;

public class CharacterGrapes : CharacterCarrot
{
    protected override void SliceExtraSlices(Vector3 sliceVector)
    {
        float[] angles = new float[]
        {
            0f,
            120f,
            240f
        };
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            // Each piece uses a fixed angle of 0, 120 or 240 degrees from the down vector, so the
            // incoming direction is ignored.
            sliceVector = Quaternion.AngleAxis(angles[i], Vector3.forward) * -(this.actor != null ? this.actor.transform : base.transform).up;
            this.extraSlices[i].Slice(sliceVector);
        }
    }
}
