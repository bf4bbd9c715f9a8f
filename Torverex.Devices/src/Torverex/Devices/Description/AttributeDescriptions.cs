/*
 * Shared descriptive text for device attributes, kept as static readonly strings.
 */
namespace Torverex.Devices.Description
{
    internal class AttributeDescriptions
    {
        public static readonly string Empty = "";

        public static readonly string Mac = "The physical network address of this device.";
    }
}
