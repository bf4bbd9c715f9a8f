/*
 * Three-value enum for memory bank setup: not yet set up, device has none, or set up.
 */
namespace Torverex.Dali.Engine
{
    internal enum MemoryBankOperateState
    {
        Uninitialized = 0,
        NoMemoryBanks = 1,
        Initialized = 2,
    }
}
