using System;
using UnityEngine;

/// <summary>
/// A powerup pickup lying in the level. LevelManager spawns it; a player standing on it collects
/// it (Player.OnPickupColliderStay), which draws the power the player gets from LevelManager's
/// pool. It rides moving floors and falls away with a floor that collapses under it.
/// </summary>
public class Powerup : MonoBehaviour
{
    public enum PowerupState
    {
        Idle,
        Collected,
        Fallen
    }

    public PowerupState powerupState = PowerupState.Idle;
    [HideInInspector] public InterpolatedTransform interpolatedTransform;

    private static float fallDuration = 0.5f;

    /// <summary>
    /// Every power a pickup can give: all types except TimeImmune, which pickups never give.
    /// </summary>
    public static PowerupType AllPowerups()
    {
        PowerupType all = PowerupType.None;
        foreach (PowerupType powerupType in Enum.GetValues(typeof(PowerupType)))
            all |= powerupType;
        return all & ~PowerupType.TimeImmune;
    }

    private void Awake()
    {
        interpolatedTransform = GetComponent<InterpolatedTransform>();
    }

    /// <summary>
    /// Hands the pickup to the player: the power is drawn for that player, a drawn type is cycled
    /// out of the pool for a while, and the pickup disappears. Returns the power.
    /// </summary>
    public PowerupType GetCollected(Player player)
    {
        powerupState = PowerupState.Collected;
        PowerupType powerupType = Singleton<LevelManager>.Instance.SelectRandomPower(player, this);
        // Reverse Inputs is a special draw outside the pool, so it is not cycled.
        if (powerupType != PowerupType.ReverseInputs)
            Singleton<LevelManager>.Instance.CyclePossiblePowerups(powerupType);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SparkleBurst, transform.position, Singleton<ColorManager>.Instance.powerupColor);
        Destroy(gameObject);
        return powerupType;
    }

    /// <summary>
    /// The floor under the pickup is gone: it can no longer be collected, sinks and disappears.
    /// </summary>
    public void FallInHazard()
    {
        if (powerupState != PowerupState.Idle)
            return;
        powerupState = PowerupState.Fallen;
        GetComponent<Collider2D>().enabled = false;
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Sink, transform.position);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/destroy_power", transform.position);
        Destroy(gameObject, fallDuration);
    }

    private void OnTriggerStay2D(Collider2D collider)
    {
        // Ride a moving floor while lying on it.
        if (collider.CompareTag("MovingFloor") && transform.parent != collider.transform && collider.OverlapPoint(transform.position))
        {
            Transform oldParent = transform.parent;
            transform.SetParent(collider.transform, true);
            interpolatedTransform.ReparentPreviousTransforms(oldParent, collider.transform);
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.CompareTag("MovingFloor") && transform.parent == collider.transform && gameObject.activeSelf)
        {
            transform.SetParent(null, true);
            interpolatedTransform.ReparentPreviousTransforms(collider.transform);
        }
    }

    private void OnDestroy()
    {
        if (Singleton<GameManager>.InstanceExists)
            Singleton<GameManager>.Instance.spawnedPowerups.Remove(gameObject);
    }
}
