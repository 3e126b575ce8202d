/*
 * Holds a save's unlock progress as serializable data: hats per character, unlocked characters,
 * match counters, and lists of hats and characters to track or highlight. UnlockedCharacterHats
 * pairs one character with its unlocked hat indices and the last selected hat. The constructor
 * builds the starting state for a new save.
 */
using System.Collections.Generic;

[System.Serializable]
public class UnlockedCharacterHats
{
	public CharacterType characterType;
	public List<int> unlockedHats;
	public HatType lastSelectedHat;


	public UnlockedCharacterHats(CharacterType characterType)
	{
		// Every character starts with hat index 0 unlocked; lastSelectedHat keeps its enum
		// default.
		unlockedHats = new List<int>(1) {0};
		this.characterType = characterType;
	}
}

[System.Serializable]
public class UnlockedItems
{
	public List<UnlockedCharacterHats> unlockedCharacterHats;
	public List<CharacterType> unlockedCharacters;

	/// <summary>
	/// All counters start at 0.
	/// </summary>
	public int matchesPlayedSinceLastCharacterUnlock;

	public int totalMatchesPlayed;
	public int totalProgress;

	public List<int> hatTypesUnlockedSoFar;
	public List<CharacterType> newCharactersToHighlight;


	public UnlockedItems()
	{
		// A hat entry is created for all 16 listed characters, including those not yet unlocked,
		// so each one already has an entry when it is unlocked.
		unlockedCharacterHats = new List<UnlockedCharacterHats>()
		{
			new UnlockedCharacterHats(CharacterType.Avocado),
			new UnlockedCharacterHats(CharacterType.Bacon),
			new UnlockedCharacterHats(CharacterType.Banana),
			new UnlockedCharacterHats(CharacterType.Burger),
			new UnlockedCharacterHats(CharacterType.Bread),
			new UnlockedCharacterHats(CharacterType.Carrot),
			new UnlockedCharacterHats(CharacterType.Coffee),
			new UnlockedCharacterHats(CharacterType.Donut),
			new UnlockedCharacterHats(CharacterType.Eggplant),
			new UnlockedCharacterHats(CharacterType.HotSauce),
			new UnlockedCharacterHats(CharacterType.Milk),
			new UnlockedCharacterHats(CharacterType.PaddlePop),
			new UnlockedCharacterHats(CharacterType.BubbleTea),
			new UnlockedCharacterHats(CharacterType.Pineapple),
			new UnlockedCharacterHats(CharacterType.Sushi),
			new UnlockedCharacterHats(CharacterType.Watermelon),
		};

		// Only 12 characters start unlocked; Burger, HotSauce, BubbleTea and Pineapple have hat
		// entries but are missing from this list.
		unlockedCharacters = new List<CharacterType>()
		{
			CharacterType.Avocado,
			CharacterType.Bacon,
			CharacterType.Banana,
			CharacterType.Bread,
			CharacterType.Carrot,
			CharacterType.Coffee,
			CharacterType.Donut,
			CharacterType.Eggplant,
			CharacterType.Milk,
			CharacterType.PaddlePop,
			CharacterType.Sushi,
			CharacterType.Watermelon,
		};

		// Both lists start empty.
		hatTypesUnlockedSoFar = new List<int>();
		newCharactersToHighlight = new List<CharacterType>();
	}
}
