/*
 * Turns infrared codes reported by a device's bus endpoint into workflow events. The block
 * subscribes to the InfraredReceived event of the IEBusEndpoint offered by the current live
 * device, and moves that subscription whenever the live device, the target id or the target
 * validity changes; OnDestroy drops it. Each received code is decoded into an InfraredCommand. In
 * normal mode the device code and command select an event out port by identifier, and that port
 * fires. In configuration mode the command is raised to the design-time block's handler instead.
 * Out ports are tracked in a dictionary that OnPortCreated and OnPortRemoved keep in step.
 */
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using SympholightCore.Workflow.Blocks.Endpoints.Model;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Endpoints.Engine
{
    /// <summary>
    /// Carries one decoded command to subscribers of the runtime block's configuration-mode event.
    /// </summary>
    public class InfraredReceivedEventArgs : EventArgs
    {
        public InfraredReceivedEventArgs(InfraredCommand command)
        {
            Command = command;
        }

        public InfraredCommand Command { get; }
    }

    /// <summary>
    /// Decodes a 32-bit infrared code into device code, command and toggle bit, and encodes the
    /// reverse; both constructors leave Data in the same bit layout, so commands built either way
    /// compare consistently.
    /// </summary>
    public class InfraredCommand : IComparable<InfraredCommand>
    {
        public InfraredCommand(uint rawData)
        {
            // The byte order of the raw value is swapped before decoding. GetBytes and ToUInt32
            // use the same machine order, so reversing the array always reverses the four bytes:
            // raw 0x00C51000 gives Data 0x0010C500.
            byte[] rawCommandBytes = BitConverter.GetBytes(rawData);
            Array.Reverse(rawCommandBytes);
            Data = BitConverter.ToUInt32(rawCommandBytes, 0);
            // Bits 14 to 18 form the device code; for Data 0x0010C500, shifting right by 14 gives
            // 0x43, and masking with 0x1F gives 3.
            DeviceCode = (byte)((Data >> 14) & 0b00011111);
            // Bits 8 to 13 give the low six command bits, 0x05 in the example.
            Command = (byte)((Data >> 8) & 0b00111111);
            // Command bit 6 is the inverse of Data bit 20. In the example bit 20 is set, so bit 6
            // stays clear and Command is 5; with bit 20 clear, Command would be 0x45.
            Command |= (byte)(~(Data >> 14) & 0b01000000);
            // Bit 19 is the toggle bit and is not part of DeviceCode or Command.
            ToggleBitSet = (Data & 0b1000_0000_0000_0000_0000) != 0;
        }

        public InfraredCommand(byte deviceCode, byte command)
        {
            DeviceCode = deviceCode;
            Command = command;
            ToggleBitSet = false;

            uint commandUint = command;
            uint deviceCodeUint = deviceCode;

            // Builds the layout the decoding constructor reads: device code from bit 14, the low
            // six command bits from bit 8, and command bit 6 inverted into bit 20. Device 3 with
            // command 5 gives 0x0010C500, which matches the decoded example; the toggle bit stays
            // clear.
            uint calculatedEncodedUint = (((deviceCodeUint << 14)) |
                                          ((commandUint & 0b00111111) << 8) |
                                          ((~(commandUint) & 0b01000000) << 14));

            Data = calculatedEncodedUint;
        }

        public byte DeviceCode { get; }
        public byte Command { get; }
        public bool ToggleBitSet { get; }

        internal uint Data { get; }

        public int CompareTo(InfraredCommand other)
        {
            // Compares Data with bit 19 masked off, so two codes that differ only in the toggle
            // bit compare as equal (0); otherwise they order by the remaining bits as unsigned
            // numbers.
            return (Data & 0b11111111_11110111_11111111_11111111).CompareTo(other.Data & 0b11111111_11110111_11111111_11111111);
        }
    }

    internal sealed class GlassTouchInfraredRuntimeBlock : DeviceBasedRuntimeBlock
    {
        /// <summary>
        /// Event out ports keyed by identifier, looked up with the name built from a received
        /// device code and command.
        /// </summary>
        private readonly Dictionary<string, RuntimeEventOutPort> _irCommandToAction;
        private readonly RuntimeBlockProperty<bool> _configurationModeEnabled;
        /// <summary>
        /// The endpoint currently subscribed to; it must be unsubscribed before the field is
        /// overwritten, or the old endpoint keeps calling the handler.
        /// </summary>
        private IEBusEndpoint _eBusEndpoint;
        private readonly GlassTouchInfraredDesignTimeBlock _designTimeBlock;

        public GlassTouchInfraredRuntimeBlock(RuntimeWorkflowModel owner,
                                              INotifyInitialized notifyInitialized,
                                              IBlockType blockType,
                                              IDevicesManager devicesManager,
                                              Guid blockId,
                                              object designTimeBlockIdentifier,
                                              WorkflowScheduleModes scheduleMode,
                                              Guid scheduleInstance,
                                              Guid targetId,
                                              GlassTouchInfraredDesignTimeBlock designTimeBlock) :
            base(owner, notifyInitialized, blockType, devicesManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _configurationModeEnabled = GetProperty(GlassTouchInfraredBlock.ConfigurationModeEnabled);
            _irCommandToAction = new Dictionary<string, RuntimeEventOutPort>();

            // If there is no device, or its live device is not a bus endpoint, the field stays
            // null and no handler is attached.
            _eBusEndpoint = Device?.LiveDevice as IEBusEndpoint;
            ConnectEventHandler(_eBusEndpoint);

            _designTimeBlock = designTimeBlock;
            // Configuration-mode codes go straight to the design-time block's handler; OnDestroy
            // removes this same handler again.
            InfraredCommandReceivedInConfigurationMode += designTimeBlock.InfraredCommandReceivedInConfigurationModeHandler;
        }

        public event EventHandler<InfraredReceivedEventArgs> InfraredCommandReceivedInConfigurationMode;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            InfraredCommandReceivedInConfigurationMode -= _designTimeBlock.InfraredCommandReceivedInConfigurationModeHandler;
            DisconnectEventHandler(_eBusEndpoint);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // The block has nothing to compute when it is scheduled. Its output comes only from
            // the infrared handler firing ports, so it returns false and waits on no blocks.
            waitingForBlocks = null;
            return false;
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);

            // Unsubscribe from the stored endpoint while the field still holds it, then subscribe
            // to the new one.
            DisconnectEventHandler(_eBusEndpoint);
            _eBusEndpoint = newDevice as IEBusEndpoint;
            ConnectEventHandler(_eBusEndpoint);
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            // Disconnect while the field still holds the old endpoint; after the base call, the
            // endpoint is read again from Device.
            DisconnectEventHandler(_eBusEndpoint);

            base.OnTargetIdChanged(newTargetId, oldTargetId);

            _eBusEndpoint = Device?.LiveDevice as IEBusEndpoint;
            ConnectEventHandler(_eBusEndpoint);
        }

        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);

            if (isTargetValid)
            {
                _eBusEndpoint = Device?.LiveDevice as IEBusEndpoint;
                ConnectEventHandler(_eBusEndpoint);
            }
            else
            {
                // An invalid target drops the subscription and clears the field, so later calls
                // see no endpoint.
                DisconnectEventHandler(_eBusEndpoint);
                _eBusEndpoint = null;
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            if (port is RuntimeEventOutPort eventPort)
            {
                // Assigning through the indexer means a second port with the same identifier
                // replaces the first instead of throwing.
                _irCommandToAction[eventPort.Identifier] = eventPort;
            }
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);

            if (port is RuntimeEventOutPort eventPort)
            {
                // Removing an identifier that is not present does nothing.
                _irCommandToAction.Remove(eventPort.Identifier);
            }
        }

        private void HandleEBusEndpointInfraredReceived(object sender, EBusEndpointEventArgs e)
        {
            // While the block is disabled, received codes are dropped in both modes.
            if (Enabled)
            {
                InfraredCommand command = new InfraredCommand(e.Data);

                if (_configurationModeEnabled.Value == false)
                {
                    // Codes with no matching out port are ignored.
                    string portName = GlassTouchInfraredBlock.GetIrCodeReceivedIdentifier(command.DeviceCode, command.Command);

                    if (_irCommandToAction.TryGetValue(portName, out RuntimeEventOutPort port))
                    {
                        port.FireEvent();
                    }
                }
                else
                {
                    // Forward the ir code to the UI
                    InfraredCommandReceivedInConfigurationMode?.Invoke(this, new InfraredReceivedEventArgs(command));
                }
            }
        }

        private void ConnectEventHandler(IEBusEndpoint eBusEndpoint)
        {
            // C# events accept the same handler more than once, so removing it first leaves
            // exactly one subscription when connect is called repeatedly on the same endpoint.
            DisconnectEventHandler(eBusEndpoint);

            // Every caller passes the _eBusEndpoint field, so this check on the field also covers
            // the parameter.
            if (_eBusEndpoint != null)
            {
                eBusEndpoint.InfraredReceived += HandleEBusEndpointInfraredReceived;
            }
        }

        private void DisconnectEventHandler(IEBusEndpoint eBusEndpoint)
        {
            if (_eBusEndpoint != null)
            {
                eBusEndpoint.InfraredReceived -= HandleEBusEndpointInfraredReceived;
            }
        }
    }
}
