/*
 * Runtime side of the RDM sender block. When triggered, it reads an RDM command from its input
 * port, rebuilds it with the command builder, and sends it to one destination device UID through
 * all controllers, through one controller, or through a single controller port. OnPropertyChanged
 * caches the target mode, the parsed UID, the controller id, the port index and the event-based
 * flag in fields. RunInternal and the send helpers read only those fields, so the matching
 * property changes must arrive before a run. Failures are reported through the notifier and
 * signalled by returning false.
 */
using Torverex.Contracts.Rdm;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;
using Torverex.Base.Data;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    internal sealed class RdmSenderRuntimeBlock : EventTriggeredRuntimeBlock
    {
        #region Fields

        /// <summary>
        /// Rebuilds each incoming command before it is sent.
        /// </summary>
        private readonly IRdmCommandBuilder _rdmCommandBuilder;
        private readonly IRdm _rdm;
        private RdmSenderBlockTarget _blockTarget;
        /// <summary>
        /// Null when the destination UID property is empty or failed to parse; in that case
        /// RunInternal refuses to send.
        /// </summary>
        private IRdmDeviceId _destinationUid;
        private Guid _destControllerGuid;
        /// <summary>
        /// OnPropertyChanged keeps this value within 0 to 255, so it can be cast to byte for the
        /// port lookup.
        /// </summary>
        private int _destPortIndex;
        private bool _isEventbasedEnabled;

        #endregion

        #region Ctor.

        public RdmSenderRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            IBlockType type,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            IRdmCommandBuilder rdmCommandBuilder,
            IRdm rdm
        )
            : base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _rdmCommandBuilder = rdmCommandBuilder;
            _rdm = rdm;
        }

        #endregion

        #region Overrides

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // The block goes on only for the run event, or for a trigger on the command port while
            // event-based mode is off; every other trigger returns true without sending anything.
            if (initiatorDescriptor != EventTriggeredBlock.RunEvent && (_isEventbasedEnabled || initiatorDescriptor != RdmSenderBlock.Command))
            {
                return true;
            }

            // waitingForBlocks comes back non-null while upstream blocks have not yet produced a
            // value.
            object rdmCommandObj = GetInPortValue<object, object>(RdmSenderBlock.Command, out waitingForBlocks);
            if (rdmCommandObj != null)
            {
                // A value that is present but of another type counts as an error and is not
                // ignored.
                IRdmCommand rdmCommand = rdmCommandObj as IRdmCommand;
                if (rdmCommand == null)
                {
                    _notifier.Error("Can not execute RDM sender block '" + DisplayName + "', because the command input value is not of type RDM command.");
                    return false;
                }

                if (_destinationUid == null)
                {
                    // Reads the raw property again only to tell an empty UID apart from one that
                    // failed to parse.
                    string destinationUidString = GetPropertyValue<string, string>(RdmSenderBlock.PropertyDestinationUid);
                    _notifier.Error(string.IsNullOrEmpty(destinationUidString) 
                        ? "Can not execute RDM sender block '" + DisplayName + "', because the RDM destination UID is empty." 
                        : "Can not execute RDM sender block '" + DisplayName + "', because the RDM destination UID " + destinationUidString + " is invalid.");
                    return false;
                }

                if (waitingForBlocks == null)
                {
                    // A new command is built from the incoming command's pid, get/set flag and
                    // payload, and this built command is the one that gets sent.
                    var command = _rdmCommandBuilder.BuildCommand(rdmCommand.Pid, rdmCommand.IsGetCommand, rdmCommand.Payload);
                    if (command == null)
                    {
                        _notifier.Error("Can not execute RDM sender block '" + DisplayName + "', because there was an error during RDM command creation.");
                        return false;
                    }

                    try
                    {
                        switch (_blockTarget)
                        {
                            case RdmSenderBlockTarget.AllControllers:
                                return HandleSendAllControllers(command);
                            case RdmSenderBlockTarget.ControllerPorts:
                                return HandleSendControllerPorts(command);
                            case RdmSenderBlockTarget.SinglePort:
                                return HandleSendSinglePort(command);
                        }
                    }
                    catch (InvalidOperationException e)
                    {
                        _notifier.Error("Can not execute RDM sender block '" + DisplayName + "'. " + e.Message);
                        return false;
                    }
                }
            }

            _notifier.Error("Can not execute RDM sender block '" + DisplayName + "', because no RDM command defined on command input port.");
            return false;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Each branch handles one descriptor and returns; any other descriptor is ignored.
            if (property.Descriptor == RdmSenderBlock.PropertyTargetOfBlock)
            {
                _blockTarget = (RdmSenderBlockTarget)property.Value;
                return;
            }

            if (property.Descriptor == RdmSenderBlock.PropertyDestinationUid)
            {
                RdmDeviceIdWrapper wrapper;
                // A UID that fails to parse clears the destination rather than keeping the
                // previous one.
                if (RdmDeviceIdWrapper.TryParse(property.Value as string, out wrapper))
                {
                    var rdmId = wrapper.RdmIdentifier;
                    _destinationUid = new RdmDeviceId
                    {
                        DeviceId = rdmId.RdmUniqueId.DeviceId,
                        ManufacturerId = rdmId.RdmUniqueId.ManufacturerId,
                        SubDeviceIndex = rdmId.SubDeviceIndex,
                    };
                }
                else
                {
                    _destinationUid = null;
                }

                return;
            }

            if (property.Descriptor == RdmSenderBlock.PropertyIdentifierOfController)
            {
                _destControllerGuid = ((GuidDescriptionPair)property.Value).Id;
                return;
            }

            if (property.Descriptor == RdmSenderBlock.PropertyIdentifierOfPort)
            {
                _destPortIndex = ((IndexDescriptionPair)property.Value).Index;
                // Throws for values outside 0 to 255; for example, 256 would otherwise turn into
                // port 0 when cast to byte.
                if (_destPortIndex < 0 || _destPortIndex > Byte.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("_destPortIndex", "Port index is out of range.");
                }

                return;
            }

            if (property.Descriptor == EventTriggeredBlock.IsEventBased)
            {
                _isEventbasedEnabled = (bool)property.Value;
                return;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns false, without a notifier message, when the index is out of range or no port
        /// matches the controller and index pair.
        /// </summary>
        private bool HandleSendSinglePort(IRdmCommand rdmCommand)
        {
            if (_destPortIndex < 0 || _destPortIndex > Byte.MaxValue)
            {
                return false;
            }

            var port = _rdm.GetPortById(_destControllerGuid, (byte)_destPortIndex);
            if (port == null)
            {
                return false;
            }

            try
            {
                port.Send(rdmCommand, _destinationUid);
            }
            catch (InvalidOperationException e)
            {
                _notifier.Error("Can not execute RDM sender block '" + DisplayName + "'. " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends once, through the controller with the cached id, and returns false without a
        /// message when no such controller exists.
        /// </summary>
        private bool HandleSendControllerPorts(IRdmCommand rdmCommand)
        {
            var controller = _rdm.GetControllerById(_destControllerGuid);
            if (controller == null)
            {
                return false;
            }
            
            controller.Send(rdmCommand, _destinationUid);

            return true;
        }

        /// <summary>
        /// Sends through each controller in turn and returns true even when there are none.
        /// </summary>
        private bool HandleSendAllControllers(IRdmCommand rdmCommand)
        {
            var controllers = _rdm.Controllers;
            foreach (var controller in controllers)
            {
                controller.Send(rdmCommand, _destinationUid);
            }

            return true;
        } 

        /// <summary>
        /// Simple holder for the parsed UID parts that are passed to Send.
        /// </summary>
        private sealed class RdmDeviceId : IRdmDeviceId
        {
            public ushort ManufacturerId { get; set; }
            public uint DeviceId { get; set; }
            public ushort SubDeviceIndex { get; set; }
        }

        #endregion
    }
}
