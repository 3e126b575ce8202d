// Stands in for the Unity engine's immediate-mode GUI and gizmos (GUI, Gizmos): they keep their
// colour settings; nothing is drawn. Written for this project.
namespace UnityEngine
{
    public static class GUI
    {
        static GUI()
        {
            EngineHost.s_ResetHooks.Add(() =>
            {
                color = Color.white;
                backgroundColor = Color.white;
                contentColor = Color.white;
                enabled = true;
                depth = 0;
            });
        }

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        /// <summary>Nothing is drawn.</summary>
        public static void Label(Rect position, string text) { }
    }

    public static class Gizmos
    {
        static Gizmos()
        {
            EngineHost.s_ResetHooks.Add(() =>
            {
                color = Color.white;
                matrix = Matrix4x4.identity;
            });
        }

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // Nothing is drawn.
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
