/*
 * Every frame, finds non-trigger colliders on the chosen layers that overlap this object's
 * collider and handles each by tag. Interactive obstacles get a zero-force Interact, powerups are
 * destroyed with sparkles and a sound, decoys die, dead unsquished players are squished, and 3D
 * debris is squished. Start must fill the collider and filter first.
 */
using UnityEngine;

public class DestructableObstacleDestroyer : MonoBehaviour {
	public LayerMask collisionLayer;
	/// <summary>
	/// Reused each frame; OverlapCollider writes at most 16 results, so further overlaps go
	/// unhandled that frame.
	/// </summary>
	Collider2D[] overlappingColliders = new Collider2D[16];

	Collider2D collider2D;
	ContactFilter2D contactFilter2D;
	void Start() {
		collider2D = GetComponent<Collider2D>();
		contactFilter2D.SetLayerMask(collisionLayer);
		contactFilter2D.useTriggers = false;
	}

	void Update() {
		int overlapCount = Physics2D.OverlapCollider(collider2D, contactFilter2D, overlappingColliders);
		for (int i = 0; i < overlapCount; i++) {
			if (overlappingColliders[i] != null) {
				if (overlappingColliders[i].CompareTag("InteractiveObstacle")) {
					overlappingColliders[i].GetComponent<InteractiveObstacle>().Interact(Vector2.zero);
				} else if (overlappingColliders[i].CompareTag("Powerup")) {
					Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SparkleBurst, overlappingColliders[i].transform.position, Singleton<ColorManager>.Instance.powerupColor, null);
					Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/destroy_power", overlappingColliders[i].transform.position);
					Destroy(overlappingColliders[i].gameObject);
				} else if (overlappingColliders[i].CompareTag("Player")) {
					// The decoy check does not stop the player check below, so both run on the
					// same collider.
					if (Singleton<GameManager>.Instance.activeDecoys.Count > 0) {
						var decoy = overlappingColliders[i].transform.GetComponent<Decoy>();
						if (decoy != null) {
							decoy.Die(Actor.DeathType.outofbounds);
						}
					}
					var player = overlappingColliders[i].transform.GetComponent<Player>();
					if (player != null && player.actorState == Actor.ActorState.Dead && player.character != null && !player.character.IsSquished) {
						// Squish dead objects
						player.GetSquished();
					}
				} else if (overlappingColliders[i].gameObject.layer == LayerMask.NameToLayer("Particle3D")) {
					var debris = overlappingColliders[i].gameObject.GetComponent<Debris3D>();
					if (debris != null) {
						debris.GetSquished();
					}
				}
			}
		}
	}
}
