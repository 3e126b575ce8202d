/*
 * Drives an obstacle that either slides through the waypoints in positions or spins in place,
 * changed from outside through Toggle. Toggle picks the next target (or turns back mid-move),
 * stamps toggleTimestamp and enters a PreMoving or SpringPausing delay. FixedUpdate waits out that
 * delay and advances movePercent with easing. Each moving step it derives velocity from
 * displacement, pushes overlapping interactive obstacles and extinguishes touched cells. Update
 * only feeds the looping sound and drains queued rescans, while UpdatePaths rescans pathfinding
 * over the area between prevBounds and the current collider bounds, throttled by scanTimer and
 * scanRate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMOD.Studio;
using UnityEngine;
using Rewired;
#pragma warning disable 0649

// Changes the transform between two positions
public class MovingObstacle : MonoBehaviour
{
	/// <summary>
	/// Static and SpringPausing stop the loop sound in Update; PreMoving and SpringPausing hold
	/// velocity at zero until their delay since toggleTimestamp has passed.
	/// </summary>
	public enum MovementState
	{
		Static,
		Moving,
		PreMoving,
		SpringPausing,
	}

	/// <summary>
	/// Start clears isSpring unless there are exactly two positions; a spring that reaches index 1
	/// on a forward push is sent back automatically in FixedUpdate.
	/// </summary>
	[SerializeField, Header("Moving Obstacle Behaviour")]
	protected bool isSpring;
	public bool isRotatingObstacle = false;
	public bool isRotatingClockwise = true;
	public bool randomizedStart = false;

	/// <summary>
	/// Index of the current target in positions; for rotating obstacles it indexes
	/// rotatingDurations instead.
	/// </summary>
	[SerializeField, Header("Movement")]
	protected int posIndex;
	public Vector2[] positions;
	protected Collider2D[] touchingFires = new Collider2D[32];

	protected Vector2 startPos, targetPos;
	protected float zPos;
	protected Vector2 lastPos;
	public Vector2 velocity;

	protected Transform obstacleTransform;
	protected Collider2D collider;
	protected Vector2 colliderSize;
	protected bool reverse;

	/// <summary>
	/// Progress of the current leg from 0 toward 1; it may pass 1 for one step before FixedUpdate
	/// snaps to targetPos.
	/// </summary>
	[SerializeField]
	protected float movePercent;

	[Header("Speed")]
	public float moveDur = .5f;
	public float springPauseDur = .25f;
	public float rotatingDur = 4f;
	/// <summary>
	/// Radians per second for one turn every rotatingDur seconds; rotatingDur 4 gives 90°/s, about
	/// 1.571 rad/s.
	/// </summary>
	public float angularVelocity => (1f / rotatingDur) * 360 * Mathf.Deg2Rad;
	public float[] rotatingDurations;
	public float springWindBackDur = 2;
	public float preMoveDur = .35f;

	/// <summary>
	/// Seconds between path rescans while moving; Start replaces this per platform.
	/// </summary>
	protected float scanRate = .15f;
	public bool trackWithCamera = true;

	/// <summary>
	/// Rotating obstacles are forced to Moving every physics step.
	/// </summary>
	[Header("State")]
	public MovementState movementState = MovementState.Static;
	protected bool isSpringingBack;
	/// <summary>
	/// TimeKeeper time of the last toggle; it times the pre-move and spring-pause delays and the
	/// audio ramp.
	/// </summary>
	protected float toggleTimestamp;

	public Player moveOwner;
	/// <summary>
	/// When set, each rescan area is split into four quarter boxes that Update processes one per
	/// frame.
	/// </summary>
	public bool rescanInQuadrants;
	protected float scanTimer;

	public bool bouncePlayer;

	/// <summary>
	/// prevBounds holds the collider bounds at the last rescan or toggle; together with newBounds
	/// it spans the swept area.
	/// </summary>
	protected Bounds newBounds, prevBounds;
	Queue<Bounds> boundsQueue;

	Color initColor, activatorColor;
	float flashDuration = .6f;
	Renderer[] renderers;
	IEnumerator flashRoutine;

	[Header("Audio")]
	[SerializeField]
	AnimationCurve audioCurve;
	public bool rescanPathsAfterMoving = true;
	private EventInstance movingSound;
	public string movingSoundEventName = "event:/environment/moving_obstacle";
	protected bool hasReachedEndAudio;

	[Header("PFX")]
	public GameObject[] speedTrailPFX;

	[Header("Collisions")]
	public LayerMask obstacleLayer;
	protected Collider2D[] overlappingColliders = new Collider2D[16];
	protected ContactFilter2D contactFilter2D;

	private static float updateError = 0.25f;

    protected virtual void Start()
    {
		obstacleTransform = transform;
		posIndex = 0;

		collider = GetComponent<Collider2D>();
		colliderSize = collider.bounds.size;

		zPos = obstacleTransform.localPosition.z;
		reverse = false;
		isSpringingBack = false;

		contactFilter2D.SetLayerMask(obstacleLayer);
		contactFilter2D.useTriggers = false;

		// Half the time the obstacle starts at positions[1], which needs at least two positions;
		// prevBounds keeps the bounds from before the jump, and the interpolated transform's
		// history is cleared.
		if (randomizedStart)
		{
			if (UnityEngine.Random.value > 0.5f)
			{
				posIndex = 1;
				prevBounds = collider.bounds;
				obstacleTransform.localPosition = positions[posIndex];
				GetComponent<InterpolatedTransform>().ForgetPreviousTransforms();
			}
		}

		lastPos = obstacleTransform.position;

		renderers = GetComponentsInChildren<Renderer>();
		// FlashColor fades back to this color, which is taken from the first child renderer, so at
		// least one renderer must exist.
		initColor = renderers[0].material.color;

		if (isSpring && positions.Length != 2)
        {
			Debug.LogWarning("Moving obstacle" + gameObject.name + "' is spring' but has " + positions.Length + " positions when it should have 2");
			isSpring = false;
        }

		if (isRotatingObstacle)
        {
            if (rotatingDurations != null && rotatingDurations.Length > 1)
            {
				// posIndex is 0 or 1 here, so rotatingDur starts at the matching entry.
				rotatingDur = rotatingDurations[posIndex];
            }
        }

        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
        {
			scanRate = .5f;
			if (isRotatingObstacle)
				scanRate = .75f;
		} else
        {
			scanRate = .15f;
		}
		
		// A random first offset within one scanRate staggers when obstacles that start together do
		// their first rescan.
		scanTimer = UnityEngine.Random.Range(0f, scanRate);

		if (rescanInQuadrants)
        {
			boundsQueue = new Queue<Bounds>(4);
        }
    }

	protected virtual void Update()
	{
		// Paused or resting obstacles stop the loop sound and do nothing else this frame.
		if (movementState == MovementState.Static || movementState == MovementState.SpringPausing)
		{
			if (movingSound.isValid())
				Singleton<AudioManager>.Instance.StopLooping(movingSound, true);

			return;
		}

		// An empty event name turns off the loop sound.
		if (!movingSound.isValid() && movingSoundEventName != string.Empty)
			movingSound = Singleton<AudioManager>.Instance.PlayLooping(movingSoundEventName, transform);

		// Check if we've finished
		if (movePercent > .9f && !hasReachedEndAudio)
		{
            // Fires once after movePercent passes 0.9, before the final snap. Only Toggle clears
            // the flag, so the automatic spring return, which calls ToggleTargetPosition directly,
            // does not fire it again.
            OnReachedTarget();
			hasReachedEndAudio = true;
			Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/moving_obstacle_stop", transform.position);
		}

		if (isRotatingObstacle)
		{
			float rotationSpeed = angularVelocity / 25f;
			// The parameter runs from 0 when up points down to twice rotationSpeed when up matches
			// world up; with rotatingDur 4 that range is 0 to about 0.126.
			Singleton<AudioManager>.Instance.SetEventInstanceParameter(movingSound, "velocity", Vector2.Dot(obstacleTransform.up, Vector2.up) * rotationSpeed + rotationSpeed);
		}
		else
		{
			// After the pre-move delay the curve is sampled by move fraction; with preMoveDur .35,
			// moveDur .5 and 0.6 s elapsed, it reads the curve at 0.5.
			float velocityValue = audioCurve.Evaluate((Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) - preMoveDur) / moveDur);

			if (Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) < preMoveDur)
			{
				// During the pre-move delay the parameter rises from 0 to 0.8 with a quartic
				// ease-in.
				velocityValue = (Easing.QuartIn(Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) / preMoveDur) * .8f);
			}
			Singleton<AudioManager>.Instance.SetEventInstanceParameter(movingSound, "velocity", velocityValue);
		}

		// Rescan if needed
		if (rescanInQuadrants)
		{
			// Only one queued quadrant is rescanned per frame, spreading the cost of a batch over
			// four frames.
			if (boundsQueue.Count > 0)
			{
				Singleton<LevelManager>.Instance.RescanGraphArea(boundsQueue.Dequeue(), true, true);
			}
		}
	}

	protected float angularVelocityAcceleration;

	protected virtual void FixedUpdate()
	{
		// Rotate
		if (isRotatingObstacle)
		{
			movementState = MovementState.Moving;
			if (rotatingDurations != null && rotatingDurations.Length > 1)
            {
	            // A longer (slower) target duration is approached with SmoothDamp over about 0.5
	            // s; a shorter (faster) one is applied at once.
	            if (rotatingDur < rotatingDurations[posIndex])
	            {
					rotatingDur = Mathf.SmoothDamp(rotatingDur, rotatingDurations[(posIndex)], ref angularVelocityAcceleration, .5f);
				}
				else
	            {
					rotatingDur = rotatingDurations[posIndex];
				}
            }
			// Degrees per step are 360 / rotatingDur × fixedDeltaTime, negated for clockwise;
			// rotatingDur 4 with a 0.02 s step turns 1.8° per step.
			obstacleTransform.Rotate(new Vector3(0, 0, ((isRotatingClockwise ? -1 : 1) * (360 / rotatingDur) * Time.fixedDeltaTime)));

			if (scanTimer < scanRate)
			{
				scanTimer += Time.deltaTime;
				return;
			}
			else
			{
				scanTimer = 0;
			}
			UpdatePaths();
			return;
		}
		else
		{
			if (movementState == MovementState.PreMoving)
			{
				// Once the delay has passed, the state becomes Moving and movement starts in the
				// same step.
				if (Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) < preMoveDur)
				{
					velocity = Vector2.zero;
					return;
				}
				movementState = MovementState.Moving;
			}

			if (movementState == MovementState.SpringPausing)
            {
				if (Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) < springPauseDur)
				{
					velocity = Vector2.zero;
					return;
				}
				movementState = MovementState.Moving;
            }
		}

		if (movementState == MovementState.Moving)
		{
			if (movePercent < 1)
			{
				// The spring's return leg uses springWindBackDur; with a 0.02 s step, moveDur .5
				// takes 25 steps and a 2 s wind-back takes 100.
				if (isSpringingBack)
				{
					movePercent += Time.fixedDeltaTime / springWindBackDur;
				}
				else
				{
					movePercent += Time.fixedDeltaTime / moveDur;
				}

				// Move
				if (reverse)
				{
					// Reversed legs ease in and forward legs ease out; Clamp01 keeps an
					// overshooting movePercent from extrapolating.
					obstacleTransform.localPosition = Vector2.Lerp(startPos, targetPos, Easing.EaseIn(Mathf.Clamp01(movePercent)));
				}
				else
				{
					obstacleTransform.localPosition = Vector2.Lerp(startPos, targetPos, Easing.EaseOut(Mathf.Clamp01(movePercent)));
				}
			}
			else
			{
				// At 1 or more the obstacle snaps exactly to targetPos and stops.
				obstacleTransform.localPosition = targetPos;

				movementState = MovementState.Static;

				Singleton<Camera3D>.Instance.Shake(.2f, .25f);

				if (isSpring && !isSpringingBack && posIndex == 1)
				{
					// The return toggles with springBack, so the obstacle waits springPauseDur in
					// SpringPausing and then winds back to index 0 over springWindBackDur.
					ToggleTargetPosition(moveOwner, true);
				}
				reverse = false;
				// A final rescan at rest, whatever scanTimer holds.
				UpdatePaths();
			}
			Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();
			// Update velocity
			obstacleTransform.localPosition += new Vector3(0, 0, zPos);
			// Assigning a Vector2 to localPosition zeroes z, so the captured zPos is added back
			// before velocity is measured; moving 0.1 units in a 0.02 s step gives 5 units/s.
			velocity = ((Vector2)obstacleTransform.position - lastPos) / Time.fixedDeltaTime;
			lastPos = obstacleTransform.position;

			// Check against obstacles
			if (obstacleLayer != LayerMaskName.None)
            {
				// Only colliders tagged InteractiveObstacle are pushed, and at most 16 overlaps
				// are read per step.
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
	}

	protected virtual void OnReachedTarget()
	{
	}

	/// <summary>
	/// Stops any running flash first, so only one FlashColor coroutine changes the materials at a
	/// time.
	/// </summary>
	protected void PerformObstacleFlash(Color color)
	{
		activatorColor = color;
		if (flashRoutine != null)
		{
			StopCoroutine(flashRoutine);
		}
		flashRoutine = FlashColor();
		StartCoroutine(flashRoutine);
	}

	/// <summary>
	/// With fewer than two rotatingDurations, a rotating obstacle reverses direction; otherwise it
	/// steps to the next duration. Non-rotating obstacles start or reverse a move.
	/// </summary>
	public virtual void Toggle(Actor activator = null)
	{
		hasReachedEndAudio = false;
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/environment/moving_obstacle_stop", transform.position);

        if (isRotatingObstacle)
        {
            if (rotatingDurations == null || rotatingDurations.Length < 2)
            {
	            ToggleRotationDirection(activator);
            }
            else
            {
	            SetNextRotationSpeed(rotatingDurations, activator);
            }
		}
        else
        {
			ToggleTargetPosition(activator);
		}
	}

	/// <summary>
	/// Only advances posIndex; FixedUpdate then eases rotatingDur toward the chosen entry. Neither
	/// moveOwner nor toggleTimestamp changes here.
	/// </summary>
	private void SetNextRotationSpeed(float[] rotDurations, Actor activator = null)
    {
		posIndex = (posIndex + 1) % rotDurations.Length;

		if (activator != null && activator.character != null)
			PerformObstacleFlash(activator.character.Color);
	}

	/// <summary>
	/// The new direction applies on the next FixedUpdate; the timestamp restarts the audio timing.
	/// </summary>
	private void ToggleRotationDirection(Actor activator = null)
    {
		isRotatingClockwise = !isRotatingClockwise;

		toggleTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;

		if (activator != null)
		{
			moveOwner = activator as Player; // If the owner is not a player, this will give us null, which signifies that its a monster
			PerformObstacleFlash(activator.character.Color);
		}
	}

	protected virtual void ToggleTargetPosition(Actor activator = null, bool springBack = false)
	{
		// A toggle during the spring pause cancels the pause and moves on toward the current
		// target without changing it.
		if (movementState == MovementState.SpringPausing)
		{
			movementState = MovementState.Moving;
			return;
		}

		// When at rest this is the current waypoint; mid-move it is the waypoint being approached.
		startPos = positions[posIndex];

		// If we haven't reached the target, don't increment the targetPos index
		// Instead, set our target index to our "prev" target index
		if (movementState == MovementState.Moving || movementState == MovementState.PreMoving)
		{
			// Mid-move, a forward leg steps the index back, and a leg that is already reversing
			// steps forward again. C# % keeps the sign, so -1 from index 0 is wrapped to the last
			// index by hand.
			if (!reverse && positions.Length > 1)
			{
				posIndex = (posIndex - 1) % positions.Length;
				if (posIndex < 0)
				{
					posIndex = positions.Length - 1;
				}
				reverse = true;
			}
			else
			{
				posIndex = (posIndex + 1) % positions.Length;
				reverse = false;

				// Turns on only the trail whose slot matches the new index modulo the trail count.
				if (speedTrailPFX.Length != 0)
				{
					for(int i = 0; i < speedTrailPFX.Length; i++)
                    {
						if (i == (posIndex % speedTrailPFX.Length))
                        {
							speedTrailPFX[i].SetActive(true);
						} else
                        {
							speedTrailPFX[i].SetActive(false);
                        }
                    }
				}
			}
		}
		else
		{
			posIndex = (posIndex + 1) % positions.Length;
			reverse = false;

			if (speedTrailPFX.Length != 0)
			{
				for (int i = 0; i < speedTrailPFX.Length; i++)
				{
					if (i == posIndex % speedTrailPFX.Length)
					{
						speedTrailPFX[i].SetActive(true);
					}
					else
					{
						speedTrailPFX[i].SetActive(false);
					}
				}
			}
		}

		targetPos = positions[posIndex];

		// Calculate how far we've progressed in movement, so we can start from there.  Otherwise, we would just snap to the new direction
		if (movementState == MovementState.Moving || movementState == MovementState.PreMoving)
		{
			// The leg restarts from its mirror point; 30% through 0→1, a toggle lerps from
			// positions[1] to positions[0] starting at 0.7, near the current spot. A single
			// position restarts at 0.
			if (positions.Length > 1)
				movePercent = 1 - movePercent;
			else
				movePercent = 0;
		}
		else
		{
			movePercent = 0;
		}

		// Bounds from before the move, so the first rescan covers the vacated area.
		prevBounds = collider.bounds;

		if (springBack)
		{
			movementState = MovementState.SpringPausing;
		}
		else
        {
			movementState = MovementState.PreMoving;
        }

		toggleTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;

		if (activator != null)
		{
			moveOwner = activator as Player; // If the owner is not a player, this will give us null, which signifies that its a monster
			// The automatic spring return does not flash.
			if (!springBack)
			{
				PerformObstacleFlash(activator.character.Color);
			}
		}
		// This flag selects springWindBackDur and stops FixedUpdate from starting another spring
		// return at the end of this leg.
		isSpringingBack = springBack;
	}

	public void UpdatePaths()
	{
		if (!rescanPathsAfterMoving) { return; }

		newBounds = collider.bounds;

        // If both the old and new bounds lie fully outside the level, only the record is updated.
        if (Singleton<LevelManager>.Instance.IsBoundsFullyOutOfBounds(prevBounds) && Singleton<LevelManager>.Instance.IsBoundsFullyOutOfBounds(newBounds))
        {
			prevBounds = newBounds;
			return;
        }

		Bounds fullBounds = newBounds;
		fullBounds.Encapsulate(prevBounds);

		if (rescanInQuadrants)
		{
			// Trim off bounds, to limit number of pathfind recalculations

			while (boundsQueue.Count > 16)
			{
				boundsQueue.Dequeue();
			}

			// The four boxes are half the full size, centred a quarter size off the centre; a 4×2
			// area at the origin gives 2×1 boxes at (±1, ±0.5). prevBounds is not advanced in this
			// branch, so each batch spans from the toggle position to now.
			Vector2 newExtents = fullBounds.size * .5f;
			Vector2 centerOffset = fullBounds.size * .25f;

			boundsQueue.Enqueue(new Bounds((Vector2)fullBounds.center - centerOffset, newExtents));
			boundsQueue.Enqueue(new Bounds(new Vector2(fullBounds.center.x - centerOffset.x, fullBounds.center.y + centerOffset.y), newExtents));
			boundsQueue.Enqueue(new Bounds(new Vector2(fullBounds.center.x + centerOffset.x, fullBounds.center.y + centerOffset.y), newExtents));
			boundsQueue.Enqueue(new Bounds(new Vector2(fullBounds.center.x + centerOffset.x, fullBounds.center.y - centerOffset.y), newExtents));
		}
		else
		{
			// Without quadrants the old bounds are rescanned, the new bounds are marked
			// unwalkable, and prevBounds moves forward.
			Singleton<LevelManager>.Instance.RescanGraphArea(prevBounds, true, false);
			Singleton<LevelManager>.Instance.MarkAreaUnwalkable(newBounds, true);
			prevBounds = newBounds;
		}
	}

	/// <summary>
	/// Sets every renderer to the activator color, fades back to initColor with EaseOut over
	/// flashDuration, and ends on the exact initColor.
	/// </summary>
	IEnumerator FlashColor()
	{
		for(int j = 0; j < renderers.Length; j++)
        {
            renderers[j].material.SetColor("_Color", activatorColor);
        }
		float t = 0;
		while (t < flashDuration)
		{
			t += Time.deltaTime;
			for (int j = 0; j < renderers.Length; j++)
			{
				renderers[j].material.SetColor("_Color", Color.Lerp(activatorColor, initColor, Easing.EaseOut(t / flashDuration)));
			}
			yield return null;
		}
		for (int j = 0; j < renderers.Length; j++)
		{
			renderers[j].material.SetColor("_Color", initColor);
		}
	}

	/// <summary>
	/// Empty hook that subclasses override to react to a bounce.
	/// </summary>
	public virtual void OnBounce()
	{

	}

	/// <summary>
	/// Stops the loop sound so it does not play on while the obstacle is disabled.
	/// </summary>
	void OnDisable()
	{
		if (movingSound.isValid())
			Singleton<AudioManager>.Instance.StopLooping(movingSound, true);
	}
}
