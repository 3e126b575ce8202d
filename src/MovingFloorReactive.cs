/*
 * Moves a floor between its positions on demand, using a state machine: PreMoving waits
 * preMoveDur, Moving eases toward the target, and Static is reached on arrival. A spring floor
 * that arrives at index 1 toggles itself back, waiting springPauseDur in SpringPausing and then
 * returning over springWindBackDur. Update plays a looping sound whose velocity follows audioCurve
 * over the time since the last toggle, updates the ropes, and sends at most one queued rescan area
 * per frame. FixedUpdate moves the floor and fills that queue through UpdatePaths every scanRate
 * seconds. A toggle by an actor flashes every renderer in that actor's colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovingFloorReactive : MovingFloor {

	public enum MovementState
	{
		Static,
		Moving,
		PreMoving,
		SpringPausing
	}

	public float springPauseDur = 0.25f;
	public float springWindBackDur = 2f;
	public float preMoveDur = 0.35f;
	[Header("Reactive Movement")]
	public MovementState movementState;
	bool isSpringingBack = false;
	[SerializeField]
	bool isSpring = false;
	public Player moveOwner;
	/// <summary>
	/// Pending rescan areas: UpdatePaths adds quarters of the collider bounds, and Update removes
	/// them one per frame.
	/// </summary>
	private Queue<Bounds> boundsQueue = new Queue<Bounds>(4);
	/// <summary>
	/// Time of the last toggle; the pre-move wait, the spring pause and the audio curve are all
	/// measured from it.
	/// </summary>
	float toggleTimestamp;
	bool reverse = false;
	public Vector3[] positions;
	Color initColor, activatorColor;
	public Renderer[] renderers;
	float flashDuration = 0.6f;
	IEnumerator flashRoutine;
	public DynamicRope[] dynamicRopes;

	[Header("PFX")]
	public GameObject[] speedTrailPFX;

	[Header("Pathfinding")]
	Bounds newBounds;
	/// <summary>
	/// Static, so the value Start writes here is shared by every reactive floor; it hides the base
	/// class's own scanRate.
	/// </summary>
	static float scanRate = 0.15f; //Dictates how many seconds the floor will entertain pathfinding updates
	float scanTimer;

	[Header("Audio")]
	public string movingSoundEventName = "event:/environment/moving_obstacle";
	[SerializeField]
	AnimationCurve audioCurve;
	FMOD.Studio.EventInstance movingSound;
	private bool hasReachedEndAudio = false;

	protected override void Start()
	{
		base.Start();

		// Restarted after base.Start so the first toggle moves forward from index 0.
		tr = transform;
		posIndex = 0;
		reverse = false;
		isSpringingBack = false;
		if(renderers.Length > 0)
		{
			// Only the first renderer's colour is kept; every renderer fades back to it.
			initColor = renderers[0].material.color;
		}

		if(Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
		{
			scanRate = 0.75f;
		}else{
			scanRate = 0.15f;
		}
	}

	protected override void Update()
	{
		if(movementState == MovementState.Static || movementState == MovementState.SpringPausing)
		{
			if(movingSound.isValid())
			{
				AudioManager.Instance.StopLooping(movingSound);
			}
		}
		else
		{
			if(!movingSound.isValid())
			{
				movingSound = AudioManager.Instance.PlayLooping(movingSoundEventName, transform);
			}
			// The stop sound plays once near the end of each leg; Toggle clears the flag.
			if(movePercent > 0.9f && hasReachedEndAudio == false)
			{
				hasReachedEndAudio = true;
				AudioManager.Instance.PlayOneShotAt("event:/environment/moving_obstacle_stop", transform.position);
			}
		}

		// Make the audio match the animation
		if(movingSound.isValid())
		{
			// Normalised time after the pre-move wait: with preMoveDur 0.35 and moveDur 0.5, 0.6 s
			// after a toggle gives (0.6 - 0.35) / 0.5 = 0.5.
			float velocity = audioCurve.Evaluate((Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) - preMoveDur) / moveDur);
			if(isSpringingBack)
			{
				// A spring return uses its own pause and duration and plays at 0.6 of the volume.
				velocity = audioCurve.Evaluate((Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) - springPauseDur) / springWindBackDur) * 0.6f;
			}
			if(Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) < preMoveDur)
			{
				// During the wait itself, a quartic ramp capped at 0.8 overrides both curves
				// above.
				velocity = Easing.QuartIn(Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) / preMoveDur) * 0.8f;
			}

			AudioManager.Instance.SetEventInstanceParameter(movingSound, "velocity", velocity);
		}

		// The ropes follow the floor only while it is not Static.
		if(movementState != MovementState.Static)
		{
			//Handle each rope's update connection method to keep proper pullback distance on the catapults
			foreach(DynamicRope dr in dynamicRopes)
			{
				dr.UpdateConnection();
			}
		}
		
		//If the game time continues to elapse when paused, we can remove LevelManager here
		if(Singleton<SettingsManager>.Instance.numBots == 0 && Singleton<LevelManager>.Instance.numEnemies == 0 && !Singleton<GameManager>.Instance.decoysInMatch)
        {
			return;
        }

		UpdateGraphPosition();

		//Handle the independent visitation to pathfinding updates
		if(useRotations)
		{	
			// Sends one quarter of the bounds per frame, spreading a leg's rescan over four
			// frames.
			if(boundsQueue.Count > 0)
			{
				Singleton<LevelManager>.Instance.RescanGraphArea(boundsQueue.Dequeue(), true, true);
			}
		}
	}

	protected override void FixedUpdate()
	{
		// Both waiting states hold the floor still with zero velocity until their time passes,
		// then switch to Moving and ask for paths to be rebuilt.
		if(movementState == MovementState.PreMoving)
		{
			if(Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) >= preMoveDur)
			{
				movementState = MovementState.Moving;
				Singleton<LevelManager>.Instance.RecreatePathsNextOpportunity();
			}else{
				velocity = Vector2.zero;
				return;
			}
		}else if(movementState == MovementState.SpringPausing)
		{
			if(Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) >= springPauseDur)
			{
				movementState = MovementState.Moving;
				Singleton<LevelManager>.Instance.RecreatePathsNextOpportunity();
			}else{
				velocity = Vector2.zero;
				return;
			}
		}

		if(movementState == MovementState.Moving) //Reset the position if the floor is done moving
		{
			if(movePercent < 1)
			{
				if(isSpringingBack)
				{
					// A 2 s wind-back with a 0.02 s step adds 0.01 per step, taking 100 steps.
					movePercent += Time.fixedDeltaTime / springWindBackDur;
				}else{
					movePercent += Time.fixedDeltaTime / moveDur;
				}
				// Forward legs ease out and reverse legs ease in; Clamp01 keeps the step that
				// passes 1 from overshooting.
				if(reverse)
				{
					tr.localPosition = Vector2.Lerp(startPos, targetPos, Easing.EaseIn(Mathf.Clamp01(movePercent)));
				}else{
					tr.localPosition = Vector2.Lerp(startPos, targetPos, Easing.EaseOut(Mathf.Clamp01(movePercent)));
				}
				if(useRotations)
				{
					// LerpAngle turns the short way round between the two angles.
					tr.localRotation = Quaternion.Euler(0f, 0f, Mathf.LerpAngle(startRot, targetRot, Easing.EaseInOut(Mathf.Clamp01(movePercent))));
				}
			}else{
				tr.localPosition = targetPos;
				if(useRotations)
				{
					tr.localRotation = Quaternion.Euler(0f, 0f, targetRot);
				}
				movementState = MovementState.Static;
				UpdatePaths();
				Singleton<LevelManager>.Instance.RecreatePathsNextOpportunity();

				Singleton<Camera3D>.Instance.Shake(0.2f, 0.25f);

				// Spring floors arriving at index 1 start the return at once, entering
				// SpringPausing, with the same owner and no flash.
				if(isSpring && !isSpringingBack && posIndex == 1) //When locked onto, make it snap back into position
					ToggleTargetPosition(moveOwner, true);

                reverse = false;
			}

			UpdateGraphPosition();

			Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();

			tr.localPosition += new Vector3(0f, 0f, zPos);
			velocity = ((Vector2)tr.position - lastPos) / Time.fixedDeltaTime;
			lastPos = tr.position;

			// Inside FixedUpdate, Time.deltaTime gives the fixed step, so a 0.15 s rate with a
			// 0.02 s step queues new areas about every eighth step.
			if(scanTimer < scanRate)
			{
				scanTimer += Time.deltaTime;
				return;
			}
			scanTimer = 0f;
			UpdatePaths();
		}
	}

	void ToggleTargetPosition(Actor activator = null, bool springBack = false)
	{
		// A toggle during the spring pause only ends the pause; the targets stay the same.
		if(movementState == MovementState.SpringPausing)
		{
			movementState = MovementState.Moving;
		}else{
			//Set up three variables for upcoming lerps
			startPos = positions[posIndex];
			if(useRotations)
			{
				startRot = positions[posIndex].z;
			}

			//Modify control variables
			if(movementState == MovementState.Moving || movementState == MovementState.PreMoving)
			{
				// A toggle mid-move turns back toward the previous index, and a second toggle goes
				// forward again.
				if(!reverse && positions.Length > 1)
				{
					// C#'s % keeps the sign, so index 0 gives -1, which wraps to the last
					// position.
					posIndex = (posIndex - 1) % positions.Length;
					if(posIndex < 0)
						posIndex = positions.Length - 1;
					reverse = true;
				}else{ 
					posIndex = (posIndex + 1) % positions.Length;
					reverse = false;
					if(speedTrailPFX.Length > 0)
					{
						for(int i = 0; i < speedTrailPFX.Length; i++)
						{
							// Only the trail whose index matches posIndex modulo the trail count
							// stays active.
							if(i == posIndex % speedTrailPFX.Length)
							{
								speedTrailPFX[i].SetActive(true);
							}else{
								speedTrailPFX[i].SetActive(false);
							}
						}
					}
				}	
			}else{
				posIndex = (posIndex + 1) % positions.Length;
				reverse = false;
				if(speedTrailPFX.Length > 0)
				{
					for(int i = 0; i < speedTrailPFX.Length; i++)
					{
						if(i == posIndex % speedTrailPFX.Length)
						{
							speedTrailPFX[i].SetActive(true);
						}else{
							speedTrailPFX[i].SetActive(false);
						}
					}
				}
			}

			//Set up remaining temporary variables for lerps
			targetPos = positions[posIndex];
			if(useRotations)
			{
				targetRot = positions[posIndex].z;
			}
			if(movementState == MovementState.Moving || movementState == MovementState.PreMoving)
			{
				if(positions.Length > 1)
				{
					// Mirrors progress so the reversed leg starts where the old one stopped: 0.3
					// becomes 0.7. A single position has nowhere to mirror, so it restarts at 0.
					movePercent = 1 - movePercent;
				}else{
					movePercent = 0;
				}
			}else{
				movePercent = 0;
			}

			prevBounds = collider.bounds;

			//Adjust our bounds-checking principles
			if(springBack)
			{
				// A spring return first pauses for springPauseDur; a normal toggle waits
				// preMoveDur.
				movementState = MovementState.SpringPausing;
			}else{
				movementState = MovementState.PreMoving;
			}
		}

		// Reset even when only ending a spring pause, which restarts the audio timing.
		toggleTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;

		if(activator != null)
		{
			// An actor that is not a Player leaves moveOwner null.
			moveOwner = activator as Player;
			if(springBack == false)
				PerformObstacleFlash(activator.character.Color);
		}

        // Every toggle sets this again, so a normal toggle ends a spring return's slower timing.
        isSpringingBack = springBack;
	}

	void PerformObstacleFlash(Color color)
	{
		activatorColor = color;

		if(flashRoutine != null)
			StopCoroutine(flashRoutine);
		flashRoutine = FlashColor();
		StartCoroutine(flashRoutine);
	}

	IEnumerator FlashColor()
	{
		for(int i=0; i < renderers.Length; i++)
		{
			renderers[i].material.SetColor("_Color", activatorColor);
		}

		float t = 0;
		while(t < flashDuration)
		{
			t += Time.deltaTime;
			for(int i=0; i < renderers.Length; i++)
			{
				renderers[i].material.SetColor("_Color", Color.Lerp(activatorColor, initColor, Easing.EaseOut(t/flashDuration)));
			}
			yield return null;
		}
		for(int i=0; i < renderers.Length; i++)
		{
			renderers[i].material.SetColor("_Color", initColor);
		}
	}

	override public void StartMoving()
	{
		//Implemented from the parent class but unnecessary in this case
	}

	/// <summary>
	/// Public entry point: allows the end sound to play again, plays the stop sound, then toggles.
	/// </summary>
	public void Toggle(Actor activator = null)
	{
		hasReachedEndAudio = false;
		AudioManager.Instance.PlayOneShotAt("event:/environment/moving_obstacle_stop", transform.position);
		ToggleTargetPosition(activator);
	}

	public override Vector3 GetInverseTransformPoint (Vector3 point) {
		// Rotating floors skip the graph conversion and return the point unchanged.
		if(useRotations)
			return point;
		
		return base.GetInverseTransformPoint(point);
	}

	public override Vector3 GetTransformPoint (Vector3 point) {
		if(useRotations)
			return point;

		return base.GetTransformPoint(point);
	}

	/// <summary>
	/// Queues four quarter boxes of the collider bounds. Bounds centred at (0,0) with size (4,2)
	/// give boxes of size (2,1) centred at (-1,-0.5), (-1,0.5), (1,0.5) and (1,-0.5). Trimming to
	/// 16 first keeps the queue at 20 entries at most.
	/// </summary>
	void UpdatePaths()
	{
		if(!useRotations)
			return;

		Bounds fresh = collider.bounds;
		while(boundsQueue.Count > 16)
		{
			boundsQueue.Dequeue();
		}
		Vector2 size = fresh.size * 0.5f;
		Vector2 delta = fresh.size * 0.25f;
		boundsQueue.Enqueue(new Bounds((Vector2)fresh.center - delta, size));
		boundsQueue.Enqueue(new Bounds(new Vector2(fresh.center.x - delta.x, fresh.center.y + delta.y), size));
		boundsQueue.Enqueue(new Bounds(new Vector2(fresh.center.x + delta.x, fresh.center.y + delta.y), size));
		boundsQueue.Enqueue(new Bounds(new Vector2(fresh.center.x + delta.x, fresh.center.y - delta.y), size));
	}

	private void OnDisable() 
	{
        if(movingSound.isValid())
        {
			AudioManager.Instance.StopLooping(movingSound);
        }
    }
}
