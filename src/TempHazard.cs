using UnityEngine;

// Token: 0x0200046B RID: 1131
public class TempHazard : MonoBehaviour
{
	// Token: 0x0400179B RID: 6043
	private Bounds bounds;

	// Token: 0x0400179C RID: 6044
	private bool isEnabled = true;
}
