using UnityEngine;

/// <summary>
/// A piece of a character cut off by a slice. It waits hidden on the model, is thrown off when
/// the character is sliced and goes back in place when the character is reset.
/// </summary>
public class DeathSlice : Debris3D
{
    private Quaternion restLocalRotation;
    private bool isThrown;

    /// <summary>
    /// Tints the piece in the character's colour and hides it until a slice.
    /// </summary>
    public void InitDebris(Color color)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.material.color = color;
        }
        gameObject.SetActive(false);
    }

    public void Slice(Vector3 sliceVector)
    {
        if (!isThrown)
        {
            restLocalRotation = transform.localRotation;
            isThrown = true;
        }
        gameObject.SetActive(true);
        ApplyForce(sliceVector);
    }

    /// <summary>
    /// Hides the piece and undoes its spin; the character puts it back at its place.
    /// </summary>
    public void Reset()
    {
        Stop();
        if (isThrown)
        {
            transform.localRotation = restLocalRotation;
            isThrown = false;
        }
        gameObject.SetActive(false);
    }
}
