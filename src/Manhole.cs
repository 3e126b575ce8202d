/*
 * Flips a manhole lid when an actor goes in or out, and clears debris and decals around the hole.
 * OnActorEnter and OnActorExit record the time, restart SpinCoroutine about an axis at right
 * angles to the actor's movement, and squash nearby particles. IsEnterable blocks entry until both
 * cooldowns have passed since the last entry and the last exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Manhole : MonoBehaviour {

    static float entryCooldown = 0.5f;
    static float exitCooldown = 0.5f;
    static float lidRadius = 1.5f;

    public float lidBounceHeight = 1f;

    public Collider2D collider;

    public Transform lid;
    public AnimationCurve lidHeightCurve;
    public AnimationCurve lidRotationCurve;
    private float entryTimestamp;
    private float exitTimestamp;

    private Coroutine spinCoroutine;

    public bool IsEnterable
    {
        get
        {
            // Both the last entry and the last exit must be more than 0.5 seconds old.
            return Singleton<TimeKeeper>.Instance.TimeSince(entryTimestamp) > entryCooldown && Singleton<TimeKeeper>.Instance.TimeSince(exitTimestamp) > exitCooldown;
        }
    }

    public void OnActorEnter(Actor actor)
    {
        entryTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;

        Vector2 dirFromActorToHole = (transform.position - actor.transform.position).normalized;
        // Rotating the approach direction by 90 degrees about z gives an axis across the approach,
        // so the lid tips along the actor's path.
        Vector3 spinAxisDirection = (Quaternion.AngleAxis(90, Vector3.forward) * dirFromActorToHole);

        // Any running spin is stopped first, so two coroutines never drive the lid at once.
        if (spinCoroutine != null)
            StopCoroutine(spinCoroutine);
        spinCoroutine = StartCoroutine(SpinCoroutine(spinAxisDirection));
        DestroyTouchingParticlesAndSplats();
    }

    IEnumerator SpinCoroutine(Vector3 rotationAxis, float duration = 0.5f)
    {
        float elapsed = 0;
        // Snap to 180 degrees, if currently in the middle of a bounce animation
        lid.rotation = Quaternion.Euler(0, Mathf.Round(lid.rotation.eulerAngles.y / 180f) * 180f, lid.rotation.eulerAngles.z);

        var fromRotation = lid.rotation;
        while (elapsed < duration)
        {
            float t = elapsed / duration;
            float spinAmountDegrees = lidRotationCurve.Evaluate(t) * 180f;
            lid.rotation = Quaternion.AngleAxis(spinAmountDegrees, rotationAxis) * fromRotation;
            // The height curve lifts the lid along negative z by lidBounceHeight times the curve
            // value.
            lid.localPosition = -Vector3.forward * lidHeightCurve.Evaluate(t) * lidBounceHeight;
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The lid ends exactly half a turn from where it started, whatever the curve's last value.
        lid.rotation = Quaternion.AngleAxis(180, rotationAxis) * fromRotation;
        lid.localPosition = Vector3.zero;

        spinCoroutine = null;
    }

    public void OnActorExit(Actor actor, Vector2 exitDirection)
    {
        exitTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;

        Vector3 spinAxisDirection = (Quaternion.AngleAxis(90, Vector3.forward) * exitDirection);
        if (spinCoroutine != null)
            StopCoroutine(spinCoroutine);
        spinCoroutine = StartCoroutine(SpinCoroutine(spinAxisDirection));
        DestroyTouchingParticlesAndSplats();
    }

    public void DestroyTouchingParticlesAndSplats()
    {
        // The mask keeps only the layer named Particle3D. Debris within lidRadius is squished, and
        // decals in the same circle are removed.
        foreach (Collider2D c in Physics2D.OverlapCircleAll(transform.position, lidRadius, 1 << LayerMask.NameToLayer("Particle3D")))
        {
            var debrisScript = c.GetComponent<Debris3D>();
            if (debrisScript != null)
            {
                debrisScript.GetSquished();
            }
        }
        Singleton<DecalManager>.Instance.RemoveDecalsInCircle(transform.position, lidRadius);
    }
}
