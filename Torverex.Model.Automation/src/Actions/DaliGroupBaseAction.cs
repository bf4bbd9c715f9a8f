/*
 * Base class for actions aimed at one DALI group. On top of the name, description, position and
 * target list from MainAction, it registers a distributed Guid that holds the group identifier.
 */
using System;
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    public class DaliGroupBaseAction : MainAction
    {
        public new const string ObjectType = "DalliGroupBaseAction";

        /// <summary>
        /// The distributed property that stores the DALI group identifier.
        /// </summary>
        protected IDistributedObjectProperty<Guid> DaliGroupIdentifierProperty;

        /// <summary>
        /// Derived constructors call this one, so each group action gets the group property, which
        /// stays Guid.Empty until an ActionsRepository create method assigns it and commits.
        /// </summary>
        public DaliGroupBaseAction(DistributedRepository owner, string type, string identifier) : base(owner, type,
            identifier)
        {
            DaliGroupIdentifierProperty =
                RegisterProperty<Guid>(nameof(DaliGroupIdentifier), Guid.Empty);
        }

        public Guid DaliGroupIdentifier
        {
            get => DaliGroupIdentifierProperty.Value; set => DaliGroupIdentifierProperty.Value = value;
        }
    }
}
