using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Workflow
{
    /// <summary>
    /// Represents a runtime block.
    /// </summary>
    public interface IRuntimeBlock
    {
        /// <summary>
        /// Unique identifier of the object instance.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Name of the object instance.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Defines the type of the workflow block.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Ports of the object instance.
        /// </summary>
        IEnumerable<IRuntimePort> Ports { get; }

        /// <summary>
        /// A collection of all properties on the workflow block.
        /// </summary>
        IEnumerable<IRuntimeBlockProperty> Properties { get; }
    }

    /// <summary>
    /// Represents an interface to controll data acceess to the runtime block.
    /// </summary>
    public interface IRuntimeDataPort<TRuntimeValueType>
    {
        /// <summary>
        /// Returns the current value of the data port.
        /// </summary>
        TRuntimeValueType CurrentValue { get; }
    }
}
