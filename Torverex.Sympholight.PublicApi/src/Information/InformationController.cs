using System.Linq;
using Torverex.DistributedData;
using Torverex.Fundamentals.Information;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.Information;

/// <summary>
/// API controller that exposes diagnostic information about the system and instance.
/// </summary>
[ApiController]
[RequireUserRoles("Administrator", "ProjectMaintainer", "ContentMaintainer")]
[Route("api/[controller]")]
public sealed class InformationController : Controller
{
    /// <summary>
    /// The three sources are injected and stored as they are; a null provider only surfaces as an
    /// exception once the matching route runs.
    /// </summary>
    private readonly ISystemInformationProvider _systemInformationProvider;
    private readonly IInstanceInformationProvider _instanceInformationProvider;
    private readonly InstanceRepositoryPool _instanceRepositoryPool;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="systemInformationProvider">Source of system information.</param>
    /// <param name="instanceInformationProvider">Source of instance information.</param>
    /// <param name="instanceRepositoryPool">Source of connected services.</param>
    public InformationController(ISystemInformationProvider systemInformationProvider, IInstanceInformationProvider instanceInformationProvider, InstanceRepositoryPool instanceRepositoryPool)
    {
        _systemInformationProvider = systemInformationProvider;
        _instanceInformationProvider = instanceInformationProvider;
        _instanceRepositoryPool = instanceRepositoryPool;
    }

    /// <summary>
    /// Gets information about the system.
    /// </summary>
    /// <returns><see cref="SystemInformation"/></returns>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpGet]
    [Route("system")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SystemInformation), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public ActionResult<SystemInformation> GetSystemInformation()
    {
        // A new wrapper is made per request, so the values are read live while the response is
        // serialised.
        return Json(new SystemInformation(_systemInformationProvider));
    }

    /// <summary>
    /// Gets runtime information about this instance.
    /// </summary>
    /// <returns><see cref="InstanceInformation"/></returns>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpGet]
    [Route("instance")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(InstanceInformation), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public ActionResult<InstanceInformation> GetInstanceInformation()
    {
        // The instance information is created fresh for each call, like the system information.
        return Json(new InstanceInformation(_instanceInformationProvider));
    }

    /// <summary>
    /// Gets information about the known connected services.
    /// </summary>
    /// <returns>1..x<see cref="ConnectedServiceInfo"/></returns>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpGet]
    [Route("services")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ConnectedServiceInfo[]), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public ActionResult<ConnectedServiceInfo[]> GetConnectedServices()
    {
        // Each known client becomes one entry; with no known clients the array is empty, despite
        // the 1..x in the documentation.
        return Json(_instanceRepositoryPool.GetKnownClients().Select(client => new ConnectedServiceInfo(client)).ToArray());
    }
}
