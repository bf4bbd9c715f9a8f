/*
 * Defines the Glass Touch T12 block type: twelve numbered buttons plus an on/off button. The type
 * declares each button's IsPressed port and four push event ports, as well as the on/off toggle
 * ports. Per-button toggle and LED state ports are not declared here; the design-time block adds
 * and removes them. Each button also gets a hidden IsToggleButton property and an LED property.
 */
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model;

public static class GlassTouchT12Block
{
    private const int NumberOfButtons = 12;
    /// <summary>
    /// Indexed by button number, so slot 0 is never read. Button 1 is labelled Dim-, button 2 Dim+,
    /// and buttons 3 to 12 are labelled 1 to 10.
    /// </summary>
    private static readonly string[] _customButtonNames = [null, "Dim-", "Dim+",
        "1", "2", "3", "4", "5", "6", "7", "8", "9", "10"];

    public static readonly IBlockType Type;

    static GlassTouchT12Block()
    {
        // Port order is Enable, IsEnabled, on/off IsPressed, then 12 ports per event kind grouped
        // by kind, then on/off toggle on and off: 65 ports in all.
        var ports = new List<IPortDescriptor>
        {
            DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled, GlassTouchBlock.ButtonOnOffIsPressed
        };
        for (int i = 1; i <= NumberOfButtons; i++)
        {
            ports.Add(GlassTouchBlock.GetButtonIsPressedDescriptor(i.ToString(), _customButtonNames[i]));
        }
        for (int i = 1; i <= NumberOfButtons; i++)
        {
            ports.Add(GlassTouchBlock.GetButtonShortPushDescriptor(i.ToString(), _customButtonNames[i]));
        }
        for (int i = 1; i <= NumberOfButtons; i++)
        {
            ports.Add(GlassTouchBlock.GetButtonLongPushStartDescriptor(i.ToString(), _customButtonNames[i]));
        }
        for (int i = 1; i <= NumberOfButtons; i++)
        {
            ports.Add(GlassTouchBlock.GetButtonLongPushStopDescriptor(i.ToString(), _customButtonNames[i]));
        }
        for (int i = 1; i <= NumberOfButtons; i++)
        {
            ports.Add(GlassTouchBlock.GetButtonDoublePressDescriptor(i.ToString(), _customButtonNames[i]));
        }
        ports.Add(GlassTouchBlock.ButtonOnOffToggleOn);
        ports.Add(GlassTouchBlock.ButtonOnOffToggleOff);

        var properties = new List<BlockPropertyDescriptor>
        {
            GlassTouchBlock.BeepOnChange,
            GlassTouchBlock.LongPushThreshold,
            GlassTouchBlock.LedOnOffRepresentsInternalButtonState
        };
        // Adds two properties per button, 27 properties in all with the three shared ones. The
        // toggle property is hidden from the property grid; the LED property gets no such
        // attribute here.
        for (int i = 1; i <= NumberOfButtons; i++)
        {
            BlockPropertyDescriptor descriptor = GlassTouchBlock.GetIsToggleButtonDescriptor(i.ToString(), _customButtonNames[i]);
            descriptor.AddAttributes(
            [
                new BlockPropertyPropertyGridVisibleAttribute(false),
            ]);
            properties.Add(descriptor);
            descriptor = GlassTouchBlock.GetLedRepresentsInternalButtonStateDescriptor(i.ToString(), _customButtonNames[i]);
            properties.Add(descriptor);
        }

        Type = new DeviceBasedBlockType("GlassTouchT12", "Glass Touch T12", false, ports.ToArray(), properties.ToArray());
    }
}
