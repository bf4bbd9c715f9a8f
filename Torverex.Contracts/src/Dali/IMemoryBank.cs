/*
 * Byte-addressed store of byte values; GetValue's bool tells whether a value was read into the out
 * parameter.
 */
using System.Collections.Generic;

namespace Torverex.Contracts.Dali
{
    public interface IMemoryBank
    {
        IReadOnlyDictionary<byte, byte> Values { get; }
        
        void SetValue(byte address, byte value);
        bool RemoveAddress(byte address);
        bool GetValue(byte address, out byte value);

        int GetCount();
    }
}
