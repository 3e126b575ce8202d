/*
 * Builds and runs the map-selection panel of a match settings menu. It creates one toggle for each
 * level asset that supports the current match type, and places each toggle under one of three
 * parent transforms according to the level's DLC. It keeps those toggles in step with a preset
 * slider and with the disabled-level list that the settings manager holds for the match type.
 * Changing a toggle writes into that list and then recomputes the preset. Changing the slider sets
 * the preset and reapplies it to the toggles. Update also handles a hold-to-restore-defaults
 * input, and a coroutine shows a timed error message that any input can dismiss.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class UIMatchSettingMapsModule : UIMatchSettingModule
{
    public UISliderButton selectedMaps;
    public UIMapToggle mapTogglePrefab;
    public List<UIMapToggle> mapToggles;
    public Transform originalMapsRoot;
    public Transform dlcTwoMapsRoot;
    public Transform dlcThreeMapsRoot;

    public UIAutoScroller autoScroller;

    public UIFillButton restoreDefaultPrompt;
    /// <summary>
    /// Adds up unscaled seconds while the restore button is held. Update divides it by
    /// restoreDefaultDuration to set the prompt fill, so holding for 0.5 s gives a fill of 0.5.
    /// </summary>
    [SerializeField] private float restoreDefaultCharge = 0f;
    /// <summary>
    /// Set when a restore fires, and cleared only when the button is released, so one long hold
    /// restores once rather than once per second.
    /// </summary>
    [SerializeField] private bool restoreDefaultInputBlocked = false;
    /// <summary>
    /// Static, so every instance shares it; this is the number of seconds the button must be held
    /// before the restore fires.
    /// </summary>
    static float restoreDefaultDuration = 1f;

    public GameObject selectPrompt;

    public CanvasGroup errorMessage;
    /// <summary>
    /// Set in CreateMapToggles to the number of toggles created; AreMapsValid compares the count of
    /// off toggles against it.
    /// </summary>
    private int numMapsForCurrentMatchType;
    /// <summary>
    /// Kept so that ShowErrorMessage can stop an earlier run before it starts a new one.
    /// </summary>
    private IEnumerator errorMessageRoutine;

    /// <summary>
    /// Called when the menu is enabled
    /// </summary>
    public override void Enable()
    {
        // The order matters: the toggles are rebuilt first, then the slider's hidden presets are
        // set, and only then are the stored values read into the new toggles.
        CreateMapToggles();
        ConfigureSelectedMapsSlider();
        LoadValuesFromDisk();

        base.Enable();
        Singleton<UIManager>.Instance.SetSelectedGameObject(initialSelection);

        var rt = GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.localScale = Vector3.one;
            // Resetting the scale to 1 first makes 1 the end value, so From() animates the panel
            // from 0.9 back to full size over 0.1 s, even if an earlier tween left it at another
            // scale.
            rt.DOScale(0.9f, 0.1f).From();
        }

        var lobbyMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
        if (lobbyMenu != null && lobbyMenu.uiPlayersCanvas != null)
        {
            // Hides the lobby's player canvas while this module is open; Disable shows it again.
            lobbyMenu.uiPlayersCanvas.gameObject.SetActive(false);
        }

        if (restoreDefaultPrompt != null)
        {
            restoreDefaultPrompt.gameObject.SetActive(true);
            // Binds the prompt to the current master player, the same player that Update polls for
            // the restore button.
            restoreDefaultPrompt.InitButtonPrompt(Singleton<UIManager>.Instance.GetCurrentMasterPlayer(), null);
        }

        if (selectPrompt != null)
        {
            // Enable hides selectPrompt and shows restoreDefaultPrompt; Disable reverses both.
            selectPrompt.SetActive(false);
        }
    }

    /// <summary>
    /// Called when the menu is disabled
    /// </summary>
    public override void Disable()
    {
        base.Disable();

        var lobbyMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
        if (lobbyMenu != null && lobbyMenu.uiPlayersCanvas != null)
        {
            lobbyMenu.uiPlayersCanvas.gameObject.SetActive(true);
        }

        if (restoreDefaultPrompt != null)
        {
            restoreDefaultPrompt.gameObject.SetActive(false);
        }

        if (selectPrompt != null)
        {
            selectPrompt.SetActive(true);
        }
    }

    /// <summary>
    /// Unity's own callback, separate from the menu's Enable and Disable; it wires listeners to
    /// whatever toggles are in mapToggles at that moment.
    /// </summary>
    private void OnEnable()
    {
        selectedMaps.OnValueChanged.AddListener(OnChangeSelectedMaps);
        for (int i = 0; i < mapToggles.Count; i++)
        {
            mapToggles[i].onValueChanged.AddListener(OnToggleMap);
        }

        // Finishes any running tween and resets the message to inactive and transparent, so a
        // message cut off by disabling does not come back half faded.
        errorMessage.DOComplete();
        errorMessage.gameObject.SetActive(false);
        errorMessage.alpha = 0;
    }

    private void OnDisable()
    {
        selectedMaps.OnValueChanged.RemoveListener(OnChangeSelectedMaps);
        for (int i = 0; i < mapToggles.Count; i++)
        {
            mapToggles[i].onValueChanged.RemoveListener(OnToggleMap);
        }
    }

    private void Update()
    {
        // The block is lifted on the frame the button comes up; only after that can a new hold
        // start charging.
        if (restoreDefaultInputBlocked && Singleton<UIManager>.Instance.GetCurrentMasterPlayer().GetButtonUp("UIRestore"))
        {
            restoreDefaultInputBlocked = false;
        }
        // Any frame where the button is not held, or input is still blocked, falls to the else
        // branch and sets the charge back to zero, so the hold must be unbroken.
        if (!restoreDefaultInputBlocked && Singleton<UIManager>.Instance.GetCurrentMasterPlayer().GetButton("UIRestore"))
        {
            if (restoreDefaultPrompt != null)
            {
                restoreDefaultCharge += Time.unscaledDeltaTime;
                // With a duration of 1, holding at 60 fps adds about 0.0167 per frame, so the
                // restore fires after about 60 frames. On that same frame the charge resets and
                // input is blocked.
                if (restoreDefaultCharge >= restoreDefaultDuration)
                {
                    restoreDefaultCharge = 0;
                    restoreDefaultInputBlocked = true;
                    restoreDefaultPrompt.Flash();
                    UIResponse_RestoreDefault();
                    Singleton<UIManager>.Instance.VibrateMasterPlayer(1, 1, 0.5f);
                }
            }
        }
        else
        {
            restoreDefaultCharge = 0;
        }
        if (restoreDefaultPrompt != null)
        {
            // Runs every frame, so the fill drops to empty as soon as the charge is reset.
            restoreDefaultPrompt.SetFill(restoreDefaultCharge / restoreDefaultDuration);
        }
    }

    /// <summary>
    /// Initialize the UI for this menu module
    /// Adds map toggles to the module for each map in the game.
    /// </summary>
    private void CreateMapToggles()
    {
        // Destroys the old toggles from the end of the list backwards, then clears the list and
        // the count so that each rebuild starts from zero.
        for (int i = mapToggles.Count - 1; i >= 0; i--)
        {
            Destroy(mapToggles[i].gameObject);
        }
        mapToggles.Clear();
        numMapsForCurrentMatchType = 0;

        // Create original maps.
        var originalAssets = Singleton<LevelManager>.Instance.GetLevelAssetsByDLCID(DownloadableContentID.None);
        foreach (var originalAsset in originalAssets)
        {
            // Original maps must also have a complexity other than the enum's default value; the
            // two DLC groups below are filtered by match type alone.
            if (originalAsset.supportedMatchTypes.Contains(Singleton<SettingsManager>.Instance.matchType)
                && originalAsset.complexity != default(LevelAsset.Complexity))
            {
                // Each group is parented under its own root transform in the layout.
                var toggle = Instantiate(mapTogglePrefab, Vector3.zero, Quaternion.identity, originalMapsRoot);
                toggle.SetLevelAsset(originalAsset);
                mapToggles.Add(toggle);
                numMapsForCurrentMatchType++;
            }
        }

        // DLC 2
        var dlcTwoAssets = Singleton<LevelManager>.Instance.GetLevelAssetsByDLCID(DownloadableContentID.JustDessertsPack);
        foreach (var dlcTwoAsset in dlcTwoAssets)
        {
            if (dlcTwoAsset.supportedMatchTypes.Contains(Singleton<SettingsManager>.Instance.matchType))
            {
                var toggle = Instantiate(mapTogglePrefab, Vector3.zero, Quaternion.identity, dlcTwoMapsRoot);
                toggle.SetLevelAsset(dlcTwoAsset);
                mapToggles.Add(toggle);
                numMapsForCurrentMatchType++;
            }
        }

        // DLC 3
        var dlcThreeAssets = Singleton<LevelManager>.Instance.GetLevelAssetsByDLCID(DownloadableContentID.StreetFoodPack);
        foreach (var dlcThreeAsset in dlcThreeAssets)
        {
            if (dlcThreeAsset.supportedMatchTypes.Contains(Singleton<SettingsManager>.Instance.matchType))
            {
                var toggle = Instantiate(mapTogglePrefab, Vector3.zero, Quaternion.identity, dlcThreeMapsRoot);
                toggle.SetLevelAsset(dlcThreeAsset);
                mapToggles.Add(toggle);
                numMapsForCurrentMatchType++;
            }
        }

        // Sets the auto-scroller's order: the slider first, then the toggles in creation order
        // (original maps, then the second group, then the third).
        autoScroller.selectables.Clear();
        autoScroller.selectables.Add(selectedMaps);
        autoScroller.selectables.AddRange(mapToggles);
    }

    /// <summary>
    /// Triggered when a map toggle changes
    /// </summary>
    private void OnToggleMap(bool value)
    {
        // Writes first, so the disabled list already reflects this click before it is scanned.
        WriteMapToggleValuesToDisk();
        var disabledLevels = Singleton<SettingsManager>.Instance.GetDisabledLevelsForCurrentMatchType();
        // True when no unlocked toggle's level index is in the disabled list. Locked toggles are
        // ignored, so if every toggle is locked, or there are none, All returns true and the
        // preset becomes AllMaps.
        bool hasAllMapsTurnedOn = mapToggles.All(t => !t.IsUnlocked || !disabledLevels.Contains(Singleton<LevelManager>.Instance.levelAssets.IndexOf(t.levelAsset)));

        Singleton<SettingsManager>.Instance.CurrentMapsPreset = hasAllMapsTurnedOn ? MapsPreset.AllMaps : MapsPreset.Custom;
        // The slider holds presets as ints, so this cast relies on the slider positions matching
        // the MapsPreset values.
        selectedMaps.SetValue((int)Singleton<SettingsManager>.Instance.CurrentMapsPreset, true);
    }

    /// <summary>
    /// Write the current map settings to the disk
    /// </summary>
    private void WriteMapToggleValuesToDisk()
    {
        // When the preset is Custom and every toggle is off, nothing is written, so the stored
        // list keeps its previous contents.
        if (!AreMapsValid())
        {
            return;
        }

        for (int i = 0; i < mapToggles.Count; i++)
        {
            // A level is identified by its index in LevelManager.levelAssets, not by its position
            // in mapToggles.
            var levelIndex = Singleton<LevelManager>.Instance.levelAssets.IndexOf(mapToggles[i].levelAsset);
            // Changes go into the collection returned here; this method makes no further call to
            // save them.
            var disabledLevels = Singleton<SettingsManager>.Instance.GetDisabledLevelsForCurrentMatchType();
            // Locked toggles are skipped, so any entries for them in the disabled list stay as
            // they were.
            if (mapToggles[i].IsUnlocked)
            {
                if (mapToggles[i].isOn)
                {
                    // The Contains checks keep the list free of duplicate indices.
                    if (disabledLevels.Contains(levelIndex))
                    {
                        disabledLevels.Remove(levelIndex);
                    }
                }
                else
                {
                    if (!disabledLevels.Contains(levelIndex))
                    {
                        disabledLevels.Add(levelIndex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read and set values from the disk to all the map toggles.
    /// </summary>
    private void ReadMapToggleValues()
    {
        var disabledLevels = Singleton<SettingsManager>.Instance.GetDisabledLevelsForCurrentMatchType();
        for (int i = 0; i < mapToggles.Count; i++)
        {
            // A locked toggle is always shown as off, whatever the preset.
            if (!mapToggles[i].IsUnlocked)
            {
                mapToggles[i].SetIsOnWithoutNotify(false);
                continue;
            }

            // Only Custom reads the disabled list. The other presets work out each toggle's state
            // from the preset alone; for example, OriginalOnly turns on the unlocked toggles whose
            // requiredDLC is None.
            switch (Singleton<SettingsManager>.Instance.CurrentMapsPreset)
            {
                case MapsPreset.AllMaps:
                    mapToggles[i].SetIsOnWithoutNotify(true);
                    break;
                case MapsPreset.Custom:
                    var levelIndex = Singleton<LevelManager>.Instance.levelAssets.IndexOf(mapToggles[i].levelAsset);
                    mapToggles[i].SetIsOnWithoutNotify(!disabledLevels.Contains(levelIndex));
                    break;
                case MapsPreset.OriginalOnly:
                    mapToggles[i].SetIsOnWithoutNotify(mapToggles[i].IsUnlocked && mapToggles[i].levelAsset.requiredDLC == DownloadableContentID.None);
                    break;
                case MapsPreset.DLCTwoOnly:
                    mapToggles[i].SetIsOnWithoutNotify(mapToggles[i].IsUnlocked && mapToggles[i].levelAsset.requiredDLC == DownloadableContentID.JustDessertsPack);
                    break;
                case MapsPreset.DLCThreeOnly:
                    mapToggles[i].SetIsOnWithoutNotify(mapToggles[i].IsUnlocked && mapToggles[i].levelAsset.requiredDLC == DownloadableContentID.StreetFoodPack);
                    break;
            }
        }
    }

    /// <summary>
    /// Sets all toggles by an DLC.
    /// </summary>
    /// <param name="targetDLC">The DLC to target</param>
    private void SetTogglesByDLC(DownloadableContentID targetDLC)
    {
        for (int i = 0; i < mapToggles.Count; i++)
        {
            // Uses the same rule as the single-DLC cases in ReadMapToggleValues, but does not
            // change CurrentMapsPreset.
            bool isOn = mapToggles[i].IsUnlocked && mapToggles[i].levelAsset.requiredDLC == targetDLC;
            mapToggles[i].SetIsOnWithoutNotify(isOn);
        }
    }

    /// <summary>
    /// Hides a slider slot depending on if a DLC is present or not.
    /// </summary>
    private void ConfigureSelectedMapsSlider()
    {
        // Cleared first so that repeated Enable calls do not add the same values again. When both
        // DLCs are unlocked, nothing is hidden; when only the second is unlocked, only
        // DLCThreeOnly is hidden.
        selectedMaps.hiddenValues.Clear();
        bool dlcTwo = Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.JustDessertsPack, false);
        bool dlcThree = Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.StreetFoodPack, false);
        if (!dlcTwo && !dlcThree)
        {
            selectedMaps.hiddenValues.Add((int)MapsPreset.OriginalOnly);
            selectedMaps.hiddenValues.Add((int)MapsPreset.DLCTwoOnly);
            selectedMaps.hiddenValues.Add((int)MapsPreset.DLCThreeOnly);
        }
        else if (dlcTwo && !dlcThree)
        {
            selectedMaps.hiddenValues.Add((int)MapsPreset.DLCThreeOnly);
        }
        else if (!dlcTwo && dlcThree)
        {
            selectedMaps.hiddenValues.Add((int)MapsPreset.DLCTwoOnly);
        }
    }

    /// <summary>
    /// Triggered when the selectedMapSlider has been changed.
    /// </summary>
    private void OnChangeSelectedMaps(int value)
    {
        // Slider positions map to presets by number: 0 is Custom, 1 is AllMaps, and 3 to 5 are the
        // single-group presets.
        switch (value)
        {
            case 0:
                Singleton<SettingsManager>.Instance.CurrentMapsPreset = MapsPreset.Custom;
                break;
            case 1:
                Singleton<SettingsManager>.Instance.CurrentMapsPreset = MapsPreset.AllMaps;
                break;
            // Position 2 turns every toggle off without notification and returns early. It leaves
            // the preset unchanged and skips ReadMapToggleValues, which would otherwise overwrite
            // the toggles.
            case 2:

                for (int i = 0; i < mapToggles.Count; i++)
                {
                    mapToggles[i].SetIsOnWithoutNotify(false);
                }

                return;
            case 3:
                Singleton<SettingsManager>.Instance.CurrentMapsPreset = MapsPreset.OriginalOnly;
                break;
            case 4:
                Singleton<SettingsManager>.Instance.CurrentMapsPreset = MapsPreset.DLCTwoOnly;
                break;
            case 5:
                Singleton<SettingsManager>.Instance.CurrentMapsPreset = MapsPreset.DLCThreeOnly;
                break;
        }
        // Applies the new preset to the toggles; for Custom this brings back the states stored in
        // the disabled list.
        ReadMapToggleValues();
    }

    /// <summary>
    /// Load all the map settings from the disk
    /// </summary>
    public void LoadValuesFromDisk()
    {
        // The toggles are filled from the stored preset first, and then the slider is moved to
        // match it.
        ReadMapToggleValues();
        selectedMaps.SetValue((int)Singleton<SettingsManager>.Instance.CurrentMapsPreset, true);
    }

    /// <summary>
    /// Check whether all the current map toggles are valid.
    /// </summary>
    public bool AreMapsValid()
    {
        // Any preset other than Custom is always valid.
        if (Singleton<SettingsManager>.Instance.CurrentMapsPreset != MapsPreset.Custom)
        {
            return true;
        }

        int numMapsOff = 0;
        for (int i = 0; i < mapToggles.Count; i++)
        {
            if (!mapToggles[i].isOn)
            {
                numMapsOff++;
            }
        }
        // Locked toggles count as off, because ReadMapToggleValues turns them off. For example,
        // with 5 toggles where 2 are locked and the 3 unlocked ones are all off, 5 is not less
        // than 5, so the result is false.
        if (numMapsOff < numMapsForCurrentMatchType)
        {
            return true;
        }
        return false;
    }

    public void ShowErrorMessage()
    {
        // Calls made while the message is still active are ignored, so repeated errors do not
        // restart it.
        if (errorMessage.gameObject.activeSelf) return;

        // Stops any earlier run before a new routine is stored and started.
        if (errorMessageRoutine != null)
            StopCoroutine(errorMessageRoutine);
        errorMessageRoutine = ErrorMessageCoroutine();

        StartCoroutine(errorMessageRoutine);
    }

    private IEnumerator ErrorMessageCoroutine()
    {
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show_alert");
        errorMessage.gameObject.SetActive(true);

        errorMessage.DOComplete();
        errorMessage.alpha = 0;
        // Fades the message in over 0.15 s while its scale shrinks from 1.15 to 1.
        errorMessage.DOFade(1, 0.15f);

        errorMessage.transform.DOComplete();
        errorMessage.transform.localScale = Vector3.one * 1.15f;
        errorMessage.transform.DOScale(1, 0.15f);

        // Waits one frame before checking for input, so input from the frame that raised the error
        // is not taken as a dismissal.
        yield return null;

        var timer = 0.0f;
        // Shows the message for up to 2 unscaled seconds; any input sets the timer to 2 so the
        // loop ends on its next check.
        while (timer < 2f)
        {
            timer += Time.unscaledDeltaTime;

            if (Singleton<UIManager>.Instance.GetAnyInputFromEventSystem())
            {
                timer = 2f;
            }

            yield return null;
        }

        // The object is deactivated only after the fade-out completes, so ShowErrorMessage keeps
        // ignoring calls until then.
        errorMessage.DOFade(0, 0.15f).OnComplete(() => errorMessage.gameObject.SetActive(false));
    }

    #region UIResponses
    public void UIResponse_RestoreDefault()
    {
        // The toggles are reloaded in the callback passed here, not after this call returns.
        Singleton<SettingsManager>.Instance.RestoreDefaultMaps(OnMapsRestarted);
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/restore_defaults");
    }

    private void OnMapsRestarted(bool areSettingsSaved)
    {
        if (!areSettingsSaved)
        {
            Debug.LogError("OnMapsRestarted. Restarting maps failed.");
        }
        // Reloads even when the restore failed, so the panel shows whatever the settings manager
        // now holds.
        LoadValuesFromDisk();
    }
    #endregion
}
