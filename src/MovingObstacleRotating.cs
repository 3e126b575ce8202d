/*
 * Moves an obstacle between indexed positions and z rotations using a small state machine. Toggle,
 * or a spring bounce, calls ToggleTargetPosition, which picks the next or previous index, sets the
 * start and target, and enters PreMoving or SpringPausing. FixedUpdate waits out that delay using
 * TimeKeeper, then eases position and rotation until movePercent reaches 1, after which the state
 * becomes Static. While moving, it also marks the level dirty, computes its velocity, pushes
 * interactive obstacles and clears cells. posIndex wraps by rotations.Length and also indexes
 * positions, so positions needs at least as many entries as rotations.
 */
using UnityEngine;

/// <summary>
/// MovingObstacle subtype that lerps between multiple (position, rotation) pairs.
/// Supports a PreMoving window before movement begins (for spring windup),
/// a SpringPausing state after hitting the first target on a spring, and
/// easing applied when crossing positions.
/// </summary>
public class MovingObstacleRotating : MovingObstacle
{
    /// <summary>
    /// Z angles in degrees, paired by index with positions.
    /// </summary>
    public float[] rotations;

    /// <summary>
    /// These are the angles the current move lerps between; ToggleTargetPosition sets them together
    /// with startPos and targetPos.
    /// </summary>
    protected float startRot;
    protected float targetRot;

    protected override void FixedUpdate()
    {
        // The obstacle holds still with zero velocity until preMoveDur has passed since
        // toggleTimestamp; on that step it falls through and moves at once.
        if (movementState == MovementState.PreMoving)
        {
            if (Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) >= preMoveDur)
            {
                movementState = MovementState.Moving;
            }
            else
            {
                velocity = Vector2.zero;
                return;
            }
        }
        else if (movementState == MovementState.SpringPausing)
        {
            if (Singleton<TimeKeeper>.Instance.TimeSince(toggleTimestamp) >= springPauseDur)
            {
                movementState = MovementState.Moving;
            }
            else
            {
                velocity = Vector2.zero;
                return;
            }
        }

