/*
 * A floor tile that runs a fixed cycle once StartFalling is called while it is idle during play.
 * Warning shakes and tints it for 2.5 s, Falling sinks the floor mesh 5 units along Z over 1 s,
 * Respawning fades the tint back over 4 s while it stays down, and Rising returns it over 0.5 s.
 * Update advances the current state with one timer per state. The layer goes to Default when the
 * tile falls and back to Floor partway through the rise, and the pathing graph is rescanned at
 * both points. ForceIdle and ForceRising jump the cycle from outside.
 */
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

public class TrapFloor : MonoBehaviour
{
	private void Start()
	{
		// The floor child's start position is the rest pose that every state returns to.
		this.floorStartPos = this.floor.transform.position;
		this.floorTargetPos = this.floorStartPos;
		if (this.floorRenderer == null)
		{
			this.floorRenderer = this.floor.GetComponent<MeshRenderer>();
		}
		// The tint starts from the material's resting _FlashColor and ends at the same colour with
		// alpha set to flashOpacity (0.5).
		this.floorStartColor = this.floorRenderer.material.GetColor("_FlashColor");
		this.floorEndColor = this.floorStartColor;
		this.floorEndColor.a = this.flashOpacity;
		// This is this object's own collider, not the floor child's. Its bounds drive graph
		// rescans and the cleanup when the tile falls.
		this.floorCollider = base.GetComponent<Collider2D>();
	}

