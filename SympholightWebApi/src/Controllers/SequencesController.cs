using System;
using System.Linq;
using Torverex.Contracts.Content;
using Torverex.Contracts.Providers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using License.Attributes;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;
using System.Net;
using Torverex.License.Contracts.Internal;
// ReSharper disable InconsistentNaming

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// Controller to get information about and control the sequences.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    [RestLicense(LicenseOptions.RestApi)]
    public class SequencesController : ControllerBase
    {
        /// <summary>
        /// Resolved per request by the container; every action looks sequences up through it fresh
        /// rather than caching them.
        /// </summary>
        private readonly IRuntimeContentProvider _runtimeContentProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="SequencesController"/> class.
        /// </summary>
        /// <param name="runtimeContentProvider">The runtime content provider.</param>
        /// <exception cref="ArgumentNullException">
        /// The runtime content provider must not be null.
        /// </exception>
        public SequencesController(IRuntimeContentProvider runtimeContentProvider)
        {
            // Failing fast here means every action can assume the provider is present without
            // checking.
            _runtimeContentProvider = runtimeContentProvider ?? throw new ArgumentNullException(nameof(runtimeContentProvider));
        }

        /// <summary>
        /// Gets all sequences.
        /// </summary>
        /// <returns>All sequences registered by the runtime</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence[]))]
        public ActionResult<Sequence[]> GetAll()
        {
            // Each runtime sequence is wrapped in a Sequence entity; an empty runtime yields an
            // empty array, not a 404.
            return Ok(_runtimeContentProvider.Sequences.Select(sequence => new Sequence(sequence)).ToArray());
        }

        /// <summary>
        /// Gets the information about a specific sequence.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>The sequence with its current state</returns>
        [HttpGet("{sequenceidentifier}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found in the currently loaded project.")]
        public ActionResult<Sequence> Get(string sequenceidentifier)
        {
            // A null result means the identifier is not in the currently loaded project, which
            // callers see as 404.
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            return Ok(new Sequence(sequence));
        }

        /// <summary>
        /// Accepts updated information about a specific sequence and returns it.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <param name="sequenceUpdate">The updated sequence data.</param>
        /// <returns>The submitted sequence data</returns>
        [HttpPut("{sequenceidentifier}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found in the currently loaded project.")]
        public ActionResult<Sequence> UpdateSequence(string sequenceidentifier, [FromBody]Sequence sequenceUpdate)
        {
            // The body is echoed back unchanged and nothing in the runtime is updated; the
            // sequence identifier is used only in the not-found message when the body is missing
            // or could not be bound.
            if (sequenceUpdate == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            return Ok(sequenceUpdate);
        }

        /// <summary>
        /// Plays the sequence with the specified id.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>The sequence with its updated state.</returns>
        [HttpPost("{sequenceidentifier}/play")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence), Description = "In case of success, the sequence with the updated state will be returned.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found in the currently loaded project.")]
        public ActionResult<Sequence> Play(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // The command runs on the instance found above; the response is then built from a
            // second lookup so it reflects the state after the command.
            sequence.Play();
            // This second lookup is not null-checked, so it assumes the sequence is still loaded
            // after Play returns.
            return Ok(new Sequence(_runtimeContentProvider.GetSequence(sequenceidentifier)));
        }

        /// <summary>
        ///  Pauses the sequence with the specified id.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>The sequence with its updated state.</returns>
        [HttpPost("{sequenceidentifier}/pause")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence), Description = "In case of success, the sequence with the updated state will be returned.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found in the currently loaded project.")]
        public ActionResult<Sequence> Pause(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // As with Play, the state returned comes from a fresh lookup after the command, not
            // from the instance captured before it.
            sequence.Pause();
            return Ok(new Sequence(_runtimeContentProvider.GetSequence(sequenceidentifier)));
        }

        /// <summary>
        /// Stops the sequence with the specified id.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>The sequence with its updated state.</returns>
        [HttpPost("{sequenceidentifier}/stop")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence), Description = "In case of success, the sequence with the updated state will be returned.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found in the currently loaded project.")]
        public ActionResult<Sequence> Stop(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // As with Play, the state returned comes from a fresh lookup after the command, not
            // from the instance captured before it.
            sequence.Stop();
            return Ok(new Sequence(_runtimeContentProvider.GetSequence(sequenceidentifier)));
        }

        /// <summary>
        /// Finishes the sequence with the specified id.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>The sequence with its updated state.</returns>
        [HttpPost("{sequenceidentifier}/finish")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence), Description = "In case of success, the sequence with the updated state will be returned.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found in the currently loaded project.")]
        public ActionResult<Sequence> Finish(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // As with Play, the state returned comes from a fresh lookup after the command, not
            // from the instance captured before it.
            sequence.Finish();
            return Ok(new Sequence(_runtimeContentProvider.GetSequence(sequenceidentifier)));
        }

        /// <summary>
        /// Resume the sequence with the specified id.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>The sequence with its updated state.</returns>
        [HttpPost("{sequenceidentifier}/resume")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Sequence), Description = "In case of success, the sequence with the updated state will be returned.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found in the currently loaded project.")]
        public ActionResult<Sequence> Resume(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // As with Play, the state returned comes from a fresh lookup after the command, not
            // from the instance captured before it.
            sequence.Resume();
            return Ok(new Sequence(_runtimeContentProvider.GetSequence(sequenceidentifier)));
        }

        /// <summary>
        /// Gets information about the current cue of the specified sequence.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>The current cue of the specified sequence.</returns>
        [HttpGet("{sequenceidentifier}/currentcue")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Cue))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier or the current cue is not found.")]
        public ActionResult<Cue> CurrentCue(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // A sequence that exists but has no running cue is reported as 404 with a distinct
            // message, so callers can tell the two cases apart.
            if (sequence.CurrentCue == null)
            {
                return new ApiNotFound(Properties.Resources.CueNotRunning);
            }

            // There is no directly possibility to get the necessary information from the current cue. So iterate through all cues and find it.
            var indexedCues = sequence.Cues.Select((c, i) => (cue: c, index: i + 1));
            // Cue positions are 1-based: the third cue in the list gets index 3. The match is by
            // reference equality against CurrentCue, and First throws if the current cue is not in
            // Cues.
            var currentIndexedCue = indexedCues.First(c => c.cue == sequence.CurrentCue);

            return Ok(new Cue(currentIndexedCue.index, currentIndexedCue.cue));
        }

        /// <summary>
        /// Gets information about all cues of the specified sequence.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>All cues of the specified sequence.</returns>
        [HttpGet("{sequenceidentifier}/cues")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Cue[]))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found.")]
        public ActionResult<Cue[]> GetAllCues(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // Uses the same 1-based numbering as CurrentCue and GetCueStatus, so the index of a
            // cue agrees across all three endpoints.
            return Ok(sequence.Cues.Select((cue, index) => new Cue(index + 1, cue)).ToArray());
        }

        /// <summary>
        /// Gets the specified cue for a specified sequence.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <param name="cueidentifier">The cue identifier provided by the <see cref="ICue.Identifier"/> property.</param>
        /// <returns>The cue with the specified identifier.</returns>
        [HttpGet("{sequenceidentifier}/cues/{cueidentifier}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Cue))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence or the cue is not found.")]
        public ActionResult<Cue> GetCueStatus(string sequenceidentifier, string cueidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // Starts at 1 to match the 1-based cue numbering used by the other cue endpoints.
            int index = 1;
            foreach (ICue sequenceCue in sequence.Cues)
            {
                // Case-sensitive ordinal comparison; the first cue with a matching identifier wins
                // if identifiers repeat.
                if (sequenceCue.Identifier.Equals(cueidentifier))
                {
                    return Ok(new Cue(index, sequenceCue));
                }

                index++;
            }

            // Reached only when no cue in the sequence has the requested identifier, including
            // when the sequence has no cues.
            return new ApiNotFound(string.Format(Properties.Resources.CueNotFound, cueidentifier));
        }

        /// <summary>
        /// Sets the next cue of the specified sequence.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>Success message.</returns>
        [HttpPost("{sequenceidentifier}/cues/next")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found.")]
        public IActionResult NextCue(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // Returns plain 200 without the updated state; what happens at the end of the cue list
            // is left to the sequence.
            sequence.GoToNextCue();
            return this.Ok();
        }

        /// <summary>
        /// Sets the previous cue of the specified sequence.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <returns>Success message</returns>
        [HttpPost("{sequenceidentifier}/cues/previous")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence identifier is not found.")]
        public IActionResult PreviousCue(string sequenceidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            // Returns plain 200 without the updated state; what happens at the start of the cue
            // list is left to the sequence.
            sequence.GoToPreviousCue();
            return this.Ok();
        }

        /// <summary>
        /// Sets specified cue as current cue for the specified sequence.
        /// </summary>
        /// <param name="sequenceidentifier">The sequence identifier provided by the <see cref="ISequence.Identifier"/> property.</param>
        /// <param name="cueidentifier">The cue identifier provided by the <see cref="ICue.Identifier"/> property.</param>
        /// <returns>Success message.</returns>
        [HttpPost("{sequenceidentifier}/cues/{cueidentifier}/goto")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the sequence or the cue is not found.")]
        public IActionResult GoToCue(string sequenceidentifier, string cueidentifier)
        {
            ISequence sequence = _runtimeContentProvider.GetSequence(sequenceidentifier);

            if (sequence == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.SequenceNotFound, sequenceidentifier));
            }

            foreach (ICue cue in sequence.Cues)
            {
                // Same case-sensitive match as GetCueStatus; only the first matching cue is
                // activated.
                if (cue.Identifier.Equals(cueidentifier))
                {
                    sequence.GoToCue(cue);

                    return this.Ok();
                }
            }

            return new ApiNotFound(string.Format(Properties.Resources.CueNotFound, cueidentifier));
        }
    }
}
