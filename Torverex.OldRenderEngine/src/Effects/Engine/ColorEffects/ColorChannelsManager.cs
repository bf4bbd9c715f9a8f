/*
 * Manages color channel values as ProPhotoColor, builds its base with RgbFaderFuncSpec.Class as
 * the fader spec, and resets cleared channel values to ProPhotoColors.Black.
 */
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
    internal sealed  class ColorChannelsManager : GenericChannelsManager<ProPhotoColor>
    {
        #region Construction

        public ColorChannelsManager(string name)
            : base (name, RgbFaderFuncSpec.Class)
        {
        }

        #endregion

        #region Overrides of GenericChannelsManager<ProPhotoColor>

        /// <summary>
        /// Clearing fills every channel value with black rather than leaving the previous frame's
        /// colors in place.
        /// </summary>
        protected override void ClearChannelValues(ChannelsValues<ProPhotoColor> values)
        {
            values.Clear(ProPhotoColors.Black);
        }

        #endregion
    }
}
