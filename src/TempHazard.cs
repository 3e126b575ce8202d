/*
 * Stores a private Bounds value and an isEnabled flag that starts true.
 */
using UnityEngine;

public class TempHazard : MonoBehaviour
{
	private Bounds bounds;

	private bool isEnabled = true;
}
