using System;
using UnityEngine;

/// <summary>
/// Floor that cycles through positionRotations in order; x and y are the local position and z the
/// rotation in degrees when useRotations is set.
/// </summary>
public class MovingFloor : MonoBehaviour {

	public int posIndex = 0;
	public Vector3[] positionRotations;
	public bool useRotations;
	public bool counterClockwise;
	public float moveDurMin = 0.5f;
	public float moveDurMax = 0.5f;
	public MovementType movementType;
	public enum MovementType
	{
		linear,
		circular,
		eased,
		supercircular,
		easedsoft
	}

	public bool trackWithCamera = true;

	//Private Variables
	protected Vector2 startPos;
	protected Vector2 targetPos;
	protected float zPos;
	protected float startRot;
	protected float targetRot;

	protected Vector2 lastPos;
	public Vector2 velocity;

	protected Transform tr;
	public Collider2D collider;
	public Collider2D[] childColliders;
	protected float hv;
	protected Bounds hw, prevBounds, merged;

	protected Quaternion newRotation, prevRotation;
	protected Vector3 minDiff, maxDiff;

	public float movePercent = 0f;
	protected float moveDur;
	protected float newMoveDur;
	public bool isMoving = false;
	/// <summary>
	/// The rescan threshold below is read by derived classes in place of this one.
	/// </summary>
	protected static float updateError = 0.25f; //The threshold that determines whether this floor needs to rescan pathfinding nodes
	protected static float scanRate = 0.05f; //Dictates how many seconds the floor will entertain pathfinding updates
	public bool skipLastPos = false;

	[Header("Audio")]
	public string movingSoundEventName = string.Empty;
	protected FMOD.Studio.EventInstance movingSoundEvent;

	public Pathfinding.Util.GraphTransform graphTransformation { get; private set; }
	Matrix4x4 originalMatrix;
	public Pathfinding.GraphMask graphMask;
	Vector3 originalPosition;
	Quaternion originalRotation;

    public float cellGridWidth;
    public float cellGridHeight;
    public CellManager.Cell[][] cellGrid;

	virtual protected void Start()
	{
		tr = transform;
		collider = GetComponent<Collider2D>();
		zPos = tr.localPosition.z;
		isMoving = false;
		lastPos = tr.position;
		moveDur = moveDurMin;
		// Random offset between -0.0375 and 0 with the default scanRate of 0.05.
		hv = UnityEngine.Random.Range(-scanRate * 0.75f, 0f);

		// Baseline world-to-local matrix; later graph transforms are current localToWorld times
		// this, so they describe movement since Start.
		originalMatrix = transform.worldToLocalMatrix;
		originalPosition = transform.position;
		originalRotation = transform.rotation;
		// Makes the first UpdateGraphPosition build graphTransformation even when nothing has
		// moved yet, so later lookups never see it unset.
		transform.hasChanged = true; //Force the graph update function to update
		UpdateGraphPosition();

		// Grid size is rounded to whole cells, e.g. a height of 10 with a cell size of 2 gives 5
		// rows; a size below half a cell gives zero rows.
		int rowCount = Mathf.RoundToInt(cellGridHeight / CellManager.cellSize);
        int columnCount = Mathf.RoundToInt(cellGridWidth / CellManager.cellSize);

        cellGrid = new CellManager.Cell[rowCount][];
        for(int i = 0; i < cellGrid.Length; i++)
        {
            cellGrid[i] = new CellManager.Cell[columnCount];
            for(int j = 0; j < cellGrid[i].Length; j++)
            {
                cellGrid[i][j] = new CellManager.Cell();
            }
        }
	}

	virtual public void StartMoving()
	{
		ToggleTargetPosition();

		if(movingSoundEventName != string.Empty)
        {
			// A looping sound already playing is left alone, so repeated StartMoving calls never
			// stack instances.
			if(!movingSoundEvent.isValid())
			{
				movingSoundEvent = AudioManager.Instance.PlayLooping(movingSoundEventName, transform);
				AudioManager.Instance.SetEventInstanceParameter(movingSoundEvent, "velocity", 0.3f);
			}
        }
	}

	//Custom methods for moving the floors, create an overridable function for each
	//Recommendation: Create a class that extends this one for each ridiculous movement
	virtual protected void Update()
	{
		if(!isMoving)
		{
			return;
		}
		
		//If the game time continues to elapse when paused, we can remove LevelManager here
		if(Singleton<SettingsManager>.Instance.numBots == 0 && Singleton<LevelManager>.Instance.numEnemies == 0 && !Singleton<GameManager>.Instance.decoysInMatch)
        {
			return;
        }

		UpdateGraphPosition();
	}

	protected void UpdateGraphPosition()
	{
		//Update the graph transformation only if the transform has changed
		//This avoids recalculating the transformation matrix every time
		if (transform.hasChanged) {
			// Maps points from the floor's Start pose to its current pose.
			graphTransformation = new Pathfinding.Util.GraphTransform(transform.localToWorldMatrix * originalMatrix);
			transform.hasChanged = false;
		}
	}

	public virtual Vector3 GetInverseTransformPoint (Vector3 point) {
		UpdateGraphPosition();

		return graphTransformation.InverseTransform(point);
	}

	public virtual Vector3 GetTransformPoint (Vector3 point) {
		UpdateGraphPosition();

		return graphTransformation.Transform(point);
	}

