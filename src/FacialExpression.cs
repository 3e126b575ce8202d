/// <summary>
/// A character's face; the order is the cell on the character's 4x4 face sheet.
/// </summary>
public enum FacialExpression
{
    idle,
    blink,
    content,
    happy,
    aggressive,
    focus,
    retrieving,
    worried,
    panic,
    shocked,
    hurt,
    sad,
    dead,
}
