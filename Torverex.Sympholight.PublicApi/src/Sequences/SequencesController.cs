using Torverex.DistributedData;
using Torverex.Fundamentals.Timing;
using Torverex.Model.Dmx.Content;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.Sequences
{
    /// <summary>
    /// Provides endpoints for managing sequences.
    /// </summary>
    [ApiController]
    [RequireUserRoles("Administrator", "ProjectMaintainer", "ContentMaintainer")]
    [Route("api/[controller]")]
    public class SequencesController : Controller
    {
        #region Fields

        private readonly SequenceRepository _sequenceRepository;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SequencesController"/> class.
        /// </summary>
        /// <param name="dataPool">The data pool.</param>
        public SequencesController(InstanceRepositoryPool dataPool)
        {
            // The repository is taken from the pool once for this controller; the controller's own
            // RequireUserRoles also applies to the start, stop, pause and resume actions on top of
            // their own attributes.
            _sequenceRepository = dataPool.GetRepository<SequenceRepository>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a list containing the information of all the known sequences.
        /// </summary>
        /// <returns>A list<see cref="SequenceInfoApi"/> objects containing the information
        /// of all the known sequences</returns>
        /// <response code="200">The sequences have successfully been retrieved.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        [HttpGet]
        [Route("")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SequenceInfoApi[]), 200)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public ActionResult<SequenceInfoApi[]> GetSequences()
        {
            // Sequences with no display name or no Sympholight id are left out of the list. They
            // can still be fetched by identifier through GetSequence, which has no such filter.
            var sequenceInfos = _sequenceRepository.Objects
                                                   .Where(sequence => !string.IsNullOrEmpty(sequence.DisplayName) && !string.IsNullOrEmpty(sequence.SympholightSequenceId))
                                                   .Select(sequence => new SequenceInfoApi(sequence)).ToArray();

            return Json(sequenceInfos);
        }

        /// <summary>
        /// Returns sequence information for a specific sequence.
        /// </summary>
        /// <param name="identifier">The sequence identifier.</param>
        /// <returns>The sequence information</returns>
        /// <response code="200">The sequence has successfully been retrieved.</response>
        /// <response code="400">The sequence identifier is empty or null.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        /// <response code="404">The sequence was not found.</response>
        [HttpGet]
        [Route("{identifier}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SequenceInfoApi), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult GetSequence(string identifier)
        {
            // Routing normally fills the identifier from the path; this check only covers an empty
            // or null value reaching the action.
            if (string.IsNullOrEmpty(identifier))
            {
                return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
            }

            var sequence = _sequenceRepository.Objects.FirstOrDefault(s => s.Identifier == identifier);
            if (sequence == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.SequenceNotFound);
            }

            var sequenceInfo = new SequenceInfoApi(sequence);
            return Json(sequenceInfo);
        }

        /// <summary>
        /// Starts the specified sequence.
        /// </summary>
        /// <param name="identifier">The identifier of the sequence to start.</param>
        /// <returns>The started sequence information.</returns>
        /// <remarks>
        /// This endpoint starts the specified sequence after setting its playback state to Playing.
        /// </remarks>
        /// <response code="200">The sequence has successfully started.</response>
        /// <response code="400">The sequence identifier is empty or null.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        [HttpPost]
        [RequireUserRoles("Administrator", "ProjectMaintainer")]
        [Route("{identifier}/start")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SequenceInfoApi), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult StartSequence(string identifier)
        {
            // Start, stop, pause and resume are further limited by the method-level attribute.
            // Because attributes combine, the caller must meet both the controller's roles and
            // these ones.
            if (string.IsNullOrEmpty(identifier))
            {
                return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
            }

            var sequence = _sequenceRepository.Objects.FirstOrDefault(s => s.Identifier == identifier);
            if (sequence == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.SequenceNotFound);
            }

            // The timestamp is captured once and used both for the sequence and for the response,
            // so the two always agree. It is set before Play so playback starts from this value.
            long playbackTs = HighResolutionCounter.Microseconds;
            sequence.SetStartTimestamp(playbackTs);
            sequence.Play();

            // The state is forced to Running in the response, even if Play changes the shared
            // state later.
            var sequenceInfo = new SequenceInfoApi(sequence, PlaybackState.Running, playbackTs);
            return Json(sequenceInfo);
        }

        /// <summary>
        /// Stops the specified sequence.
        /// </summary>
        /// <param name="identifier">The identifier of the sequence to stop.</param>
        /// <returns>The stopped sequence information.</returns>
        /// <remarks>
        /// This endpoint stops the specified sequence after setting its playback state to Stopped.
        /// </remarks>
        /// <response code="200">The sequence has successfully stopped.</response>
        /// <response code="400">The sequence identifier is empty or null.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        [HttpPut]
        [RequireUserRoles("Administrator", "ProjectMaintainer")]
        [Route("{identifier}/stop")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SequenceInfoApi), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult StopSequence(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
            }

            var sequence = _sequenceRepository.Objects.FirstOrDefault(s => s.Identifier == identifier);
            if (sequence == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.SequenceNotFound);
            }

            // Stop is called whatever the current state, and the response always reports Stopped.
            sequence.Stop();

            var sequenceInfo = new SequenceInfoApi(sequence, PlaybackState.Stopped);
            return Json(sequenceInfo);
        }

        /// <summary>
        /// Pauses the specified sequence.
        /// </summary>
        /// <param name="identifier">The identifier of the sequence to pause.</param>
        /// <returns>The paused sequence information.</returns>
        /// <remarks>
        /// This endpoint pauses the specified sequence after setting its playback state to Paused.
        /// </remarks>
        /// <response code="200">The sequence has successfully paused.</response>
        /// <response code="400">The sequence identifier is empty or null.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        [HttpPut]
        [RequireUserRoles("Administrator", "ProjectMaintainer")]
        [Route("{identifier}/pause")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SequenceInfoApi), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult PauseSequence(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
            }

            var sequence = _sequenceRepository.Objects.FirstOrDefault(s => s.Identifier == identifier);
            if (sequence == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.SequenceNotFound);
            }

            // Pause is called whatever the current state, and the response always reports Paused.
            sequence.Pause();

            var sequenceInfo = new SequenceInfoApi(sequence, PlaybackState.Paused);
            return Json(sequenceInfo);
        }

        /// <summary>
        /// Resumes the specified sequence.
        /// </summary>
        /// <param name="identifier">The identifier of the sequence to resume.</param>
        /// <returns>The resumed sequence information.</returns>
        /// <remarks>
        /// This endpoint resumes the specified sequence after setting its playback state to Playing.
        /// </remarks>
        /// <response code="200">The sequence has successfully resumed.</response>
        /// <response code="400">The sequence identifier is empty or null.</response>
        /// <response code="401">The user does not have the required privileges to perform the operation.</response>
        [HttpPut]
        [RequireUserRoles("Administrator", "ProjectMaintainer")]
        [Route("{identifier}/resume")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SequenceInfoApi), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult ResumeSequence(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
            }

            var sequence = _sequenceRepository.Objects.FirstOrDefault(s => s.Identifier == identifier);
            if (sequence == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.SequenceNotFound);
            }

            // Only a paused sequence is resumed and reported as Running; any other sequence is
            // not restarted and its own state is reported. The start timestamp is left as it was.
            var sequenceInfo = new SequenceInfoApi(sequence);
            if (sequence.PlaybackState == PlaybackState.Paused)
            {
                sequence.Play();
                sequenceInfo = new SequenceInfoApi(sequence, PlaybackState.Running);
            }
            
            return Json(sequenceInfo);
        }

        #endregion
    }
}
