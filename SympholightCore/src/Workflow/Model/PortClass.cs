namespace SympholightCore.Workflow.Model
{
    using System.ComponentModel;

    /// <summary>
    /// Represents the class of a workflow block port.
    /// </summary>
    public enum PortClass
    {
        /// <summary>
        /// The Description text is the display name of each value.
        /// </summary>
        [Description("Data Port")]
        DataPort    = 0x00,

        [Description("Event Port")]
        EventPort   = 0x01
    }
}
