using Rewired;
using UnityEngine;

/// <summary>
/// Shows which button does an action for one player: the bound keyboard key when the player plays
/// on the keyboard, otherwise the gamepad button. Init picks the action (or keeps the one set in
/// the Inspector) and the player; a prompt shown again shows its key again.
/// </summary>
public class ButtonPrompt : MonoBehaviour
{
    [Tooltip("The Rewired action this prompt stands for")]
    public string actionName = "Dash";
    public GameObject keyboardKey;
    public GameObject controllerButton;
    public TMPro.TextMeshProUGUI text;

    private Rewired.Player rewiredPlayer;

    /// <summary>
    /// Shown, it shows the key again: its player's, or the master player's when nothing chose one.
    /// </summary>
    private void OnEnable()
    {
        if (Singleton<UIManager>.InstanceExists)
            Init(rewiredPlayer ?? Singleton<UIManager>.Instance.GetCurrentMasterPlayer());
    }

    public void Init(Rewired.Player rewiredPlayer, string actionName = null)
    {
        this.rewiredPlayer = rewiredPlayer;
        if (actionName != null)
            this.actionName = actionName;

        bool useJoystick = Singleton<GameManager>.Instance.DoesPlayerHaveValidJoystick(rewiredPlayer);
        if (keyboardKey != null)
            keyboardKey.SetActive(!useJoystick);
        if (controllerButton != null)
            controllerButton.SetActive(useJoystick);

        if (useJoystick)
        {
            text.text = ControllerGlyphs.GetJoystickButtonName(this.actionName);
            return;
        }

        // The first enabled keyboard map that binds the action names the key.
        text.text = "";
        foreach (ControllerMap map in rewiredPlayer.controllers.maps.GetAllMaps(ControllerType.Keyboard))
        {
            ActionElementMap element = map.enabled ? map.GetFirstElementMapWithAction(this.actionName) : null;
            if (element != null)
            {
                text.text = ControllerGlyphs.GetKeyboardKeyName(element.keyCode);
                return;
            }
        }
    }
}
