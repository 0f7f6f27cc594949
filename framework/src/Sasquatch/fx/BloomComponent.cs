using System;
using Microsoft.Xna.Framework;

namespace Sasquatch.fx
{
    /// <summary>
    /// The bloom post-process over the drawn scene, drawn after every other component with the
    /// look in Settings. The stand-in renderer keeps no scene to post-process, so the settings,
    /// blended by BloomSettings.interpolate, are all there is to apply.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        public BloomSettings Settings { get; set; }

        public BloomComponent(Game game)
            : base(game)
        {
            Settings = BloomSettings.PresetSettings[11];
            DrawOrder = int.MaxValue;
        }
    }
}
