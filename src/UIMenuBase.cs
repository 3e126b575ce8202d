using UnityEngine;

/// <summary>
/// Base of the menus that UIManager shows and stacks. A menu is shown with its first control
/// selected, and while it is the top menu UIManager hands it the back action and lets it read
/// its own input after the EventSystem has had its turn.
/// </summary>
public class UIMenuBase : MonoBehaviour
{
    public enum MenuType
    {
        Lobby,
        Options,
        Instructions,
        MatchEnd,
        RoundEnd,
    }

    public MenuType menuType;
    public GameObject initialSelection;

    public virtual void Show()
    {
        gameObject.SetActive(true);
        Singleton<UIManager>.Instance.SetSelectedGameObject(initialSelection);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Whether this player's UI input may drive the EventSystem while this menu is on top.
    /// </summary>
    public virtual bool AcceptsMenuInput(Rewired.Player player)
    {
        return true;
    }

    /// <summary>
    /// The back action (UICancel) while this menu is on top; a pushed menu goes back to the one
    /// below it.
    /// </summary>
    public virtual void Back()
    {
    }

    /// <summary>
    /// Called by UIManager each frame while this menu is on top, after EventSystem navigation.
    /// </summary>
    public virtual void UpdateMenu()
    {
    }
}
