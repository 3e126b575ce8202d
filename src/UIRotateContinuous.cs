/*
 * Spins the object about Z at clockwiseSpeed degrees per real second, unaffected by
 * Time.timeScale, and pauses whenever a parent CanvasGroup's alpha is zero.
 */
using UnityEngine;

public class UIRotateContinuous : MonoBehaviour
{
	private Quaternion initRotation;
	private Transform tf;
	private CanvasGroup canvasGroup;
	private bool hasCanvasGroup;
	public float clockwiseSpeed;

	void Start()
	{
		tf = transform;
		initRotation = tf.rotation;
		canvasGroup = GetComponentInParent<CanvasGroup>();
		if (canvasGroup)
		{
			hasCanvasGroup = true;
		}
	}

	void Update()
	{
		if (!hasCanvasGroup || canvasGroup.alpha > 0f)
        {
			tf.Rotate(new Vector3(0, 0, clockwiseSpeed * Time.unscaledDeltaTime));
		}
	}
}
