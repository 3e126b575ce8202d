/// <summary>
/// The pack a level needs; None is the base game.
/// </summary>
public enum DownloadableContentID
{
    None,
    JustDessertsPack,
    StreetFoodPack,
}
