using System;

namespace Torverex.Dali.FiniteStateMachine
{
    //in Baseclass StateManager all transitions are defined and there for are dependent from any implementation
    //StateManagerCondition acts as an abstract definition and its childs are able to consider the real implementation.
    internal class StatesManagerCondition : GenericCondition
    {
        /// <summary>
        /// The manager-wide condition needs its owning manager. Subclasses reach the concrete
        /// manager through AssignedStatesManager.
        /// </summary>
        protected StatesManagerCondition(String name, StatesManager assignedStatesManager, long initialBlockingTimeInMs) : base(name, initialBlockingTimeInMs)
        {
            if (assignedStatesManager == null)
            {
                throw new ArgumentNullException("assignedStatesManager");
            }
            this.AssignedStatesManager = assignedStatesManager;
        }

        public StatesManager AssignedStatesManager { get; }
    }
}
