using System;
using Torverex.Model.Automation.Actions;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;

/// <summary>
/// This class represents a <seealso cref="IMainActionParams"/>\<seealso cref="DaliGroupSceneNumberAction"/> with its information. 
/// </summary>
public class DaliGroupSceneNumberActionInfoInput : MainActionInfoInput, IDaliGroupSceneNumberActionParams
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DaliGroupSceneNumberActionInfoInput() { }

    /// <summary>
    /// Constructor with <seealso cref="DaliGroupSceneNumberAction"/> as parameter
    /// </summary>
    /// <param name="daliGroupSceneNumberAction"></param>
    /// <param name="actionExecutionType"><seealso cref="MainActionInfoInput"/></param>
    public DaliGroupSceneNumberActionInfoInput(DaliGroupSceneNumberAction daliGroupSceneNumberAction, ActionExecutionType actionExecutionType)
        : base(daliGroupSceneNumberAction, actionExecutionType)
    {
        // The base constructor sets the shared fields, and this body copies the group and the
        // scene number.
        this.DaliGroupIdentifier = daliGroupSceneNumberAction.DaliGroupIdentifier;
        // The scene number is copied as an int with no range check, so valid scene numbers are
        // enforced elsewhere.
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
