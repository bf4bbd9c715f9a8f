/*
 * Rendering capability levels stored as int: None is zero, and the other four values are distinct
 * codes from 0x10 to 0x14.
 */
namespace Torverex.License.Contracts.Internal
{

    public enum DirectXCapabilities : int
    {
        None = 0,
        SoftwareRenderer = 0x10,
        HardwareRenderer = 0x11,
        HardwareRendererExtended = 0x12,
        DebuggingFeaturesAvailable = 0x14,
    }
}
