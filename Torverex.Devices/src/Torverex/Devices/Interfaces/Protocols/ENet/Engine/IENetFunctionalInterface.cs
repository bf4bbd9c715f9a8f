using System;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine
{
    /// <summary>
    /// Marks a functional interface that an ENet controller provides; the managed ENet interface
    /// keeps these with its bus interfaces and disposes them with it.
    /// </summary>
    internal interface IENetFunctionalInterface : Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterface, IDisposable
    {
    }
}
