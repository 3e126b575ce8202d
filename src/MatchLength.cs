/// <summary>
/// Three length settings, Short, Medium and Long, valued 0, 1 and 2.
/// </summary>
public enum MatchLength
{
    Short,
    Medium,
    Long,
}
