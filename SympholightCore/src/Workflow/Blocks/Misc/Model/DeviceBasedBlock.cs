using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Represents a workflow block that needs to talk to Sympholight devices.
    /// </summary>
    internal static class DeviceBasedBlock
    {
        /// <summary>
        /// Gets the port descriptor for the IsDeviceAvailable port.
        /// </summary>
        public static readonly BoolPortDescriptor IsDeviceAvailable;

        /// <summary>
        /// The descriptor is built once per process and shared by every block that lists it.
        /// </summary>
        static DeviceBasedBlock()
        {
            IsDeviceAvailable = new BoolPortDescriptor("IsDeviceAvailable", "Is Available", PortDirection.Out, AllowedPortModes.Active, null, 1, 1);
            // Marks the port to push its value again after a pause, so connected blocks get the
            // current availability.
            IsDeviceAvailable.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
        }
    }
}
