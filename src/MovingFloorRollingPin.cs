/*
 * Spins the roller about its forward axis at the paired floor's speed times spinFactor, signed and
 * scaled by alignment with this object's right.
 */
using UnityEngine;
public class MovingFloorRollingPin : MonoBehaviour
{
	public Transform roller;
	public float spinFactor;
	public MovingFloor pairedMovingFloor;
	void Update()
	{
		if (pairedMovingFloor == null)
			return;
		roller.Rotate(Vector3.forward, pairedMovingFloor.velocity.magnitude * spinFactor * Time.deltaTime * Vector2.Dot(transform.right.normalized, pairedMovingFloor.velocity.normalized));
	}
}
