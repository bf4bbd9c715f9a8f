/*
 * Defines the Glass Touch IR block type and a design-time block whose event ports are created on
 * demand, one per received infrared code. Each code, a device code byte and a command byte, is
 * encoded in its port identifier, so ports can be mapped back to codes after loading.
 * SetNewPortList reconciles the ports with a supplied code list: it adds, renames and removes
 * ports and marks the owning model dirty. OnPortsLoaded rebuilds the code-to-port map from saved
 * ports. The block also re-raises a configuration-mode receive event with itself as sender.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SympholightCore.Workflow.Blocks.Endpoints.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model;

public static class GlassTouchInfraredBlock
{
    public static readonly IBlockType Type;

    /// <summary>
    /// Declared on the block type but not shown in the property grid.
    /// </summary>
    public static BoolBlockPropertyDescriptor ConfigurationModeEnabled;

    static GlassTouchInfraredBlock()
    {
        ConfigurationModeEnabled = new BoolBlockPropertyDescriptor(nameof(ConfigurationModeEnabled), "Configuration Mode Enabled", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "If set to true all commands in runtime will be ignored and provided for configuration purposes.");
        ConfigurationModeEnabled.AddAttributes(
        [
            new BlockPropertyPropertyGridVisibleAttribute(false)
        ]);

        // Only the enable ports are declared on the type; every IR event port is added per block
        // instance.
        Type = new DeviceBasedBlockType("GlassTouchInfrared", "Glass Touch IR", false, [
            DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled
        ], [
            ConfigurationModeEnabled
        ]);
    }

    /// <summary>
    /// Builds identifiers such as "5:12_Received" for device code 5 and command 12;
    /// GetIrCodeFromIdentifier parses exactly this form.
    /// </summary>
    public static string GetIrCodeReceivedIdentifier(byte deviceCode, byte command)
    {
        return $"{deviceCode}:{command}_Received";
    }

    /// <summary>
    /// Reverses GetIrCodeReceivedIdentifier: for "5:12_Received" the colon is at 1 and the suffix
    /// at 4, giving device code "5" and command Substring(2, 2) = "12". An identifier without the
    /// colon or the suffix, or with a number above 255, makes Substring or byte.Parse throw.
    /// </summary>
    public static void GetIrCodeFromIdentifier(string irCodeReceivedIdentifier, out byte deviceCode, out byte command)
    {
        int sepIdx = irCodeReceivedIdentifier.IndexOf(":", StringComparison.Ordinal);
        int posRec = irCodeReceivedIdentifier.IndexOf("_Received", StringComparison.Ordinal);

        deviceCode = byte.Parse(irCodeReceivedIdentifier.Substring(0, sepIdx));
        command = byte.Parse(irCodeReceivedIdentifier.Substring(sepIdx + 1, posRec - sepIdx - 1));
    }

    public static EventOutPortDescriptor GetIrCodeReceivedDescriptor(byte deviceCode, byte command, string displayName)
    {
        return new EventOutPortDescriptor(GetIrCodeReceivedIdentifier(deviceCode, command), displayName);
    }
}

public sealed class GlassTouchInfraredDesignTimeBlock : TargetBasedDesignTimeBlock
{
    public event EventHandler<InfraredReceivedEventArgs> InfraredCommandReceivedInConfigurationMode;

    /// <summary>
    /// Holds the code for each IR port this block manages. CommandToPortMap is a read-only view
    /// over this same dictionary, so it reflects later changes.
    /// </summary>
    private readonly Dictionary<InfraredCommand, IDesignTimePort> _commandToPortMap;

    public GlassTouchInfraredDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        : base(owner, GlassTouchInfraredBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80.0)
    {
        _commandToPortMap = [];
        CommandToPortMap = new ReadOnlyDictionary<InfraredCommand, IDesignTimePort>(_commandToPortMap);
    }

    public ReadOnlyDictionary<InfraredCommand, IDesignTimePort> CommandToPortMap { get; }

    /// <summary>
    /// Re-raises the event with this block as sender. Copying the delegate first means a handler
    /// removed on another thread cannot turn the checked reference into a null call.
    /// </summary>
    public void InfraredCommandReceivedInConfigurationModeHandler(object sender, InfraredReceivedEventArgs e)
    {
        EventHandler<InfraredReceivedEventArgs> temp = InfraredCommandReceivedInConfigurationMode;
        if (temp is not null)
        {
            temp(this, e);
        }
    }

    /// <summary>
    /// Makes the block's IR ports match the given list of codes and display names. Mapped codes are
    /// renamed, unmapped codes whose port already exists by identifier are renamed, and all others
    /// get a new port that is added to the map. Mapped codes absent from the list lose their port.
    /// isDirty is set for each entry, so any non-empty list marks the owner dirty.
    /// </summary>
    public void SetNewPortList(IList<Tuple<InfraredCommand, string>> newPortList)
    {
        bool isDirty = false;
        for (int i = 0; i < newPortList.Count; i++)
        {
            Tuple<InfraredCommand, string> command = newPortList[i];

            // Check if port exists already
            if (_commandToPortMap.TryGetValue(command.Item1, out IDesignTimePort? port))
            {
                port.DisplayName = command.Item2;
            }
            else
            {
                // Port not yet available for the current irCommand
                string identifier = GlassTouchInfraredBlock.GetIrCodeReceivedIdentifier(command.Item1.DeviceCode, command.Item1.Command);
                port = FindPortByIdentifier(identifier);
                if (port is not null)
                {
                    // Port exists, but not yet in the dictionary => just update the display name
                    port.DisplayName = command.Item2;
                }
                else
                {
                    // Port does not yet exist => create a new one
                    IPortDescriptor descriptor = GlassTouchInfraredBlock.GetIrCodeReceivedDescriptor(command.Item1.DeviceCode, command.Item1.Command, command.Item2 + "_");
                    List<IDesignTimePort> newPorts = CreateDesignTimePorts([descriptor]);

                    newPorts[0].DisplayName = command.Item2;
                    _commandToPortMap.Add(command.Item1, newPorts[0]);

                    AddPorts(newPorts);
                }
            }
            isDirty = true;
        }

        // Delete obsolete ports that no longer correspond to available IR codes
        List<InfraredCommand> removedCommands = [];
        List<IDesignTimePort> removedPorts = [];

        foreach (InfraredCommand cmd in _commandToPortMap.Keys)
        {
            // Search in the new list
            bool found = true;
            for (int i = 0; i < newPortList.Count; i++)
            {
                if (cmd.CompareTo(newPortList[i].Item1) == 0)
                {
                    found = false;
                    break;
                }
            }

            if (found)
            {
                // Command could not be found in new list => we must delete the port
                removedCommands.Add(cmd);
                isDirty = true;
            }
        }

        // Removal happens in this second loop because the map cannot be changed while its keys are
        // enumerated above.
        for (int i = 0; i < removedCommands.Count; i++)
        {
            InfraredCommand cmd = removedCommands[i];
            _commandToPortMap.Remove(cmd);

            IDesignTimePort port = FindPortByIdentifier(GlassTouchInfraredBlock.GetIrCodeReceivedIdentifier(cmd.DeviceCode, cmd.Command));
            if (port is not null)
            {
                removedPorts.Add(port);
            }
        }

        if (removedPorts.Count > 0)
        {
            RemovePorts(removedPorts);
            isDirty = true;
        }

        // The flag is only set here, never cleared, so an earlier dirty state is kept.
        if (isDirty)
        {
            Owner.IsDirty = true;
        }
    }

    /// <summary>
    /// Rebuilds the map after loading. Every saved port except Enable, IsEnabled and
    /// IsDeviceAvailable is treated as an IR port, so its identifier must parse as a code. Two
    /// ports with the same code make the Add below throw.
    /// </summary>
    protected override void OnPortsLoaded(IList<IPersistentWorkflowPort> persistentPorts)
    {
        base.OnPortsLoaded(persistentPorts);

        // To each persistent port belongs exactly one IR code
        List<IPortDescriptor> descriptors = [];
        for (int i = 0; i < persistentPorts.Count; i++)
        {
            IPersistentWorkflowPort port = persistentPorts[i];
            if (port.Identifier != DeactivatableBlock.Enable.Identifier
             && port.Identifier != DeactivatableBlock.IsEnabled.Identifier
             && port.Identifier != DeviceBasedBlock.IsDeviceAvailable.Identifier)
            {
                descriptors.Add(new EventOutPortDescriptor(port.Identifier, port.DisplayName + "_"));
            }
        }

        List<IDesignTimePort> createdPorts = CreateDesignTimePorts(descriptors);

        AddPorts(createdPorts);

        for (int i = 0; i < createdPorts.Count; i++)
        {
            IDesignTimePort irCodeReceivedPort = createdPorts[i];
            // Strips the underscore that was appended to the descriptor's display name above.
            irCodeReceivedPort.DisplayName = irCodeReceivedPort.DisplayName.TrimEnd('_');

            GlassTouchInfraredBlock.GetIrCodeFromIdentifier(irCodeReceivedPort.Identifier, out byte deviceCode, out byte cmd);

            InfraredCommand command = new(deviceCode, cmd);
            _commandToPortMap.Add(command, irCodeReceivedPort);
        }
    }
}
