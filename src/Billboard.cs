/*
 * Each frame turns the object to face the 3D camera's position, using world up as its up
 * reference.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	private void Update()
	{
		transform.LookAt(Singleton<Camera3D>.Instance.transform.position, Vector3.up);
	}
}
