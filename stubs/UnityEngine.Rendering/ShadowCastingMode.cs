// Stands in for the Unity engine's UnityEngine.Rendering names that the scripts use
// (ShadowCastingMode). Written for this project.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
