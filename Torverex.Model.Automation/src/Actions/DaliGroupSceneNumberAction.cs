/*
 * DALI group action that stores a scene number as a distributed int beside the inherited group
 * identifier.
 */
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    public class DaliGroupSceneNumberAction : DaliGroupBaseAction
    {
        public new const string ObjectType = "DaliGroupSceneNumberAction";

        /// <summary>
        /// The distributed property that stores the scene number.
        /// </summary>
        protected IDistributedObjectProperty<int> SceneNumberProperty;

        public DaliGroupSceneNumberAction(DistributedRepository owner, string type, string identifier) : base(
            owner, type, identifier)
        {
            // Defaults to 0, and the setter accepts any int; ActionsRepository commits only after
            // setting both the number and the group.
            SceneNumberProperty =
                RegisterProperty<int>(nameof(SceneNumber), 0);
        }

        public int SceneNumber
        {
            get => SceneNumberProperty.Value; set => SceneNumberProperty.Value = value;
        }
    }
}
