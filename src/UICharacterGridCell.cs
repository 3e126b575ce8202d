using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of the lobby's character grid: the character it offers, an alternate character that
/// shares the cell once unlocked, and the padlock shown while the character is still locked.
/// </summary>
public class UICharacterGridCell : MonoBehaviour
{
    public Character character;
    public Character altCharacter;
    public Image portrait;
    public GameObject lockIcon;

    public bool IsUnlocked
    {
        get { return Singleton<GameManager>.Instance.IsCharacterUnlocked(character.characterType); }
    }

    /// <summary>
    /// Shows the padlock and greys the portrait of a locked character.
    /// </summary>
    public void Refresh()
    {
        bool unlocked = IsUnlocked;
        if (lockIcon != null) lockIcon.SetActive(!unlocked);
        if (portrait != null) portrait.color = unlocked ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.6f);
    }
}
