// Stands in for the Unity engine's runtime services: Time (a simulated clock), Debug (to the
// console and Application.logMessageReceived), Application, Random (one seedable generator),
// Screen (a small fixed list of resolutions), LayerMask (one table of layer names), the inspector
// attributes, AnimationCurve, and plain asset types. Written for this project.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time;
        internal static float s_DeltaTime;
        internal static float s_FixedTime;
        internal static float s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_RealtimeSinceStartup;
        internal static float s_TimeSinceLevelLoad;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedUnscaledDeltaTime => s_FixedDeltaTime;
        /// <summary>
        /// This is a stored value that the host advances. Unlike Unity, it is not read from a real
        /// clock.
        /// </summary>
        public static float realtimeSinceStartup => s_RealtimeSinceStartup;
        public static int frameCount => s_FrameCount;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Math.Max(0.0001f, value); }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_TimeScale = value;
            }
        }

        internal static void ResetClock()
        {
            s_Time = s_DeltaTime = s_FixedTime = s_UnscaledTime = s_UnscaledDeltaTime = s_RealtimeSinceStartup = s_TimeSinceLevelLoad = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    sealed class ConsoleLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new ConsoleLogger();

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            if (unityLogger.logEnabled)
            {
                string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type + ": ";
                Console.WriteLine(prefix + text);
            }
            // The callback fires even when logEnabled is false. In Unity, a disabled logger drops
            // the message before any listener sees it.
            Application.RaiseLog(text, type == LogType.Log ? "" : Environment.StackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        /// <summary>
        /// Both overloads draw nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = 18,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);

        /// <summary>
        /// These three values are fixed here. Unity reports isPlaying as false in edit mode and
        /// reads the two names from the project's player settings.
        /// </summary>
        public static bool isPlaying => true;
        public static string productName => "Game";
        public static string companyName => "Studio";

        /// <summary>English here; the host may set another.</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// A folder for saved data: GAME_PERSISTENT_DATA_PATH when it is set (the tests point it at a
        /// temporary folder), else a folder under the user's local data.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class Random
    {
        /// <summary>
        /// The generator starts from a fixed seed, so every run gives the same numbers until
        /// InitState is called. Unity seeds its generator differently on each start.
        /// </summary>
        static System.Random s_Rng = new System.Random(12345);

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        /// <summary>
        /// This never returns exactly 1, since NextDouble stays below 1. Unity's value includes
        /// both 0 and 1.
        /// </summary>
        public static float value => (float)s_Rng.NextDouble();

        /// <summary>
        /// max itself is never returned, unlike Unity's float Range, which includes both ends. For
        /// example, Range(0f, 10f) gives at most just under 10.
        /// </summary>
        public static float Range(float min, float max) => min + (float)s_Rng.NextDouble() * (max - min);

        public static int Range(int min, int max) => max <= min ? min : s_Rng.Next(min, max);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = s_Rng.NextDouble() * Math.PI * 2;
                double r = Math.Sqrt(s_Rng.NextDouble());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_Rng.NextDouble() * 2 - 1;
                double a = s_Rng.NextDouble() * Math.PI * 2;
                double r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(s_Rng.NextDouble(), 1.0 / 3.0);
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        static readonly Resolution[] s_Resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };

        static Resolution s_Current = s_Resolutions[2];

        public static Resolution[] resolutions => (Resolution[])s_Resolutions.Clone();
        public static Resolution currentResolution => s_Current;
        public static int width => s_Current.width;
        public static int height => s_Current.height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode mode) => SetResolution(width, height, mode, 60);

        public static void SetResolution(int width, int height, FullScreenMode mode, int refreshRate)
        {
            // The change takes effect at once here. Unity applies a resolution change when the
            // current frame ends.
            s_Current = new Resolution { width = width, height = height, refreshRate = refreshRate };
            fullScreenMode = mode;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        // The project's layer table: the engine's built-in layers and the game's own.
        static readonly string[] s_Layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Obstacle", "Projectile", "Floor", "MovingFloor", "WetFloor", "Hazard", "Collectables",
            "Teleportal", "Plant", "Particle3D", "PlayerDeath", "PlayerInsides", "Fire", "Boundary", "Cloud",
            "Enemy", "Decal", "Props", "Switch", "", "", "", "",
        };

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_Layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    // ---- inspector and script attributes (no effect at run time) ----

    public sealed class SerializeField : Attribute { }

    public sealed class SerializeReference : Attribute { }

    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute() { height = 8f; }
        public SpaceAttribute(float height) { this.height = height; }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        internal readonly Type m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    // ---- curves and plain assets ----

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public int length => keys.Length;

        public Keyframe this[int index] => keys[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));

        /// <summary>Cubic Hermite interpolation between the keys, clamped outside them.</summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (keys.Length == 1 || time <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                var a = keys[i];
                var b = keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return last.value;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 4;
        public int height { get; set; } = 4;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>
        /// This copies no pixels, and Apply uploads nothing. In Unity, ReadPixels copies from the
        /// active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        public Bounds bounds { get; set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }
        public byte[] bytes => m_Bytes;
    }
}
