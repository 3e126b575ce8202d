using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Owns the menus and the menu input. Menus are kept on a stack: the top one is shown and gets the
/// back action. Each frame the UI actions of the Rewired players assigned to the EventSystem
/// (UIHorizontal / UIVertical, UISubmit, UICancel) become EventSystem move and submit events for
/// the selected control, unless the EventSystem's navigation events are switched off (a button
/// waiting out its submit delay, a key binding listening).
/// </summary>
public class UIManager : Singleton<UIManager>
{
    public EventSystem eventSystem;
    public UIMenuBase[] menus;

    [Header("Effects")]
    public ParticleSystem submitPFX;

    /// <summary>The last kill's screenshot, shown on the round-end screen when replays are off.</summary>
    [System.NonSerialized] public Texture2D replayScreenshot;

    /// <summary>True while the current selection was reached by the user's navigation rather than
    /// set by code.</summary>
    [System.NonSerialized] public bool UserChangedSelection;

    private static float axisThreshold = 0.5f;
    private static float moveRepeatDelay = 0.4f;
    private static float moveRepeatRate = 0.12f;

    private List<UIMenuBase> menuStack = new List<UIMenuBase>();
    private List<Rewired.Player> eventSystemPlayers = new List<Rewired.Player>();
    private MoveDirection lastMoveDir = MoveDirection.None;
    private float nextMoveTime;

    private UIMenuBase TopMenu
    {
        get { return menuStack.Count > 0 ? menuStack[menuStack.Count - 1] : null; }
    }

    /// <summary>
    /// Called once the start-up logos are done: hides every menu, gives the menus to every player
    /// and shows the lobby.
    /// </summary>
    public void Init()
    {
        for (int i = 0; i < menus.Length; i++)
        {
            menus[i].Hide();
        }

        AssignAllPlayersToEventSystem();
        SetReplayRecording(Singleton<SettingsManager>.Instance.GameOptions.recordReplays);
        ShowMenu(GetMenu(UIMenuBase.MenuType.Lobby));
        Debug.Log("Lobby shown");
    }

    public UIMenuBase GetMenu(UIMenuBase.MenuType menuType)
    {
        for (int i = 0; i < menus.Length; i++)
        {
            if (menus[i].menuType == menuType) return menus[i];
        }
        return null;
    }

    /// <summary>
    /// Hides every stacked menu and shows this one alone; null leaves no menu up (in play).
    /// </summary>
    public void ShowMenu(UIMenuBase menu)
    {
        for (int i = menuStack.Count - 1; i >= 0; i--)
        {
            menuStack[i].Hide();
        }
        menuStack.Clear();

        // Each menu shown alone starts with navigation on.
        eventSystem.sendNavigationEvents = true;

        if (menu != null) PushMenu(menu, false);
    }

    /// <summary>
    /// Puts a menu on top of the stack. The menu below stays visible when keepPreviousVisible,
    /// otherwise it is hidden until the new one is popped.
    /// </summary>
    public void PushMenu(UIMenuBase menu, bool keepPreviousVisible)
    {
        if (TopMenu != null && !keepPreviousVisible) TopMenu.Hide();

        menuStack.Remove(menu);
        menuStack.Add(menu);
        menu.Show();
    }

    /// <summary>
    /// Closes the top menu and shows the one below it again.
    /// </summary>
    public void PopMenu()
    {
        if (TopMenu == null) return;

        TopMenu.Hide();
        menuStack.RemoveAt(menuStack.Count - 1);

        if (TopMenu != null) TopMenu.Show();
    }

    /// <summary>
    /// Leaves the match (from the match-end screen, or when no level is left to play) and goes
    /// back to the lobby.
    /// </summary>
    public void QuitMatch()
    {
        Singleton<GameManager>.Instance.EndMatch();

        UIMenuRoundEnd roundEnd = GetMenu(UIMenuBase.MenuType.RoundEnd) as UIMenuRoundEnd;
        if (roundEnd != null) roundEnd.ClearRows();

        ShowMenu(GetMenu(UIMenuBase.MenuType.Lobby));
    }

    /// <summary>
    /// Selects a control from code (not a user's navigation).
    /// </summary>
    public void SetSelectedGameObject(GameObject selection)
    {
        UserChangedSelection = false;
        eventSystem.SetSelectedGameObject(selection);
    }

    /// <summary>
    /// The player in charge of the shared menus: the first seated lobby player, else player 0.
    /// </summary>
    public Rewired.Player GetCurrentMasterPlayer()
    {
        UIMenuLobby lobby = GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
        Rewired.Player master = lobby != null ? lobby.MasterPlayer : null;
        return master != null ? master : ReInput.players.GetPlayer(0);
    }

