using UnityEngine;

/// <summary>
/// A splat printed on the floor. It grows in, stays for its lifetime, fades and goes back to the
/// pool; a lifetime of 0 keeps it until the decal manager clears it.
/// </summary>
public class SplatDecal : MonoBehaviour
{
    public float defaultLifetime = 12f;
    public float defaultScaleInDuration = 0.25f;
    public float fadeDuration = 1f;
    public float lifetime;

    private Renderer rend;
    private Color color;
    private Vector3 targetScale = Vector3.one;
    private float scaleInDuration;
    private float age;

    /// <summary>
    /// Starts the splat afresh in the colour given, at full size and default timings.
    /// </summary>
    public void Init(Color color)
    {
        rend = GetComponentInChildren<Renderer>();
        this.color = color;
        rend.material.color = color;
        targetScale = Vector3.one;
        scaleInDuration = defaultScaleInDuration;
        lifetime = defaultLifetime;
        age = 0f;
        transform.localScale = Vector3.zero;
    }

    public void SetLocalScale(Vector3 scale)
    {
        targetScale = scale;
    }

    public void SetScaleInDuration(float duration)
    {
        scaleInDuration = duration;
    }

    private void Update()
    {
        age += Time.deltaTime;
        transform.localScale = targetScale * Easing.EaseOut(Mathf.Clamp01(age / scaleInDuration));
        if (lifetime <= 0f || age < lifetime)
        {
            return;
        }
        float fade = (age - lifetime) / fadeDuration;
        rend.material.color = color.SetAlpha(color.a * (1f - Mathf.Clamp01(fade)));
        if (fade >= 1f)
        {
            this.Recycle();
        }
    }
}
