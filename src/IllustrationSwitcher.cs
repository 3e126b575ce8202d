/*
 * While its button is selected, the image shows spriteA for dur seconds, then spriteB for 0.2 s,
 * then picks a new random dur between 2 and 4 and repeats. When the button is not selected, it
 * shows spriteA.
 */
using UnityEngine;
using UnityEngine.UI;

public class IllustrationSwitcher : MonoBehaviour
{
    public UIButtonStyle buttonStyle;
    public Image image;
    public Sprite spriteA;
    public Sprite spriteB;
    const float aMinDur = 2.0f;
    const float aMaxDur = 4.0f;
    const float bDur = 0.2f;
    float dur = 1f;

    float t = 0;

    void Update()
    {
        if (!buttonStyle.isSelected)
        {
            image.sprite = spriteA;
            return;
        }

        t += Time.unscaledDeltaTime;

        if (t < dur)
            return;

        if (t < (dur + bDur))
            image.sprite = spriteB;
        else
        {
            dur = Random.Range(aMinDur, aMaxDur);
            image.sprite = spriteA;
            t = 0;
        }
    }
}
