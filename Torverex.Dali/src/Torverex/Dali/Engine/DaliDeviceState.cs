/*
 * Two-state enum in which Offline is the default, 0, and Online is 1.
 */
namespace Torverex.Dali.Engine
{
    public enum DaliDeviceState
    {
        Offline,
        Online
    }
}
