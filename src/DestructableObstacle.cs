/*
 * Counts hits on a destructible obstacle. When the count reaches exactly zero, it plays its
 * optional particle effect, shows and flings its hidden debris, plays an optional sound,
 * optionally rescans pathfinding, then deactivates itself. Start must run before that hit so the
 * debris array is filled and hidden. TakeSinkDamage draws from the same counter but only plays the
 * sink effect.
 */
using UnityEngine;

public class DestructableObstacle : InteractiveObstacle {
	public int hitsLeft = 1;
	public bool rescanPathfindingWhenDestroyed = true;
	public MovingFloor movingFloor;
	public PFXType particleEffect;
	public Transform derisParent;
	private Debris3D[] debris;
	[FMODUnity.EventRef]
	public string soundEventOnDestroy;

	protected override void Start() {
		base.Start();
		if (derisParent != null) {
			debris = derisParent.GetComponentsInChildren<Debris3D>();
			for (int i = 0; i < debris.Length;i++) {
				debris[i].gameObject.SetActive(false);
			}
		}
	}

	public override void Interact(Vector2 force) {
		base.Interact(force);
		TakeDamage(force.normalized);
	}

	void TakeDamage(Vector2 force) {
		// Only the step onto zero destroys; a count starting at zero or below just keeps falling
		// with no effect.
		hitsLeft--;
		if (hitsLeft == 0) {
			if (particleEffect != PFXType.None) {
				Singleton<ParticleManager>.Instance.PlayPFX(particleEffect, transform.position, transform.parent);
			}
			if (derisParent != null) {
				for (int i = 0; i < debris.Length; i++) {
					debris[i].gameObject.SetActive(true);
					// Debris sitting exactly on the obstacle's position (whatever its depth) normalizes
					// to zero, so the zero test swaps in a random direction instead.
					Vector2 eruptVector = ((Vector2)(debris[i].transform.position - transform.position)).normalized;
					if (eruptVector == Vector2.zero) {
						eruptVector = Random.insideUnitCircle;
					}
					// Adding the unit hit direction tilts the outward push: offset (1,0) plus
					// force (0,1) gives (1,1), applied as about (0.71,0.71), while a zero force
					// leaves it purely outward.
					eruptVector += force;
					debris[i].ApplyForce(eruptVector.normalized);
					debris[i].transform.SetParent(null, true); // Reparent to the level instead of zone grid. This destroys activeness checks.
				}
			}
			if (!string.IsNullOrEmpty(soundEventOnDestroy)) {
				Singleton<AudioManager>.Instance.PlayOneShotAt(soundEventOnDestroy, transform.position);
			}
			if (rescanPathfindingWhenDestroyed && movingFloor == null) {
				Singleton<LevelManager>.Instance.RescanGraphArea(GetComponent<Collider2D>().bounds, true, true);
				Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();
			}
			gameObject.SetActive(false);
		}
	}

	public void TakeSinkDamage() {
		hitsLeft--;
		if (hitsLeft == 0) {
			// Destroyed by sinking onto sinkable tile
			Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Sink, transform.position, transform.parent);
			gameObject.SetActive(false);
		}
	}
}
