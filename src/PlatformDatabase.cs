/*
 * Declares two empty PlatformData subclasses, each with a parameterless constructor.
 */
using UnityEngine;

public class SwitchPlatformData : PlatformData
{
    public SwitchPlatformData() {}
}

public class PCPlatformData : PlatformData
{
    public PCPlatformData() {}
}
