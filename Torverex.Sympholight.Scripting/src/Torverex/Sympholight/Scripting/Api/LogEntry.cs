/*
 * Carries one log record for scripts as a value that cannot be changed from outside: the internal
 * constructor fills every property once, and the private setters keep other classes from changing
 * them afterwards.
 */
using Torverex.Contracts.Logging;
using Torverex.License.Contracts.Internal;
using License.Attributes;
using System;

namespace Torverex.Sympholight.Scripting.Api {
    [ScriptLicense(LicenseOptions.None)]
    internal sealed class LogEntry : ILogEntry {

		internal LogEntry(LogSeverity severity, DateTime time, bool notify, string message, string category) {

			Severity = severity;
			TimeStamp = time;
			Notify = notify;
			Message = message;
			// The category argument is stored as Context.
			Context = category;

		}

		#region ILogEntry Members

		public LogSeverity Severity { get; private set; }

		public DateTime TimeStamp { get; private set; }

		public bool Notify { get; private set; }


		public string Context { get; private set; }

		public string Message { get; private set; }

		#endregion
	}
}
