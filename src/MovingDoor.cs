/*
 * Moves a door along its local z axis between closedZ and openZ, and turns its collision and
 * visibility on or off as it passes z = 0. ToggleTargetPosition picks the leg and, when given an
 * activator, starts a colour flash. FixedUpdate then advances movePercent over moveDur with an
 * ease-in and snaps to the target at the end. While the door moves, the collider and renderer
 * switch together and the level is asked to rebuild obstacles and rescan the area cached at Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Util;

public class MovingDoor : MonoBehaviour {

	public float moveDur = 0.25f;
	public Renderer doorRenderer;
	public Collider2D doorCollider;
	[SerializeField]
	private float movePercent;
	public bool isMoving = false;
	public Player moveOwner;
	public bool isClosed = false;
	public bool canClose = false;
	public float closedZ = 0f;
	public float openZ = 0f;

	private Transform obstacleTransform;
	private Vector3 startPos;
	private Vector3 targetPos;
	private Bounds doorBounds, newBounds, prevBounds;
	private float doorHeight;
	private Color initColor, activatorColor;
	private IEnumerator flashRoutine;
	private float flashDuration = 0.6f;
	private Collider2D touchingColliders;

	void Start()
	{
		obstacleTransform = transform;
		startPos = obstacleTransform.localPosition;
		targetPos = obstacleTransform.localPosition;

		if(!doorCollider)
			doorCollider = GetComponentInChildren<Collider2D>();
		if(!doorRenderer)
			doorRenderer = GetComponentInChildren<Renderer>();
		initColor = doorRenderer.material.color;

		// Half the renderer's depth, so the switch test below compares the door's z minus this
		// half-depth against zero.
		doorHeight = doorRenderer.bounds.extents.z;

		// Cached once from the starting pose, so every rescan covers this area rather than the
		// door's current bounds.
		doorBounds = doorCollider.bounds;
	}
	
	private void FixedUpdate()
	{
		if(isMoving)
		{
			if(movePercent < 1)
			{
				// With moveDur 0.25 and a 0.02 s fixed step, progress rises by 0.08 per step and
				// passes 1 after 13 steps; the next step snaps to targetPos.
				movePercent += Time.fixedDeltaTime / moveDur;
				obstacleTransform.localPosition = Vector3.Lerp(startPos, targetPos, Easing.EaseIn(movePercent));
			}else{
				obstacleTransform.localPosition = targetPos;
				isMoving = false;
			}

			if(!doorCollider.enabled && transform.position.z - doorHeight < 0f)
			{
				doorCollider.enabled = true;
				doorRenderer.enabled = true;
				Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();
				Singleton<LevelManager>.Instance.RescanGraphArea(doorBounds);
			}else if(doorCollider.enabled && transform.position.z - doorHeight > 0f)
			{ 
				doorCollider.enabled = false;
				doorRenderer.enabled = false;
				Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();
				Singleton<LevelManager>.Instance.RescanGraphArea(doorBounds);
			}
		}
	}

	public void ToggleTargetPosition(Actor activator = null)
	{
		if(isClosed)
		{
			startPos = new Vector3(startPos.x, startPos.y, closedZ);
			targetPos = new Vector3(startPos.x, startPos.y, openZ);
			isClosed = false;
		}else if(canClose)
		{
			startPos = new Vector3(startPos.x, startPos.y, openZ);
			targetPos = new Vector3(startPos.x, startPos.y, closedZ);
			isClosed = true;
		}else{ //Door has already been opened and cannot be closed again
			return;
		}

		if(isMoving)
		{
			// Reversing mid-move mirrors progress, so a toggle at 0.3 starts the new leg at 0.7.
			movePercent = 1f - movePercent;
		}else{
			movePercent = 0f;
		}

		isMoving = true;

		if(activator != null)
		{
			activatorColor = activator.character.Color;
			// Stops any running flash so only one coroutine writes the colour at a time.
			if(flashRoutine != null)
				StopCoroutine(flashRoutine);
			flashRoutine = FlashColor();
			StartCoroutine(flashRoutine);
		}
	}

	/// <summary>
	/// Jumps to the activator's colour, then fades back to initColor over flashDuration seconds,
	/// ending exactly on initColor.
	/// </summary>
	IEnumerator FlashColor()
	{
		doorRenderer.material.SetColor("_Color", activatorColor);

		float t = 0;
		while(t < flashDuration)
		{
			t += Time.deltaTime;
			doorRenderer.material.SetColor("_Color", Color.Lerp(activatorColor, initColor, Easing.EaseOut(t/flashDuration)));
			yield return null;
		}
		doorRenderer.material.SetColor("_Color", initColor);
	}

	private void KillEverythingTouching()
	{
	}

	void OnDestroy()
	{
	}
}