    public void VibrateMasterPlayer(int motorIndex, float motorLevel, float duration)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.vibrationEnabled) return;
        GetCurrentMasterPlayer().SetVibration(motorIndex, motorLevel, duration);
    }

    /// <summary>
    /// Every Rewired player drives the menus (again, after Rewired was reset).
    /// </summary>
    public void AssignAllPlayersToEventSystem()
    {
        eventSystemPlayers.Clear();
        eventSystemPlayers.AddRange(ReInput.players.Players);
    }

    public bool GetButtonDownFromEventSystem(string action)
    {
        for (int i = 0; i < eventSystemPlayers.Count; i++)
        {
            if (AcceptsInput(eventSystemPlayers[i]) && eventSystemPlayers[i].GetButtonDown(action)) return true;
        }
        return false;
    }

    /// <summary>
    /// True in the frame any menu player pressed a button or pushed a UI axis.
    /// </summary>
    public bool GetAnyInputFromEventSystem()
    {
        for (int i = 0; i < eventSystemPlayers.Count; i++)
        {
            Rewired.Player player = eventSystemPlayers[i];
            if (!AcceptsInput(player)) continue;

            if (player.GetAnyButtonDown() || AxisPushed(player, "UIHorizontal") || AxisPushed(player, "UIVertical")) return true;
        }
        return false;
    }

    private static bool AxisPushed(Rewired.Player player, string axis)
    {
        return Mathf.Abs(player.GetAxis(axis)) > axisThreshold && Mathf.Abs(player.GetAxisPrev(axis)) <= axisThreshold;
    }

    private bool AcceptsInput(Rewired.Player player)
    {
        return TopMenu == null || TopMenu.AcceptsMenuInput(player);
    }

    /// <summary>
    /// A burst of the button's colour at a submitted control.
    /// </summary>
    public void PlayButtonSubmitPFX(RectTransform rect, Color color)
    {
        if (submitPFX == null || rect == null) return;

        submitPFX.transform.position = rect.position;
        var main = submitPFX.main;
        main.startColor = color;
        submitPFX.Play();
    }

    /// <summary>
    /// Punches the top menu in direction (when screen shake is on).
    /// </summary>
    public void CameraShake(Vector2 direction, float strength, float duration)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.screenShakeEnabled || TopMenu == null) return;

        Transform target = TopMenu.transform;
        target.DOComplete();
        target.DOPunchPosition(direction * strength, duration, 10, 1f);
    }

    /// <summary>
    /// Keeps a screenshot of this frame (the round's last kill) for the round-end screen; used
    /// when replays are not recorded.
    /// </summary>
    public void SaveScreenshotToReplayScreen()
    {
        StartCoroutine(CaptureScreenshot());
    }

    private IEnumerator CaptureScreenshot()
    {
        yield return new WaitForEndOfFrame();

        Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply();
        replayScreenshot = screenshot;
    }

    /// <summary>
    /// The replay recorder on the game camera keeps the last seconds of play while replays are on.
    /// </summary>
    public void SetReplayRecording(bool record)
    {
        Moments.Recorder recorder = Singleton<Camera3D>.Instance.GetComponent<Moments.Recorder>();
        if (recorder == null) return;

        if (record)
        {
            recorder.FlushMemory();
            recorder.Record();
        }
        else
        {
            recorder.Pause();
        }
    }

    private void Update()
    {
        UIMenuBase top = TopMenu;
        if (top == null) return;

        if (eventSystem.sendNavigationEvents) Navigate(top);

        // A submit may have opened or closed a menu; only the menu still on top reads its input.
        if (TopMenu == top) top.UpdateMenu();
    }

    private void Navigate(UIMenuBase top)
    {
        Vector2 move = Vector2.zero;
        bool submit = false;
        bool cancel = false;

        for (int i = 0; i < eventSystemPlayers.Count; i++)
        {
            Rewired.Player player = eventSystemPlayers[i];
            if (!top.AcceptsMenuInput(player)) continue;

            Vector2 axis = new Vector2(player.GetAxis("UIHorizontal"), player.GetAxis("UIVertical"));
            if (axis.sqrMagnitude > move.sqrMagnitude) move = axis;

            submit |= player.GetButtonDown("UISubmit");
            cancel |= player.GetButtonDown("UICancel");
        }

        GameObject selected = eventSystem.currentSelectedGameObject;

        // A held direction moves once, then repeats after a delay.
        MoveDirection moveDir = MoveDirection.None;
        if (move.sqrMagnitude >= axisThreshold * axisThreshold)
        {
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y)) moveDir = move.x > 0f ? MoveDirection.Right : MoveDirection.Left;
            else moveDir = move.y > 0f ? MoveDirection.Up : MoveDirection.Down;
        }

        if (moveDir == MoveDirection.None)
        {
            lastMoveDir = MoveDirection.None;
        }
        else if (moveDir != lastMoveDir || Time.unscaledTime >= nextMoveTime)
        {
            nextMoveTime = Time.unscaledTime + (moveDir != lastMoveDir ? moveRepeatDelay : moveRepeatRate);
            lastMoveDir = moveDir;

            if (selected != null)
            {
                AxisEventData axisEvent = new AxisEventData(eventSystem);
                axisEvent.moveVector = move;
                axisEvent.moveDir = moveDir;
                UserChangedSelection = true;
                ExecuteEvents.Execute(selected, axisEvent, ExecuteEvents.moveHandler);
            }
        }

        if (submit && eventSystem.currentSelectedGameObject != null)
        {
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }

        if (cancel && TopMenu == top)
        {
            top.Back();
        }
    }
}
