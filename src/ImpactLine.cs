using UnityEngine;

/// <summary>
/// A streak flashed at a hit: it stretches out while fading in the hitter's colour, then goes
/// back to the pool.
/// </summary>
public class ImpactLine : MonoBehaviour
{
    public float duration = 0.15f;
    public float stretch = 2f;

    private Renderer rend;
    private Color color;
    private float timer = -1f;

    public void Play(Color color)
    {
        rend = GetComponentInChildren<Renderer>();
        this.color = color;
        rend.material.color = color;
        transform.localScale = Vector3.one;
        timer = 0f;
    }

    private void Update()
    {
        if (timer < 0f)
        {
            return;
        }
        timer += Time.deltaTime;
        float t = Mathf.Clamp01(timer / duration);
        transform.localScale = new Vector3(1f, 1f + Easing.EaseOut(t) * (stretch - 1f), 1f);
        rend.material.color = color.SetAlpha(color.a * (1f - t));
        if (t >= 1f)
        {
            timer = -1f;
            gameObject.Recycle();
        }
    }
}
