/*
 * Slowly rocks the object about its starting local rotation on all three axes. Each axis is a
 * blend of two sine waves with its own phase, so the axes move out of step.
 */
using System;
using UnityEngine;

public class WobbleGround : MonoBehaviour
{
	private void Awake()
	{
		this.initialRotation = base.transform.localRotation;
		float randomPhase = UnityEngine.Random.value;
		// A single random value, shifted by 0.3 and 0.6 of a cycle for the Y and Z axes, then
		// converted to radians, so each instance starts at a different point.
		this.phaseOffset = new Vector3(randomPhase, randomPhase + 0.3f, randomPhase + 0.6f) * Mathf.PI * 2f;
	}

	private void Update()
	{
		// Time.time is shared by all instances, so they differ only by phase.
		float t = Time.time * this.wobbleSpeed;
		float angleX = WobbleGround.WobbleAxis(t, this.phaseOffset.x) * this.wobbleAmplitude.x;
		float angleY = WobbleGround.WobbleAxis(t, this.phaseOffset.y) * this.wobbleAmplitude.y;
		float angleZ = WobbleGround.WobbleAxis(t, this.phaseOffset.z) * this.wobbleAmplitude.z;
		base.transform.localRotation = this.initialRotation * Quaternion.Euler(angleX, angleY, angleZ);
	}

	private static float WobbleAxis(float t, float phase)
	{
		// Adds a sine to a half-strength sine at 2.3 times the rate and divides by 1.5. The result
		// stays within -1..1, so wobbleAmplitude is the peak angle in degrees.
		return (Mathf.Sin(t + phase) + 0.5f * Mathf.Sin(t * 2.3f + phase)) / 1.5f;
	}

	[Tooltip("Max rotation in degrees for each axis")]
	public Vector3 wobbleAmplitude = new Vector3(3f, 2f, 4f);

	[Tooltip("How fast the wobble drifts")]
	public float wobbleSpeed = 0.3f;

	private Quaternion initialRotation;

	private Vector3 phaseOffset;
}
