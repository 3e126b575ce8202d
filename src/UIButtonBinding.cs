/*
 * Lets the player rebind one keyboard action by submitting the button: the inherited delayed
 * submit is replaced by a routine that shows a press-any-key prompt and listens for up to five
 * seconds. A captured key is first cleared from every slot of both keyboard maps, then written
 * into the action's gameplay slot and, for four actions, its paired UI slot; cancel keys or a
 * timeout leave the bindings unchanged. bindingState goes to Listening on submit and back to
 * Assigned or Missing when the label is rebuilt, and each ending of the listen turns navigation
 * back on.
 */
using System.Collections;
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(UIButtonStyle))]
public class UIButtonBinding : UIButton
{
  private static float maxListenDuration = 5.0f;

  public TextMeshProUGUI text;
  public string action;
  /// <summary>
  /// Only its sign is read: above zero selects MoveRight or MoveUp, zero or below selects MoveLeft
  /// or MoveDown.
  /// </summary>
  public int axisContribution;
  public bool doNotAllowSubmitKeybind; // used so that WASD binding don't conflict with confirming
  /// <summary>
  /// Chooses which map BindNewKey writes and SetTextToCurrentBinding reads; clearing a captured key
  /// still touches both maps.
  /// </summary>
  public KeyboardMapType keyboardMapType;
  public BindingState bindingState;
  public UIButtonStyle buttonStyle;
  public bool applyBindingImmediately;

  public enum BindingState
  {
    Assigned, Missing, Listening
  }

  public enum KeyboardMapType
  {
    KeyboardOne,
    KeyboardTwo
  }

  protected override void Awake()
  {
    base.Awake();
    buttonStyle = GetComponent<UIButtonStyle>();
  }

  protected override void OnEnable()
  {
    base.OnEnable();
    SetTextToCurrentBinding();
  }

  protected override IEnumerator DelayedClickEvent(BaseEventData eventData)
  {
    // Navigation stays off for the whole listen, so a key pressed to become the new binding cannot
    // also move the selection.
    Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
    if (string.IsNullOrEmpty(action)) { Debug.LogError(action + " input is not defined!"); Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true; yield break; }
    // change the text to waiting
    text.text = LocalizationManager.GetTranslation("ui_binding_pressanykey");

    //play submit PFX
    Canvas.ForceUpdateCanvases();
    Singleton<UIManager>.Instance.PlayButtonSubmitPFX(GetComponent<RectTransform>(), Singleton<ColorManager>.Instance.buttonDarkSelectedTextColor);
    bindingState = BindingState.Listening;

    if (buttonStyle != null)
    {
      buttonStyle.UpdateButtonColors();
      buttonStyle.Bounce();
      Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
    }

    // Waits for the listener to end by any path before restoring navigation, which each of the
    // listener's endings has already done.
    yield return StartCoroutine(ListenForKeyRoutine());
    Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
  }

  IEnumerator ListenForKeyRoutine()
  {
    // wait a couple of frames for the input to settle
    Debug.Log("Listening for key down...");
    yield return new WaitForSecondsRealtime(0.1f);

    var timer = maxListenDuration;
    // Counts down unscaled time, so a paused menu with Time.timeScale at zero does not stop the
    // five-second timeout.
    while (timer > 0)
    {
      timer -= Time.unscaledDeltaTime;

      // break out early if the keyboard canceled buttons are pressed, or if the keyboard is interacting with the menu in a different way
      bool cancel = ReInput.controllers.Keyboard.GetKeyDown(KeyboardKeyCode.Escape);
      bool keyboardBack = ReInput.controllers.Keyboard.GetKeyDown(KeyboardKeyCode.Backspace);
      bool keyboardSubmit = ReInput.controllers.Keyboard.GetKeyDown(KeyboardKeyCode.Return);
      bool keyboardDash = ReInput.controllers.Keyboard.GetKeyDown(KeyboardKeyCode.Space);

      // && binds tighter than ||, so Escape and Backspace always cancel, while Return and Space
      // cancel only when doNotAllowSubmitKeybind is set; otherwise they fall through and can be
      // bound.
      bool keyboardCausesCancel = cancel || keyboardBack || doNotAllowSubmitKeybind && (keyboardSubmit || keyboardDash);

      if (keyboardCausesCancel)
      {
        Debug.Log("User cancelled keyboard binding");
        yield return new WaitForSecondsRealtime(0.1f);
        OnStopped();
        yield break;
      }

      // If the binding process was not canceled, get the key we are binding too and apply it to the binding list.
      ControllerPollingInfo info = ReInput.controllers.Keyboard.PollForFirstKeyDown();
      if (info.success)
      {
        BindNewKey(info.keyboardKey);

        yield return new WaitForSecondsRealtime(0.1f);
        OnInputMapped();
        yield break;
      }
      yield return null;
    }

    Debug.Log("Keyboard mapping input listener timed out");
    OnStopped();
  }

