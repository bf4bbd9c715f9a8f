using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    #region Class -> GlassTouchT6DesignTimeBlock

    /// <summary>
    /// The block instance for the GlassTouchT6Block type.
    /// </summary>
    /// <remarks>Using a class that inherits DeviceBasedDesignTimeBlock does require a factory DeviceBasedDesignTimeBlockFactory
    /// Without a factory the registration will fail.</remarks>
    internal sealed class GlassTouchT6DesignTimeBlock : GlassTouchDesignTimeBlock
    {
        #region Construction

        /// <summary>
        /// Will create the correct number of ports needed for the glasstouch in the right order.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="targetId"></param>
        /// <param name="hardwareId"></param>
        /// <param name="posX"></param>
        /// <param name="posY"></param>
        /// <param name="tabView"></param>
        /// <param name="blockId"></param>
        /// <param name="scheduleMode"></param>
        /// <param name="scheduleInstance"></param>
        public GlassTouchT6DesignTimeBlock(IDesignTimeWorkflowModel owner,
            string targetId, string hardwareId, double posX, double posY, Guid tabView, Guid blockId,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
            base(owner, GlassTouchT6Block.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
            CreatePortOrderList();
        }

        /// <summary>
        /// Fixes the display order of the ports, covering LED and beep ports not declared in
        /// GlassTouchT6Block.Type; each identifier gets a consecutive index from 0, so reordering
        /// these steps reorders the ports.
        /// </summary>
        private void CreatePortOrderList()
        {
            // Must equal GlassTouchT6Block.NumberOfButtons, or ports for some buttons get no sort
            // position.
            const int numberOfButtons = 6;

            var sortOrder = 0; // First port is port 0

            //Add first port of merged blocks and then the ongroup ports!
            _portSortOrder[GlassTouchBlock.LedOnOffState.Identifier] = sortOrder++;
            for (var i = 1; i <= numberOfButtons; i++)
            {
                // LED 1 gets position 1 and LED 6 gets position 6; BeepOnce then gets 7.
                _portSortOrder[GlassTouchBlock.GetLedStateIdentifier(i.ToString())] = sortOrder++;
            }
            _portSortOrder[GlassTouchBlock.BeepOnce.Identifier] = sortOrder++;
            // Position 8; the IsPressed ports of buttons 1 to 6 follow at positions 9 to 14.
            _portSortOrder[GlassTouchBlock.ButtonOnOffIsPressed.Identifier] = sortOrder++;
            for (var i = 1; i <= numberOfButtons; i++)
            {
                _portSortOrder[GlassTouchBlock.GetButtonIsPressedIdentifier(i.ToString())] = sortOrder++;
            }
            for (var i = 1; i <= numberOfButtons; i++)
            {
                _portSortOrder[GlassTouchBlock.GetButtonShortPushIdentifier(i.ToString())] = sortOrder++;
            }

            for (var i = 1; i <= numberOfButtons; i++)
            {
                _portSortOrder[GlassTouchBlock.GetButtonLongPushStartIdentifier(i.ToString())] = sortOrder++;
            }
            for (var i = 1; i <= numberOfButtons; i++)
            {
                _portSortOrder[GlassTouchBlock.GetButtonLongPushStopIdentifier(i.ToString())] = sortOrder++;
            }
            for (var i = 1; i <= numberOfButtons; i++)
            {
                _portSortOrder[GlassTouchBlock.GetButtonDoublePressIdentifier(i.ToString())] = sortOrder++;
            }
            // Each toggle group puts the On/Off port before buttons 1 to 6; the last port,
            // ToggleOff of button 6, ends at position 51.
            _portSortOrder[GlassTouchBlock.ButtonOnOffToggleOn.Identifier] = sortOrder++;
            for (var i = 1; i <= numberOfButtons; i++)
            {
                _portSortOrder[GlassTouchBlock.GetButtonToggleOnIdentifier(i.ToString())] = sortOrder++;
            }
            _portSortOrder[GlassTouchBlock.ButtonOnOffToggleOff.Identifier] = sortOrder++;
            for (var i = 1; i <= numberOfButtons; i++)
            {
                _portSortOrder[GlassTouchBlock.GetButtonToggleOffIdentifier(i.ToString())] = sortOrder++;
            }
        }

        #endregion
    }
    #endregion
}
