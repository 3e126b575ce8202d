/*
 * Persists three settings objects as separate JSON files, with each public load and save method
 * funnelling into the private Load<T> and Save helpers, which build the path through PathOf. A
 * load hands its result to the callback synchronously, before the method returns. A save reports
 * success as a bool to an optional callback. Match settings get their version stamp just before
 * they are written. LoadPlatformData reads SettingsManager's current platform at the moment it is
 * called.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads and writes the save files (options, match settings, unlocked items) as JSON in the
/// platform's save folder. Every load hands its result to a callback; a missing or unreadable
/// file gives null, which SettingsManager turns into defaults.
/// </summary>
public class DataManager : Singleton<DataManager>
{
    /// <summary>
    /// PathOf joins these names to the save folder, so renaming one leaves files saved under the
    /// old name unread.
    /// </summary>
    const string optionsFileName = "options.json";
    const string matchSettingsFileName = "matchsettings.json";
    const string unlockedItemsFileName = "unlockeditems.json";
    /// <summary>
    /// Stamped on saved match settings, so a load knows the file already holds the choices made
    /// for powerups added up to this version.
    /// </summary>
    const string matchSettingsVersion = "1.4.0";

    public PlatformData platformData;

    public void LoadPlatformData()
    {
        // Switch gets its own platform data; every other platform falls back to the PC data.
        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
        {
            platformData = new SwitchPlatformData();
        }
        else
        {
            platformData = new PCPlatformData();
        }
        Debug.Log("Platform data loaded: " + platformData.GetType().Name);
    }

    public void LoadOptionsFromDisk(Action<GameOptions> OnOptionsLoaded)
    {
        // Gets null when the file is missing or cannot be parsed.
        OnOptionsLoaded(Load<GameOptions>(optionsFileName));
    }

    public void SaveOptionsToDisk(GameOptions gameOptions, Action<bool> OnOptionsSaved)
    {
        bool saved = Save(optionsFileName, gameOptions);
        // The save callback may be null; the result is then dropped.
        if (OnOptionsSaved != null)
        {
            OnOptionsSaved(saved);
        }
    }

    /// <summary>
    /// Builds fresh defaults without touching the file on disk.
    /// </summary>
    public GameOptions RestoreDefaultOptions()
    {
        return new GameOptions();
    }

    public void LoadMatchSettingsFromDisk(Action<MatchSettings> OnMatchSettingsLoaded)
    {
        OnMatchSettingsLoaded(Load<MatchSettings>(matchSettingsFileName));
    }

    public void SaveMatchSettingsToDisk(MatchSettings matchSettings, Action<bool> OnMatchSettingsSaved)
    {
        // Written into the object passed in, so the caller's instance keeps the stamp even when
        // the write fails.
        matchSettings.versionNumber = matchSettingsVersion;
        bool saved = Save(matchSettingsFileName, matchSettings);
        if (OnMatchSettingsSaved != null)
        {
            OnMatchSettingsSaved(saved);
        }
    }

    public void LoadUnlockedItemsFromDisk(Action<UnlockedItems> OnUnlockedItemsLoaded)
    {
        OnUnlockedItemsLoaded(Load<UnlockedItems>(unlockedItemsFileName));
    }

    public void SaveUnlockedItemsToDisk(UnlockedItems unlockedItems, Action<bool> OnUnlockedItemsSaved)
    {
        bool saved = Save(unlockedItemsFileName, unlockedItems);
        if (OnUnlockedItemsSaved != null)
        {
            OnUnlockedItemsSaved(saved);
        }
    }

    string PathOf(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    T Load<T>(string fileName) where T : class
    {
        string path = PathOf(fileName);
        // A missing file is the normal first-run case, so it is only logged, not reported as an
        // error.
        if (!File.Exists(path))
        {
            Debug.Log("No saved " + fileName + " yet");
            return null;
        }
        try
        {
            // Read or parse failures throw and end in the catch below as null; fields absent from
            // the JSON keep the defaults of a new instance.
            T data = JsonUtility.FromJson<T>(File.ReadAllText(path));
            Debug.Log("Loaded " + fileName);
            return data;
        }
        catch (Exception e)
        {
            Debug.LogError("Could not read " + path + ": " + e.Message);
            return null;
        }
    }

    bool Save(string fileName, object data)
    {
        string path = PathOf(fileName);
        try
        {
            // Creates the save folder when needed and does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Writes indented JSON and replaces the whole file.
            File.WriteAllText(path, JsonUtility.ToJson(data, true));
            Debug.Log("Saved " + fileName);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Could not write " + path + ": " + e.Message);
            return false;
        }
    }
}
