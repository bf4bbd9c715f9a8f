using System; using System.Collections.Generic; using System.Linq; using System.Threading.Tasks; using Torverex.Model.Automation.Actions; using Microsoft.AspNetCore.Authorization; using Microsoft.AspNetCore.Mvc; using Torverex.DistributedData; using Torverex.Model; using Torverex.Sympholight.PublicApi.Automation.Scheduler; using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions; using Torverex.Sympholight.PublicApi.Properties;

namespace Torverex.Sympholight.PublicApi.Automation.Actions;

/// <summary>
/// The automation actions controller class
/// </summary>
/// <seealso cref="ControllerBase"/>
[Authorize(Roles = "Administrator,ProjectMaintainer")]
[ApiController]
[Route("api/[controller]")]
public sealed class ActionsController : Controller
{
    private readonly ActionsRepository              _actionsRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionsController"/> class
    /// </summary>
    /// <param name="dataPool">The instance data pool.</param>
    public ActionsController(InstanceRepositoryPool dataPool)
    {
        // The repository is resolved once per controller instance from the instance data pool.
        _actionsRepository = dataPool.GetRepository<ActionsRepository>();
    }

    /// <summary>
    /// HTTP POST call to the actions/clear endpoint.
    /// </summary>
    /// <remarks>Clears the list of actions for the instance.</remarks>
    [HttpPost]
    [Route("clear")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 401)]
    public IActionResult Clear()
    {
        // Removes every action of the instance in one call; there is no confirmation step and the
        // same success message is returned either way.
        _actionsRepository.ClearActions();

        return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
    }

    /// <summary>
    /// HTTP GET call to the api/actions endpoint
    /// </summary>
    [Produces("application/json")]
    [Route("")]
    [ProducesResponseType(typeof(ICollection<MainActionInfo>), 200)]
    [HttpGet]
    [ProducesResponseType(typeof(ApiResponse), 401)]
    public IActionResult GetActions()
    {
        // The cast to object lets one array hold both info types, so each element is serialized by
        // its runtime type and sequence actions keep their extra fields.
        var actionsInfo = _actionsRepository.GetActions().Select(action => action is SequenceAction sequenceAction ? (object) new SequenceActionInfo(sequenceAction) : new MainActionInfo(action)).ToArray();

        return Json(actionsInfo);
    }

    /// <summary>
    /// HTTP POST call to the actions/{name}/{description} endpoint
    /// </summary>
    /// <param name="name">The name of the action to create</param>
    /// <param name="description">A description of the action to create</param>
    /// <param name="sequenceActionType">Optional parameter to specify a sequence action type</param>
    /// <param name="sequenceIdentifier">Optional parameter to specify a sequence identifier</param>
    /// <returns>The response indicating the results of the request</returns>
    [ProducesResponseType(typeof(MainActionInfo), 200)]
    [Route("{name}/{description}")]
    [HttpPost]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 401)]
    public IActionResult CreateAction(string name, string description, [FromQuery(Name = "sequenceActionType")] SequenceActionType? sequenceActionType = null, [FromQuery(Name = "sequenceIdentifier")] Guid? sequenceIdentifier = null)
    {
        // A sequence action is created only when both query values are present; if just one is
        // given, it is ignored and a main action is created instead.
        if (sequenceActionType != null && sequenceIdentifier != null)
        {
            return Json(new SequenceActionInfo(_actionsRepository.CreateSequenceAction(name, description, sequenceActionType.Value, sequenceIdentifier.Value)));
        }

        return Json(new MainActionInfo(_actionsRepository.CreateMainAction(name, description)));
    }

    /// <summary>
    /// HTTP GET call to the api/actions/{identifier:Guid} endpoint
    /// </summary>
    /// <param name="identifier">The action identifier</param>
    /// <returns>The response corresponding to the request success</returns>
    [Route("{identifier:Guid}")]
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(MainActionInfo), 200)]
    [ProducesResponseType(typeof(ApiResponse), 401)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    public IActionResult GetAction(Guid identifier)
    {
        var action = _actionsRepository.GetAction(identifier);
        // A missing action gives a 404 ApiResponse instead of a null body.
        if (action != null)
        {
            if (action is SequenceAction sequenceAction)
            {
                return Json(new SequenceActionInfo(sequenceAction));
            }

            return Json(new MainActionInfo(action));
        }

        return ApiResponse.ResultFromMessage(404, Resources.ActionNotFound);
    }

    /// <summary>
    /// HTTP DELETE call to the api/actions/{identifier}
    /// </summary>
    /// <param name="identifier">The action identifier to delete</param>
    /// <returns>The response object indicating indicating the results of the operation</returns>
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 401)]
    [HttpDelete]
    [Route("{identifier:Guid}")]
    [Produces("application/json")]
    public IActionResult Delete(Guid identifier)
    {
        // Checked first so that deleting an unknown identifier returns 404 rather than reaching
        // DeleteAction with null.
        var action = _actionsRepository.GetAction(identifier);
        if (action == null)
        {
            return ApiResponse.ResultFromMessage(404, Resources.ActionNotFound);
        }

        _actionsRepository.DeleteAction(action);
        return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
    }
}
