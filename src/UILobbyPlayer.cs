using System;
using UnityEngine;

/// <summary>
/// A seat in the lobby. A player joins a free seat with their device, picks a character on the
/// lobby's grid (left / right), a hat (tab left / right), the cell's alternate character (restore)
/// and, in team matches, a team (up / down), then readies up (submit). Back steps out again.
/// </summary>
public class UILobbyPlayer : UIPlayer
{
    public enum ReadyState
    {
        Empty,
        Selecting,
        Ready,
    }

    public ReadyState readyState;
    [NonSerialized] public Rewired.Player rewiredPlayer;
    [NonSerialized] public UICharacterGridCell currentGridCell;

    public GameObject joinPrompt;
    public GameObject readyBadge;

    private bool showAltCharacter;

    private static float axisThreshold = 0.5f;

    public override void SetupUIPlayer(int playerID)
    {
        base.SetupUIPlayer(playerID);
        UpdateVisuals();
    }

    /// <summary>
    /// Seats a player on the given cell, in the given team (0 outside team matches).
    /// </summary>
    public void Join(Rewired.Player player, UICharacterGridCell cell, int team)
    {
        rewiredPlayer = player;
        readyState = ReadyState.Selecting;
        SetTeam(team);
        SelectCell(cell, false);
        UpdateVisuals();
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
    }

    public void Leave()
    {
        rewiredPlayer = null;
        currentGridCell = null;
        readyState = ReadyState.Empty;
        Reset();
        UpdateVisuals();
    }

    public void SetReady(bool ready)
    {
        readyState = ready ? ReadyState.Ready : ReadyState.Selecting;
        UpdateVisuals();

        if (character != null) character.SetFacialExpression(ready ? FacialExpression.happy : FacialExpression.idle, ready ? 600f : 0f);
        Singleton<AudioManager>.Instance.PlayOneShot(ready ? "event:/ui/on" : "event:/ui/off");
    }

    public override void SetTeam(int team)
    {
        base.SetTeam(team);
        if (circle != null && team != 0) circle.color = Singleton<ColorManager>.Instance.GetTeamBackgroundColor(team);
    }

    /// <summary>
    /// Shows the cell's character (or its alternate) wearing the hat last chosen for it.
    /// </summary>
    public void SelectCell(UICharacterGridCell cell, bool alt)
    {
        currentGridCell = cell;
        showAltCharacter = alt;
        Character chosen = alt ? cell.altCharacter : cell.character;

        SetCharacterModel(chosen);
        UnlockedCharacterHats hats = GetHats();
        SetHat(hats != null && hats.unlockedHats.Contains((int)hats.lastSelectedHat) ? hats.lastSelectedHat : HatType.None);

        // A new character counts as seen once someone picks it.
        Singleton<SettingsManager>.Instance.UnlockedItems.newCharactersToHighlight.Remove(chosen.characterType);
    }

    private UnlockedCharacterHats GetHats()
    {
        return Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Find(h => h.characterType == character.characterType);
    }

    private void SetHat(HatType hat)
    {
        character.RemoveCurrentHat();
        character.equippedHat = hat;
        character.SetHat();
    }

    /// <summary>
    /// Steps through the hats unlocked for the character, remembering the choice.
    /// </summary>
    public void CycleHat(int step)
    {
        UnlockedCharacterHats hats = GetHats();
        if (hats == null || hats.unlockedHats.Count < 2) return;

        int index = hats.unlockedHats.IndexOf((int)character.equippedHat);
        index = (index + step + hats.unlockedHats.Count) % hats.unlockedHats.Count;
        hats.lastSelectedHat = (HatType)hats.unlockedHats[index];
        SetHat(hats.lastSelectedHat);
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/slider");
    }

    /// <summary>
    /// Reads this seat's player for the frame.
    /// </summary>
    public void HandleInput(UIMenuLobby lobby)
    {
        if (readyState == ReadyState.Ready)
        {
            if (rewiredPlayer.GetButtonDown("UICancel"))
            {
                SetReady(false);
                lobby.OnSeatsChanged();
            }
            return;
        }

        if (rewiredPlayer.GetButtonDown("UICancel"))
        {
            Leave();
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");
            lobby.OnSeatsChanged();
            return;
        }

        if (rewiredPlayer.GetButtonDown("UISubmit"))
        {
            SetReady(true);
            lobby.OnSeatsChanged();
            return;
        }

        int move = AxisPushed("UIHorizontal");
        if (move != 0)
        {
            SelectCell(lobby.GetNextUnlockedCell(currentGridCell, move), false);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/slider");
            lobby.OnSeatsChanged();
        }

        int teamMove = AxisPushed("UIVertical");
        if (teamMove != 0 && Singleton<SettingsManager>.Instance.teamMatch)
        {
            SetTeam(teamMove > 0 ? 1 : 2);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/slider");
        }

        if (rewiredPlayer.GetButtonDown("UITabRight")) CycleHat(1);
        if (rewiredPlayer.GetButtonDown("UITabLeft")) CycleHat(-1);

        if (rewiredPlayer.GetButtonDown("UIRestore") && currentGridCell.altCharacter != null
            && Singleton<GameManager>.Instance.IsCharacterUnlocked(currentGridCell.altCharacter.characterType))
        {
            SelectCell(currentGridCell, !showAltCharacter);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
            lobby.OnSeatsChanged();
        }
    }

    /// <summary>
    /// +1 or -1 in the frame the axis is pushed past the threshold, else 0.
    /// </summary>
    private int AxisPushed(string axis)
    {
        float value = rewiredPlayer.GetAxis(axis);
        if (Mathf.Abs(value) <= axisThreshold || Mathf.Abs(rewiredPlayer.GetAxisPrev(axis)) > axisThreshold) return 0;
        return value > 0f ? 1 : -1;
    }

    private void UpdateVisuals()
    {
        if (joinPrompt != null) joinPrompt.SetActive(readyState == ReadyState.Empty);
        if (readyBadge != null) readyBadge.SetActive(readyState == ReadyState.Ready);
    }
}
