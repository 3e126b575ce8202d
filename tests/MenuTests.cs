/*
 * Changes options through the options menu and key binding buttons, or writes the saved files
 * before the first boot, then boots again to check each value came back from disk. Volumes are
 * read from FMOD buses; the asserts pair each option step with a tenth of full volume, so music 4
 * reads 0.4. OpenOptions must be called from the lobby: it joins and readies player 0 before
 * submitting the options button.
 */
using System.IO;
using FMODUnity;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Boot, the options menu, language, key bindings and the DLC announcement: each changed through
/// the menus, then the game restarted to see it kept.
/// </summary>
public class MenuTests : GameTest
{
    UIMenuOptions OpenOptions()
    {
        JoinAndReady();
        Submit(Lobby.optionsButton);
        Assert.True(Showing(UIMenuBase.MenuType.Options), "the options menu did not open");
        return (UIMenuOptions)Menu(UIMenuBase.MenuType.Options);
    }

    static float BusVolume(string bus)
    {
        RuntimeManager.GetBus(bus).getVolume(out float volume);
        return volume;
    }

    [Fact]
    public void BootReachesTheLobbyWithSavedOptionsAndMatchSettings()
    {
        // Written before the first boot, so the values checked after it can only come from these
        // files.
        Directory.CreateDirectory(dataPath);
        var options = new GameOptions { musicVolume = 4 };
        File.WriteAllText(Path.Combine(dataPath, "options.json"), JsonUtility.ToJson(options));
        var saved = new MatchSettings { friendlyFire = true, versionNumber = "1.4.0" };
        File.WriteAllText(Path.Combine(dataPath, "matchsettings.json"), JsonUtility.ToJson(saved));

        BootToLobby();

        Assert.Equal(4, SettingsManager.Instance.GameOptions.musicVolume);
        Assert.Equal(0.4f, BusVolume("bus:/Music"), 3);
        Assert.True(SettingsManager.Instance.MatchSettings.friendlyFire);
        // Reaching the lobby leaves the game state at Intro.
        Assert.Equal(GameManager.GameState.Intro, GameManager.Instance.gameState);
        AssertNoErrors();
    }

    [Fact]
    public void OptionsChangedInTheMenuAreAppliedSavedAndRestored()
    {
        BootToLobby();
        var menu = OpenOptions();
        menu.musicVolume.SetValue(3);
        menu.sfxVolume.SetValue(7);
        // Applied to the bus at once, before the menu is left.
        Assert.Equal(0.3f, BusVolume("bus:/Music"), 3);
        Tap("UICancel");
        Assert.False(Showing(UIMenuBase.MenuType.Options));

        BootToLobby();
        Assert.Equal(3, SettingsManager.Instance.GameOptions.musicVolume);
        Assert.Equal(0.7f, BusVolume("bus:/SFX"), 3);

        menu = OpenOptions();
        menu.UIResponse_RestoreDefaults();
        // Restore defaults must set music back to the value a new GameOptions holds.
        Assert.Equal(new GameOptions().musicVolume, SettingsManager.Instance.GameOptions.musicVolume);
        AssertNoErrors();
    }

    [Fact]
    public void LanguageChosenInTheOptionsIsKeptAfterARestart()
    {
        BootToLobby();
        var menu = OpenOptions();
        int german = 0;
        while (SettingsManager.Instance.GetLanguageString(german) != "German") german++;
        menu.language.SetValue(german);
        Assert.Equal("German", I2.Loc.LocalizationManager.CurrentLanguage);
        Tap("UICancel");

        BootToLobby();
        Assert.Equal("German", SettingsManager.Instance.GameOptions.language);
        Assert.Equal("German", I2.Loc.LocalizationManager.CurrentLanguage);
        AssertNoErrors();
    }

    /// <summary>Player 0 binds Dash (keyboard one) to the key in the options, then leaves them.</summary>
    void BindDash(KeyboardKeyCode key)
    {
        var menu = OpenOptions();
        UIButtonBinding dash = null;
        foreach (var binding in menu.GetComponentsInChildren<UIButtonBinding>(true))
            if (binding.action == "Dash" && binding.keyboardMapType == UIButtonBinding.KeyboardMapType.KeyboardOne) dash = binding;
        Assert.NotNull(dash);

        // Five frames cover the submit delay; the key is then held for three frames and thirty
        // more are run before leaving.
        Submit(dash, 5);
        ReInput.controllers.Keyboard.TapKey(key, 3);
        EngineHost.RunFrames(30);
        Tap("UICancel");
    }

    static void AssertKeyDashes(KeyboardKeyCode key)
    {
        Assert.Equal(key, SettingsManager.Instance.GameOptions.keyboardOneBindings.Dash);
        ReInput.controllers.Keyboard.SetKey(key, true);
        // One step is enough for the held key to show as Dash for player 0.
        EngineHost.Step();
        Assert.True(P0.GetButton("Dash"));
        ReInput.controllers.Keyboard.SetKey(key, false);
    }

    [Fact]
    public void AKeyReboundThroughItsButtonDrivesTheActionAndIsSaved()
    {
        BootToLobby();
        BindDash(KeyboardKeyCode.X);
        AssertKeyDashes(KeyboardKeyCode.X);

        BootToLobby();
        Assert.Equal(KeyboardKeyCode.X, SettingsManager.Instance.GameOptions.keyboardOneBindings.Dash);

        // The key Throw uses: Throw is left without one, and Dash keeps it.
        BindDash(KeyboardKeyCode.J);
        // Only the binding that held J is cleared; UITabLeft keeps Q.
        Assert.Equal(KeyboardKeyCode.None, SettingsManager.Instance.GameOptions.keyboardOneBindings.Throw);
        Assert.Equal(KeyboardKeyCode.Q, SettingsManager.Instance.GameOptions.keyboardOneBindings.UITabLeft);
        AssertKeyDashes(KeyboardKeyCode.J);
        BootToLobby();
        AssertKeyDashes(KeyboardKeyCode.J);
        AssertNoErrors();

        // A binding button with no action refuses, and the menu still answers.
        var binding = OpenOptions().GetComponentInChildren<UIButtonBinding>();
        // With the action emptied, the submit must not leave the menu stuck: cancel still closes
        // it.
        binding.action = "";
        Submit(binding, 5);
        Tap("UICancel");
        Assert.False(Showing(UIMenuBase.MenuType.Options));
    }

    [Fact]
    public void HidingTheDlcAnnouncementIsSaved()
    {
        BootToLobby();
        var announcement = Lobby.announcements[1];
        Assert.True(announcement.gameObject.activeInHierarchy, "the boot scene announces the second pack");
        JoinAndReady();
        EventSystem.current.SetSelectedGameObject(announcement.gameObject);
        // Hidden while a submit waits out its delay: the menus still navigate.
        Submit(announcement, 2);
        Tap("UIRestore");
        Assert.False(announcement.gameObject.activeSelf);
        // Hiding the announcement while a submit waits must leave navigation events on.
        Assert.True(EventSystem.current.sendNavigationEvents);

        BootToLobby();
        Assert.True(SettingsManager.Instance.GameOptions.hideDLCTwoAnnouncement);
        // After the reboot the saved hide flag keeps the second announcement off.
        Assert.False(Lobby.announcements[1].gameObject.activeInHierarchy);
        AssertNoErrors();
    }
}