	private void Update()
	{
		if (this.fallState == TrapFloor.FallState.Warning)
		{
			this.warningTimer += Time.deltaTime;
			// A new random target is picked whenever shakeTimer passes shakeDuration (0.01 s),
			// which is about every other frame. The offsets grow with warning progress: shakeScale
			// is 0.25 at the start and 1 at 2.5 s, so offsets reach ±0.0625 early and ±0.25 at the
			// end.
			if (this.shakeTimer < this.shakeDuration)
			{
				this.shakeTimer += Time.deltaTime;
			}
			else
			{
				this.shakeTimer = 0f;
				float shakeScale = 0.25f + 0.75f * (this.warningTimer / TrapFloor.warningDuration);
				this.floorTargetPos = this.floorStartPos + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), 0f) * shakeScale;
			}
			// A lerp factor of deltaTime × 100 is 1 or more at frame times of 10 ms and above, so
			// the floor usually jumps straight to the target.
			this.floor.transform.position = Vector3.Lerp(this.floor.transform.position, this.floorTargetPos, Time.deltaTime * 100f);
			this.floorRenderer.material.SetColor("_FlashColor", Color.Lerp(this.floorStartColor, this.floorEndColor, Easing.CubicIn(this.warningTimer / TrapFloor.warningDuration)));
			if (this.warningTimer >= TrapFloor.warningDuration)
			{
				this.warningTimer = 0f;
				this.fallState = TrapFloor.FallState.Falling;
				// Leaving the Floor layer and rescanning the graph over the collider's bounds
				// happen together, so the graph sees the gap as soon as the tile drops.
				base.gameObject.layer = LayerMask.NameToLayer("Default");
				Singleton<LevelManager>.Instance.RescanGraphArea(this.floorCollider.bounds, true, false);
				Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/floor_sink", base.transform.position);
				if (this.floorCrackingLoop.isValid())
				{
					Singleton<AudioManager>.Instance.StopLooping(this.floorCrackingLoop, true);
				}
				// Powerups on the Collectables layer inside the tile's box are told to fall. The
				// box uses the BoxCollider2D size centred on the transform position, not the
				// collider offset.
				Collider2D[] collectables = Physics2D.OverlapBoxAll(base.transform.position, base.GetComponent<BoxCollider2D>().size, base.transform.rotation.eulerAngles.z, 1 << LayerMask.NameToLayer("Collectables"));
				for (int i = 0; i < collectables.Length; i++)
				{
					if (collectables[i].CompareTag("Powerup"))
					{
						collectables[i].GetComponent<Powerup>().FallInHazard();
					}
				}
				foreach (Collider2D particleCollider in Physics2D.OverlapBoxAll(base.transform.position, base.GetComponent<BoxCollider2D>().size, base.transform.rotation.eulerAngles.z, 1 << LayerMask.NameToLayer("Particle3D")))
				{
					Debris3D debris = particleCollider.GetComponent<Debris3D>();
					if (debris != null)
					{
						debris.CheckForHazards();
					}
				}
				Singleton<CellManager>.Instance.ExtinguishCellsTouchingCollider2D(this.floorCollider, false);
				Singleton<DecalManager>.Instance.RemoveDecalsTouchingCollider(this.floorCollider);
				// Returning here means the Falling branch first runs on the next frame.
				return;
			}
		}
		else if (this.fallState == TrapFloor.FallState.Falling)
		{
			this.fallTimer += Time.deltaTime;
			// z holds last frame's depth, so the splash plays once, on the frame the floor passes
			// depth 1 while sinking toward positive Z.
			float z = this.floor.transform.position.z;
			float splashDepth = 1f;
			this.floor.transform.position = new Vector3(this.floorStartPos.x, this.floorStartPos.y, Mathf.Lerp(this.floorStartPos.z, this.floorStartPos.z + TrapFloor.fallDistance, Easing.EaseOut(this.fallTimer / TrapFloor.fallDuration)));
			if (this.floor.transform.position.z > splashDepth && z < splashDepth)
			{
				switch (this.tileSize)
				{
				case TrapFloor.TileSize.Small:
					Singleton<ParticleManager>.Instance.PlayPFX(PFXType.TileSplash, base.transform.position, null);
					break;
				case TrapFloor.TileSize.Medium:
					Singleton<ParticleManager>.Instance.PlayPFX(PFXType.TileSplashMedium, base.transform.position, null);
					break;
				case TrapFloor.TileSize.Large:
					Singleton<ParticleManager>.Instance.PlayPFX(PFXType.TileSplashLarge, base.transform.position, null);
					break;
				}
			}
			if (this.fallTimer >= TrapFloor.fallDuration)
			{
				// Setting the exact full depth here keeps the last lerp frame from leaving the
				// floor short.
				this.floor.transform.position = this.floorStartPos + Vector3.forward * TrapFloor.fallDistance;
				this.fallTimer = 0f;
				this.fallState = TrapFloor.FallState.Respawning;
				// Projectiles parented under the sinking floor are detached in place, and the old
				// parent is passed to their interpolated transform, so they don't stay down with
				// the tile.
				Transform[] children = this.floor.transform.GetComponentsInChildren<Transform>();
				for (int i = 0; i < children.Length; i++)
				{
					Projectile projectile = children[i].GetComponent<Projectile>();
					if (projectile != null)
					{
						Transform parent = projectile.transform.parent;
						projectile.transform.SetParent(null, true);
						projectile.interpolatedTransform.ReparentPreviousTransforms(parent, null);
					}
				}
				// Destructible obstacles still on the floor take sink damage once, at the end of
				// the fall.
				DestructableObstacle[] destructables = this.floor.GetComponentsInChildren<DestructableObstacle>();
				for (int j = 0; j < destructables.Length; j++)
				{
					destructables[j].TakeSinkDamage();
				}
				return;
			}
		}
		else if (this.fallState == TrapFloor.FallState.Respawning)
		{
			this.respawnTimer += Time.deltaTime;
			// The tint fades linearly from the warning colour back to rest while the floor stays
			// at the bottom.
			this.floorRenderer.material.SetColor("_FlashColor", Color.Lerp(this.floorEndColor, this.floorStartColor, this.respawnTimer / TrapFloor.respawnDuration));
			if (this.respawnTimer >= TrapFloor.respawnDuration)
			{
				this.respawnTimer = 0f;
				this.fallState = TrapFloor.FallState.Rising;
				// Clearing the flag lets the rise restore the Floor layer once, partway up.
				this.risingSolidThresholdReached = false;
				Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/floor_rise", base.transform.position);
				return;
			}
		}
		else if (this.fallState == TrapFloor.FallState.Rising)
		{
			this.risingTimer += Time.deltaTime;
			// Mirror of the fall: z goes from start + 5 back to start over 0.5 s.
			this.floor.transform.position = new Vector3(this.floorStartPos.x, this.floorStartPos.y, Mathf.Lerp(this.floorStartPos.z + TrapFloor.fallDistance, this.floorStartPos.z, Easing.EaseOut(this.risingTimer / TrapFloor.risingDuration)));
			if (this.risingTimer >= TrapFloor.risingDuration)
			{
				this.floor.transform.position = this.floorStartPos;
				this.risingTimer = 0f;
				this.fallState = TrapFloor.FallState.Idle;
				Singleton<LevelManager>.Instance.RescanGraphArea(base.GetComponent<Collider2D>().bounds, true, false);
				return;
			}
			// After 0.2 s of the 0.5 s rise the tile is on the Floor layer again, so it counts as
			// ground before it is fully up.
			if (this.risingTimer >= TrapFloor.risingSolidThreshold && !this.risingSolidThresholdReached)
			{
				this.risingSolidThresholdReached = true;
				base.gameObject.layer = LayerMask.NameToLayer("Floor");
			}
		}
	}

	public void ForceIdle()
	{
		// Puts the tile at rest immediately, from any state, solid and with a fresh cycle.
		this.warningTimer = 0f;
		this.fallTimer = 0f;
		this.respawnTimer = 0f;
		this.risingTimer = 0f;
		this.fallState = TrapFloor.FallState.Idle;
		base.gameObject.layer = LayerMask.NameToLayer("Floor");
		this.floor.transform.position = this.floorStartPos;
		this.floorRenderer.material.SetColor("_FlashColor", this.floorStartColor);
		if (this.floorCrackingLoop.isValid())
		{
			Singleton<AudioManager>.Instance.StopLooping(this.floorCrackingLoop, true);
		}
		// The rescan lets the graph see the tile as solid again.
		Singleton<LevelManager>.Instance.RescanGraphArea(this.floorCollider.bounds, true, false);
	}

	/// <summary>
	/// Jumps into Rising from any state, with the layer already Floor and the solid flag set, so
	/// the rise changes no layer. Position and tint are not reset: the rise lerp starts the floor
	/// from full depth whatever its current depth, and the graph is rescanned only when Rising
	/// reaches Idle.
	/// </summary>
	public void ForceRising()
	{
		this.warningTimer = 0f;
		this.fallTimer = 0f;
		this.respawnTimer = 0f;
		this.risingTimer = 0f;
		this.risingSolidThresholdReached = true;
		base.gameObject.layer = LayerMask.NameToLayer("Floor");
		if (this.floorCrackingLoop.isValid())
		{
			Singleton<AudioManager>.Instance.StopLooping(this.floorCrackingLoop, true);
		}
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/floor_rise", base.transform.position);
		this.fallState = TrapFloor.FallState.Rising;
	}

	/// <summary>
	/// Does nothing unless the tile is idle and the game is playing, so calls during a cycle are
	/// ignored. The cracking loop is kept so it can be stopped when the fall begins, on a forced
	/// change or on disable. The tile's area is tagged out of bounds using half the box size.
	/// </summary>
	public void StartFalling()
	{
		if (this.fallState == TrapFloor.FallState.Idle && Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			this.fallState = TrapFloor.FallState.Warning;
			this.floorCrackingLoop = Singleton<AudioManager>.Instance.PlayLooping("event:/environment/floor_cracking", base.transform);
			Singleton<LevelManager>.Instance.TagAreaAsOutOfBounds(base.transform.position, base.GetComponent<BoxCollider2D>().size * 0.5f, base.transform.rotation);
		}
	}

	private void OnDisable()
	{
		// The InstanceExists check keeps this from reaching AudioManager when no instance exists.
		if (Singleton<AudioManager>.InstanceExists && this.floorCrackingLoop.isValid())
		{
			Singleton<AudioManager>.Instance.StopLooping(this.floorCrackingLoop, true);
		}
	}

	private float shakeDuration = 0.01f;

	/// <summary>
	/// Starts as Idle, the enum's first value.
	/// </summary>
	public TrapFloor.FallState fallState;

	private static float fallDuration = 1f;

	private static float fallDistance = 5f;

	private float fallTimer;

	private static float respawnDuration = 4f;

	private float respawnTimer;

	private static float risingDuration = 0.5f;

	private static float risingSolidThreshold = 0.2f;

	private float risingTimer;

	private bool risingSolidThresholdReached;

	private static float warningDuration = 2.5f;

	private float warningTimer;

	private float flashOpacity = 0.5f;

	private float shakeTimer;

	public GameObject floor;

	public MeshRenderer floorRenderer;

	public TrapFloor.TileSize tileSize;

	private Vector3 floorStartPos;

	/// <summary>
	/// The current shake target. It equals floorStartPos until the warning picks offsets.
	/// </summary>
	private Vector3 floorTargetPos;

	private Color floorStartColor;

	private Color floorEndColor;

	private EventInstance floorCrackingLoop;

	private Collider2D floorCollider;

	public enum FallState
	{
		Idle,
		Warning,
		Falling,
		Respawning,
		Rising
	}

	public enum TileSize
	{
		Small,
		Medium,
		Large
	}
}
