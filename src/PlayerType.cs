/// <summary>
/// Marks a player as a human's or a bot's; Human is 0, so an unset value means Human.
/// </summary>
public enum PlayerType
{
    Human,
    Bot,
}
