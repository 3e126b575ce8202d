/*
 * Holds the move and dash commands written by DecoyAI and applies them each frame. Input turns on
 * after two end-of-frame waits once Playing, and is cleared outside Playing, with move kept during
 * TransitionIn. A pressed dash calls Decoy.Dash. Failed dashes are stored with a timestamp in an
 * eight-entry circular buffer and retried on frames with no dash pressed while younger than 0.25;
 * any success empties the buffer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Buffers an input and releases it at a time which maximizes the utility

public class DecoyInput : MonoBehaviour {
    public Decoy decoy;

    private static float inputBufferDashDelay = 0.25f;
    private static float inputBufferAttackDelay = 0.35f;
    private static float nearbyEnemyThreshold = 7f;
    public Vector2 inputMove = new Vector2(0f, 0f);
    public bool inputDash = false;
    public bool inputWave = false;
    public bool inputIsEnabled = true;
    public int roundsSinceLastInputReceived = 0;
    public float timeSinceLastInputReceived = 0f;
    CircularBuffer<FailedInput> inputBuffer = new CircularBuffer<FailedInput>(8);

    void Start () {
        decoy = GetComponent<Decoy>();
        roundsSinceLastInputReceived = 0;
    }

    /// <summary>
    /// Stops a pending enable and turns input off until Update re-enables it during Playing.
    /// </summary>
    public void Init () {
        StopAllCoroutines();

        inputIsEnabled = false;
        timeSinceLastInputReceived = 0f;
    }

    void Update () {
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing) {
            if (!inputIsEnabled) {
                StartCoroutine(EnableInputAfterDelay());
            }
        }
        else {
            if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.TransitionIn) {
                // Disable move input during all other game states
                inputIsEnabled = false;
                inputMove = Vector2.zero;
            }
            inputDash = false;
            inputWave = false;
        }

        // Live input resets the inactivity counters; disabled input or a dead decoy zeroes the
        // move vector.
        if (decoy.actorState == Actor.ActorState.Alive && inputIsEnabled) {
            if (inputDash || inputMove.magnitude > 0.1f) {
                roundsSinceLastInputReceived = 0;
                timeSinceLastInputReceived = 0f;
            }
        }
        else if (!inputIsEnabled || decoy.actorState == Actor.ActorState.Dead) {
            inputMove = Vector2.zero;
        }

        // Dash input
        if (decoy.actorState != Actor.ActorState.Dead && inputIsEnabled) {
            if (inputDash) {
                if (decoy.Dash()) {
                    inputBuffer.Clear();
                }
                else {
                    inputBuffer.Add(new FailedInput(InputType.Dash, Singleton<TimeKeeper>.Instance.CurrentTime));
                }
            }
        }

        // Release input buffer dashes as they are available
        if (!inputDash && Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing && decoy.actorState == Actor.ActorState.Alive) {
            // Retries run only on frames with no dash pressed, so they start once the press is
            // released.
            if (inputBuffer.Count > 0) {
                for (int i = 0; i < inputBuffer.Count; i++) {
                    if (inputBuffer[i].inputType == InputType.Dash && Singleton<TimeKeeper>.Instance.TimeSince(inputBuffer[i].timeStamp) <= inputBufferDashDelay) {
                        if (decoy.Dash()) {
                            inputBuffer.Clear();
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits two end-of-frame points before input resumes.
    /// </summary>
    public IEnumerator EnableInputAfterDelay () {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        inputIsEnabled = true;
    }

    class FailedInput {
        public InputType inputType;
        public float timeStamp;
        public FailedInput (InputType inputType, float timeStamp) {
            this.inputType = inputType;
            this.timeStamp = timeStamp;
        }
    }

    enum InputType {
        None,
        Dash,
        Attack,
        Throw
    }
}
