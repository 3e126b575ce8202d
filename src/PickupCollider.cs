using UnityEngine;

/// <summary>
/// Sits on a player's "PickupCollider" child: a disc that enters is offered for catching or
/// picking up, and powerups and discs resting in it are offered every physics step.
/// </summary>
public class PickupCollider : CollisionBehaviour
{
    Player parent;

    void Awake()
    {
        // Requires a parent transform that holds a Player.
        parent = transform.parent.GetComponent<Player>();
    }

    public override void OnTriggerEnter2D(Collider2D collider)
    {
        parent.OnPickupColliderTriggered(collider);
    }

    public override void OnTriggerStay2D(Collider2D collider)
    {
        parent.OnPickupColliderStay(collider);
    }
}
