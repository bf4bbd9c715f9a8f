/*
 * Holds video facts for XML serialization under a VideoInfo root. The public fields become
 * elements, with the Original values kept beside Width, Height and Framerate.
 */
using System;
using System.Xml.Serialization;

namespace Torverex.Content.MediaLibrary
{
    [Serializable, XmlRoot("VideoInfo")]
    public class ExternalVideoInfo
    {
        public string InputFilename;

        public string OutputFilename;

        public double Duration;

        public int Width;

        public int Height;

        public double Framerate;

        public int OriginalWidth;

        public int OriginalHeight;

        public double OriginalFramerate;
    }
}
