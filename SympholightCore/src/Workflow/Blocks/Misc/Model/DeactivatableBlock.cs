/*
 * Defines the shared pair of boolean ports, an incoming Enable and an outgoing IsEnabled, which
 * the Permit Event and Event To Value block types add to their own port lists so those blocks can
 * be switched on and off.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Represents a block that can be activated/deactivated during runtime.
    /// </summary>
    internal static class DeactivatableBlock
    {
        public const int NumberOfProperties = 0;
        public const int NumberOfPorts = 2;

        public static readonly BoolPortDescriptor Enable;
        public static readonly BoolPortDescriptor IsEnabled;

        static DeactivatableBlock()
        {
            Enable = new BoolPortDescriptor("Enable", "Enable", SympholightCore.Workflow.Model.PortDirection.In,
                SympholightCore.Workflow.Model.AllowedPortModes.Passive, null, 1, 1);
            IsEnabled = new BoolPortDescriptor("IsEnabled", "Is Enabled", SympholightCore.Workflow.Model.PortDirection.Out,
                SympholightCore.Workflow.Model.AllowedPortModes.Active, null, 1, 1);

            // Only the incoming Enable port gets PortInputValuesUnqueuedAttribute; IsEnabled gets
            // no attribute.
            Enable.AddAttributes(new SympholightCore.Workflow.Model.PortInputValuesUnqueuedAttribute());
        }
    }
}
