/*
 * Player variant whose Slice only forwards to the base slice.
 */
using UnityEngine;

public class CharacterPaddlePop : CharacterPlayer
{
    public override void Slice(Vector3 sliceVector)
    {
        base.Slice(sliceVector);
    }
}
