using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby: the seats players join with their devices, the character grid, the match choices
/// (match type, bots, difficulty, victory condition, stealing discs, friendly fire) and the rules,
/// modifiers and maps panels. The first seated player is the master: once ready, they work the
/// menu and start the match when everyone seated is ready and at least one map is on.
/// </summary>
public class UIMenuLobby : UIMenuBase
{
    public UILobbyPlayer[] uiPlayers;
    public Canvas uiPlayersCanvas;
    public UICharacterGridCell[] characterGrid;
    public MultiButtonPrompt hatPrompt;
    public MultiButtonPromptAltCharacter altCharacterPrompt;
    public MenuTitleMatchSettings title;

    [Header("Match choices")]
    public UISliderButton matchType;
    public UISliderButton numberOfBots;
    public UISliderButton botDifficulty;
    public UISliderButton victoryCondition;
    public UISliderButton stealOpponentDiscs;
    public UISliderButton friendlyFire;

    [Header("Panels")]
    public UIMatchSettingRulesModule rulesModule;
    public UIMatchSettingModifiersModule modifiersModule;
    public UIMatchSettingMapsModule mapsModule;
    public Button rulesButton;
    public Button modifiersButton;
    public Button mapsButton;
    public Button optionsButton;
    public Button startButton;

    [Header("DLC announcements (one, two, three)")]
    public UIButtonAnnouncementStyle[] announcements;

    private List<UIMatchSettingModule> openModules = new List<UIMatchSettingModule>();
    private List<GameObject> moduleOpeners = new List<GameObject>();
    private int moduleClosedFrame = -1;

    /// <summary>
    /// The first seated player, or null while every seat is empty.
    /// </summary>
    public Rewired.Player MasterPlayer
    {
        get
        {
            for (int i = 0; i < uiPlayers.Length; i++)
            {
                if (uiPlayers[i].readyState != UILobbyPlayer.ReadyState.Empty) return uiPlayers[i].rewiredPlayer;
            }
            return null;
        }
    }

    private UILobbyPlayer MasterSeat
    {
        get { return SeatOf(MasterPlayer); }
    }

    private void Awake()
    {
        matchType.OnValueChanged.AddListener(OnChangeMatchType);
        numberOfBots.OnValueChanged.AddListener(v => Singleton<SettingsManager>.Instance.SelectNumberOfBots(v));
        botDifficulty.OnValueChanged.AddListener(v => Singleton<SettingsManager>.Instance.SelectBotDifficulty(v));
        victoryCondition.OnValueChanged.AddListener(v => Singleton<SettingsManager>.Instance.SelectVictoryCondition(v));
        stealOpponentDiscs.OnValueChanged.AddListener(v => Singleton<SettingsManager>.Instance.ToggleStealOpponentDiscs(v != 0));
        friendlyFire.OnValueChanged.AddListener(v => Singleton<SettingsManager>.Instance.ToggleFriendlyFire(v != 0));

        rulesButton.onClick.AddListener(() => OpenModule(rulesModule));
        modifiersButton.onClick.AddListener(() => OpenModule(modifiersModule));
        mapsButton.onClick.AddListener(() => OpenModule(mapsModule));
        optionsButton.onClick.AddListener(() => Singleton<UIManager>.Instance.PushMenu(Singleton<UIManager>.Instance.GetMenu(MenuType.Options), false));
        startButton.onClick.AddListener(UIResponse_StartMatch);

        for (int i = 0; i < announcements.Length; i++)
        {
            int dlc = i;
            announcements[i].OnHideEvent.AddListener(() => HideAnnouncement(dlc));
        }
    }

    public override void Show()
    {
        base.Show();

        for (int i = 0; i < uiPlayers.Length; i++)
        {
            uiPlayers[i].SetupUIPlayer(i);
        }
        for (int i = 0; i < characterGrid.Length; i++)
        {
            characterGrid[i].Refresh();
        }

        for (int i = 0; i < announcements.Length; i++)
        {
            announcements[i].gameObject.SetActive(IsAnnounced(i));
        }

        AssignSecondKeyboard();
        LoadSettingValues();
        OnSeatsChanged();
    }

    /// <summary>
    /// With a second keyboard allowed, the keyboard's second layout (the arrow keys) belongs to a
    /// player of its own, the last one, so two people can join on one keyboard; otherwise player 0
    /// has the whole keyboard.
    /// </summary>
    private void AssignSecondKeyboard()
    {
        bool allowed = Singleton<SettingsManager>.Instance.GameOptions.secondKeyboardAllowed;
        IList<Rewired.Player> players = ReInput.players.Players;
        Rewired.Player first = players[0];
        Rewired.Player second = players[players.Count - 1];

        first.controllers.maps.SetMapsEnabled(!allowed, SettingsManager.Rewired_MapID_Keyboard_Two);
        first.controllers.maps.SetMapsEnabled(!allowed, SettingsManager.Rewired_MapID_Keyboard_UI);

        second.controllers.hasKeyboard = allowed;
        second.controllers.maps.SetMapsEnabled(false, SettingsManager.Rewired_MapID_Keyboard_One);
        second.controllers.maps.SetMapsEnabled(false, SettingsManager.Rewired_MapID_Keyboard_UI);
    }

