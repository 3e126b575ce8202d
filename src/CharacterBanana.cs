/*
 * A player character that adds nothing to CharacterPlayer's behaviour.
 */
using UnityEngine;

public class CharacterBanana : CharacterPlayer
{
}
