using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Token: 0x02000090 RID: 144
public class UIMatchSettingModule : MonoBehaviour
{
    // Token: 0x0400033A RID: 826
    public UIMatchSettingModule.MatchSetting matchSetting;

    // Token: 0x0400033B RID: 827
    public Canvas canvas;

    // Token: 0x0400033C RID: 828
    public GameObject initialSelection;

    // Token: 0x0400033D RID: 829
    private GameObject lastSelection;

    // Token: 0x0400033E RID: 830
    public CanvasGroup[] lockedButtonsInDemo;

    public virtual void Enable()
    {
        base.gameObject.SetActive(true);
        // With no earlier selection, which is the case on first open, focus goes to
        // initialSelection; after that it returns to the control that was selected when the panel
        // was last closed.
        if (this.lastSelection == null)
        {
            UIManager.Instance.SetSelectedGameObject(this.initialSelection);
        }
        else
        {
            UIManager.Instance.SetSelectedGameObject(this.lastSelection);
        }
        CanvasGroup canvasGroup = base.GetComponent<CanvasGroup>();
        // The fade always starts from 0.2 alpha, so it does not continue from a partly finished
        // earlier fade.
        canvasGroup.alpha = 0.2f;
        canvasGroup.DOFade(1f, 0.3f).SetEase(Ease.OutCubic);
        if (SettingsManager.Instance.demoMode)
        {
            // In demo mode each locked group is dimmed, its first Selectable child is disabled,
            // and its Padlock child is shown; each group needs both a Selectable child and a
            // Padlock child.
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
        // The selection is saved after the panel is deactivated, so lastSelection is whatever the
        // event system still holds at that point.
        if (UIManager.Instance.eventSystem != null)
        {
            this.lastSelection = UIManager.Instance.eventSystem.currentSelectedGameObject;
        }
    }

    // Token: 0x02000091 RID: 145
    public enum MatchSetting
    {
        // Token: 0x04000340 RID: 832
        GameMode,
        // Token: 0x04000341 RID: 833
        Teams,
        // Token: 0x04000342 RID: 834
        BotDifficulty,
        // Token: 0x04000343 RID: 835
        Rules,
        // Token: 0x04000344 RID: 836
        Modifiers,
        // Token: 0x04000345 RID: 837
        Maps
    }
}
