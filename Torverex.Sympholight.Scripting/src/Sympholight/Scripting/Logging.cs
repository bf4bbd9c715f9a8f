/*
 * Gives scripts a logging facade in which every member first checks the scripting license and then
 * forwards to Component.Instance. A member either writes a message with a fixed or chosen severity
 * or reads back stored log entries. Info, Debug, Error, Fatal and Warn differ only in the severity
 * they pass. The notify flag is forwarded unchanged and defaults to false.
 */
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Logging;
using Torverex.License;
using Torverex.License.Contracts.Internal;

namespace Sympholight.Scripting
{
    [LicenseOptions(LicenseOptions.None)]
    internal sealed class Logging : ILogging
    {
        /// <summary>
        /// This property is read-only here, and the limit itself is held by the component.
        /// </summary>
        public int MaxLogEntriesCount
        {
            get
            {
                Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return Component.Instance.MaxLogEntriesCount;
            }
        }

        #region public methods

        #region Info
        public void Info(string message, bool notify = false)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            Component.Instance.Log(message, LogSeverity.Information, notify);
        }
        #endregion Info

        #region Debug
        public void Debug(string message, bool notify = false)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            Component.Instance.Log(message, LogSeverity.Debug, notify);
        }
        #endregion Debug

        #region Error
        public void Error(string message, bool notify = false)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            Component.Instance.Log(message, LogSeverity.Error, notify);
        }
        #endregion Error

        #region Fatal
        public void Fatal(string message, bool notify = false)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            Component.Instance.Log(message, LogSeverity.Fatal, notify);
        }
        #endregion Fatal

        #region Warn
        public void Warn(string message, bool notify = false)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            Component.Instance.Log(message, LogSeverity.Warn, notify);
        }
        #endregion Warn

        #region Log
        /// <summary>
        /// This is the general form of the severity helpers; when no severity is given it logs as
        /// Information, exactly like Info.
        /// </summary>
        public void Log(string message, LogSeverity severity = LogSeverity.Information, bool notify = false)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            Component.Instance.Log(message, severity, notify);
        }
        #endregion Log

        #region GetLogs
        public ILogEntry[] GetLogs()
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // ToArray copies the events into a new array, so later log writes do not add to what
            // the caller received.
            return Component.Instance.GetEvents().ToArray();
        }

        public ILogEntry[] GetLogsBySeverity(LogSeverityFilter severityFilter)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The component's GetEvents overload does the filtering, and the result is copied into
            // a new array in the same way as GetLogs.
            return Component.Instance.GetEvents(severityFilter).ToArray();
        }

        #endregion GetLogs

        #endregion public methods
    }
}
