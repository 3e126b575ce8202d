/*
 * A plain holder for the totem fill's transform, renderer and fill amount, starting as null and
 * zero.
 */
using UnityEngine;

public class GoldenTotemFill
{
    public Transform transform;
    public Renderer renderer;
    public float fillAmount;

    public GoldenTotemFill()
    {
        transform = null;
        renderer = null;
        fillAmount = 0f;
    }
}
