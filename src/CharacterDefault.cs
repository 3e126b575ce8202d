/*
 * Default character model that colours its materials per character and team, shows bare hands or
 * melee discs, and hides the whole model when burnt, squished or sliced. UpdateColors takes the
 * colour from the game manager's table, matches materials by name, and then updates the headband
 * separately.
 */
using UnityEngine;

public class CharacterDefault : Character
{
    public GameObject leftHand;
    public GameObject rightHand;
    public Renderer[] renderers;
    public override bool IsBurnt
    {
        get
        {
            return base.IsBurnt;
        }
        set
        {
            base.IsBurnt = value;
            if (value)
            {
                // Only setting true changes visibility; setting false does not show the model
                // again.
                this.IsVisible = false;
            }
        }
    }

    public override bool IsSquished
    {
        get
        {
            return base.IsSquished;
        }
        set
        {
            base.IsSquished = value;
            if (value)
            {
                this.IsVisible = false;
            }
        }
    }

    public override void UpdateColors()
    {
        base.UpdateColors();
        // The colour comes from a table indexed first by the actor's character ID, then by team,
        // so the actor must be set.
        Color color = Singleton<GameManager>.Instance.characterColors[this.actor.characterID][this.actor.team];
        foreach (Renderer renderer in this.renderers)
        {
            for (int j = 0; j < renderer.materials.Length; j++)
            {
                // Materials reached through renderer.materials carry the " (Instance)" suffix, so
                // names are compared with it included.
                if (renderer.materials[j].name == "m_disc (Instance)")
                {
                    renderer.materials[j].color = color;
                    // Disc emission is the colour scaled by 0.03 converted to gamma space.
                    renderer.materials[j].SetColor("_EmissionColor", color * Mathf.LinearToGammaSpace(0.03f));
                }
                else if (renderer.materials[j].name == "m_char (Instance)")
                {
                    // The body material is the colour with r, g and b each lowered by 0.2, so a
                    // channel at 0.8 becomes 0.6.
                    renderer.materials[j].color = color - new Color(0.2f, 0.2f, 0.2f);
                }
                else if (renderer.materials[j].name == "Sprites-Default (Instance)" || renderer.materials[j].name == "Fade (Instance)")
                {
                    renderer.materials[j].color = color;
                }
                else if (renderer.materials[j].name == "Shield (Instance)")
                {
                    // The shield keeps the hue but uses a fixed alpha of 0.25.
                    renderer.materials[j].color = new Color(color.r, color.g, color.b, 0.25f);
                }
            }
        }
        // Called with isAI false, so only the controller check can make the headband grey here.
        this.UpdateHeadbandColor(false);
    }

    /// <summary>
    /// Headband colour is light grey for AI or for an actor without a RewiredController, the team
    /// colour in a team match, and near-black otherwise.
    /// </summary>
    private void UpdateHeadbandColor(bool isAI= false)
    {
        foreach (Renderer renderer in this.renderers)
        {
            for (int j = 0; j < renderer.materials.Length; j++)
            {
                if (renderer.materials[j].name == "m_headband (Instance)")
                {
                    if (isAI || !this.actor.GetComponent<RewiredController>())
                    {
                        renderer.materials[j].color = new Color(0.7f, 0.7f, 0.7f);
                    }
                    else if (Singleton<SettingsManager>.Instance.teamMatch)
                    {
                        renderer.materials[j].color = Singleton<ColorManager>.Instance.teamColors[this.actor.team];
                    }
                    else
                    {
                        renderer.materials[j].color = new Color(0.075f, 0.075f, 0.075f);
                    }
                }
            }
        }
    }

    public override void SetMeleeDiscs(int numDiscs)
    {
        // 0 shows both hands, 1 swaps the right hand for a disc, and 2 shows both discs; any other
        // count changes nothing.
        switch (numDiscs)
        {
            case 0:
                this.rightHand.SetActive(true);
                this.leftHand.SetActive(true);
                this.rightDisc.SetActive(false);
                this.leftDisc.SetActive(false);
                break;
            case 1:
                this.rightHand.SetActive(false);
                this.leftHand.SetActive(true);
                this.rightDisc.SetActive(true);
                this.leftDisc.SetActive(false);
                break;
            case 2:
                this.rightHand.SetActive(false);
                this.leftHand.SetActive(false);
                this.rightDisc.SetActive(true);
                this.leftDisc.SetActive(true);
                break;
        }
    }

    public override void Slice(Vector3 sliceVector)
    {
        base.Slice(sliceVector);
        // After the base slice, the whole model is hidden.
        this.IsVisible = false;
    }
}
