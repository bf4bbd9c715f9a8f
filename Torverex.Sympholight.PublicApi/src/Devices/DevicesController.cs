using System;
using System.Text.Json;
using Torverex.DistributedData;
using Torverex.Model.Devices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.Devices;

/// <summary>
/// API controller that exposes methods for accessing configured devices.
/// </summary>
[ApiController]
[RequireUserRoles("Administrator", "ProjectMaintainer")]
[Route("api/[controller]")]
public sealed class DevicesController : Controller
{
    /// <summary>
    /// Like the location repository, it is fetched once per controller instance.
    /// </summary>
    private readonly ConfiguredDeviceRepository _configuredDeviceRepository;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="dataPool"><see cref="InstanceRepositoryPool"/> to be used for devices access.</param>
    public DevicesController(InstanceRepositoryPool dataPool)
    {
        _configuredDeviceRepository = dataPool.GetRepository<ConfiguredDeviceRepository>();
    }

    /// <summary>
    /// Gets information about configured devices.
    /// </summary>
    /// <returns>1x<see cref="ConfiguredDevice"/></returns>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpGet]
    [Route("devices")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(Object[]), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public IActionResult GetDevices()
    {
        // The content type must be set before anything is written, since writing the body starts
        // the response.
        HttpContext.Response.ContentType = "application/json; charset=utf-8";
        // Devices are serialised straight into the response pipe, one at a time, instead of
        // building the whole array first.
        using var jsonWriter = new Utf8JsonWriter(HttpContext.Response.BodyWriter, new JsonWriterOptions
        {
            Indented = true
        });

        jsonWriter.WriteStartArray();
        foreach (ConfiguredDevice device in _configuredDeviceRepository.Objects)
        {
            // Each device writes its own JSON element inside the array; the order follows the
            // repository enumeration.
            device.WriteToJson(jsonWriter);
        }
        jsonWriter.WriteEndArray();
        jsonWriter.FlushAsync();

        // Ok() adds no body here, so the array already streamed is the whole response.
        return Ok();
    }
}
