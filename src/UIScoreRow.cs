/*
 * One row of the round-end scoreboard, for either a player or a team. A Setup method picks the
 * colours and icons, and CreateScorePoints builds the pips. TallyRow is a coroutine that steps
 * rowScore up toward GameManager's score for this row's id, lighting one pip per point; in
 * kill-based deathmatch it then removes pips for suicides and team kills. rowScore.Total counts
 * the lit pips and so indexes uiScorePoints. When a winning row reaches the goal, it shows the
 * crown and calls FadeAllNonWinningRows on the round-end menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIScoreRow : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public UIPlayerIcon playerIcon;
    public Image outline;
    public Image characterIconBackground;
    public Image characterIconSprite;
    public RectTransform characterIconCrown;

    public ParticleSystem addPointPFX;

    /// <summary>
    /// Holds the player id or team index from whichever Setup ran last. It indexes
    /// GameManager.matchScores and is passed as the audio playerID parameter.
    /// </summary>
    private int _rowID;
    public int RowID
    {
        get { return _rowID; }
    }

    public bool HasCrown
    {
        get { return characterIconCrown.gameObject.activeSelf; }
    }

    /// <summary>
    /// The tally replayed on screen. Cleanup resets it, and TallyRow compares it against the real
    /// match score.
    /// </summary>
    [SerializeField] public MatchScore rowScore;
    [SerializeField] List<UIScorePoint> uiScorePoints;

    [SerializeField] Color borderColor;
    [SerializeField] Color darkColor;
    [SerializeField] Color lightColor;

    /// <summary>
    /// Real-time delay before each pip change, so the tally still runs while the game is paused.
    /// </summary>
    float incrementWaitTime = 0.4f;

    public void SetupCharacter(int playerID, PlayerType playerType, Character character)
    {
        // SetColors must run first because it fills borderColor and lightColor, which are used
        // just below.
        this.SetColors(character.Color);

        outline.color = borderColor;
        characterIconBackground.color = lightColor;
        characterIconSprite.enabled = true;
        characterIconSprite.sprite = character.scoresSpriteIdle;
        characterIconBackground.sprite = null;

        playerIcon.SetActive(true);
        playerIcon.SetPlayer(playerID, playerType);
        playerIcon.SetColor(borderColor);

        _rowID = playerID;
    }

    public void SetupTeam(int team, Sprite teamFlag)
    {
        this.SetColors(ColorManager.Instance.teamColors[team]);

        outline.color = borderColor;
        characterIconBackground.color = Color.white;
        characterIconSprite.enabled = false;
        characterIconBackground.sprite = teamFlag;
        characterIconCrown.gameObject.SetActive(false);

        playerIcon.SetActive(false);

        _rowID = team;
    }

    /// <summary>
    /// Derives three shades in HSB. Example with b=0.9, s=0.5: border gets b 0.62, s 0.4; dark gets
    /// b 0.46, s 0.5. The light shade starts over from the base: s drops to 0.3 because b&gt;0.85,
    /// b is raised to 0.95, and s is capped at 0.6.
    /// </summary>
    private void SetColors(Color baseColor)
    {
        var hsb = HSBColor.FromColor(baseColor);
        hsb.b -= 0.28f;
        hsb.s -= 0.1f;

        borderColor = HSBColor.ToColor(hsb);

        hsb.b -= 0.16f;
        hsb.s += 0.1f;

        darkColor = HSBColor.ToColor(hsb);

        // Starts again from the base colour so the light shade is not built on the darkened
        // values.
        hsb = HSBColor.FromColor(baseColor);

        if (hsb.b > 0.85f)
        {
            hsb.s -= 0.2f;
        }
        hsb.b = Mathf.Max(hsb.b, 0.95f);
        hsb.s = Mathf.Min(hsb.s, 0.6f);

        lightColor = HSBColor.ToColor(hsb);
    }

    public void Cleanup()
    {
        // A fresh MatchScore makes the next TallyRow replay from zero.
        rowScore = new MatchScore();

        if (uiScorePoints != null && uiScorePoints.Count > 0)
        {
            for (int i = 0; i < uiScorePoints.Count; i++)
            {
                // Destroy takes effect at the end of the frame; Clear below drops the references
                // right away.
                Destroy(uiScorePoints[i].gameObject);
            }
        }

        uiScorePoints.Clear();

        HideCrown(false);
    }

    public void CreateScorePoints(int numPoints, UIScorePoint scorePointPrefab)
    {
        for (int i = 0; i < numPoints; i++)
        {
            // Pips are parented under the outline and take the current light and dark shades, so a
            // Setup call should come first to tint them.
            var scorePoint = Instantiate<UIScorePoint>(scorePointPrefab, outline.transform);
            uiScorePoints.Add(scorePoint);
            scorePoint.activeColor = lightColor;
            scorePoint.inactiveColor = darkColor;
            scorePoint.SetActive(false, false);
        }
    }

    public void Show()
    {
        canvasGroup.alpha = 1f;
        // Finishes any scale tween still running, such as the one from Fade, before snapping the
        // scale back to 1.
        canvasGroup.transform.DOComplete();
        canvasGroup.transform.localScale = Vector3.one;

        // Puts back point sprites that were swapped for skulls and resets each pip's scale.
        for (int i = 0; i < uiScorePoints.Count; i++)
        {
            uiScorePoints[i].ResetScaleAndIcon();
        }
    }

    public void Hide()
    {
        canvasGroup.alpha = 0f;
    }

    public void Fade()
    {
        canvasGroup.alpha = 0.5f;
        canvasGroup.transform.DOComplete();
        canvasGroup.transform.localScale = Vector3.one;
        canvasGroup.transform.DOScale(0.9f, 0.2f);

        HideCrown();
    }

    public IEnumerator TallyRow()
    {
        var main = addPointPFX.main;
        main.startColor = lightColor;

        // Each AddPoint waits incrementWaitTime first, so three points take about 1.2 s of real
        // time.
        while (rowScore.Points < GameManager.Instance.matchScores[_rowID].Points)
        {
            yield return StartCoroutine(AddPoint());
        }

        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.DeathMatch && SettingsManager.Instance.GetVictoryCondition == VictoryCondition.Kills)
        {
            bool suicidesMatch = rowScore.Suicides >= GameManager.Instance.matchScores[_rowID].Suicides;
            bool teamKillsMatch = rowScore.TeamKills >= GameManager.Instance.matchScores[_rowID].TeamKills;

			// Adds one extra pause before the first removal, but only when there is something to
			// remove.
			if (!suicidesMatch || !teamKillsMatch)
            {
				yield return new WaitForSecondsRealtime(incrementWaitTime);
			}

			// Each removal call increments its counter even when no pip changes, so these loops
			// always reach the match counts.
			while (rowScore.Suicides < GameManager.Instance.matchScores[_rowID].Suicides)
            {
				yield return StartCoroutine(RemoveSuicide());
			}

			while (rowScore.TeamKills < GameManager.Instance.matchScores[_rowID].TeamKills)
			{
				yield return StartCoroutine(RemoveTeamKill());
			}
        }
    }

    IEnumerator AddPoint()
    {
        yield return new WaitForSecondsRealtime(incrementWaitTime);

        // Points only climbs, while Total also drops on removals and tracks the lit pips.
        rowScore.Points++;
        rowScore.Total++;

		if (SettingsManager.Instance.GameOptions.screenShakeEnabled)
		{
			this.transform.DOComplete();
			this.transform.DOPunchRotation(new Vector3(0, 0, UnityEngine.Random.Range(0.5f, 1.5f)), 0.35f, 10, 1f);
		}

		// When Total runs past the existing pips, the first pip is cloned and reset to unlit, and
		// the coroutine waits until the end of the frame before lighting it.
		if (rowScore.Total > uiScorePoints.Count && uiScorePoints.Count > 0)
        {
            var scorePoint = Instantiate<UIScorePoint>(uiScorePoints[0], outline.transform);
            uiScorePoints.Add(scorePoint);
            scorePoint.activeColor = lightColor;
            scorePoint.inactiveColor = darkColor;
            scorePoint.SetActive(false, false);

            yield return new WaitForEndOfFrame();
        }

        // Guards the Total-1 index, so a row with no pips lights nothing.
        if (rowScore.Total <= uiScorePoints.Count)
        {
            uiScorePoints[rowScore.Total - 1].SetActive(true);

            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/add_point", "playerID", _rowID);

            if (addPointPFX != null)
            {
				// Particles play only while the row is visible.
				if (canvasGroup.alpha > 0f)
				{
					addPointPFX.transform.position = uiScorePoints[rowScore.Total - 1].transform.position;
					addPointPFX.Play();
				}
			}

			// The crown needs three things: this row is in matchWinners, Total has reached
			// matchScoreGoal, and there is exactly one winner (or, in HideAndSeek, at least one).
			if ((GameManager.Instance.matchWinners.Count == 1 || (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek && GameManager.Instance.matchWinners.Count >= 1)) 
			    && GameManager.Instance.matchWinners.Contains(_rowID) && rowScore.Total >= SettingsManager.Instance.matchScoreGoal)
            {
				var roundEndMenu = (UIManager.Instance.GetMenu(UIMenuBase.MenuType.RoundEnd) as UIMenuRoundEnd);
				if (roundEndMenu != null)
                {
					roundEndMenu.FadeAllNonWinningRows();
				}

                ShowCrown();

                Singleton<AudioManager>.Instance.WinMatch();
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/winning_point");
			}
		}
    }

    IEnumerator RemoveSuicide()
    {
        // Suicides is counted even when no pip can be removed.
        rowScore.Suicides++;

        // Removes a pip only while Total is above zero and points at an existing pip, so Total
        // never drops below 0 here.
        if (rowScore.Total > 0 && rowScore.Total <= uiScorePoints.Count)
        {
            yield return new WaitForSecondsRealtime(incrementWaitTime);

            rowScore.Total--;

            // Total was just decremented, so it now indexes the last lit pip. For example, Total 3
            // becomes 2, and pip 2 goes unlit and shows the skull.
            uiScorePoints[rowScore.Total].SetActive(false);
            uiScorePoints[rowScore.Total].image.sprite = uiScorePoints[rowScore.Total].skullSprite;

            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/remove_point");
        }
    }

    public void ShowCrown()
    {
        characterIconCrown.gameObject.SetActive(true);
        characterIconCrown.localScale = Vector3.one;
        characterIconCrown.DOScale (Vector3.one * 0.3f, 0.2f).SetEase(Ease.OutSine).From (); 
    }

    public void HideCrown(bool animate = true)
    {
		// Resetting to full scale first means the shrink always plays from 1 down to 0.3 before
		// the crown is deactivated.
		characterIconCrown.localScale = Vector3.one;

        if (animate)
		{
			characterIconCrown.DOScale(Vector3.one * 0.3f, 0.2f).SetEase (Ease.InBack).OnComplete(delegate() {
				characterIconCrown.gameObject.SetActive(false);
			});
		}
		else
		{
			characterIconCrown.gameObject.SetActive(false);
		}
    }

    IEnumerator RemoveTeamKill()
    {
        rowScore.TeamKills++;

        if (rowScore.Total > 0 && rowScore.Total <= uiScorePoints.Count)
        {
            yield return new WaitForSecondsRealtime(incrementWaitTime);

            rowScore.Total--;

            // Unlike RemoveSuicide, this expects an Animator on the pip and a child named Fill
            // with an Image; it plays no sound.
            uiScorePoints[rowScore.Total].GetComponent<Animator>().SetBool("IsFull", false);
            uiScorePoints[rowScore.Total].transform.Find("Fill").GetComponent<Image>().color = new Color(0.92f, 0.92f, 0.92f, 0.50f);
        }
    }
}
