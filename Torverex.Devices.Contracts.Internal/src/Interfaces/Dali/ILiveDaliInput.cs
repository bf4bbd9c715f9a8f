namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    /// <summary>
    /// Marks a live DALI device that is an input (a DALI-2 input device or one of its instances)
    /// rather than a ballast; the members live on the derived input interfaces.
    /// </summary>
    public interface ILiveDaliInput : ILiveDaliDevice
    {
    }
}
