/*
 * A wandering obstacle that ignores waypoints: each step it turns by a smoothed random steer value
 * and walks along its local up. The steer is pulled back toward the start whenever the look-ahead
 * point leaves maximumRadius. A repeating hop moves the model and plays effects, a bounce briefly
 * backs it up, and Jiggle plays a squash animation. Velocity, interactions, cell extinguishing and
 * rescans are done as in the base class.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MovingObstacleBull : MovingObstacle
{
    /// <summary>
    /// Radius around the start position that the look-ahead point is steered back inside.
    /// </summary>
    [Header("Movement Settings")]
    [SerializeField]
	private float maximumRadius = 10f;

    [SerializeField]
    private float speed = 2f;

    [SerializeField]
    private float turningSpeed = 120f;

    /// <summary>
    /// Sampled with the absolute steer value to scale forward speed.
    /// </summary>
    [SerializeField]
    private AnimationCurve turningSpeedCurve;

    [SerializeField]
    private GameObject model;

    [SerializeField]
    private float speedUpRate = 0.5f;

    [SerializeField]
    private AnimationCurve bounceCurve;

    [SerializeField]
    private float bounceRate;

    [SerializeField]
    private float bounceHeight;

    [SerializeField]
    private float jiggleDuration;

    [SerializeField]
    private AnimationCurve jiggleCurveX;
    [SerializeField]
    private AnimationCurve jiggleCurveY;
    [SerializeField]
    private AnimationCurve jiggleCurveZ;


    [SerializeField]
    private ParticleSystem bouncePFX;

    /// <summary>
    /// desiredTurn is the random steer goal in -1 to 1, and targetTurn follows it smoothly through
    /// turnVelocity.
    /// </summary>
    private float targetTurn;
	private float desiredTurn;
	private float turnVelocity;

	[Header("Wandering Behavior")]
    [SerializeField]
    private float directionChangeInterval = 2f;

    [SerializeField]
    private float turnSmoothTime = 0.5f;

    [SerializeField]
    private float lookAheadTime = 0.5f; // Arc smoothness
    private float directionTimer;

	private Vector3 startPosition;
	/// <summary>
	/// Speed multiplier that climbs to 1; OnBounce sets it to -0.1, so the bull briefly moves
	/// backward.
	/// </summary>
	private float speedSlowdown;
	private Vector3 predictedPosition;
	/// <summary>
	/// Hop phase in 0 to 1; each wrap is one footstep.
	/// </summary>
	private float bounceTime;

	private ExpressiveObstacle expressiveObstacle;

	private bool isJiggling;
	private Coroutine jiggleCoroutine;

	protected override void Start()
	{
		base.Start();
		startPosition = obstacleTransform.position;
		predictedPosition = startPosition;
		// A random starting heading, with the interpolated history cleared so the obstacle does
		// not visibly swing to it.
		obstacleTransform.Rotate(0f, 0f, Random.Range(0f, 360f)); // starting angle only
		GetComponent<InterpolatedTransform>().ForgetPreviousTransforms();

		speedSlowdown = 0;

		PickNewDirection();

		expressiveObstacle = GetComponent<ExpressiveObstacle>();

		isJiggling = false;
	}

	protected override void FixedUpdate()
	{
		directionTimer -= Time.fixedDeltaTime;
		if (directionTimer <= 0f)
			PickNewDirection();

		if (speedSlowdown < 1)
			speedSlowdown = Mathf.MoveTowards(speedSlowdown, 1, Time.fixedDeltaTime * speedUpRate);

		targetTurn = Mathf.SmoothDampAngle(targetTurn, desiredTurn, ref turnVelocity, turnSmoothTime, 1000f, Time.fixedDeltaTime);

		// Forward speed from the curve at the current steer strength, times speed and the recovery
		// multiplier.
		float turningModifier = turningSpeedCurve.Evaluate(Mathf.Abs(targetTurn)) * speed * speedSlowdown;

		// The turn rate in degrees per second is targetTurn × turningSpeed; 0.5 × 120 gives 60°/s.
		obstacleTransform.Rotate(0f, 0f, targetTurn * turningSpeed * Time.fixedDeltaTime);
		obstacleTransform.position += turningModifier * Time.fixedDeltaTime * obstacleTransform.up;

		// The point lookAheadTime seconds ahead at the current speed is what KeepInsideRadius
		// tests.
		predictedPosition = obstacleTransform.position + turningModifier * lookAheadTime * obstacleTransform.up;
		KeepInsideRadius();

		bounceTime += Time.fixedDeltaTime * bounceRate;

		// One hop every 1 / bounceRate seconds, each with particles and a footstep sound.
		if (bounceTime > 1)
        {
			bounceTime--;
			bouncePFX.Play();
			Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/footstep_bull", transform.position);


		}
		
		// Lifts the model along -z by the curve value times bounceHeight.
		model.transform.localPosition = new Vector3(0, 0, -bounceCurve.Evaluate(bounceTime) * bounceHeight);

		if (Singleton<LevelManager>.Instance.level != null)
			Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();

		obstacleTransform.localPosition += new Vector3(0, 0, zPos);
		velocity = ((Vector2)obstacleTransform.position - lastPos) / Time.fixedDeltaTime;
		lastPos = obstacleTransform.position;
		if (obstacleLayer != LayerMaskName.None)
		{
			int overlappingColliderCount = Physics2D.OverlapCollider(collider, contactFilter2D, overlappingColliders);
			for (int j = 0; j < overlappingColliderCount; j++)
			{
				if (overlappingColliders[j] != null && overlappingColliders[j].CompareTag("InteractiveObstacle"))
				{
					overlappingColliders[j].GetComponent<InteractiveObstacle>().Interact(velocity);
				}
			}
		}

		Singleton<CellManager>.Instance.ExtinguishCellsTouchingCollider2D(collider);

		if (scanTimer < scanRate)
		{
			scanTimer += Time.deltaTime;
			return;
		}
		else
		{
			UpdatePaths();
			scanTimer = 0;
		}
	}

	/// <summary>
	/// A new random steer goal held for directionChangeInterval seconds.
	/// </summary>
	private void PickNewDirection()
	{
		desiredTurn = Random.Range(-1f, 1f);
		directionTimer = directionChangeInterval;
	}

	/// <summary>
	/// Runs every step after the random pick, so while the look-ahead point is outside it overrides
	/// desiredTurn. A 60° angle to the centre gives 0.5, and 120° or more clamps to ±1.
	/// </summary>
	private void KeepInsideRadius()
	{
		Vector3 toTarget = predictedPosition - startPosition;
		if (toTarget.magnitude > maximumRadius)
		{
			Vector3 toCenter = (startPosition - predictedPosition).normalized;
			float turnAngle = Vector3.SignedAngle(obstacleTransform.up, toCenter, Vector3.forward);
			desiredTurn = Mathf.Clamp(turnAngle / 120, -1f, 1f);
		}
	}

	public override void OnBounce()
	{
		base.OnBounce();

		// Backs up slightly and straightens the turn; speedSlowdown then recovers toward 1.
		speedSlowdown = -0.1f;
		targetTurn = 0;
	}

	// Interaction

	public void Jiggle()
	{
		// A running jiggle is not restarted, but every call triggers the blink.
		if (!isJiggling)
		{
			if (jiggleCoroutine != null)
				StopCoroutine(jiggleCoroutine);
			jiggleCoroutine = StartCoroutine(JiggleCoroutine());
		}
		if (expressiveObstacle != null)
			expressiveObstacle.SetFacialExpression(ExpressiveObstacle.FacialExpression.blink, .2f);
	}

	/// <summary>
	/// Scales the model by the three curves over jiggleDuration, then restores unit scale and
	/// clears the flag.
	/// </summary>
	public IEnumerator JiggleCoroutine()
	{
		float t = 0;
		float duration = jiggleDuration;
		isJiggling = true;

		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/bull_snort", transform.position);

		while (t < duration)
		{
			t += Time.deltaTime;

			model.transform.localScale = new Vector3(jiggleCurveX.Evaluate(t/duration), jiggleCurveY.Evaluate(t / duration), jiggleCurveZ.Evaluate(t / duration));
			yield return null;
		}
		model.transform.localScale = Vector3.one;
		isJiggling = false;
	}
}
