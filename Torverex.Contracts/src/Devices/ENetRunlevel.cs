/*
 * Explicit values 0 and 1 give the runlevel an ENet upload requires.
 */
namespace Torverex.Contracts.Devices
{
    public enum ENetRunlevel
    {
        Bootloader = 0,
        Application = 1
    }
}
