using System;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.Misc.Model;
using Torverex.Contracts.Internal.EventArgs;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Represents a connection in a workflow. The connection is defined by two <see cref="IWorkflowPort"/>, the In port and the Out port.
    /// </summary>
    public abstract class WorkflowConnection<TPortType>
    {
        /// <summary>
        /// Initializes an instance of the WorkflowConnection class.
        /// </summary>
        /// <param name="inPort">The <see cref="IWorkflowPort"/> that serves as the input of this connection.</param>
        /// <param name="outPort">The <see cref="IWorkflowPort"/> that serves as the output of this connection.</param>
        protected WorkflowConnection(TPortType inPort, TPortType outPort)
        {
            // Null checks are needed because TPortType is unconstrained and could be a reference
            // type.
            if (inPort == null)
            {
                throw new ArgumentNullException("inPort");
            }

            if (outPort == null)
            {
                throw new ArgumentNullException("outPort");
            }

            InPort = inPort;
            OutPort = outPort;
        }

        /// <summary>
        /// The In port, a.k.a the input of this connection.
        /// </summary>
        public TPortType InPort { get; }

        /// <summary>
        /// The Out port, a.k.a the output of this connection.
        /// </summary>
        public TPortType OutPort { get; }
    }
}
