using UnityEngine;

/// <summary>
/// Base of everything that takes part in the game's own collision handling (actors, projectiles,
/// plants, debris and the child colliders that pass hits to their owner). The engine's trigger
/// messages arrive through the public virtuals below, so movement code can also call them directly
/// for contacts it finds with its own casts; CollisionEnter2D is the contact an actor's or a
/// projectile's movement cast reports, with the surface normal.
/// </summary>
public class CollisionBehaviour : MonoBehaviour
{
    public virtual void OnTriggerEnter2D(Collider2D collider)
    {
    }

    public virtual void OnTriggerStay2D(Collider2D collider)
    {
    }

    public virtual void OnTriggerExit2D(Collider2D collider)
    {
    }

    public virtual void CollisionEnter2D(Vector2 normal, Collider2D collider)
    {
    }
}
