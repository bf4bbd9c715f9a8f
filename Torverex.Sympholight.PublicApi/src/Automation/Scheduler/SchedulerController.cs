/*
 * Serves a JSON HTTP API for scheduler events and the actions held in each event's BeginActions
 * and EndActions lists. Events come from the scheduler event repository, while actions are built
 * from info objects with the actions repository, attached to one list, then saved with the event's
 * Commit. Single-action handlers match the route Guid's default string form against each action's
 * Identifier, searching BeginActions first. Updates drop the old entry from both lists and append
 * a new action with the same identifier, and deletes commit the event before deleting the action.
 * Unknown events or actions, mismatched action types and other execution types get 404.
 */
using Torverex.DistributedData;
using Torverex.Model.Automation.Scheduler;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Sequence;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler;

/// <summary>
///  Scheduler Controller.
/// </summary>
[ApiController]
[RequireUserRoles("Administrator", "ProjectMaintainer")]
[Route("api/[controller]")]
public sealed class SchedulerController : Controller
{
    /// <summary>
    /// Source of every SchedulerEvent handled here. All endpoints treat a null from GetEvent as an
    /// unknown identifier. The events it returns are changed in place and saved through their own
    /// Commit, not through a save call on this repository.
    /// </summary>
    private readonly SchedulerEventRepository _schedulerEventRepository;

    /// <summary>
    /// Store for the action objects that events refer to. Create turns an info object into a
    /// MainAction, DeleteAction plus Commit removes one, and ClearActions empties it. Linking an
    /// action to an event is a separate step: the handlers replace the event's action lists
    /// themselves.
    /// </summary>
    private readonly ActionsRepository _actionsRepository;

    /// <summary>
    ///  Constructor.
    /// </summary>
    /// <param name="dataPool">Instance of repository pool.</param>
    public SchedulerController(InstanceRepositoryPool dataPool)
    {
        // Both repositories are taken from the injected pool when the controller is constructed,
        // so every handler in the same request works with these two instances.
        _schedulerEventRepository = dataPool.GetRepository<SchedulerEventRepository>();
        _actionsRepository = dataPool.GetRepository<ActionsRepository>();
    }

    /// <summary>
    /// Deletes all events.
    /// </summary>
    /// <response code="200">Returns ok result.</response>
    /// <response code="401">Unauthorized request.</response>
    [HttpDelete]
    [Route("clear")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    public IActionResult Clear()
    {
        // Events are cleared before actions. Neither call's result is checked, so the 200 response
        // does not depend on anything the repositories report back.
        _schedulerEventRepository.ClearEvents();
        _actionsRepository.ClearActions();

        return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
    }

    #region Events

    /// <summary>
    /// Get all events.
    /// </summary>
    /// <response code="200">Returns events collection.</response>
    /// <response code="401">Unauthorized request.</response>
    [HttpGet]
    [Route("events")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<SchedulerEventInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    public ActionResult<SchedulerEventInfoOutput> GetEvents()
    {
        // Every stored event is wrapped in a SchedulerEventInfoOutput, and ToArray materializes
        // the sequence before serialization, so the body is a JSON array. With no events the array
        // is empty and the status is still 200.
        return Json(_schedulerEventRepository.GetEvents().Select((SchedulerEvent schedulerEvent) =>
        {
            return new SchedulerEventInfoOutput(schedulerEvent);
        }).ToArray());
    }

    /// <summary>
    ///  Create a new event with input data.
    /// </summary>
    /// <response code="200">Returns created input.</response>
    /// <response code="400">Bad input request.</response>
    /// <response code="401">Unauthorized request.</response>
    [HttpPost]
    [Route("events")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SchedulerEventInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 400)] // Bad request
    public IActionResult CreateEvent([FromBody] SchedulerEventInfoInput schedulerEventInfoInput)
    {
        // A Duration, when present, must read as a time of day: hour 0 to 23, minute and second 0
        // to 59. For example 23:59:59 passes, while 24:00:00 or 10:60:00 returns 400 before the
        // repository is called. A null Duration skips the check entirely.
        if (schedulerEventInfoInput.Duration is not null
            && (schedulerEventInfoInput.Duration.Hour < 0 || schedulerEventInfoInput.Duration.Hour > 23 || schedulerEventInfoInput.Duration.Minute < 0 || schedulerEventInfoInput.Duration.Minute > 59 || schedulerEventInfoInput.Duration.Second < 0 || schedulerEventInfoInput.Duration.Second > 59))
        {
            return ApiResponse.ResultFromMessage(400, Resources.SchedulerDurationOutOfRange);
        }

        // The response is built from the SchedulerEvent returned by CreateEvent, not from the
        // request body, so it shows the event as the repository handed it back.
        return Json(new SchedulerEventInfoOutput(_schedulerEventRepository.CreateEvent(schedulerEventInfoInput)));
    }

    /// <summary>
    /// Get event data by event identifier.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns event.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SchedulerEventInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult GetEvent(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        // A null lookup result is answered with 404. The body uses the ActionNotFound message,
        // which is the same message the action endpoints below send for their own failures.
        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // A found event is wrapped in the same output type the list endpoint uses, so single and
        // list reads share one JSON shape.
        var result = Json(new SchedulerEventInfoOutput(eventRow));

        return result;
    }

    /// <summary>
    /// Delete event.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns deleted event.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SchedulerEventInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult DeleteEvent(Guid eventIdentifier)
    {
        // The event is fetched before deletion so the same instance can still be serialized after
        // DeleteEvent has removed it.
        SchedulerEvent? eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // DeleteEvent returning false is also answered with 404. A caller therefore sees the same
        // status whether the event was missing at lookup or the delete itself did not succeed.
        if (!_schedulerEventRepository.DeleteEvent(eventRow))
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // The output is built from the entry that was just removed, and no further repository call
        // is made.
        var result = Json(new SchedulerEventInfoOutput(eventRow));

        return result;
    }

    /// <summary>
    /// Update event data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="schedulerEventInfoInput">New input data.</param>
    /// <response code="200">Returns event.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    /// <response code="400">Bad input request.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SchedulerEventInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    [ProducesResponseType(typeof(ApiResponse), 400)] // Bad request
    public IActionResult Update(Guid eventIdentifier, [FromBody] SchedulerEventInfoInput schedulerEventInfoInput)
    {
        // This is the same Duration range check as in CreateEvent. It runs before the lookup, so
        // an out-of-range Duration gives 400 even for an unknown event: hour 25 sent to a missing
        // event yields 400, not 404.
        if (schedulerEventInfoInput.Duration is not null
            && (schedulerEventInfoInput.Duration.Hour < 0 || schedulerEventInfoInput.Duration.Hour > 23 || schedulerEventInfoInput.Duration.Minute < 0 || schedulerEventInfoInput.Duration.Minute > 59 || schedulerEventInfoInput.Duration.Second < 0 || schedulerEventInfoInput.Duration.Second > 59))
        {
            return ApiResponse.ResultFromMessage(400, Resources.SchedulerDurationOutOfRange);
        }

        // The existing event is resolved only after the input has passed, because UpdateEvent
        // needs this instance as its target.
        SchedulerEvent? entry = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (entry is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // UpdateEvent receives both the input and the existing entry, and the response is built
        // from its return value rather than from entry.
        var result = _schedulerEventRepository.UpdateEvent(schedulerEventInfoInput, entry);

        return Json(new SchedulerEventInfoOutput(result));
    }

    /// <summary>
    /// Update event position.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="position">New event position.</param>
    /// <response code="200">Returns success result.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    /// <response code="400">Bad input request.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/position")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    [ProducesResponseType(typeof(ApiResponse), 400)] // Bad request
    public IActionResult UpdatePosition(Guid eventIdentifier, [FromQuery] int position)
    {
        // The new position arrives in the query string, not the body, and the event must exist
        // before its position can change.
        SchedulerEvent? entry = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (entry is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // The repository decides which positions are acceptable. A false result is answered with
        // 400 and ErrorInvalidFormat, and success returns a plain 200 message with no event data.
        if (!_schedulerEventRepository.UpdatePosition(entry, position))
            return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);

        return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
    }

    #endregion Events

    #region Hyperlink Actions

    /// <summary>
    /// Gets all main actions of event.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions of event.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<MainActionInfoOutputEx>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Action not found
    public IActionResult GetEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // Returns whatever GetHyperlinkActions produces for the event, serialized as is,
            // without the type filtering that the endpoints below apply to GetActions.
            var resultDaliGroupOff = _schedulerEventRepository.GetHyperlinkActions(eventRow);
            return Json(resultDaliGroupOff);
        }

