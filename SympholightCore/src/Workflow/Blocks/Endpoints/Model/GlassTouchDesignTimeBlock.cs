/*
 * Keeps a Glass Touch block's ports in the workflow designer in line with per-button settings.
 * When a button's toggle property changes, its push event ports are swapped for toggle on/off
 * ports, or back again. When a button's LED property changes, its LED state port is removed or
 * re-created. Re-created ports are placed by the sort numbers in _portSortOrder, so the port list
 * keeps one fixed order however often ports come and go. A subclass must fill that table before
 * any property change arrives. Button names live as prefixes of port display names and are read
 * and rewritten by button index.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model;

public abstract class GlassTouchDesignTimeBlock : TargetBasedDesignTimeBlock
{
    /// <summary>
    /// Maps port identifiers to their place in the intended port order, lower numbers first. Ports
    /// whose identifiers are absent here, such as the enable ports, are passed over when searching
    /// for an insertion point. Looking up a newly created port that is missing from this table
    /// throws KeyNotFoundException.
    /// </summary>
    protected readonly Dictionary<string, int> _portSortOrder;

    protected GlassTouchDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, string hardwareId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        : base(owner, type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80.0)
    {
        // Starts empty; the subclass constructor fills it, as the T12 block does right after this
        // base constructor returns.
        _portSortOrder = [];
    }

    /// <summary>
    /// Reads the name back from the button's IsPressed port by dropping the last 11 characters of
    /// its display name, the same suffix length SetButtonName keeps for that port. For example, a
    /// 16-character display name yields its first 5 characters. Returns an empty string when the
    /// button has no such port, and Substring throws if the display name is shorter than 11
    /// characters.
    /// </summary>
    public string GetButtonName(int index)
    {
        string result = string.Empty;
        IDesignTimePort port = GetPort(GlassTouchBlock.GetButtonIsPressedIdentifier(index.ToString()));
        if (port is not null)
        {
            result = port.DisplayName.Substring(0, port.DisplayName.Length - 11);
        }
        return result;
    }

    /// <summary>
    /// Renames every port of one button by replacing whatever comes before each port kind's
    /// fixed-length suffix with the new name. The suffix lengths here must therefore match the
    /// display names the descriptors produce. Ports the button lacks, such as toggle ports while it
    /// is a push button, are skipped. For example, an IsPressed port keeps its last 11 characters,
    /// so the result is the new name plus that 11-character tail whatever the old name was.
    /// </summary>
    public void SetButtonName(int index, string name)
    {
        string action = index.ToString();
        IDesignTimePort port = GetPort(GlassTouchBlock.GetButtonShortPushIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 11);
        }
        port = GetPort(GlassTouchBlock.GetButtonLongPushStartIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 16);
        }
        port = GetPort(GlassTouchBlock.GetButtonLongPushStopIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 15);
        }
        port = GetPort(GlassTouchBlock.GetButtonDoublePressIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 13);
        }
        port = GetPort(GlassTouchBlock.GetButtonToggleOnIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 10);
        }
        port = GetPort(GlassTouchBlock.GetButtonToggleOffIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 11);
        }
        port = GetPort(GlassTouchBlock.GetButtonIsPressedIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 11);
        }
        port = GetPort(GlassTouchBlock.GetIsToggleButtonIdentifier(action));
        if (port is not null)
        {
            port.DisplayName = name + port.DisplayName.Substring(port.DisplayName.Length - 16);
        }
        port = GetPort(GlassTouchBlock.GetLedStateIdentifier(action));
        if (port is not null)
        {
            // The LED port works the other way round: its first 4 characters are kept and
            // everything after them is replaced by the name.
            port.DisplayName = port.DisplayName.Substring(0, 4) + name;
        }
    }

    protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
    {
        base.OnPropertyChanged(property);

        // The identifier is matched by ordinal suffix, so one check covers the toggle property of
        // every button, and the button name is then taken from the identifier. The property value
        // must be a boxed bool or the cast throws.
        if (property.Descriptor.Identifier.EndsWith("IsToggleButton", StringComparison.Ordinal))
        {
            string buttonName = GlassTouchBlock.ExtractButtonNameFromIsToggleButtonIdentifier(property.Descriptor.Identifier);
            if ((bool)property.Value)
            {
                SwitchToToggleButton(buttonName);
            }
            else
            {
                SwitchToNormalButton(buttonName);
            }
        }
        else if (property.Descriptor.Identifier.EndsWith("RepresentsInternalButtonState", StringComparison.Ordinal))
        {
            string buttonName2 = GlassTouchBlock.ExtractButtonNameFromLedRepresentsInternalStateIdentifier(property.Descriptor.Identifier);
            if ((bool)property.Value)
            {
                // True means the LED follows the button's own state, so the separate LED state
                // port is removed.
                IDesignTimePort port = FindPortByIdentifier(GlassTouchBlock.GetLedStateIdentifier(buttonName2));
                RemovePorts([port]);
            }
            else
            {
                string customDisplayName = GlassTouchBlock.ExtractCustomDisplayNameFromDescriptor(buttonName2, property.Descriptor);
                // The on/off button's LED property maps to the shared LedOnOffState descriptor;
                // every other button gets a per-button descriptor carrying its custom display
                // name.
                IPortDescriptor descriptor = property.Descriptor == GlassTouchBlock.LedOnOffRepresentsInternalButtonState
                    ? GlassTouchBlock.LedOnOffState
                    : GlassTouchBlock.GetLedStateDescriptor(buttonName2, customDisplayName);

                var createdPorts = CreateDesignTimePorts([descriptor]);

                IDesignTimePort ledStatePort = createdPorts[0];
                // The new port's identifier must be in _portSortOrder. With the T12 numbers,
                // re-creating button 3's LED port (sort 3) while LED ports 4 to 12 are absent puts
                // it before BeepOnce (13), or before whichever later port comes first.
                int expectedLedIndex = _portSortOrder[ledStatePort.Identifier];

                // Inserts before the first existing port with a higher sort number. If no such
                // port exists, the port is appended instead.
                bool added = false;
                for (int i = 0; i < Ports.Count; i++)
                {
                    IDesignTimePort checkedPort = Ports[i];
                    if (_portSortOrder.TryGetValue(checkedPort.Identifier, out int checkedIndex))
                    {
                        if (checkedIndex > expectedLedIndex)
                        {
                            InsertPort(i, ledStatePort);
                            added = true;
                            break;
                        }
                    }
                }
                if (!added)
                {
                    AddPorts([ledStatePort]);
                }
            }
        }
    }

    /// <summary>
    /// Turns a toggle button back into a push button. Its ToggleOn and ToggleOff ports are removed,
    /// and only the missing ones among ShortPush, LongPushStart, LongPushStop and DoublePress are
    /// created. A second call therefore creates nothing.
    /// </summary>
    private void SwitchToNormalButton(string buttonName)
    {
        List<IDesignTimePort> removedPorts = [];
        IDesignTimePort port = FindPortByIdentifier(GlassTouchBlock.GetButtonToggleOnIdentifier(buttonName));
        if (port is not null)
        {
            removedPorts.Add(port);
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonToggleOffIdentifier(buttonName));
        if (port is not null)
        {
            removedPorts.Add(port);
        }
        RemovePorts(removedPorts);

        List<IPortDescriptor> createPortDescriptors = [];
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonShortPushIdentifier(buttonName));
        if (port is null)
        {
            createPortDescriptors.Add(GlassTouchBlock.GetButtonShortPushDescriptor(buttonName));
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonLongPushStartIdentifier(buttonName));
        if (port is null)
        {
            createPortDescriptors.Add(GlassTouchBlock.GetButtonLongPushStartDescriptor(buttonName));
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonLongPushStopIdentifier(buttonName));
        if (port is null)
        {
            createPortDescriptors.Add(GlassTouchBlock.GetButtonLongPushStopDescriptor(buttonName));
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonDoublePressIdentifier(buttonName));
        if (port is null)
        {
            createPortDescriptors.Add(GlassTouchBlock.GetButtonDoublePressDescriptor(buttonName));
        }
        if (createPortDescriptors.Count > 0)
        {
            List<IDesignTimePort> createdPorts = CreateDesignTimePorts(createPortDescriptors);

            // We want to re-add the multiple ports in the right order. So we need
            // to insert before other ports with higher sort numbers which were
            // added earlier.

            for (int i = 0; i < createdPorts.Count; i++)
            {
                port = createdPorts[i];
                // Ports are inserted in creation order, short push first, and each later one scans
                // past those just inserted because their numbers are lower. With the T12 numbers,
                // button 2's ShortPush (28) lands before ShortPush of button 3 (29), or before the
                // next higher port present.
                int expectedIndex = _portSortOrder[port.Identifier];
                for (int j = 0; j < Ports.Count; j++)
                {
                    IDesignTimePort checkPort = Ports[j];
                    if (_portSortOrder.TryGetValue(checkPort.Identifier, out int portSortOrder))
                    {
                        if (portSortOrder > expectedIndex)
                        {
                            InsertPort(j, port);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns a push button into a toggle button, the mirror of SwitchToNormalButton. The four push
    /// event ports are removed, and ToggleOn and ToggleOff are created if missing.
    /// </summary>
    private void SwitchToToggleButton(string buttonName)
    {
        List<IDesignTimePort> removedPorts = [];
        IDesignTimePort port = FindPortByIdentifier(GlassTouchBlock.GetButtonShortPushIdentifier(buttonName));
        if (port is not null)
        {
            removedPorts.Add(port);
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonLongPushStartIdentifier(buttonName));
        if (port is not null)
        {
            removedPorts.Add(port);
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonLongPushStopIdentifier(buttonName));
        if (port is not null)
        {
            removedPorts.Add(port);
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonDoublePressIdentifier(buttonName));
        if (port is not null)
        {
            removedPorts.Add(port);
        }
        RemovePorts(removedPorts);

        List<IPortDescriptor> createPortDescriptors = [];
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonToggleOnIdentifier(buttonName));
        if (port is null)
        {
            createPortDescriptors.Add(GlassTouchBlock.GetButtonToggleOnDescriptor(buttonName));
        }
        port = FindPortByIdentifier(GlassTouchBlock.GetButtonToggleOffIdentifier(buttonName));
        if (port is null)
        {
            createPortDescriptors.Add(GlassTouchBlock.GetButtonToggleOffDescriptor(buttonName));
        }
        if (createPortDescriptors.Count > 0)
        {
            List<IDesignTimePort> createdPorts = CreateDesignTimePorts(createPortDescriptors);

            // We want to re-add the multiple ports in the right order. So we need
            // to insert before other ports with higher sort numbers which were
            // added earlier.

            for (int i = 0; i < createdPorts.Count; i++)
            {
                bool added = false;
                port = createdPorts[i];
                // With the T12 numbers for button 12, ToggleOn (87) goes before
                // ButtonOnOffToggleOff (88) when that port is present. ToggleOff (100) has the
                // highest number, finds no later port and is appended.
                int expectedIndex = _portSortOrder[port.Identifier];
                for (int j = 0; j < Ports.Count; j++)
                {
                    IDesignTimePort checkedPort = Ports[j];
                    if (_portSortOrder.TryGetValue(checkedPort.Identifier, out int portSortOrder))
                    {
                        if (portSortOrder > expectedIndex)
                        {
                            InsertPort(j, port);
                            added = true;
                            break;
                        }
                    }
                }
                if (!added)
                {
                    AddPorts([port]);
                }
            }
        }
    }
}
