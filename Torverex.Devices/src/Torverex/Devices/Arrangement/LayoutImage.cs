/*
 * A layout design element that shows an image, holding its source and original width and height
 * with depth fixed at zero. The two constructors differ only in whether the ID is freshly
 * generated or supplied. Source changes go through the base ChangeProperty with
 * ImageSourceChanged, and 3D resizing is turned off.
 */
using System;
using Torverex.Contracts.Internal.EventArgs;


namespace Torverex.Devices.Arrangement
{
    public class LayoutImage : LayoutDesignElement
    {
        /// <summary>
        /// _width, _height and _depth are inherited fields; this constructor gives the image a new
        /// Guid.
        /// </summary>
        public LayoutImage(Layout layout, string text, string comment, string imageSource, double originalWidth, double originelHeight, double posX = 0.0, double posY = 0.0, double posZ = 0.0, double rotZ = 0.0, double rotY = 0.0, double rotX = 0.0) :
            base(layout, Guid.NewGuid(), text, comment, posX, posY, posZ, rotZ, rotY, rotX)
        {
            _imageSource = imageSource;
            _width = originalWidth;
            _height = originelHeight;
            _depth = 0.0;
        }

        /// <summary>
        /// Same as the constructor above, but keeps the supplied id.
        /// </summary>
        public LayoutImage(Layout layout, string text, string comment, string imageSource, double originalWidth, double originelHeight, Guid id, double posX = 0.0, double posY = 0.0, double posZ = 0.0, double rotZ = 0.0, double rotY = 0.0, double rotX = 0.0) :
            base(layout, id, text, comment, posX, posY, posZ, rotZ, rotY, rotX)
        {
           _imageSource = imageSource;
            _width = originalWidth;
            _height = originelHeight;
            _depth = 0.0;
        }

        private string _imageSource;
        /// <summary>
        /// Static, so one counter is shared by every image; it starts at 1.
        /// </summary>
        public static int NextFreeNumber = 1;
        
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                // Passes the field by reference together with ImageSourceChanged to the base
                // helper.
                ChangeProperty(ref _imageSource, ImageSourceChanged, value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The source is cleared before the base disposal runs.
            _imageSource = String.Empty;

           base.Dispose(disposing);
        }

        public override bool CanResize3D => false;

        public event EventHandler<ValueChangedEventArgs<String>> ImageSourceChanged;

    }
}
