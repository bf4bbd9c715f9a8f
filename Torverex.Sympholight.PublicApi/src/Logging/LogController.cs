/*
 * Serves the instance's log messages and log statistics over HTTP to users holding one of two
 * roles, and lets them reset the statistics. Every action reads from the
 * LoggingInformationProvider of the injected InstanceRepositoryPool. The configuration is
 * consulted on each message request to decide whether debug entries may be returned. Responses are
 * JSON, and errors go through ApiResponse.
 */
using System;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Torverex.Sympholight.PublicApi.Logging
{
    /// <summary>
    /// Routed under api/log. Every action requires the Administrator or ProjectMaintainer role.
    /// </summary>
    [ApiController]
    [RequireUserRoles("Administrator", "ProjectMaintainer")]
    [Route("api/[controller]")]
    public sealed class LogController : Controller
    {
        /// <summary>
        /// Source of all log data and statistics.
        /// </summary>
        private readonly InstanceRepositoryPool _localPool;
        /// <summary>
        /// Read on each request to check the Log:IsDebugEnabled switch.
        /// </summary>
        private readonly IConfiguration _configuration;

        public LogController(InstanceRepositoryPool localPool, IConfiguration configuration)
        {
            _localPool = localPool;
            _configuration = configuration;
        }

        /// <summary>
        /// Gets a number of recent log messages from the instance.
        /// </summary>
        /// <param name="count">Amount of messages</param>
        /// <param name="maxAge">Maximum age</param>
        /// <param name="minimumLevel">Minimum log level that will be returned (older messages only)</param>
        /// <returns>A list of log messages in the instance</returns>
        [HttpGet]
        [Route("messages")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(LogMessageInfo[]), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult GetLogMessages([FromQuery] int? count, [FromQuery] int? maxAge, [FromQuery] StringSerializedLogLevel? minimumLevel)
        {
            TimeSpan connectionAge;

            try
            {
                // A missing maxAge falls back to a fixed 315360000 seconds. Any conversion failure
                // is answered with 400 and the invalid-format message.
                connectionAge = TimeSpan.FromSeconds(maxAge ?? 315360000);
            }
            catch (Exception)
            {
                return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);
            }

            // The key resolves to "Log:IsDebugEnabled" and defaults to true when absent, so debug
            // filtering applies only when it is explicitly set to false.
            if (!_configuration.GetValue($"Log{ConfigurationPath.KeyDelimiter}IsDebugEnabled", true))
            {
                // With debug disabled, the provider gets a null count, so Debug entries are
                // removed first and Take applies the limit afterwards. For example, count=10
                // yields up to 10 non-debug messages, even if the provider's first ten included
                // debug ones.
                return count.HasValue
                    ? Json(_localPool.LoggingInformationProvider
                        .GetLastMessages(null, connectionAge, (DistributedDataLogLevel?)minimumLevel).Where(x=>x.LogLevel!= DistributedDataLogLevel.Debug)
                        .Select(m => new LogMessageInfo(m)).Take(count.Value))
                    : Json(_localPool.LoggingInformationProvider
                        .GetLastMessages(null, connectionAge, (DistributedDataLogLevel?)minimumLevel).Where(x => x.LogLevel != DistributedDataLogLevel.Debug)
                        .Select(m => new LogMessageInfo(m)));

            } else
            {
                // Debug allowed: count, age and minimum level all pass straight to the provider,
                // which does the limiting itself.
                return Json(_localPool.LoggingInformationProvider
                    .GetLastMessages(
                        count: count,
                        maxConnectionAge: connectionAge,
                        minimumLevel: (DistributedDataLogLevel?)minimumLevel)
                    .Select(m => new LogMessageInfo(m)));
            }
        }

        /// <summary>
        /// Gets statistical information about the instance's logs.
        /// </summary>
        /// <returns>Information about this instance's logs</returns>
        [HttpGet]
        [Route("statistics")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(LogStatisticsInfo), 200)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public ActionResult<LogStatisticsInfo> GetStatistics()
        {
            // The wrapper reads the counters from the provider when it is serialized.
            return Json(new LogStatisticsInfo(_localPool.LoggingInformationProvider));
        }

        /// <summary>
        /// Resets all logged statistics in this instance.
        /// </summary>
        [HttpPost]
        [Route("reset")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), 200)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult Reset()
        {
            // Clears the provider's logged statistics; the response is always 200 with the success
            // message.
            _localPool.LoggingInformationProvider.Reset();
            
            return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
        }
    }
}
