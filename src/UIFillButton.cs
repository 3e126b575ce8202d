using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hold-to-confirm prompt: the button glyph of the player who may hold it, and a fill that shows
/// how long it has been held.
/// </summary>
public class UIFillButton : MonoBehaviour
{
    public ButtonPrompt buttonPrompt;
    public Image fill;
    /// <summary>The action whose glyph the prompt shows.</summary>
    public string action = "UIRestore";
    public Color flashColor = Color.white;

    private Color fillColor;

    private void Awake()
    {
        fillColor = fill.color;
    }

    /// <summary>
    /// Shows the glyph of action (null keeps the current one) for this player's controller.
    /// </summary>
    public void InitButtonPrompt(Rewired.Player rewiredPlayer, string action)
    {
        if (action != null) this.action = action;
        buttonPrompt.Init(rewiredPlayer, this.action);
        SetFill(0f);
    }

    public void SetFill(float amount)
    {
        fill.fillAmount = amount;
    }

    /// <summary>
    /// The hold completed: the prompt pops and its fill flashes.
    /// </summary>
    public void Flash()
    {
        transform.DOComplete();
        transform.localScale = Vector3.one;
        transform.DOScale(1.2f, 0.2f).From().SetEase(Ease.OutBack);

        fill.DOComplete();
        fill.color = flashColor;
        fill.DOColor(fillColor, 0.3f);
    }
}
