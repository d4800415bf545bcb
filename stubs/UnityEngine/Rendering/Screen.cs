// Stand-in for the Unity engine: Screen, Resolution and FullScreenMode. The "display" offers a fixed
// list of common 60 Hz modes and starts at 1920 x 1080 full-screen window; SetResolution and
// fullScreenMode are kept and given back. No window exists.
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    [Serializable]
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        static readonly Resolution[] modes =
        {
            Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080), Mode(2560, 1440), Mode(3840, 2160),
        };

        static Resolution current;
        static FullScreenMode mode;

        static Screen()
        {
            Reset();
            Host.Resetting += Reset;
        }

        static void Reset()
        {
            current = Mode(1920, 1080);
            mode = FullScreenMode.FullScreenWindow;
        }

        static Resolution Mode(int width, int height) => new Resolution { width = width, height = height, refreshRate = 60 };

        public static int width => current.width;
        public static int height => current.height;
        public static Resolution currentResolution => current;
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static FullScreenMode fullScreenMode { get => mode; set => mode = value; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : current.refreshRate };
            mode = fullscreenMode;
        }
    }
}
