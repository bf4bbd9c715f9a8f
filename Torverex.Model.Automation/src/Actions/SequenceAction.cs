/*
 * Models a sequence action as two distributed properties: a target sequence identifier and an
 * action type, each read and written through a typed accessor.
 */
using Torverex.DistributedData;
using System;

namespace Torverex.Model.Automation.Actions
{
    public class SequenceAction : MainAction
    {
        public const string ObjectType = nameof(SequenceAction);

        protected IDistributedObjectProperty<SequenceActionType> ActionTypeProperty;
        protected IDistributedObjectProperty<Guid> SequenceIdentifierProperty;

        /// <summary>
        /// The base class registers both properties during construction, so a new action holds
        /// Guid.Empty and None until they are assigned.
        /// </summary>
        public SequenceAction(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
            this.SequenceIdentifierProperty = base.RegisterProperty("SequenceIdentifier", Guid.Empty);
            this.ActionTypeProperty = base.RegisterProperty("ActionType", SequenceActionType.None);
        }

        public SequenceActionType ActionType { get => this.ActionTypeProperty.Value; set => this.ActionTypeProperty.Value = value; }
        public Guid SequenceIdentifier { get => this.SequenceIdentifierProperty.Value; set => this.SequenceIdentifierProperty.Value = value; }
    }
}
