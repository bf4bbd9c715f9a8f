/*
 * Byte-backed sub-address kind: none, instance number or instance type.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public enum DaliSubAddressType : byte
    {
        None, 
        InstanceNumber,
        InstanceType
    }
}
