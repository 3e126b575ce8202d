/*
 * A spring wobble: a Rigidbody spring is pulled toward a target point, and a root transform is
 * turned to face away from it, so hits make the obstacle sway and settle. Start makes the spring's
 * first child the target by parenting it to this object. Interact is called directly, or from
 * projectile triggers when scanForCollisions is set; it adds an impulse and can wake the
 * simulation. FixedUpdate then applies spring force, damping and a distance clamp until the
 * Rigidbody sleeps.
 */
using FMODUnity;
using UnityEngine;

public class WobblyObstacle : InteractiveObstacle
{
	protected override void Start()
	{
		base.Start();
		if (this.spring.transform.childCount == 0)
		{
			Debug.Log("spring needs at least one child");
		}
		this.springTarget = this.spring.transform.GetChild(0);
		// Reparenting the target to this object keeps it fixed relative to the obstacle rather
		// than riding on the spring body, so it serves as the rest point.
		this.springTarget.SetParent(base.transform);
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (this.scanForCollisions)
		{
			Projectile projectile = other.GetComponent<Projectile>();
			if (projectile != null)
			{
				// The force points from the projectile toward this object, scaled by the
				// projectile's speed. A projectile at speed 20 gives a push of magnitude 20 before
				// inputForceModifier.
				this.Interact((base.transform.position - other.transform.position).normalized * projectile.velocity.magnitude);
			}
		}
	}

	public override void Interact(Vector2 force)
	{
		base.Interact(force);
		// Only pushes above magnitude 1, measured before the modifier, wake the simulation.
		// Smaller pushes still add their impulse, but FixedUpdate stays idle if it was at rest.
		if (force.sqrMagnitude > 1f)
		{
			this.isAtRest = false;
		}
		force *= this.inputForceModifier;
		// Removes the push's local X component, so the spring is not driven sideways.
		if (this.restrictSpringToYAxis)
		{
			Vector3 localForce = base.transform.InverseTransformDirection(force);
			localForce.x = 0f;
			force = base.transform.TransformDirection(localForce);
		}
		this.spring.AddForce(force, ForceMode.Impulse);
		if (!string.IsNullOrEmpty(this.soundEvent))
		{
			Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter(this.soundEvent, "velocity", 1f, base.transform);
		}
		// The 45 threshold is compared with the push after the modifier and the axis restriction.
		if (this.pfxType != PFXType.None && force.magnitude > this.pfxForceThreshold)
		{
			Singleton<ParticleManager>.Instance.PlayPFX(this.pfxType, base.transform.TransformPoint(this.pfxPositionOffset), this.pfxColor, null);
		}
	}

	private void FixedUpdate()
	{
		if (this.isAtRest)
		{
			return;
		}
		// Matching the spring's rotation to the obstacle each step keeps AddRelativeForce acting
		// in the obstacle's orientation.
		this.spring.rotation = base.transform.rotation;
		this.localDistance = this.springTarget.InverseTransformDirection(this.springTarget.position - this.spring.position);
		if (this.restrictSpringToYAxis)
		{
			this.localDistance.x = 0f;
		}
		// The dead zones of 0.05 on distance and on velocity skip tiny corrections, so the body
		// can settle and sleep.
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
		// Beyond maxSpringDistance the body is moved back onto that radius and given an extra
		// pull. At 12 units with a maximum of 10, it is placed 10 units from the target along the
		// same line.
		if ((this.spring.position - this.springTarget.position).magnitude > this.maxSpringDistance)
		{
			this.spring.MovePosition(this.springTarget.position + Vector3.ClampMagnitude(this.spring.position - this.springTarget.position, this.maxSpringDistance));
			this.spring.AddRelativeForce(this.localDistance * this.springForce);
		}
		this.root.transform.rotation = Quaternion.LookRotation(this.root.transform.position - this.spring.position, this.root.transform.up);
		// Rest is set only when physics puts the body to sleep. A push above magnitude 1 in
		// Interact clears it again.
		if (this.spring.IsSleeping())
		{
			this.isAtRest = true;
		}
	}

	public Transform root;

	public Rigidbody spring;

	private Transform springTarget;

	public bool scanForCollisions;

	[Space(12f)]
	public float drag = 2.5f;

	public float springForce = 80f;

	public float maxSpringDistance = 10f;

	public float inputForceModifier = 1f;

	/// <summary>
	/// Starts true, so FixedUpdate does nothing until the first push above magnitude 1.
	/// </summary>
	[SerializeField]
	private bool isAtRest = true;

	[Tooltip("When enabled, the spring only wobbles along its local Y axis and ignores any local X movement.")]
	public bool restrictSpringToYAxis;

	private Vector3 localDistance;

	private Vector3 localVelocity;

	[EventRef]
	public string soundEvent;

	[Space(12f)]
	[Header("Particle FX")]
	public PFXType pfxType;

	public Color pfxColor;

	public Vector3 pfxPositionOffset = Vector3.zero;

	public float pfxForceThreshold = 45f;
}
