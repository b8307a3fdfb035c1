// Stand-in for UnityEngine's Screen, Resolution, FullScreenMode, QualitySettings and Cursor: values stored, no display.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set
            {
                if (!value) fullScreenMode = FullScreenMode.Windowed;
                else if (fullScreenMode == FullScreenMode.Windowed) fullScreenMode = FullScreenMode.FullScreenWindow;
            }
        }

        /// <summary>
        /// Fixed three sizes; Unity lists the display's supported modes.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 },
        };

        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height };

        /// <summary>
        /// Width and height change at once; in Unity a new resolution applies only after the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
