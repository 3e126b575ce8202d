/*
 * Swings the object back and forth about Z. A real-time timer ping-pongs between 0 and duration,
 * and the curve value of its fraction sets the angle, centred on zero.
 */
using UnityEngine;

public class UIRotateSeeSaw : MonoBehaviour
{
	private Quaternion initRotation;
	private Transform tf;
	private CanvasGroup canvasGroup;
	private bool hasCanvasGroup;

	public float duration;
	private float timer = 0.5f;
	public float angleArc;

	public AnimationCurve curve;

	bool forwards = true;

	void Start()
	{
		tf = transform;
		initRotation = tf.rotation;
		canvasGroup = GetComponentInParent<CanvasGroup>();
		if (canvasGroup)
		{
			hasCanvasGroup = true;
		}

		forwards = true;
		timer = 0.5f;
	}

	void Update()
	{
		if (!hasCanvasGroup || canvasGroup.alpha > 0f)
        {
			if (forwards)
            {
				timer += Time.unscaledDeltaTime;
			}
			else
            {
				timer -= Time.unscaledDeltaTime;
			}

			if (timer < 0)
            {
				forwards = !forwards;
				timer = 0;
			}
			else if (timer > duration)
			{
				forwards = !forwards;
				timer = duration;
			}

			// A curve output of 0 gives -angleArc/2 and 1 gives +angleArc/2, so with angleArc 40
			// an output of 0.5 gives 0 degrees; this replaces the rotation outright each frame.
			tf.rotation = Quaternion.Euler(0, 0, curve.Evaluate(timer / duration) * angleArc - 0.5f * angleArc);
		}
	}
}
