/*
 * Samples a still image at each target point. OnInitializing and OnPropertyChanged load the image
 * through YPD and set per-channel gamma tables and a black threshold, while
 * DoUpdateTargetPositions and DoUpdateSize only store input and mark the pixel mapping stale.
 * Prepare then rebuilds the column and row index for every point and converts the image bytes into
 * a ProPhotoColor cache, so DoRender only copies cached colors, corrects them and writes
 * transparent black where an index falls outside the image. syncRoot guards the image, the pixel
 * cache and the valid flag between these paths.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    using System;
    using System.IO;

    using A;

    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.Utils;
    using Torverex.Contracts.Content;
    using Torverex.Content.MediaLibrary;
    using Torverex.Content.Model;
    using Torverex.Content.Model.ColorEffects;
    using Torverex.Content.Model.ColorEffects.Effects;
    using Torverex.Scripting.Compatibility;

    internal sealed class RuntimeMediaImageEffect : RenderEffectImpl<Vector2D, ProPhotoColor>
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// Decoded colors indexed [row, column]; null means Prepare must rebuild them from image.
        /// </summary>
        private ProPhotoColor[,] pixels;
        private YPD image;
        /// <summary>
        /// Cleared by new points, a changed aspect ratio or ratio property, or a new image; set
        /// only by a successful UpdatePixelMapping.
        /// </summary>
        private bool mappingValid;
        private double gammaRed = 1D;
        private double gammaGreen = 1D;
        private double gammaBlue = 1D;
        /// <summary>
        /// Per-point image column and row built by UpdatePixelMapping; DoRender reads them from
        /// offset buffHndl.
        /// </summary>
        private int[] columnIndices;
        private int[] rowIndices;
        private Vector2D[] transformedPoints;
        /// <summary>
        /// Width divided by height of the last size; 0 until DoUpdateSize runs.
        /// </summary>
        private double aspectRatio;
        private double blackThreshold;
        private float[] gammaTableRed;
        private float[] gammaTableGreen;
        private float[] gammaTableBlue;

        public RuntimeMediaImageEffect(RuntimeContent content, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, MediaManager mediaManager, object designTimeObjectIdentificator)
            : base(content, MediaImageEffect.Type, id, bufferManager, designTimeObjectIdentificator)
        {
            if (mediaManager == null)
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// The pixel mapping and the pixel cache are rebuilt here, so DoRender only reads state that
        /// Prepare has built.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);

            lock (this.syncRoot)
            {
                // Retried on every call while invalid, because UpdatePixelMapping leaves the flag
                // false when points or image are missing.
                if (!this.mappingValid)
                {
                    this.UpdatePixelMapping(this.transformedPoints);
                }

                // Converts once per loaded image; code that clears pixels forces a new pass.
                if (this.pixels == null && this.image != null)
                {
                    byte[,,] picture = this.image.Data;

                    if (picture != null)
                    {
                        int columns = this.image.Width;
                        int rows = this.image.Height;

                        this.pixels = new ProPhotoColor[rows, columns];

                        // The channel count comes from the total length, e.g. 640×480 with 921,600
                        // bytes is read as RGB and with 1,228,800 as RGBA. Any other length leaves
                        // pixels allocated with default values, and since it is no longer null it
                        // is not rebuilt until the image changes.
                        if (columns * rows * 3 == picture.Length)
                        {
                            for (int row = 0; row < rows; row++)
                            {
                                for (int column = 0; column < columns; column++)
                                {
                                    this.pixels[row, column] = new ProPhotoColor(picture[row, column, 0], picture[row, column, 1], picture[row, column, 2]);
                                }
                            }
                        }
                        else if (columns * rows * 4 == picture.Length)
                        {
                            for (int row = 0; row < rows; row++)
                            {
                                for (int column = 0; column < columns; column++)
                                {
                                    this.pixels[row, column] = new ProPhotoColor(picture[row, column, 0], picture[row, column, 1], picture[row, column, 2], picture[row, column, 3]);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            this.ReleaseImage();

            base.OnDestroy();
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // The old image is released before the checks below, so if the new item is missing,
            // not an image or its transcoded file is absent, no image remains and DoRender returns
            // false.
            this.ReleaseImage();

            this.gammaRed = this.GetPropertyValue(MediaImageEffect.PropertyGammaRed);
            this.gammaGreen = this.GetPropertyValue(MediaImageEffect.PropertyGammaGreen);
            this.gammaBlue = this.GetPropertyValue(MediaImageEffect.PropertyGammaBlue);
            // Each table is built from its gamma with GammaTableSteps entries; DoRender uses a
            // table only when its gamma differs from 1 by more than 0.001.
            this.gammaTableRed = RenderEffectImpl<Vector2D, ProPhotoColor>.CreateGammaTable(this.gammaRed, GammaTableSteps);
            this.gammaTableGreen = RenderEffectImpl<Vector2D, ProPhotoColor>.CreateGammaTable(this.gammaGreen, GammaTableSteps);
            this.gammaTableBlue = RenderEffectImpl<Vector2D, ProPhotoColor>.CreateGammaTable(this.gammaBlue, GammaTableSteps);
            // Percent to fraction: e.g. 10 becomes 0.1, the mean-channel level below which
            // DoRender writes black.
            this.blackThreshold = this.GetPropertyValue(MediaImageEffect.PropertyBlackThreshold) / 100;

            var newImage = specification.GetPropertyValue(MediaImageEffect.PropertyImage);

            if (newImage != null && newImage.Category == MediaFileType.Image && File.Exists(newImage.TranscodedFilePath))
            {
                // Reset so the next Prepare rebuilds both the mapping and the pixel cache for the
                // new image; K() is called right after construction.
                this.mappingValid = false;
                this.pixels = null;
                this.ReleaseImage();

                this.image = new YPD(newImage.TranscodedFilePath);
                this.image.K();
            }
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // A ratio change only marks the mapping stale; the next Prepare recomputes it.
            if (property.Description == AspectRatioAdaptable.PropertyRatio)
            {
                this.mappingValid = false;
            }
            else if (property.Description == MediaImageEffect.PropertyImage)
            {
                var newImage = property.Value as IMediaLibraryImageItemInternal;
                if (newImage != null && newImage.Category == MediaFileType.Image && File.Exists(newImage.TranscodedFilePath))
                {
                    lock (this.syncRoot)
                    {
                        // The same transcoded path as the loaded image keeps the current image and
                        // cache; only a different path reloads.
                        if (this.image == null || !this.image.Url.Equals(newImage.TranscodedFilePath))
                        {
                            this.mappingValid = false;
                            this.pixels = null;
                            this.ReleaseImage();

                            this.image = new YPD(newImage.TranscodedFilePath);
                            this.image.K();
                        }
                    }
                }
                else
                {
                    // An unusable item clears the image, so DoRender returns false until a valid
                    // one arrives.
                    lock (this.syncRoot)
                    {
                        this.mappingValid = false;
                        this.pixels = null;
                        this.ReleaseImage();
                    }
                }
            }
            else if (property.Description == MediaImageEffect.PropertyBlackThreshold)
            {
                this.blackThreshold = this.GetPropertyValue(MediaImageEffect.PropertyBlackThreshold) / 100;
            }
            else if (property.Description == MediaImageEffect.PropertyGammaRed)
            {
                this.gammaRed = this.GetPropertyValue(MediaImageEffect.PropertyGammaRed);
                this.gammaTableRed = RenderEffectImpl<Vector2D, ProPhotoColor>.CreateGammaTable(this.gammaRed, GammaTableSteps);
            }
            else if (property.Description == MediaImageEffect.PropertyGammaGreen)
            {
                this.gammaGreen = this.GetPropertyValue(MediaImageEffect.PropertyGammaGreen);
                this.gammaTableGreen = RenderEffectImpl<Vector2D, ProPhotoColor>.CreateGammaTable(this.gammaGreen, GammaTableSteps);
            }
            else if (property.Description == MediaImageEffect.PropertyGammaBlue)
            {
                this.gammaBlue = this.GetPropertyValue(MediaImageEffect.PropertyGammaBlue);
                this.gammaTableBlue = RenderEffectImpl<Vector2D, ProPhotoColor>.CreateGammaTable(this.gammaBlue, GammaTableSteps);
            }
        }

        protected override unsafe bool DoRender(long position, long length, int buffHndl, IValueBuffer<ProPhotoColor> result)
        {
            YPD currentImage;
            ProPhotoColor[,] currentPixels;
            int columns = 0;
            int rows = 0;

            // Image, cache and size are captured together under the lock, so an image swap from
            // another thread cannot pair one image's pixels with another's dimensions.
            lock (this.syncRoot)
            {
                currentImage = this.image;
                currentPixels = this.pixels;
                if (currentImage != null)
                {
                    columns = currentImage.Width;
                    rows = currentImage.Height;
                }
            }

            // Returns false, leaving result untouched, when there is no image, no cache yet or no
            // mapping.
            if (currentImage != null && currentPixels != null)
            {
                if (this.columnIndices != null && this.rowIndices != null)
                {
                    // The index pointers start at buffHndl, so element i of result uses the
                    // mapping for point buffHndl + i.
                    fixed (ProPhotoColor* colors = result.Data)
                    fixed (int* columnPtr = &this.columnIndices[buffHndl])
                    fixed (int* rowPtr = &this.rowIndices[buffHndl])
                    {
                        for (int i = 0, l = result.Length; i < l; i++)
                        {
                            var column = columnPtr[i];
                            var row = rowPtr[i];

                            // An index outside the image gives transparent black.
                            if ((column >= 0) && (column < columns) &&
                                (row >= 0) && (row < rows))
                            {
                                colors[i] = currentPixels[row, column];

                                // A gamma within 0.001 of 1 is skipped, leaving the channel as
                                // read.
                                if (System.Math.Abs(this.gammaRed - 1D) > 0.001)
                                {
                                    colors[i].R = this.GetGammaCorrectedValue(ref this.gammaTableRed, colors[i].R, this.gammaRed);
                                }

                                if (System.Math.Abs(this.gammaGreen - 1D) > 0.001)
                                {
                                    colors[i].G = this.GetGammaCorrectedValue(ref this.gammaTableGreen, colors[i].G, this.gammaGreen);
                                }

                                if (System.Math.Abs(this.gammaBlue - 1D) > 0.001)
                                {
                                    colors[i].B = this.GetGammaCorrectedValue(ref this.gammaTableBlue, colors[i].B, this.gammaBlue);
                                }

                                // Checked after gamma, on the corrected mean of R, G and B; alpha
                                // is kept.
                                if (this.blackThreshold > 0D)
                                {
                                    if (((colors[i].R + colors[i].G + colors[i].B) / 3F) < this.blackThreshold)
                                    {
                                        colors[i].R = 0F;
                                        colors[i].G = 0F;
                                        colors[i].B = 0F;
                                    }
                                }
                            }
                            else
                            {
                                colors[i].R = 0F;
                                colors[i].G = 0F;
                                colors[i].B = 0F;
                                colors[i].A = 0F;
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        protected override void DoUpdateTargetPositions(Vector2D[] transformedPoints)
        {
            // Keeps only a reference and marks the mapping stale; Prepare computes indices from
            // it.
            this.transformedPoints = transformedPoints;
            this.mappingValid = false;
        }

        protected override void DoUpdateSize(Vector2D inSize)
        {
            // E.g. 1920×1080 gives 1.777…; a ratio equal within double.Epsilon keeps the current
            // mapping.
            var ratio = inSize.X / inSize.Y;
            if (System.Math.Abs(this.aspectRatio - ratio) > double.Epsilon)
            {
                this.aspectRatio = ratio;
                this.mappingValid = false;
            }
        }

        private void ReleaseImage()
        {
            // Calls afi() on the image before dropping the reference; does nothing when no image
            // is loaded.
            if (this.image != null)
            {
                this.image.afi();
                this.image = null;
            }
        }

        private void UpdatePixelMapping(Vector2D[] inTransformedPoints)
        {
            if (!this.mappingValid)
            {
                if (inTransformedPoints != null)
                {
                    if (this.image != null)
                    {
                        // Largest column and row index. NPD.K receives them by ref with the aspect
                        // ratio and may replace them, and offX and offY center the resulting span
                        // in the image. E.g. width 1001 gives 1000; if it comes back as 800, offX
                        // is 100 and X from 0 to 1 maps to columns 100 to 900.
                        double columns = this.image.Width - 1;
                        double rows = this.image.Height - 1;

                        NPD.K(this, this.aspectRatio, ref columns, ref rows);

                        var offX = (this.image.Width - 1 - columns) / 2D;
                        var offY = (this.image.Height - 1 - rows) / 2D;

                        var l = inTransformedPoints.Length;

                        this.columnIndices = new int[l];
                        this.rowIndices = new int[l];

                        for (var i = 0; i < l; i++)
                        {
                            var pos = inTransformedPoints[i];

                            // Rounded to the nearest index, with Y flipped: pos.Y 0 maps to the
                            // last row of the span and 1 to the first. E.g. image 1001×501 with an
                            // unchanged span and pos (0.5, 0.25) gives column 500 and row 375.
                            this.columnIndices[i] = (int)System.Math.Round(offX + (pos.X * columns));
                            this.rowIndices[i] = (int)System.Math.Round(offY + ((1D - pos.Y) * rows));
                        }

                        // Set only here, once indices exist for every point.
                        this.mappingValid = true;
                    }
                }
            }
        }
    }
}
