// Stand-in for the Unity engine: Time, Debug and Application. The clock is simulated by the Host's
// frame loop; the log goes to the console and to Host.Log.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        static bool inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => inFixedStep ? fixedDeltaTime : unscaledDelta;
        public static int frameCount { get; private set; }
        /// <summary>
        /// This is the simulated unscaled clock rather than real elapsed time as in Unity, so it
        /// advances only by the delta passed to each frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;

        internal static void Reset()
        {
            time = unscaledTime = fixedTime = scaledDelta = unscaledDelta = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            inFixedStep = false;
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            unscaledTime += dt;
            scaledDelta = dt * timeScale;
            time += scaledDelta;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            inFixedStep = true;
        }

        internal static void EndFixedStep() => inFixedStep = false;
    }

    public static class Debug
    {
        static void Write(string line)
        {
            Host.Log.Add(line);
            if (Host.EchoLog) Console.WriteLine(line);
        }

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);
        /// <summary>
        /// Nothing is drawn here, whereas in Unity the ray appears in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static SystemLanguage systemLanguage => Host.SystemLanguage;
        public static void Quit() => Host.Quit();
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }
}
