using UnityEngine;

/// <summary>
/// An arrow by an actor outside the level boundary that points the way back in and flashes
/// with the out-of-bounds warning.
/// </summary>
public class OutOfBoundsArrow : MonoBehaviour
{
    public float distance = 2f;

    private float _alpha;

    /// <summary>
    /// Opacity of the arrow, 0 to 1.
    /// </summary>
    public float alpha
    {
        get { return _alpha; }
        set
        {
            _alpha = value;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                r.material.color = r.material.color.SetAlpha(value);
            }
        }
    }

    public void Enable()
    {
        gameObject.SetActive(true);
        PointInwards();
    }

    public void Disable()
    {
        alpha = 0f;
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        PointInwards();
    }

    private void PointInwards()
    {
        Vector3 origin = transform.parent.position;
        Vector2 inwards = ((Vector2)(Singleton<LevelManager>.Instance.levelBoundary.bounds.center - origin)).normalized;
        transform.position = origin + (Vector3)(inwards * distance);
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(inwards.y, inwards.x) * Mathf.Rad2Deg - 90f);
    }
}
