/*
 * Names the two discovery kinds: a complete pass or an update pass.
 */
namespace Torverex.Devices.Rdm.Enum
{
    public enum DiscoveryType
    {
        CompleteDiscovery,
        UpdateDiscovery
    }
}
