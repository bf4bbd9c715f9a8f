using System;
using Torverex.Model.Automation.Actions;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Sequence;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// Converts between the action models and the transfer objects of the scheduler API.
/// </summary>
public static class ActionsFactory
{
    /// <summary>
    /// Creates (or, for an existing identifier, rebuilds) the model action that the given info describes.
    /// </summary>
    /// <param name="mainActionInfo">The action data.</param>
    /// <param name="actionsRepository">The repository that holds the actions.</param>
    /// <returns>The action, or <c>null</c> when the info is of no known kind or the action could not be created.</returns>
    public static MainAction ConvertToMainAction(MainActionInfo mainActionInfo, ActionsRepository actionsRepository)
    {
        return mainActionInfo switch
        {
            SequenceActionInfo info => actionsRepository.Create(info),
            DaliGroupSceneNumberActionInfo info => actionsRepository.Create(info),
            DaliGroupBrightnessActionInfo info => actionsRepository.Create(info),
            DaliGroupOffActionInfo info => actionsRepository.Create(info),
            DaliGroupOnActionInfo info => actionsRepository.Create(info),
            DaliGroupColorTemperatureActionInfo info => actionsRepository.Create(info),
            DaliGroupColorHslActionInfo info => actionsRepository.Create(info),
            DaliGroupDaylightHarvestActionInfo info => actionsRepository.Create(info),
            _ => null
        };
    }

    /// <summary>
    /// Converts a model action into its typed output object.
    /// </summary>
    /// <param name="mainAction">The action.</param>
    /// <param name="actionExecutionType">Whether the action stands in the begin or the end list of its event.</param>
    /// <returns>The output object, or <c>null</c> for an action of no known kind.</returns>
    public static MainActionInfoOutput ConvertToMainActionInfoOutput(MainAction mainAction, ActionExecutionType actionExecutionType)
    {
        return mainAction switch
        {
            SequenceAction action => new SequenceActionInfoOutput(action, actionExecutionType),
            DaliGroupSceneNumberAction action => new DaliGroupSceneNumberActionInfoOutput(action, actionExecutionType),
            DaliGroupBrightnessAction action => new DaliGroupBrightnessActionInfoOutput(action, actionExecutionType),
            DaliGroupOffAction action => new DaliGroupOffActionInfoOutput(action, actionExecutionType),
            DaliGroupOnAction action => new DaliGroupOnActionInfoOutput(action, actionExecutionType),
            DaliGroupColorTemperatureAction action => new DaliGroupColorTemperatureActionInfoOutput(action, actionExecutionType),
            DaliGroupColorHslAction action => new DaliGroupColorHslActionInfoOutput(action, actionExecutionType),
            DaliGroupDaylightHarvestAction action => new DaliGroupDaylightHarvestActionInfoOutput(action, actionExecutionType),
            _ => null
        };
    }
}
