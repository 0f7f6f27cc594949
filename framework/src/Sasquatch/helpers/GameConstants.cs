namespace Sasquatch.helpers
{
    /// <summary>
    /// Settings shared by the framework and the game; Program sets the screen values before the
    /// game is built.
    /// </summary>
    public static class GameConstants
    {
        public static bool IsFullScreen = false;
        public static int BackBufferW = 1280;
        public static int BackBufferH = 720;
        public static float ScreenScaleX = 1f;
        public static float ScreenScaleY = 1f;
        public static int ScreenW = 1280;
        public static int ScreenH = 720;
        public static int FPS = 60;
        /// <summary>
        /// Index into BloomSettings.PresetSettings; 11 is the no-bloom preset.
        /// </summary>
        public static int BLOOMSETTING = 11;
    }
}
