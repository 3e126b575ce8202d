using FMODUnity;
using UnityEngine;

// Token: 0x02000474 RID: 1140
public class WobblyObstacle : InteractiveObstacle
{
	// Token: 0x06001577 RID: 5495 RVA: 0x00087EC4 File Offset: 0x000860C4
	protected override void Start()
	{
		base.Start();
		if (this.spring.transform.childCount == 0)
		{
			Debug.Log("spring needs at least one child");
		}
		// The spring's first child becomes its rest target. It is moved under this object so it
		// stays put while the spring body moves.
		this.springTarget = this.spring.transform.GetChild(0);
		this.springTarget.SetParent(base.transform);
	}

	// Token: 0x06001578 RID: 5496 RVA: 0x00087F28 File Offset: 0x00086128
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (this.scanForCollisions)
		{
			Projectile component = other.GetComponent<Projectile>();
			if (component != null)
			{
				// The impulse points away from the projectile and scales with the projectile's
				// speed.
				this.Interact((base.transform.position - other.transform.position).normalized * component.velocity.magnitude);
			}
		}
	}

	// Token: 0x06001579 RID: 5497 RVA: 0x00087F94 File Offset: 0x00086194
	public override void Interact(Vector2 force)
	{
		base.Interact(force);
		// Only forces above unit magnitude wake the spring. Weaker ones still add an impulse but
		// do not restart the simulation while it is at rest.
		if (force.sqrMagnitude > 1f)
		{
			this.isAtRest = false;
		}
		force *= this.inputForceModifier;
		if (this.restrictSpringToYAxis)
		{
			Vector3 vector = base.transform.InverseTransformDirection(force);
			vector.x = 0f;
			force = base.transform.TransformDirection(vector);
		}
		this.spring.AddForce(force, ForceMode.Impulse);
		if (!string.IsNullOrEmpty(this.soundEvent))
		{
			Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter(this.soundEvent, "velocity", 1f, base.transform);
		}
		// pfxForceThreshold is compared against the force after inputForceModifier and the Y-axis
		// restriction.
		if (this.pfxType != PFXType.None && force.magnitude > this.pfxForceThreshold)
		{
			Singleton<ParticleManager>.Instance.PlayPFX(this.pfxType, base.transform.TransformPoint(this.pfxPositionOffset), this.pfxColor, null);
		}
	}

	// Token: 0x0600157A RID: 5498 RVA: 0x0008808C File Offset: 0x0008628C
	private void FixedUpdate()
	{
		// The simulation stays off once the rigidbody has slept, until a strong enough Interact
		// wakes it.
		if (this.isAtRest)
		{
			return;
		}
		this.spring.rotation = base.transform.rotation;
		// Offset to the target in the target's local space. Offsets of 0.05 or less apply no pull.
		this.localDistance = this.springTarget.InverseTransformDirection(this.springTarget.position - this.spring.position);
		if (this.restrictSpringToYAxis)
		{
			this.localDistance.x = 0f;
		}
		if (this.localDistance.magnitude > 0.05f)
		{
			this.spring.AddRelativeForce(this.localDistance * this.springForce);
		}
		this.localVelocity = this.spring.transform.InverseTransformDirection(this.spring.velocity);
		if (this.restrictSpringToYAxis)
		{
			this.localVelocity.x = 0f;
		}
		if (this.localVelocity.magnitude > 0.05f)
		{
			this.spring.AddRelativeForce(-this.localVelocity * this.drag);
		}
		// Beyond maxSpringDistance, the body is moved back onto that radius and given one more
		// pull.
		if ((this.spring.position - this.springTarget.position).magnitude > this.maxSpringDistance)
		{
			this.spring.MovePosition(this.springTarget.position + Vector3.ClampMagnitude(this.spring.position - this.springTarget.position, this.maxSpringDistance));
			this.spring.AddRelativeForce(this.localDistance * this.springForce);
		}
		// The root turns to face away from the spring body while keeping its own up direction.
		this.root.transform.rotation = Quaternion.LookRotation(this.root.transform.position - this.spring.position, this.root.transform.up);
		if (this.spring.IsSleeping())
		{
			this.isAtRest = true;
		}
	}

	// Token: 0x040017CD RID: 6093
	public Transform root;

	// Token: 0x040017CE RID: 6094
	public Rigidbody spring;

	// Token: 0x040017CF RID: 6095
	private Transform springTarget;

	// Token: 0x040017D0 RID: 6096
	public bool scanForCollisions;

	// Token: 0x040017D1 RID: 6097
	[Space(12f)]
	public float drag = 2.5f;

	// Token: 0x040017D2 RID: 6098
	public float springForce = 80f;

	// Token: 0x040017D3 RID: 6099
	public float maxSpringDistance = 10f;

	// Token: 0x040017D4 RID: 6100
	public float inputForceModifier = 1f;

	// Token: 0x040017D5 RID: 6101
	[SerializeField]
	private bool isAtRest = true;

	// Token: 0x040017D6 RID: 6102
	[Tooltip("When enabled, the spring only wobbles along its local Y axis and ignores any local X movement.")]
	public bool restrictSpringToYAxis;

	// Token: 0x040017D7 RID: 6103
	private Vector3 localDistance;

	// Token: 0x040017D8 RID: 6104
	private Vector3 localVelocity;

	// Token: 0x040017D9 RID: 6105
	[EventRef]
	public string soundEvent;

	// Token: 0x040017DA RID: 6106
	[Space(12f)]
	[Header("Particle FX")]
	public PFXType pfxType;

	// Token: 0x040017DB RID: 6107
	public Color pfxColor;

	// Token: 0x040017DC RID: 6108
	public Vector3 pfxPositionOffset = Vector3.zero;

	// Token: 0x040017DD RID: 6109
	public float pfxForceThreshold = 45f;
}
