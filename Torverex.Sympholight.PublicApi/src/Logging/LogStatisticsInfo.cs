using Torverex.DistributedData;

namespace Torverex.Sympholight.PublicApi.Logging
{
    /// <summary>
    /// Each counter is read live from the provider whenever it is serialised, so the values reflect
    /// the time of the request and drop after a reset.
    /// </summary>
    public class LogStatisticsInfo
    {
        private readonly IDistributedLoggingInformationProvider _informationProvider;

        public LogStatisticsInfo(IDistributedLoggingInformationProvider informationProvider)
        {
            _informationProvider = informationProvider;
        }

        /// <summary>
        /// Emergency situations including critical errors that may corrupt system integrity
        /// </summary>
        public int CriticalMessages => _informationProvider.CriticalMessages;

        /// <summary>
        /// Errors which do not corrupt system integrity
        /// </summary>
        public int ErrorMessages => _informationProvider.ErrorMessages;

        /// <summary>
        /// Maybe indication for faulty operation
        /// </summary>
        public int WarningMessages => _informationProvider.WarningMessages;

        /// <summary>
        /// Control points (start / validation / stop)
        /// </summary>
        public int InformationMessages => _informationProvider.InformationMessages;

        /// <summary>
        /// Messages that help to trace the execution path (very talkative, useful only in very rare cases)
        /// </summary>
        public int DebugMessages => _informationProvider.DebugMessages;
    }
}
