using UnityEngine;

// Token: 0x02000475 RID: 1141
public class InterpolatedTransformUpdater : MonoBehaviour
{
	// Token: 0x0600157C RID: 5500 RVA: 0x000883C5 File Offset: 0x000865C5
	private void Awake()
	{
		this.m_interpolatedTransform = base.GetComponent<InterpolatedTransform>();
	}

	// Token: 0x0600157D RID: 5501 RVA: 0x000883D3 File Offset: 0x000865D3
	private void FixedUpdate()
	{
		// Drives LateFixedUpdate once per physics step. This requires an InterpolatedTransform on
		// the same object.
		this.m_interpolatedTransform.LateFixedUpdate();
	}

	// Token: 0x040017DE RID: 6110
	private InterpolatedTransform m_interpolatedTransform;
}
