using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

/// <summary>
/// The data of a <see cref="DaliGroupSceneNumberAction"/> to create.
/// </summary>
public class DaliGroupSceneNumberActionInfo : MainActionInfo
{
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }

    /// <summary>
    /// Represents the <seealso cref="DaliGroupSceneNumberAction.SceneNumber"/>
    /// </summary>
    public int SceneNumber { get; set; }
}
