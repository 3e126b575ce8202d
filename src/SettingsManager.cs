/*
 * Holds the user's saved options, the current match setup and unlocked items in one singleton that
 * survives scene loads, and pushes the options into Unity's Screen, the AudioManager, Rewired
 * keyboard maps and I2 localization. Loading goes through DataManager with callbacks: the options
 * handler fills in defaults and then applies language, graphics and sound, while the
 * match-settings and unlock handlers replace the objects held here. Menu selectors set matchType
 * and teamMatch, and properties such as GetVictoryCondition, CurrentMapsPreset and
 * PlayersHaveLives use those two fields to pick the per-mode fields of MatchSettings;
 * KingOfTheHill and unknown modes mostly fall back to the deathmatch fields. Key bindings are
 * copied both ways between the KeyBindings stored in GameOptions and Rewired keyboard maps,
 * matched by category id and action id.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System;
using I2.Loc;

public class SettingsManager : Singleton<SettingsManager>
{
    /// <summary>
    /// Values match the indices SelectBotDifficulty accepts, 0 easy through 3 impossible.
    /// </summary>
    public enum BotDifficulty
    {
        easy = 0,
        medium = 1,
        hard = 2,
        impossible = 3,
    }

    /// <summary>
    /// SelectMatchType's menu index is not this value: index 1 gives DeathMatch with teamMatch set,
    /// and KingOfTheHill is never chosen there.
    /// </summary>
    public enum MatchType
    {
        DeathMatch = 0,
        GoldenDisc = 1,
        KingOfTheHill = 2,
        HideAndSeek = 3,
    }

    /// <summary>
    /// Awake always resets currentPlatform to PC; ApplyGraphicsOptions only checks for Switch.
    /// </summary>
    public enum Platform
    {
        PC = 0,
        Switch = 1,
        Xbox = 2,
        PS4 = 3,
    }

    [SerializeField]
    GameOptions _gameOptions = new GameOptions();
    /// <summary>
    /// The getter logs an error when the backing field is null but still returns null, so callers
    /// that dereference GameOptions throw in that state.
    /// </summary>
    public GameOptions GameOptions
    {
        get
        {
            if( _gameOptions == null )
            {
                Debug.LogError( "GameOptions are null" );
            }

            return _gameOptions;
        }
        set
        {
            _gameOptions = value;
        }
    }

    /// <summary>
    /// Reused buffer filled by GetAvailableResolutions; every call clears it, so a list returned
    /// earlier changes under the caller.
    /// </summary>
    List<Resolution> availableResolutions = new List<Resolution>();

    /// <summary>
    /// Active match settings that the properties below read from; after a load or a default restore
    /// it is the same object as customMatchSettings.
    /// </summary>
    [SerializeField]
    public MatchSettings MatchSettings = new MatchSettings();
    /// <summary>
    /// Object written by SaveModifiedMatchSettings; changes made through MatchSettings reach disk
    /// only while both fields reference the same instance.
    /// </summary>
    MatchSettings customMatchSettings = new MatchSettings();

    /// <summary>
    /// Raw lives count from MatchSettings, unlike PlayersHaveLives, which also checks the mode and
    /// the team flag.
    /// </summary>
    public int numStartingLives => MatchSettings.playersHaveLives;

    /// <summary>
    /// Team play takes precedence over mode: a team match reads victoryConditionTeamUp whatever
    /// matchType is. KingOfTheHill and HideAndSeek have no field of their own and read the
    /// deathmatch condition.
    /// </summary>
    public VictoryCondition GetVictoryCondition 
    {
        get 
        {
            if( teamMatch ) 
            {
                return MatchSettings.victoryConditionTeamUp;
            }
            
            switch( matchType ) 
            {
                case MatchType.GoldenDisc:
                    return MatchSettings.victoryConditionGoldenBoomerang;
                case MatchType.DeathMatch:
                    return MatchSettings.victoryConditionDeathMatch;
                default:
                    return MatchSettings.victoryConditionDeathMatch;
            }
        }
    }

    /// <summary>
    /// True only when the current mode's preset is Custom; KingOfTheHill always gives false here,
    /// even though CurrentMapsPreset maps it to the deathmatch preset.
    /// </summary>
    public bool UseCustomMaps
    {
        get
        {
            switch( matchType )
            {
                case SettingsManager.MatchType.DeathMatch:
                    return ( MatchSettings.mapsPresetDeathmatch == MapsPreset.Custom );

                case SettingsManager.MatchType.GoldenDisc:
                    return ( MatchSettings.mapsPresetGoldenDisc == MapsPreset.Custom );

                case SettingsManager.MatchType.HideAndSeek:
                    return ( MatchSettings.mapsPresetHideAndSeek == MapsPreset.Custom );

                default:
                    return false;
            }            
        }
    }
    /// <summary>
    /// Reads and writes the preset of the current matchType; KingOfTheHill shares the deathmatch
    /// preset in both directions.
    /// </summary>
    public MapsPreset CurrentMapsPreset
    {
        get
        {
            switch( matchType )
            {
                case MatchType.GoldenDisc:
                    return MatchSettings.mapsPresetGoldenDisc;
                case MatchType.HideAndSeek:
                    return MatchSettings.mapsPresetHideAndSeek;
                case MatchType.DeathMatch:
                    return MatchSettings.mapsPresetDeathmatch;
                default:
                    return MatchSettings.mapsPresetDeathmatch;
            }
        }
        set
        {
            switch( matchType )
            {
                case MatchType.GoldenDisc:
                    MatchSettings.mapsPresetGoldenDisc = value;
                    break;
                case MatchType.HideAndSeek:
                    MatchSettings.mapsPresetHideAndSeek = value;
                    break;
                case MatchType.DeathMatch:
                    MatchSettings.mapsPresetDeathmatch = value;
                    break;
                default:
                    MatchSettings.mapsPresetDeathmatch = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Lives count only in non-team DeathMatch and only above one: playersHaveLives 1 gives false,
    /// 2 or 3 gives true. PrepareMatchLength uses this to raise score goals.
    /// </summary>
    public bool PlayersHaveLives
    {
        get
        {
            if( matchType != MatchType.DeathMatch )
            {
                return false;
            }
            if( teamMatch )
            {
                return false;
            }
            return MatchSettings.playersHaveLives > 1;
        }
    }

    /// <summary>
    /// Together with teamMatch, this selects which MatchSettings fields the properties and Select
    /// methods read or write.
    /// </summary>
    public MatchType matchType;
    public bool teamMatch;
    /// <summary>
    /// PrepareMatchLength adds numBots and numPlayers to size the score goals; SelectNumberOfBots
    /// sets numBots without bounds.
    /// </summary>
    public int numBots;
    public int numPlayers;
    public bool tieBreaker;
    public bool showcaseMode;
    /// <summary>
    /// goalTimeStart is set by SetupGoldenDisc and SetupKingOfTheHill; roundDuration is set only by
    /// SetupKingOfTheHill.
    /// </summary>
    public float goalTimeStart;
    public float roundDuration;
    public bool trailerMode;
    public bool localizationMode;

    /// <summary>
    /// Default goal until PrepareMatchLength runs; it also stays unchanged there for a length other
    /// than Short, Medium and Long.
    /// </summary>
    public int matchScoreGoal = 10;

    /// <summary>
    /// Rewired keyboard map category ids, compared with ControllerMap.categoryId in GetKeyboardMap.
    /// One and Two hold the two keyboard layouts stored in GameOptions, and the UI id is enabled
    /// again after the default maps are loaded.
    /// </summary>
    public static int Rewired_MapID_Keyboard_One = 2;
    public static int Rewired_MapID_Keyboard_Two = 4;
    public static int Rewired_MapID_Keyboard_UI = 7;

    /// <summary>
    /// Set by SelectBotDifficulty; unchanged there for an index outside 0 to 3.
    /// </summary>
    public BotDifficulty botDifficulty = BotDifficulty.medium;

    public bool limitSeekAttempts = true;

    /// <summary>
    /// demoMode makes LoadModifiedMatchSettings skip loading; debugMode swaps the third match-type
    /// choice for HideAndSeek.
    /// </summary>
    public bool demoMode = false;
    public bool debugMode = false;

    public bool announceDLCOne = false;
    public bool announceDLCTwo = false;
    public bool announceDLCThree = false;

    public Platform currentPlatform;

    void Awake()
    {
        // Keeps this object alive across scene loads so loaded options and match settings persist,
        // and sets the platform to PC on every start, overriding any serialized value.
        DontDestroyOnLoad( gameObject );
        currentPlatform = Platform.PC;
    }

    /// <summary>
    /// The internal handler is first in the multicast delegate, so by the time the caller's
    /// callback runs the options are stored and language, graphics and sound are applied. A null
    /// result from disk still reaches the caller as null; the replacement default exists only in
    /// GameOptions.
    /// </summary>
    public void LoadOptions( Action<GameOptions> OnOptionsLoaded )
    {
        Action<GameOptions> Load_OptionsOptionsLoaded = OnOptionsLoaded_LoadOptions;
        Load_OptionsOptionsLoaded += OnOptionsLoaded;
        Singleton<DataManager>.Instance.LoadOptionsFromDisk( Load_OptionsOptionsLoaded );
    }

    private void OnOptionsLoaded_LoadOptions( GameOptions loadedOptions )
    {
        // -- If the options file was empty or damaged then create a new one with default settings
        if( loadedOptions == null )
        {
            loadedOptions = new GameOptions();
        }

        // Stored before the Apply calls because each of them reads GameOptions.
        _gameOptions = loadedOptions;

        // Language first, then screen, then audio, all from the options just stored.
        ApplyLocalizationOption();
        ApplyGraphicsOptions();
        ApplySoundOptions();
    }

    /// <summary>
    /// Writes the in-memory options as they are now; key binding and resolution changes made by the
    /// Apply methods reach disk only through this call.
    /// </summary>
    public void SaveOptions( Action<bool> OnOptionsSaved )
    {
        Singleton<DataManager>.Instance.SaveOptionsToDisk( _gameOptions, OnOptionsSaved );
    }

    public void RestoreDefaultOptions()
    {
        // Replaces the held options with whatever DataManager returns and applies none of them;
        // the Apply methods must run afterwards for the values to take effect.
        _gameOptions = Singleton<DataManager>.Instance.RestoreDefaultOptions();
    }

    /// <summary>
    /// Screen.resolutions lists a size once per refresh rate, and only consecutive duplicates are
    /// dropped. For example, 1920x1080@60, 1920x1080@144, 2560x1440@60 gives two entries. A size
    /// that appears again later, not next to its first entry, is kept twice.
    /// </summary>
    public List<Resolution> GetAvailableResolutions()
    {
        if( availableResolutions != null )
        {
            availableResolutions.Clear();
        }

        // -- Unity unfortunately returns resolutions that have wrong aspect ratios :(
        Resolution[] resolutions = Screen.resolutions;
        int prevWidth = 0;
        int prevHeight = 0;
        for( int i = 0; i < resolutions.Length; i++ )
        {
            if( resolutions[i].width != prevWidth || resolutions[i].height != prevHeight )
            {
                availableResolutions.Add( resolutions[i] );
                prevWidth = resolutions[i].width;
                prevHeight = resolutions[i].height;
            }
        }

        return availableResolutions;
    }

    public void ApplyGraphicsOptions()
    {
        var availableResolutions = GetAvailableResolutions();
        // With no list to check against, nothing is set and the stored options stay untouched.
        if( availableResolutions.Count == 0 )
        {
            Debug.LogWarning( "No available resolutions found on this screen!" );
            return;
        }

        // A zero dimension marks unset options. On Switch a 1280x720 default is written and then
        // checked like a saved value; on other platforms the current screen size is written into
        // the options and the method returns without calling SetResolution.
        if( GameOptions.graphicsResolutionWidth == 0 || GameOptions.graphicsResolutionHeight == 0 )
        {
            if( currentPlatform == Platform.Switch )
            {
                GameOptions.graphicsResolutionWidth = 1280;
                GameOptions.graphicsResolutionHeight = 720;
            }
            else
            {
                GameOptions.graphicsResolutionWidth = Screen.currentResolution.width;
                GameOptions.graphicsResolutionHeight = Screen.currentResolution.height;
                return;
            }
        }

        // Width and height must both match exactly; the first match wins, and the values come from
        // the list, not from the options.
        bool resolutionValidOnCurrentScreen = false;
        int resolutionWidthToSet = 0;
        int resolutionHeightToSet = 0;

        // -- Unity unfortunately returns resolutions that have wrong aspect ratios :(
        // -- Further this approach is dangerous as it relies on resolutions being returned in a certain order (ascending or descending)
        for( int i = 0; i < availableResolutions.Count; i ++ )
        {   
            if( availableResolutions[i].width == GameOptions.graphicsResolutionWidth )
            {
                if( availableResolutions[i].height == GameOptions.graphicsResolutionHeight )
                {
                    resolutionWidthToSet = availableResolutions[i].width;
                    resolutionHeightToSet = availableResolutions[i].height;
                    resolutionValidOnCurrentScreen = true;
                    break;
                }
            }
        }

        // The fallback is used for this call only; the size stored in GameOptions stays as it was,
        // so a later screen that supports it can still use it.
        if( resolutionValidOnCurrentScreen == false )
        {
            Debug.Log( "Saved resolution " + GameOptions.graphicsResolutionWidth + " x " + GameOptions.graphicsResolutionHeight + " is not valid on this screen, using current screen resolution " + Screen.currentResolution.width + " x " + Screen.currentResolution.height );
            resolutionWidthToSet = Screen.currentResolution.width;
            resolutionHeightToSet = Screen.currentResolution.height;
        }

        Debug.Log( "Set resolution to " + resolutionWidthToSet + " x " + resolutionHeightToSet );

        // -- Only set the resolution if we need to, to avoid Screen flickering or other issues on devices that don't really support this
        if( Screen.currentResolution.width != resolutionWidthToSet ||
            Screen.currentResolution.height != resolutionHeightToSet ||
            Screen.fullScreenMode != GameOptions.graphicsFullscreen
             )
        {
            // Runs only when the size or fullscreen mode differs from the screen's, e.g. a saved
            // 1920x1080 windowed setting on a 1920x1080 fullscreen screen still triggers it
            // because the mode differs.
            Screen.SetResolution( resolutionWidthToSet, resolutionHeightToSet, GameOptions.graphicsFullscreen );
        }
    }

    public void ApplySoundOptions()
    {
        // Passes the stored music and SFX volumes straight to AudioManager's buses.
        Singleton<AudioManager>.Instance.SetMusicBusVolume( GameOptions.musicVolume );
        Singleton<AudioManager>.Instance.SetSFXBusVolume( GameOptions.sfxVolume );
    }

    public void ApplyControllerOptions()
    {
        // Does nothing unless the stored XInput flag differs from Rewired's current one.
        if( ReInput.configuration.useXInput != GameOptions.xinput )
        {
            // -- Rewired doesn't let us change this setting during play mode - restart the game
            ReInput.configuration.useXInput = GameOptions.xinput;
            // ResetRewired comes after the new flag is written, and the lobby reset and
            // EventSystem reassignment follow it, so both work on the reset players.
            Singleton<GameManager>.Instance.ResetRewired();

            // -- Assign everyone to EventSystem again
            UIMenuLobby lobbyMenu = Singleton<UIManager>.Instance.GetMenu( UIMenuBase.MenuType.Lobby ) as UIMenuLobby;
            // GetMenu may give null or a menu that is not the lobby; the as-cast then yields null
            // and only the lobby reset is skipped.
            if( lobbyMenu != null )
            {
                lobbyMenu.ResetAllPlayers();
            }
            Singleton<UIManager>.Instance.AssignAllPlayersToEventSystem();
        }
    }

    /// <summary>
    /// Rewired action ids matched against ActionElementMap.actionId in the binding methods; each
    /// must equal the id of the action it names in the Rewired configuration, or that key is
    /// skipped silently.
    /// </summary>
    private const int Action_ID_MoveHorizontal = 0;
    private const int Action_ID_MoveVertical = 1;
    private const int Action_ID_Dash = 2;
    private const int Action_ID_Swipe = 3;
    private const int Action_ID_Throw = 4;
    private const int Action_ID_Back = 5;
    private const int Action_ID_UISubmit = 18;
    private const int Action_ID_UICancel = 19;
    private const int Action_ID_UITabLeft = 24;
    private const int Action_ID_UITabRight = 25;
    private const int Action_ID_UIRestore = 23;

    /// <summary>
    /// For each keyboard slot, either pushes the stored custom bindings into every Rewired player's
    /// map or, when none are stored, reads Rewired's current map into GameOptions and marks it
    /// custom, so the next call takes the first branch. Only the in-memory options change;
    /// SaveOptions persists them.
    /// </summary>
    public void ApplyKeyBindings()
    {
        // -- If custom bindings have been applied, set them into rewired
        if( GameOptions.keyboardOneBindings.useCustomBindings == true )
        {
            // -- Update from older value (swipe -> restore)
            // A Throw left without a key (another action took it) leaves restore without one too:
            // that is no older save.
            if( GameOptions.keyboardOneBindings.UIRestore == 0 && GameOptions.keyboardOneBindings.Throw != 0 )
            {
                // Example: Throw=K, Swipe=J, UIRestore unset becomes UIRestore=K and UITabRight=J,
                // with UITabLeft cleared.
                GameOptions.keyboardOneBindings.UIRestore = GameOptions.keyboardOneBindings.Throw;
                GameOptions.keyboardOneBindings.UITabRight = GameOptions.keyboardOneBindings.Swipe;
                GameOptions.keyboardOneBindings.UITabLeft = 0;
            }

            // Applied to every Rewired player; a player without a keyboard map in this category is
            // logged and skipped inside ReplaceKeyboardMapWithCustomBindings.
            foreach( Rewired.Player rwPlayer in ReInput.players.Players )
            {
                ReplaceKeyboardMapWithCustomBindings( rwPlayer, Rewired_MapID_Keyboard_One, GameOptions.keyboardOneBindings );
            }
        }
        // -- Store keybindings to disk, to be applied at a later point in time
        else
        {
            Debug.LogWarning( "Custom Bindings not initialized for keyboard one. Saving Rewired defaults into GameOptions." );
            // Reads from the first player that has this map; on success this also sets
            // useCustomBindings.
            SaveRewiredKeyBindingsToSettingsManager( Rewired_MapID_Keyboard_One, GameOptions.keyboardOneBindings );
        }

        // Same flow as keyboard one, for the second stored layout and its category id.
        if( GameOptions.keyboardTwoBindings.useCustomBindings == true )
        {
            // -- Update from older value (swipe -> restore)
            if( GameOptions.keyboardTwoBindings.UIRestore == 0 && GameOptions.keyboardTwoBindings.Throw != 0 )
            {
                GameOptions.keyboardTwoBindings.UIRestore = GameOptions.keyboardTwoBindings.Throw;
                GameOptions.keyboardTwoBindings.UITabRight = GameOptions.keyboardTwoBindings.Swipe;
                GameOptions.keyboardTwoBindings.UITabLeft = 0;
            }

            foreach( Rewired.Player rwPlayer in ReInput.players.Players )
            {
                ReplaceKeyboardMapWithCustomBindings( rwPlayer, Rewired_MapID_Keyboard_Two, GameOptions.keyboardTwoBindings );
            }
        }
        else
        {
            Debug.LogWarning( "Custom Bindings not initialized for keyboard two. Saving Rewired defaults into GameOptions." );
            SaveRewiredKeyBindingsToSettingsManager( Rewired_MapID_Keyboard_Two, GameOptions.keyboardTwoBindings );
        }
    }

    public void LoadDefaultKeyBindings()
    {
        // Order matters: every player's keyboard maps are reset to Rewired defaults first, so the
        // capture below reads the defaults and not earlier custom keys.
        foreach( Rewired.Player rwPlayer in ReInput.players.Players )
        {
            RestoreDefaultKeyboardMaps( rwPlayer );
        }

        // -- Save these rewired defaults into Game options!
        SaveRewiredKeyBindingsToSettingsManager( Rewired_MapID_Keyboard_One, GameOptions.keyboardOneBindings );
        SaveRewiredKeyBindingsToSettingsManager( Rewired_MapID_Keyboard_Two, GameOptions.keyboardTwoBindings );
    }

    /// <summary>
    /// Copies key codes from the first player holding this category's keyboard map into
    /// keyBindings. Axis actions are split by pole: positive goes to Right or Up, negative to Left
    /// or Down. If several elements share an action, the last one read wins. Either early return
    /// leaves the bindings and the flag untouched.
    /// </summary>
    private void SaveRewiredKeyBindingsToSettingsManager( int mapID, KeyBindings keyBindings )
    {
        Rewired.Player firstPlayerWithMap = GetFirstPlayerWithKeyboardMap( mapID );
        if( firstPlayerWithMap == null )
        {
            Debug.LogError( "No Rewired Players have a keyboard map for mapID " + mapID + " for some reason..." );
            return;
        }

        ControllerMap rwKeyboardMap = GetKeyboardMap( firstPlayerWithMap, mapID );
        if( rwKeyboardMap == null )
        {
            Debug.Log( "P" + firstPlayerWithMap.id + " keyboard map not found for mapID " + mapID );
            return;
        }

        foreach( ActionElementMap elementMap in rwKeyboardMap.AllMaps )
        {
            switch( elementMap.actionId )
            {
                case Action_ID_Dash:
                    keyBindings.Dash = elementMap.keyCode;
                    break;

                case Action_ID_Swipe:
                    keyBindings.Swipe = elementMap.keyCode;
                    break;

                case Action_ID_Throw:
                    keyBindings.Throw = elementMap.keyCode;
                    break;

                case Action_ID_Back:
                    keyBindings.Back = elementMap.keyCode;
                    break;

                case Action_ID_MoveHorizontal:
                    if( elementMap.axisContribution == Pole.Positive )
                    {
                        keyBindings.MoveRight = elementMap.keyCode;
                    }
                    else
                    {
                        keyBindings.MoveLeft = elementMap.keyCode;
                    }
                    break;

                case Action_ID_MoveVertical:
                    if( elementMap.axisContribution == Pole.Positive )
                    {
                        keyBindings.MoveUp = elementMap.keyCode;
                    }
                    else
                    {
                        keyBindings.MoveDown = elementMap.keyCode;
                    }
                    break;

                case Action_ID_UISubmit:
                    keyBindings.UISubmit = elementMap.keyCode;                    
                    break;

                case Action_ID_UICancel:
                    keyBindings.UICancel = elementMap.keyCode;
                    break;

                case Action_ID_UITabLeft:
                    keyBindings.UITabLeft = elementMap.keyCode;
                    break;

                case Action_ID_UITabRight:
                    keyBindings.UITabRight = elementMap.keyCode;
                    break;

                case Action_ID_UIRestore:
                    keyBindings.UIRestore = elementMap.keyCode;
                    break;
            }
        }
        // Marking the bindings custom makes the next ApplyKeyBindings push these keys back instead
        // of reading Rewired again.
        keyBindings.useCustomBindings = true;
    }

    /// <summary>
    /// Returns the key of the first element with this action id in the first matching player's map,
    /// or None if no player, map or element matches. For the move axes this is whichever pole's
    /// element comes first.
    /// </summary>
    private KeyboardKeyCode GetDefaultKeyBindingForAction( int mapID, int actionID )
    {
        Rewired.Player firstPlayerWithMap = GetFirstPlayerWithKeyboardMap( mapID );
        if( firstPlayerWithMap == null )
        {
            Debug.LogError( "No Rewired Players have a keyboard map for mapID " + mapID + " for some reason..." );
            return KeyboardKeyCode.None;
        }

        ControllerMap rwKeyboardMap = GetKeyboardMap( firstPlayerWithMap, mapID );
        if( rwKeyboardMap == null )
        {
            Debug.Log( "P" + firstPlayerWithMap.id + " keyboard map not found for mapID " + mapID );
            return KeyboardKeyCode.None;
        }

        foreach( ActionElementMap elementMap in rwKeyboardMap.AllMaps )
        {
            if( elementMap.actionId == actionID )
            {
                return elementMap.keyCode;
            }
        }

        Debug.Log( $"No KeyboardKeyCode found for actionID {actionID} in mapID {mapID}" );
        return KeyboardKeyCode.None;
    }

    /// <summary>
    /// Overwrites each element's key in place, chosen by action id and, for the move axes, by pole;
    /// elements with other action ids keep their keys.
    /// </summary>
    private void ReplaceKeyboardMapWithCustomBindings( Rewired.Player rwPlayer, int mapID, KeyBindings keyBindings )
    {
        ControllerMap rwKeyboardMap = GetKeyboardMap( rwPlayer, mapID );
        if( rwKeyboardMap == null )
        {
            Debug.Log( "P" + rwPlayer.id + " keyboard map not found for mapID " + mapID );
            return;
        }
        
        foreach( ActionElementMap elementMap in rwKeyboardMap.AllMaps )
        {
            switch( elementMap.actionId )
            {
                case Action_ID_Dash:
                    elementMap.keyCode = keyBindings.Dash;
                    break;

                case Action_ID_Swipe:
                    elementMap.keyCode = keyBindings.Swipe;
                    break;

                case Action_ID_Throw:
                    elementMap.keyCode = keyBindings.Throw;
                    break;

                case Action_ID_Back:
                    elementMap.keyCode = keyBindings.Back;
                    break;

                case Action_ID_MoveHorizontal:
                    if( elementMap.axisContribution == Pole.Positive )
                    {
                        elementMap.keyCode = keyBindings.MoveRight;
                    }
                    else
                    {
                        elementMap.keyCode = keyBindings.MoveLeft;
                    }
                    break;

                case Action_ID_MoveVertical:
                    if( elementMap.axisContribution == Pole.Positive )
                    {
                        elementMap.keyCode = keyBindings.MoveUp;
                    }
                    else
                    {
                        elementMap.keyCode = keyBindings.MoveDown;
                    }
                    break;

                case Action_ID_UISubmit:
                    elementMap.keyCode = keyBindings.UISubmit;
                    break;

                case Action_ID_UICancel:
                    elementMap.keyCode = keyBindings.UICancel;
                    break;

                case Action_ID_UITabLeft:
                    elementMap.keyCode = keyBindings.UITabLeft;
                    break;

                case Action_ID_UITabRight:
                    // -- Hacky way to set the default - because a key cannot be assigned to more then one element
                    if( keyBindings.UITabRight == KeyboardKeyCode.None )
                    {
                        // An unset UITabRight takes Swipe's key, and the fallback is written back
                        // into keyBindings, so the stored options change too: UITabRight None with
                        // Swipe J leaves both set to J.
                        keyBindings.UITabRight = keyBindings.Swipe;
                    }
                    elementMap.keyCode = keyBindings.UITabRight;
                    break;

                case Action_ID_UIRestore:
                    // -- Hacky way to set the default - because a key cannot be assigned to more then one element
                    if( keyBindings.UIRestore == KeyboardKeyCode.None )
                    {
                        // Same write-back fallback: an unset UIRestore takes Throw's key in both
                        // the map and keyBindings.
                        keyBindings.UIRestore = keyBindings.Throw;
                    }
                    elementMap.keyCode = keyBindings.UIRestore;
                    break;
            }
        }

        // -- Assign the KeyboardMap back
        rwPlayer.controllers.maps.RemoveMap( ControllerType.Keyboard, 0, rwKeyboardMap.categoryId, 0 );
        // The removal uses the map's own categoryId with controller 0 and layout 0, the same
        // values used to add it, so the edited map takes the old one's place.
        rwPlayer.controllers.maps.AddMap( ControllerType.Keyboard, 0, rwKeyboardMap );
    }

    private void RestoreDefaultKeyboardMaps( Rewired.Player rwPlayer )
    {
        // Reloads the player's default keyboard maps and then enables the maps in the keyboard UI
        // category.
        rwPlayer.controllers.maps.LoadDefaultMaps( ControllerType.Keyboard );
        rwPlayer.controllers.maps.SetMapsEnabled( true, Rewired_MapID_Keyboard_UI );
    }

    public Rewired.Player GetFirstPlayerWithKeyboardMap( int mapID )
    {
        // Walks players in ReInput.players.Players order and returns the first one with a keyboard
        // map in the category, or null; binding reads take keys from this player only.
        foreach( Rewired.Player rwPlayer in ReInput.players.Players )
        {
            if( GetKeyboardMap( rwPlayer, mapID ) != null )
            {
                return rwPlayer;
            }
        }

        return null;
    }

    public ControllerMap GetKeyboardMap( Rewired.Player rwPlayer, int mapID )
    {
        // -- Note that the Settings screen assumes that each player has 2 mapCategories, which are mapID 2 and 4
        // alternatively if we replace these mapID parts with string names that would make extending the settings better as that would be agnostic to the amount of players
        foreach( ControllerMap controllerMap in rwPlayer.controllers.maps.GetAllMaps() )
        {
            // mapID is compared as a category id: the first keyboard map whose categoryId equals
            // it is returned, otherwise null.
            if( controllerMap.controllerType == ControllerType.Keyboard
                && controllerMap.categoryId == mapID )
            {
                return controllerMap;
            }
        }

        return null;
    }

    public void LoadModifiedMatchSettings( Action<MatchSettings> OnMatchSettingsLoaded )
    {
        // In demo mode this returns at once and the callback is never called. Otherwise the
        // caller's callback is first in the delegate, so it runs before MatchSettings is replaced
        // and sees only the raw result, which may be null.
        if( demoMode )
        {
            return;
        }

        OnMatchSettingsLoaded += OnMatchSettingsLoaded_LoadCurrentMatchSettings;
        Singleton<DataManager>.Instance.LoadMatchSettingsFromDisk( OnMatchSettingsLoaded );
    }

    private void OnMatchSettingsLoaded_LoadCurrentMatchSettings( MatchSettings loadedMatchSettings )
    {
        // -- If the matchSettings file was empty or damaged then create a new one with default settings
        if( loadedMatchSettings == null )
        {
            loadedMatchSettings = new MatchSettings();
        }

        // Both fields now reference one object, so edits made through MatchSettings are what
        // SaveModifiedMatchSettings writes.
        MatchSettings = customMatchSettings = loadedMatchSettings;

        // versionNumber must parse as a System.Version. For example, "1.3.2" is below "1.4.0", so
        // DrillDisc is added; "1.4.0" or later leaves the powerups as saved, including a DrillDisc
        // the player turned off.
        var previousVersion = new Version( MatchSettings.versionNumber );
        var versionWithDrillDisc = new Version( "1.4.0" );

        // -- Settings saved before the Drill Disc existed get it enabled
        if( previousVersion < versionWithDrillDisc )
        {
            if( !EnumExt.HasPowerup( MatchSettings.availablePowerups, PowerupType.DrillDisc ) )
            {
                MatchSettings.availablePowerups |= PowerupType.DrillDisc;
            }
        }
    }

    public void SaveModifiedMatchSettings( Action<bool> OnMatchSettingsSaved )
    {
        // Saves customMatchSettings, not MatchSettings; the field comments explain when the two
        // differ.
        Singleton<DataManager>.Instance.SaveMatchSettingsToDisk( customMatchSettings, OnMatchSettingsSaved );
    }

    public void RestoreDefaultMatchSettings( Action<bool> OnMatchSettingsSaved )
    {
        // A new default object takes whatever CopyLevelSetup carries over from the current
        // settings, then becomes both MatchSettings and customMatchSettings and is saved; the
        // callback reports the save.
        customMatchSettings = new MatchSettings();
        customMatchSettings.CopyLevelSetup( MatchSettings );

        MatchSettings = customMatchSettings;
        SaveModifiedMatchSettings( OnMatchSettingsSaved );
    }

    public void RestoreDefaultMaps( Action<bool> OnMapsSaved )
    {
        // Resets only the current mode: its preset becomes AllMaps and its disabled list becomes a
        // new empty list. KingOfTheHill and unknown modes reset the deathmatch pair. The whole
        // customMatchSettings object is saved afterwards.
        switch( matchType )
        {
            case MatchType.GoldenDisc:
                MatchSettings.mapsPresetGoldenDisc = MapsPreset.AllMaps;
                MatchSettings.disabledGoldenDiscLevels = new List<int>();
                break;
            case MatchType.HideAndSeek:
                MatchSettings.mapsPresetHideAndSeek = MapsPreset.AllMaps;
                MatchSettings.disabledHideAndSeekLevels = new List<int>();
                break;
            case MatchType.DeathMatch:
                MatchSettings.mapsPresetDeathmatch = MapsPreset.AllMaps;
                MatchSettings.disabledDeathmatchLevels = new List<int>();
                break;
            default:
                MatchSettings.mapsPresetDeathmatch = MapsPreset.AllMaps;
                MatchSettings.disabledDeathmatchLevels = new List<int>();
                break;

        }

        SaveModifiedMatchSettings( OnMapsSaved );
    }

    public void ToggleStealOpponentDiscs( bool toggle )
    {
        // Both rules always change together; through this method one cannot be set without the
        // other.
        if( toggle )
        {
            MatchSettings.canStealOpponentDiscs = true;
            MatchSettings.dashDisarmsOpponents = true;
        }
        else
        {
            MatchSettings.canStealOpponentDiscs = false;
            MatchSettings.dashDisarmsOpponents = false;
        }
    }

    public void ToggleFriendlyFire( bool toggle )
    {
        if( toggle )
        {
            MatchSettings.friendlyFire = true;
        }
        else
        {
            MatchSettings.friendlyFire = false;
        }
    }

    public void PrepareMatchLength()
    {
        // Picks matchScoreGoal from length, mode, team flag, victory condition, head count and
        // lives. It should run once matchType, teamMatch, numPlayers, numBots and MatchSettings
        // are final, because the goal is not recomputed when they change.
        MatchLength length = MatchSettings.matchLength;

        // -- convention mode always uses short matches
        if( GameOptions.conventionMode )
        {
            length = MatchLength.Short;
        }

        switch( length )
        {
            case MatchLength.Short:
                {
                    if( matchType == MatchType.GoldenDisc )
                    {
                        matchScoreGoal = 5;
                    }
                    else if( matchType == MatchType.HideAndSeek )
                    {
                        // Hide and seek scales with opponents: 3 per other participant plus 1,
                        // e.g. 3 players and 1 bot give 3*(4-1)+1 = 10. Medium and Long use 4 and
                        // 5, which give 13 and 16 here.
                        matchScoreGoal = 3 * ( numPlayers + numBots - 1 ) + 1  ;
                    }
                    else
                    {
                        // Survival applies only outside team play, and KingOfTheHill reaches this
                        // branch using the deathmatch condition. More than two lives halves the
                        // goal: playersHaveLives 2 keeps 10, while 3 gives 5.
                        if( GetVictoryCondition == VictoryCondition.Survival && ( !teamMatch ) )
                        {
                            matchScoreGoal = 10; // min 3 players (3v3)

                            if( MatchSettings.playersHaveLives > 2 )
                            {
                                matchScoreGoal = 5; // 3 players with 3 lives (3x3v3)
                            }
                        }
                        else
                        {
                            // Head count is players plus bots. PlayersHaveLives is false in team
                            // matches and in every mode other than DeathMatch, so the lives
                            // increases apply only to non-team DeathMatch.
                            if( numPlayers + numBots < 3 ) // 2 players (2v2)              
                            {
                                matchScoreGoal = 10;

                                if( PlayersHaveLives ) // 2 players with 3 lives (2x3v2)
                                {
                                    matchScoreGoal = 16;
                                }
                            }
                            else // 3+ players
                            {
                                if( teamMatch ) // 4 players (2v2v2v2)
                                {
                                    matchScoreGoal = 12;
                                }
                                else // 3 players (3v3v3)
                                {
                                    matchScoreGoal = 15;

                                    if( PlayersHaveLives ) // 3 players with 3 lives (3x3v3v3)
                                    {
                                        matchScoreGoal = 20;
                                    }
                                }
                            }
                        }
                    }
                }
                break;

            case MatchLength.Medium:
                {
                    // Medium has the same branches as Short with larger goals: 7 for GoldenDisc,
                    // then 14 or 7, 14 or 20, 14, and 16 or 26.
                    if( matchType == MatchType.GoldenDisc )
                    {
                        matchScoreGoal = 7;
                    }
                    else if( matchType == MatchType.HideAndSeek )
                    {
                        matchScoreGoal = 4 * ( numPlayers + numBots - 1 ) + 1;
                    }
                    else
                    { 
                        if( GetVictoryCondition == VictoryCondition.Survival && ( !teamMatch ) )
                        {
                            matchScoreGoal = 14; // min 3 players (3v3)

                            if( MatchSettings.playersHaveLives > 2 )
                            {
                                matchScoreGoal = 7; // 3 players with 3 lives (3x3v3)
                            }
                        }
                        else
                        {
                            if( numPlayers + numBots < 3 ) // 2 players (2v2)
                            {
                                matchScoreGoal = 14;

                                if( PlayersHaveLives ) // 2 players with 3 lives (2x3v2)
                                {
                                    matchScoreGoal = 20;
                                }
                            }
                            else // 3+ players
                            {
                                if( teamMatch ) // 4 players (2v2v2v2)
                                {
                                    matchScoreGoal = 14;
                                }
                                else // 3 players (3v3v3)
                                {
                                    matchScoreGoal = 16;

                                    if( PlayersHaveLives ) // 3 players with 3 lives (3x3v3v3)
                                    {
                                        matchScoreGoal = 26;
                                    }
                                }
                            }
                        }
                    }
                }
                break;

            case MatchLength.Long:
                {
                    // Long has the same branches as Short too: 10 for GoldenDisc, then 16 or 10,
                    // 16 or 24, 20, and 24 or 30.
                    if( matchType == MatchType.GoldenDisc )
                    {
                        matchScoreGoal = 10;
                    }
                    else if( matchType == MatchType.HideAndSeek )
                    {
                        matchScoreGoal = 5 * ( numPlayers + numBots - 1 ) + 1;
                    }
                    else
                    { 
                        if( GetVictoryCondition == VictoryCondition.Survival && ( !teamMatch ) )
                        {
                            matchScoreGoal = 16; // min 3 players (3v3)

                            if( MatchSettings.playersHaveLives > 2 )
                            {
                                matchScoreGoal = 10; // 3 players with 3 lives (3x3v3)
                            }
                        }
                        else
                        {
                            if( numPlayers + numBots < 3 ) // 2 players (2v2)
                            {
                                matchScoreGoal = 16;

                                if( PlayersHaveLives ) // 2 players with 3 lives (2x3v2)
                                {
                                    matchScoreGoal = 24;
                                }
                            }
                            else // 3+ players
                            {

                                if( teamMatch ) // 4 players (2v2v2v2)
                                {
                                    matchScoreGoal = 20;
                                }
                                else // 3 players (3v3v3)
                                {
                                    matchScoreGoal = 24;

                                    if( PlayersHaveLives ) // 3 players with 3 lives (3x3v3v3)
                                    {
                                        matchScoreGoal = 30;
                                    }
                                }
                            }                            
                        }
                    }
                }
                break;
        }
    }

    public void SelectMatchType( int index )
    {
        // Menu index to mode: 0 is solo deathmatch, 1 is team deathmatch, and 2 is GoldenDisc or,
        // in debugMode, HideAndSeek. Any other index leaves both fields unchanged.
        switch( index )
        {
            // -- DeathMatch
            case 0:
                matchType = MatchType.DeathMatch;
                teamMatch = false;
                break;

            // -- TeamUp
            case 1:
                matchType = MatchType.DeathMatch;
                teamMatch = true;
                break;

            // -- Golden Boomerang or DebugMode hideAndSeek
            case 2:
                if( debugMode )
                {
                    matchType = MatchType.HideAndSeek;
                    teamMatch = false;
                }
                else
                {
                    matchType = MatchType.GoldenDisc;
                    teamMatch = false;
                }
                break;
        }
    }

    public void SelectVictoryCondition( int index )
    {
        // Index 1 selects Survival; 0 and any other index give Kills. The target field follows the
        // same precedence as GetVictoryCondition, so the value written is the one read back: the
        // team field first, then GoldenDisc, then the deathmatch field for all other modes.
        VictoryCondition condition = VictoryCondition.Kills;
        switch( index )
        {
            case 0: // Kills
                condition = VictoryCondition.Kills;
                break;

            case 1: // Survival
                condition = VictoryCondition.Survival;
                break;
        }

        if( teamMatch )
        {
            MatchSettings.victoryConditionTeamUp = condition;
        }
        else if( matchType == MatchType.GoldenDisc )
        {
            MatchSettings.victoryConditionGoldenBoomerang = condition;
        }
        else
        {
            MatchSettings.victoryConditionDeathMatch = condition;
        }
    }

    public void SelectBotDifficulty( int index )
    {
        // The index equals the enum value; an index outside the range leaves the difficulty
        // unchanged.
        switch( index )
        {
            case 0:
                botDifficulty = BotDifficulty.easy;
                break;
            case 1:
                botDifficulty = BotDifficulty.medium;
                break;
            case 2:
                botDifficulty = BotDifficulty.hard;
                break;
            case 3:
                botDifficulty = BotDifficulty.impossible;
                break;
        }
    }

    public void SelectNumberOfBots( int val )
    {
        // Stored without bounds; PrepareMatchLength adds it to numPlayers.
        numBots = val;
    }

    public static float goalTimeMin = 1.0f;
    public void SetupGoldenDisc()
    {
        // The Survival start time shrinks with GameManager's player count: 14 for two players or
        // any count outside 3 to 6, then 12, 11, 10 and 9 for 3 to 6. Kills always gets 5, and any
        // other condition leaves goalTimeStart as it was. The count comes from GameManager, not
        // from numPlayers plus numBots.
        if( GetVictoryCondition == VictoryCondition.Survival )
        {
            goalTimeStart = 14f;
            if( GameManager.Instance.players.Count == 3 )
            {
                goalTimeStart = 12f;
            }
            else if( GameManager.Instance.players.Count == 4 )
            {
                goalTimeStart = 11f;
            }
            else if( GameManager.Instance.players.Count == 5 )
            {
                goalTimeStart = 10.0f;
            }
            else if( GameManager.Instance.players.Count == 6 )
            {
                goalTimeStart = 9.0f;
            }
        }
        else if( GetVictoryCondition == VictoryCondition.Kills )
        {
            goalTimeStart = 5f;
        }
    }

    public List<int> GetDisabledLevelsForCurrentMatchType()
    {
        // Returns the live list from MatchSettings, not a copy, so callers edit the settings
        // directly; KingOfTheHill uses the deathmatch list.
        switch( matchType )
        {
            case MatchType.GoldenDisc:
                return MatchSettings.disabledGoldenDiscLevels;

            case MatchType.HideAndSeek:
                return MatchSettings.disabledHideAndSeekLevels;

            case MatchType.DeathMatch: // fall through to deathmatch as default
            default:
                return MatchSettings.disabledDeathmatchLevels;
        }
    }

    public void SetupKingOfTheHill()
    {
        // Fixed timings that do not depend on the players or the match length.
        goalTimeStart = 5f;
        roundDuration = 45f;
    }

    public void LoadSystemLanguage()
    {
        // Uses the name of Unity's SystemLanguage value, such as "French" or "ChineseSimplified",
        // which matches the names in GetLanguageString for those languages; ChangeLanguage only
        // logs a name that I2 lacks.
        var systemLanguage = Application.systemLanguage;
        string systemLanguageString = systemLanguage.ToString();

        if( string.IsNullOrEmpty( systemLanguageString ) )
        {
            Debug.LogError( "System language returned an empty string for some reason!" );
            return;
        }

        Debug.Log( $"Load system language:{systemLanguageString}" );

        ChangeLanguage( systemLanguageString );
    }

    public void ChangeLanguage( string newLanguage )
    {
        // An empty name defers to the system language, which calls back into this method once with
        // a non-empty name; on that path each registered object is updated twice. An unknown name
        // leaves both the current language and GameOptions.language unchanged, but the registered
        // objects are still refreshed.
        if( string.IsNullOrEmpty( newLanguage ) )
        {
            // -- If we don't have a language saved then load system language
            LoadSystemLanguage();
        }
        else
        {
            // -- Using Language Code won't work because the i2 supported languages are slightly different
            if( LocalizationManager.HasLanguage( newLanguage, true, true, true ) )
            {
                // GameOptions.language is copied from LocalizationManager after the switch, so the
                // stored name is the one I2 reports as current.
                LocalizationManager.CurrentLanguage = newLanguage;

                // -- set it on SettingsManager's GameOptions
                GameOptions.language = LocalizationManager.CurrentLanguage;
            }
            else
            {
                Debug.LogWarning( $"Language {newLanguage} not found in i2!" );
            }
        }

        for( int i = 0; i < gameObjectLocalizations.Count; ++i )
        {
            gameObjectLocalizations[i].UpdateLanguage();
        }
    }

    public string GetLanguageString( int value )
    {
        // Index-to-name table for the language menu; 0 and any unlisted index give English. It
        // must stay the inverse of GetCurrentLanguageIndex: 9 gives "SpanishSpain", and that name
        // gives 9.
        string retVal = "English";
        switch( value )
        {
            case 1:
                retVal = "Japanese";
                break;
            case 2:
                retVal = "ChineseSimplified";
                break;
            case 3:
                retVal = "ChineseTraditional";
                break;
            case 4:
                retVal = "Korean";
                break;
            case 5:
                retVal = "German";
                break;
            case 6:
                retVal = "French";
                break;
            case 7:
                retVal = "Italian";
                break;
            case 8:
                retVal = "Spanish";
                break;
            case 9:
                retVal = "SpanishSpain";
                break;
            case 10:
                retVal = "Portuguese";
                break;
            case 11:
                retVal = "PortuguesePT";
                break;
            case 12:
                retVal = "Turkish";
                break;
            case 13:
                retVal = "Polish";
                break;
            case 14:
                retVal = "Dutch";
                break;
            case 15:
                retVal = "Russian";
                break;
            case 16:
                retVal = "Ukrainian";
                break;
            case 17:
                retVal = "Greek";
                break;
            case 18:
                retVal = "Catalan";
                break;
        }
        return retVal;
    }

    public int GetCurrentLanguageIndex()
    {
        // Maps I2's current language name back to the menu index; a name outside the table logs a
        // warning and returns 0, the English slot.
        string language = LocalizationManager.CurrentLanguage;
        switch( language )
        {
            case "English":
                return 0;
            case "Japanese":
                return 1;
            case "ChineseSimplified":
                return 2;
            case "ChineseTraditional":
                return 3;
            case "Korean":
                return 4;
            case "German":
                return 5;
            case "French":
                return 6;
            case "Italian":
                return 7;
            case "Spanish":
                return 8;
            case "SpanishSpain":
                return 9;
            case "Portuguese":
                return 10;
            case "PortuguesePT":
                return 11;
            case "Turkish":
                return 12;
            case "Polish":
                return 13;
            case "Dutch":
                return 14;
            case "Russian":
                return 15;
            case "Ukrainian":
                return 16;
            case "Greek":
                return 17;
            case "Catalan":
                return 18;
        }
        // don't have a match
        Debug.LogWarning( "Current language not found!" );
        return 0;
    }

    public void ApplyLocalizationOption()
    {
        // Reads the backing field directly, so a null GameOptions throws here without the getter's
        // log; an empty stored language falls back to the system language.
        ChangeLanguage( _gameOptions.language );
    }

    public void RegisterGameObjectLocalization( GameObjectLocalization goLoc )
    {
        // No duplicate check: an object registered twice is updated twice by ChangeLanguage. This
        // class only adds to the list.
        gameObjectLocalizations.Add( goLoc );
    }

    private List<GameObjectLocalization> gameObjectLocalizations = new List<GameObjectLocalization>();

    [SerializeField]
    public UnlockedItems UnlockedItems = new UnlockedItems();

    public void LoadUnlockedItems( Action<UnlockedItems> OnUnlockedItemsLoadedCallback )
    {
        // The wrapper stores the result first and then forwards it to the optional callback; a
        // null result is forwarded as null even though the held UnlockedItems is kept.
        Action<UnlockedItems> loadUnlockedItemsCallbacks = ( UnlockedItems unlockedItems ) =>
        {
            OnUnlockedItemsLoaded( unlockedItems );

            if( OnUnlockedItemsLoadedCallback != null )
            {
                OnUnlockedItemsLoadedCallback( unlockedItems );
            }
        };

        Singleton<DataManager>.Instance.LoadUnlockedItemsFromDisk( loadUnlockedItemsCallbacks );
    }

    private void OnUnlockedItemsLoaded( UnlockedItems loadedUnlockedItems )
    {
        // -- Rare case where this particular data is missing on disk (could occur between load/save changes of a title) - keep the current data or create a default object
        if( loadedUnlockedItems == null )
        {
            // A null load keeps the current object and creates a default one only when none is
            // held.
            if( UnlockedItems == null )
            {
                Debug.Log( "WARNING - all the unlocked data was null, creating default UnlockedItems object - this should not occur " );
                UnlockedItems = new UnlockedItems();
            }
            return;
        }

        UnlockedItems = loadedUnlockedItems;
    }

    public void SaveUnlockedItems( Action<bool> OnUnlockedItemsSaved )
    {
        // Writes the held object as it is; a default created after a null load is saved like any
        // other.
        Singleton<DataManager>.Instance.SaveUnlockedItemsToDisk( UnlockedItems, OnUnlockedItemsSaved );
    }
}
