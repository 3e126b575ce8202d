using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's card in a menu (the lobby seat, the match-end card): who it stands for, its team,
/// and a copy of the player's character model shown in the card's circle. Layout work waits for
/// the end of the frame, so several changes in one frame lay the card out once.
/// </summary>
public class UIPlayer : MonoBehaviour
{
    public int playerID;
    public int team;
    public PlayerType playerType;
    public Character character;
    public Image circle;
    /// <summary>Where the character model is placed; the card itself when unset.</summary>
    public Transform modelRoot;

    private bool layoutScheduled;

    /// <summary>
    /// Empties the card: no character model, no team.
    /// </summary>
    public virtual void Reset()
    {
        SetCharacterModel(null);
        team = 0;
        playerType = PlayerType.Human;
    }

    public virtual void SetupUIPlayer(int playerID)
    {
        this.playerID = playerID;
    }

    /// <summary>
    /// Replaces the card's model with a fresh copy of setCharacter's prefab, wearing the same hat;
    /// null just removes it. The copy has no actor: it only poses in the menu, on real time.
    /// </summary>
    public void SetCharacterModel(Character setCharacter)
    {
        if (character != null)
        {
            Destroy(character.gameObject);
            character = null;
        }

        if (setCharacter != null)
        {
            character = Instantiate(Singleton<GameManager>.Instance.GetCharacterPrefab(setCharacter.characterType), modelRoot != null ? modelRoot : transform);
            character.equippedHat = setCharacter.equippedHat;
            character.InitCharacter(Character.CharacterMode.Menu);
        }

        ScheduleLayoutUpdate();
    }

    public virtual void SetTeam(int team)
    {
        this.team = team;
    }

    public void ScheduleLayoutUpdate()
    {
        layoutScheduled = true;
    }

    /// <summary>
    /// A card appearing or going changes where its neighbours sit, so they are laid out again.
    /// </summary>
    protected virtual void ScheduleLayoutUpdateForAllPlayers()
    {
        ScheduleLayoutUpdate();
    }

    /// <summary>
    /// Places the character model on the card's circle.
    /// </summary>
    protected virtual void UpdateLayout()
    {
        if (character != null && circle != null)
        {
            character.transform.position = circle.transform.position;
        }
    }

    protected virtual void OnEnable()
    {
        ScheduleLayoutUpdateForAllPlayers();
    }

    protected virtual void OnDisable()
    {
        ScheduleLayoutUpdateForAllPlayers();
    }

    private void LateUpdate()
    {
        if (layoutScheduled)
        {
            layoutScheduled = false;
            UpdateLayout();
        }
    }
}
