using UnityEngine;

/// <summary>
/// The shared palette: button colours the menus read, the team colours (index 0 is "no team",
/// 1 and 2 the two teams), the golden disc and powerup colours, and the colouring of discs and of
/// the dust kicked up from the floor.
/// </summary>
public class ColorManager : Singleton<ColorManager>
{
    [Header("Buttons")]
    public Color buttonNormalSelectedColor = new Color(1f, 0.8f, 0.2f);
    public Color buttonSubmitColor = new Color(1f, 1f, 1f);
    public Color buttonDarkBorderedNormalColor = new Color(0.2f, 0.2f, 0.22f);
    public Color buttonDarkSelectedColor = new Color(1f, 0.8f, 0.2f);
    public Color buttonDarkTextColor = new Color(0.9f, 0.9f, 0.9f);
    public Color buttonDarkSelectedTextColor = new Color(0.1f, 0.1f, 0.1f);

    [Header("Teams")]
    public Color[] teamColors = { new Color(0.5f, 0.5f, 0.5f), new Color(0.95f, 0.3f, 0.25f), new Color(0.2f, 0.55f, 0.95f) };

    [Header("Discs and Powerups")]
    public Color goldenDiscColor = new Color(1f, 0.78f, 0.2f);
    public Color powerupColor = new Color(0.55f, 0.95f, 0.4f);
    [Tooltip("Brightness kept by a dropped mini disc.")]
    public float droppedMiniDiscBrightness = 0.6f;
    public float goldenDiscGlow = 0.5f;

    private MaterialPropertyBlock discProperties;

    /// <summary>
    /// A light, half-transparent tint of the team's colour for the card backgrounds.
    /// </summary>
    public Color GetTeamBackgroundColor(int team)
    {
        HSBColor hsbColor = HSBColor.FromColor(teamColors[team]);
        hsbColor.b = Mathf.Max(hsbColor.b, 0.95f);
        hsbColor.s = Mathf.Min(hsbColor.s, 0.6f);
        return hsbColor.ToColor().SetAlpha(0.5f);
    }

    /// <summary>
    /// Tints the disc: a dropped mini disc is dimmed, and only the golden disc glows.
    /// </summary>
    public void SetDiscColor(Renderer discRenderer, Color color, bool isDroppedMiniDisc, bool isGoldenDisc)
    {
        if (discProperties == null)
        {
            discProperties = new MaterialPropertyBlock();
        }
        if (isDroppedMiniDisc)
        {
            HSBColor hsbColor = HSBColor.FromColor(color);
            hsbColor.b *= droppedMiniDiscBrightness;
            color = hsbColor.ToColor();
        }
        discRenderer.GetPropertyBlock(discProperties);
        discProperties.SetColor("_Color", color);
        discProperties.SetColor("_EmissionColor", isGoldenDisc ? goldenDiscColor * goldenDiscGlow : Color.black);
        discRenderer.SetPropertyBlock(discProperties);
    }

    /// <summary>
    /// The colour of the dust under a point: the level's dust colour on solid floor, its moving
    /// platform colour on a moving floor, and its water (or cloud) colour off the floor.
    /// </summary>
    public Color GetDustColorAtPosition(Vector3 position)
    {
        Level level = Singleton<LevelManager>.Instance.level;
        Collider2D floor = Physics2D.OverlapPoint(position, Singleton<LevelManager>.Instance.floorLayers);
        if (floor == null)
        {
            return level.isCloudLevel ? level.cloudColor : level.waterColor;
        }
        return floor.CompareTag("MovingFloor") ? level.movingPlatformColor : level.dustColor;
    }
}
