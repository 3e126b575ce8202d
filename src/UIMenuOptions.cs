using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The options screen: one slider per option, the language choice and the keyboard binding
/// buttons. A change is written into the options at once (volumes and language are heard and
/// seen at once); on leaving, the graphics, controller and key binding options are applied and
/// everything is saved.
/// </summary>
public class UIMenuOptions : UIMenuBase
{
    [Header("Sound")]
    public UISliderButton musicVolume;
    public UISliderButton sfxVolume;

    [Header("Graphics")]
    public UISliderButton resolution;
    public UISliderButton fullscreen;
    public UISliderButton graphicsQuality;
    public UISliderButton graphicsVsync;

    [Header("Gameplay")]
    public UISliderButton vibration;
    public UISliderButton screenShake;
    public UISliderButton freezeFrames;
    public UISliderButton slowMo;
    public UISliderButton buttonHints;
    public UISliderButton roundTips;
    public UISliderButton recordReplays;
    public UISliderButton xinput;
    public UISliderButton secondKeyboard;
    public UISliderButton botsWearHats;

    [Header("Language")]
    public UISliderButtonLanguage language;

    public Button restoreDefaultsButton;

    private List<UISliderButton> sliders = new List<UISliderButton>();
    private List<Func<int>> readers = new List<Func<int>>();

    private static SettingsManager Settings
    {
        get { return Singleton<SettingsManager>.Instance; }
    }

    private static GameOptions Options
    {
        get { return Singleton<SettingsManager>.Instance.GameOptions; }
    }

    private void Awake()
    {
        Bind(musicVolume, () => Options.musicVolume, v => { Options.musicVolume = v; Settings.ApplySoundOptions(); });
        Bind(sfxVolume, () => Options.sfxVolume, v => { Options.sfxVolume = v; Settings.ApplySoundOptions(); });
        Bind(resolution, ResolutionIndex, v =>
        {
            Resolution chosen = Settings.GetAvailableResolutions()[v];
            Options.graphicsResolutionWidth = chosen.width;
            Options.graphicsResolutionHeight = chosen.height;
        });
        Bind(fullscreen, () => Options.graphicsFullscreen == FullScreenMode.Windowed ? 0 : 1,
            v => Options.graphicsFullscreen = v == 0 ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow);
        Bind(graphicsQuality, () => Options.graphicsQuality, v => Options.graphicsQuality = v);
        Bind(graphicsVsync, () => Options.graphicsVsync, v => Options.graphicsVsync = v);
        Bind(vibration, () => Convert.ToInt32(Options.vibrationEnabled), v => Options.vibrationEnabled = v != 0);
        Bind(screenShake, () => Convert.ToInt32(Options.screenShakeEnabled), v => Options.screenShakeEnabled = v != 0);
        Bind(freezeFrames, () => Convert.ToInt32(Options.freezeFramesEnabled), v => Options.freezeFramesEnabled = v != 0);
        Bind(slowMo, () => Convert.ToInt32(Options.enableSlowMo), v => Options.enableSlowMo = v != 0);
        Bind(buttonHints, () => Convert.ToInt32(Options.showButtonHints), v => Options.showButtonHints = v != 0);
        Bind(roundTips, () => Convert.ToInt32(Options.showRoundTips), v => Options.showRoundTips = v != 0);
        Bind(recordReplays, () => Convert.ToInt32(Options.recordReplays), v => Options.recordReplays = v != 0);
        Bind(xinput, () => Convert.ToInt32(Options.xinput), v => Options.xinput = v != 0);
        Bind(secondKeyboard, () => Convert.ToInt32(Options.secondKeyboardAllowed), v => Options.secondKeyboardAllowed = v != 0);
        Bind(botsWearHats, () => Convert.ToInt32(Options.botsWearHats), v => Options.botsWearHats = v != 0);
        Bind(language, () => Settings.GetCurrentLanguageIndex(), v =>
        {
            Settings.ChangeLanguage(Settings.GetLanguageString(v));
            LoadValues();
            RefreshAllBindingButtonLabels();
        });

        if (restoreDefaultsButton != null) restoreDefaultsButton.onClick.AddListener(UIResponse_RestoreDefaults);
    }

    /// <summary>
    /// Ties a slider to an option: read shows the option's value, write stores a new one.
    /// </summary>
    private void Bind(UISliderButton slider, Func<int> read, Action<int> write)
    {
        if (slider == null) return;

        sliders.Add(slider);
        readers.Add(read);
        slider.OnValueChanged.AddListener(v => write(v));
    }

    private int ResolutionIndex()
    {
        List<Resolution> resolutions = Settings.GetAvailableResolutions();
        resolution.SetMaxValue(resolutions.Count - 1);
        int index = resolutions.FindIndex(r => r.width == Options.graphicsResolutionWidth && r.height == Options.graphicsResolutionHeight);
        return Mathf.Max(index, 0);
    }

    public override void Show()
    {
        base.Show();
        LoadValues();
    }

    /// <summary>
    /// Shows the current options on the sliders, without treating it as a change.
    /// </summary>
    private void LoadValues()
    {
        for (int i = 0; i < sliders.Count; i++)
        {
            sliders[i].SetValue(readers[i](), false);
        }
    }

    /// <summary>
    /// Leaving the options applies what is not applied live and saves them.
    /// </summary>
    public override void Back()
    {
        Settings.ApplyGraphicsOptions();
        Settings.ApplyControllerOptions();
        Settings.ApplyKeyBindings();
        Singleton<UIManager>.Instance.SetReplayRecording(Options.recordReplays);
        Settings.SaveOptions(OnOptionsSaved);

        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");
        Singleton<UIManager>.Instance.PopMenu();
    }

    private void OnOptionsSaved(bool saved)
    {
        if (!saved) Debug.LogError("OnOptionsSaved. Saving options failed.");
    }

    public void UIResponse_RestoreDefaults()
    {
        Settings.RestoreDefaultOptions();
        // The default options hold no keys yet: the default keyboard maps are restored and copied
        // into them.
        Settings.LoadDefaultKeyBindings();
        Settings.ApplyLocalizationOption();
        Settings.ApplySoundOptions();
        // The default options hold no resolution: the current screen size is filled in.
        Settings.ApplyGraphicsOptions();

        LoadValues();
        RefreshAllBindingButtonLabels();
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/restore_defaults");
    }

    /// <summary>
    /// Shows every binding button's current key again (binding one key may clear it elsewhere).
    /// </summary>
    public void RefreshAllBindingButtonLabels()
    {
        foreach (UIButtonBinding binding in GetComponentsInChildren<UIButtonBinding>(true))
        {
            binding.SetTextToCurrentBinding();
        }
    }
}
