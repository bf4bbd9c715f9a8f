/*
 * Works on an RGB color through its chroma (the spread between the largest and smallest channel)
 * and a weighted luminance. Setting chroma, or taking another color's hue, rebuilds the channels
 * with ApplyChroma. ApplyLuminance then restores the old luminance and scales channels toward it
 * when one falls below 0 or rises above 1.
 */
using System;

namespace Torverex.OldRenderEngine.Rendering
{
  internal struct ChromaLumaColor
  {
    public ChromaLumaColor(float red, float green, float blue)
    {
      this.R = red;
      this.B = blue;
      this.G = green;
    }

    public float Chroma
    {
      get
      {
        return Math.Max(Math.Max(this.R, this.G), this.B) - Math.Min(Math.Min(this.R, this.G), this.B);
      }
      set
      {
        // Captured before ApplyChroma, which changes the luminance, so it can be restored
        // afterwards.
        float luminance = this.Luminance;
        this.ApplyChroma(value);
        this.ApplyLuminance(luminance);
      }
    }

    public float Luminance
    {
      get
      {
        // The weights sum to 1, so a gray with every channel at v has luminance v.
        return 0.21f * this.R + 0.72f * this.G + 0.07f * this.B;
      }
      set
      {
        this.ApplyLuminance(value);
      }
    }

    public void ApplyHue(ChromaLumaColor hueSource)
    {
      float chroma = this.Chroma;
      float luminance = this.Luminance;
      this.R = hueSource.R;
      this.G = hueSource.G;
      this.B = hueSource.B;
      this.ApplyChroma(chroma);
      this.ApplyLuminance(luminance);
    }

    /// <summary>
    /// Scales the channels so the largest becomes chroma, the smallest 0, and the middle keeps its
    /// relative position. Example: (0.8, 0.4, 0.2) with chroma 0.3 becomes R 0.3, G 0.1, B 0.
    /// </summary>
    private void ApplyChroma(float chroma)
    {
      if (this.B >= this.G)
      {
        if (this.R >= this.B)
        {
          if (this.R > this.G)
          {
            this.B = (this.B - this.G) / (this.R - this.G) * chroma;
            this.R = chroma;
            this.G = 0f;
            return;
          }
          // Reached only when all three channels are equal, so there is no hue and all become 0.
          this.R = (this.G = (this.B = 0f));
          return;
        }
        if (this.G >= this.R)
        {
          this.G = (this.G - this.R) / (this.B - this.R) * chroma;
          this.R = 0f;
        }
        else
        {
          this.R = (this.R - this.G) / (this.B - this.G) * chroma;
          this.G = 0f;
        }
        this.B = chroma;
        return;
      }
      if (this.R >= this.G)
      {
        this.G = (this.G - this.B) / (this.R - this.B) * chroma;
        this.R = chroma;
        this.B = 0f;
        return;
      }
      if (this.B >= this.R)
      {
        this.B = (this.B - this.R) / (this.G - this.R) * chroma;
        this.R = 0f;
      }
      else
      {
        this.R = (this.R - this.B) / (this.G - this.B) * chroma;
        this.B = 0f;
      }
      this.G = chroma;
    }

    private void ApplyLuminance(float luminance)
    {
      float delta = luminance - this.Luminance;
      this.R += delta;
      this.G += delta;
      this.B += delta;
      float min = Math.Min(Math.Min(this.R, this.G), this.B);
      float max = Math.Max(Math.Max(this.R, this.G), this.B);
      if (min < 0f)
      {
        // Pulls every channel toward the luminance until the lowest reaches 0. Example: luminance
        // 0.5 and min -0.1 give a scale of 0.5 / 0.6.
        float scale = luminance / (luminance - min);
        this.R = luminance + (this.R - luminance) * scale;
        this.G = luminance + (this.G - luminance) * scale;
        this.B = luminance + (this.B - luminance) * scale;
      }
      if (max > 1f)
      {
        float scale2 = (1f - luminance) / (max - luminance);
        this.R = luminance + (this.R - luminance) * scale2;
        this.G = luminance + (this.G - luminance) * scale2;
        this.B = luminance + (this.B - luminance) * scale2;
      }
    }

    public float B;

    public float G;

    public float R;
  }
}
