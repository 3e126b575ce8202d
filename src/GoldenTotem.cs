/*
 * In golden disc matches only, shows how close a player is to the goal by scaling a fill object
 * inside the totem and tinting it with that player's colour. Start removes the object in other
 * match types, then InitColors builds the GoldenTotemFill and hides it. SetPlayerTime is called
 * repeatedly with the current player; it eases the fill toward the ratio of time to goal and
 * flashes when the player changes. WinRound fills the totem and flashes it, and Update fades each
 * flash's emission toward flashTargetColor.
 */
using UnityEngine;

public class GoldenTotem : MonoBehaviour
{
    public Transform fillTransform;
    public GameObject winPFX;

    public ParticleSystem fillPFX;
    public ParticleSystem.MainModule fillPFXMain;
    public ParticleSystem.EmissionModule fillPFXEmission;

    private GoldenTotemFill totemFill;

    private Color flashTargetColor;
    private Color emptyDefaultColor;
    private float flashTimer;
    /// <summary>
    /// Length in seconds of the emission flash, shared by all totems.
    /// </summary>
    private static float flashDuration = 0.3f;

    private void Start()
    {
        if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc)
        {
            Destroy(gameObject);
            return;
        }

        winPFX.SetActive(false);

        fillPFXMain = fillPFX.main;
        fillPFXEmission = fillPFX.emission;
        fillPFX.gameObject.SetActive(false);

        InitColors();
    }

    // Lerp flash color
    private void Update()
    {
        if (flashTimer > 0)
        {
            flashTimer -= Time.deltaTime;
            // As flashTimer runs down, the ratio falls from 1 to 0, which moves the blend toward
            // flashTargetColor. The current emission is read back each frame, so each step starts
            // from the previous result.
            totemFill.renderer.material.SetColor("_EmissionColor", Color.Lerp(flashTargetColor, totemFill.renderer.material.GetColor("_EmissionColor"), Easing.EaseOut(flashTimer / flashDuration)));
        }
    }

    public void InitColors()
    {
        totemFill = new GoldenTotemFill { transform = fillTransform, renderer = fillTransform.GetComponent<Renderer>(), fillAmount = 0.0f };
        // Brightens the disc colour by 0.25 on each channel.
        Color col = Singleton<GameManager>.Instance.goldenDiscColor + new Color(.25f, .25f, .25f);
        totemFill.renderer.material.color = col;
        totemFill.renderer.material.SetColor("_EmissionColor", col * Mathf.LinearToGammaSpace(0.05f));
        totemFill.fillAmount = 0.0f;

        UpdateFillPositions();

        fillPFX.gameObject.SetActive(false);
    }

    // Set fill on totem
    public void SetPlayerTime(int characterID, float playerTime, float playerGoal)
    {
        // Totem was unfilled and is about to be filled
        if (totemFill.fillAmount == 0 && playerTime > 0)
        {
            totemFill.transform.gameObject.SetActive(true);
        }
        // Totem is now empty after being filled
        else if (playerTime == 0)
        {
            totemFill.transform.gameObject.SetActive(false);
        }

        float fillAmt = totemFill.fillAmount;
        // Each call moves the fill deltaTime * 10 of the remaining gap, e.g. 0.16 at 0.016
        // seconds, so it must be called every frame to track the goal.
        totemFill.fillAmount = Mathf.Lerp(totemFill.fillAmount, Mathf.Clamp01(playerTime / playerGoal), Time.deltaTime  * 10);

        // Change totem color based on player
        Color col = Singleton<GameManager>.Instance.characterColors[characterID][0];
        // lastCharacterID starts at -1, so the first call with any other ID flashes.
        if (characterID != lastCharacterID)
        {
            totemFill.renderer.material.color = col;
            totemFill.renderer.material.SetColor("_EmissionColor", Color.white);
            flashTargetColor = col * Mathf.LinearToGammaSpace(0.05f);
            flashTimer = flashDuration;
        }
        else if (totemFill.fillAmount > fillAmt)
        {
            float playerGoalPerc = Mathf.Clamp01(playerTime / playerGoal);
            // Pulses once per second between (1 - 0.6p) and 1 times the colour, where p is
            // progress; at p = 1 that is 0.4 to 1.
            totemFill.renderer.material.color = col * (1 - playerGoalPerc * 0.3f + playerGoalPerc * 0.3f * Mathf.Cos(Mathf.PI * Time.time * 2));
        }

        lastCharacterID = characterID;
        UpdateFillPositions();
    }

    public void WinRound(int characterID)
    {
        winPFX.SetActive(true);
        ParticleSystem.MainModule main = winPFX.GetComponent<ParticleSystem>().main;
        main.startColor = Singleton<GameManager>.Instance.characterColors[characterID][0];

        main = winPFX.transform.Find("WinDebris").GetComponent<ParticleSystem>().main;
        main.startColor = Singleton<GameManager>.Instance.characterColors[characterID][0];

        // Set slightly above 1, so the fill's scale and offset go past the full-goal values.
        totemFill.fillAmount = 1.012f;
        UpdateFillPositions();
        totemFill.renderer.material.SetColor("_EmissionColor", Color.white);
        flashTimer = flashDuration;
    }

    private int lastCharacterID = -1;
    private void UpdateFillPositions()
    {
        float[] currPos = new float[] { 0f, 0f, 0f, 0f };
        if (totemFill.fillAmount == 0)
            totemFill.transform.gameObject.SetActive(false);
        else
            totemFill.transform.gameObject.SetActive(true);

        // The depth scales with the fill amount, and the position moves back by half that depth
        // along negative z. A mesh centred on its pivot therefore grows from one end.
        totemFill.transform.localScale = new Vector3(1.01f, 1.01f, totemFill.fillAmount * 0.999f);
        totemFill.transform.localPosition = new Vector3(0, 0, -(totemFill.fillAmount * 0.5f + currPos[0]));

        currPos[0] += totemFill.fillAmount;
    }
}
