/*
 * Runtime block for a glass touch panel that has numbered buttons and no extras. All event and
 * state handling comes from GlassTouchRuntimeBlock, and this constructor only fills the shared
 * _buttonsList. Each entry bundles one button's pressed-state, push, long-push, double-press and
 * toggle ports with its toggle and LED properties.
 */
using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Endpoints.Engine
{
    internal sealed class GlassTouchT6RuntimeBlock : GlassTouchRuntimeBlock
    {
        /// <summary>
        /// Passes every argument unchanged to GlassTouchRuntimeBlock, so base construction finishes
        /// before any buttons are added.
        /// </summary>
        public GlassTouchT6RuntimeBlock(RuntimeWorkflowModel owner
                                       , INotifyInitialized notifyInitialized
                                    , IBlockType blockType
                                    , IDevicesManager devicesManager
                                    , FunctionalInterfaceProvider interfaceProvider
                                    , Guid blockId
                                    , object designTimeBlockIdentifier
                                    , WorkflowScheduleModes scheduleMode
                                    , Guid scheduleInstance
                                    , Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, interfaceProvider, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            // fill button list
            for (var i = 1; i <= Blocks.Endpoints.Model.Constants.GlassTouchT6NumberOfButtons; i++)
            {
                // Identifiers are built from the decimal text "1" up to
                // GlassTouchT6NumberOfButtons, so list index i - 1 holds button i. The explicit
                // casts throw InvalidCastException if an identifier resolves to a port or property
                // of a different type.
                var number = i.ToString();

                _buttonsList.Add(
                    new GlassTouchButton
                        {
                            PortIsPressed = (RuntimeDataPort<bool>)GetPort(Model.GlassTouchBlock.GetButtonIsPressedIdentifier(number)),
                            PortShortPush = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonShortPushIdentifier(number)),
                            PortLongPushStart = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonLongPushStartIdentifier(number)),
                            PortLongPushStop = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonLongPushStopIdentifier(number)),
                            PortDoublePress = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonDoublePressIdentifier(number)),
                            PortToggleOn = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonToggleOnIdentifier(number)),
                            PortToggleOff = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonToggleOffIdentifier(number)),
                            IsToggleButton = (RuntimeBlockProperty<bool>)GetProperty(Model.GlassTouchBlock.GetIsToggleButtonIdentifier(number)),
                            LedStateRepresentsButtonState = (RuntimeBlockProperty<bool>)GetProperty(Model.GlassTouchBlock.GetLedRepresentsInternalButtonStateIdentifier(number))
                        });
            }
        }
    }
}
