/*
 * Represents one player's slot on the match-end screen. AssignCandidate resets the slot, stores
 * the character, player id and team, and derives a light tint from the character color for the
 * glow, the award tiles and the rank badge. AddAward collects awards. The ShowAwards coroutine
 * then reveals them one by one in real time, setting the winner pose before the first award.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MatchEndPlayer : MonoBehaviour
{
	public Character character;
	public int playerID;
	public int team;
	public bool isWinner;
	public GameObject rank;

	private TMPro.TextMeshProUGUI rankText;

	public List<MatchAward> awardsReceived = new List<MatchAward>();
	public GameObject[] awardTiles = new GameObject[3];

	private Color lightColor;

	Animator candidateAnimator;
	GameObject avatar;

    public void Start()
    {
		// AssignCandidate and UpdateAppearance rely on these cached references, so Start must run
		// before them.
		candidateAnimator = GetComponent<Animator>();
		avatar = transform.Find("Avatar").gameObject;

		rankText = rank.GetComponentInChildren<TMPro.TextMeshProUGUI>();
		rank.SetActive(false);
	}

	public void AssignCandidate(Character setCharacter, int setPlayerID, int setTeam)
    {
		awardsReceived.Clear();
		for (int i = 0; i < awardTiles.Length; i++)
        {
			awardTiles[i].SetActive(false);
		}
		rank.SetActive(false);

		character = setCharacter;
		playerID = setPlayerID;
		team = setTeam;

		candidateAnimator.SetBool("IsWinner", false);

		UpdateAppearance();
	}

	public void AddAward(MatchAward award)
    {
		awardsReceived.Add(award);
    }

	public IEnumerator ShowAwards()
    {
		for (int i = 0; i < awardsReceived.Count; i++)
        {
			if (i < awardsReceived.Count)
            {
				yield return new WaitForSecondsRealtime(0.2f);
				
				if (i == 0)
				{
					// Winners are matched by player id in free-for-all matches and by team in team
					// matches.
					if (!SettingsManager.Instance.teamMatch && GameManager.Instance.matchWinners.Contains(playerID) ||
						SettingsManager.Instance.teamMatch && GameManager.Instance.matchWinners.Contains(team))
					{
						candidateAnimator.SetBool("IsWinner", true);
						avatar.GetComponent<Image>().sprite = character.lobbySpriteHappy;
					}
					else
                    {
						candidateAnimator.SetBool("IsWinner", false);
					}
				}
				awardTiles[i].SetActive(true);
				awardTiles[i].GetComponentInChildren<Image>().color = lightColor;
				awardTiles[i].GetComponentInChildren<TMPro.TextMeshProUGUI>().text = awardsReceived[i].Description;
            }



			// This sits inside the award loop, so with no awards the rank badge is never shown.
			if (!SettingsManager.Instance.teamMatch)
            {
				yield return new WaitForSecondsRealtime(0.2f);
				rank.SetActive(true);
				rankText.text = "" + GameManager.Instance.matchScores[playerID].Rank;
            }
		}
	}

	void UpdateAppearance()
    {
		HSBColor hsb = HSBColor.FromColor(character.Color);

		// Very bright colors lose 0.1 saturation; for example, b 0.9 and s 0.8 gives s 0.7.
		if (hsb.b > 0.85f)
		{
			hsb.s -= 0.1f;
		}

		// Dark colors are lifted to brightness 0.925 with saturation capped at 0.9; for example, b
		// 0.5 and s 1 becomes b 0.925 and s 0.9. Brightness from 0.75 to 0.85 is left unchanged.
		if (hsb.b < 0.75f)
		{
			hsb.b = Mathf.Max(hsb.b, 0.925f);
			hsb.s = Mathf.Min(hsb.s, 0.9f);
		}

		lightColor = HSBColor.ToColor(hsb);

		avatar.GetComponent<UnityEngine.UI.Image>().sprite = character.lobbySpriteIdle;
		// The glow uses the tint with its alpha lowered by 0.5.
		transform.Find("Glow").GetComponent<UnityEngine.UI.Image>().color = lightColor - new Color(0, 0, 0, 0.5f);
		rankText.transform.parent.GetComponent<UnityEngine.UI.Image>().color = lightColor;
	}
}
