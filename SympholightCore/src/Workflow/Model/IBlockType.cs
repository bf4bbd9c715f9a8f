using System;
using System.Collections.ObjectModel;
using log4net;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Engine;
using Sympholight.Workflow.ViewModel;

namespace SympholightCore.Workflow.Model
{
    public interface IBlockType
    {
        /// <summary>
        /// The type identifier of the Workflow block.
        /// </summary>
        String Identifier { get; }

        /// <summary>
        /// The name of the workflow block type for the user.
        /// </summary>
        String DisplayName { get; }

        /// <summary>
        /// Gets a value indicating whether the block type allows multiple instances
        /// per assigned device or group.
        /// </summary>
        bool AllowsMultipleInstancesPerTarget { get; }

        /// <summary>
        /// Gets a value indicating whether the block's input port values should be
        /// fetched and propagated immediately when a connection is being established
        /// or removed.
        /// </summary>
        bool FetchAndPropagatePortValuesOnConnect { get; }

        /// <summary>
        /// Gets the collection of port definitions.
        /// </summary>
        ReadOnlyCollection<IPortDescriptor> Ports { get; }

        /// <summary>
        /// Gets the collection of property definitions.
        /// </summary>
        ReadOnlyCollection<BlockPropertyDescriptor> Properties { get; }
        /// <summary>
        /// Inputs a user can switch between a port and a property.
        /// </summary>
        ReadOnlyCollection<InterchangeableInputDescriptor> InterchangeableInputs { get; }
    }
}
