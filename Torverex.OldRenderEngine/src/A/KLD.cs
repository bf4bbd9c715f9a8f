/*
 * Scrolls a text string across a set of 2D target positions as an intensity effect. RenderText
 * draws the string once with GDI+ into a grid of per-pixel coverage values, and UpdateLayout maps
 * each target coordinate to a column and row of that grid. DoRender shifts the columns by an
 * amount derived from time and samples the grid into the output buffer. Property, size and
 * position updates only clear the isTextRendered and isLayoutValid flags. Prepare rebuilds
 * whatever is stale, and until both flags are set DoRender writes nothing and returns false.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Effects.Engine;
using log4net;

namespace A
{
  internal sealed class KLD : RenderEffectImpl<Vector2D, HdrIntensity>
  {
    private readonly ILog logger = LogManager.GetLogger("RunningTextEffect");

    /// <summary>
    /// Text is drawn in white, so each colour channel of a drawn pixel carries the same
    /// anti-aliased coverage that RenderText reads back as alpha; once OnDestroy disposes and nulls
    /// it, RenderText returns without drawing.
    /// </summary>
    private Brush brush = new SolidBrush(Color.White);

    /// <summary>
    /// Velocity scales the scroll rate in bitmap pixels; chainPaddingFactor sets the gap between
    /// repeated copies in horizontal mode, as a multiple of the smaller bitmap side.
    /// </summary>
    private double velocity = 1, chainPaddingFactor = 1;
    private RunningTextRenderModes renderMode = RunningTextRenderModes.Vertical;
    private RunningTextAlignment alignment = RunningTextAlignment.Middle;
    private int textResolution = 72;
    /// <summary>
    /// Reciprocals of the Size and Height properties, so Size 2 gives 0.5, halving how many bitmap
    /// columns one unit of X covers and making the text twice as wide on the targets.
    /// </summary>
    private double sizeFactor = 1.0, heightFactor = 1.0;
    private string fontName = "Segoe UI";
    private string text = string.Empty;

    /// <summary>
    /// isRenderFailed stops Prepare from retrying after a font error until the text, font or
    /// resolution changes.
    /// </summary>
    private bool isTextRendered, isRenderFailed;

    /// <summary>
    /// Coverage in 0..1 per bitmap pixel, indexed [column, row]; null until a render succeeds.
    /// </summary>
    private float[,] textPixels;
    private int textWidth, textHeight;

    private Vector2D[] coordinates;
    private bool isLayoutValid;
    /// <summary>
    /// Column and row into textPixels for each target, before scrolling and alignment are applied;
    /// indexed like coordinates.
    /// </summary>
    private int[] pixelIndicesX;
    private int[] pixelIndicesY;
    private double aspectRatio;
    /// <summary>
    /// Subtracted from each row index in DoRender to place the text vertically according to
    /// alignment.
    /// </summary>
    private int layerOffset;

    #region Lifetime

    public KLD(RuntimeContent parent, Guid id, IValueBufferManager<HdrIntensity> manager, object tag) :
      base(parent, RunningTextEffect.Type, id, manager, tag)
    {
    }

    public override void Prepare(long time, long length)
    {
      // Rendering is retried on every Prepare until it succeeds, unless the last attempt failed;
      // the layout comes second because it needs the bitmap height.
      if(!this.isTextRendered && !this.isRenderFailed)
      this.RenderText();
      
      if (!this.isLayoutValid)
      this.UpdateLayout();
    }

    protected override void OnDestroy()
    {
      if (this.brush != null)
      {
        this.brush.Dispose();
        this.brush = null;
      }

      base.OnDestroy();
    }

    #endregion Lifetime

    #region Events

    protected override void OnInitializing(DesignTimeContentObject spec)
    {
      base.OnInitializing(spec);

      this.velocity = spec.GetPropertyValue<double, double>(RunningTextEffect.PropertyVelocity);
      this.chainPaddingFactor = spec.GetPropertyValue<double, double>(RunningTextEffect.PropertyChainPaddingFactor);
      this.renderMode = spec.GetPropertyValue<RunningTextRenderModes, RunningTextRenderModes>(RunningTextEffect.PropertyRenderMode);
      this.alignment = spec.GetPropertyValue<RunningTextAlignment, RunningTextAlignment>(RunningTextEffect.PropertyAlignment);
      // Clamped to at least 1 because it becomes both the font size in points and the scroll rate
      // in pixels.
      this.textResolution = Math.Max(1, spec.GetPropertyValue<int, int>(RunningTextEffect.PropertyResolution));
      this.sizeFactor = (1.0 / spec.GetPropertyValue<double, double>(RunningTextEffect.PropertySize));
      this.heightFactor = (1.0 / spec.GetPropertyValue<double, double>(RunningTextEffect.PropertyHeight));
      this.fontName = spec.GetPropertyValue<string, string>(RunningTextEffect.PropertyFont);
      this.text = spec.GetPropertyValue<string, string>(RunningTextEffect.PropertyText);
      // All flags are reset so the next Prepare renders and lays out from the new values.
      this.isLayoutValid = false;
      this.isTextRendered = false;
      this.isRenderFailed = false;
    }

    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);

      // Text, font and resolution changes need a new bitmap and clear the failed flag so a retry
      // happens; the other properties only invalidate the layout. In both cases DoRender returns
      // false until the next Prepare.
      if (property.Description == RunningTextEffect.PropertyVelocity)
      {
        this.velocity = ((RuntimeProperty<double>)property).Value;
        this.isLayoutValid = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertyChainPaddingFactor)
      {
        this.chainPaddingFactor = ((RuntimeProperty<double>)property).Value;
        this.isLayoutValid = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertyText)
      {
        this.text = ((RuntimeProperty<string>)property).Value;
        this.isTextRendered = false;
        this.isRenderFailed = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertyFont)
      {
        this.fontName = ((RuntimeProperty<string>)property).Value;
        this.isTextRendered = false;
        this.isRenderFailed = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertyResolution)
      {
        this.textResolution = Math.Max(1, ((RuntimeProperty<int>)property).Value);
        this.isTextRendered = false;
        this.isRenderFailed = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertyRenderMode)
      {
        this.renderMode = ((RuntimeProperty<RunningTextRenderModes>)property).Value;
        this.isLayoutValid = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertyAlignment)
      {
        this.alignment = ((RuntimeProperty<RunningTextAlignment>)property).Value;
        this.isLayoutValid = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertySize)
      {
        this.sizeFactor = (1.0 / ((RuntimeProperty<double>)property).Value);
        this.isLayoutValid = false;
        return;
      }

      if (property.Description == RunningTextEffect.PropertyHeight)
      {
        this.heightFactor = (1.0 / ((RuntimeProperty<double>)property).Value);
        this.isLayoutValid = false;
        return;
      }
    }

    protected override void DoUpdateTargetPositions(Vector2D[] coordinates)
    {
      this.coordinates = coordinates;
      this.isLayoutValid = false;
    }

    protected override void DoUpdateSize(Vector2D resolution)
    {
      var corRatio = resolution.X / resolution.Y;

      // Only a real change in aspect ratio invalidates the layout, so repeated identical size
      // updates do not force a rebuild.
      if (Math.Abs(this.aspectRatio - corRatio) > double.Epsilon)
      {
        this.aspectRatio = corRatio;
        this.isLayoutValid = false;
      }
    }

    protected override unsafe bool DoRender(long timeStamp, long deltaTimeStamp, int startIndex, IValueBuffer<HdrIntensity> buffer)
    {

      if (!(this.isTextRendered && this.isLayoutValid))
        return false;

      unsafe
      {
        var bitmapPixels = this.textPixels;
        var mapIndicesX = this.pixelIndicesX;
        var mapIndicesY = this.pixelIndicesY;

        var bitmapWidth = this.textWidth;
        var bitmapHeigth = this.textHeight;
        // Scroll distance in bitmap pixels: timeStamp / 1,000,000 times velocity times resolution,
        // so timeStamp 2,000,000, velocity 1 and resolution 72 give 144.
        var progress = (int)(timeStamp / 1000000.0 * this.velocity * this.textResolution);

        var corBitmapWidth = (int)(bitmapHeigth * this.aspectRatio);
        var corBitmapOffset = (int)(this.chainPaddingFactor * Math.Min(bitmapHeigth, bitmapWidth));

        var totalLayerOffset = this.layerOffset;

        var progressIndexOffset = 0;

        // Horizontal mode repeats the text with a period of width plus gap, and because C# % keeps
        // the sign of the dividend this offset lies in (-period, 0]. Any other mode runs one copy
        // that enters at corBitmapWidth and moves left, restarting every 2 * corBitmapWidth +
        // width pixels: height 100, aspect 2 and width 300 give a period of 700, and progress 144
        // gives offset 56.
        if (this.renderMode == RunningTextRenderModes.Horizontal)
          progressIndexOffset = -progress % (bitmapWidth + corBitmapOffset);
        else
          progressIndexOffset = corBitmapWidth - (progress % (2 * corBitmapWidth + bitmapWidth));

        if (bitmapPixels != null && this.isLayoutValid)
        {
          // Index pinning starts at startIndex, so both index arrays must hold at least startIndex
          // + buffer.Length entries.
          fixed (HdrIntensity* data = buffer.Data)
          fixed (int* indicesX = &mapIndicesX[startIndex])
          fixed (int* indicesY = &mapIndicesY[startIndex])
          {
            if (this.renderMode == RunningTextRenderModes.Horizontal)
              for (int i = 0, n = buffer.Length; i < n; i++)
              {
                // Wraps the shifted column into one period. With width 300, height 100 and padding
                // factor 1 the period is 400, so at offset -144 column 10 samples 154 and column
                // 300 samples 44, while results 300..399 fall in the gap and stay dark.
                var px = (indicesX[i] - progressIndexOffset) % (bitmapWidth + corBitmapOffset);
                var py = indicesY[i] - totalLayerOffset;

                if(px >= 0 && px < bitmapWidth && py >=0 && py < bitmapHeigth)
                {
                  // Inside the text the output is full intensity with the pixel coverage as alpha;
                  // outside it, both values are zeroed so no stale data remains.
                  data[i].I = 1f;
                  data[i].A = bitmapPixels[px, py];
                }
                else
                {
                  data[i].I = 0f;
                  data[i].A = 0f;
                }
              }
            else
              for (int i = 0, n = buffer.Length; i < n; i++)
              {
                // There is no wrap here, so columns outside the single copy stay dark.
                var px = (indicesX[i] - progressIndexOffset);
                var py = indicesY[i] - totalLayerOffset;

                if (px >= 0 && px < bitmapWidth && py >= 0 && py < bitmapHeigth)
                {
                  data[i].I = 1f;
                  data[i].A = bitmapPixels[px, py];
                }
                else
                {
                  data[i].I = 0f;
                  data[i].A = 0f;
                }
              }
          }

          return true;
        }

        return false;
      }
    }

    #endregion

    /// <summary>
    /// Any previous bitmap and layout are discarded first, so a failed or skipped render leaves
    /// nothing stale for DoRender to draw.
    /// </summary>
    private void RenderText()
    {
      this.isLayoutValid = false;
      this.textPixels = null;
      this.textWidth = 0;
      this.textHeight = 0;

      // Null text, an empty font name or a disposed brush leave both flags false, so Prepare tries
      // again on every call.
      if (this.text == null || string.IsNullOrEmpty(this.fontName) || this.brush == null)
        return;

      Font font;
      try
      {
        // The font size in points equals textResolution, so a higher resolution gives a larger
        // bitmap and finer sampling.
        font = new Font(new FontFamily(this.fontName), (float)this.textResolution, FontStyle.Regular, GraphicsUnit.Point);
      }
      catch (Exception ex)
      {
        this.isRenderFailed = true;
        this.logger.Error("Failed to initialize font for running text effect: " + ex.Message, ex);
        return;
      }

      // Determine the dimensions of the rendered string.
      var measureBitmap = new Bitmap(4, 4, PixelFormat.Format32bppRgb);
      var measureGraphics = Graphics.FromImage(measureBitmap);
      measureGraphics.SmoothingMode = SmoothingMode.AntiAlias;
      measureGraphics.TextRenderingHint = TextRenderingHint.SystemDefault;

      // GenericTypographic leaves out the default GDI+ padding, matching the DrawString call
      // below; sizes below 1 become 1 so the bitmap can be created.
      var textSize = measureGraphics.MeasureString(this.text, font, new PointF(0, 0), StringFormat.GenericTypographic).ToSize();
      this.textWidth = Math.Max(1, textSize.Width);
      this.textHeight = Math.Max(1, textSize.Height);

      measureGraphics.Dispose();
      measureBitmap.Dispose();

      // Render the string and copy it out as RGB matrix.
      var textBitmap = new Bitmap(this.textWidth, this.textHeight, PixelFormat.Format32bppRgb);
      var textGraphics = Graphics.FromImage(textBitmap);
      textGraphics.SmoothingMode = SmoothingMode.AntiAlias;
      textGraphics.TextRenderingHint = TextRenderingHint.SystemDefault;
      textGraphics.DrawString(this.text, font, this.brush, new PointF(0, 0), StringFormat.GenericTypographic);
      textGraphics.Dispose();

      var bitmapData = textBitmap.LockBits(new Rectangle(0, 0, this.textWidth, this.textHeight), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
      // Format32bppRgb uses four bytes per pixel, so rows need no padding and the stride is width
      // times 4.
      var stride = this.textWidth * 4;
      var bytes = new byte[this.textHeight * stride];
      Marshal.Copy(bitmapData.Scan0, bytes, 0, bytes.Length);
      textBitmap.UnlockBits(bitmapData);
      textBitmap.Dispose();

      // Extract the rendered text's alpha values.
      this.textPixels = new float[this.textWidth, this.textHeight];
      for (var y = 0; y < this.textHeight; y++)
      {
        var byteOffset = 0;
        for (var x = 0; x < this.textWidth; x++)
        {
          // Reads the first byte of each 4-byte pixel; white text puts the same coverage in every
          // channel, so 255 becomes 1.0 and 128 about 0.5.
          this.textPixels[x, y] = bytes[y * stride + byteOffset] / 255.0f;
          byteOffset += 4;
        }
      }

      this.isTextRendered = true;
      this.isRenderFailed = false;
    }

    private void UpdateLayout()
    {
      // Without the bitmap or the target positions the layout stays invalid and DoRender keeps
      // returning false.
      if (this.isLayoutValid || !this.isTextRendered || this.coordinates == null)
        return;

      var maxY = this.textHeight - 1;
      // A Y span of 1 covers the text height: textHeight 101, size and height 1, and aspect ratio
      // 2 give scaleX 200 and scaleY 100.
      var scaleX = maxY * this.sizeFactor * this.aspectRatio;
      var scaleY = maxY * this.heightFactor;

      var count = this.coordinates.Length;
      this.pixelIndicesX = new int[count];
      this.pixelIndicesY = new int[count];

      for (var i = 0; i < count; i++)
      {
        var coordinate = this.coordinates[i];
        this.pixelIndicesX[i] = (int)Math.Round(coordinate.X * scaleX);
        // Y is flipped because bitmap rows grow downward; in that example, coordinate (0.5, 0.25)
        // maps to column 100, row 75.
        this.pixelIndicesY[i] = (int)Math.Round((1.0 - coordinate.Y) * scaleY);
      }

      // With height 0.5 (heightFactor 2, scaleY 200, maxY 100), Middle gives offset 50 so rows
      // 50..150 show the text, and Bottom gives 100. Negative heights reverse the row direction,
      // hence the special Top and Bottom offsets. Any other alignment keeps the previous offset.
      switch (this.alignment)
      {
        case RunningTextAlignment.Top:
          this.layerOffset = 0;
          if (this.heightFactor < 0.0)
            this.layerOffset = -(int)maxY;
          break;

        case RunningTextAlignment.Middle:
          this.layerOffset = (int)((scaleY - maxY) / 2.0);
          break;

        case RunningTextAlignment.Bottom:
          this.layerOffset = (int)(scaleY - maxY);
          if (this.heightFactor < 0.0)
            this.layerOffset = (int)scaleY;
          break;
      }

      this.isLayoutValid = true;
    }
  }
}
