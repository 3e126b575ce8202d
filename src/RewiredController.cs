using UnityEngine;

/// <summary>
/// Marks an object as driven by a human through a Rewired player. PlayerInput adds it in Init;
/// bots have none (Player.DropInAI destroys it), so hints and the headband colour read its
/// presence as "a human plays this".
/// </summary>
public class RewiredController : MonoBehaviour
{
    public Rewired.Player rewiredPlayer;
}
