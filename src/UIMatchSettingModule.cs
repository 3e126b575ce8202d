/*
 * Base for the match-setting panels. Enable activates the panel, restores the last focused control
 * or falls back to initialSelection, fades the canvas group in from 0.2 alpha, and locks the
 * demo-restricted buttons. Disable deactivates the panel and remembers the focused control so the
 * next Enable can return to it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIMatchSettingModule : MonoBehaviour
{
    public UIMatchSettingModule.MatchSetting matchSetting;

    public Canvas canvas;

    public GameObject initialSelection;

    /// <summary>
    /// Null until the first Disable. That is why the first Enable uses initialSelection.
    /// </summary>
    private GameObject lastSelection;

    public CanvasGroup[] lockedButtonsInDemo;

    public virtual void Enable()
    {
        base.gameObject.SetActive(true);
        if (this.lastSelection == null)
        {
            UIManager.Instance.SetSelectedGameObject(this.initialSelection);
        }
        else
        {
            UIManager.Instance.SetSelectedGameObject(this.lastSelection);
        }
        CanvasGroup canvasGroup = base.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.2f;
        canvasGroup.DOFade(1f, 0.3f).SetEase(Ease.OutCubic);
        if (SettingsManager.Instance.demoMode)
        {
            // Each locked entry is expected to have a Selectable child and a child named Padlock.
            for (int i = 0; i < this.lockedButtonsInDemo.Length; i++)
            {
                this.lockedButtonsInDemo[i].alpha = 0.33f;
                this.lockedButtonsInDemo[i].transform.GetComponentInChildren<Selectable>().interactable = false;
                this.lockedButtonsInDemo[i].transform.Find("Padlock").gameObject.SetActive(true);
            }
        }
    }

    public virtual void Disable()
    {
        base.gameObject.SetActive(false);
        if (UIManager.Instance.eventSystem != null)
        {
            this.lastSelection = UIManager.Instance.eventSystem.currentSelectedGameObject;
        }
    }

    public enum MatchSetting
    {
        GameMode,
        Teams,
        BotDifficulty,
        Rules,
        Modifiers,
        Maps
    }
}
