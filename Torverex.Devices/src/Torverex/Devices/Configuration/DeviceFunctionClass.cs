/*
 * Names a class of device functions; it holds only the name and defines no equality of its own.
 */
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Configuration;

/// <summary>
/// Класс функции устройства.
/// </summary>
public sealed class DeviceFunctionClass : IDeviceFunctionClass
{
    private readonly string name;

    public DeviceFunctionClass(string name)
    {
        this.name = name;
    }

    #region IDeviceFunctionClass members

    public string Name => name;

    #endregion
}
