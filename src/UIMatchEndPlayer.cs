/*
 * Runs one player's panel on the match-end screen. The five-argument SetupUIPlayer clears last
 * match's rank, crown and awards, sets model, team and hat, and hides the character.
 * SetActive(true) shows the panel at zero alpha and caches its CanvasGroup, and AddAward queues
 * awards. The ShowAwards coroutine then fades the panel in, marks the winner or rank and reveals
 * the award tiles; it needs SetActive to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DG.Tweening;

public class UIMatchEndPlayer : UIPlayer {
    /// <summary>
    /// ShowAwards puts award i into tile i, so the number of awards must stay within the number of
    /// tiles.
    /// </summary>
    public GameObject[] awardTiles = new GameObject[3];
    public List<MatchAward> awardsReceived = new List<MatchAward>();

    private UIMenuMatchEnd uiMenuMatchEnd;
    private Image background;
    private CanvasGroup canvasGroup;
    private RectTransform rt;

    public GameObject rank;
    public GameObject crown;
    private TextMeshProUGUI rankText;

    private Color lightColor;
    private Color borderColor;

    public override void Reset() {
        base.Reset();
    }

    public override void SetupUIPlayer(int playerID) {
        base.SetupUIPlayer(playerID);

        // The menu is kept so that layout updates can be pushed to every player panel in it.
        uiMenuMatchEnd = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.MatchEnd) as UIMenuMatchEnd;

        background = GetComponent<Image>();
        rt = GetComponent<RectTransform>();

        if (rank != null) {
            rankText = rank.GetComponentInChildren<TextMeshProUGUI>();
            rank.SetActive(false);
        }

        if (crown != null) {
            crown.SetActive(false);
        }

        // Awards from an earlier match are cleared here, so AddAward calls belong after setup.
        awardsReceived.Clear();
        for (int i = 0; i < awardTiles.Length; i++) {
            awardTiles[i].SetActive(false);
        }

        ScheduleLayoutUpdate();
    }

    public void SetActive(bool active) {
        // Both branches end at alpha 0, and DOComplete first ends any running fade so that it
        // cannot overwrite that value.
        canvasGroup = GetComponent<CanvasGroup>();
        if (active) {
            gameObject.SetActive(true);
            if (canvasGroup != null) {
                canvasGroup.DOComplete();
                canvasGroup.alpha = 0f;
            }
        }
        else {
            if (canvasGroup != null) {
                canvasGroup.DOComplete();
                canvasGroup.alpha = 0f;
            }
            gameObject.SetActive(false);
        }
    }

    public void SetupUIPlayer(int playerID, Character setCharacter, int team, PlayerType playerType, HatType equippedHat) {
        // Model and team are set before UpdateAppearance, which reads both; the character stays
        // hidden until ShowAwards activates it.
        SetupUIPlayer(playerID);
        SetCharacterModel(setCharacter);
        SetTeam(team);
        SetIsWinner(false);

        this.playerType = playerType;                

        UpdateAppearance();

        if (character != null) {
            character.RemoveCurrentHat();

            character.equippedHat = equippedHat;
            character.SetHat();
            character.gameObject.SetActive(false);
        }
    }

    public override void SetTeam(int team) {
        base.SetTeam(team);
        if (team == 1) {
            circle.color = Singleton<ColorManager>.Instance.GetTeamBackgroundColor(team);
        }
        else if (team == 2) {
            circle.color = Singleton<ColorManager>.Instance.GetTeamBackgroundColor(team);
        }
    }

    /// <summary>
    /// Winners pop down from 1.1 scale and show borderColor behind them; the Hero trigger is reset
    /// before it is set, so only this call's trigger is pending.
    /// </summary>
    public void SetIsWinner(bool isWinner) {
        if (isWinner) {
            rt.DOComplete();
            rt.localScale = Vector3.one;
            rt.DOScale(1.1f, 0.16f).From();

            background.color = borderColor;
            background.enabled = true;

            if (character != null) {
                character.SetFacialExpression(FacialExpression.happy, 600f);

                character.anim.ResetTrigger("Hero");
                character.anim.SetTrigger("Hero");
            }
        }
        else {            
            background.enabled = false;

            if (character != null) {
                character.SetFacialExpression(FacialExpression.sad, 600f);
            }
        }
    }

    public void AddAward(MatchAward award) {
        awardsReceived.Add(award);
    }

    public IEnumerator ShowAwards() {
        if (rank != null && crown != null) {
            // In team matches the crown goes to members of a winning team; in free-for-all it goes
            // to rank 1. Other free-for-all players show their rank number, and players on losing
            // teams show neither.
            if ((Singleton<SettingsManager>.Instance.teamMatch && Singleton<GameManager>.Instance.matchWinners.Contains(team)) ||
                (!Singleton<SettingsManager>.Instance.teamMatch && Singleton<GameManager>.Instance.matchScores[playerID].Rank == 1)) {
                rank.SetActive(false);
                crown.SetActive(true);
            }
            else if (!Singleton<SettingsManager>.Instance.teamMatch) {
                rank.SetActive(true);
                rankText.text = Singleton<GameManager>.Instance.matchScores[playerID].Rank.ToString();
            }
        }

        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/matchend_show_player");

        rt.DOComplete();
        rt.localScale = Vector3.one;
        // The panel pops in from half scale with overshoot, gets a random 2 to 4 degree tilt punch
        // and a small camera shake, and fades in over 0.15 s.
        rt.DOScale(Vector3.one * 0.5f, 0.2f).From().SetEase(Ease.OutBack);
        rt.DOPunchRotation(new Vector3(0f, 0f, Random.Range(2f, 4f)), 0.35f, 10, 1f);
        Singleton<UIManager>.Instance.CameraShake(new Vector2(0f, 1f), 10f, 0.15f);
        canvasGroup.DOFade(1f, 0.15f);

        character.gameObject.SetActive(true);

        // matchWinners is checked against the player ID in free-for-all and against the team
        // number in team matches.
        bool isWinner = (!Singleton<SettingsManager>.Instance.teamMatch && Singleton<GameManager>.Instance.matchWinners.Contains(playerID)) ||
                       (Singleton<SettingsManager>.Instance.teamMatch && Singleton<GameManager>.Instance.matchWinners.Contains(team));

        if (isWinner) {
            character.SetFacialExpression(FacialExpression.content, 0.4f);
        }
        // Real-time waits keep the reveal running when Time.timeScale is zero; winners wait 0.4 s
        // before the winner state, others 0.2 s.
        yield return new WaitForSecondsRealtime(0.2f);

        if (isWinner) {
            yield return new WaitForSecondsRealtime(0.2f);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/matchend_show_winner");
            SetIsWinner(true);
        }
        else {
            SetIsWinner(false);
        }

        // Each award adds a 0.2 s wait, so two awards take 0.4 s plus the final 0.2 s; only
        // non-bot players unlock achievements from them.
        for (int i = 0; i < awardsReceived.Count; i++) {
            if (i < awardsReceived.Count) {                
                yield return new WaitForSecondsRealtime(0.2f);

                awardTiles[i].SetActive(true);
                awardTiles[i].transform.DOComplete();
                awardTiles[i].transform.localScale = Vector3.one;
                awardTiles[i].transform.DOScale(Vector3.one * 0.5f, 0.2f).From().SetEase(Ease.OutBack);
                awardTiles[i].transform.DOPunchRotation(new Vector3(0f, 0f, Random.Range(2f, 4f)), 0.35f, 10, 1f);

                awardTiles[i].GetComponentInChildren<Image>().color = lightColor;
                awardTiles[i].GetComponentInChildren<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation(awardsReceived[i].Description);
                if (isWinner) {
                    Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/matchend_show_award_winner");
                }
                else {
                    Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/matchend_show_award_loser");
                }

                if (playerType != PlayerType.Bot) {
                    Singleton<AchievementManager>.Instance.UnlockAchievementFromMatchAward(awardsReceived[i]);
                }
            }
        }

        yield return new WaitForSecondsRealtime(0.2f);
    }

    /// <summary>
    /// Derives lightColor for the circle, tiles and rank badge, and borderColor for the winner
    /// background, from the character colour; team 1 and team 2 colours replace it.
    /// </summary>
    void UpdateAppearance() {
        Color baseColor = character.Color;

        if (team == 1) {
            baseColor = character.colorTeamOne;
        }
        else if (team == 2) {
            baseColor = character.colorTeamTwo;
        }

        HSBColor hsbColor = HSBColor.FromColor(baseColor);      

        // Bright colours above 0.85 lose 0.1 saturation, while dim ones are lifted: brightness 0.6
        // with saturation 0.9 becomes 0.95 and 0.8. Colours from 0.75 to 0.85 pass unchanged.
        if (hsbColor.b > 0.85f) {
            hsbColor.s -= 0.1f;
        }
        if (hsbColor.b < 0.75f) {
            hsbColor.b = Mathf.Max(hsbColor.b, 0.95f);
            hsbColor.s = Mathf.Min(hsbColor.s, 0.8f);
        }            

        lightColor = HSBColor.ToColor(hsbColor);

        // The border starts again from the unmodified base colour, made 0.28 darker and 0.1 less
        // saturated.
        hsbColor = HSBColor.FromColor(baseColor);
        hsbColor.b -= 0.28f;
        hsbColor.s -= 0.1f;

        borderColor = HSBColor.ToColor(hsbColor);

        circle.color = lightColor.SetAlpha(0.5f);
        // This needs rankText, which SetupUIPlayer only finds when rank is assigned.
        rankText.transform.parent.GetComponent<Image>().color = lightColor;
    }

    protected override void ScheduleLayoutUpdateForAllPlayers() {
        // Nothing is done until the match-end menu and its player list are available.
        if (uiMenuMatchEnd == null || uiMenuMatchEnd.uiPlayers == null) {
            return;
        }

        for (int i = 0; i < uiMenuMatchEnd.uiPlayers.Length; i++) {
            uiMenuMatchEnd.uiPlayers[i].ScheduleLayoutUpdate();
        }
    }

    protected override void UpdateLayout() {
        if (rank == null || circle == null || crown == null) {
            return;
        }

        RectTransform circleRT = circle.GetComponent<RectTransform>();        
        // Rank and crown share one spot on the circle's edge at 45 degrees, using half the
        // circle's width as the radius.
        rank.GetComponent<RectTransform>().anchoredPosition = VectorExt.GetPointOnCircle(45f, circleRT.rect.size.x / 2f);
        crown.GetComponent<RectTransform>().anchoredPosition = VectorExt.GetPointOnCircle(45f, circleRT.rect.size.x / 2f);

        base.UpdateLayout();        
    }
}
