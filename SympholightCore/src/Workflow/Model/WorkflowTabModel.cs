using Torverex.Base;
using Torverex.Contracts.Internal.EventArgs;
using System;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Represents an individual tab in a workflow.
    /// </summary>
    public class WorkflowTabModel : IWorkflowTabModel
    {
        private string _tabName;

        /// <summary>
        /// Initializes an instance of the TabModel class.
        /// </summary>
        /// <param name="tabName">The name of this tab. It cannot be empty or null.</param>
        public WorkflowTabModel(string tabName)
        {
            _tabName = tabName;
            // Each tab gets a fresh identifier; use the other constructor to keep an identifier
            // from a saved show.
            TabIdentifier = Guid.NewGuid();
        }
        
        /// <summary>
        /// Initializes an instance of the TabModel class.
        /// </summary>
        /// <param name="tabName">The name of this tab. It cannot be empty or null.</param>
        /// <param name="identifier">The guid that identifies to this tab model</param>
        public WorkflowTabModel(string tabName, Guid identifier)
        {
            _tabName = tabName;
            TabIdentifier = identifier;
        }

        /// <summary>
        /// The name given to this tab by the user.
        /// </summary>
        public string TabName
        {
            get
            {
                return _tabName;
            }
            // The event is raised even when the new name equals the old one.
            set
            {
                string oldValue = _tabName;
                _tabName = value;
                TabNameChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldValue, value));
            }
        }

        /// <summary>
        /// The unique identifier for this tab in the workflow.
        /// </summary>
        public Guid TabIdentifier { get; }

        /// <summary>
        /// Raised when the <see cref="TabName"/> property is changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>>? TabNameChanged;
    }
}
