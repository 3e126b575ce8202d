/*
 * Sets the world rotation to identity every frame, which cancels the parent's rotation.
 */
using UnityEngine;

public class IgnoreParentRotation : MonoBehaviour
{
	private void Update()
	{
		transform.rotation = Quaternion.identity;
	}
}
