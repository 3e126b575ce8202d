using UnityEngine;

/// <summary>
/// Sits on an actor's "DamageCollider" child and passes what touches it to the parent Actor:
/// discs, melee and disarm swings on entry, explosions while they overlap.
/// </summary>
public class DamageCollider : CollisionBehaviour
{
    Actor parent;

    void Awake()
    {
        // Requires a parent transform that holds an Actor.
        parent = transform.parent.GetComponent<Actor>();
    }

    public override void OnTriggerEnter2D(Collider2D collider)
    {
        parent.OnDamageColliderTriggered(collider);
    }

    public override void OnTriggerStay2D(Collider2D collider)
    {
        parent.OnDamageColliderStay(collider);
    }
}
