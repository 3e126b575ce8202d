using UnityEngine;

/// <summary>
/// Sits on a player's "ShieldCollider" child (enabled while shielded): discs and swings that hit
/// the shield on entry, explosions while they overlap, all go to the parent Player.
/// </summary>
public class ShieldCollider : CollisionBehaviour
{
    Player parent;

    void Awake()
    {
        // Requires a parent transform that holds a Player.
        parent = transform.parent.GetComponent<Player>();
    }

    public override void OnTriggerEnter2D(Collider2D collider)
    {
        parent.OnShieldColliderTriggered(collider);
    }

    public override void OnTriggerStay2D(Collider2D collider)
    {
        parent.OnShieldColliderStay(collider);
    }
}
