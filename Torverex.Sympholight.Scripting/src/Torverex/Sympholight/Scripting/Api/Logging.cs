/*
 * Exposes the scripting runtime's log to scripts. Each severity method checks the license for that
 * method and forwards the message to ScriptingRuntime.Instance.Log with a fixed severity. Log
 * takes the severity from the caller. The notify flag is passed through unchanged.
 */
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Logging;
using License;
using License.Attributes;
namespace Torverex.Sympholight.Scripting.Api;

[ScriptLicenseAttribute(LicenseOptions.Full)]
internal sealed class Logging : ILogging
{
	public int MaxLogEntriesCount
	{
		get
		{
			// The value is read from the runtime on every access and is never cached here.
			ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingRuntime.Instance.MaxLogEntriesCount;
		}
	}

	public void Info(string message, bool notify = false)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		ScriptingRuntime.Instance.Log(message, LogSeverity.INFO, notify);
	}

	public void Debug(string message, bool notify = false)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		ScriptingRuntime.Instance.Log(message, LogSeverity.DEBUG, notify);
	}

	public void Error(string message, bool notify = false)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		ScriptingRuntime.Instance.Log(message, LogSeverity.ERROR, notify);
	}

	public void Fatal(string message, bool notify = false)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		ScriptingRuntime.Instance.Log(message, LogSeverity.FATAL, notify);
	}

	public void Warn(string message, bool notify = false)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		ScriptingRuntime.Instance.Log(message, LogSeverity.WARN, notify);
	}

	public void Log(string message, LogSeverity severity = LogSeverity.INFO, bool notify = false)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		ScriptingRuntime.Instance.Log(message, severity, notify);
	}

	public ILogEntry[] GetLogs()
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		// ToArray copies the runtime's events into a new array, so later logging does not change
		// an array a script already holds.
		return Enumerable.ToArray(ScriptingRuntime.Instance.GetEvents());
	}

	public ILogEntry[] GetLogsBySeverity(LogSeverityFilter severityFilter)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		// The runtime applies the filter, and the result is copied into a new array just like
		// GetLogs.
		return Enumerable.ToArray(ScriptingRuntime.Instance.GetEvents(severityFilter));
	}
}
