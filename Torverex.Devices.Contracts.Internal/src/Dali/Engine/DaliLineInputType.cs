using System.ComponentModel;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    /// <summary>
    /// The Description attributes give the display text for each input type.
    /// </summary>
    public enum DaliLineInputType
    {
        [Description("SYROVIO")]
        SyrovioInput,
        [Description("DALI 2")]
        DaliInput,

        /// <summary>
        /// No input devices are used on the line.
        /// </summary>
        [Description("Inactive")]
        Inactive,
        [Description("Single line")]
        SingleLine,
        [Description("Master")]
        Master
    }
}
