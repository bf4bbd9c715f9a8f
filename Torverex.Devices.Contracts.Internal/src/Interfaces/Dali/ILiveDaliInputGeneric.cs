namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    /// <summary>
    /// Generic DALI input instance: it has only the settings shared by every input instance.
    /// </summary>
    public interface ILiveDaliInputGeneric : ILiveDaliInputInstance
    {
    }
}
