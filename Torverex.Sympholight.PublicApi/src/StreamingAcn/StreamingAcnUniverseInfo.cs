using Torverex.Model.Dmx.StreamingAcn;
using System.Net;

namespace Torverex.Sympholight.PublicApi.StreamingAcn
{
    /// <summary>
    /// Provides information about a Streaming ACN universe.
    /// </summary>
    public class StreamingAcnUniverseInfo
    {
        #region Fields

        /// <summary>
        /// The universe is referenced, not copied, so every property reflects its current state.
        /// </summary>
        private readonly StreamingAcnUniverse _universe;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="StreamingAcnUniverseInfo"/>.
        /// </summary>
        /// <param name="universe">The instance ot <see cref="StreamingAcnUniverse"/>.</param>
        public StreamingAcnUniverseInfo(StreamingAcnUniverse universe)
        {
            _universe = universe;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the unicast IP address of the device.
        /// </summary>
        public string UnicastIp => new IPAddress(_universe.UnicastIp).ToString();

        /// <summary>
        /// Gets the universe Id of the Streaming ACN universe.
        /// </summary>
        public int UniverseId => _universe.UniverseId;

        /// <summary>
        /// Gets the length of the universe data in bytes.
        /// </summary>
        public int DataLength => _universe.DataLength;

        /// <summary>
        /// Gets a value indicating whether the universe is an input universe.
        /// </summary>
        public bool IsInput => _universe.IsInput;

        #endregion
    }
}
