/*
 * Moves a floor like its base class but drives rotation through rotationCurve, and ties a looping
 * sound and a scroller's horizontal speed to the rotation's progress. FixedUpdate advances
 * movePercent first, places the floor with the chosen movementType, and turns it by the curve
 * value. The first step with a positive curve value starts the loop. Reaching 1 stops the loop,
 * restores the scroll speed and plays a stop sound. At the end of each leg the floor snaps to the
 * target, picks the next leg through ToggleTargetPosition and clears both flags.
 */
using UnityEngine;

public class MovingFloorAnimationCurve : MovingFloor {

	public AnimationCurve rotationCurve;
	bool rotationHasStarted = false;
	bool rotationHasFinished = false;
	public float scrollRotationSpeed = 1f;
	public ScrollingUV scrollingUV;
	Vector2 scrollingUVInitSpeed;

	protected override void Start()
	{
		base.Start();

		// Keeps the scroller's starting speed so it can be restored when a rotation finishes; this
		// line needs scrollingUV assigned.
		scrollingUVInitSpeed = scrollingUV.scrollSpeed;
	}

	protected override void FixedUpdate()
	{
		if(isMoving)
		{
			// Eases moveDur toward the duration picked by ToggleTargetPosition: from 0.5 toward
			// 1.0 with a 0.02 s step it becomes 0.51.
			moveDur = Mathf.Lerp(moveDur, newMoveDur, Time.fixedDeltaTime);
			// Progress is added before the test, so the step that crosses 1 goes straight to the
			// snap branch.
			movePercent += Time.fixedDeltaTime / moveDur;
			if(movePercent < 1)
			{
				switch(movementType)
				{
                    case MovementType.linear:
                        tr.localPosition = Vector2.Lerp(startPos, targetPos, movePercent);
					    break;
                    case MovementType.circular:
                        tr.localPosition = new Vector2(Mathf.Lerp(startPos.x, targetPos.x, (posIndex % 2 == 0 ? Easing.EaseIn(movePercent) : Easing.EaseOut(movePercent))),
                                                         Mathf.Lerp(startPos.y, targetPos.y, (posIndex % 2 == 0 ? Easing.EaseOut(movePercent) : Easing.EaseIn(movePercent))));
						break;
					case MovementType.supercircular:
						float s = Easing.SubtleOutIn(movePercent);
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
					// The curve value, not movePercent, sets the turn, so a curve that stays at 0
					// early holds the rotation while the position already moves.
					float k = rotationCurve.Evaluate(movePercent);
					tr.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(startRot, targetRot, k));
					if(rotationHasStarted == false && k > 0)
					{
						rotationHasStarted = true;
						if(movingSoundEventName != string.Empty)
						{
							if(!movingSoundEvent.isValid())
							{
								movingSoundEvent = AudioManager.Instance.PlayLooping(movingSoundEventName, transform);
								AudioManager.Instance.SetEventInstanceParameter(movingSoundEvent, "velocity", 0.2f);
							}
						}
					}
					if(scrollingUV != null && rotationHasStarted && !rotationHasFinished)
					{
						//Adjust the speed of the scroller based on the current rotation
						float diff = k - rotationCurve.Evaluate(movePercent - 0.05f);
						scrollingUV.scrollSpeed = new Vector2(diff * scrollRotationSpeed, scrollingUV.scrollSpeed.y);
					}
					// Runs once per leg, and only if the curve reaches 1 before movePercent does.
					if(rotationHasFinished == false && k >= 1)
					{
						rotationHasFinished = true;
						if(scrollingUV != null)
						{
							scrollingUV.scrollSpeed = scrollingUVInitSpeed;
						}

						if(movingSoundEvent.isValid())
	                    {
							AudioManager.Instance.StopLooping(movingSoundEvent);
	                    }
						AudioManager.Instance.PlayOneShotAt("event:/environment/moving_obstacle_stop", transform.position);
					}
				}
			}else{
				tr.localPosition = targetPos;
				if(useRotations)
				{
					tr.localRotation = Quaternion.Euler(0f, 0f, targetRot);
				}
				ToggleTargetPosition();
				// Cleared so the next leg can start the sound and the scroller again.
				rotationHasStarted = false;
				rotationHasFinished = false;
				// Puts the new leg half a normal step ahead of the progress ToggleTargetPosition
				// derived from the current pose.
				movePercent += Time.fixedDeltaTime / moveDur * 0.5f;
			}
			// Assigning a Vector2 zeroes z, so the stored depth is added back.
			tr.localPosition += new Vector3(0f, 0f, zPos);
			velocity = ((Vector2)tr.position - lastPos) / Time.fixedDeltaTime;
			lastPos = tr.position;
		}
	}

	/// <summary>
	/// Unlike the base, no sound starts here; it starts when the rotation does.
	/// </summary>
	public override void StartMoving()
	{
		ToggleTargetPosition();
	}
}
