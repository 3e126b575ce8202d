using UnityEngine;

/// <summary>
/// Shows a flags enum field as a mask of its values in the inspector.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
    public System.Type propType;

    public BitMaskAttribute(System.Type propType)
    {
        this.propType = propType;
    }
}
