/*
 * Moves a floor tile through Idle, Warning, Falling and Fallen. StartFalling enters Warning,
 * starts a cracking loop and tags the tile's area out of bounds. While the level is falling apart,
 * Warning jitters the tile and ramps its flash colour over two seconds. It then changes the tile's
 * layer, refreshes obstacles and pathfinding, and removes overlapping powerups, cells and decals.
 * Falling eases the tile 6 units along z over 0.75 s, then hides it and deactivates its children.
 */
using UnityEngine;

public class FallingFloor : MonoBehaviour {
	public enum FallState { Idle, Warning, Falling, Fallen }
	public FallState fallState;
	private float fallTimer;
	/// <summary>
	/// Static, so every tile shares these timings.
	/// </summary>
	private static float fallDuration = 0.75f;
	private static float fallDistance = 6f;
	private static float warningDuration = 2f;
	float warningTimer;
	float shakeTimer;
	/// <summary>
	/// Shorter than a typical frame: at frame times above 0.01 s, a new jitter target is picked
	/// every second frame.
	/// </summary>
	float shakeDuration = 0.01f;
	float flashOpacity = 0.5f;
	public GameObject floor;
	public MeshRenderer floorRenderer;

	Vector3 floorStartPos;
	Vector3 floorTargetPos;
	Color floorStartColor;
	Color floorEndColor;
	FMOD.Studio.EventInstance floorCrackingLoop;

	void Start() {
		floorStartPos = floor.transform.position;
		floorTargetPos = floorStartPos;
		if (floorRenderer == null) {
			floorRenderer = floor.GetComponent<MeshRenderer>();
		}
		floorStartColor = floorRenderer.material.GetColor("_FlashColor");
		floorEndColor = floorStartColor;
		floorEndColor.a = flashOpacity;
	}
	
	// Update is called once per frame
	void Update () {
		switch (fallState) {
			case FallState.Warning: {
				// Advances even while the level is not falling apart, so a later start can skip
				// part or all of the colour ramp.
				warningTimer += Time.deltaTime;
				if (Singleton<LevelManager>.Instance.level.isFallingApart) {
					if (shakeTimer < shakeDuration) {
						shakeTimer += Time.deltaTime;
					} else {
						shakeTimer = 0;
						floorTargetPos = floorStartPos + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), 0);
					}
					// With t = deltaTime * 100, any frame over 0.01 s clamps t to 1 and snaps the
					// tile to its target.
					floor.transform.position = Vector3.Lerp(floor.transform.position, floorTargetPos, Time.deltaTime * 100);
					floorRenderer.material.SetColor("_FlashColor", Color.Lerp(floorStartColor, floorEndColor, warningTimer / warningDuration));

					if (warningTimer >= warningDuration) {
						fallState = FallState.Falling;
						gameObject.layer = LayerMask.NameToLayer("Default"); // out of bounds probably, shortly
						Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();
						Singleton<LevelManager>.Instance.RescanGraphArea(GetComponent<Collider2D>().bounds, true, false);
						Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/floor_sink", transform.position);
						if (floorCrackingLoop.isValid()) {
							Singleton<AudioManager>.Instance.StopLooping(floorCrackingLoop, true);
						}

						// Squish any overlapping collectables
						Collider2D[] overlappingCollider = Physics2D.OverlapBoxAll(transform.position, GetComponent<BoxCollider2D>().size, transform.rotation.eulerAngles.z, 1 << LayerMask.NameToLayer("Collectables"));
						for (int i = 0; i < overlappingCollider.Length; i++) {
							if (overlappingCollider[i].CompareTag("Powerup")) {
								overlappingCollider[i].GetComponent<Powerup>().FallInHazard();
							}
						}

						var sinkCollider = GetComponent<Collider2D>();
						Singleton<CellManager>.Instance.ExtinguishCellsTouchingCollider2D(sinkCollider, false);
						Singleton<DecalManager>.Instance.RemoveDecalsTouchingCollider(sinkCollider);
					}
				} else {
					if (floorCrackingLoop.isValid()) {
						Singleton<AudioManager>.Instance.StopLooping(floorCrackingLoop, true);
					}
				}
				break;
			}
			case FallState.Falling: {
				fallTimer += Time.deltaTime;
				// Only z changes, measured from the start position, so the last jitter offset is
				// dropped; for example, at 0.375 s EaseOut receives 0.5.
				floor.transform.position = new Vector3(floorStartPos.x, floorStartPos.y, Mathf.Lerp(floorStartPos.z, floorStartPos.z + fallDistance, Easing.EaseOut(fallTimer / fallDuration)));
				if (fallTimer >= fallDuration) {
					fallState = FallState.Fallen;
					floorRenderer.enabled = false;
					// The list includes the floor's own transform, so the floor object itself is
					// deactivated too; a detached projectile and its children are not.
					var children = floor.transform.GetComponentsInChildren<Transform>();
					for (int i = 0; i < children.Length; i++) {
						var projectile = children[i].GetComponent<Projectile>();
						if (projectile != null) {
							var previousParent = projectile.transform.parent;
							projectile.transform.SetParent(null, true); // fix parenting windup
							// Passes the old and new parent so the projectile's stored
							// interpolation transforms follow the detach.
							projectile.interpolatedTransform.ReparentPreviousTransforms(previousParent, null);
						}
						if (children[i].IsChildOf(floor.transform))
							children[i].gameObject.SetActive(false);
					}
					Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();
				}
				return;
			}
			case FallState.Fallen: {
				return;
			}
		}
	}

	public void StartFalling() {
		fallState = FallState.Warning;
		floorCrackingLoop = Singleton<AudioManager>.Instance.PlayLooping("event:/environment/floor_cracking", transform);
		// Half the box size is passed, matching the area the collider covers around its centre.
		Singleton<LevelManager>.Instance.TagAreaAsOutOfBounds(transform.position, GetComponent<BoxCollider2D>().size * 0.5f, transform.rotation);
	}

	void OnDisable() {
		// Keeps the cracking loop from outliving a disabled tile.
		if (floorCrackingLoop.isValid()) {
			Singleton<AudioManager>.Instance.StopLooping(floorCrackingLoop, true);
		}
	}
}
