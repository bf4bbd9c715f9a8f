using System;
using System.Collections.Generic;
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    /// <summary>
    /// Base of all automation actions: name, description, position and target instances, all synced
    /// through the owning repository.
    /// </summary>
    public abstract class MainAction : DistributedObject
    {
        /// <summary>
        /// This type key hides the base one, so derived actions declare their own constants in the
        /// same way.
        /// </summary>
        protected new const string ObjectType = "MainAction";
        /// <summary>
        /// The distributed property that stores the description of the action.
        /// </summary>
        protected IDistributedObjectProperty<string> DescriptionProperty;
        /// <summary>
        /// The distributed property that stores the name of the action.
        /// </summary>
        protected IDistributedObjectProperty<string> NameProperty;

        /// <summary>
        /// The distributed property that stores the position of the action.
        /// </summary>
        protected IDistributedObjectProperty<int> PositionProperty;


        /// <summary>
        /// The distributed list property that stores the target function (instance) identifiers.
        /// </summary>
        protected IDistributedObjectListProperty<Guid> TargetInstancesProperty;

        /// <summary>
        /// Properties are registered in the base constructor, so derived constructors can register
        /// theirs afterwards and rely on these already existing.
        /// </summary>
        public MainAction(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
            NameProperty = RegisterProperty(nameof(Name), string.Empty);
            DescriptionProperty = RegisterProperty(nameof(Description), string.Empty);
            // -1 is the default position, but the repository factories always overwrite it, with 0
            // unless another position is given.
            PositionProperty = RegisterProperty(nameof(Position), -1);
            TargetInstancesProperty = RegisterListProperty<Guid>(nameof(TargetInstances));
        }

        /// <summary>
        /// Gets or sets the position of the action object.
        /// </summary>
        public int Position
        {
            get => PositionProperty.Value; set => PositionProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the name of the action object.
        /// </summary>
        public string Name
        {
            get => NameProperty.Value; set => NameProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the description of the action object.
        /// </summary>
        public string Description
        {
            get => DescriptionProperty.Value; set => DescriptionProperty.Value = value;
        }


        /// <summary>
        /// Gets the target instance identifier list.
        /// </summary>
        public IReadOnlyCollection<Guid> TargetInstances => TargetInstancesProperty.Value;

        /// <summary>
        /// Handles the fired action.
        /// </summary>
        public virtual void HandleActionFired()
        {
        }

        /// <summary>
        /// Handles the ended action.
        /// </summary>
        public virtual void HandleActionEnded()
        {
        }
    }
}
