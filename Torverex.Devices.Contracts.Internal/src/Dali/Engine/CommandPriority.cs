/*
 * Byte-backed priority of a DALI command frame, with six levels numbered 0 to 5.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public enum CommandPriority : byte
    {
        Priority0 = 0, 
        Priority1 = 1, 
        Priority2 = 2, 
        Priority3 = 3, 
        Priority4 = 4, 
        Priority5 = 5
    }
}
