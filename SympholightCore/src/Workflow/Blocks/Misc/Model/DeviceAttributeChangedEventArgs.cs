using System;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Represents arguments for an event that is raised when a device attribute changes.
    /// </summary>
    internal sealed class DeviceAttributeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The attribute is stored as given, with no null check.
        /// </summary>
        public DeviceAttributeChangedEventArgs(IAttributeAccessorBase attribute)
        {
            // Read-only after construction, so handlers see the same accessor the event was raised
            // with.
            Attribute = attribute;
        }

        /// <summary>
        /// Gets the device attribute.
        /// </summary>
        public IAttributeAccessorBase Attribute { get; }
    }
}
