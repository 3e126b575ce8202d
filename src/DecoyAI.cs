/*
 * Drives a decoy by writing into its DecoyInput rather than the actor: each behaviour update
 * copies moveDir into inputMove, and dashes are pressed by raising inputDash for one frame. The
 * state machine starts in Wandering, which walks to random targets and sometimes dashes over
 * hazards. Diverting follows a path and then returns to the previous state. Failed dashes are
 * counted, and once more than seven accumulate, tracked callers start a radial search for a safe
 * dash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DecoyAI : AI {

    private Decoy decoy;
    [SerializeField]
    private DecoyInput decoyInput;
    private bool dashPressed;

    #region Init

    protected override void Awake () {
        base.Awake();
        // Null when the actor is not a Decoy.
        decoy = actor as Decoy;
    }

    public override void Init () {
        base.Init();
        fsm.ChangeState(AIState.Wandering);
    }
    #endregion

    /// <summary>
    /// Dash distance, diverting distance and move input speed are set each tick before the base
    /// update runs; the moveDir it produces is then handed to DecoyInput.
    /// </summary>
    protected override void UpdateBehaviour () {
        dashDistance = actor.dashDistance;
        divertingDistance = 3f;
        moveInputSpeed = 20f;

        base.UpdateBehaviour();

        decoyInput.inputMove.x = moveDir.x;
        decoyInput.inputMove.y = moveDir.y;
    }

    #region States

    #region Wandering

    void Wandering_Enter () {
        targetObject = null;
        SetRandomTargetPos();
        CreatePath();
        SetStateChangeReluctance(1.25f, 1.5f);
    }

    /// <summary>
    /// Runs only while Playing. At a path end, points of interest are scanned and a state change
    /// considered before a new random target is picked. DashAcrossHazards is the dash callback for
    /// MoveOnPath.
    /// </summary>
    void Wandering_Update () {
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing) {
            // Reroll random target position
            if (reachedEndOfPath) {
                ScanPointsOfInterest();
                ConsiderChangingState();
                SetRandomTargetPos();
                CreatePath();
            }
            MoveOnPath(DashAcrossHazards);
        }
    }
    #endregion

    #region Diverting

    void Diverting_Enter () {
        CreatePath();
        SetStateChangeReluctance(2f, 1f);
    }

    /// <summary>
    /// Returns to whichever state preceded this one once the path end is reached.
    /// </summary>
    void Diverting_Update () {
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing) {
            MoveOnPath(null);
            if (reachedEndOfPath) {
                fsm.ChangeState(fsm.LastState);
            }
        }
    }
    #endregion

    #endregion

    #region Movement

    /// <summary>
    /// Dashes forward only when not already dashing, a hazard lies one unit ahead, a 10% roll
    /// succeeds and the target is more than 5 units away. The dash may not go out of bounds or end
    /// beside a hazard.
    /// </summary>
    bool DashAcrossHazards () {
        Vector2 directionToTargetPosition = targetPosition - transform.position;
        Vector2 frontDirection = transform.up;

        float dashAcrossHazardsChance = 10f;
        if (decoy.IsDashing) return false;
        if (decoy.IsPositionTouchingHazard((Vector2)transform.position + frontDirection.normalized, 0) == false) {
            return false;
        }

        if (Chance.PercentageTrue(100f - dashAcrossHazardsChance)) {
            return false;
        }

        if (directionToTargetPosition.magnitude <= 5f) {
            return false;
        }

        if (Dash(frontDirection.normalized, false, false, false, true)) {
            reasonForLastDash = "PlayerAI.cs:1351 - DashAcrossHazards()";
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the direction is used, as the start angle for FindSafePlaceToDash.
    /// </summary>
    public void ForceDash (Vector2 dashDirection, bool avoidObstacles = true, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool trackFailedAttempts = true) {
        FindSafePlaceToDash(VectorExt.AngleFromVector(dashDirection));
    }

    /// <summary>
    /// The base check always runs with failed-attempt tracking on. On success the direction goes to
    /// both the input and the decoy and the dash button is pressed. On failure the counter rises,
    /// and once it exceeds 7, a tracked call starts a safe-dash search from the facing angle.
    /// </summary>
    protected override bool Dash (Vector2 dashDirection, bool avoidObstacles = true, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool trackFailedAttempts = true) {
        if (base.Dash(dashDirection, avoidObstacles, allowOutOfBounds, allowHazardInFrontOfEndPoint, true)) {
            decoyInput.inputMove = dashDirection;
            decoy.inputMove = dashDirection;
            PushButtonDown(ButtonType.dash);
            return true;
        }
        else {
            unsafeDashAttempts++;
            if (trackFailedAttempts && unsafeDashAttempts > 7) {
                FindSafePlaceToDash(VectorExt.AngleFromVector((Vector2)transform.up));
            }
        }
        return false;
    }

    int unsafeDashAttempts = 0;
    /// <summary>
    /// Stalemate prevention
    /// </summary>
    /// <param name="startingAngle"></param>
    void FindSafePlaceToDash (float startingAngle) {
        // Tries 16 directions 22.5 degrees apart from startingAngle, each dashDistanceInvulnerable
        // long; example: 90 tries 90, 112.5, 135 and so on. Points on a hazard or on the moving
        // floor tile the decoy rides are skipped. The first successful dash rescans and
        // reconsiders state. Dash is called untracked here so a failure cannot start another
        // search.
        if (actor.IsDashing) return;
        unsafeDashAttempts = 0;

        Vector2 direction = Vector2.zero;
        int increments = 16;

        // Stackoverflow - 2D Find Position On Circle
        // http://stackoverflow.com/questions/30211923/2d-find-position-on-circle
        float randomSpinDegrees = Random.Range(0f, 360f);
        for (int i = 0; i < increments; i++) {
            direction = VectorExt.VectorFromAngle(((360f / increments) * i) + startingAngle) * actor.dashDistanceInvulnerable;

            if (!Singleton<LevelManager>.Instance.IsPointOnHazard((Vector2)transform.position + direction)) {
                if (transform.parent != null && actor.movingFloor != null) {
                    var tileCol = Physics2D.OverlapPoint((Vector2)transform.position + direction, 1 << LayerMask.NameToLayer("MovingFloor"));
                    if (tileCol != null && tileCol == actor.movingFloor.collider) continue;
                }
                Debug.DrawLine(transform.position, transform.position + (Vector3)direction, Color.magenta, 0.5f);
                if (Dash(direction, false, true, true, false)) {
                    reasonForLastDash = "Dashed to escape island I feel trapped on";
                    ScanPointsOfInterest();
                    ConsiderChangingState();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Presses dash for exactly one frame: ReleaseButtonUp clears it after a single yield.
    /// </summary>
    void PushButtonDown (ButtonType buttonType) {
        if (buttonType == ButtonType.dash) {
            inputTimer = 0f;
            decoyInput.inputDash = true;
            dashPressed = true;
        }

        StartCoroutine(ReleaseButtonUp(buttonType));
    }

    IEnumerator ReleaseButtonUp (ButtonType buttonType) {
        if (buttonType == ButtonType.dash) {
            yield return null;
            decoyInput.inputDash = false;
            dashPressed = false;
        }
    }

    enum ButtonType {
        dash
    }
    #endregion
}
