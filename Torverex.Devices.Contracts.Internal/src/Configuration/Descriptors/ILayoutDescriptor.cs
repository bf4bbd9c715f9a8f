/*
 * Layout geometry of a device: function counts and sizes along three axes, the overall device
 * size, and generic and custom-fixture flags. Only the function sizes can be written.
 */
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    public interface ILayoutDescriptor
    {
        int FunctionCountX { get; }

        int FunctionCountY { get; }

        int FunctionCountZ { get; }

        double FunctionSizeX { get; set; }

        double FunctionSizeY { get; set; }

        double FunctionSizeZ { get; set; }

        double DeviceSizeX { get; }

        double DeviceSizeY { get; }

        double DeviceSizeZ { get; }

        bool IsGeneric { get; }

        bool IsCustomFixture { get; }
    }
}
