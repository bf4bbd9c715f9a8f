using System;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal struct SRgbColor
    {
        /// <summary>
        /// The red color channel of color
        /// </summary>
        public float R;

        /// <summary>
        /// The green color channel of color
        /// </summary>
        public float G;

        /// <summary>
        /// The blue color channel of color
        /// </summary>
        public float B;

        /// <summary>
        /// Initializes a new instance of the <see cref="SRgbColor" /> struct from RGB channels.
        /// </summary>
        /// <param name="r">The red channel.</param>
        /// <param name="g">The green channel.</param>
        /// <param name="b">The blue channel.</param>
        public SRgbColor(float r, float g, float b)
        {
            R = r;
            B = b;
            G = g;
        }

        /// <summary>
        /// Gets or sets the SRgbColor saturation.
        /// </summary>
        public float Saturation
        {
            get
            {
                // Saturation here is the range of the channels, max minus min, not the HSL or HSV
                // ratio.
                return Math.Max(Math.Max(R, G), B) - Math.Min(Math.Min(R, G), B);
            }
            set
            {
                // Luminosity is read before SetSat, because SetSat moves the channels toward 0 and
                // the original brightness has to be restored afterwards.
                float lum = Luminosity;
                SetSat(value);
                SetLuma(lum);
            }
        }

        /// <summary>
        /// Gets or sets the SRgbColor luminosity.
        /// </summary>
        public float Luminosity
        {
            get
            {
                // These are luma weights for R, G and B that sum to 1.0. For example, pure green
                // (0,1,0) gives 0.72.
                return 0.21f * R + 0.72f * G + 0.07f * B;
            }
            set
            {
                SetLuma(value);
            }
        }

        /// <summary>
        /// Copies the hue from given <see cref="SRgbColor"/>.
        /// </summary>
        /// <param name="color">The color to copy the hue from.</param>
        public void CopyHue(SRgbColor color)
        {
            // Saturation and luminosity are captured before the channels are overwritten by the
            // source color, so that only the source's hue survives.
            float saturation = Saturation;
            float luma = Luminosity;
            R = color.R;
            G = color.G;
            B = color.B;
            SetSat(saturation);
            SetLuma(luma);
        }

        /// <summary>
        /// Sets the saturation.
        /// </summary>
        /// <param name="saturation">The saturation level to set.</param>
        private void SetSat(float saturation)
        {
            // Ineroptimal but readable saturation clamping code
            if (B >= G)
            {
                if (R >= B)
                {
                    if (R > G)
                    {
                        B = (((B - G) / (R - G)) * saturation);
                        R = saturation;
                        G = 0;
                    }
                    else
                    {
                        // All three channels are equal, so the color has no hue and the result is
                        // gray at 0.
                        R = 0;
                        G = 0;
                        B = 0;
                    }
                }
                else
                {
                    if (G >= R)
                    {
                        G = (((G - R) / (B - R)) * saturation);
                        R = 0;
                    }
                    else
                    {
                        R = (((R - G) / (B - G)) * saturation);
                        G = 0;
                    }
                    B = saturation;
                }
            }
            else
            {
                if (R >= G)
                {
                    G = (((G - B) / (R - B)) * saturation);
                    R = saturation;
                    B = 0;
                }
                else
                {
                    if (B >= R)
                    {
                        B = (((B - R) / (G - R)) * saturation);
                        R = 0;
                    }
                    else
                    {
                        R = (((R - B) / (G - B)) * saturation);
                        B = 0;
                    }
                    G = saturation;
                }
            }
        }

        /// <summary>
        /// Sets the luminosity.
        /// </summary>
        /// <param name="newLuma">The luminosity level to set.</param>
        private void SetLuma(float newLuma)
        {
            // Add luma to increase overdosed values
            float lumaDelta = newLuma - Luminosity;
            R += lumaDelta;
            G += lumaDelta;
            B += lumaDelta;

            // Get extreme values
            float min = Math.Min(Math.Min(R, G), B);
            float max = Math.Max(Math.Max(R, G), B);

            if (min < 0)
            {
                // Decrease underdosed values
                float newChannelLumaDelta = newLuma / (newLuma - min);
                R = newLuma + (R - newLuma) * newChannelLumaDelta;
                G = newLuma + (G - newLuma) * newChannelLumaDelta;
                B = newLuma + (B - newLuma) * newChannelLumaDelta;
            }

            if (max > 1)
            {
                // Decrease overdosed values
                float newChannelLumaDelta = (1 - newLuma) / (max - newLuma);
                R = newLuma + (R - newLuma) * newChannelLumaDelta;
                G = newLuma + (G - newLuma) * newChannelLumaDelta;
                B = newLuma + (B - newLuma) * newChannelLumaDelta;
            }
        }
    }
}
