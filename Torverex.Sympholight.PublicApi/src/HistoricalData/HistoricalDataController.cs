using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Torverex.DistributedData;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.HistoricalData;

/// <summary>
/// API controller that queries or writes historical data.
/// </summary>
[ApiController]
[RequireUserRoles("Administrator", "ProjectMaintainer")]
[Route("api/history")]
public sealed class HistoricalDataController : Controller
{
    /// <summary>
    /// Every route forwards to this accessor; the controller itself neither parses nor builds the
    /// database format.
    /// </summary>
    private readonly IHistoricalDataAccessor _historicalDataAccessor;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="historicalDataAccessor"><see cref="IHistoricalDataAccessor"/> that receives search queries.</param>
    public HistoricalDataController(IHistoricalDataAccessor historicalDataAccessor)
    {
        _historicalDataAccessor = historicalDataAccessor;
    }

    /// <summary>
    /// Adds a new historical data point. Query parameters starting with "tag" are stored as tags, without that prefix.
    /// </summary>
    /// <param name="value">Value of the data point.</param>
    /// <returns><see cref="StatusCodes.Status202Accepted"/> once the data point has been handed over for writing.</returns>
    [HttpPost]
    [Route("write")]
    [Produces("application/json")]
    public IActionResult WriteCustomData(double value)
    {
        // Only keys longer than "tag" qualify, so a bare "tag" key, which would give an empty tag
        // name, is skipped. For example ?value=3&tagroom=A1 stores tag "room" = "A1". The match is
        // case-sensitive, so "Tagroom" is ignored.
        var tags = Request.Query
            .Where(tag => tag.Key.Length > 3 && tag.Key.StartsWith("tag", StringComparison.Ordinal))
            .Select(tag => new KeyValuePair<string, string>(tag.Key.Substring(3), tag.Value.ToString()));

        // Query keys are unique, so building the dictionary cannot hit duplicate tag names.
        // Repeated values for one key are joined into one string by ToString.
        _historicalDataAccessor.WriteCustomDataPoint(new Dictionary<string, string>(tags), value);

        // The answer is 202 because the point is only handed over; no write result from the
        // database is reported.
        return ApiResponse.ResultFromMessage(StatusCodes.Status202Accepted, Resources.RequestSuccessful);
    }

    /// <summary>
    /// Queries for historical data.
    /// </summary>
    /// <param name="deviceIdentifier">Identifier of the device.</param>
    /// <param name="property">Name of the property.</param>
    /// <param name="data">Name of the data being stored.</param>
    /// <param name="start">Start date.</param>
    /// <param name="end">End date.</param>
    /// <param name="window">Window for time-based search, such as "YYYY-MM-DD".</param>
    /// <returns>
    /// <see cref="Rootobject"/> containing historical data.
    /// <para><see cref="StatusCodes.Status503ServiceUnavailable"/> is reported when the backend cannot be contacted.</para>
    /// </returns>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="503">Unable to contact the backend.</response>
    [HttpGet]
    [Route("query")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(Rootobject), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> QueryData([FromQuery] string deviceIdentifier, [FromQuery] string property, [FromQuery] string data, [FromQuery] string start, [FromQuery] string end, [FromQuery] string window)
    {
        // Each filter is applied only when its parameter is non-empty, so an empty query string
        // adds no filter at all.
        var query = _historicalDataAccessor.StartQuery();
        if (!String.IsNullOrEmpty(property))
        {
            query.PropertyFilter(property);
        }
        if (!String.IsNullOrEmpty(data))
        {
            query.DataFilter(data);
        }
        if (!String.IsNullOrEmpty(deviceIdentifier))
        {
            query.DeviceFilter(deviceIdentifier);
        }
        if (!String.IsNullOrEmpty(start))
        {
            query.TimeStartFilter(start);
        }
        if (!String.IsNullOrEmpty(end))
        {
            query.TimeEndFilter(end);
        }
        if (!String.IsNullOrEmpty(window))
        {
            query.Window(window);
        }

        // A null response means the historical database is disabled or unreachable, and is
        // reported as 503.
        var response = await query.PerformAsync();

        if (response is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status503ServiceUnavailable, Resources.HistoricalDatabaseDisabled);
        }

        var stream = await response.Content.ReadAsStreamAsync();
        var contentType = response.Content.Headers.ContentType?.ToString();

        // The backend status and content type are passed through unchanged, so a backend error
        // reaches the client with the backend's own code.
        Response.StatusCode = (int)response.StatusCode;
        if (contentType is not null)
        {
            Response.ContentType = contentType;
        }

        // The body is streamed straight through without buffering or parsing. Status and headers
        // must be set before this, because the response starts once the copy begins.
        await stream.CopyToAsync(Response.Body);

        // The response is disposed only after the body has been copied. An exception during the
        // copy skips the disposal.
        response.Dispose();

        // An empty result stops MVC from writing its own body over the one already streamed.
        return new EmptyResult();
    }

    /// <summary>
    /// Writes data to the historical database without interpretation.
    /// </summary>
    /// <returns>Database engine response.</returns>
    [HttpPost]
    [Route("writeRaw")]
    [Produces("text/plain")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> WriteRawData()
    {
        // The request body is passed through without interpretation; validation is left to the
        // database engine.
        var response = await _historicalDataAccessor.WriteRawDataAsync(Request.Body);

        if (response is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status503ServiceUnavailable, Resources.HistoricalDatabaseDisabled);
        }

        var stream = await response.Content.ReadAsStreamAsync();
        var contentType = response.Content.Headers.ContentType?.ToString();

        Response.StatusCode = (int)response.StatusCode;
        if (contentType is not null)
        {
            Response.ContentType = contentType;
        }

        await stream.CopyToAsync(Response.Body);

        response.Dispose();

        return new EmptyResult();
    }

    /// <summary>
    /// Queries for historical data.
    /// </summary>
    /// <returns>Database engine response.</returns>
    [HttpPost]
    [Route("queryRaw")]
    [Produces("application/json")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<IActionResult> QueryRawData()
    {
        // The raw query is forwarded as it is, and the answer is relayed the same way as for the
        // raw write.
        var response = await _historicalDataAccessor.QueryRawDataAsync(Request.Body);

        if (response is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status503ServiceUnavailable, Resources.HistoricalDatabaseDisabled);
        }

        var stream = await response.Content.ReadAsStreamAsync();
        var contentType = response.Content.Headers.ContentType?.ToString();

        Response.StatusCode = (int)response.StatusCode;
        if (contentType is not null)
        {
            Response.ContentType = contentType;
        }

        await stream.CopyToAsync(Response.Body);

        response.Dispose();

        return new EmptyResult();
    }
}