        // Only an unknown event reaches this 404. An event without actions still goes through the
        // branch above.
        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion Hyperlink Actions

    #region OscActions

    #region Sequence Actions

    /// <summary>
    /// Get all Osc sequence actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/sequences/playstate")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<SequenceActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetSequencePlayStateEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // GetActions yields output objects of mixed action types. Where keeps only
        // SequenceActionInfoOutput instances, and Cast types the sequence for serialization. An
        // existing event with no sequence actions therefore returns an empty JSON array with 200,
        // not 404.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is SequenceActionInfoOutput).Cast<SequenceActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new Osc sequence action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="sequenceActionInfoInput">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/sequences/playstate")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SequenceActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateEventSequenceActions(Guid eventIdentifier, [FromBody] SequenceActionInfoInput sequenceActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // The pattern Begin or End applies to ActionExecutionType alone. The branch therefore
        // needs an existing event and one of those two execution types, and any other value goes
        // straight to the 404 at the end without creating anything.
        if (eventRow is not null && sequenceActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            // Each new action gets a fresh Guid and Position 0. PlayState from the input is stored
            // as the action's ActionType, and the input's SequenceIdentifier, Name and Description
            // are copied across.
            var action = new SequenceActionInfo
            {
                Identifier = Guid.NewGuid(),
                Description = sequenceActionInfoInput.Description,
                Name = sequenceActionInfoInput.Name,
                Position = 0,
                ActionType = sequenceActionInfoInput.PlayState,
                SequenceIdentifier = sequenceActionInfoInput.SequenceIdentifier,
            };
            // Create turns the info object into a model action. A null result skips attaching,
            // leaves the event uncommitted and ends in 404.
            var mainAction = _actionsRepository.Create(action);

            if (mainAction is not null)
            {
                if (sequenceActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                {
                    // Append adds the action after the existing entries, so earlier actions keep
                    // their order: a Begin list [A, B] becomes [A, B, new]. Only the list named by
                    // the execution type is changed.
                    eventRow.BeginActions.Values = eventRow.BeginActions.Values.Append(mainAction);
                }

                if (sequenceActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                {
                    eventRow.EndActions.Values = eventRow.EndActions.Values.Append(mainAction);
                }
                // Commit runs once, after whichever list was replaced, so the event is saved with
                // the new action attached.
                eventRow.Commit();
                // The explicit cast throws InvalidCastException if Create returned a MainAction
                // that is not a SequenceAction. The execution type in the response is the one from
                // the request.
                return Json(new SequenceActionInfoOutput((Torverex.Model.Automation.Actions.SequenceAction)mainAction, sequenceActionInfoInput.ActionExecutionType));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get sequence action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/sequences/playstate")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SequenceActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventSequenceAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // Identifiers are compared as strings against the route Guid's default form, lowercase
            // with hyphens, using case-sensitive equality. A stored identifier in another case or
            // format would not match. FirstOrDefault takes the first entry with that identifier,
            // and the as cast turns an entry of another action type into null.
            var beginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.SequenceAction;
            if (beginAction is not null)
            {
                // A match in BeginActions is reported as Begin, and EndActions is not searched.
                return Json(new SequenceActionInfoOutput(beginAction, ActionExecutionType.Begin));
            }

            // Reached when BeginActions held no sequence action with this identifier, including
            // when it held a different action type under it. A match here is reported as End.
            var endAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.SequenceAction;
            if (endAction is not null)
            {
                return Json(new SequenceActionInfoOutput(endAction, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event Osc sequence actions data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="sequenceActionInfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/sequences/playstate")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SequenceActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventSequenceAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] SequenceActionInfoInput sequenceActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // This is the same guard as creation: the event must exist and the requested type must be
        // Begin or End. The requested type names the list the action will end up in, which need
        // not be the list it is in now.
        if (eventRow is not null && sequenceActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // found becomes true only when the first entry with this identifier is a
            // SequenceAction, checking BeginActions and then EndActions. An identifier held by
            // another action type leaves it false, and the request ends in 404.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.SequenceAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.SequenceAction)
                {
                    found = true;
                }

            if (found)
            {
                // Both lists are rebuilt without the old entry, which lets the action move between
                // Begin and End. Example: Begin [A, S, B] and End [C], updated with End, give
                // Begin [A, B] and End [C, S]. ToList makes the results mutable for the Add below.
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                // The route identifier is reused, so the action keeps its identity across updates.
                // The other fields are copied from the request body.
                var data = new SequenceActionInfo
                {
                    Identifier = actionIdentifier,
                    ActionType = sequenceActionInfoInput.PlayState,
                    SequenceIdentifier = sequenceActionInfoInput.SequenceIdentifier,
                    Name = sequenceActionInfoInput.Name,
                    Description = sequenceActionInfoInput.Description
                };

                // A new action is created from the info instead of editing the old one in place,
                // and the old instance is only taken out of the event's lists here. A null result
                // leaves the event untouched and ends in 404.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    // Exactly one of these branches runs, because the type was already narrowed to
                    // Begin or End. The action is appended, so it ends up last in its list even if
                    // it was first before the update.
                    if (sequenceActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        beginList.Add(mainAction);
                    }

                    if (sequenceActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        endList.Add(mainAction);
                    }

                    // Both lists are assigned even when only one of them gained the action,
                    // because the old entry was filtered out of both. Commit then saves the event
                    // once.
                    eventRow.BeginActions.Values = beginList;
                    eventRow.EndActions.Values = endList;
                    eventRow.Commit();
                    // As in creation, the cast throws if Create returned a different MainAction
                    // subtype.
                    return Json(new SequenceActionInfoOutput((Torverex.Model.Automation.Actions.SequenceAction)mainAction, sequenceActionInfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }



    /// <summary>
    /// Delete sequence action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/sequences/playstate")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SequenceActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventSequenceAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // Delete searches BeginActions first. An entry with this identifier that is not a
            // SequenceAction becomes null through as, so EndActions is checked next.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.SequenceAction? action = mainAction as Torverex.Model.Automation.Actions.SequenceAction;
            if (action is not null)
            {
                // The event is rewritten without the entry and committed before the action is
                // removed from the actions repository, so the event stops listing it first.
                // Example: Begin [A, S, B] becomes [A, B].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = beginList;
                eventRow.Commit();

                // DeleteAction gets the MainAction reference found in the event, and the actions
                // repository is committed separately from the event.
                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                // The removed action is still serialized in the response, tagged with the list it
                // was deleted from.
                return Json(new SequenceActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // Reached when no sequence action with this identifier was in BeginActions. The same
            // removal steps then run against EndActions.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.SequenceAction;
            if (action is not null)
            {
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = endList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new SequenceActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        // Covers an unknown event, and an identifier that matches no sequence action in either
        // list.
        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion Sequence Actions
    #endregion OscActions

    #region DaliActions

    #region DaliGroupSceneNumber Actions

    /// <summary>
    /// Get all daligroup SceneNumber actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/scenenumber")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<DaliGroupSceneNumberActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetDaliGroupSceneNumberActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // Filters the event's mixed outputs down to DaliGroupSceneNumberActionInfoOutput. An event
        // without scene number actions gives an empty array with 200.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is DaliGroupSceneNumberActionInfoOutput).Cast<DaliGroupSceneNumberActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new daligroup SceneNumber action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="daliGroupSceneNumberActionInfo">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/scenenumber")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupSceneNumberActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateDaliGroupSceneNumberAction(Guid eventIdentifier, [FromBody] DaliGroupSceneNumberActionInfoInput daliGroupSceneNumberActionInfo)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // The event must exist and the execution type must be Begin or End. Otherwise nothing is
        // created and the 404 below is returned.
        if (eventRow is not null && daliGroupSceneNumberActionInfo.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            // DaliGroupIdentifier and SceneNumber are copied from the input as given. The
            // identifier is a fresh Guid and Position starts at 0.
            var action = new DaliGroupSceneNumberActionInfo
            {
                Identifier = Guid.NewGuid(),
                Description = daliGroupSceneNumberActionInfo.Description,
                Name = daliGroupSceneNumberActionInfo.Name,
                Position = 0,
                DaliGroupIdentifier = daliGroupSceneNumberActionInfo.DaliGroupIdentifier,
                SceneNumber = daliGroupSceneNumberActionInfo.SceneNumber,
            };
            // The actions repository builds the model action. When it returns null, the event is
            // left unchanged and the request ends in 404.
            var mainAction = _actionsRepository.Create(action);

            if (mainAction is not null)
            {
                if (daliGroupSceneNumberActionInfo.ActionExecutionType == ActionExecutionType.Begin)
                {
                    // The new action goes to the end of the requested list. With End, [X] would
                    // become [X, new] while BeginActions stays untouched.
                    eventRow.BeginActions.Values = eventRow.BeginActions.Values.Append(mainAction);
                }

                if (daliGroupSceneNumberActionInfo.ActionExecutionType == ActionExecutionType.End)
                {
                    eventRow.EndActions.Values = eventRow.EndActions.Values.Append(mainAction);
                }
                // A single Commit saves the event after the list change.
                eventRow.Commit();

                // The cast to DaliGroupSceneNumberAction throws InvalidCastException if Create
                // produced another action type.
                return Json(new DaliGroupSceneNumberActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction)mainAction, daliGroupSceneNumberActionInfo.ActionExecutionType));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get event daligroup SceneNumber action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/scenenumber")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupSceneNumberActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventDaliGroupSceneNumberAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // Begin entries are searched first. The as cast yields null when the identifier
            // belongs to another action type, so that case also falls through to EndActions.
            var beginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction;
            if (beginAction is not null)
            {
                return Json(new DaliGroupSceneNumberActionInfoOutput(beginAction, ActionExecutionType.Begin));
            }

            // Checked only when no scene number action matched in BeginActions. A match here is
            // returned tagged as End.
            var endAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction;
            if (endAction is not null)
            {
                return Json(new DaliGroupSceneNumberActionInfoOutput(endAction, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event daligroup SceneNumber action data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="daligroupActionInfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/scenenumber")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupSceneNumberActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventDaliGroupSceneNumberAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] DaliGroupSceneNumberActionInfoInput daligroupActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // The execution type decides the destination list after the update, so a Begin action
        // updated with End moves to EndActions.
        if (eventRow is not null && daligroupActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // The action must already exist as a DaliGroupSceneNumberAction in either list. The
            // first entry with the identifier is tested, and a different type leaves found false.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction)
                {
                    found = true;
                }

            if (found)
            {
                // Filtering both lists removes the old entry wherever it was. Example: Begin [N,
                // G] with a Begin request becomes [G, N'], so the updated action moves behind G.
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                // The info keeps the route identifier and sets Position to 0, and the group and
                // scene number come from the request.
                var data = new DaliGroupSceneNumberActionInfo
                {
                    Identifier = actionIdentifier,
                    Description = daligroupActionInfoInput.Description,
                    Name = daligroupActionInfoInput.Name,
                    Position = 0,
                    DaliGroupIdentifier = daligroupActionInfoInput.DaliGroupIdentifier,
                    SceneNumber = daligroupActionInfoInput.SceneNumber,
                };

                // The replacement is created through the actions repository. The old instance is
                // not passed to DeleteAction here; it is only filtered out of the lists.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    // Only one of the two branches can run, since the type is already limited to
                    // Begin or End.
                    if (daligroupActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        beginList.Add(mainAction);
                    }

                    if (daligroupActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        endList.Add(mainAction);
                    }

                    // Both filtered lists are written back and saved with one Commit, so the old
                    // entry disappears and the new one appears in the same save.
                    eventRow.BeginActions.Values = beginList;
                    eventRow.EndActions.Values = endList;
                    eventRow.Commit();
                    return Json(new DaliGroupSceneNumberActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction)mainAction, daligroupActionInfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }


    /// <summary>
    /// Delete daligroup SceneNumber action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/scenenumber")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupSceneNumberActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventDalGroupSceneNumberAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // The first entry with this identifier in BeginActions counts only if it is a
            // DaliGroupSceneNumberAction.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction? action = mainAction as Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction;
            if (action is not null)
            {
                // The event is rewritten and committed before the action is removed from the
                // actions repository. For example, Begin [S, A] becomes [A].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = beginList;
                eventRow.Commit();

                // The action reference found in the event is deleted, and the actions repository
                // is saved with its own Commit.
                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupSceneNumberActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // The same steps run against EndActions when BeginActions held no matching scene
            // number action.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.DaliGroupSceneNumberAction;
            if (action is not null)
            {
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = endList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupSceneNumberActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        // Returned for an unknown event, or when no scene number action has this identifier in
        // either list.
        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion DaliGroupSceneNumber Actions

    #region DaliGroupBrightness Actions

    /// <summary>
    /// Get all DaliGroup Brightness actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/brightness")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<DaliGroupBrightnessActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetDaliGroupBrightnessEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // Keeps only DaliGroupBrightnessActionInfoOutput items from GetActions, so other action
        // outputs on the same event are left out.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is DaliGroupBrightnessActionInfoOutput).Cast<DaliGroupBrightnessActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new DaliGroup Brightness action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="daliGroupBrightnessActioninfoInput">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/brightness")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupBrightnessActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateDaliGroupBrightnessAction(Guid eventIdentifier, [FromBody] DaliGroupBrightnessActioninfoInput daliGroupBrightnessActioninfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // Creation requires an existing event and an execution type of Begin or End. The pattern
        // covers both values, and anything else ends in 404.
        if (eventRow is not null && daliGroupBrightnessActioninfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            // BrightLevel and DaliGroupIdentifier come straight from the input. The new action
            // gets a fresh Guid and Position 0.
            var action = new DaliGroupBrightnessActionInfo
            {
                Identifier = Guid.NewGuid(),
                Description = daliGroupBrightnessActioninfoInput.Description,
                Name = daliGroupBrightnessActioninfoInput.Name,
                Position = 0,
                BrightLevel = daliGroupBrightnessActioninfoInput.BrightLevel,
                DaliGroupIdentifier = daliGroupBrightnessActioninfoInput.DaliGroupIdentifier
            };
            // A null from Create leaves the event unchanged, and the request falls through to 404.
            var mainAction = _actionsRepository.Create(action);

            if (mainAction is not null)
            {
                if (daliGroupBrightnessActioninfoInput.ActionExecutionType == ActionExecutionType.Begin)
                {
                    // Begin [A] becomes [A, new], and EndActions is not touched in this branch.
                    eventRow.BeginActions.Values = eventRow.BeginActions.Values.Append(mainAction);
                }

                if (daliGroupBrightnessActioninfoInput.ActionExecutionType == ActionExecutionType.End)
                {
                    eventRow.EndActions.Values = eventRow.EndActions.Values.Append(mainAction);
                }
                // The event is saved once, after its list has changed.
                eventRow.Commit();

                // The response echoes the requested execution type. The cast throws if Create
                // returned something other than a DaliGroupBrightnessAction.
                return Json(new DaliGroupBrightnessActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupBrightnessAction)mainAction, daliGroupBrightnessActioninfoInput.ActionExecutionType));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get event DaliGroup Brightness action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/brightness")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupBrightnessActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventDaliGroupBrightnessAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // Matches on the string form of the route Guid. If the first entry with this
            // identifier is not a brightness action, it becomes null here and the End list is
            // searched.
            var BrightnessBeginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupBrightnessAction;
            if (BrightnessBeginAction is not null)
            {
                return Json(new DaliGroupBrightnessActionInfoOutput(BrightnessBeginAction, ActionExecutionType.Begin));
            }

            // End is searched only after no brightness action matched in BeginActions.
            var BrightnessEndAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupBrightnessAction;
            if (BrightnessEndAction is not null)
            {
                return Json(new DaliGroupBrightnessActionInfoOutput(BrightnessEndAction, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event DaliGroup Brightness action data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="daliGroupBrightnessActioninfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/brightness")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupBrightnessActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventDaliGroupBrightnessAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] DaliGroupBrightnessActioninfoInput daliGroupBrightnessActioninfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // The event must exist and the body must ask for Begin or End. That choice picks the list
        // the updated action lands in.
        if (eventRow is not null && daliGroupBrightnessActioninfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // found requires the first entry with this identifier, checking the Begin list first,
            // to be a DaliGroupBrightnessAction.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupBrightnessAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupBrightnessAction)
                {
                    found = true;
                }

            if (found)
            {
                // Both lists lose the old entry. Example: Begin [B] and End [C], updated with End,
                // become Begin [] and End [C, B'].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                // The route identifier and Position 0 are set, and BrightLevel and the group come
                // from the request.
                var data = new DaliGroupBrightnessActionInfo
                {
                    Identifier = actionIdentifier,
                    Description = daliGroupBrightnessActioninfoInput.Description,
                    Name = daliGroupBrightnessActioninfoInput.Name,
                    Position = 0,
                    BrightLevel = daliGroupBrightnessActioninfoInput.BrightLevel,
                    DaliGroupIdentifier = daliGroupBrightnessActioninfoInput.DaliGroupIdentifier
                };

                // The replacement action comes from Create, and the old one is just left out of
                // the rebuilt lists.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    // The updated action is appended to the requested list, so it ends up last
                    // there.
                    if (daliGroupBrightnessActioninfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        beginList.Add(mainAction);
                    }

                    if (daliGroupBrightnessActioninfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        endList.Add(mainAction);
                    }

                    // Both lists are written back because the old entry may have been removed from
                    // either one. One Commit saves them together.
                    eventRow.BeginActions.Values = beginList;
                    eventRow.EndActions.Values = endList;
                    eventRow.Commit();
                    return Json(new DaliGroupBrightnessActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupBrightnessAction)mainAction, daliGroupBrightnessActioninfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }


    /// <summary>
    /// Delete DaliGroup Brightness action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/brightness")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupBrightnessActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventDalGroupBrightnessAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // Only a DaliGroupBrightnessAction counts as a match in BeginActions. Another type
            // under this identifier sends the search on to EndActions.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.DaliGroupBrightnessAction? action = mainAction as Torverex.Model.Automation.Actions.DaliGroupBrightnessAction;
            if (action is not null)
            {
                // The event drops the entry and is committed before the action is deleted from the
                // actions repository. For example, Begin [X, B, Y] becomes [X, Y].
                var brightnessBeginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = brightnessBeginList;
                eventRow.Commit();

                // Deletes the reference taken from the event, then commits the actions repository
                // separately.
                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupBrightnessActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // Falls back to EndActions, keeping the same order: remove, commit the event, then
            // delete the action.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.DaliGroupBrightnessAction;
            if (action is not null)
            {
                var brightnessEndList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = brightnessEndList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupBrightnessActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion DaliGroupBrightness Actions

    #region DaliGroupOff Actions

    /// <summary>
    /// Get all DaliGroup Off actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/off")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<DaliGroupOffActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetDaliGroupOffEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // Only DaliGroupOffActionInfoOutput items remain after filtering GetActions. An existing
        // event without such actions returns an empty list.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is DaliGroupOffActionInfoOutput).Cast<DaliGroupOffActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new DaliGroup Off action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="daliGroupOffActionInfoInput">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/off")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOffActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateDaliGroupOffAction(Guid eventIdentifier, [FromBody] DaliGroupOffActionInfoInput daliGroupOffActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // Begin or End is required alongside an existing event. For any other execution type
        // nothing is created.
        if (eventRow is not null && daliGroupOffActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            // Besides name and description, the off action carries only the group identifier. It
            // gets a fresh Guid and Position 0.
            var action = new DaliGroupOffActionInfo
            {
                Identifier = Guid.NewGuid(),
                Description = daliGroupOffActionInfoInput.Description,
                Name = daliGroupOffActionInfoInput.Name,
                Position = 0,
                DaliGroupIdentifier = daliGroupOffActionInfoInput.DaliGroupIdentifier
            };
            // If Create returns null, the event is not changed and 404 follows.
            var mainAction = _actionsRepository.Create(action);

            if (mainAction is not null)
            {
                if (daliGroupOffActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                {
                    // Appends at the end of the list, so Begin [A, B] becomes [A, B, new].
                    eventRow.BeginActions.Values = eventRow.BeginActions.Values.Append(mainAction);
                }

                if (daliGroupOffActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                {
                    eventRow.EndActions.Values = eventRow.EndActions.Values.Append(mainAction);
                }
                eventRow.Commit();

                // The cast to DaliGroupOffAction throws if Create yielded another type.
                return Json(new DaliGroupOffActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupOffAction)mainAction, daliGroupOffActionInfoInput.ActionExecutionType));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get event DaliGroup Off action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/off")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOffActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventDaliGroupoffAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // The Begin list is searched first. An entry of another type with the same identifier
            // is turned into null by as.
            var offBeginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupOffAction;
            if (offBeginAction is not null)
            {
                return Json(new DaliGroupOffActionInfoOutput(offBeginAction, ActionExecutionType.Begin));
            }

            // Searched when no off action matched in BeginActions.
            var offEndAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupOffAction;
            if (offEndAction is not null)
            {
                return Json(new DaliGroupOffActionInfoOutput(offEndAction, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event DaliGroup Off action data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="daliGroupOffActionInfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/off")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOffActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventDaliGroupOffAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] DaliGroupOffActionInfoInput daliGroupOffActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null && daliGroupOffActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // The identifier must belong to a DaliGroupOffAction already attached to the event.
            // Otherwise found stays false and the request gets 404.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupOffAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupOffAction)
                {
                    found = true;
                }

            if (found)
            {
                // The old entry is removed from both lists. For example, Begin [O, P] updated with
                // Begin becomes [P, O'], which moves the action to the end.
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var data = new DaliGroupOffActionInfo
                {
                    Identifier = actionIdentifier,
                    Description = daliGroupOffActionInfoInput.Description,
                    Name = daliGroupOffActionInfoInput.Name,
                    Position = 0,
                    DaliGroupIdentifier = daliGroupOffActionInfoInput.DaliGroupIdentifier
                };

                // A new action is created under the same identifier, and the previous instance is
                // dropped from the lists without calling DeleteAction.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    if (daliGroupOffActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        beginList.Add(mainAction);
                    }

                    if (daliGroupOffActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        endList.Add(mainAction);
                    }

                    // Both rebuilt lists replace the event's values, and a single Commit saves
                    // them.
                    eventRow.BeginActions.Values = beginList;
                    eventRow.EndActions.Values = endList;
                    eventRow.Commit();
                    return Json(new DaliGroupOffActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupOffAction)mainAction, daliGroupOffActionInfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }


    /// <summary>
    /// Delete DaliGroup Off action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/off")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOffActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventDalGroupOffAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // Takes the first entry in BeginActions with this identifier and keeps it only if it
            // is a DaliGroupOffAction.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.DaliGroupOffAction? action = mainAction as Torverex.Model.Automation.Actions.DaliGroupOffAction;
            if (action is not null)
            {
                // The event is committed without the entry before the action is deleted and the
                // actions repository committed. For example, Begin [O] becomes [].
                var offBeginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = offBeginList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupOffActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // Repeats the same lookup and removal against EndActions.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.DaliGroupOffAction;
            if (action is not null)
            {
                var offEndList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = offEndList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupOffActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion DaliGroupOff Actions

    #region DaliGroupTemperature Actions

    /// <summary>
    /// Get all DaliGroup Temperature actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/temperature")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<DaliGroupColorTemperatureActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetDaliGroupTemperatureEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // The event's mixed outputs are narrowed to DaliGroupColorTemperatureActionInfoOutput, and
        // anything else attached to the event is skipped.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is DaliGroupColorTemperatureActionInfoOutput).Cast<DaliGroupColorTemperatureActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new DaliGroup Temperature action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="daliGroupColorTemperatureActionInfoInput">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/temperature")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorTemperatureActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateDaliGroupTemperatureAction(Guid eventIdentifier, [FromBody] DaliGroupColorTemperatureActionInfoInput daliGroupColorTemperatureActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // An existing event and a Begin or End execution type are needed. Other values return 404
        // without creating an action.
        if (eventRow is not null && daliGroupColorTemperatureActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            // Temperature and DaliGroupIdentifier are taken from the input as given. The
            // identifier is a fresh Guid and Position is 0.
            var action = new DaliGroupColorTemperatureActionInfo
            {
                Identifier = Guid.NewGuid(),
                Description = daliGroupColorTemperatureActionInfoInput.Description,
                Name = daliGroupColorTemperatureActionInfoInput.Name,
                Position = 0,
                Temperature = daliGroupColorTemperatureActionInfoInput.Temperature,
                DaliGroupIdentifier = daliGroupColorTemperatureActionInfoInput.DaliGroupIdentifier
            };
            // A null from Create means no action was made, so the event stays as it was and 404 is
            // returned.
            var mainAction = _actionsRepository.Create(action);

            if (mainAction is not null)
            {
                if (daliGroupColorTemperatureActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                {
                    // The new temperature action is appended, so Begin [A] becomes [A, T].
                    eventRow.BeginActions.Values = eventRow.BeginActions.Values.Append(mainAction);
                }

                if (daliGroupColorTemperatureActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                {
                    eventRow.EndActions.Values = eventRow.EndActions.Values.Append(mainAction);
                }
                eventRow.Commit();

                // The cast to DaliGroupColorTemperatureAction throws if Create returned another
                // subtype.
                return Json(new DaliGroupColorTemperatureActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction)mainAction, daliGroupColorTemperatureActionInfoInput.ActionExecutionType));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get event DaliGroup Temperature action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/temperature")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorTemperatureActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventDaliGroupTemperatureAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // Searches BeginActions for the first entry with this identifier and keeps it only
            // when it is a color temperature action.
            var temperatureBeginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction;
            if (temperatureBeginAction is not null)
            {
                return Json(new DaliGroupColorTemperatureActionInfoOutput(temperatureBeginAction, ActionExecutionType.Begin));
            }

            // EndActions is consulted only if BeginActions gave no color temperature match.
            var temperatureEndAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction;
            if (temperatureEndAction is not null)
            {
                return Json(new DaliGroupColorTemperatureActionInfoOutput(temperatureEndAction, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event DaliGroup Temperature action data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="daliGroupColorTemperatureActionInfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/temperature")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorTemperatureActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventDaliGroupTemperatureAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] DaliGroupColorTemperatureActionInfoInput daliGroupColorTemperatureActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null && daliGroupColorTemperatureActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // found is set only when the matching entry is a DaliGroupColorTemperatureAction. A
            // different action type under this identifier ends in 404.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction)
                {
                    found = true;
                }

            if (found)
            {
                // The old entry is filtered out of both lists. For example, Begin [T] and End [E],
                // updated with End, give Begin [] and End [E, T'].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                // The route identifier is kept, Position is 0, and Temperature and the group are
                // copied from the request.
                var data = new DaliGroupColorTemperatureActionInfo
                {
                    Identifier = actionIdentifier,
                    Description = daliGroupColorTemperatureActionInfoInput.Description,
                    Name = daliGroupColorTemperatureActionInfoInput.Name,
                    Position = 0,
                    Temperature = daliGroupColorTemperatureActionInfoInput.Temperature,
                    DaliGroupIdentifier = daliGroupColorTemperatureActionInfoInput.DaliGroupIdentifier
                };

                // Creates the replacement action. The previous one is only removed from the
                // event's lists.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    if (daliGroupColorTemperatureActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        beginList.Add(mainAction);
                    }

                    if (daliGroupColorTemperatureActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        endList.Add(mainAction);
                    }

                    // Both lists go back onto the event and are saved with one Commit.
                    eventRow.BeginActions.Values = beginList;
                    eventRow.EndActions.Values = endList;
                    eventRow.Commit();
                    return Json(new DaliGroupColorTemperatureActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction)mainAction, daliGroupColorTemperatureActionInfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }


    /// <summary>
    /// Delete DaliGroup Temperature action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/temperature")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorTemperatureActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventDalGroupTemperatureAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // The BeginActions match must be a DaliGroupColorTemperatureAction. Otherwise the
            // search continues in EndActions.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction? action = mainAction as Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction;
            if (action is not null)
            {
                // The event is saved without the entry before the actions repository deletes it.
                // For example, Begin [T, A] becomes [A].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = beginList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupColorTemperatureActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // Applies the same removal to EndActions when Begin held no match.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.DaliGroupColorTemperatureAction;
            if (action is not null)
            {
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = endList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupColorTemperatureActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion DaliGroupTemperature Actions

    #region DaliGroupHsl Actions

    /// <summary>
    /// Get all DaliGroup Hsl actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/hsl")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<DaliGroupColorHslActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetDaliGroupHslEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // Only DaliGroupColorHslActionInfoOutput items from GetActions are returned. An event
        // without them yields an empty array.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is DaliGroupColorHslActionInfoOutput).Cast<DaliGroupColorHslActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new DaliGroup Hsl action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="daliGroupColorHslActionInfoInput">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/hsl")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorHslActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateDaliGroupHslAction(Guid eventIdentifier, [FromBody] DaliGroupColorHslActionInfoInput daliGroupColorHslActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // Requires an existing event and a Begin or End execution type. Any other combination
        // leads to the final 404.
        if (eventRow is not null && daliGroupColorHslActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            // Hue, Luminance and Saturation are copied as given, together with the group
            // identifier. The new action has a fresh Guid and Position 0.
            var action = new DaliGroupColorHslActionInfo
            {
                Identifier = Guid.NewGuid(),
                Description = daliGroupColorHslActionInfoInput.Description,
                Name = daliGroupColorHslActionInfoInput.Name,
                Position = 0,
                Hue = daliGroupColorHslActionInfoInput.Hue,
                Luminance = daliGroupColorHslActionInfoInput.Luminance,
                Saturation = daliGroupColorHslActionInfoInput.Saturation,
                DaliGroupIdentifier = daliGroupColorHslActionInfoInput.DaliGroupIdentifier
            };
            // When Create returns null, nothing is attached and the request ends in 404.
            var mainAction = _actionsRepository.Create(action);

            if (mainAction is not null)
            {
                if (daliGroupColorHslActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                {
                    // The HSL action is added after the existing Begin entries, so [A, B] becomes
                    // [A, B, new].
                    eventRow.BeginActions.Values = eventRow.BeginActions.Values.Append(mainAction);
                }

                if (daliGroupColorHslActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                {
                    eventRow.EndActions.Values = eventRow.EndActions.Values.Append(mainAction);
                }
                eventRow.Commit();

                // The cast to DaliGroupColorHslAction throws if Create returned another action
                // type.
                return Json(new DaliGroupColorHslActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupColorHslAction)mainAction, daliGroupColorHslActionInfoInput.ActionExecutionType));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get event DaliGroup Hsl action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/hsl")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorHslActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventDaliGroupHslAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // The BeginActions match must be a DaliGroupColorHslAction, and another type under the
            // same identifier becomes null here.
            var hslBeginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupColorHslAction;
            if (hslBeginAction is not null)
            {
                var result = Json(new DaliGroupColorHslActionInfoOutput(hslBeginAction, ActionExecutionType.Begin));

                return result;
            }

            // Searched only when no HSL action matched in BeginActions, and the result is tagged
            // End.
            var hslEndAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupColorHslAction;
            if (hslEndAction is not null)
            {
                var result = Json(new DaliGroupColorHslActionInfoOutput(hslEndAction, ActionExecutionType.End));

                return result;
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event DaliGroup Hsl action data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="daliGroupColorHslActionInfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/hsl")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorHslActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventDaliGroupHslAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] DaliGroupColorHslActionInfoInput daliGroupColorHslActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null && daliGroupColorHslActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // found turns true only for a DaliGroupColorHslAction found first under this
            // identifier, checking Begin and then End.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupColorHslAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupColorHslAction)
                {
                    found = true;
                }

            if (found)
            {
                // actionsBeginFirstPart and actionsEndFirstPart hold the two lists without the old
                // entry. For example, Begin [H] and End [] updated with End become Begin [] and
                // End [H'].
                List<Torverex.Model.Automation.Actions.MainAction> actionsBeginFirstPart = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                List<Torverex.Model.Automation.Actions.MainAction> actionsEndFirstPart = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                // The route identifier is reused, Position is 0, and the three color values and
                // the group come from the request.
                var data = new DaliGroupColorHslActionInfo
                {
                    Identifier = actionIdentifier,
                    Description = daliGroupColorHslActionInfoInput.Description,
                    Name = daliGroupColorHslActionInfoInput.Name,
                    Position = 0,
                    Hue = daliGroupColorHslActionInfoInput.Hue,
                    Luminance = daliGroupColorHslActionInfoInput.Luminance,
                    Saturation = daliGroupColorHslActionInfoInput.Saturation,
                    DaliGroupIdentifier = daliGroupColorHslActionInfoInput.DaliGroupIdentifier
                };

                // The replacement comes from Create, and the old instance is only removed from the
                // lists.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    if (daliGroupColorHslActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        actionsBeginFirstPart.Add(mainAction);
                    }

                    if (daliGroupColorHslActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        actionsEndFirstPart.Add(mainAction);
                    }

                    // Both lists are assigned back to the event and saved by a single Commit.
                    eventRow.BeginActions.Values = actionsBeginFirstPart;
                    eventRow.EndActions.Values = actionsEndFirstPart;
                    eventRow.Commit();
                    return Json(new DaliGroupColorHslActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupColorHslAction)mainAction, daliGroupColorHslActionInfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }


    /// <summary>
    /// Delete DaliGroup Hsl action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/hsl")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupColorHslActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventDalGroupHslAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // The first BeginActions entry with this identifier is kept only if it is a
            // DaliGroupColorHslAction.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.DaliGroupColorHslAction? action = mainAction as Torverex.Model.Automation.Actions.DaliGroupColorHslAction;
            if (action is not null)
            {
                // The event drops the entry and commits before the action repository deletes it.
                // For example, Begin [A, H] becomes [A].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = beginList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupColorHslActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // Applies the same steps to EndActions when Begin held no HSL match.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.DaliGroupColorHslAction;
            if (action is not null)
            {
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = endList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupColorHslActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion DaliGroupHsl Actions

    #region DaliGroupDaylightHarvest Actions

    /// <summary>
    /// Get all DaliGroup DaylightHarvest actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/daylightharvest")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<DaliGroupDaylightHarvestActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetDaliGroupDaylightHarvestEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // Filters GetActions to DaliGroupDaylightHarvestActionInfoOutput items, returning an empty
        // array when the event has none.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is DaliGroupDaylightHarvestActionInfoOutput).Cast<DaliGroupDaylightHarvestActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new DaliGroup DaylightHarvest action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="daliGroupDaylightHarvestActionInfoInput">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/daylightharvest")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupDaylightHarvestActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateDaliGroupDaylightHarvestAction(Guid eventIdentifier, [FromBody] DaliGroupDaylightHarvestActionInfoInput daliGroupDaylightHarvestActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // Only the event's existence is checked here. The execution type is handled by the two
        // branches below, and any other value reaches the 404.
        if (eventRow is not null)
        {
            if (daliGroupDaylightHarvestActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
            {
                // IsRamp, RampGradient, TargetValue and the group identifier are copied from the
                // input. The action gets a fresh Guid and Position 0.
                var action = new DaliGroupDaylightHarvestActionInfo
                {
                    Identifier = Guid.NewGuid(),
                    Description = daliGroupDaylightHarvestActionInfoInput.Description,
                    Name = daliGroupDaylightHarvestActionInfoInput.Name,
                    Position = 0,
                    IsRamp = daliGroupDaylightHarvestActionInfoInput.IsRamp,
                    RampGradient = daliGroupDaylightHarvestActionInfoInput.RampGradient,
                    TargetValue = daliGroupDaylightHarvestActionInfoInput.TargetValue,
                    DaliGroupIdentifier = daliGroupDaylightHarvestActionInfoInput.DaliGroupIdentifier
                };
                // Unlike the other create endpoints, this one builds the action with
                // ActionsFactory.ConvertToMainAction and commits the action itself before
                // attaching it. Its result is used without a null check.
                Torverex.Model.Automation.Actions.MainAction mainAction = ActionsFactory.ConvertToMainAction(action, _actionsRepository);

                mainAction.Commit();
                // The Begin list is copied with ToList and the action is added last. This gives
                // the same outcome as Append in the End branch: [A, B] becomes [A, B, new].
                var actionsBegin = eventRow.BeginActions.Values.ToList();
                actionsBegin.Add(mainAction);
                eventRow.BeginActions.Values = actionsBegin;
                // The action's own Commit runs before the event's, so the action is committed
                // before the event that lists it.
                eventRow.Commit();

                return Json(new DaliGroupDaylightHarvestActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction)mainAction, daliGroupDaylightHarvestActionInfoInput.ActionExecutionType));
            }

            if (daliGroupDaylightHarvestActionInfoInput.ActionExecutionType == ActionExecutionType.End)
            {
                var action = new DaliGroupDaylightHarvestActionInfo
                {
                    Identifier = Guid.NewGuid(),
                    Description = daliGroupDaylightHarvestActionInfoInput.Description,
                    Name = daliGroupDaylightHarvestActionInfoInput.Name,
                    Position = 0,
                    IsRamp = daliGroupDaylightHarvestActionInfoInput.IsRamp,
                    RampGradient = daliGroupDaylightHarvestActionInfoInput.RampGradient,
                    TargetValue = daliGroupDaylightHarvestActionInfoInput.TargetValue,
                    DaliGroupIdentifier = daliGroupDaylightHarvestActionInfoInput.DaliGroupIdentifier
                };
                // The End branch builds the action the same way, through ActionsFactory, and
                // commits it first.
                Torverex.Model.Automation.Actions.MainAction mainAction = ActionsFactory.ConvertToMainAction(action, _actionsRepository);

                mainAction.Commit();
                // Append places the action after the existing End entries, so [E] becomes [E,
                // new].
                IEnumerable<Torverex.Model.Automation.Actions.MainAction> actionsEnd = eventRow.EndActions.Values.Append(mainAction);
                eventRow.EndActions.Values = actionsEnd;
                eventRow.Commit();

                return Json(new DaliGroupDaylightHarvestActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction)mainAction, daliGroupDaylightHarvestActionInfoInput.ActionExecutionType));
            }
        }

        // Reached for an unknown event, or for an execution type that matched neither branch.
        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get event DaliGroup DaylightHarvest action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/daylightharvest")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupDaylightHarvestActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventDaliGroupDaylightHarvestAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // Looks in BeginActions first, and keeps the entry only if it is a
            // DaliGroupDaylightHarvestAction.
            var daylightHarvestBeginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction;
            if (daylightHarvestBeginAction is not null)
            {
                return Json(new DaliGroupDaylightHarvestActionInfoOutput(daylightHarvestBeginAction, ActionExecutionType.Begin));
            }

            // EndActions is checked when no daylight harvest action matched in BeginActions.
            var daylightHarvestEndAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction;
            if (daylightHarvestEndAction is not null)
            {
                return Json(new DaliGroupDaylightHarvestActionInfoOutput(daylightHarvestEndAction, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event DaliGroup DaylightHarvest action data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="daliGroupDaylightHarvestActionInfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/daylightharvest")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupDaylightHarvestActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventDaliGroupDaylightHarvestAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] DaliGroupDaylightHarvestActionInfoInput daliGroupDaylightHarvestActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null && daliGroupDaylightHarvestActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // found requires the first entry with this identifier to be a
            // DaliGroupDaylightHarvestAction, checking Begin and then End.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction)
                {
                    found = true;
                }

            if (found)
            {
                // Both lists are rebuilt without the old entry. For example, Begin [D, A] updated
                // with Begin becomes [A, D'].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                // The route identifier and Position 0 are set, and the ramp values, target value
                // and group come from the request.
                var data = new DaliGroupDaylightHarvestActionInfo
                {
                    Identifier = actionIdentifier,
                    Description = daliGroupDaylightHarvestActionInfoInput.Description,
                    Name = daliGroupDaylightHarvestActionInfoInput.Name,
                    Position = 0,
                    IsRamp = daliGroupDaylightHarvestActionInfoInput.IsRamp,
                    RampGradient = daliGroupDaylightHarvestActionInfoInput.RampGradient,
                    TargetValue = daliGroupDaylightHarvestActionInfoInput.TargetValue,
                    DaliGroupIdentifier = daliGroupDaylightHarvestActionInfoInput.DaliGroupIdentifier
                };

                // The update path uses _actionsRepository.Create and checks for null, unlike
                // creation, which goes through ActionsFactory.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    if (daliGroupDaylightHarvestActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        beginList.Add(mainAction);
                    }

                    if (daliGroupDaylightHarvestActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        endList.Add(mainAction);
                    }

                    // Both lists are written back and saved in one Commit, so the move and the
                    // replacement are applied together.
                    eventRow.BeginActions.Values = beginList;
                    eventRow.EndActions.Values = endList;
                    eventRow.Commit();
                    return Json(new DaliGroupDaylightHarvestActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction)mainAction, daliGroupDaylightHarvestActionInfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }


    /// <summary>
    /// Delete DaliGroup DaylightHarvest action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/daylightharvest")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SequenceActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventDalGroupDaylightHarvestAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // The BeginActions entry counts only when it is a DaliGroupDaylightHarvestAction.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction? action = mainAction as Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction;
            if (action is not null)
            {
                // The event is committed without the entry before the actions repository deletes
                // it. For example, Begin [D] becomes [].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = beginList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupDaylightHarvestActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // Repeats the lookup and removal in EndActions.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.DaliGroupDaylightHarvestAction;
            if (action is not null)
            {
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = endList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupDaylightHarvestActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion DaliGroupDaylightHarvest Actions

    #region DaliGroupOn Actions

    /// <summary>
    /// Get all DaliGroup On actions.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <response code="200">Returns actions collection.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/on")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ICollection<DaliGroupOnActionInfoOutput>), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event action not found
    public IActionResult GetDaliGroupOnEventActions(Guid eventIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is null)
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);

        // Only DaliGroupOnActionInfoOutput items are returned from the event's actions. An event
        // without them gives an empty array.
        var result = Json(_schedulerEventRepository.GetActions(eventRow).Where(x => x is DaliGroupOnActionInfoOutput).Cast<DaliGroupOnActionInfoOutput>());

        return result;
    }

    /// <summary>
    ///  Create a new DaliGroup On action with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="daliGroupOnActionInfoInput">Input data.</param>
    /// <response code="200">Returns created action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event not found.</response>
    [HttpPost]
    [Route("events/{eventIdentifier:Guid}/actions/daligroups/on")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOnActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event not found
    public IActionResult CreateDaliGroupOnAction(Guid eventIdentifier, [FromBody] DaliGroupOnActionInfoInput daliGroupOnActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        // Needs an existing event and a Begin or End execution type, and otherwise returns 404
        // without creating anything.
        if (eventRow is not null && daliGroupOnActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            // The on action holds the group identifier besides name and description. It has a
            // fresh Guid and Position 0.
            var action = new DaliGroupOnActionInfo
            {
                Identifier = Guid.NewGuid(),
                Description = daliGroupOnActionInfoInput.Description,
                Name = daliGroupOnActionInfoInput.Name,
                Position = 0,
                DaliGroupIdentifier = daliGroupOnActionInfoInput.DaliGroupIdentifier
            };
            // A null from Create leaves the event unchanged and ends in 404.
            var mainAction = _actionsRepository.Create(action);

            if (mainAction is not null)
            {
                if (daliGroupOnActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                {
                    // Appends to BeginActions, so [A] becomes [A, new].
                    eventRow.BeginActions.Values = eventRow.BeginActions.Values.Append(mainAction);
                }

                if (daliGroupOnActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                {
                    eventRow.EndActions.Values = eventRow.EndActions.Values.Append(mainAction);
                }
                eventRow.Commit();

                // The cast to DaliGroupOnAction throws if Create returned another subtype.
                return Json(new DaliGroupOnActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupOnAction)mainAction, daliGroupOnActionInfoInput.ActionExecutionType));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Get event DaliGroup On action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpGet]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/on")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOnActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult GetEventDaliGroupOnAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);

        if (eventRow is not null)
        {
            // Searches BeginActions first. An entry of another type under this identifier becomes
            // null and does not stop the End search.
            var onBeginAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupOnAction;
            if (onBeginAction is not null)
            {
                return Json(new DaliGroupOnActionInfoOutput(onBeginAction, ActionExecutionType.Begin));
            }

            // Used only when BeginActions had no on action with this identifier.
            var onEndAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) as Torverex.Model.Automation.Actions.DaliGroupOnAction;
            if (onEndAction is not null)
            {
                return Json(new DaliGroupOnActionInfoOutput(onEndAction, ActionExecutionType.End));
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }

    /// <summary>
    /// Update event DaliGroup On action data with input data.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <param name="daliGroupOnActionInfoInput">New input data.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpPut]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/on")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOnActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult UpdateEventDaliGroupOnAction(Guid eventIdentifier, Guid actionIdentifier, [FromBody] DaliGroupOnActionInfoInput daliGroupOnActionInfoInput)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null && daliGroupOnActionInfoInput.ActionExecutionType is ActionExecutionType.Begin or ActionExecutionType.End)
        {
            bool found = false;
            // found needs the first entry with this identifier to be a DaliGroupOnAction, checking
            // Begin and then End.
            if (eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupOnAction)
            {
                found = true;
            }

            if (!found)
                if (eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString()) is Torverex.Model.Automation.Actions.DaliGroupOnAction)
                {
                    found = true;
                }

            if (found)
            {
                // The old entry is filtered out of both lists. For example, End [N, B] updated
                // with Begin gives End [B] and Begin [..., N'].
                var beginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                var endList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString()).ToList();
                // The route identifier is reused with Position 0, and the group comes from the
                // request.
                var data = new DaliGroupOnActionInfo
                {
                    Identifier = actionIdentifier,
                    Description = daliGroupOnActionInfoInput.Description,
                    Name = daliGroupOnActionInfoInput.Name,
                    Position = 0,
                    DaliGroupIdentifier = daliGroupOnActionInfoInput.DaliGroupIdentifier
                };

                // A new action replaces the old one, and the old instance is only dropped from the
                // lists.
                var mainAction = _actionsRepository.Create(data);

                if (mainAction is not null)
                {
                    if (daliGroupOnActionInfoInput.ActionExecutionType == ActionExecutionType.Begin)
                    {
                        beginList.Add(mainAction);
                    }

                    if (daliGroupOnActionInfoInput.ActionExecutionType == ActionExecutionType.End)
                    {
                        endList.Add(mainAction);
                    }

                    // Both lists are reassigned and one Commit saves the event.
                    eventRow.BeginActions.Values = beginList;
                    eventRow.EndActions.Values = endList;
                    eventRow.Commit();
                    return Json(new DaliGroupOnActionInfoOutput((Torverex.Model.Automation.Actions.DaliGroupOnAction)mainAction, daliGroupOnActionInfoInput.ActionExecutionType));
                }
            }
        }

        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }


    /// <summary>
    /// Delete DaliGroup On action.
    /// </summary>
    /// <param name="eventIdentifier">Event identifier.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    /// <response code="200">Returns updated action.</response>
    /// <response code="401">Unauthorized request.</response>
    /// <response code="404">Event or action not found.</response>
    [HttpDelete]
    [Route("events/{eventIdentifier:Guid}/actions/{actionIdentifier:Guid}/daligroups/on")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(DaliGroupOnActionInfoOutput), 200)] // Success
    [ProducesResponseType(typeof(ApiResponse), 401)] // User not authorized
    [ProducesResponseType(typeof(ApiResponse), 404)] // Event or action not found
    public IActionResult DeleteEventDalGroupOnAction(Guid eventIdentifier, Guid actionIdentifier)
    {
        var eventRow = _schedulerEventRepository.GetEvent(eventIdentifier);
        if (eventRow is not null)
        {
            // The first BeginActions entry with this identifier counts only if it is a
            // DaliGroupOnAction.
            Torverex.Model.Automation.Actions.MainAction? mainAction = eventRow.BeginActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            Torverex.Model.Automation.Actions.DaliGroupOnAction? action = mainAction as Torverex.Model.Automation.Actions.DaliGroupOnAction;
            if (action is not null)
            {
                // The event is saved without the entry before the action is deleted. For example,
                // Begin [A, N] becomes [A].
                var onBeginList = eventRow.BeginActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.BeginActions.Values = onBeginList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupOnActionInfoOutput(action, ActionExecutionType.Begin));
            }

            // Applies the same removal to EndActions when Begin held no on action.
            mainAction = eventRow.EndActions.Values.FirstOrDefault(x => x.Identifier == actionIdentifier.ToString());
            action = mainAction as Torverex.Model.Automation.Actions.DaliGroupOnAction;
            if (action is not null)
            {
                var onEndList = eventRow.EndActions.Values.Where(x => x.Identifier != actionIdentifier.ToString());
                eventRow.EndActions.Values = onEndList;
                eventRow.Commit();

                _actionsRepository.DeleteAction(mainAction);
                _actionsRepository.Commit();

                return Json(new DaliGroupOnActionInfoOutput(action, ActionExecutionType.End));
            }
        }

        // Returned for an unknown event, or when no on action has this identifier in either list.
        return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ActionNotFound);
    }
    #endregion DaliGroupOn Actions
    #endregion
}
