using UnityEngine;

/// <summary>
/// A hat a character wears on one of its joints. A death can knock it off: it then leaves the
/// joint, flies in an arc and lands on the floor, until the character puts it back on.
/// </summary>
public class Hat : MonoBehaviour
{
    /// <summary>
    /// Where the hat sits; only hats on the head can hide the hair.
    /// </summary>
    public enum Attachment
    {
        Head,
        Hip
    }

    public HatType hatType;
    public Attachment hatAttachment;
    public bool hideHair;
    /// <summary>
    /// Tall hats poke out of plants, so they are squashed while their wearer hides in one.
    /// </summary>
    public bool isTall;

    private static float flySpeed = 12f;
    private static float popSpeed = 10f;
    private static float gravity = 40f;
    private static float floorZ = -0.05f;

    private bool isLost;
    private Vector3 velocity;
    private Transform wornParent;
    private Vector3 wornLocalPosition;
    private Quaternion wornLocalRotation;

    public bool IsLost
    {
        get { return isLost; }
    }

    /// <summary>
    /// Knocks the hat off its joint: it pops up and flies off along the direction given.
    /// </summary>
    public void Lose(Vector3 direction)
    {
        if (isLost)
        {
            return;
        }
        isLost = true;
        wornParent = transform.parent;
        wornLocalPosition = transform.localPosition;
        wornLocalRotation = transform.localRotation;
        transform.SetParent(null, true);
        Vector2 flat = ((Vector2)direction).normalized * flySpeed;
        velocity = new Vector3(flat.x, flat.y, -popSpeed);
    }

    /// <summary>
    /// Puts a lost hat back on the joint it was knocked off.
    /// </summary>
    public void PutBack()
    {
        if (!isLost)
        {
            return;
        }
        isLost = false;
        transform.SetParent(wornParent, false);
        transform.localPosition = wornLocalPosition;
        transform.localRotation = wornLocalRotation;
    }

    private void Update()
    {
        if (!isLost || velocity == Vector3.zero)
        {
            return;
        }
        // Negative z is up: the hat rises, falls back and stops where it lands.
        velocity.z += gravity * Time.deltaTime;
        Vector3 position = transform.position + velocity * Time.deltaTime;
        transform.Rotate(0f, 0f, 720f * Time.deltaTime);
        if (position.z >= floorZ && velocity.z > 0f)
        {
            position.z = floorZ;
            velocity = Vector3.zero;
        }
        transform.position = position;
    }
}
