using Torverex.DistributedData;
using Torverex.Model.Locations;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.Locations;

/// <summary>
/// API controller that exposes methods for managing locations.
/// </summary>
[ApiController]
[RequireUserRoles("Administrator", "ProjectMaintainer")]
[Route("api/[controller]")]
public sealed class LocationsController : Controller
{
    /// <summary>
    /// The repository is fetched once per controller instance, so every action in a request works
    /// against the same repository object.
    /// </summary>
    private LocationRepository _locationRepository;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="dataPool"><see cref="InstanceRepositoryPool"/> to be used for locations access.</param>
    public LocationsController(InstanceRepositoryPool dataPool)
    {
        // The controller holds only the location repository; it keeps no reference to the pool
        // itself.
        _locationRepository = dataPool.GetRepository<LocationRepository>();
    }

    /// <summary>
    /// Gets information about existing locations.
    /// </summary>
    /// <returns>1x<see cref="LocationInfo"/></returns>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpGet]
    [Route("")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo[]), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public ActionResult<LocationInfo[]> GetLocations()
    {
        // An empty repository yields an empty JSON array rather than null.
        return Json(_locationRepository.Objects.Select(location => new LocationInfo(location)).ToArray());
    }

    /// <summary>
    /// Gets information about a location.
    /// </summary>
    /// <returns><see cref="LocationInfo"/></returns>
    /// <param name="name">Location name.</param>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpGet]
    [Route("{name}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public ActionResult<LocationInfo> GetLocation(string name)
    {
        // The match is an exact, case-sensitive string comparison, and the first location with
        // that name wins.
        foreach (var location in _locationRepository.Objects)
        {
            if (location.Name == name)
            {
                return Json(new LocationInfo(location));
            }
        }

        // An unknown name still answers 200 with a JSON null body rather than 404, unlike the
        // image and update routes below.
        return Json(null);
    }

    /// <summary>
    /// Gets the image asociated with a location.
    /// </summary>
    /// <returns><see cref="FileContentResult"/></returns>
    /// <param name="name">Location name.</param>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="404">Location not found.</response>
    [HttpGet]
    [Route("{name}/image")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(FileContentResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    public IActionResult GetLocationImage(string name)
    {
        // Every route below resolves the location through the repository's own lookup, not through
        // the loop used in GetLocation.
        var location = _locationRepository.GetLocation(name);
        if (location is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.LocationNotFound);
        }

        // The location name becomes the download file name, so the client sees it in the
        // Content-Disposition header. The MIME type is taken from the stored image data rather
        // than being inferred from the name.
        return new FileContentResult(location.Image.ImageData.Data, location.Image.ImageData.MimeType)
        {
            FileDownloadName = location.Name
        };
    }

    /// <summary>
    /// Creates a location.
    /// </summary>
    /// <returns><see cref="LocationInfo"/></returns>
    /// <param name="locationInfo">A <see cref="LocationInfo"/> instance containing new location information.</param>
    /// <response code="400">If the payload is not complete or contains errors.</response>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpPost]
    [Route("location")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public IActionResult CreateLocation([FromBody] LocationInfo locationInfo)
    {
        // The name check and the create are two separate repository calls. Uniqueness therefore
        // holds only as far as nothing else creates the same name between them.
        if (_locationRepository.GetLocation(locationInfo.Name) != null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.LocationAlreadyExist);
        }
        var location = _locationRepository.CreateLocation(locationInfo);
        // The response is built from the stored location, not echoed from the request, so it
        // reflects whatever the repository set on creation.
        var newLocation = new LocationInfo(location);

        return Json(newLocation);
    }

    /// <summary>
    /// Updates the location name.
    /// </summary>
    /// <param name="name">Location name to be updated.</param>
    /// <param name="newName">Location new name to be set.</param>
    /// <returns><see cref="IActionResult"/></returns>
    /// <response code="400">If the payload is not complete or contains errors.</response>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="404">Location not found.</response>
    [HttpPut]
    [Route("{name}/set/{newName}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    public IActionResult Update(string name, string newName)
    {
        // Renaming to the same name is rejected before any lookup, so this request answers 400
        // even when the location does not exist.
        if (name == newName)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.SameLocationName);
        }
        var location = _locationRepository.GetLocation(name);
        if (location is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.LocationNotFound);
        }
        // The target name must be free; a rename never overwrites another location.
        if (_locationRepository.GetLocation(newName) != null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.LocationAlreadyExist);
        }

        // The result of the update is used because the repository hands back the location to
        // report; the object found earlier is not reused for the response.
        var newLocation = _locationRepository.UpdateLocationName(newName, location);

        return Json(new LocationInfo(newLocation));
    }

    /// <summary>
    /// Updates the whole object information.
    /// </summary>
    /// <param name="name">Location name to be updated.</param>
    /// <param name="locationInfo">A <see cref="LocationInfo"/> instance containing new information.</param>
    /// <returns><see cref="IActionResult"/></returns>
    /// <response code="400">If the payload is not complete or contains errors.</response>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="404">Location not found.</response>
    [HttpPut]
    [Route("update/{name}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    public IActionResult Update(string name, [FromBody] LocationInfo locationInfo)
    {
        var location = _locationRepository.GetLocation(name);
        if (location is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.LocationNotFound);
        }
        // The duplicate check applies only when the payload renames the location. Keeping the same
        // name is allowed even though the lookup would find this location itself.
        if (name != locationInfo.Name && _locationRepository.GetLocation(locationInfo.Name) != null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.LocationAlreadyExist);
        }

        // The full payload replaces the location's information, including its name when that
        // differs from the route name.
        var newLocation = _locationRepository.UpdateLocation(locationInfo, location);

        return Json(new LocationInfo(newLocation));
    }

    /// <summary>
    /// Updates the image object information for a specific location.
    /// </summary>
    /// <param name="name">Location name to be updated.</param>
    /// <param name="image">New image object information.</param>
    /// <returns><see cref="IActionResult"/></returns>
    /// <response code="400">If the payload is not complete or contains errors.</response>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="404">Location not found.</response>
    [HttpPut]
    [Route("update/{name}/image")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    public IActionResult Update(string name, [FromBody] LocationImage image)
    {
        var location = _locationRepository.GetLocation(name);
        if (location is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.LocationNotFound);
        }

        // Only the image is passed on; name and other location fields are left to the repository
        // to keep.
        var newLocation = _locationRepository.UpdateLocationImage(image, location);

        return Json(new LocationInfo(newLocation));
    }

    /// <summary>
    /// Updates the image data object information for a specific location.
    /// </summary>
    /// <param name="name">Location name to be updated.</param>
    /// <param name="imageData">New image data object information.</param>
    /// <returns><see cref="IActionResult"/></returns>
    /// <response code="400">If the payload is not complete or contains errors.</response>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="404">Location not found.</response>
    [HttpPut]
    [Route("update/{name}/image/data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    public IActionResult Update(string name, [FromBody] LocationImageData imageData)
    {
        var location = _locationRepository.GetLocation(name);
        if (location is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.LocationNotFound);
        }

        // This replaces only the image data (bytes and MIME type) used by the image download
        // route.
        var newLocation = _locationRepository.UpdateLocationImageData(imageData, location);

        return Json(new LocationInfo(newLocation));
    }

    /// <summary>
    /// Updates the image settings object information for a specific location.
    /// </summary>
    /// <param name="name">Location name to be updated.</param>
    /// <param name="settings">New image settings object information.</param>
    /// <returns><see cref="IActionResult"/></returns>
    /// <response code="400">If the payload is not complete or contains errors.</response>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="404">Location not found.</response>
    [HttpPut]
    [Route("update/{name}/image/settings")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LocationInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    public IActionResult Update(string name, [FromBody] LocationImageSettings settings)
    {
        var location = _locationRepository.GetLocation(name);
        if (location is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.LocationNotFound);
        }

        // This replaces only the image settings; the image data is passed in untouched.
        var newLocation = _locationRepository.UpdateLocationImageSettings(settings, location);

        return Json(new LocationInfo(newLocation));
    }

    /// <summary>
    /// Deletes a spedific location.
    /// </summary>
    /// <returns><see cref="IActionResult"/>/</returns>
    /// <response code="400">If the payload is not complete or contains errors.</response>
    /// <response code="401">Unauthenticated users are rejected.</response>
    /// <response code="404">Location not found.</response>
    [HttpDelete]
    [Route("{name}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    public IActionResult DeleteLocation(string name)
    {
        // An empty name is answered with 400 before any lookup is made.
        if (String.IsNullOrEmpty(name))
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);
        }

        var location = _locationRepository.GetLocation(name);
        if (location is null)
        {
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.LocationNotFound);
        }

        // Deletion removes exactly the instance found above, not whatever matches the name at the
        // time of removal.
        _locationRepository.DeleteLocation(location);
        return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
    }

    /// <summary>
    /// clears all existing locations.
    /// </summary>
    /// <returns><see cref="IActionResult"/>/</returns>
    /// <response code="401">Unauthenticated users are rejected.</response>
    [HttpPost]
    [Route("clear")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    public IActionResult Clear()
    {
        // This removes all locations without confirmation and succeeds even when there are none.
        _locationRepository.ClearLocations();
        return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
    }
}
