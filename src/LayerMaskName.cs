/// <summary>
/// Named layer mask values, compared against LayerMask fields set in the inspector.
/// </summary>
public static class LayerMaskName
{
    public const int None = 0;
}
