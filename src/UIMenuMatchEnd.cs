using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match-end screen: a card per player with rank or crown and the awards earned, revealed one
/// card after another, then the choice of a rematch or going back to the lobby.
/// </summary>
public class UIMenuMatchEnd : UIMenuBase
{
    public UIMatchEndPlayer[] uiPlayers;
    public Button rematchButton;
    public Button lobbyButton;

    private void Awake()
    {
        rematchButton.onClick.AddListener(UIResponse_Rematch);
        lobbyButton.onClick.AddListener(UIResponse_Lobby);
    }

    /// <summary>
    /// Shows the cards of GameManager's players with their awards, then offers the two buttons.
    /// Run by the match flow once the match is decided.
    /// </summary>
    public IEnumerator ShowMatchEnd()
    {
        UIMenuRoundEnd roundEnd = Singleton<UIManager>.Instance.GetMenu(MenuType.RoundEnd) as UIMenuRoundEnd;
        if (roundEnd != null) roundEnd.ClearRows();

        rematchButton.interactable = false;
        lobbyButton.interactable = false;
        Singleton<UIManager>.Instance.ShowMenu(this);

        List<Player> players = Singleton<GameManager>.Instance.players;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (i < players.Count)
            {
                Player player = players[i];
                uiPlayers[i].SetActive(true);
                // A card reused from the last match end may have hidden its rank for the crown.
                if (uiPlayers[i].rank != null) uiPlayers[i].rank.SetActive(true);
                uiPlayers[i].SetupUIPlayer(player.playerID, player.character, player.team, player.playerType, player.character.equippedHat);
                for (int j = 0; j < player.awards.Count; j++)
                {
                    uiPlayers[i].AddAward(player.awards[j]);
                }
            }
            else
            {
                uiPlayers[i].SetActive(false);
            }
        }

        for (int i = 0; i < players.Count && i < uiPlayers.Length; i++)
        {
            yield return StartCoroutine(uiPlayers[i].ShowAwards());
        }

        rematchButton.interactable = true;
        lobbyButton.interactable = true;
        Singleton<UIManager>.Instance.SetSelectedGameObject(rematchButton.gameObject);
    }

    public void UIResponse_Rematch()
    {
        Singleton<UIManager>.Instance.ShowMenu(null);
        Singleton<GameManager>.Instance.Rematch();
    }

    public void UIResponse_Lobby()
    {
        Singleton<UIManager>.Instance.QuitMatch();
    }
}
