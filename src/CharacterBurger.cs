/*
 * Banana character variant with no behaviour of its own.
 */
using UnityEngine;

public class CharacterBurger : CharacterBanana
{
}
