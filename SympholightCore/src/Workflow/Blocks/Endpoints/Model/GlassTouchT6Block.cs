/*
 * Defines the Glass Touch T6 block type once, in a static constructor, as a DeviceBasedBlockType
 * with a fixed list of ports and block properties. Per-button descriptors come from
 * GlassTouchBlock helpers, each called with the button number as a string and a custom name. The
 * ports are grouped by event kind, so all six IsPressed ports come before all six short pushes,
 * and so on. The resulting Type is what GlassTouchT6DesignTimeBlock and its factory pass to their
 * base classes.
 */
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    public static class GlassTouchT6Block
    {
        #region Constants
        private const int NumberOfButtons = 6;

        /// <summary>
        /// Indexed by button number, so entry 0 is a placeholder that the 1-based loops never read.
        /// </summary>
        private static readonly string[] _customButtonNames;

        #endregion

        public static readonly IBlockType Type;

        static GlassTouchT6Block()
        {
            // Example: button 1 gets "Dim-", button 2 gets "Dim+", and buttons 3 to 6 get "1"
            // through "4".
            _customButtonNames = new[]
            {
                null,
                "Dim-",
                "Dim+",
                "1",
                "2",
                "3",
                "4"
            };

            // The finished list holds 35 ports: these 3, then five groups of 6 per-button ports,
            // then the On/Off toggle on and toggle off ports.
            var portDescriptors = new List<IPortDescriptor>
            {
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled,
                GlassTouchBlock.ButtonOnOffIsPressed,
            };

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonIsPressedDescriptor(i.ToString(), _customButtonNames[i]));
            }

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonShortPushDescriptor(i.ToString(), _customButtonNames[i]));
            }

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonLongPushStartDescriptor(i.ToString(), _customButtonNames[i]));
            }

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonLongPushStopDescriptor(i.ToString(), _customButtonNames[i]));
            }

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonDoublePressDescriptor(i.ToString(), _customButtonNames[i]));
            }

            portDescriptors.Add(GlassTouchBlock.ButtonOnOffToggleOn);

            portDescriptors.Add(GlassTouchBlock.ButtonOnOffToggleOff);

            // Ends with 15 properties: these 3 shared ones plus a toggle and an LED property for
            // each of the 6 buttons.
            var blockPropertyDescriptors = new List<BlockPropertyDescriptor>
            {
                GlassTouchBlock.BeepOnChange,
                GlassTouchBlock.LongPushThreshold,
                GlassTouchBlock.LedOnOffRepresentsInternalButtonState,
            };

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                var isToggleButtonDesc = GlassTouchBlock.GetIsToggleButtonDescriptor(i.ToString(), _customButtonNames[i]);

                // The per-button toggle setting stays a block property but is hidden from the
                // property grid; the LED property added next gets no such attribute here.
                isToggleButtonDesc.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

                blockPropertyDescriptors.Add(isToggleButtonDesc);

                var desc = GlassTouchBlock.GetLedRepresentsInternalButtonStateDescriptor(i.ToString(), _customButtonNames[i]);

                blockPropertyDescriptors.Add(desc);
            }

            // Assigned last, once both descriptor lists are complete; the static constructor runs
            // once, before Type is first read.
            Type = new DeviceBasedBlockType("GlassTouchT6", "Glass Touch T6", false,
                portDescriptors.ToArray(),
                blockPropertyDescriptors.ToArray());
        }
    }
}
