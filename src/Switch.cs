/*
 * A lever that toggles its linked obstacles, floors and doors when an actor touches it or a
 * suitable projectile hits it, then plays its sound and a camera shake. OnTriggerEnter2D filters
 * contacts and calls Activate, which lights the lever in the activator's colour and starts
 * cooldownTimer. Update counts the cooldown down; when it expires, Update resets the animator and
 * runs FlashColor to fade the glow back to initColor. ActivateAfterDelay is a scripted path that
 * activates with no activator after a wait. On tutorial levels, Update also pulses the glow white
 * while the switch stays active.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class Switch : MonoBehaviour
{
	private void Start()
	{
		// Inspector-assigned references take priority, and the component lookups are only
		// fallbacks.
		if (this.anim == null)
		{
			this.anim = base.GetComponent<Animator>();
		}
		this.anim.SetBool("Activated", false);
		if (this.flashRenderer == null)
		{
			this.flashRenderer = base.transform.Find("LeverSwitch/Lever").GetComponent<Renderer>();
		}
		// Reading .material gives this renderer its own material instance, so the glow changes
		// below stay on this lever. initColor is the resting glow that FlashColor fades back to.
		this.initColor = this.flashRenderer.material.GetColor("_IllumColor");
		// Only obstacles and floors that carry an ExpressiveObstacle are collected, so Activate
		// can set their faces without looking them up again. Doors are not scanned.
		this.expressiveObstacles = new List<ExpressiveObstacle>(this.movingObstacles.Length);
		for (int i = 0; i < this.movingObstacles.Length; i++)
		{
			ExpressiveObstacle expressive = this.movingObstacles[i].GetComponent<ExpressiveObstacle>();
			if (expressive != null)
			{
				this.expressiveObstacles.Add(expressive);
			}
		}
		for (int j = 0; j < this.movingFloors.Length; j++)
		{
			ExpressiveObstacle expressive = this.movingFloors[j].GetComponent<ExpressiveObstacle>();
			if (expressive != null)
			{
				this.expressiveObstacles.Add(expressive);
			}
		}
	}

	private void Update()
	{
		// The cooldown reaching zero is when the lever springs back. The lever stays lit in the
		// activator's colour for cooldownDur (0.5 s by default), then fades over flashDuration
		// (0.75 s).
		if (this.cooldownTimer > 0f)
		{
			this.cooldownTimer -= Time.deltaTime;
			if (this.cooldownTimer <= 0f)
			{
				this.anim.SetBool("Activated", false);
				if (this.flashRoutine != null)
				{
					base.StopCoroutine(this.flashRoutine);
				}
				this.flashRoutine = this.FlashColor();
				base.StartCoroutine(this.flashRoutine);
			}
		}
		// The first tutorial pulse comes after tutorialPromptTime seconds of play (8 by default),
		// and then one pulse every second, each with a particle burst at local point (0.4, 1.65).
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing && this.willCompleteTutorial && Singleton<LevelManager>.Instance.level.isTutorialLevel && this.isActive)
		{
			this.tutorialPromptTime -= Time.deltaTime;
			if (this.tutorialPromptTime <= 0f)
			{
				this.activatorColor = Color.white * 0.9f;
				if (this.flashRoutine != null)
				{
					base.StopCoroutine(this.flashRoutine);
				}
				this.flashRoutine = this.FlashColor();
				base.StartCoroutine(this.flashRoutine);
				this.tutorialPromptTime = 1f;
				Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, base.transform.TransformPoint(new Vector2(0.4f, 1.65f)), null);
			}
		}
	}

	/// <summary>
	/// Shared by trigger contacts and the delayed routine. The delayed routine passes a null
	/// activator, which leaves the glow colour unchanged and passes null on to every linked object.
	/// </summary>
	private void Activate(Actor activator = null)
	{
		// A one-shot switch clears isActive before toggling, so later contacts, delayed
		// activations and tutorial pulses all stop.
		if (this.oneShotOnly)
		{
			this.isActive = false;
			Singleton<Camera3D>.Instance.RemoveCameraTarget(base.transform, 2f);
		}
		if (activator != null)
		{
			this.activatorColor = activator.character.Color;
			if (this.flashRoutine != null)
			{
				base.StopCoroutine(this.flashRoutine);
			}
			// The glow is set straight to the activator's colour here. The fade only starts when
			// Update sees the cooldown expire.
			this.flashRenderer.material.SetColor("_IllumColor", this.activatorColor);
		}
		this.anim.SetBool("Activated", true);
		for (int i = 0; i < this.movingObstacles.Length; i++)
		{
			this.movingObstacles[i].Toggle(activator);
		}
		for (int j = 0; j < this.movingFloors.Length; j++)
		{
			this.movingFloors[j].Toggle(activator);
		}
		for (int k = 0; k < this.movingDoors.Length; k++)
		{
			this.movingDoors[k].ToggleTargetPosition(activator);
		}
		for (int l = 0; l < this.expressiveObstacles.Count; l++)
		{
			this.expressiveObstacles[l].SetFacialExpression(ExpressiveObstacle.FacialExpression.content, 0.5f);
		}
		// Only a Player counts the flip and can complete the tutorial. For projectile hits, the
		// projectile's owner arrives here as the activator.
		Player player = activator as Player;
		if (player != null)
		{
			player.metadata.FlippedSwitches++;
			if (this.willCompleteTutorial)
			{
				player.hasCompletedTutorial = true;
				Singleton<LevelManager>.Instance.OnTutorialSwitchFlipped();
			}
		}
		// Starting the cooldown here makes OnTriggerEnter2D ignore contacts until Update has run
		// it down.
		this.cooldownTimer = this.cooldownDur;
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/switch", base.transform.position);
		Singleton<Camera3D>.Instance.Shake(0.2f, 0.1f);
	}

	public void ActivateAfterDelay(float delay)
	{
		base.StartCoroutine(this.ActivateAfterDelayRoutine(delay));
	}

	private IEnumerator ActivateAfterDelayRoutine(float delay)
	{
		// isActive is checked after the wait because a one-shot activation during the wait may
		// have cleared it.
		yield return new WaitForSeconds(delay);
		if (!this.isActive)
		{
			yield break;
		}
		this.Activate(null);
		yield break;
	}

	private void OnTriggerEnter2D(Collider2D col)
	{
		// Contacts during the cooldown, or after a one-shot use, are ignored.
		if (this.cooldownTimer > 0f || !this.isActive)
		{
			return;
		}
		// If a ray from the switch to the collider's position hits the Obstacle layer, a wall
		// stands between them and the contact is dropped.
		if (Physics2D.Raycast(base.transform.position, (col.transform.position - base.transform.position).normalized, (col.transform.position - base.transform.position).magnitude, 1 << LayerMask.NameToLayer("Obstacle")))
		{
			return;
		}
		// A projectile counts if its stored direction is not along the switch's up vector, or if
		// it is a thrown projectile within three collider radii of its owner. For example, heading
		// straight along up gives a dot of 1 and is rejected, while heading against up gives -1
		// and is accepted.
		if (col.gameObject.layer == LayerMask.NameToLayer("Projectile"))
		{
			Projectile projectile = col.GetComponent<Projectile>();
			if (Vector2.Dot(projectile.velocityStored.normalized, base.transform.up) < 0.1f || (projectile.movement == Projectile.Movement.Throwing && projectile.owner != null && (projectile.transform.position - projectile.owner.transform.position).magnitude < Projectile.projectileColliderRadius * 3f))
			{
				this.Activate(projectile.owner);
				Color projectileColor = projectile.projectileColor;
				// Spawns a ricochet effect at the switch, turned toward the contact and tinted in
				// the projectile's colour. The spawned instance is stored on GameManager.
				Singleton<GameManager>.Instance.newVFXRico = Singleton<GameManager>.Instance.VFXRico.Spawn(base.transform.position, Quaternion.LookRotation(Vector3.forward, (col.transform.position - base.transform.position).normalized));
				Singleton<GameManager>.Instance.newVFXRico.Emit(projectileColor, 100f);
			}
		}
		else
		{
			// Any other collider is checked for an Actor on its parent transform.
			Actor actor = col.transform.parent.GetComponent<Actor>();
			if (actor != null)
			{
				this.Activate(actor);
				Color color = actor.character.Color;
				Singleton<GameManager>.Instance.newVFXRico = Singleton<GameManager>.Instance.VFXRico.Spawn(base.transform.position, Quaternion.LookRotation(Vector3.forward, (col.transform.position - base.transform.position).normalized));
				Singleton<GameManager>.Instance.newVFXRico.Emit(color, 100f);
			}
		}
	}

	/// <summary>
	/// Fades the glow from activatorColor to initColor over flashDuration with easing, then sets
	/// initColor exactly.
	/// </summary>
	private IEnumerator FlashColor()
	{
		// A one-shot switch's current glow is still the activator's colour here, so it becomes the
		// new rest colour and the lever stays lit in that colour.
		if (this.oneShotOnly)
		{
			this.initColor = this.flashRenderer.material.GetColor("_IllumColor");
		}
		this.flashRenderer.material.SetColor("_IllumColor", this.activatorColor);
		float t = 0f;
		while (t < this.flashDuration)
		{
			t += Time.deltaTime;
			this.flashRenderer.material.SetColor("_IllumColor", Color.Lerp(this.activatorColor, this.initColor, Easing.EaseOut(t / this.flashDuration)));
			yield return null;
		}
		this.flashRenderer.material.SetColor("_IllumColor", this.initColor);
		yield break;
	}

	public Animator anim;

	public Renderer flashRenderer;

	public MovingObstacle[] movingObstacles;

	public MovingDoor[] movingDoors;

	public MovingFloorReactive[] movingFloors;

	private List<ExpressiveObstacle> expressiveObstacles;

	/// <summary>
	/// Seconds until the next tutorial pulse. It counts down only while every tutorial condition in
	/// Update holds.
	/// </summary>
	public float tutorialPromptTime = 8f;

	public float cooldownTimer;

	public float cooldownDur = 0.5f;

	private Color initColor;

	private Color activatorColor;

	/// <summary>
	/// The running FlashColor enumerator, kept so that a new flash or an activation can stop it
	/// first.
	/// </summary>
	private IEnumerator flashRoutine;

	private float flashDuration = 0.75f;

	/// <summary>
	/// Cleared by a one-shot activation. It gates contacts, delayed activation and tutorial pulses.
	/// </summary>
	public bool isActive = true;

	public bool oneShotOnly;

	public bool willCompleteTutorial;
}
