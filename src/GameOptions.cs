/*
 * Holds the player's persistent preferences as one serializable object: language, input and
 * feedback toggles, replay and slow-motion flags, graphics mode and resolution, audio volumes, two
 * sets of keyboard bindings and announcement flags. The constructor supplies the defaults that a
 * brand-new instance starts with.
 */
using UnityEngine;

[System.Serializable]
public class GameOptions
{
    public string language;
    public bool secondKeyboardAllowed;
    public bool recordReplays;

    public bool vibrationEnabled;
    public bool screenShakeEnabled;
    public bool freezeFramesEnabled;
    public bool conventionMode;
    public bool showButtonHints;
    public bool showRoundTips;
    public bool xinput;
    public bool enableSlowMo;


    public int graphicsQuality;
    public int graphicsVsync;
    public int graphicsResolutionWidth;
    public int graphicsResolutionHeight;
    public FullScreenMode graphicsFullscreen;

    public int sfxVolume;
    public int musicVolume;

    public KeyBindings keyboardOneBindings;
    public KeyBindings keyboardTwoBindings;

    public bool hideDLCOneAnnouncement;
    public bool botsWearHats;
    public bool hideDLCTwoAnnouncement;
    public bool hideDLCThreeAnnouncement;


    // Constructor
    public GameOptions()
    {
        language = "";

        secondKeyboardAllowed = false;

        // XInput, vibration, screen shake, freeze frames, button hints, replays and slow motion
        // default on; convention mode, round tips and the second keyboard default off.
        xinput = true;

        vibrationEnabled = true;
        screenShakeEnabled = true;
        freezeFramesEnabled = true;
        conventionMode = false;
        showButtonHints = true;
        showRoundTips = false;

        recordReplays = true;
        enableSlowMo = true;

        // Both resolution dimensions start at 0, so a new instance carries no specific resolution.
        graphicsResolutionWidth = 0;
        graphicsResolutionHeight = 0;

        graphicsQuality = 1;
        graphicsVsync = 1;
        graphicsFullscreen = FullScreenMode.FullScreenWindow;

        // Both volumes start at 10; nothing here limits their range.
        sfxVolume = 10;
        musicVolume = 10;

        // Each keyboard gets its own KeyBindings instance, so editing one never changes the other;
        // both start with useCustomBindings false.
        keyboardOneBindings = new KeyBindings();
        keyboardTwoBindings = new KeyBindings();

        hideDLCOneAnnouncement = false;
        hideDLCTwoAnnouncement = false;
        hideDLCThreeAnnouncement = false;
        botsWearHats = false;
    }
}
