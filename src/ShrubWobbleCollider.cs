/*
 * Plays soundEvent with a velocity parameter when an actor first collides. During contact it
 * pushes the linked WobblyObstacle away from the other body, scaled by the actor's speed, except
 * in hide-and-seek matches.
 */
using UnityEngine;
using FMODUnity;

public class ShrubWobbleCollider : MonoBehaviour
{
    public WobblyObstacle wobblyObstacle;
    Collision2D lastCollision2D;
    Actor lastActor;

    [EventRef]
    public string soundEvent;

    private void OnCollisionEnter2D(Collision2D other)
    {
        Actor actor = other.gameObject.GetComponent<Actor>();

        if ((actor != null) && (!string.IsNullOrEmpty(soundEvent)))
        {
            // The parameter is speed relative to speedLimit; for example, 3 against a limit of 6
            // gives 0.5.
            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter(soundEvent, "velocity", actor.velocity.magnitude / actor.speedLimit, transform);
        }
    }

    private void OnCollisionStay2D(Collision2D other)
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek) 
        { 
            return; 
        }

        // The Actor lookup is cached for repeated contact; a different collision object or a
        // missing actor triggers a fresh lookup.
        if ((lastCollision2D == null) || (lastCollision2D != other) || (lastActor == null))
        {
            lastActor = other.gameObject.GetComponent<Actor>();
            lastCollision2D = other;
        }

        // if actor isn't null, this is a player, so trigger the shrub
        if (lastActor != null)
        {
            // The push points from the other body toward the shrub, with length 0.3 times the
            // actor's speed.
            wobblyObstacle.Interact(((transform.position - other.transform.position).normalized) * lastActor.velocity.magnitude * 0.3f);
        }
    }
}
