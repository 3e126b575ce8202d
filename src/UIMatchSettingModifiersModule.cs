/*
 * Connects the modifier sliders and the per-powerup toggles to the fields of
 * SettingsManager.Instance.MatchSettings in both directions. LoadValuesFromDisk pushes the current
 * settings into the sliders, and the OnChange handlers that OnEnable subscribes write each new
 * slider index back. Several settings use lookup tables instead of a direct index: lives map 0/1/2
 * to 1/3/5, and sudden death maps indices 1/2/3 to 0/30/120 seconds. Both directions of each table
 * must be edited together. Update runs a hold-to-restore input that restores defaults after a full
 * charge, and the completion callback then reloads every slider from the restored settings.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMatchSettingModifiersModule : UIMatchSettingModule
{
    public UISliderButton matchLength;

    public UISliderButton victoryCondition;

    public UISliderButton warmupRound;

    public UISliderButton autoBalance;

    public UISliderButton hideAndSeekAttempts;

    public UISliderButton hideAndSeekTimeLimit;

    public UISliderButton hideAndSeekHideTime;

    public UISliderButton playersHaveLives;

    public UISliderButton friendlyFire;

    public UISliderButton teamRevives;

    public UISliderButton availablePowerups;

    public UISliderButton edgeProtection;

    public UISliderButton pullBack;

    public UISliderButton homing;

    public UISliderButton suddenDeath;

    public UIVariableRow[] variableRows;

    public GameObject powerupToggleRow;

    public UIPowerupToggle[] powerupToggles;

    public TextMeshProUGUI powerupLabel;

    public UISliderButton powerupSpawnFreq;

    public UIFillButton restoreDefaultPrompt;

    /// <summary>
    /// Seconds the restore button has been held without interruption. It is reset to 0 when the
    /// restore fires or when the button is not held.
    /// </summary>
    [SerializeField]
    private float restoreDefaultCharge;

    /// <summary>
    /// Hold time needed to restore defaults. It also divides the charge to get the prompt's fill
    /// fraction.
    /// </summary>
    private static float restoreDefaultDuration = 1f;

    /// <summary>
    /// Set after a restore fires so that one continuous hold cannot trigger it again. It is cleared
    /// only when the button is released.
    /// </summary>
    [SerializeField]
    private bool restoreDefaultInputBlocked;

    public GameObject selectPrompt;

    /// <summary>
    /// Refreshes each variable row and loads the sliders before base.Enable activates the object.
    /// If the object was inactive, OnEnable has not yet subscribed the handlers while values are
    /// loaded.
    /// </summary>
    public override void Enable()
    {
        for (int i = 0; i < this.variableRows.Length; i++)
        {
            this.variableRows[i].TurnOnOff();
        }
        this.LoadValuesFromDisk();
        base.Enable();
        // Runs after base.Enable, which may have reselected the remembered selection. This panel
        // therefore always opens on initialSelection.
        UIManager.Instance.SetSelectedGameObject(this.initialSelection);
        RectTransform rectTransform = base.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // Resetting to one first makes sure the From tween's end value is full size, even if
            // an earlier pop-in tween was cut off. The tween then scales from 0.9 up to 1 over 0.1
            // s.
            rectTransform.localScale = Vector3.one;
            rectTransform.DOScale(0.9f, 0.1f).From(false);
        }
        UIMenuLobby lobbyMenu = UIManager.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
        if (lobbyMenu != null && lobbyMenu.uiPlayersCanvas != null)
        {
            // The lobby's player canvas stays hidden while this panel is open. Disable shows it
            // again.
            lobbyMenu.uiPlayersCanvas.gameObject.SetActive(false);
        }
        if (this.restoreDefaultPrompt != null)
        {
            this.restoreDefaultPrompt.gameObject.SetActive(true);
            this.restoreDefaultPrompt.InitButtonPrompt(UIManager.Instance.GetCurrentMasterPlayer(), null);
        }
        if (this.selectPrompt != null)
        {
            this.selectPrompt.SetActive(false);
        }
    }

    /// <summary>
    /// Reverses the visibility changes made in Enable: the players canvas and select prompt come
    /// back, and the restore prompt is hidden.
    /// </summary>
    public override void Disable()
    {
        base.Disable();
        UIMenuLobby lobbyMenu = UIManager.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
        if (lobbyMenu != null && lobbyMenu.uiPlayersCanvas != null)
        {
            lobbyMenu.uiPlayersCanvas.gameObject.SetActive(true);
        }
        if (this.restoreDefaultPrompt != null)
        {
            this.restoreDefaultPrompt.gameObject.SetActive(false);
        }
        if (this.selectPrompt != null)
        {
            this.selectPrompt.SetActive(true);
        }
    }

    private void Update()
    {
        // Releasing the button is the only way to clear the block that a completed restore sets.
        if (this.restoreDefaultInputBlocked && UIManager.Instance.GetCurrentMasterPlayer().GetButtonUp("UIRestore"))
        {
            this.restoreDefaultInputBlocked = false;
        }
        if (!this.restoreDefaultInputBlocked && UIManager.Instance.GetCurrentMasterPlayer().GetButton("UIRestore"))
        {
            if (this.restoreDefaultPrompt != null)
            {
                // Unscaled time keeps the charge running at real speed whatever Time.timeScale is.
                // At a steady 60 fps it takes about 60 held frames to reach the 1 s duration.
                this.restoreDefaultCharge += Time.unscaledDeltaTime;
                if (this.restoreDefaultCharge >= restoreDefaultDuration)
                {
                    // Charge and block are set together. Continuing to hold leaves the charge at 0
                    // until the button is released and pressed again.
                    this.restoreDefaultCharge = 0f;
                    this.restoreDefaultInputBlocked = true;
                    this.restoreDefaultPrompt.Flash();
                    this.UIResponse_RestoreDefault();
                    UIManager.Instance.VibrateMasterPlayer(1, 1f, 0.5f);
                }
            }
        }
        else
        {
            this.restoreDefaultCharge = 0f;
        }
        if (this.restoreDefaultPrompt != null)
        {
            // Fill is charge divided by duration. Half a second held with a 1 s duration gives
            // 0.5.
            this.restoreDefaultPrompt.SetFill(this.restoreDefaultCharge / restoreDefaultDuration);
        }
    }

    /// <summary>
    /// Subscribes a handler to each slider and toggle. OnDisable removes them with new delegates,
    /// which match these because delegates compare equal by target and method.
    /// </summary>
    private void OnEnable()
    {
        this.matchLength.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeMatchLength));
        this.victoryCondition.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeVictoryCondition));
        this.warmupRound.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeWarmupRound));
        this.autoBalance.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeAutoBalance));
        this.playersHaveLives.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangePlayersHaveLives));
        this.friendlyFire.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeFriendlyFire));
        this.teamRevives.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeTeamRevives));
        this.availablePowerups.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeAvailablePowerups));
        this.powerupSpawnFreq.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangePowerupSpawnFreq));
        this.hideAndSeekAttempts.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeHideAndSeekAttempts));
        this.hideAndSeekTimeLimit.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeHideAndSeekTimeLimit));
        this.hideAndSeekHideTime.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeHideAndSeekHideTime));
        this.edgeProtection.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeEdgeProtection));
        this.pullBack.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangePullBack));
        this.homing.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeHoming));
        this.suddenDeath.OnValueChanged.AddListener(new UnityAction<int>(this.OnChangeSuddenDeath));
        for (int i = 0; i < this.powerupToggles.Length; i++)
        {
            this.powerupToggles[i].onValueChanged.AddListener(new UnityAction<bool>(this.OnTogglePowerup));
        }
    }

    private void OnDisable()
    {
        this.matchLength.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeMatchLength));
        this.victoryCondition.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeVictoryCondition));
        this.warmupRound.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeWarmupRound));
        this.autoBalance.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeAutoBalance));
        this.playersHaveLives.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangePlayersHaveLives));
        this.friendlyFire.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeFriendlyFire));
        this.teamRevives.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeTeamRevives));
        this.availablePowerups.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeAvailablePowerups));
        this.powerupSpawnFreq.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangePowerupSpawnFreq));
        this.hideAndSeekAttempts.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeHideAndSeekAttempts));
        this.hideAndSeekTimeLimit.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeHideAndSeekTimeLimit));
        this.hideAndSeekHideTime.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeHideAndSeekHideTime));
        this.edgeProtection.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeEdgeProtection));
        this.pullBack.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangePullBack));
        this.homing.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeHoming));
        this.suddenDeath.OnValueChanged.RemoveListener(new UnityAction<int>(this.OnChangeSuddenDeath));
        for (int i = 0; i < this.powerupToggles.Length; i++)
        {
            this.powerupToggles[i].onValueChanged.RemoveListener(new UnityAction<bool>(this.OnTogglePowerup));
        }
    }

    /// <summary>
    /// Each slider index written here must match the table in the corresponding OnChange handler.
    /// </summary>
    public void LoadValuesFromDisk()
    {
        this.matchLength.SetValue((int)SettingsManager.Instance.MatchSettings.matchLength, true);
        this.victoryCondition.SetValue((int)SettingsManager.Instance.MatchSettings.victoryConditionDeathMatch, true);
        this.warmupRound.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.includeTutorial), true);
        this.autoBalance.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.autoBalance), true);
        int playersHaveLives = SettingsManager.Instance.MatchSettings.playersHaveLives;
        // Lives 1, 3 and 5 select indices 0, 1 and 2. Any other stored count leaves the slider
        // where it was.
        if (playersHaveLives != 1)
        {
            if (playersHaveLives != 3)
            {
                if (playersHaveLives == 5)
                {
                    this.playersHaveLives.SetValue(2, true);
                }
            }
            else
            {
                this.playersHaveLives.SetValue(1, true);
            }
        }
        else
        {
            this.playersHaveLives.SetValue(0, true);
        }
        this.friendlyFire.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.friendlyFire), true);
        this.teamRevives.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.teamRevives), true);
        // Settings are classified as None, exactly all powerups, or a custom bit mix. Each branch
        // also calls OnChangeAvailablePowerups so the toggle row's visibility follows the loaded
        // choice.
        if (SettingsManager.Instance.MatchSettings.availablePowerups == PowerupType.None)
        {
            this.availablePowerups.SetValue(0, true);
            this.OnChangeAvailablePowerups(0);
        }
        else if (SettingsManager.Instance.MatchSettings.availablePowerups == Powerup.AllPowerups())
        {
            this.availablePowerups.SetValue(1, true);
            this.OnChangeAvailablePowerups(1);
        }
        else
        {
            // The toggles are synced before choice 2 is applied, so the row shows the stored mix
            // rather than stale checkmarks.
            this.WritePowerupToggleValues();
            this.availablePowerups.SetValue(2, true);
            this.OnChangeAvailablePowerups(2);
        }
        this.powerupSpawnFreq.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.powerupSpawnFrequency), true);
        this.hideAndSeekAttempts.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.hideAndSeekAttempts), true);
        this.hideAndSeekTimeLimit.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.hideAndSeekTimeLimit), true);
        this.hideAndSeekHideTime.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.hideAndSeekHideTime), true);
        this.edgeProtection.SetValue(SettingsManager.Instance.MatchSettings.edgeProtection, true);
        this.pullBack.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.canRetrieveDiscs), true);
        this.homing.SetValue(Convert.ToInt32(SettingsManager.Instance.MatchSettings.homingEnabled), true);
        // Exact float comparisons. Any stored time other than 0, 30 or 120 (for example 60) falls
        // through to index 0.
        if (SettingsManager.Instance.MatchSettings.suddenDeathTime == 0f)
        {
            this.suddenDeath.SetValue(1, true);
            return;
        }
        if (SettingsManager.Instance.MatchSettings.suddenDeathTime == 30f)
        {
            this.suddenDeath.SetValue(2, true);
            return;
        }
        if (SettingsManager.Instance.MatchSettings.suddenDeathTime == 120f)
        {
            this.suddenDeath.SetValue(3, true);
            return;
        }
        this.suddenDeath.SetValue(0, true);
    }

    /// <summary>
    /// Restoring is asynchronous through the callback. The sliders are refreshed in
    /// OnMatchSettingsRestarted, not here.
    /// </summary>
    public void UIResponse_RestoreDefault()
    {
        SettingsManager.Instance.RestoreDefaultMatchSettings(new Action<bool>(this.OnMatchSettingsRestarted));
        AudioManager.Instance.PlayOneShot("event:/ui/restore_defaults");
    }

    /// <summary>
    /// Reloads the sliders even when the restore reports failure, so they show whatever the
    /// settings now hold.
    /// </summary>
    private void OnMatchSettingsRestarted(bool areSettingsSaved)
    {
        if (!areSettingsSaved)
        {
            Debug.LogError("OnMatchSettingsRestarted. Restarting modifiers failed.");
        }
        this.LoadValuesFromDisk();
    }

    private void OnChangeMatchLength(int value)
    {
        SettingsManager.Instance.MatchSettings.matchLength = (MatchLength)value;
    }

    private void OnChangeVictoryCondition(int value)
    {
        SettingsManager.Instance.MatchSettings.victoryConditionDeathMatch = (VictoryCondition)value;
    }

    private void OnChangeWarmupRound(int value)
    {
        SettingsManager.Instance.MatchSettings.includeTutorial = Convert.ToBoolean(value);
    }

    private void OnChangeAutoBalance(int value)
    {
        SettingsManager.Instance.MatchSettings.autoBalance = Convert.ToBoolean(value);
    }

    private void OnChangeEdgeProtection(int value)
    {
        SettingsManager.Instance.MatchSettings.edgeProtection = value;
    }

    /// <summary>
    /// Inverse of the table in LoadValuesFromDisk. Index 1 stores 3 lives, and an index outside 0–2
    /// changes nothing.
    /// </summary>
    private void OnChangePlayersHaveLives(int value)
    {
        if (value == 0)
        {
            SettingsManager.Instance.MatchSettings.playersHaveLives = 1;
            return;
        }
        if (value == 1)
        {
            SettingsManager.Instance.MatchSettings.playersHaveLives = 3;
            return;
        }
        if (value != 2)
        {
            return;
        }
        SettingsManager.Instance.MatchSettings.playersHaveLives = 5;
    }

    private void OnChangeFriendlyFire(int value)
    {
        SettingsManager.Instance.MatchSettings.friendlyFire = Convert.ToBoolean(value);
    }

    private void OnChangeTeamRevives(int value)
    {
        SettingsManager.Instance.MatchSettings.teamRevives = Convert.ToBoolean(value);
    }

    /// <summary>
    /// Ignores the single toggle's new value and rebuilds the mask from every toggle.
    /// </summary>
    private void OnTogglePowerup(bool value)
    {
        this.ReadPowerupToggleValues();
    }

    /// <summary>
    /// Sets the bit for each toggle that is on and clears it for each that is off. Bits that no
    /// toggle represents are kept. For example, with toggles A on and B off, A|C becomes A|C and
    /// A|B becomes A.
    /// </summary>
    private void ReadPowerupToggleValues()
    {
        for (int i = 0; i < this.powerupToggles.Length; i++)
        {
            if (this.powerupToggles[i].isOn)
            {
                SettingsManager.Instance.MatchSettings.availablePowerups |= this.powerupToggles[i].powerupType;
            }
            else
            {
                SettingsManager.Instance.MatchSettings.availablePowerups &= ~this.powerupToggles[i].powerupType;
            }
        }
    }

    private void WritePowerupToggleValues()
    {
        for (int i = 0; i < this.powerupToggles.Length; i++)
        {
            // SetIsOnWithoutNotify keeps OnTogglePowerup from firing and rewriting the mask while
            // toggles are being synced from it.
            this.powerupToggles[i].SetIsOnWithoutNotify(SettingsManager.Instance.MatchSettings.availablePowerups.HasPowerup(this.powerupToggles[i].powerupType));
        }
    }

    /// <summary>
    /// Index 0 stores None and index 1 stores all powerups, and both hide the toggle row. Index 2
    /// keeps the existing mask and shows the toggles, except in HideAndSeek, where the row stays
    /// hidden.
    /// </summary>
    private void OnChangeAvailablePowerups(int value)
    {
        if (value == 0)
        {
            this.HidePowerupToggleRow();
            SettingsManager.Instance.MatchSettings.availablePowerups = PowerupType.None;
            return;
        }
        if (value == 1)
        {
            this.HidePowerupToggleRow();
            SettingsManager.Instance.MatchSettings.availablePowerups = Powerup.AllPowerups();
            return;
        }
        if (value != 2)
        {
            return;
        }
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            this.HidePowerupToggleRow();
            return;
        }
        this.WritePowerupToggleValues();
        this.ShowPowerupToggleRow();
    }

    /// <summary>
    /// Shown toggles are made interactable, and the summary label is hidden in their place.
    /// </summary>
    private void ShowPowerupToggleRow()
    {
        if (this.powerupToggleRow != null)
        {
            this.powerupToggleRow.gameObject.SetActive(true);
        }
        for (int i = 0; i < this.powerupToggles.Length; i++)
        {
            this.powerupToggles[i].interactable = true;
        }
        // The powerup label is hidden while the toggles are visible; HidePowerupToggleRow brings
        // it back.
        this.powerupLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hidden toggles are also made non-interactable, so navigation cannot reach them.
    /// </summary>
    private void HidePowerupToggleRow()
    {
        if (this.powerupToggleRow != null)
        {
            this.powerupToggleRow.gameObject.SetActive(false);
        }
        for (int i = 0; i < this.powerupToggles.Length; i++)
        {
            this.powerupToggles[i].interactable = false;
        }
        this.powerupLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// In GoldenDisc, TeleportDisc, ControlledDisc and ShrinkingBounds are reported as not allowed.
    /// Every other type, and every type in other match types, is allowed.
    /// </summary>
    private bool IsPowerupLegalInThisMatchType(PowerupType powerup)
    {
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            if (powerup == PowerupType.TeleportDisc || powerup == PowerupType.ControlledDisc || powerup == PowerupType.ShrinkingBounds)
            {
                return false;
            }
        }
        return true;
    }

    private void OnChangePowerupSpawnFreq(int value)
    {
        SettingsManager.Instance.MatchSettings.powerupSpawnFrequency = (PowerupSpawnFrequency)value;
    }

    private void OnChangeHideAndSeekAttempts(int value)
    {
        SettingsManager.Instance.MatchSettings.hideAndSeekAttempts = (HideAndSeekAttempts)value;
    }

    private void OnChangeHideAndSeekTimeLimit(int value)
    {
        SettingsManager.Instance.MatchSettings.hideAndSeekTimeLimit = (HideAndSeekTimeLimit)value;
    }

    private void OnChangeHideAndSeekHideTime(int value)
    {
        SettingsManager.Instance.MatchSettings.hideAndSeekHideTime = (HideAndSeekHideTime)value;
    }

    private void OnChangePullBack(int value)
    {
        SettingsManager.Instance.MatchSettings.canRetrieveDiscs = Convert.ToBoolean(value);
    }

    private void OnChangeHoming(int value)
    {
        SettingsManager.Instance.MatchSettings.homingEnabled = Convert.ToBoolean(value);
    }

    /// <summary>
    /// Inverse of the sudden-death table in LoadValuesFromDisk. Index 1 stores 0, index 2 stores 30
    /// and index 3 stores 120. Index 0 stores -999, which loads back as index 0 because it matches
    /// none of the three times.
    /// </summary>
    private void OnChangeSuddenDeath(int value)
    {
        if (value == 1)
        {
            SettingsManager.Instance.MatchSettings.suddenDeathTime = 0f;
            return;
        }
        if (value == 2)
        {
            SettingsManager.Instance.MatchSettings.suddenDeathTime = 30f;
            return;
        }
        if (value == 3)
        {
            SettingsManager.Instance.MatchSettings.suddenDeathTime = 120f;
            return;
        }
        if (value == 0)
        {
            SettingsManager.Instance.MatchSettings.suddenDeathTime = -999f;
        }
    }
}
