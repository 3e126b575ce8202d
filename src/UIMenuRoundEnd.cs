using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scoreboard between rounds: one row per player (or per team in team matches) counting up
/// to the match score, with the round's replay or last-kill screenshot beside it. The rows are
/// kept for the whole match, so each round only counts the new points.
/// </summary>
public class UIMenuRoundEnd : UIMenuBase
{
    public UIScoreRow scoreRowPrefab;
    public UIScorePoint scorePointPrefab;
    public Transform rowsRoot;
    /// <summary>Indexed by team (1 and 2).</summary>
    public Sprite[] teamFlags;
    public UIButtonReplay replayButton;
    public float holdDuration = 2f;

    private List<UIScoreRow> rows = new List<UIScoreRow>();
    private Moments.Recorder recorder;

    private void Awake()
    {
        if (replayButton != null) replayButton.onClick.AddListener(UIResponse_SaveReplay);
    }

    /// <summary>
    /// Shows the scoreboard, counts every row up to the scores, holds it, then hides it again.
    /// Run by the match flow after each round.
    /// </summary>
    public IEnumerator ShowRoundEnd()
    {
        bool recordReplays = Singleton<SettingsManager>.Instance.GameOptions.recordReplays;
        recorder = Singleton<Camera3D>.Instance.GetComponent<Moments.Recorder>();
        if (recordReplays && recorder != null) recorder.Pause();

        Singleton<UIManager>.Instance.ShowMenu(this);

        if (rows.Count == 0) CreateRows();
        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].Show();
        }

        ShowReplay(recordReplays && recorder != null);

        List<Coroutine> tallies = new List<Coroutine>();
        for (int i = 0; i < rows.Count; i++)
        {
            tallies.Add(rows[i].StartCoroutine(rows[i].TallyRow()));
        }
        for (int i = 0; i < tallies.Count; i++)
        {
            yield return tallies[i];
        }

        yield return new WaitForSecondsRealtime(holdDuration);

        // A replay being written is waited for, so its button can report the file saved.
        while (replayButton != null && (replayButton.replayStartedProcessing || replayButton.replayStartedSaving))
        {
            yield return null;
        }

        Singleton<UIManager>.Instance.ShowMenu(null);
        if (recordReplays) Singleton<UIManager>.Instance.SetReplayRecording(true);
    }

    /// <summary>
    /// One row per team in team matches, else one per player, each with a pip per point needed.
    /// </summary>
    private void CreateRows()
    {
        List<Player> players = Singleton<GameManager>.Instance.players;
        int goal = Singleton<SettingsManager>.Instance.matchScoreGoal;

        if (Singleton<SettingsManager>.Instance.teamMatch)
        {
            for (int team = 1; team <= 2; team++)
            {
                UIScoreRow row = Instantiate(scoreRowPrefab, rowsRoot);
                row.SetupTeam(team, teamFlags[team]);
                AddRow(row, goal);
            }
        }
        else
        {
            for (int i = 0; i < players.Count; i++)
            {
                UIScoreRow row = Instantiate(scoreRowPrefab, rowsRoot);
                row.SetupCharacter(players[i].playerID, players[i].playerType, players[i].character);
                AddRow(row, goal);
            }
        }
    }

    private void AddRow(UIScoreRow row, int goal)
    {
        row.Cleanup();
        row.CreateScorePoints(goal, scorePointPrefab);
        rows.Add(row);
    }

    /// <summary>
    /// Removes the rows; the next round end builds them afresh (a new match).
    /// </summary>
    public void ClearRows()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            Destroy(rows[i].gameObject);
        }
        rows.Clear();
    }

    /// <summary>
    /// Once the match is won, only the winners' rows stay bright.
    /// </summary>
    public void FadeAllNonWinningRows()
    {
        List<int> winners = Singleton<GameManager>.Instance.matchWinners;
        for (int i = 0; i < rows.Count; i++)
        {
            if (!winners.Contains(rows[i].RowID)) rows[i].Fade();
        }
    }

    /// <summary>
    /// With replays on, the button offers to save the recorded replay; otherwise it shows the
    /// last kill's screenshot and cannot be used.
    /// </summary>
    private void ShowReplay(bool recorded)
    {
        if (replayButton == null) return;

        replayButton.replayStartedProcessing = false;
        if (recorded)
        {
            replayButton.PrepareThumbnailReplay();
            Singleton<UIManager>.Instance.SetSelectedGameObject(replayButton.gameObject);
        }
        else
        {
            replayButton.thumbnailReplay.texture = Singleton<UIManager>.Instance.replayScreenshot;
            replayButton.thumbnailReplay.enabled = replayButton.thumbnailReplay.texture != null;
            replayButton.interactable = false;
        }
    }

    public void UIResponse_SaveReplay()
    {
        if (recorder == null || recorder.FrameCount == 0 || replayButton.replaySaved || replayButton.replayStartedSaving) return;

        replayButton.replayStartedProcessing = true;
        replayButton.SaveReplay();
        recorder.OnPreProcessingDone = replayButton.OnReplayProcessingDone;
        recorder.OnFileSaveProgress = (id, progress) => replayButton.SetProgressBar(progress);
        recorder.OnFileSaved = (id, path) => replayButton.OnReplaySaved();
        recorder.Save();
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
    }
}
