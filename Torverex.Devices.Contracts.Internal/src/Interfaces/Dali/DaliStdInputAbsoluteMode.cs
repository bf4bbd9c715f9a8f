/*
 * Holds the mode of a DALI absolute input as a byte. Each mode has display text in its Description
 * attribute.
 */
using System.ComponentModel;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    public enum DaliStdInputAbsoluteMode : byte
    {
        [Description("Slider")]
        Slider = 0x00,
        
        [Description("Switch")]
        Switch = 0x01,
    }
}
