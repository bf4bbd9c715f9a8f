using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupSceneNumberAction"/> with its information. 
/// </summary>
internal class DaliGroupSceneNumberActionInfoOutput : MainActionInfoOutput, IDaliGroupSceneNumberActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupSceneNumberActionInfoOutput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupSceneNumberAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupSceneNumberAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoOutput"/></param>
    public DaliGroupSceneNumberActionInfoOutput(DaliGroupSceneNumberAction daliGroupSceneNumberAction, ActionExecutionType actionExecutionType)
        : base(daliGroupSceneNumberAction, actionExecutionType)
    {
        // Mirrors the input type, but this class is internal, so it cannot be used from outside
        // this assembly.
        this.DaliGroupIdentifier = daliGroupSceneNumberAction.DaliGroupIdentifier;
        // The scene number is passed through unchanged.
        this.SceneNumber = daliGroupSceneNumberAction.SceneNumber;
    }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupBaseAction.DaliGroupIdentifier"/>
    /// </summary>
    public Guid DaliGroupIdentifier { get; set; }
    /// <summary>
    /// Represents the <seealso cref="DaliGroupSceneNumberAction.SceneNumber"/>
    /// </summary>
    public int SceneNumber { get; set; }
}
