using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    /// <summary>
    /// Defines a block for a SymplTrace Sensor.
    /// </summary>
    public static class SymplTraceSensorBlock
    {
        /// <summary>
        /// The block type.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// An output port for the temperature data.
        /// </summary>
        public static readonly DoublePortDescriptor PortTemperatureSensor = new DoublePortDescriptor(
            "TemperatureSensor",
            "Temperature",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// An output port for the humidity data.
        /// </summary>
        public static readonly DoublePortDescriptor PortHumiditySensor = new DoublePortDescriptor(
            "HumiditySensor",
            "Humidity",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// An output port for the ambient light data.
        /// </summary>
        public static readonly DoublePortDescriptor PortLightIntensitySensor = new DoublePortDescriptor(
            "LightIntensitySensor",
            "Light Intensity",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// An output port for the motion counter data.
        /// </summary>
        public static readonly DoublePortDescriptor PortMotionCounter = new DoublePortDescriptor(
            "MotionCounter",
            "Motion Counter",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// An event out port for motion bing detected for the first time after a period of no motion.        
        /// </summary>
        public static readonly EventOutPortDescriptor PortPresenceDetected = new EventOutPortDescriptor(
            "PresenceDetected",
            "Presence Detected",
            null);

        /// <summary>
        /// An event out port for no motion being detected.
        /// </summary>
        public static readonly EventOutPortDescriptor PortPresenceTimeout = new EventOutPortDescriptor(
            "PresenceTimeout",
            "Presence Timeout",
            null);

        /// <summary>
        /// A property for configuring the delay in seconds between the last detected motion and the Presence Timeout event to be triggered.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PresenceTimeoutProperty = new Int64BlockPropertyDescriptor(
            "PresenceTimeout",
            "Presence Timeout",
            30L,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Configures the delay between the last detected motion and the Presence Timeout event to be triggered.",
            null);

        /// <summary>
        /// Port order sets the order the designer shows.
        /// </summary>
        static SymplTraceSensorBlock()
        {
            IPortDescriptor[] ports = [
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled,
                PortTemperatureSensor,
                PortHumiditySensor,
                PortLightIntensitySensor,
                PortMotionCounter,
                PortPresenceDetected,
                PortPresenceTimeout];

            // Limits the presence timeout to 1 through 86400 seconds, one day. The default is 30.
            BlockPropertyDescriptor[] properties = [
                // Main activity
                PresenceTimeoutProperty
                    .AddAttributes(new BlockPropertyValueRangeAttribute(1L, 86400L))
            ];

            Type = new DeviceBasedBlockType(
                "SymplTraceSensorBlock",
                "SymplTrace Sensor",
                false, false,
                ports, properties, interchangableInputs: null);
        }
    }
}