  void BindNewKey(KeyboardKeyCode keyCode)
  {
    KeyBindings bindings = Singleton<SettingsManager>.Instance.GameOptions.keyboardOneBindings;
    if (keyboardMapType == KeyboardMapType.KeyboardTwo) bindings = Singleton<SettingsManager>.Instance.GameOptions.keyboardTwoBindings;

    // Clear Keyboard binding from all other keys first!
    RemoveKeyFromAllBindings(Singleton<SettingsManager>.Instance.GameOptions.keyboardOneBindings, keyCode);
    RemoveKeyFromAllBindings(Singleton<SettingsManager>.Instance.GameOptions.keyboardTwoBindings, keyCode);

    // since some characters have actions defined for BOTH the actions and ui, we are going to set both options.
    switch (action)
    {
      case "Dash":
        {
          bindings.Dash = keyCode;
          bindings.UISubmit = keyCode;
          break;
        }
      case "Swipe":
        {
          bindings.Swipe = keyCode;
          bindings.UITabRight = keyCode;
          break;
        }
      case "Throw":
        {
          bindings.Throw = keyCode;
          bindings.UIRestore = keyCode;
          break;
        }
      case "Back":
        {
          bindings.Back = keyCode;
          bindings.UICancel = keyCode;
          break;
        }
      case "Move Horizontal":
        {
          if (axisContribution > 0) bindings.MoveRight = keyCode;
          else bindings.MoveLeft = keyCode;
          break;
        }
      case "Move Vertical":
        {
          if (axisContribution > 0) bindings.MoveUp = keyCode;
          else bindings.MoveDown = keyCode;
          break;
        }
    }
  }

  /// <summary>
  /// Sets each of the thirteen slots that holds keyCode to None and leaves slots holding other keys
  /// untouched.
  /// </summary>
  void RemoveKeyFromAllBindings(KeyBindings keyBindings, KeyboardKeyCode keyCode)
  {
    if (keyBindings.Dash == keyCode) { keyBindings.Dash = KeyboardKeyCode.None; }
    if (keyBindings.Swipe == keyCode) { keyBindings.Swipe = KeyboardKeyCode.None; }
    if (keyBindings.Throw == keyCode) { keyBindings.Throw = KeyboardKeyCode.None; }
    if (keyBindings.Back == keyCode) { keyBindings.Back = KeyboardKeyCode.None; }
    if (keyBindings.MoveRight == keyCode) { keyBindings.MoveRight = KeyboardKeyCode.None; }
    if (keyBindings.MoveLeft == keyCode) { keyBindings.MoveLeft = KeyboardKeyCode.None; }
    if (keyBindings.MoveUp == keyCode) { keyBindings.MoveUp = KeyboardKeyCode.None; }
    if (keyBindings.MoveDown == keyCode) { keyBindings.MoveDown = KeyboardKeyCode.None; }
    if (keyBindings.UISubmit == keyCode) { keyBindings.UISubmit = KeyboardKeyCode.None; }
    if (keyBindings.UICancel == keyCode) { keyBindings.UICancel = KeyboardKeyCode.None; }
    if (keyBindings.UITabLeft == keyCode) { keyBindings.UITabLeft = KeyboardKeyCode.None; }
    if (keyBindings.UITabRight == keyCode) { keyBindings.UITabRight = KeyboardKeyCode.None; }
    if (keyBindings.UIRestore == keyCode) { keyBindings.UIRestore = KeyboardKeyCode.None; }
  }

  public void SetTextToCurrentBinding()
  {
    KeyBindings bindings = Singleton<SettingsManager>.Instance.GameOptions.keyboardOneBindings;
    if (keyboardMapType == KeyboardMapType.KeyboardTwo) bindings = Singleton<SettingsManager>.Instance.GameOptions.keyboardTwoBindings;

    KeyboardKeyCode keyCode = KeyboardKeyCode.None;
    // Reads only the gameplay slot of each pair, so the label follows Dash, Swipe, Throw or Back
    // rather than their UI twins.
    switch (action)
    {
      case "Dash":
        {
          keyCode = bindings.Dash;
          break;
        }
      case "Swipe":
        {
          keyCode = bindings.Swipe;
          break;
        }
      case "Throw":
        {
          keyCode = bindings.Throw;
          break;
        }
      case "Back":
        {
          keyCode = bindings.Back;
          break;
        }
      case "Move Horizontal":
        {
          if (axisContribution > 0) keyCode = bindings.MoveRight;
          else keyCode = bindings.MoveLeft;
          break;
        }
      case "Move Vertical":
        {
          if (axisContribution > 0) keyCode = bindings.MoveUp;
          else keyCode = bindings.MoveDown;
          break;
        }
    }

    // None comes either from an unset slot or from an action missing from the switch, and both
    // show the missing label.
    if (keyCode == KeyboardKeyCode.None)
    {
      text.text = LocalizationManager.GetTranslation("ui_binding_missing");
      bindingState = BindingState.Missing;
    }
    else
    {
      text.text = ControllerGlyphs.GetKeyboardKeyName(keyCode);
      bindingState = BindingState.Assigned;
    }
  }

  public override void OnSubmit(BaseEventData eventData)
  {
    // The key listener itself starts only through DelayedClickEvent, which UIButton.OnSubmit runs
    // only when delayOnClick is true.
    bindingState = BindingState.Listening;
    base.OnSubmit(eventData);
  }

  private void OnInputMapped()
  {
    if (applyBindingImmediately) Singleton<SettingsManager>.Instance.ApplyKeyBindings();
    // Every binding label is refreshed, not just this one, because BindNewKey may have removed the
    // same key from other buttons' slots.
    UIMenuOptions menu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Options) as UIMenuOptions;

    if (menu != null)
    {
      menu.RefreshAllBindingButtonLabels();
    }
    if (buttonStyle != null)
    {
      buttonStyle.UpdateButtonColors();
      buttonStyle.Bounce();

      Canvas.ForceUpdateCanvases();
      Singleton<UIManager>.Instance.PlayButtonSubmitPFX(GetComponent<RectTransform>(), Singleton<ColorManager>.Instance.buttonSubmitColor);
    }
    Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
    Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
  }

  private void OnStopped()
  {
    // Rebuilding the label replaces the press-any-key prompt and moves bindingState from Listening
    // to Assigned or Missing.
    SetTextToCurrentBinding();
    if (buttonStyle != null)
    {
      buttonStyle.UpdateButtonColors();
      buttonStyle.Bounce();
    }
    Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
    Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");
  }
}
