// Stands in for the Unity engine's UnityEngine.Profiling namespace, which the scripts import; they
// call nothing in it. Written for this project.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
