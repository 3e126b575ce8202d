/*
 * Coffee variant with its own slice sound, and spill decals printed at a depth of -0.26.
 */
using System;

using UnityEngine;

public class CharacterHotSauce : CharacterCoffee
{
    public override void Slice(Vector3 sliceVector)
    {
        sliceVector = base.transform.TransformDirection(this.sliceVectors[0]);
        base.Slice(sliceVector);
        bool flag = Chance.PercentageTrue(50f);
        for (int i = 0; i < this.extraSlices.Length; i++)
        {
            Vector3 extraSliceVector = this.sliceVectors[i + 1];
            extraSliceVector = VectorExt.RotatePointAroundPivot(extraSliceVector, Vector3.zero, new Vector3(0f, 0f, UnityEngine.Random.Range(-15f, 15f)));
            this.extraSlices[i].Slice(base.transform.TransformDirection(extraSliceVector));
        }
        base.StartCoroutine(this.SpillCoffee());
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/sliced_hotsauce", base.transform.position);
    }

    protected override void PrintSpillDecals()
    {
        // The new depth is written to the inherited field, so it stays -0.26 for every later decal
        // on this character.
        base.decalOffset = -0.26f;
        base.PrintSpillDecals();
    }
}
