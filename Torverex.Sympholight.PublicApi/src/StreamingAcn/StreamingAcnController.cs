using Torverex.DistributedData;
using Torverex.Model.Dmx.StreamingAcn;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.StreamingAcn
{
    /// <summary>
    /// Provides endpoints for interacting with StreamingAcn devices.
    /// </summary>
    [ApiController]
    [RequireUserRoles("Administrator", "ProjectMaintainer")]
    [Route("api/[controller]")]
    public sealed class StreamingAcnController : Controller
    {
        #region Fields

        private readonly StreamingAcnUniverseRepository _streamingAcnUniverseRepository;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingAcnController"/> class.
        /// </summary>
        /// <param name="dataPool"></param>
        public StreamingAcnController(InstanceRepositoryPool dataPool)
        {
            // The repository is resolved once per controller instance from the shared pool; it is
            // a singleton, so all requests see the same universes.
            _streamingAcnUniverseRepository = dataPool.GetRepository<StreamingAcnUniverseRepository>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Send custom DMX data to a specific universe and start byte.
        /// 512 bytes must be sent.
        /// </summary>
        /// <param name="universeId">The ID of the universe.</param>
        /// <param name="startByte">The starting byte for the DMX data.</param>
        /// <returns>An <see cref="ApiResponse"/> indicating the result of the operation.</returns>
        /// <response code="200">DMX data sent successfully.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        /// <response code="404">The universe was not found.</response>
        [HttpPost("sendDmx")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Torverex.Sympholight.PublicApi.ArtNet.ArtNetDeviceInfo), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        public async Task<IActionResult> SendDmx([FromQuery] int universeId, [FromQuery] byte startByte)
        {
            // FirstOrDefault returns the first match, so if two universes share an id, only the
            // first one is ever reachable through this endpoint.
            var universe = _streamingAcnUniverseRepository.Objects.FirstOrDefault(u => u.UniverseId == universeId);
            if (universe == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.UniverseNotFound);
            }

            // The buffer is capped at 512 bytes, so any body bytes past that are never read or
            // sent.
            var universeData = new byte[512];
            // A single ReadAsync may return fewer bytes than are available, so ReadAtLeastAsync
            // repeats reads until the buffer is full or the body ends. Zero means an empty body.
            int bytesRead = await Request.Body.ReadAtLeastAsync(universeData, universeData.Length, throwOnEndOfStream: false);

            // Make sure to only send the data that was actually read    
            if (bytesRead < universeData.Length)
            {
                // Trimming keeps the unused tail of the buffer out of the send. For example, a
                // 100-byte body becomes a 100-byte array, and an empty body becomes a zero-length
                // array.
                Array.Resize(ref universeData, bytesRead);
            }

            // Send the DMX data
            universe.SendCustomDmx(startByte, universeData);

            // Success always returns an ApiResponse message, whatever response type the attribute
            // advertises.
            return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
        }

        /// <summary>
        /// Gets all universes information.
        /// </summary>
        /// <response code="200">The universes have successfully been retrieved.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        [HttpGet("universes")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Torverex.Sympholight.PublicApi.ArtNet.ArtNetUniverseInfo[]), 200)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public ActionResult<ArtNet.ArtNetDeviceInfo[]> GetUniverses()
        {
            // Each entry wraps the live universe object, so its values are read when the response
            // is serialised, not when this array is built.
            var universesInfo = _streamingAcnUniverseRepository.Objects.Select(universe => new StreamingAcnUniverseInfo(universe)).ToArray();
            return Json(universesInfo);
        }

        /// <summary>
        /// Get universe information for a specific universe.
        /// </summary>
        /// <param name="universeId">The universe Id.</param>
        /// <returns>An <see cref="ApiResponse"/> indicating the result of the operation.</returns>
        /// <response code="200">The universe has successfully been found.</response>                                                             
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        /// <response code="404">The universe was not found.</response>
        [HttpGet("universeInfo")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Torverex.Sympholight.PublicApi.ArtNet.ArtNetDeviceInfo), 200)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        public IActionResult GetUniverseInfo([FromQuery] int universeId)
        {
            // The lookup is the same as in SendDmx, and a missing id likewise gives 404.
            var universe = _streamingAcnUniverseRepository.Objects.FirstOrDefault(u => u.UniverseId == universeId);
            if (universe == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.UniverseNotFound);
            }

            var universeInfo = new StreamingAcnUniverseInfo(universe);
            return Json(universeInfo);
        }

        #endregion
    }
}
