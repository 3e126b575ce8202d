using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The small badge naming a seat: "P1" to "P8" for a person, "CPU" for a bot, in the seat's colour.
/// </summary>
public class UIPlayerIcon : MonoBehaviour
{
    public TextMeshProUGUI label;
    public Image background;

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void SetPlayer(int playerID, PlayerType playerType)
    {
        label.text = playerType == PlayerType.Bot ? "CPU" : "P" + (playerID + 1);
    }

    public void SetColor(Color color)
    {
        background.color = color;
    }
}
