/*
 * Drives a faceplate's expression by moving its texture offset to one cell of a four-wide sprite
 * sheet, chosen by the enum value's position. Update counts a timer down and, once it runs out,
 * requests idle, which first shows the content or aggressive face and afterwards only occasionally
 * blinks. Strong enough hits show hurt or a blink, and ReactToKill shows a given face after a
 * short random delay.
 */
using UnityEngine;
using System.Collections;

public class ExpressiveObstacle : InteractiveObstacle {
    /// <summary>
    /// Order matters: each value's ordinal is its sheet cell, four per row from the top.
    /// </summary>
    public enum FacialExpression {
        content,
        glitched_out,
        hurt,
        hurtrecover,
        aggressive,
        confused,

        blinkcontent,
        blinkggressive,
        step_stone,
        idle,

        grifty,
        unimpressed,
        disappointed,
        blink
    }
	public FacialExpression currentFacialExpression = FacialExpression.idle;
	public Renderer faceplate;
    private float facialExpressionTimer;
    /// <summary>
    /// Compared with sqrMagnitude, so the cut-off is a force length of 45 without a square root.
    /// </summary>
    const float winceThreshold = 45f*45f;
    public bool winceOnInteract = true;
    public bool isAggressive;
    public Animator anim;

	void Update() {
        if (facialExpressionTimer > 0) {
            facialExpressionTimer -= Time.deltaTime;
        } else {
			SetFacialExpression(FacialExpression.idle, 0.7f);
        }
    }

    public override void Interact(Vector2 force) {
        base.Interact(force);
        if (force.sqrMagnitude >= winceThreshold) { 
            if (winceOnInteract) {
                SetFacialExpression(FacialExpression.hurt, 0.33f);
            } else {
                SetFacialExpression(FacialExpression.blink, 0.1f);
            }
        }
    }

    public void ReactToKill(FacialExpression expression) {
        StartCoroutine(ReactToKillAfterDelay(Random.Range(0.08f, 0.15f), expression));
    }

	IEnumerator ReactToKillAfterDelay(float delay, FacialExpression expression) {
		yield return new WaitForSeconds(delay);
		// RAGE MORE IF LAST
		SetFacialExpression(expression, Singleton<GameManager>.Instance.OpponentsLeftStandingNow(true) < 2 ? 2f : 0.7f);
		if (anim != null) {
			anim.SetTrigger("React");
		}
	}

    public void SetFacialExpression(FacialExpression expression, float duration = 0.7f) {
        if (expression == FacialExpression.blink) {
            if (isAggressive) {
                expression = FacialExpression.blinkggressive;
            } else {
                expression = FacialExpression.content;
            }
        }
        if (currentFacialExpression == FacialExpression.idle && expression == FacialExpression.idle) {
            // Just idle and maybe blink if necessary
            if (Chance.PercentageTrue(0.07f)) {
                if (isAggressive) {
                    SetFaceSheetOffset(FacialExpression.blinkggressive);
                } else {
                    SetFaceSheetOffset(FacialExpression.blinkcontent);
                }
                facialExpressionTimer = Random.Range(0.05f, 0.10f);
                currentFacialExpression = FacialExpression.blink;
            }
            return;
        }
        currentFacialExpression = expression;
        if (expression == FacialExpression.idle) {
            // Never idle again, just be content or aggressive
            if (isAggressive) {
                expression = FacialExpression.aggressive;
            } else {
                expression = FacialExpression.content;
            }
        }
        SetFaceSheetOffset(expression);
        facialExpressionTimer = Random.Range(duration, duration + 0.1f);
    }

    void SetFaceSheetOffset(FacialExpression expression) {
        const float width = 4f;
        // Example: hurt (2) gives x 0.5 and row 0, so y 0.75; blinkggressive (7) gives x 0.75 and
        // row 1, so y 0.5.
        var xOffset = ((int)expression % width) / width;
        var yOffset = ((width - 1f) / width) - (Mathf.Floor((int)expression / width) / width);
        var offset = new Vector2(xOffset, yOffset);
        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the material keep their face.
        faceplate.material.SetTextureOffset("_MainTex", offset);
    }
}
