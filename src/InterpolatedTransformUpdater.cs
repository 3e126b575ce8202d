/*
 * Caches the sibling InterpolatedTransform in Awake and calls its LateFixedUpdate on every physics
 * step.
 */
using UnityEngine;

public class InterpolatedTransformUpdater : MonoBehaviour
{
	private void Awake()
	{
		this.m_interpolatedTransform = base.GetComponent<InterpolatedTransform>();
	}

	private void FixedUpdate()
	{
		this.m_interpolatedTransform.LateFixedUpdate();
	}

	private InterpolatedTransform m_interpolatedTransform;
}
