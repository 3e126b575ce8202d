using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One life on a health bar. IsVisible says whether the life is still there; ShowPip pops it in
/// and HidePip shrinks it away.
/// </summary>
public class HealthPip : MonoBehaviour
{
    public bool IsVisible { get; private set; } = true;

    public void SetVisible(bool visible)
    {
        IsVisible = visible;
    }

    public void SetColor(Color color)
    {
        GetComponent<Image>().color = color;
    }

    /// <summary>
    /// Pops the pip in; it runs on real time, as the bar does.
    /// </summary>
    public void ShowPip()
    {
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
    }

    public void HidePip(float duration = 0f)
    {
        transform.DOKill();
        if (duration <= 0f)
        {
            transform.localScale = Vector3.zero;
        }
        else
        {
            transform.DOScale(0f, duration).SetEase(Ease.InBack).SetUpdate(true);
        }
    }
}
