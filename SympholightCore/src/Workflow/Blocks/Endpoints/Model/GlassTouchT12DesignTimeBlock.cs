/*
 * Creates the T12 design-time block and fills the inherited sort table that decides where
 * re-created ports are inserted. Numbers start at 0 with the LED ports: on/off at 0 and buttons 1
 * to 12 at 1 to 12. BeepOnce follows at 13, then IsPressed and the four push kinds. The toggle-on
 * and toggle-off groups come last, each led by the on/off button.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model;

internal sealed class GlassTouchT12DesignTimeBlock : GlassTouchDesignTimeBlock
{
    public GlassTouchT12DesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        : base(owner, GlassTouchT12Block.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
    {
        // Must run before any property change reaches the base class, whose lookups index this
        // table directly.
        CreatePortOrderList();
    }

    private void CreatePortOrderList()
    {
        int counter = 0;

        // counter++ hands out consecutive numbers: IsPressed of button 1 gets 15, ShortPush of
        // button 1 gets 27, and ToggleOff of button 12 gets the last number, 100.
        _portSortOrder[GlassTouchBlock.LedOnOffState.Identifier] = counter++;
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetLedStateIdentifier(i.ToString())] = counter++;
        }
        _portSortOrder[GlassTouchBlock.BeepOnce.Identifier] = counter++;
        _portSortOrder[GlassTouchBlock.ButtonOnOffIsPressed.Identifier] = counter++;
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetButtonIsPressedIdentifier(i.ToString())] = counter++;
        }
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetButtonShortPushIdentifier(i.ToString())] = counter++;
        }
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetButtonLongPushStartIdentifier(i.ToString())] = counter++;
        }
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetButtonLongPushStopIdentifier(i.ToString())] = counter++;
        }
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetButtonDoublePressIdentifier(i.ToString())] = counter++;
        }
        _portSortOrder[GlassTouchBlock.ButtonOnOffToggleOn.Identifier] = counter++;
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetButtonToggleOnIdentifier(i.ToString())] = counter++;
        }
        _portSortOrder[GlassTouchBlock.ButtonOnOffToggleOff.Identifier] = counter++;
        for (int i = 1; i <= 12; i++)
        {
            _portSortOrder[GlassTouchBlock.GetButtonToggleOffIdentifier(i.ToString())] = counter++;
        }
    }
}