        if (movementState == MovementState.Moving)
        {
            if (movePercent < 1.0f)
            {
                // advance the percent
                if (isSpringingBack)
                {
                    // A spring return is paced by springWindBackDur instead of moveDur.
                    movePercent += Time.fixedDeltaTime / springWindBackDur;
                }
                else
                {
                    movePercent += Time.fixedDeltaTime / moveDur;
                }

                // interpolate position
                if (reverse)
                {
                    // Reversed moves ease in and forward moves ease out. The clamp stops the
                    // overshoot past 1 on the final step from extrapolating beyond the target.
                    obstacleTransform.localPosition = Vector2.Lerp(startPos, targetPos, Easing.EaseIn(Mathf.Clamp01(movePercent)));
                }
                else
                {
                    obstacleTransform.localPosition = Vector2.Lerp(startPos, targetPos, Easing.EaseOut(Mathf.Clamp01(movePercent)));
                }

                // interpolate rotation
                // only do this for rotating obstacles
                if (isRotatingObstacle)
                {
                    if (reverse)
                    {
                        // LerpAngle takes the shorter way round, so going from 350 to 10 degrees
                        // turns 20 degrees, not 340.
                        obstacleTransform.localRotation = Quaternion.Euler(0, 0, Mathf.LerpAngle(startRot, targetRot, Easing.EaseIn(Mathf.Clamp01(movePercent))));
                    }
                    else
                    {
                        obstacleTransform.localRotation = Quaternion.Euler(0, 0, Mathf.LerpAngle(startRot, targetRot, Easing.EaseOut(Mathf.Clamp01(movePercent))));
                    }
                }
            }
            else // we've reached the target position
            {
                // This is reached on the step after movePercent hits 1. Setting Static makes later
                // steps skip this whole block until the next toggle.
                obstacleTransform.localPosition = targetPos;

                movementState = MovementState.Static;

                Singleton<Camera3D>.Instance.Shake(0.2f, 0.25f);

                // if we're bouncing off a spring, trigger a return to the original position
                if (isSpring && !isSpringingBack && posIndex == 1)
                {
                    ToggleTargetPosition(moveOwner, true);
                }

                // With reverse cleared, the next toggle from rest counts as a fresh forward step.
                reverse = false;

                UpdatePaths();
            }

            if (LevelManager.Instance.level != null)
            {
                LevelManager.Instance.level.MarkObstaclesDirty();
            }

            // The Vector2 assignments set z to 0, so the depth offset is restored here.
            obstacleTransform.localPosition += new Vector3(0, 0, zPos);

            velocity = ((Vector2)obstacleTransform.position - lastPos) / Time.fixedDeltaTime;
            lastPos = obstacleTransform.position;

            if (obstacleLayer != LayerMaskName.None)
            {
                int count = Physics2D.OverlapCollider(collider, contactFilter2D, overlappingColliders);

                for (int i = 0; i < count; i++)
                {
                    if (overlappingColliders[i] != null && overlappingColliders[i].CompareTag("InteractiveObstacle"))
                    {
                        overlappingColliders[i].GetComponent<InteractiveObstacle>().Interact(velocity);
                    }
                }
            }

            CellManager.Instance.ExtinguishCellsTouchingCollider2D(collider, false);

            if (scanTimer >= scanRate)
            {
                UpdatePaths();

                scanTimer = 0.0f;
            }
            else
            {
                scanTimer += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// The empty override means the base reached-target behaviour does not run for this subtype.
    /// </summary>
    protected override void OnReachedTarget()
    {
    }

    public override void Toggle(Actor activator = null)
    {
        hasReachedEndAudio = false;

        AudioManager.Instance.PlayOneShotAt("event:/environment/moving_obstacle_stop", transform.position);

        ToggleTargetPosition(activator);
    }

    /// <summary>
    /// A toggle while PreMoving or Moving forward turns back toward the previous index and mirrors
    /// the progress. Any other toggle advances to the next index starting from 0.
    /// </summary>
    protected override void ToggleTargetPosition(Actor activator = null, bool springBack = false)
    {
        // a spring pause is only resumed here, the target stays the same
        if (movementState == MovementState.SpringPausing)
        {
            movementState = MovementState.Moving;
        }
        else
        {
            // update start position and start percent
            startRot = rotations[posIndex];
            // Both start values come from the index being left, which is the target of any move in
            // progress.
            startPos = positions[posIndex];

            if (((movementState == MovementState.Moving) || (movementState == MovementState.PreMoving)) && (!reverse) && (rotations.Length > 1))
            {
                // The C# remainder keeps the sign, so from index 0 this gives -1, which the check
                // below wraps to the last index; with three rotations, index 0 becomes 2.
                posIndex = (posIndex - 1) % rotations.Length;

                if (posIndex < 0)
                {
                    posIndex = rotations.Length - 1;
                }

                reverse = true;
            }
            else
            {
                // A forward step wraps after the last index; with three rotations, index 2 goes to
                // 0.
                posIndex = (posIndex + 1) % rotations.Length;
                reverse = false;

                if (speedTrailPFX.Length > 0)
                {
                    for (int i = 0; i < speedTrailPFX.Length; i++)
                    {
                        // Only the trail whose slot equals the new index modulo the trail count
                        // stays active.
                        if (i == (posIndex % speedTrailPFX.Length))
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

            // set up the target rotation and position
            targetRot = rotations[posIndex];
            targetPos = positions[posIndex];

            if (((movementState == MovementState.Moving) || (movementState == MovementState.PreMoving)) && (rotations.Length > 1))
            {
                // Mirroring means turning back at 0.7 of the way starts the return leg at 0.3
                // rather than at 0.
                movePercent = 1.0f - movePercent;
            }
            else
            {
                movePercent = 0.0f;
            }

            prevBounds = collider.bounds;

            // set the movement state
            // setting it to springpausing will let it pause at the beginning which will help with spring
            if (springBack)
            {
                // Both waiting states are timed from toggleTimestamp, which is set just below,
                // against springPauseDur or preMoveDur.
                movementState = MovementState.SpringPausing;
            }
            else
            {
                movementState = MovementState.PreMoving;
            }
        }

        // update the timestamp
        toggleTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;

        // reset and assign the move owner
        if (activator != null)
        {
            // moveOwner becomes null when the activator is not a Player. Spring returns skip the
            // flash, so only the triggering toggle flashes.
            moveOwner = activator as Player;

            if (!springBack)
            {
                PerformObstacleFlash(activator.character.Color);
            }
        }

        // FixedUpdate reads this to pick the duration for the leg; a normal toggle clears it.
        isSpringingBack = springBack;
    }
}
