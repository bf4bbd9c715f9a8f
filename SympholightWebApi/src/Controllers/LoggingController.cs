using System;
using System.Linq;
using System.Net;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Providers;
using Torverex.License.Contracts.Internal;
using License.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Entities;

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// Read access to the log buffer; requires the Advanced license option.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    [RestLicense(LicenseOptions.Advanced)]
    public class LoggingController : ControllerBase
    {
        private readonly ILogAccessProvider _logAccessProvider;
        
        public LoggingController(ILogAccessProvider logAccessProvider)
        {
            if (logAccessProvider == null)
            {
                throw new ArgumentNullException(nameof(logAccessProvider));
            }
            _logAccessProvider = logAccessProvider;
        }
        
        /// <summary>
        /// Gets the content of the message buffer of the logger.
        /// </summary>
        /// <param name="severity">The minimum severity of all log entries returned.</param>
        /// <param name="skip">Skips the first n log entries. By default first starts at the oldest log entry available.</param>
        /// <param name="limit">Returns only the first n elements.</param>
        /// <returns>An array of <see cref="LogEntry"/> instances.</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LogEntry[]))]
        public ActionResult<LogEntry[]> Get(
            [FromQuery] LogSeverityFilter[] severity,
            int skip, int limit)
        {
            // A negative skip is treated as 0.
            skip = skip < 0 ? 0 : skip;
            // A limit of 0 or less means "no limit": the buffer capacity is the most entries that
            // can exist.
            limit = limit <= 0 ? _logAccessProvider.MaxLogEntriesCount : limit;
            
            // Severity filters are flags ORed together; with no severity in the query the filter
            // stays Nothing.
            var filter = LogSeverityFilter.Nothing;
            for (var i = 0; i < severity.Length; i++)
            {
                filter |= severity[i];
            }
            
            // Skip and Take apply after filtering, so paging counts only matching entries,
            // starting from the oldest.
            var entries = _logAccessProvider.GetEvents(filter)
                .Select(logEntry => new LogEntry(logEntry))
                .Skip(skip)
                .Take(limit);
            return Ok(entries.ToArray());
        }
        
        /// <summary>
        /// Gets log stats. This provides information about the number of entries of each severity
        /// as well as the first and the last log entry within the buffer.
        /// </summary>
        [HttpGet("stats")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LogStats))]
        public ActionResult<LogStats> GetStats()
        {
            // The whole buffer is fetched once and reused for counts and first/last, so all stats
            // describe the same snapshot.
            var events = _logAccessProvider.GetEvents();
            var counts = events.GroupBy(entry => entry.Severity)
                .Select(group => (Severity: group.Key, Count: group.Count()));
            // With an empty buffer both timestamps fall back to the current time instead of
            // failing on First/Last.
            var firstEntry = events.Count > 0 ? events.First().TimeStamp : DateTime.Now;
            var lastEntry = events.Count > 0 ? events.Last().TimeStamp : DateTime.Now;
            var stats = new LogStats
            {
                MaxEntries = _logAccessProvider.MaxLogEntriesCount,
                TotalEntries = events.Count,                
                FirstEntry = firstEntry,
                LastEntry = lastEntry
            };
            foreach (var (severity, count) in counts)
            {
                switch (severity)
                {
                    case LogSeverity.Fatal:
                        stats.FatalEntries = count;
                        break;
                    case LogSeverity.Error:
                        stats.ErrorEntries = count;
                        break;
                    case LogSeverity.Warning:
                        stats.WarningsEntries = count;
                        break;
                    case LogSeverity.Info:
                        stats.InfoEntries = count;
                        break;
                    // Every severity not listed above, not only Debug, is counted as a debug
                    // entry; a severity absent from the buffer leaves its count at the default.
                    default:
                        stats.DebugEntries = count;
                        break;
                }
            }

            return Ok(stats);
        }
    }
}
