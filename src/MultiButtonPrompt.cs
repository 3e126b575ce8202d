/*
 * Shows per-player button prompts in the character lobby. SetButtonPrompts scans the lobby's
 * players in order and keeps those still selecting who meet a condition. It skips any player whose
 * first joystick has the same hardware type as one already kept, and stops once every prompt slot
 * is filled. If nobody qualifies, the object is hidden; if it was inactive, it becomes active and
 * can pop in. The base class selects players whose character has more than one unlocked hat.
 */
using DG.Tweening;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiButtonPrompt : MonoBehaviour
{
	public ButtonPrompt[] buttonPrompts;
	/// <summary>
	/// Rebuilt from the lobby scan on each SetButtonPrompts call.
	/// </summary>
	protected List<Rewired.Player> elligiblePlayers = new List<Rewired.Player>(2);

	public virtual void SetButtonPrompts(bool animate)
	{
		UIMenuLobby lobby = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;

		if (lobby != null)
		{
			// Holds the hardware type GUIDs of joysticks that already have a prompt. Two pads of
			// the same model get only one prompt, while players without a valid joystick are never
			// filtered out here.
			HashSet<Guid> hardwareGuids = new HashSet<Guid>();
			elligiblePlayers.Clear();

			for (int i = 0; i < lobby.uiPlayers.Length; i++)
			{
				// Capping the list at the number of slots keeps the prompt indexing below in
				// range.
				if (elligiblePlayers.Count >= buttonPrompts.Length)
					break;

				if (lobby.uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Selecting &&
					lobby.uiPlayers[i].rewiredPlayer != null &&
					lobby.uiPlayers[i].character != null &&
					GameManager.Instance.NumHatsUnlockedForCharacter(lobby.uiPlayers[i].character.characterType) > 1)
				{
					if (GameManager.Instance.DoesPlayerHaveValidJoystick(lobby.uiPlayers[i].rewiredPlayer))
					{
						if (hardwareGuids.Contains(lobby.uiPlayers[i].rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid))
							continue;

						hardwareGuids.Add(lobby.uiPlayers[i].rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid);
					}

					elligiblePlayers.Add(lobby.uiPlayers[i].rewiredPlayer);
				}
			}

			if (elligiblePlayers.Count == 0)
			{
				gameObject.SetActive(false);
				return;
			}

			// The pop animation plays only when the object goes from inactive to active, so
			// repeated refreshes don't restart it.
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);

				if (animate)
				{
					// Finishes any running tween so the scale grows cleanly from 0.85 to 1 over
					// 0.15 s.
					transform.DOComplete(false);
					transform.localScale = Vector3.one * 0.85f;
					transform.DOScale(1f, 0.15f).SetEase(Ease.OutBack);
				}
			}
			
			// A single player with a joystick gets both tab prompts, in the first two slots, so
			// this branch needs at least two slots.
			if (elligiblePlayers.Count == 1 && GameManager.Instance.DoesPlayerHaveValidJoystick(elligiblePlayers[0]))
			{
				buttonPrompts[0].gameObject.SetActive(true);
				buttonPrompts[0].Init(elligiblePlayers[0], "UITabLeft");
				buttonPrompts[1].gameObject.SetActive(true);
				buttonPrompts[1].Init(elligiblePlayers[0], "UITabRight");
			}
			else
            {
				// For example, with 3 slots and 2 players, slots 0 and 1 show UITabRight for those
				// players and slot 2 is hidden.
				for (int i = 0; i < buttonPrompts.Length; i++)
				{
					if (i < elligiblePlayers.Count)
					{
						buttonPrompts[i].gameObject.SetActive(true);
						buttonPrompts[i].Init(elligiblePlayers[i], "UITabRight");
					}
					else
					{
						buttonPrompts[i].gameObject.SetActive(false);
					}
				}
			}
		}
	}
}

/// <summary>
/// Uses the same scan and joystick filtering, but keeps players whose current grid cell has an
/// unlocked alt character. It binds each kept player to the UIRestore action and drives the
/// highlight.
/// </summary>
public class MultiButtonPromptAltCharacter : MultiButtonPrompt
{ 
	List<UILobbyPlayer> eligibleLobbyPlayers = new List<UILobbyPlayer>();
	public Image highlight;

	public override void SetButtonPrompts(bool animate = false)
	{
		UIMenuLobby lobby = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;

		if (lobby != null)
		{
			HashSet<Guid> hardwareGuids = new HashSet<Guid>();
			eligibleLobbyPlayers.Clear();

			for (int i = 0; i < lobby.uiPlayers.Length; i++)
			{
				if (eligibleLobbyPlayers.Count >= buttonPrompts.Length)
					break;

				if (lobby.uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Selecting &&
					lobby.uiPlayers[i].rewiredPlayer != null &&
					lobby.uiPlayers[i].currentGridCell != null &&
					lobby.uiPlayers[i].currentGridCell.altCharacter != null && 
					GameManager.Instance.IsCharacterUnlocked(lobby.uiPlayers[i].currentGridCell.altCharacter.characterType))
				{
					if (GameManager.Instance.DoesPlayerHaveValidJoystick(lobby.uiPlayers[i].rewiredPlayer))
					{
						if (hardwareGuids.Contains(lobby.uiPlayers[i].rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid))
							continue;

						hardwareGuids.Add(lobby.uiPlayers[i].rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid);
					}

					eligibleLobbyPlayers.Add(lobby.uiPlayers[i]);
				}
			}

			if (eligibleLobbyPlayers.Count == 0)
			{
				gameObject.SetActive(false);
				return;
			}

			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);

				if (animate)
				{
					transform.DOComplete(false);
					transform.localScale = Vector3.one * 0.85f;
					transform.DOScale(1f, 0.15f).SetEase(Ease.OutBack);
				}
			}

			UICharacterGridCell highlightTarget = null;

			for (int i = 0; i < buttonPrompts.Length; i++)
			{
				if (i < eligibleLobbyPlayers.Count)
				{
					buttonPrompts[i].gameObject.SetActive(true);
					buttonPrompts[i].Init(eligibleLobbyPlayers[i].rewiredPlayer, "UIRestore");

					if (Singleton<SettingsManager>.Instance.UnlockedItems.newCharactersToHighlight.Contains(eligibleLobbyPlayers[i].currentGridCell.altCharacter.characterType))
					{
						highlightTarget = eligibleLobbyPlayers[i].currentGridCell;
					}
					else
                    {
						highlight.gameObject.SetActive(false);
					}
				}
				else
				{
					buttonPrompts[i].gameObject.SetActive(false);
				}
			}

			// This final check overrides the per-player hides above: the highlight shows whenever
			// any kept player's alt character is flagged to be highlighted as new.
			if (highlightTarget == null)
            {
				highlight.gameObject.SetActive(false);
			}
			else
            {
				highlight.gameObject.SetActive(true);
			}
		}
	}
}
