using System.Collections;
using UnityEngine;

/// <summary>
/// How-to-play panels shown over the game to a player who takes back control from a bot: each
/// panel shows the controls of that player's own device. The menu closes itself after a while,
/// or on the back action.
/// </summary>
public class UIMenuInstructions : UIMenuBase
{
    public InstructionPanel[] instructionPanels;
    public float showDuration = 5f;

    private Coroutine closeRoutine;

    /// <summary>
    /// Shows the panel of this player's seat with the controls of the player's device.
    /// </summary>
    public void ShowInstructionPanels(Player player)
    {
        RewiredController rewiredController = player.GetComponent<RewiredController>();
        InstructionPanel panel = instructionPanels[player.playerID % instructionPanels.Length];
        panel.Show(rewiredController != null ? rewiredController.rewiredPlayer : null);

        if (closeRoutine != null) StopCoroutine(closeRoutine);
        closeRoutine = StartCoroutine(CloseAfterDuration());
    }

    private IEnumerator CloseAfterDuration()
    {
        yield return new WaitForSecondsRealtime(showDuration);
        closeRoutine = null;
        Back();
    }

    /// <summary>
    /// Hides the panels shown. A menu never shown yet is left alone: its panels hide themselves
    /// when they first wake up.
    /// </summary>
    public override void Hide()
    {
        for (int i = 0; i < instructionPanels.Length; i++)
        {
            if (instructionPanels[i].gameObject.activeInHierarchy) instructionPanels[i].Hide();
        }
        base.Hide();
    }

    public override void Back()
    {
        Singleton<UIManager>.Instance.PopMenu();
    }
}
