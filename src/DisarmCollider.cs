/*
 * Forwards any collider entering this trigger to the parent Player's OnDisarmColliderTriggered,
 * unless an Obstacle-layer collider lies on the straight line between them.
 */
using UnityEngine;

public class DisarmCollider : CollisionBehaviour {

    Player parent = null;
    RaycastHit2D hit;

    void Start () {
        parent = transform.parent.GetComponent<Player>();
    }

    public override void OnTriggerEnter2D (Collider2D collider) {
        hit = Physics2D.Raycast(transform.position, (collider.transform.position - transform.position).normalized, (collider.transform.position - transform.position).magnitude, 1 << LayerMask.NameToLayer("Obstacle"));
        if (hit == false) {
            parent.OnDisarmColliderTriggered(collider);
        }
    }
}
