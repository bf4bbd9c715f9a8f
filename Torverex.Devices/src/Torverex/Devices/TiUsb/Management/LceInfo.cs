namespace Torverex.Devices.TiUsb.Management
{
    /// <summary>
    /// Implements the status info of the LCE class.
    /// </summary>
    internal sealed class LceInfo : IDisplayInfo
    {
        /// <summary>
        /// Store the number of endpoints supported by this device.
        /// </summary>
        private int _nEndpoints;

        /// <summary>
        /// Store the sending FPS.
        /// </summary>
        private float _outputFps;

        /// <summary>
        /// Store the receiving FPS.
        /// </summary>
        private float _previewFps;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LceInfo() : base()
        {

        }

        /// <summary>
        /// Endpoint count.
        /// </summary>
        public int EndpointsCount
        {
            get { return _nEndpoints; }
            set { _nEndpoints = value; }
        }

        /// <summary>
        /// Output FPS info.
        /// </summary>
        public float OutputFps
        {
            get { return _outputFps; }
            set { _outputFps = value; }
        }

        /// <summary>
        /// Preview FPS info.
        /// </summary>
        public float PreviewFps
        {
            get { return _previewFps; }
            set { _previewFps = value; }
        }

        public string ToDisplayText()
        {
            // The counts are left-aligned in 10 columns and, unlike the label, not truncated.
            return DisplayPage.PadAndTruncate("LCE") + ":" + string.Format("{0,-10}", EndpointsCount) + ":" + string.Format("{0,-10}", OutputFps) + ":" + string.Format("{0,-10}", PreviewFps);
        }
    }
}
