using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    /// <summary>
    /// Defines a block for controlling SymplTrace Controllers.
    /// </summary>
    public static class SymplTraceControllerBlock
    {
        /// <summary>
        /// The block type.
        /// </summary>
        public static readonly IBlockType Type;

        #region Light Control

        /// <summary>
        /// An input port for light control.
        /// </summary>
        public static readonly DoublePortDescriptor PortLightControl = new DoublePortDescriptor(
            "LightControl",
            "Light Control",
            PortDirection.In,
            AllowedPortModes.Passive,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// An input port for closing the physical relay.
        /// </summary>
        public static readonly EventInPortDescriptor PortCloseRelay = new EventInPortDescriptor(
            "CloseRelay",
            "Close Relay",
            null);

        /// <summary>
        /// An input port for opening the physical relay.
        /// </summary>
        public static readonly EventInPortDescriptor PortOpenRelay = new EventInPortDescriptor(
            "OpenRelay",
            "Open Relay",
            null);

        /// <summary>
        /// An output port that outputs the current light state.
        /// </summary>
        public static readonly DoublePortDescriptor PortCurrentLightState = new DoublePortDescriptor(
            "CurrentLightState",
            "Light",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// An output port that outputs the physical relay state.
        /// </summary>
        public static readonly BoolPortDescriptor PortCurrentRelayState = new BoolPortDescriptor(
            "CurrentRelayState",
            "Relay",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// The proximity sensor output port.
        /// </summary>
        public static readonly DoublePortDescriptor PortProximitySensor = new DoublePortDescriptor(
            "ProximitySensor",
            "Proximity",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// A port for measuring power.
        /// </summary>
        public static readonly DoublePortDescriptor PortPowerMeter = new DoublePortDescriptor(
            "PowerMeter",
            "Power",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// A port for measuring voltage.
        /// </summary>
        public static readonly DoublePortDescriptor PortVoltageMeter = new DoublePortDescriptor(
            "VoltageMeter",
            "Voltage",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        /// <summary>
        /// A port for measuring amperage.
        /// </summary>
        public static readonly DoublePortDescriptor PortAmpereMeter = new DoublePortDescriptor(
            "AmpereMeter",
            "Current",
            PortDirection.Out,
            AllowedPortModes.Active,
            null,
            minCount: 1,
            maxCount: 1);

        #endregion Light Control

        /// <summary>
        /// Port order here sets the block's port order, with Enable and IsEnabled first as in the
        /// other SymplTrace blocks.
        /// </summary>
        static SymplTraceControllerBlock()
        {
            IPortDescriptor[] ports = [
                // Main activity
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled,
                PortLightControl,
                PortCloseRelay,
                PortOpenRelay,
                PortCurrentLightState,
                PortCurrentRelayState,
                PortProximitySensor,
                PortPowerMeter,
                PortVoltageMeter,
                PortAmpereMeter];

            // The controller has no configurable properties.
            BlockPropertyDescriptor[] properties = [];

            // Device-based, so each block is bound to a device target through its factory.
            Type = new DeviceBasedBlockType(
                "SymplTraceControllerBlock",
                "SymplTrace Controller",
                false, false,
                ports, properties, interchangableInputs: null);
        }
    }
}
