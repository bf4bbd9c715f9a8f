namespace SympholightCore.Workflow.Model
{
    using System;

    /// <summary>
    /// Represents the direction of a workflow block port.
    /// </summary>
    [Flags]
    public enum PortDirection
    {
        /// <summary>
        /// Marked as flags, so In | Out (0x03) is a valid combination.
        /// </summary>
        In           = 0x01,

        Out          = 0x02
    }
}
