/*
 * Lets scripts write to and read from the application log through the LogAccessProvider in
 * ScriptServiceLocator, after a license check on each member. The severity-named methods fix the
 * severity, Log takes it as a parameter that defaults to Info, and the notify flag is passed
 * through untouched. Reads return arrays built from the provider's events.
 */
using Torverex.Contracts.Internal;
using Torverex.Contracts.Logging;
using Torverex.Sympholight.Scripting.Management;
using License;
using License.Attributes;
using System.Linq;
using Torverex.License.Contracts.Internal;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Providers
{
    [ScriptLicense(LicenseOptions.NoLicense)]
    sealed internal class Logging : ILogging
    {
        public int MaxLogEntriesCount
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
                // Read from the provider on each access; this class does not enforce the limit
                // itself.
                return ScriptServiceLocator.LogAccessProvider.MaxLogEntriesCount;
            }
        }

        public void Info(string message, bool notify = false)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // Behaves the same as calling Log with only a message, since Info is Log's default
            // severity.
            ScriptServiceLocator.LogAccessProvider.Log(message, LogSeverity.Info, notify);
        }

        public void Debug(string message, bool notify = false)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.LogAccessProvider.Log(message, LogSeverity.Debug, notify);
        }

        public void Error(string message, bool notify = false)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.LogAccessProvider.Log(message, LogSeverity.Error, notify);
        }

        public void Fatal(string message, bool notify = false)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.LogAccessProvider.Log(message, LogSeverity.Fatal, notify);
        }

        public void Warn(string message, bool notify = false)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.LogAccessProvider.Log(message, LogSeverity.Warn, notify);
        }

        public void Log(string message, LogSeverity severity = LogSeverity.Info, bool notify = false)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // The message, including null or empty text, goes to the provider without any check
            // here.
            ScriptServiceLocator.LogAccessProvider.Log(message, severity, notify);
        }

        public ILogEntry[] GetLogs()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // ToArray takes a snapshot, so entries logged after this call do not appear in the
            // returned array.
            return ScriptServiceLocator.LogAccessProvider.GetEvents().ToArray();
        }

        public ILogEntry[] GetLogsBySeverity(LogSeverityFilter severityFilter)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // The filter is passed straight to the provider, and the filtering happens there, not
            // in this class.
            return ScriptServiceLocator.LogAccessProvider.GetEvents(severityFilter).ToArray();
        }
    }
}
