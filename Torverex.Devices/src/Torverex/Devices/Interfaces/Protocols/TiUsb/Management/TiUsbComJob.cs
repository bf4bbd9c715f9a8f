namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Implements a device communication job. Primarily useful to make operations busy safe.
    /// </summary>
    public class TiUsbComJob
    {
        /// <summary>
        /// Holds the job type.
        /// </summary>
        private readonly ComJobType _jobType;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="jobType">The job type supplied.</param>
        protected TiUsbComJob(ComJobType jobType)
        {
            _jobType = jobType;
        }

        /// <summary>
        /// Comjobs we support.
        /// </summary>
        public enum ComJobType
        {
            DmxOut,
            DmxIn,
            RdmOut,
            RdmIn,
            IoOut,
            IoIn,
            DisplayText
        }
    }
}
