// Short names that A.DevicesManager uses for the device management contracts of
// Torverex.Devices.DeviceManagement; each stands for the readable type it is aliased to here.
global using AZD = Torverex.Devices.DeviceManagement.IDevicesManagerInternal;
global using IZD = Torverex.Devices.DeviceManagement.IManagedDeviceInternal;
global using WZD = Torverex.Devices.DeviceManagement.IManagedInterfaceInternal;
global using PZD = Torverex.Devices.DeviceManagement.IDeviceHandler;
