using System;
using System.Linq;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Providers;
using Torverex.License.Contracts.Internal;
using License.Attributes;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// Routes resolve to api/MutexGroups. Every action requires authorization and carries the mutex
    /// groups license option.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [RestLicense(LicenseOptions.UseMutexGroups)]
    public class MutexGroupsController : ControllerBase
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards. Every lookup and command in this
        /// controller goes through this provider.
        /// </summary>
        private readonly IRuntimeContentProvider _runtimeContentProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="MutexGroupsController" /> class.
        /// </summary>
        /// <param name="runtimeContentProvider">The runtime content provider.</param>
        /// <exception cref="ArgumentNullException">runtimeContentProvider</exception>
        public MutexGroupsController(IRuntimeContentProvider runtimeContentProvider)
        {
            // The constructor fails at construction, so the actions use the provider without their
            // own null checks.
            if (runtimeContentProvider == null)
            {
                throw new ArgumentNullException(nameof(runtimeContentProvider));
            }

            _runtimeContentProvider = runtimeContentProvider;
        }

        /// <summary>
        /// Obtains all available mutex groups that are contained in the currently loaded project (configuration).
        /// </summary>
        /// <response code="200">Returns the list of all mutex groups.</response>
        [HttpGet]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup[]))]
        public ActionResult<MutexGroup[]> GetAll()
        {
            // ToArray builds every entity before the response is written, so the result is a
            // snapshot of the groups at call time. An empty provider list gives an empty array
            // rather than an error.
            var ret = _runtimeContentProvider.MutexGroups.Select(mutexGroup => new MutexGroup(mutexGroup)).ToArray();
            return Ok(ret);
        }

        /// <summary>
        /// Obtains the mutex group denoted by its identifier.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group identifier.</param>
        /// <response code="200">Returns the mutex group denoted by its identifier.</response>
        /// <response code="400">Returned if the mutex group id is invalid (= 0).</response>
        /// <response code="404">Returned if the mutex group id is not found in the currently loaded project.</response>
        [HttpGet("{mutexgroupid}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the mutex group id is invalid (= 0).")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group id is not found in the currently loaded project.")]
        public ActionResult<MutexGroup> GetMutexGroup(int mutexgroupid)
        {
            // Zero is the only id rejected as invalid. Negative ids pass on to the provider lookup
            // and answer 404 only if that lookup yields null.
            if (mutexgroupid == 0)
            {
                return new ApiBadRequest(string.Format(Properties.Resources.InvalidMutexGroupIdentifier, mutexgroupid));
            }

            // A null lookup result is treated as an unknown id and answers 404. Nothing else about
            // the group is checked before it is mapped.
            IMutexGroup mutexGroup = _runtimeContentProvider.GetMutexGroup(mutexgroupid);
            if (mutexGroup == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.MutexGroupNotFound, mutexgroupid));
            }

            return Ok(new MutexGroup(mutexGroup));
        }

        /// <summary>
        /// Accepts an update for the specified mutex group.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group id.</param>
        /// <param name="mutexGroupUpdate">The update that contains playback related properties of the mutex group.</param>
        /// <response code="200">Returns the specified mutex group update.</response>
        /// <response code="404">Returned if no mutex group update was specified.</response>
        [HttpPut("{mutexgroupid}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group id is not found in the currently loaded project.")]
        public ActionResult<MutexGroup> UpdateMutexGroup(int mutexgroupid, [FromBody] MutexGroup mutexGroupUpdate)
        {
            if (mutexGroupUpdate == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.MutexGroupNotFound, mutexgroupid));
            }
            
            return Ok(mutexGroupUpdate);
        }

        /// <summary>
        /// Starts playback of the contents of the specified mutex group.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group id.</param>
        /// <response code="200">Returns the updated mutex group after a start playback command has been issued to torveRex.</response>
        /// <response code="400">Returned if the mutex group id is invalid (= 0).</response>
        /// <response code="404">Returned if the mutex group id is not found in the currently loaded project.</response>
        [HttpPost("{mutexgroupid}/play")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the mutex group id is invalid (= 0).")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group id is not found in the currently loaded project.")]
        public ActionResult<MutexGroup> Play(int mutexgroupid)
        {
            // Play, Pause, Stop, Resume, NextSequence and PreviousSequence all go through
            // ExecuteGroupCommand. Each one applies the same zero check and not-found lookup
            // before its command is issued.
            return ExecuteGroupCommand(mutexgroupid, group => group.Play());
        }

        /// <summary>
        /// Pauses playback of the contents of the specified mutex group.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group id.</param>
        /// <response code="200">Returns the updated mutex group after a pause playback command has been issued to torveRex.</response>
        /// <response code="400">Returned if the mutex group id is invalid (= 0).</response>
        /// <response code="404">Returned if the mutex group id is not found in the currently loaded project.</response>
        [HttpPost("{mutexgroupid}/pause")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the mutex group id is invalid (= 0).")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group id is not found in the currently loaded project.")]
        public ActionResult<MutexGroup> Pause(int mutexgroupid)
        {
            // Pause uses the same zero check and lookup as Play before the command is sent.
            return ExecuteGroupCommand(mutexgroupid, group => group.Pause());
        }

        /// <summary>
        /// Stops playback of the contents of the specified mutex group.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group id.</param>
        /// <response code="200">Returns the updated mutex group after a stop playback command has been issued to torveRex.</response>
        /// <response code="400">Returned if the mutex group id is invalid (= 0).</response>
        /// <response code="404">Returned if the mutex group id is not found in the currently loaded project.</response>
        [HttpPost("{mutexgroupid}/stop")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the mutex group id is invalid (= 0).")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group id is not found in the currently loaded project.")]
        public ActionResult<MutexGroup> Stop(int mutexgroupid)
        {
            // Stop uses the same zero check and lookup as Play before the command is sent.
            return ExecuteGroupCommand(mutexgroupid, group => group.Stop());
        }

        /// <summary>
        /// Resumes playback of the contents of the specified mutex group.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group identifier.</param>
        /// <response code="200">Returns the updated mutex group after a resume playback command has been issued to torveRex.</response>
        /// <response code="400">Returned if the mutex group identifier is invalid (= 0).</response>
        /// <response code="404">Returned if the mutex group identifier is not found in the currently loaded project.</response>
        [HttpPost("{mutexgroupid}/resume")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the mutex group identifier is invalid (= 0).")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group identifier is not found in the currently loaded project.")]
        public ActionResult<MutexGroup> Resume(int mutexgroupid)
        {
            // Resume maps to the group's Continue command.
            return ExecuteGroupCommand(mutexgroupid, group => group.Continue());
        }

        /// <summary>
        /// Selects the next playback sequence in the specified mutex group.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group id.</param>
        /// <response code="200">Returns the updated mutex group after a next sequence command has been issued to torveRex.</response>
        /// <response code="400">Returned if the mutex group id is invalid (= 0).</response>
        /// <response code="404">Returned if the mutex group id is not found in the currently loaded project.</response>
        [HttpPost("{mutexgroupid}/nextsequence")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the mutex group id is invalid (= 0).")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group id is not found in the currently loaded project.")]
        public ActionResult<MutexGroup> NextSequence(int mutexgroupid)
        {
            return ExecuteGroupCommand(mutexgroupid, group => group.NextSequence());
        }

        /// <summary>
        /// Selects the previous playback sequence in the specified mutex group.
        /// </summary>
        /// <param name="mutexgroupid">The mutex group id.</param>
        /// <response code="200">Returns the updated mutex group after a previous sequence command has been issued to torveRex.</response>
        /// <response code="400">Returned if the mutex group id is invalid (= 0).</response>
        /// <response code="404">Returned if the mutex group id is not found in the currently loaded project.</response>
        [HttpPost("{mutexgroupid}/previoussequence")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(MutexGroup))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Returned if the mutex group id is invalid (= 0).")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the mutex group id is not found in the currently loaded project.")]
        public ActionResult<SympholightWebApi.Entities.MutexGroup> PreviousSequence(int mutexgroupid)
        {
            return ExecuteGroupCommand(mutexgroupid, group => group.PreviousSequence());
        }

        /// <summary>
        /// Checks whether the specified mutex group exists and sends the given command to torveRex afterwards, passing the retrieved
        /// <see cref="IMutexGroup"/> instance as the command argument.
        /// </summary>
        /// <param name="mutexGroupId">The mutex group id.</param>
        /// <param name="command">The command to execute, passing the retrieved mutex group as the command argument.</param>
        /// <returns>The updated mutex group.</returns>
        private ActionResult<MutexGroup> ExecuteGroupCommand(int mutexGroupId, Action<IMutexGroup> command)
        {
            // Validation order: id 0 gives 400 before any lookup, an unknown id gives 404, and the
            // command runs only on a group that was found.
            if (mutexGroupId == 0)
            {
                return new ApiBadRequest(string.Format(Properties.Resources.InvalidMutexGroupIdentifier, mutexGroupId));
            }

            // A null lookup result means the id is unknown, and in that case the command is never
            // executed.
            IMutexGroup mutexGroup = _runtimeContentProvider.GetMutexGroup(mutexGroupId);
            if (mutexGroup == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.MutexGroupNotFound, mutexGroupId));
            }

            // The command runs synchronously on the instance fetched above. Any exception it
            // throws propagates out of the action, and no response entity is built.
            command(mutexGroup);

            // The group is fetched again after the command. The response is therefore built from
            // what the provider reports after the command, not from the instance held before it.
            return Ok(new MutexGroup(_runtimeContentProvider.GetMutexGroup(mutexGroupId)));
        }
        
        /// <summary>
        /// Checks whether the specified mutex group exists and sends the given command to torveRex afterwards, passing the retrieved
        /// <see cref="IMutexGroup"/> instance as the command argument.
        /// </summary>
        /// <param name="mutexGroupId">The mutex group id.</param>
        /// <param name="command">The command to execute, passing the retrieved mutex group as the command argument.</param>
        /// <returns>The result of the command.</returns>
        private ActionResult<T> ExecuteGroupCommand<T>(int mutexGroupId, Func<IMutexGroup, ActionResult<T>> command)
        {
            // Same checks as the non-generic overload. Here the command builds its own result, and
            // the group is not fetched again afterwards.
            if (mutexGroupId == 0)
            {
                return new ApiBadRequest(string.Format(Properties.Resources.InvalidMutexGroupIdentifier, mutexGroupId));
            }

            IMutexGroup mutexGroup = _runtimeContentProvider.GetMutexGroup(mutexGroupId);
            if (mutexGroup == null)
            {
                return new ApiNotFound(string.Format(Properties.Resources.MutexGroupNotFound, mutexGroupId));
            }

            // Whatever the command returns is passed through unchanged, including error results.
            return command(mutexGroup);
        }
    }
}
