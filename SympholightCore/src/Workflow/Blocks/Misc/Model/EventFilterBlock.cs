/*
 * Describes the Permit Event block type. The static constructor builds an event input port and an
 * event output port, gives both PortInputValuesUnqueuedAttribute, joins them with the shared
 * enable ports, and publishes the result as Type with no properties.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class EventFilterBlock
    {
        #region Public Fields

        public static readonly IBlockType Type;
        public static EventOutPortDescriptor EventOutPort;

        public static EventInPortDescriptor EventInPort;

        #endregion Public Fields

        #region Construction / Destruction

        static EventFilterBlock()
        {
            EventOutPort = new EventOutPortDescriptor("EventOutPort", "Event Out", null);
            EventInPort = new EventInPortDescriptor("EventInPort", "Event In", null);

            EventOutPort.AddAttributes(new PortInputValuesUnqueuedAttribute());
            EventInPort.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // Reading DeactivatableBlock's fields here runs that class's static constructor first,
            // so these two entries are never null.
            var ports = new IPortDescriptor[]
            {
                DeactivatableBlock.IsEnabled,
                DeactivatableBlock.Enable,
                EventOutPort,
                EventInPort
            };

            var properties = new BlockPropertyDescriptor[0];

            Type = new BlockType(
                "EventFilter",
                "Permit Event",
                true,
                ports,
                properties,
                null);
        }

        #endregion Construction / Destruction
    }
}
