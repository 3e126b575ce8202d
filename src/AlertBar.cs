using System.Collections;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The banner over a player announcing a multi-kill or a drop in or out. One alert shows at a
/// time; while it shows, hints over that player wait.
/// </summary>
public class AlertBar : MonoBehaviour
{
    public enum AlertType
    {
        None,
        DoubleKill,
        TripleKill,
        MultiKill,
        Disconnected,
        Joined
    }

    public AlertType currentAlert;
    public Animator anim;
    public Image image;
    /// <summary>
    /// The banner art, one per AlertType in order.
    /// </summary>
    public Sprite[] alertSprites = new Sprite[0];

    /// <summary>
    /// Shows the alert after the delay and hides it after the duration, both in real time so a
    /// freeze frame does not hold it up.
    /// </summary>
    public void ShowAlert(AlertType alertType, float duration, float delay)
    {
        StopAllCoroutines();
        currentAlert = alertType;
        StartCoroutine(ShowAlertRoutine(alertType, duration, delay));
    }

    public void HideAlert(float delay)
    {
        StopAllCoroutines();
        StartCoroutine(HideAlertRoutine(delay));
    }

    private IEnumerator ShowAlertRoutine(AlertType alertType, float duration, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        image.sprite = alertSprites[(int)alertType];
        anim.ResetTrigger("Hide");
        anim.SetTrigger("Show");
        yield return HideAlertRoutine(duration);
    }

    private IEnumerator HideAlertRoutine(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        anim.ResetTrigger("Show");
        anim.SetTrigger("Hide");
        currentAlert = AlertType.None;
    }
}
