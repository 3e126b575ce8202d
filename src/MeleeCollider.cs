using UnityEngine;

/// <summary>
/// Sits on an actor's "MeleeCollider" child (enabled only during a swing) and passes what the
/// swing touches to the parent Actor.
/// </summary>
public class MeleeCollider : CollisionBehaviour
{
    Actor parent;

    void Awake()
    {
        // Requires a parent transform that holds an Actor.
        parent = transform.parent.GetComponent<Actor>();
    }

    public override void OnTriggerEnter2D(Collider2D collider)
    {
        parent.OnMeleeColliderTriggered(collider);
    }
}
