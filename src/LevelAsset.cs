/*
 * Stores per-level metadata as a ScriptableObject asset made from the Level/LevelAsset menu. It
 * holds a localized name, a map sprite, a player-count range, navigation and complexity settings,
 * supported match types, playlist debug flags and a required downloadable content identifier.
 */
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(fileName = "Levels/Level", menuName = "Level/LevelAsset")]
public class LevelAsset : ScriptableObject
{
    public enum Complexity
    {
        Tutorial,
        Simple,
        Advanced
    }

    public LocalizedString levelName;
    public Sprite mapSprite;
    
    [Header("Size")]
    public int minPlayers;
    public int maxPlayers = 8;
    public bool isTrickyToNavigate;
    
    [Header("ID")]
    public string path = string.Empty;
    
    [Header("Complexity")]
    public Complexity complexity = Complexity.Simple;
    
    /// <summary>
    /// What game modes can this variant be played in?
    /// </summary>
    public System.Collections.Generic.List<SettingsManager.MatchType> supportedMatchTypes = new System.Collections.Generic.List<SettingsManager.MatchType>();
    
    [Header("Debug")]
    public bool forceFirstInPlaylist;
    public bool soloInPlaylist;

    public DownloadableContentID requiredDLC;
}
