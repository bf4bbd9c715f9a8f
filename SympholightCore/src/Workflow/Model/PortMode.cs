namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Represents the mode of a data port.
    /// </summary>
    public enum PortMode
    {
        /// <summary>
        /// Values start at 1, so the default 0 means neither mode.
        /// </summary>
        Active          = 0x01,
        Passive         = 0x02
    }
}
