/*
 * Moves an obstacle in a loop from positions[0] toward positions[1], then jumps back to the start
 * and continues. After moving on each physics step, it marks the level's obstacles dirty and
 * measures its own velocity. It then pushes overlapping interactive obstacles with that velocity,
 * clears cells touching its collider, and refreshes paths on a timer.
 */
using UnityEngine;

/// <summary>
/// MovingObstacle subtype that cycles between two positions: moves to position[1],
/// then snaps back to position[0] and carries the overshoot of movePercent into
/// the next cycle so there is no stall.
/// </summary>
public class MovingObstacleCycling : MovingObstacle
{
    /// <summary>
    /// Runs the base setup first, then overwrites the endpoints with the first two entries, so
    /// positions must hold at least two.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        startPos = positions[0];
        targetPos = positions[1];
        hasReachedEndAudio = true;
    }

    private void FixedUpdate()
    {
        if (movementState == MovementState.Moving)
        {
            // For example, with moveDur 2 and a 0.02 s step, each step adds 0.01, so one pass
            // takes 100 steps.
            movePercent += Time.fixedDeltaTime / moveDur;

            if (movePercent < 1.0f)
            {
                obstacleTransform.localPosition = Vector2.Lerp(startPos, targetPos, movePercent);
            }
            else if (posIndex == 0)
            {
                obstacleTransform.localPosition = startPos;
                // Subtracting one keeps the overshoot: a percent of 1.03 becomes 0.03, so the next
                // pass starts slightly past the start instead of pausing there.
                movePercent--;

                // This runs only on the jump back, the one step where the position changes without
                // interpolating.
                GetComponent<InterpolatedTransform>().ForgetPreviousTransforms();
            }

            if (LevelManager.Instance.level != null)
            {
                LevelManager.Instance.level.MarkObstaclesDirty();
            }

            // The lerp and the snap assign a Vector2, which sets z to 0, so the depth offset is
            // added back every step.
            obstacleTransform.localPosition += new Vector3(0, 0, zPos);

            // Velocity is the world displacement since the previous step divided by the step
            // length; it is handed to each interactive obstacle below.
            velocity = ((Vector2)obstacleTransform.position - lastPos) / Time.fixedDeltaTime;
            lastPos = obstacleTransform.position;

            if (obstacleLayer != LayerMaskName.None)
            {
                // The buffer is reused between steps; only its first count entries belong to this
                // step.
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
}
