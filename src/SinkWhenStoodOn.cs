/*
 * Each physics step it checks its collider for overlapping Player-layer colliders whose Actor is
 * alive and not dashing, and plays a sink sound when one first arrives. It eases a depth from 0 to
 * 1 toward 1 while occupied and back toward 0 when empty. Whenever occupancy changes, the ease
 * restarts from the current depth, so reversing partway through continues from where the object
 * is.
 */
using UnityEngine;

/// <summary>
/// Local z offset that ebbs toward sinkZ while any actor stands on it.
/// Uses Easing.EaseOut.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class SinkWhenStoodOn : MonoBehaviour
{
    [Header("Sink")]
    public float sinkZ = 0.5f;
    public float sinkDuration = 0.3f;
    public float riseDuration = 0.5f;

    private Collider2D col;
    private ContactFilter2D contactFilter2D;
    /// <summary>
    /// This fixed buffer holds up to 16 overlaps; any further ones are not returned.
    /// </summary>
    private Collider2D[] overlappingColliders = new Collider2D[16];
    private Vector3 restingLocalPosition;

    private float currentDepth;
    private float transitionStartDepth;
    private float transitionElapsed;
    private bool playerOnTop;

    private void Start()
    {
        col = GetComponent<Collider2D>();

        // The offset is reapplied on top of this resting position every step, so any other local
        // movement of this transform is overwritten.
        restingLocalPosition = transform.localPosition;

        contactFilter2D = new ContactFilter2D();
        contactFilter2D.SetLayerMask(1 << LayerMask.NameToLayer("Player"));
        // Triggers are included so that trigger colliders on players also count as standing on it.
        contactFilter2D.useTriggers = true;
    }

    private void FixedUpdate()
    {
        int count = Physics2D.OverlapCollider(col, contactFilter2D, overlappingColliders);

        bool wasOnTop = playerOnTop;
        playerOnTop = false;

        for (int i = 0; i < count; i++)
        {
            Actor actor = overlappingColliders[i].GetComponent<Actor>();

            if ((actor != null) && (actor.actorState == Actor.ActorState.Alive) && (!actor.IsDashing))
            {
                playerOnTop = true;
                break;
            }
        }

        if ((!wasOnTop) && playerOnTop)
        {
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/gondola_sink", transform.position);
        }

        // For example, leaving at depth 0.6 starts a rise from 0.6 to 0 over riseDuration.
        if (playerOnTop != wasOnTop)
        {
            transitionStartDepth = currentDepth;
            transitionElapsed = 0f;
        }

        transitionElapsed += Time.fixedDeltaTime;

        float duration = playerOnTop ? sinkDuration : riseDuration;
        float target = playerOnTop ? 1f : 0f;

        float percent = Mathf.Clamp01(transitionElapsed / duration);
        currentDepth = Mathf.Lerp(transitionStartDepth, target, Easing.EaseOut(percent));

        // With the default sinkZ of 0.5, full depth moves the object 0.5 along +z from its resting
        // position.
        transform.localPosition = restingLocalPosition + (Vector3.forward * sinkZ * currentDepth);
    }
}