    /// <summary>
    /// A DLC is announced when the game announces it and the player has not hidden it.
    /// </summary>
    private bool IsAnnounced(int dlc)
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        switch (dlc)
        {
            case 0: return settings.announceDLCOne && !settings.GameOptions.hideDLCOneAnnouncement;
            case 1: return settings.announceDLCTwo && !settings.GameOptions.hideDLCTwoAnnouncement;
            default: return settings.announceDLCThree && !settings.GameOptions.hideDLCThreeAnnouncement;
        }
    }

    /// <summary>
    /// The player hid an announcement: it stays hidden from now on.
    /// </summary>
    private void HideAnnouncement(int dlc)
    {
        GameOptions options = Singleton<SettingsManager>.Instance.GameOptions;
        if (dlc == 0) options.hideDLCOneAnnouncement = true;
        else if (dlc == 1) options.hideDLCTwoAnnouncement = true;
        else options.hideDLCThreeAnnouncement = true;
        Singleton<SettingsManager>.Instance.SaveOptions(null);

        announcements[dlc].gameObject.SetActive(false);
        Singleton<UIManager>.Instance.SetSelectedGameObject(initialSelection);
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");
    }

    /// <summary>
    /// Shows the current match choices on the sliders, without treating it as a change.
    /// </summary>
    private void LoadSettingValues()
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        matchType.SetValue(settings.teamMatch ? 1 : settings.matchType == SettingsManager.MatchType.DeathMatch ? 0 : 2, false);
        botDifficulty.SetValue((int)settings.botDifficulty, false);
        victoryCondition.SetValue((int)settings.GetVictoryCondition, false);
        stealOpponentDiscs.SetValue(settings.MatchSettings.canStealOpponentDiscs ? 1 : 0, false);
        friendlyFire.SetValue(settings.MatchSettings.friendlyFire ? 1 : 0, false);
        title.UpdateTitle();
    }

    private void OnChangeMatchType(int value)
    {
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        settings.SelectMatchType(value);

        // Seats take alternate teams in a team match and none otherwise.
        int seated = 0;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i].readyState != UILobbyPlayer.ReadyState.Empty) uiPlayers[i].SetTeam(settings.teamMatch ? seated++ % 2 + 1 : 0);
        }

        LoadSettingValues();
    }

    /// <summary>
    /// After a seat joins, leaves, readies or changes character: the bots fill the seats left,
    /// and the hat and alternate character prompts follow the players choosing.
    /// </summary>
    public void OnSeatsChanged()
    {
        int seated = 0;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i].readyState != UILobbyPlayer.ReadyState.Empty) seated++;
        }

        numberOfBots.SetMaxValue(uiPlayers.Length - Mathf.Max(seated, 1));
        numberOfBots.SetValue(Singleton<SettingsManager>.Instance.numBots);

        hatPrompt.SetButtonPrompts(true);
        altCharacterPrompt.SetButtonPrompts(true);
    }

    /// <summary>
    /// Every seat empty again (the controllers were reassigned).
    /// </summary>
    public void ResetAllPlayers()
    {
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            uiPlayers[i].Leave();
        }
        OnSeatsChanged();
    }

    private UILobbyPlayer SeatOf(Rewired.Player player)
    {
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (player != null && uiPlayers[i].readyState != UILobbyPlayer.ReadyState.Empty && uiPlayers[i].rewiredPlayer == player) return uiPlayers[i];
        }
        return null;
    }

    /// <summary>
    /// The next cell from cell in direction step whose character is unlocked, wrapping around
    /// the grid.
    /// </summary>
    public UICharacterGridCell GetNextUnlockedCell(UICharacterGridCell cell, int step)
    {
        int index = System.Array.IndexOf(characterGrid, cell);
        for (int i = 0; i < characterGrid.Length; i++)
        {
            index = (index + step + characterGrid.Length) % characterGrid.Length;
            if (characterGrid[index].IsUnlocked) return characterGrid[index];
        }
        return cell;
    }

    /// <summary>
    /// Only the master works the menu: inside a panel, or once ready in the lobby itself.
    /// </summary>
    public override bool AcceptsMenuInput(Rewired.Player player)
    {
        UILobbyPlayer master = MasterSeat;
        return master != null && master.rewiredPlayer == player && (openModules.Count > 0 || master.readyState == UILobbyPlayer.ReadyState.Ready);
    }

    /// <summary>
    /// Joins and seat choices; skipped while a panel is open (and in the frame one closed, whose
    /// back press is not a seat's).
    /// </summary>
    public override void UpdateMenu()
    {
        if (openModules.Count > 0 || moduleClosedFrame == Time.frameCount) return;

        IList<Rewired.Player> players = ReInput.players.Players;
        for (int i = 0; i < players.Count; i++)
        {
            UILobbyPlayer seat = SeatOf(players[i]);
            if (seat != null)
            {
                seat.HandleInput(this);
            }
            else if (players[i].GetButtonDown("UISubmit") || players[i].GetButtonDown("Dash"))
            {
                JoinFreeSeat(players[i]);
            }
        }
    }

    private void JoinFreeSeat(Rewired.Player player)
    {
        int seated = 0;
        UILobbyPlayer freeSeat = null;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i].readyState != UILobbyPlayer.ReadyState.Empty) seated++;
            else if (freeSeat == null) freeSeat = uiPlayers[i];
        }
        if (freeSeat == null) return;

        // Seats spread over the grid, so players start on different characters.
        UICharacterGridCell cell = characterGrid[freeSeat.playerID % characterGrid.Length];
        if (!cell.IsUnlocked) cell = GetNextUnlockedCell(cell, 1);

        freeSeat.Join(player, cell, Singleton<SettingsManager>.Instance.teamMatch ? seated % 2 + 1 : 0);
        OnSeatsChanged();
    }

    /// <summary>
    /// Opens a settings panel over the lobby (the rules panel leads on to the modifiers and maps
    /// panels, which open over it).
    /// </summary>
    private void OpenModule(UIMatchSettingModule module)
    {
        moduleOpeners.Add(Singleton<UIManager>.Instance.eventSystem.currentSelectedGameObject);
        if (openModules.Count > 0) openModules[openModules.Count - 1].Disable();

        openModules.Add(module);
        module.Enable();
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
    }

    /// <summary>
    /// Back closes the top panel, saving the match settings it edited; the maps panel will not
    /// close with every map switched off.
    /// </summary>
    public override void Back()
    {
        if (openModules.Count == 0) return;

        UIMatchSettingModule module = openModules[openModules.Count - 1];
        if (module == mapsModule && !mapsModule.AreMapsValid())
        {
            mapsModule.ShowErrorMessage();
            return;
        }

        module.Disable();
        openModules.RemoveAt(openModules.Count - 1);
        moduleClosedFrame = Time.frameCount;
        Singleton<SettingsManager>.Instance.SaveModifiedMatchSettings(OnMatchSettingsSaved);

        if (openModules.Count > 0) openModules[openModules.Count - 1].Enable();
        Singleton<UIManager>.Instance.SetSelectedGameObject(moduleOpeners[moduleOpeners.Count - 1]);
        moduleOpeners.RemoveAt(moduleOpeners.Count - 1);

        LoadSettingValues();
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");
    }

    /// <summary>
    /// Leaving the lobby (to the options, or into the match) closes its panels.
    /// </summary>
    public override void Hide()
    {
        for (int i = openModules.Count - 1; i >= 0; i--)
        {
            openModules[i].Disable();
        }
        openModules.Clear();
        moduleOpeners.Clear();
        base.Hide();
    }

    private void OnMatchSettingsSaved(bool saved)
    {
        if (!saved) Debug.LogError("OnMatchSettingsSaved. Saving match settings failed.");
    }

    /// <summary>
    /// Starts the match once every seated player is ready, there are at least two players with
    /// the bots, and at least one map is on.
    /// </summary>
    public void UIResponse_StartMatch()
    {
        int ready = 0;
        bool choosing = false;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Ready) ready++;
            else choosing |= uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Selecting;
        }

        if (choosing || ready == 0 || ready + Singleton<SettingsManager>.Instance.numBots < 2)
        {
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/nope");
            return;
        }

        // The map toggles only exist once the maps panel was opened; until then the saved maps are
        // valid, as an invalid choice is never saved.
        if (mapsModule.mapToggles.Count > 0 && !mapsModule.AreMapsValid())
        {
            if (!openModules.Contains(mapsModule)) OpenModule(mapsModule);
            mapsModule.ShowErrorMessage();
            return;
        }

        Singleton<SettingsManager>.Instance.SaveModifiedMatchSettings(OnMatchSettingsSaved);
        Singleton<UIManager>.Instance.ShowMenu(null);
        Singleton<GameManager>.Instance.StartMatch();
    }
}
