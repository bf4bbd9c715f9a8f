using System;
using System.IO;
using System.Threading;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using log4net;
using Model = Torverex.Content.Model;
using RuntimeContent = Torverex.Content.Model.RuntimeContent;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    /// <summary>
    /// Represents a media image effect implementation.
    /// </summary>
    internal sealed class MediaImageEffectImpl : RenderEffectImpl<Vector2D, ProPhotoColor>
    {
        /// <summary>
        /// The image data.
        /// </summary>
        private ProPhotoColor[,] _imageData;

        /// <summary>
        /// The image reader.
        /// </summary>
        private ImageReader _imageReader;

        /// <summary>
        /// Indicates if the mapping is valid.
        /// </summary>
        private bool _mappingValid;

        /// <summary>
        /// The array of x offsets.
        /// </summary>
        private int[] _offsetX;

        /// <summary>
        /// The array of y offsets.
        /// </summary>
        private int[] _offsetY;

        /// <summary>
        /// The array of target positions.
        /// </summary>
        private Vector2D[] _positions;

        /// <summary>
        /// The ratio.
        /// </summary>
        private double _ratio;

        /// <summary>
        /// Lock for image access.
        /// </summary>
        private readonly object _imageLock = new object();

        /// <summary>
        /// Red gamma value.
        /// </summary>
        private double _gammaRed = 1.0;

        /// <summary>
        /// Green gamma value.
        /// </summary>
        private double _gammaGreen = 1.0;

        /// <summary>
        /// Blue gamma value.
        /// </summary>
        private double _gammaBlue = 1.0;

        /// <summary>
        /// Black threshold value.
        /// </summary>
        private double _blackThreshold;

        /// <summary>
        /// Gamma tables.
        /// </summary>
        private float[] _gammaTableRed;
        private float[] _gammaTableGreen;
        private float[] _gammaTableBlue;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaImageEffectImpl" /> class.
        /// </summary>
        /// <param name="owner">The owner of the content object implementation.</param>
        /// <param name="id">The render effect ID.</param>
        /// <param name="bufferManager">The buffer manager for the color buffer.</param>
        /// <param name="mediaManager">The media manager.</param>
        /// <param name="designTimeObjectIdentificator">The identification of the design time object that defines the instance's initial state.</param>
        public MediaImageEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, MediaManager mediaManager, object designTimeObjectIdentificator)
            : base(owner, Model.ColorEffects.Effects.MediaImageEffect.Type, id, bufferManager, designTimeObjectIdentificator)
        {
            if (mediaManager == null) throw new ArgumentNullException();
        }

        /// <summary>
        /// Prepares the content object implementation for the next frame.
        /// </summary>
        /// <param name="time">The current time.</param>
        /// <param name="length">The length of the time span to prepare.</param>
        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);

            // ReSharper disable InconsistentNaming
            lock (_imageLock)
            {
                // ReSharper restore InconsistentNaming
                if (!_mappingValid)
                {
                    // Offsets are rebuilt before the image is converted. On the frame an image
                    // first arrives, the offsets therefore come from the reader's size while
                    // _imageData may still be null.
                    UpdateOffsets(_positions);
                }

                // Converting from the reader is deferred to Prepare. It runs only once per loaded
                // image, because a change of image resets _imageData to null. If the reader has no
                // data yet, this is retried on the next Prepare.
                if (_imageData == null && _imageReader != null)
                {
                    byte[,,] imageData = _imageReader.Data;
                    if (imageData != null)
                    {
                        int width = _imageReader.Width;
                        int height = _imageReader.Height;

                        _imageData = new ProPhotoColor[height, width];

                        // Determine number of channels based on data length
                        if (width * height * 3 == imageData.Length)
                        {
                            // 3 channels (RGB)
                            for (int y = 0; y < height; y++)
                            {
                                for (int x = 0; x < width; x++)
                                {
                                    _imageData[y, x] = new ProPhotoColor(
                                        imageData[y, x, 0],
                                        imageData[y, x, 1],
                                        imageData[y, x, 2]);
                                }
                            }
                        }
                        else if (width * height * 4 == imageData.Length)
                        {
                            // 4 channels (RGBA)
                            for (int y = 0; y < height; y++)
                            {
                                for (int x = 0; x < width; x++)
                                {
                                    _imageData[y, x] = new ProPhotoColor(
                                        imageData[y, x, 0],
                                        imageData[y, x, 1],
                                        imageData[y, x, 2],
                                        imageData[y, x, 3]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the implementation should release all internally used resources.
        /// </summary>
        protected override void OnDestroy()
        {
            // The image is released before the base teardown.
            ReleaseImage();
            base.OnDestroy();
        }

        /// <summary>
        /// Initializes the content object implementation.
        /// </summary>
        /// <param name="specification">The specification definition that contains the initial configuration for the content object.</param>
        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // A reader left over from an earlier initialisation is released before the properties
            // are read. Only a valid image item whose transcoded file exists gets a new one.
            ReleaseImage();

            _gammaRed = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaRed);
            _gammaGreen = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaGreen);
            _gammaBlue = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaBlue);
            // Gamma tables are rebuilt whenever a gamma changes, so DoRender only looks values up.
            // Tables are replaced whole, never edited in place.
            _gammaTableRed = CreateGammaTable(_gammaRed, GammaTableSteps);
            _gammaTableGreen = CreateGammaTable(_gammaGreen, GammaTableSteps);
            _gammaTableBlue = CreateGammaTable(_gammaBlue, GammaTableSteps);
            _blackThreshold = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyBlackThreshold) / 100.0;

            IMediaLibraryImageItemInternal mediaLibraryImageItem = specification.GetPropertyValue<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal>(Model.ColorEffects.Effects.MediaImageEffect.PropertyImage);
            // The item is read from the specification, not through GetPropertyValue like the gamma
            // values above.
            if (mediaLibraryImageItem != null && mediaLibraryImageItem.Category == MediaFileType.Image && File.Exists(mediaLibraryImageItem.TranscodedFilePath))
            {
                _mappingValid = false;
                _imageData = null;
                ReleaseImage();
                _imageReader = new ImageReader(mediaLibraryImageItem.TranscodedFilePath);
                _imageReader.Load();
            }
        }

        /// <summary>
        /// Called when a runtime content object's property value has changed.
        /// </summary>
        /// <param name="property">A reference to the property.</param>
        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // A change of ratio only invalidates the mapping. Offsets are rebuilt lazily in
            // Prepare under the lock.
            if (ReferenceEquals(property.Description, Model.ColorEffects.AspectRatioAdaptable.PropertyRatio))
            {
                _mappingValid = false;
                return;
            }

            if (ReferenceEquals(property.Description, Model.ColorEffects.Effects.MediaImageEffect.PropertyImage))
            {
                IMediaLibraryImageItemInternal mediaLibraryImageItem = property.Value as IMediaLibraryImageItemInternal;
                if (mediaLibraryImageItem != null && mediaLibraryImageItem.Category == MediaFileType.Image && File.Exists(mediaLibraryImageItem.TranscodedFilePath))
                {
                    // ReSharper disable InconsistentNaming
                    lock (_imageLock)
                    {
                        // ReSharper restore InconsistentNaming
                        if (_imageReader == null || !_imageReader.Url.Equals(mediaLibraryImageItem.TranscodedFilePath))
                        {
                            _mappingValid = false;
                            _imageData = null;
                            ReleaseImage();
                            _imageReader = new ImageReader(mediaLibraryImageItem.TranscodedFilePath);
                            _imageReader.Load();
                        }
                    }
                }
                else
                {
                    // ReSharper disable InconsistentNaming
                    lock (_imageLock)
                    {
                        // ReSharper restore InconsistentNaming
                        _mappingValid = false;
                        _imageData = null;
                        ReleaseImage();
                    }
                }
                return;
            }

            if (ReferenceEquals(property.Description, Model.ColorEffects.Effects.MediaImageEffect.PropertyBlackThreshold))
            {
                _blackThreshold = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyBlackThreshold) / 100.0;
                return;
            }

            if (ReferenceEquals(property.Description, Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaRed))
            {
                _gammaRed = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaRed);
                _gammaTableRed = CreateGammaTable(_gammaRed, GammaTableSteps);
                return;
            }

            if (ReferenceEquals(property.Description, Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaGreen))
            {
                _gammaGreen = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaGreen);
                _gammaTableGreen = CreateGammaTable(_gammaGreen, GammaTableSteps);
                return;
            }

            if (ReferenceEquals(property.Description, Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaBlue))
            {
                _gammaBlue = GetPropertyValue<double, double>(Model.ColorEffects.Effects.MediaImageEffect.PropertyGammaBlue);
                _gammaTableBlue = CreateGammaTable(_gammaBlue, GammaTableSteps);
                return;
            }
        }

        /// <summary>
        /// Renders the implementation.
        /// </summary>
        /// <param name="position">The current time position in the time span to be rendered.</param>
        /// <param name="length">The length of the time span to be rendered.</param>
        /// <param name="startChannel">The start render channel.</param>
        /// <param name="values">The value buffer that will be updated by this render effect implementation.</param>
        /// <returns>True if the number of values in the value buffer has been changed, otherwise false.</returns>
        protected override bool DoRender(long position, long length, int startChannel, IValueBuffer<ProPhotoColor> values)
        {
            // Nothing is written and false is returned until Prepare has converted the image and
            // built the offsets, so the first frames after an image change leave the buffer
            // untouched.
            ImageReader imageReader;
            ProPhotoColor[,] imageData;
            int[] imageOffsetsX;
            int[] imageOffsetsY;
            int width = 0;
            int height = 0;
            // ReSharper disable InconsistentNaming
            lock (_imageLock)
            {
                // ReSharper restore InconsistentNaming
                imageReader = _imageReader;
                imageData = _imageData;
                imageOffsetsX = _offsetX;
                imageOffsetsY = _offsetY;
                if (imageReader != null)
                {
                    width = imageReader.Width;
                    height = imageReader.Height;
                }
            }

            if (imageReader != null && imageData != null && imageOffsetsX != null && imageOffsetsY != null)
            {

                // use unsafe mode here to get max. performance
                unsafe
                {
                    fixed (ProPhotoColor* data = values.Data)
                    {
                        // Offsets are indexed from startChannel, so the offset arrays must hold at
                        // least startChannel + values.Length entries. That holds only while they
                        // were built from the same position array the base passes for these
                        // channels.
                        fixed (int* offsetsX = &imageOffsetsX[startChannel])
                        {
                            fixed (int* offsetsY = &imageOffsetsY[startChannel])
                            {
                                for (int i = 0, c = values.Length; i < c; i++)
                                {
                                    int offsetX = offsetsX[i];
                                    int offsetY = offsetsY[i];

                                    // Offsets outside the image are not clamped. Those channels
                                    // get all four components zeroed, alpha included, so fixtures
                                    // off the picture stay dark and transparent.
                                    if ((offsetX >= 0) && (offsetX < width) && (offsetY >= 0) && (offsetY < height))
                                    {
                                        // Copies the cached pixel. Gamma and threshold below then
                                        // change only the output buffer, never _imageData, so the
                                        // cache stays raw across frames.
                                        data[i] = imageData[offsetY, offsetX];

                                        // Apply gamma correction
                                        if (Math.Abs(_gammaRed - 1.0) > 0.001)
                                        {
                                            data[i].R = GetGammaCorrectedValue(ref _gammaTableRed, data[i].R, _gammaRed);
                                        }
                                        if (Math.Abs(_gammaGreen - 1.0) > 0.001)
                                        {
                                            data[i].G = GetGammaCorrectedValue(ref _gammaTableGreen, data[i].G, _gammaGreen);
                                        }
                                        if (Math.Abs(_gammaBlue - 1.0) > 0.001)
                                        {
                                            data[i].B = GetGammaCorrectedValue(ref _gammaTableBlue, data[i].B, _gammaBlue);
                                        }

                                        // Apply black threshold
                                        if (_blackThreshold > 0.0 && (data[i].R + data[i].G + data[i].B) / 3.0f < _blackThreshold)
                                        {
                                            data[i].R = 0.0f;
                                            data[i].G = 0.0f;
                                            data[i].B = 0.0f;
                                        }
                                    }
                                    else
                                    {
                                        data[i].R = 0.0f;
                                        data[i].G = 0.0f;
                                        data[i].B = 0.0f;
                                        data[i].A = 0.0f;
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
        /// Updates the target positions.
        /// </summary>
        /// <param name="positions">The array of target positions.</param>
        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            _positions = positions;
            // The array is kept by reference. Offsets are derived from it in the next Prepare.
            _mappingValid = false;
        }

        /// <summary>
        /// Updates the size.
        /// </summary>
        /// <param name="size">The new size.</param>
        protected override void DoUpdateSize(Vector2D size)
        {
            // A height of zero gives an infinite or NaN ratio. A NaN ratio makes the comparison
            // false, so the mapping is not invalidated.
            double newRatio = size.X / size.Y;
            // Even the smallest change in ratio invalidates the mapping.
            if (Math.Abs(_ratio - newRatio) > double.Epsilon)
            {
                _ratio = newRatio;
                _mappingValid = false;
            }
        }

        /// <summary>
        /// Releases the image.
        /// </summary>
        private void ReleaseImage()
        {
            if (_imageReader != null)
            {
                // Unload comes before dropping the reference so the reader can free its loaded
                // data. Callers that replace the image also null _imageData, so no converted
                // pixels from the old image remain.
                _imageReader.Unload();
                _imageReader = null;
            }
        }

        /// <summary>
        /// Updates the internal offset arrays.
        /// </summary>
        /// <param name="positions">The array of positions.</param>
        private void UpdateOffsets(Vector2D[] positions)
        {
            // UpdateOffsets runs only under _imageLock from Prepare. Without an image reader or
            // positions the offsets stay stale or null, and the mapping stays invalid so it is
            // retried next frame.
            if (!_mappingValid && positions != null && _imageReader != null)
            {
                // Width and height start at the last pixel index, not the pixel count, so a
                // position of exactly 1 lands on the final column or row instead of one past it.
                double width = _imageReader.Width - 1;
                double height = _imageReader.Height - 1;
                // Shrinks width or height in place to match the mapping ratio; the remainder on
                // each side becomes the left and top margins below.
                this.GetRatioDependentSize(_ratio, ref width, ref height);
                double left = (_imageReader.Width - 1 - width) / 2;
                double top = (_imageReader.Height - 1 - height) / 2;

                int count = positions.Length;
                _offsetX = new int[count];
                _offsetY = new int[count];
                for (int i = 0; i < count; i++)
                {
                    Vector2D position = positions[i];

                    // Positions are normalised 0..1 and scaled over the ratio-fitted window, which
                    // is centred by left/top. Example: a 101-pixel-wide image with fitted width 60
                    // gives left 20, so X=0.5 maps to column 50. Results outside the image are
                    // kept and rendered as fully transparent black.
                    _offsetX[i] = (int)Math.Round(left + position.X * width);
                    // Y is flipped because position Y grows upward while image rows grow downward:
                    // Y=1 maps to the top edge of the window, Y=0 to its bottom.
                    _offsetY[i] = (int)Math.Round(top + (1 - position.Y) * height);
                }

                _mappingValid = true;
            }
        }
    }
}
