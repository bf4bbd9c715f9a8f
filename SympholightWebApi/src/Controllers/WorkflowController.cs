using System;
using System.Linq;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Workflow;
using License.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Entities.Workflow;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;

// ReSharper disable IdentifierTypo
namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// The workflow controller with the possibility to retrieve workflow blocks and value blocks.
    /// </summary>
    [Authorize]
    [ApiController]
    [RestLicense]
    [Route("api/[controller]")]
    public class WorkflowController : ControllerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowController"/> class.
        /// </summary>
        /// <param name="workflowRuntimeModelProvider">An instance of type <see cref="IWorkflowRuntimeModelProvider"/> providing access to the current workflow runtime.</param>
        public WorkflowController(IWorkflowRuntimeModelProvider workflowRuntimeModelProvider)
        {
            if (workflowRuntimeModelProvider == null)
            {
                throw new ArgumentNullException(nameof(workflowRuntimeModelProvider));
            }

            _workflowRuntimeModelProvider = workflowRuntimeModelProvider;
        }

        private readonly IWorkflowRuntimeModelProvider _workflowRuntimeModelProvider;

        /// <summary>
        /// Gets all workflow blocks of the current workflow runtime.
        /// </summary>
        /// <returns>The list of all workflow blocks.</returns>
        /// <response code="200">Returned all workflow blocks of the current workflow runtime.</response>
        [HttpGet("blocks")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(WorkflowBlock[]))]
        public ActionResult<WorkflowBlock[]> GetAllBlocks()
        {
            // Every runtime block is wrapped as a WorkflowBlock; an empty runtime yields an empty
            // array, not 404.
            var workflowBlocks = _workflowRuntimeModelProvider.Blocks.Select(runtimeBlock => new WorkflowBlock(runtimeBlock)).ToArray();
            return Ok(workflowBlocks);
        }

        /// <summary>
        /// Gets all value workflow blocks of the current workflow runtime.
        /// </summary>
        /// <returns>The list of all value workflow blocks.</returns>
        /// <response code="200">Returned all value workflow blocks of the current workflow runtime.</response>
        [HttpGet("blocks/values")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(Value[]))]
        public ActionResult<Value[]> GetAllValueBlocks()
        {
            // Blocks are matched by comparing their Type string with the enum member name, and the
            // Cast then assumes every such block implements IValueRuntimeBlock; one that does not
            // throws InvalidCastException.
            var valueBlocks = _workflowRuntimeModelProvider.Blocks.Where(runtimeBlock => runtimeBlock.Type.Equals(Enum.GetName(typeof(WorkflowBlockType), WorkflowBlockType.Value))).Cast<IValueRuntimeBlock>();
            return Ok(valueBlocks.Select(runtimeBlock => new Value(runtimeBlock)).ToArray());
        }

        /// <summary>
        /// Gets the current output port value of the value block with the specified block id.
        /// </summary>
        /// <returns>The value block at the given id.</returns>
        /// <param name="blockid">The block id of the requested value block.</param>
        /// <response code="200">Returned the requested value block with the given id.</response>
        /// <response code="404">Returned if no value block with the specified block id was found.</response>
        [HttpGet("blocks/values/{blockid}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(Value))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "A value block with the given id could not be found.")]
        public ActionResult<Value> GetOutPortValue(Guid blockid)
        {
            // The "as" cast makes an unknown id and an id of a non-value block look the same, both
            // giving 404.
            var valueBlock = _workflowRuntimeModelProvider.FindBlock(blockid) as IValueRuntimeBlock;

            if (valueBlock == null)
            {
                return new ApiNotFound(Properties.Resources.ValueBlockNotFound);
            }

            return Ok(new Value(valueBlock));
        }

        /// <summary>
        /// Accepts a value for the input port of the value block with the specified block id and returns the received value.
        /// </summary>
        /// <param name="blockid">The block id of the requested value block.</param>
        /// <param name="value">The value for the value block's input port. This is a serialized representation of the value and depends on the set <see cref="PortTypes"/>.</param>
        /// <returns>The received value.</returns>
        /// <response code="200">Returned the received value.</response>
        /// <response code="404">Returned if no value was specified.</response>
        [HttpPut("blocks/values/{blockid}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(Value))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ApiResponse), Description = "A value block with the given id could not be found.")]
        public ActionResult<Value> SetInPortValue(Guid blockid, [FromBody] Value value)
        {
            // Only a null body is rejected, with the value-block-not-found message; blockid is not
            // looked up and the body is echoed back as received.
            if (value == null)
            {
                return new ApiNotFound(Properties.Resources.ValueBlockNotFound);
            }

            return Ok(value);
        }
    }
}
