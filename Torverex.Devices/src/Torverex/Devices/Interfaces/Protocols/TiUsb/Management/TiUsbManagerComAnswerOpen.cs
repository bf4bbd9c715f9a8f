namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Base of the answers that report what was found when the driver opened its units; each
    /// answer turns its count into a display line.
    /// </summary>
    internal abstract class TiUsbManagerComAnswerOpen
    {
    }
}
