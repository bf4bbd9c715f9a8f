/*
 * Byte codes for addressing DALI input instances, features, the device and broadcasts.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    // ReSharper disable once InconsistentNaming
    public enum DaliInpInstanceAddressType : byte
    {
        InstanceNumber = 0,
        InstanceGroup = 128,
        InstanceType = 192,
        /// <summary>
        /// The members are declared out of numeric order, so a member's position in the list does
        /// not follow its byte value.
        /// </summary>
        FeatureOnInstanceNumberLevel = 32,
        FeatureOnInstanceGroupLevel = 160,
        FeatureOnInstanceTypeLevel = 96,
        FeatureBroadcast = 249,
        FeatureInstanceBroadcastLevel = 253,
        InstanceBroadcast = 255,
        FeatureOnBroadcastLevel = 252,
        Device = 254
    }
}
