/*
 * Carrot variant that throws its extra pieces along the slice direction, turning it once by -10
 * degrees at the second piece.
 */
using UnityEngine;

public class CharacterChocolate : CharacterCarrot
{
    protected override void SliceExtraSlices(Vector3 sliceVector)
    {
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            if (i == 1)
            {
                sliceVector = Quaternion.AngleAxis(-5f * (float)(i + 1), Vector3.forward) * sliceVector;
            }
            this.extraSlices[i].Slice(sliceVector);
        }
    }
}
