// Stands in for the Unity engine's profiler markers (UnityEngine.Profiling.Profiler): samples are
// counted in and out; nothing is measured. Written for this project.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        static int s_Depth;

        static Profiler()
        {
            EngineHost.s_ResetHooks.Add(() => s_Depth = 0);
        }

        public static bool enabled { get; set; }

        public static void BeginSample(string name) => s_Depth++;

        public static void BeginSample(string name, Object targetObject) => s_Depth++;

        public static void EndSample()
        {
            if (s_Depth == 0)
            {
                Debug.LogError("Non matching Profiler.EndSample (BeginSample and EndSample count must match)");
                return;
            }
            s_Depth--;
        }
    }
}