	virtual protected void FixedUpdate()
	{
		if(isMoving)
		{
			if(movePercent < 1)
			{
                // Duration drifts toward the random newMoveDur set on each toggle instead of
                // jumping, smoothing speed changes between legs.
                moveDur = Mathf.Lerp(moveDur, newMoveDur, Time.fixedDeltaTime);
				movePercent += Time.fixedDeltaTime / moveDur;
				switch(movementType)
				{
                    case MovementType.linear:
                        tr.localPosition = Vector2.Lerp(startPos, targetPos, movePercent);
					    break;
                    case MovementType.circular:
                        // Odd and even legs swap which axis eases in and which eases out, so
                        // consecutive legs trace opposite quarter arcs.
                        tr.localPosition = new Vector2(Mathf.Lerp(startPos.x, targetPos.x, (posIndex % 2 == 0 ? Easing.EaseIn(movePercent) : Easing.EaseOut(movePercent))),
                                                         Mathf.Lerp(startPos.y, targetPos.y, (posIndex % 2 == 0 ? Easing.EaseOut(movePercent) : Easing.EaseIn(movePercent))));
                        break;
                    case MovementType.supercircular:
                        float s = Easing.SubtleOutIn(movePercent);
                        // Blends two paths that pass through startPos + targetPos, which only lies
                        // between the points when the stored values are offsets.
                        tr.localPosition = Vector2.Lerp(new Vector2(Mathf.Lerp(startPos.x, startPos.x + targetPos.x, Easing.EaseInOut(movePercent)),
                                                                      Mathf.Lerp(startPos.y, startPos.y + targetPos.y, Easing.EaseInOut(movePercent))),
													    new Vector2(Mathf.Lerp(startPos.x + targetPos.x, targetPos.x, Easing.EaseInOut(movePercent)),
                                                                      Mathf.Lerp(startPos.y + targetPos.y, targetPos.y, Easing.EaseInOut(movePercent))),
													    s);

						break;

                    case MovementType.eased:
                        tr.localPosition = new Vector2(Mathf.Lerp(startPos.x, targetPos.x, Easing.CubicInOut(movePercent)),
                                                         Mathf.Lerp(startPos.y, targetPos.y, Easing.EaseInOut(movePercent)));
                        break;

                    case MovementType.easedsoft:
                        tr.localPosition = new Vector2(Mathf.Lerp(startPos.x, targetPos.x, Easing.EaseInOut(movePercent)),
                                                         Mathf.Lerp(startPos.y, targetPos.y, Easing.EaseInOut(movePercent)));
                        break;
                }
				if(useRotations)
				{
					tr.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(startRot, targetRot, movePercent));
				}
			}else{
				tr.localPosition = targetPos;
				if(useRotations)
				{
					tr.localRotation = Quaternion.Euler(0f, 0f, targetRot);
				}
				// Reaching a point immediately starts the next leg, so the floor never stops once
				// moving.
				ToggleTargetPosition();
			}
			// Lerps above drop z because they assign a Vector2, so the stored depth is restored
			// each step.
			tr.localPosition += new Vector3(0f, 0f, zPos);
			// Units per second from the world displacement over one fixed step.
			velocity = ((Vector2)tr.position - lastPos) / Time.fixedDeltaTime;
			lastPos = tr.position;
			if(LevelManager.Instance.level != null)
			{
				LevelManager.Instance.level.MarkObstaclesDirty();
			}
		}
	}

	public void ToggleTargetPosition()
	{
		newMoveDur = UnityEngine.Random.Range(moveDurMin, moveDurMax);
		startPos = positionRotations[posIndex];
        if (useRotations)
        {
            startRot = positionRotations[posIndex].z;
            // A counterclockwise start at 0 is treated as 360 so the lerp runs downward rather
            // than through a full turn upward.
            if (startRot == 0f && counterClockwise)
            {
                startRot = 360f;
            }
        }
			
		// Wraps to 0 after the last entry, so the points form a closed loop.
		posIndex = (posIndex + 1) % positionRotations.Length;
		targetPos = positionRotations[posIndex];
        if (useRotations)
        {
            targetRot = positionRotations[posIndex].z;
            if (targetRot == 0f)
            {
                if (transform.localRotation.eulerAngles.z > 180f && !counterClockwise)
                {
                    targetRot = 360f;
                }
            }
			// Resumes from the current angle instead of restarting at 0: the signed turn made from
			// the start over the leg's turn. A leg between two equal angles starts at 0.
			movePercent = startRot == targetRot ? 0f : Mathf.DeltaAngle(startRot, transform.localRotation.eulerAngles.z) / (targetRot - startRot);
		}else{
			// Progress from how far the floor already sits along the leg; a leg between two
			// identical points starts at 0.
			movePercent = startPos == targetPos ? 0f : ((Vector2)tr.localPosition - startPos).magnitude / (startPos - targetPos).magnitude;
		}

		//If there are only two target positions and we're currently at the first position with skipLastPos activated
		//We move directly to the final target position to avoid the region of 2D pathfinding that marks this as neutral space
		//Set the move percentage to 1 to terminate any movement
		if(skipLastPos && posIndex == 0)
		{
			tr.localPosition = targetPos;
			movePercent = 1f;

			//Catch us up with the level engine update
			GetComponent<InterpolatedTransform>().ForgetPreviousTransforms();
			Physics2D.SyncTransforms();
		}
		isMoving = true;
	}

	protected static float BoundsVolume(Bounds b)
	{
		Vector3 size = b.size;
		return Math.Abs(size.x * size.y * size.z);
	}

	private void OnDisable() 
	{
        if(movingSoundEvent.isValid())
        {
			AudioManager.Instance.StopLooping(movingSoundEvent);
        }
    }
}
