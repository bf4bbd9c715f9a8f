namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public enum TaskManageType
    {
        /// <summary>
        /// Manual is the default value 0.
        /// </summary>
        Manual,
        ContinuousLoop,
        ScanDevices,
        ScanDevicesAndRemoveMultipleShortAddresses, 
        AddressAllDevices,
        AddressUnaddressedDevices,
        StopScanOrAddressDevices,
        RemoveAllInputsAfterInputTypeChange,

        /// <summary>
        /// The line is flashed continuously (broadcast identification) while it is scanned again.
        /// </summary>
        StartSendContinuously
    }
}
