/*
 * Device configuration holding memory banks keyed by bank number. Banks are created, removed and
 * fetched by that byte, and GetMemoryBanksScript renders them all as one string.
 */
using System.Collections.Generic;

namespace Torverex.Contracts.Dali
{
    public interface IDaliDeviceConfiguration
    {
        DaliDeviceTypes DeviceType { get; }
        IReadOnlyDictionary<byte, IMemoryBank> MemoryBanks { get; }

        bool CreateMemoryBank(byte bankNo);
        bool RemoveMemoryBank(byte bankNo);

        IMemoryBank GetMemoryBank(byte bankNo);

        string GetMemoryBanksScript();
    }
}
