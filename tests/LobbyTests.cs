/*
 * Drives the lobby as player 0 would, with taps, held axes and submits, and sets lobby widgets
 * directly with SetValue where navigation is not what is tested. A second BootToLobby boots again
 * over the same data folder, so an assert after it sees only what the game saved.
 */
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// The lobby: seats, characters and hats, the match choices, the rules, modifiers and maps panels
/// and the DLC locks.
/// </summary>
public class LobbyTests : GameTest
{
    [Fact]
    public void APlayerJoinsPicksACharacterAndHatAndStartsATeamMatchWithBots()
    {
        BootToLobby();
        SettingsManager.Instance.MatchSettings.includeTutorial = false;
        SettingsManager.Instance.UnlockedItems.unlockedCharacters.Add(CharacterType.HotSauce);
        Tap("UISubmit");
        var seat = Lobby.uiPlayers.First(s => s.rewiredPlayer == P0);
        Assert.Equal(UILobbyPlayer.ReadyState.Selecting, seat.readyState);
        // Each step holds the axis for three frames and releases it for three, so one nudge moves
        // the highlight once; the loop stops on Coffee or after one step per grid cell.
        for (int i = 0; i < Lobby.characterGrid.Length && seat.character.characterType != CharacterType.Coffee; i++)
        {
            P0.SetAxis("UIHorizontal", 1f);
            EngineHost.RunFrames(3);
            P0.SetAxis("UIHorizontal", 0f);
            EngineHost.RunFrames(3);
        }
        Assert.True(Lobby.altCharacterPrompt.gameObject.activeSelf, "no alternate character prompt on Coffee");
        // Restore on Coffee must swap to its alternate, HotSauce, which was added to the unlocked
        // characters at the start.
        Tap("UIRestore");
        var chosen = seat.character.characterType;
        Assert.Equal(CharacterType.HotSauce, chosen);
        Tap("UISubmit");
        Assert.Equal(UILobbyPlayer.ReadyState.Ready, seat.readyState);

        // Index 1 of the match type is the team match and index 2 of the difficulty is hard, as
        // the asserts below check; three bots and the human make four players, split two and two
        // between teams 1 and 2.
        Lobby.matchType.SetValue(1);
        Lobby.numberOfBots.SetValue(3);
        Lobby.botDifficulty.SetValue(2);
        Assert.True(SettingsManager.Instance.teamMatch);
        Assert.Equal(SettingsManager.BotDifficulty.hard, SettingsManager.Instance.botDifficulty);
        Assert.Equal("TEAM MATCH", Lobby.title.text.text);

        Submit(Lobby.startButton, 60);
        var players = GameManager.Instance.players;
        Assert.Equal(4, players.Count);
        Assert.Equal(1, players.Count(p => p.playerType == PlayerType.Human));
        Assert.Equal(chosen, players.First(p => p.playerType == PlayerType.Human).character.characterType);
        Assert.All(players.Where(p => p.playerType == PlayerType.Bot), p => Assert.NotNull(p.GetComponent<PlayerAI>()));
        Assert.Equal(2, players.Count(p => p.team == 1));
        Assert.Equal(2, players.Count(p => p.team == 2));
        AssertNoErrors();
    }

    [Fact]
    public void FriendlyFireTurnedOnInTheModifiersPanelIsStillOnAfterARestart()
    {
        BootToLobby();
        JoinAndReady();
        Submit(Lobby.rulesButton);
        Submit(Lobby.modifiersButton);
        var modifiers = Lobby.modifiersModule;
        Assert.True(modifiers.gameObject.activeInHierarchy, "the modifiers panel did not open");
        modifiers.friendlyFire.SetValue(1);
        Assert.True(SettingsManager.Instance.MatchSettings.friendlyFire);
        // One cancel for the modifiers panel and one for the rules panel opened before it.
        Tap("UICancel");
        Tap("UICancel");

        BootToLobby();
        Assert.True(SettingsManager.Instance.MatchSettings.friendlyFire);
        AssertNoErrors();
    }

    [Fact]
    public void WithEveryMapOffTheLobbyRefusesToStartAndShowsTheError()
    {
        BootToLobby();
        JoinAndReady();
        Lobby.numberOfBots.SetValue(1);
        Submit(Lobby.rulesButton);
        Submit(Lobby.mapsButton);
        var maps = Lobby.mapsModule;
        Assert.True(maps.mapToggles.Count > 0);
        // Each down press must land on the next toggle in list order before it is switched off, so
        // the selection starts above the first toggle.
        foreach (var toggle in maps.mapToggles)
        {
            P0.SetAxis("UIVertical", -1f);
            EngineHost.RunFrames(3);
            P0.SetAxis("UIVertical", 0f);
            EngineHost.RunFrames(3);
            Assert.Same(toggle.gameObject, EventSystem.current.currentSelectedGameObject);
            Tap("UISubmit");
            Assert.False(toggle.isOn);
        }
        Assert.False(maps.AreMapsValid());
        Tap("UICancel");
        Assert.True(maps.gameObject.activeInHierarchy, "the maps panel closed with every map off");

        // Called directly rather than through the button; with no map on, no player is created and
        // the maps panel shows its error.
        Lobby.UIResponse_StartMatch();
        EngineHost.RunFrames(10);
        Assert.Empty(GameManager.Instance.players);
        Assert.True(maps.errorMessage.gameObject.activeInHierarchy, "the error is not shown");
    }

    [Fact]
    public void ADlcMapIsLockedUntilThePackIsOwned()
    {
        BootToLobby();
        JoinAndReady();
        Submit(Lobby.rulesButton);
        Submit(Lobby.mapsButton);
        var dessert = Lobby.mapsModule.mapToggles.First(t => t.levelAsset.requiredDLC == DownloadableContentID.JustDessertsPack);
        Assert.False(dessert.IsUnlocked);
        Assert.False(dessert.isOn);
        Assert.False(GameManager.Instance.IsDLCUnlocked(DownloadableContentID.JustDessertsPack, false));

        // The app id is looked up by the pack's enum value in dlcAppIds; only that pack becomes
        // owned, as the check on the other pack shows.
        SteamApps.SetDlcOwnedForTest(new AppId_t(GameManager.Instance.dlcAppIds[(int)DownloadableContentID.JustDessertsPack]), true);
        Assert.True(GameManager.Instance.IsDLCUnlocked(DownloadableContentID.JustDessertsPack, false));
        Assert.False(GameManager.Instance.IsDLCUnlocked(DownloadableContentID.StreetFoodPack, false));
    }
}
