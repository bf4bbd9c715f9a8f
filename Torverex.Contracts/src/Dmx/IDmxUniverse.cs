/*
 * DMX universe with Guid, name and channel count, and disposable.
 */
using System;

namespace Torverex.Contracts.Dmx
{
    public interface IDmxUniverse : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
        int ChannelCount { get; }
    }
}
