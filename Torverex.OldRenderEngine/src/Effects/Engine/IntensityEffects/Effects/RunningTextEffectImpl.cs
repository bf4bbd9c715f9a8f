using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model.IntensityEffects.Effects;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    /// <summary>
    /// Renders a scrolling text on all channel positions.
    /// </summary>
    internal sealed class RunningTextEffectImpl : RenderEffectImpl<Vector2D, HdrIntensity>
    {
        /// <summary>
        /// Logger for the text rendering
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger("Log", "Text Renderer");

        /// <summary>
        /// The scrolling velocity in Hz
        /// </summary>
        private double _velocity;

        /// <summary>
        /// The relative padding between the end and the start of the text if it is repeated.
        /// </summary>
        private double _chainPaddingFactor;

        /// <summary>
        /// The render mode
        /// </summary>
        private RunningTextRenderModes _renderMode;

        /// <summary>
        /// The text alignment mode
        /// </summary>
        private RunningTextAlignment _alignment;

        /// <summary>
        /// The scale factor for the text size in pixel/pt.
        /// </summary>
        private int _textResolution;

        /// <summary>
        /// The factor width of the output relative to the rendered value width.
        /// </summary>
        private double _relativeRenderWidth;

        /// <summary>
        /// The factor height of the output relative to the rendered value height.
        /// </summary>
        private double _relativeRenderHeight;

        /// <summary>
        /// The font family name for rendering.
        /// </summary>
        private string _font;

        /// <summary>
        /// The text to render.
        /// </summary>
        private string _text;

        /// <summary>
        /// True if the rendered text image is valid.
        /// </summary>
        private bool _renderedTextImageValid;

        /// <summary>
        /// True if there was an error with rendering the text image.
        /// </summary>
        private bool _renderTextError;

        /// <summary>
        /// The rendered text image as an array of alpha values.
        /// </summary>
        private float[,] _renderedTextImage;

        /// <summary>
        /// Width of the rendered text image.
        /// </summary>
        private int _renderedTextWidth;

        /// <summary>
        /// Height of the rendered text image
        /// </summary>
        private int _renderedTextHeight;

        /// <summary>
        /// The positions for the current target mapping
        /// </summary>
        private Vector2D[] _positions;

        /// <summary>
        /// True if the current target mapping partially is valid.
        /// </summary>
        private bool _mappingValid;

        /// <summary>
        /// Mapped render x-offset list for the current target.
        /// </summary>
        private int[] _offsetX;

        /// <summary>
        /// Mapped render y-offset list for the current target.
        /// </summary>
        private int[] _offsetY;

        /// <summary>
        /// The aspect ratio of the canvas.
        /// </summary>
        private double _ratio;

        /// <summary>
        /// The text y-offset correction in alignment mode between -renderedTextHeight and renderedTextHeight if the text size is larger than the canvas height.
        /// </summary>
        private int _currentYOffset;

        /// <summary>
        /// The brush used to draw the text.
        /// </summary>
        private Brush _textBrush = new SolidBrush(Color.White);

        /// <summary>
        /// Creates a new running text effect instance.
        /// </summary>
        public RunningTextEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, RunningTextEffect.Type, id, manager, designTimeObjectIdentificator)
        {
            // Defaults hold until OnInitializing reads the designer values; the text stays empty
            // until then.
            _velocity = 1;
            _chainPaddingFactor = 1;
            _renderMode = RunningTextRenderModes.Single;
            _alignment = RunningTextAlignment.Center;
            _textResolution = 72;
            _relativeRenderWidth = 1;
            _relativeRenderHeight = 1;
            _font = "Arial";
            _text = string.Empty;
        }

        /// <summary>
        /// Prepares this effect for rendering.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            // A failed render sets _renderTextError, so a bad font is tried again only after text,
            // font or resolution change, not on every frame.
            if (!_renderedTextImageValid && !_renderTextError)
            {
                RenderText();
            }

            // The mapping depends on the rendered text height, so it has to be built after
            // RenderText, which always clears _mappingValid.
            if (!_mappingValid)
            {
                CreateMapping();
            }
        }

        /// <summary>
        /// Clean up unmanaged resources.
        /// </summary>
        protected override void OnDestroy()
        {
            // The brush is used by RenderText; once it is null, RenderText returns early without
            // producing an image.
            if (_textBrush != null)
            {
                _textBrush.Dispose();
                _textBrush = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Called when all effect properties has been set.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);
            _velocity = spec.GetPropertyValue(RunningTextEffect.PropertyVelocity);
            _chainPaddingFactor = spec.GetPropertyValue(RunningTextEffect.PropertyChainPaddingFactor);
            _renderMode = spec.GetPropertyValue(RunningTextEffect.PropertyRenderMode);
            _alignment = spec.GetPropertyValue(RunningTextEffect.PropertyAlignment);
            // The resolution is the font size in points and the scroll step per second, so it is
            // clamped to at least 1.
            _textResolution = Math.Max(1, spec.GetPropertyValue(RunningTextEffect.PropertyResolution));
            // Size and height are stored as reciprocals; a negative value gives a negative factor,
            // which flips the mapping and is handled by the alignment cases.
            _relativeRenderWidth = 1 / spec.GetPropertyValue(RunningTextEffect.PropertySize);
            _relativeRenderHeight = 1 / spec.GetPropertyValue(RunningTextEffect.PropertyHeight);
            _font = spec.GetPropertyValue(RunningTextEffect.PropertyFont);
            _text = spec.GetPropertyValue(RunningTextEffect.PropertyText);
            _mappingValid = false;
            _renderedTextImageValid = false;
            _renderTextError = false;
        }

        /// <summary>
        /// Called when a runtime property has changed.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Velocity, padding, mode, alignment, size and height only change the mapping; text,
            // font and resolution need a new text image.
            if (property.Description == RunningTextEffect.PropertyVelocity)
            {
                _velocity = ((RuntimeProperty<double>)property).Value;
                _mappingValid = false;
            }
            else if (property.Description == RunningTextEffect.PropertyChainPaddingFactor)
            {
                _chainPaddingFactor = ((RuntimeProperty<double>)property).Value;
                _mappingValid = false;
            }
            else if (property.Description == RunningTextEffect.PropertyText)
            {
                _text = ((RuntimeProperty<string>)property).Value;
                _renderedTextImageValid = false;
                // Clearing the error flag lets Prepare attempt the new text even if the previous
                // render failed.
                _renderTextError = false;
            }
            else if (property.Description == RunningTextEffect.PropertyFont)
            {
                _font = ((RuntimeProperty<string>)property).Value;
                _renderedTextImageValid = false;
                _renderTextError = false;
            }
            else if (property.Description == RunningTextEffect.PropertyResolution)
            {
                _textResolution = Math.Max(1, ((RuntimeProperty<int>)property).Value);
                _renderedTextImageValid = false;
                _renderTextError = false;
            }
            else if (property.Description == RunningTextEffect.PropertyRenderMode)
            {
                _renderMode = ((RuntimeProperty<RunningTextRenderModes>)property).Value;
                _mappingValid = false;
            }
            else if (property.Description == RunningTextEffect.PropertyAlignment)
            {
                _alignment = ((RuntimeProperty<RunningTextAlignment>)property).Value;
                _mappingValid = false;
            }
            else if (property.Description == RunningTextEffect.PropertySize)
            {
                _relativeRenderWidth = 1 / ((RuntimeProperty<double>)property).Value;
                _mappingValid = false;
			}
            else if (property.Description == RunningTextEffect.PropertyHeight)
            {
                _relativeRenderHeight = 1 / ((RuntimeProperty<double>)property).Value;
                _mappingValid = false;
            }
        }

        /// <summary>
        /// Called when the target positions has been updated.
        /// </summary>
        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            _positions = positions;
            _mappingValid = false;
        }

        /// <summary>
        /// Called when the canvas size has been set.
        /// </summary>
        protected override void DoUpdateSize(Vector2D size)
        {
            double ratio = size.X / size.Y;
            // The mapping is rebuilt only when the aspect ratio actually changes, not on every
            // size update with the same proportions.
            if (Math.Abs(_ratio - ratio) > double.Epsilon )
            {
                _ratio = ratio;
                _mappingValid = false;
            }
        }

        /// <summary>
        /// Renders this effect.
        /// </summary>
        protected override unsafe bool DoRender(long position, long length, int startChannel, IValueBuffer<HdrIntensity> resultBuffer)
        {
            // abort if mapping is not valid
            if (!_renderedTextImageValid || !_mappingValid)
            {
                // Rendering returns false and leaves the buffer untouched until Prepare has
                // produced both the text image and the mapping.
                return false;
            }

            // alias variables in order to make parallel rendering thread safe
            float[,] renderedTextImage = _renderedTextImage;
            int[] mappingOffsetX = _offsetX;
            int[] mappingOffsetY = _offsetY;
            int renderedTextWidth = _renderedTextWidth;
            int renderedTextHeight = _renderedTextHeight;
            
            // Position is in microseconds, so the scroll is velocity times resolution pixels per
            // second; at 2 Hz and 72 pt, 1.5 s gives an offset of 216 pixels.
            int xOffset = (int)((position / (1000000.0)) * _velocity * _textResolution);
            int height = (int)(renderedTextHeight * _ratio);
            // The gap between chained copies scales with the smaller image side; a factor of 1 on
            // a 300x80 image gives 80 pixels.
            int chainSpace = (int)(_chainPaddingFactor * Math.Min(renderedTextHeight, renderedTextWidth));
            int yOffset = _currentYOffset;

            int currentXOffset;
            // Chain mode wraps every width plus gap; the other mode runs a period of 2*height +
            // width starting at +height, so the text enters and leaves the visible height fully.
            if (_renderMode == RunningTextRenderModes.Chained)
                currentXOffset = -xOffset % (renderedTextWidth + chainSpace);
            else
                currentXOffset = (height - (xOffset % (2 * height + renderedTextWidth)));

            if (renderedTextImage != null && _mappingValid)
            {
                fixed (HdrIntensity* buffer = resultBuffer.Data)
                {
                    // Pinning at startChannel means index i in the result buffer maps to channel
                    // startChannel + i.
                    fixed (int* mappingX = &mappingOffsetX[startChannel])
                    {
                        fixed (int* mappingY = &mappingOffsetY[startChannel])
                        {
                            if (_renderMode == RunningTextRenderModes.Chained)
                            {
                                for (int i = 0, len = resultBuffer.Length; i < len; i++)
                                {
                                    // The remainder of a negative left side is negative in C#, so
                                    // those channels fall outside the image and stay dark instead
                                    // of wrapping.
                                    int x = (mappingX[i] - currentXOffset) % (renderedTextWidth + chainSpace);
                                    int y = (mappingY[i] - yOffset);
                                    if (x >= 0 && x < renderedTextWidth && y >= 0 && y < renderedTextHeight)
                                    {
                                        // Intensity is full wherever the text image covers the
                                        // channel; the glyph coverage goes into alpha.
                                        buffer[i].I = 1f;
                                        buffer[i].A = renderedTextImage[x, y];
                                    }
                                    else
                                    {
                                        // Channels outside the text get zero intensity and zero
                                        // alpha, so they are fully transparent.
                                        buffer[i].I = 0f;
                                        buffer[i].A = 0f;
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0, len = resultBuffer.Length; i < len; i++)
                                {
                                    int x = mappingX[i] - currentXOffset;
                                    int y = mappingY[i] - yOffset;
                                    if (x >= 0 && x < renderedTextWidth && y >= 0 && y < renderedTextHeight)
                                    {
                                        buffer[i].I = 1f;
                                        buffer[i].A = renderedTextImage[x, y];
                                    }
                                    else
                                    {
                                        buffer[i].I = 0f;
                                        buffer[i].A = 0f;
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Renders the text by the current settings
        /// </summary>
        private void RenderText()
        {
            _mappingValid = false;
            _renderedTextImage = null;
            _renderedTextWidth = 0;
            _renderedTextHeight = 0;
            // An empty text still renders a 1x1 image; only a null text, no font name or a
            // destroyed brush skip rendering.
            if (_text == null 
                || string.IsNullOrEmpty(_font)
                || _textBrush == null)
                return;

            Font font;
            try
            {
                // The font size in points is the resolution, so the image height grows linearly
                // with it.
                font = new Font(new FontFamily(_font), _textResolution, FontStyle.Regular, GraphicsUnit.Point);
            }
            catch (Exception e)
            {
                _renderTextError = true;
                // Font creation errors are logged once and kept in _renderTextError so Prepare
                // does not retry each frame.
                _log.Error("Unable to render the text: " + e.Message, e);
                return;
            }
            
            // create dummy bitmap
            Bitmap dummyBitmap = new Bitmap(4, 4, PixelFormat.Format32bppRgb);
            Graphics g = Graphics.FromImage(dummyBitmap);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;

            // get the size of the bitmap needed
            Size requiredSize = g.MeasureString(_text, font, new PointF(0, 0), StringFormat.GenericTypographic).ToSize();
            // Width and height are at least 1 so the bitmap allocation and the modulo in DoRender
            // never get zero.
            _renderedTextWidth = Math.Max(1, requiredSize.Width);
            _renderedTextHeight = Math.Max(1, requiredSize.Height);

            // release bitmap
            g.Dispose();
            dummyBitmap.Dispose();
            
            // render text
            Bitmap bitmap = new Bitmap(_renderedTextWidth, _renderedTextHeight, PixelFormat.Format32bppRgb);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            // White text on the black default background leaves the coverage identical in each
            // color channel.
            graphics.DrawString(_text, font, _textBrush, new PointF(0, 0), StringFormat.GenericTypographic);
            graphics.Dispose();

            // lock bits
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, _renderedTextWidth, _renderedTextHeight), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);

            // read data
            int stride = _renderedTextWidth * 4;
            byte[] pixels = new byte[_renderedTextHeight * stride];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            
			// unlock
            bitmap.UnlockBits(data);
            bitmap.Dispose();

            // calculate image data
            _renderedTextImage = new float[_renderedTextWidth, _renderedTextHeight];
            for (int y = 0; y < _renderedTextHeight; y++)
            {
                int col = 0;
                for (int x = 0; x < _renderedTextWidth; x++)
                {
                    // Only the first byte of each 4-byte pixel is read; with white text any color
                    // byte gives the coverage, scaled to 0..1.
                    _renderedTextImage[x, y] = (pixels[y * stride + col] / 255f);
                    col += 4;
                }
            }

            _renderedTextImageValid = true;
            _renderTextError = false;
        }

        /// <summary>
        /// Creates the rendering mapping.
        /// </summary>
        private void CreateMapping()
        {
            // check if mapping is based on a valid version of prerequisites and a new mapping should be calculated
            if (!_mappingValid && _renderedTextImageValid && _positions != null)
            {
                // for mapping
                double maxXOffset = _renderedTextHeight - 1;
                double maxX = maxXOffset * _relativeRenderWidth * _ratio;
                // Only the horizontal axis uses the canvas ratio, so vertical and horizontal pixel
                // spans stay in the canvas proportions.
                double maxY = maxXOffset * _relativeRenderHeight;

                int mappingsCount = _positions.Length;
                _offsetX = new int[mappingsCount];
                _offsetY = new int[mappingsCount];

                // calculate mapping
                for (int i = 0; i < mappingsCount; i++)
                {
                    Vector2D mapping = _positions[i];
                    _offsetX[i] = (int)Math.Round(mapping.X * maxX);
                    // Y is inverted because canvas positions grow upwards while bitmap rows grow
                    // downwards.
                    _offsetY[i] = (int)Math.Round((1.0 - mapping.Y) * maxY);
                }

                // calculate y-offset for alignment mode 
                switch (_alignment)
                {
                    case RunningTextAlignment.Top:
                        _currentYOffset = 0;
                        // With a negative height factor the mapped rows are negative, so the text
                        // is shifted up by its full height to stay in view.
                        if (_relativeRenderHeight < 0)
                            _currentYOffset = -(int)maxXOffset;
                        break;
                    case RunningTextAlignment.Center:
                        // Centering splits the difference between mapped height and text height;
                        // with maxY 120 and a text height of 80, the offset is 20 (rounded down
                        // from 20.5).
                        _currentYOffset = (int)((maxY - maxXOffset) / 2);
                        break;
                    case RunningTextAlignment.Bottom:
                        _currentYOffset = (int)(maxY - maxXOffset);
                        if (_relativeRenderHeight < 0)
                            _currentYOffset = (int)maxY;
                        break;
                }

                _mappingValid = true;
            }
        }
    }
}
