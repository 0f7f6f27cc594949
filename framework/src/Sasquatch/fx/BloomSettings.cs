using System;

namespace Sasquatch.fx
{
    /// <summary>
    /// One bloom look: pixels brighter than BloomThreshold glow, blurred by BlurAmount; the glow
    /// and the base image are mixed with their own intensity and saturation.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;
        public readonly float BloomThreshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        private static long start = -1;
        private static int duration;

        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// Index 11 is no bloom, 12 the rewind look.
        /// </summary>
        public static BloomSettings[] PresetSettings = {
            new BloomSettings("Glow", 0.25f, 4, 1.25f, 1, 1, 1),
            new BloomSettings("Haze", 0, 3, 1, 1, 1, 1),
            new BloomSettings("Pale", 0.5f, 8, 2, 1, 0, 1),
            new BloomSettings("Vivid", 0.25f, 4, 2, 1, 2, 0),
            new BloomSettings("Dream", 0, 2, 1, 0.1f, 1, 1),
            new BloomSettings("Faint", 0.5f, 2, 1, 1, 1, 1),
            new BloomSettings("Flare", 0.1f, 6, 2.5f, 0.8f, 1.5f, 1),
            new BloomSettings("Dusk", 0.3f, 5, 1.2f, 0.7f, 0.6f, 0.8f),
            new BloomSettings("Neon", 0.6f, 3, 3, 1, 2, 1.2f),
            new BloomSettings("Sepia", 0.4f, 4, 1, 0.9f, 0.3f, 0.3f),
            new BloomSettings("Blinding", 0, 10, 3, 0.5f, 1, 1),
            new BloomSettings("None", 1, 0, 0, 1, 1, 1),
            new BloomSettings("Rewind", 0.1f, 4, 1.5f, 0.6f, 0, 0),
        };

        /// <summary>
        /// The first call starts a blend of ms milliseconds; each call returns the mix of the two
        /// presets at the progress reached, the target itself once it is complete.
        /// </summary>
        public static BloomSettings interpolate(int from, int to, int ms)
        {
            if (start < 0)
            {
                start = java.lang.system.currentTimeMillis();
                duration = ms;
            }
            BloomSettings a = PresetSettings[from], b = PresetSettings[to];
            float t = InterpolationProgress();
            return new BloomSettings(b.Name, lerp(a.BloomThreshold, b.BloomThreshold, t), lerp(a.BlurAmount, b.BlurAmount, t),
                lerp(a.BloomIntensity, b.BloomIntensity, t), lerp(a.BaseIntensity, b.BaseIntensity, t),
                lerp(a.BloomSaturation, b.BloomSaturation, t), lerp(a.BaseSaturation, b.BaseSaturation, t));
        }

        /// <summary>
        /// 0 while no blend runs, then up to 1 when the blend is complete.
        /// </summary>
        public static float InterpolationProgress()
        {
            if (start < 0)
                return 0;
            if (duration <= 0)
                return 1;
            return Math.Min(1f, (java.lang.system.currentTimeMillis() - start) / (float)duration);
        }

        public static void resetInterpolate()
        {
            start = -1;
        }

        private static float lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }
    }
}
