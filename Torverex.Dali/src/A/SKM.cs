using System;
using System.Collections.Generic;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A {
/// <summary>
///     <para>This class is used to queue the device configurations of a line</para>
/// </summary>
internal sealed class SKM : VUM, IDisposable {
private bool disposed;
private readonly List<CKM> configs;
private readonly DJM lineEngine;

/// <summary>
///     Constructor for the DaliLineDevicesQueue class.
///     This constructor creates an instance of the class and initializes the list of <see cref="CKM" />.
/// </summary>
internal SKM(DJM lineEngine) {
this.lineEngine = lineEngine;
configs = new List<CKM>();
}

/// <summary>
///     Clears the list of configurations.
///     If this method is finished executing, future calls to this method do nothing.
/// </summary>
public void Dispose() {
if (disposed) {
return;
}

disposed = true;
Configs.Clear();
}

/// <summary>
///     Gets the list of configured device properties.
/// </summary>
public List<CKM> Configs {
get {
return configs;
}
}

/// <summary>
///     Gets the DALI line engine associated with the device configuration queue.
/// </summary>
public DJM LineEngine {
get {
return lineEngine;
}
}

/// <summary>
///     Adds a configuration to the device configuration queue.
/// </summary>
/// <param name="config">The configuration to add to the queue.</param>
public void J(CKM config) {
if (config == null) {
return;
}

// Addresses of 64 and above are ignored, so only short addresses 0 to 63 are accepted.
if (config.ShortAddress >= 64) {
return;
}

// Before add check if we already have the address assigned
// if that's the case, remove first
if (yu(config.ProtocolType, config.ShortAddress) != null) {
// Removing the old entry first keeps at most one configuration per protocol and address. Its
// removal is announced before the new addition.
U(config.ProtocolType, config.ShortAddress);
}

// First add to the device list
NJM device = LineEngine.Devices.aab(config.ProtocolType, config.ShortAddress);
if (device == null) {
NJM device1 = null;
// A placeholder device is created offline only for the DALI and D4i protocols. Any other protocol
// adds the configuration without a device.
switch (config.ProtocolType) {
case DaliProtocolType.TORVEREX_DALI_PROTOCOL_TYPE_DALI:
device1 = new SJM(config.ShortAddress, 0x00, LineEngine.Id, DaliDeviceState.Offline, false, false, config.DeviceType);
break;
case DaliProtocolType.TORVEREX_DALI_PROTOCOL_TYPE_D4i:
device1 = new XUM(config.ShortAddress, 0x00, LineEngine.Id, DaliDeviceState.Offline, false, false, config.DeviceType);
break;
}

if (device1 != null) {
device = device1;
LineEngine.Devices.J(device);
}
}

// The queue is assigned before the configuration goes into the list and before the device takes it
// through N.
config.K = this;
Configs.Add(config);

device?.N(config);

// Notify new device config added
LineEngine?.D(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceAdded, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, device != null && device.get_KM()));
}

/// <summary>
///     Removes the specified configuration from the device configuration queue.
/// </summary>
/// <param name="config">The configuration object to remove.</param>
public void U(CKM config) {
if (config == null) {
return;
}

// Matching is by reference, and only the first match is removed.
for (var i = 0; i < Configs.Count; i++) {
if (Configs[i] != config) {
continue;
}

// The configuration is detached from the queue before the removal notice, the unbinding and
// Dispose.
config.K = null;

// Notify device config removing 
LineEngine?.D(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceRemoved, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, false));
// Unbind the device at this address
J(config.ProtocolType, config.ShortAddress);

// Dispose config and remove it
config.Dispose();
Configs.RemoveAt(i);
return;
}
}

/// <summary>
///     Clears the list of configured devices and releases any resources associated with each device.
///     Before release, notify a device removal.
/// </summary>
public void J() {
// Null entries are skipped, but Clear still removes them after the loop.
for (var i = 0; i < Configs.Count; i++) {
CKM config = Configs[i];
if (config == null) {
continue;
}

config.K = null;
// Notify device config removing 
LineEngine?.D(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceRemoved, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, false));
// Unbind the device at this address
J(config.ProtocolType, config.ShortAddress);

config.Dispose();
}

Configs.Clear();
}

/// <summary>
///     Unassociate the device at the specified address from its configuration.
/// </summary>
/// <param name="protocolType">The protocol type of the device.</param>
/// <param name="shortAddress">The short address of the device.</param>
public void J(DaliProtocolType protocolType, byte shortAddress) {
NJM device = LineEngine.Devices.aab(protocolType, shortAddress);
if (device != null) {
device.set_N(false);
}
}

/// <summary>
///     Remove all configurations with matching protocol type and short address.
/// </summary>
/// <param name="protocolType">The protocol type of the device.</param>
/// <param name="shortAddress">The short address of the device.</param>
public void U(DaliProtocolType protocolType, byte shortAddress) {
// The loop runs backwards so that RemoveAt does not shift entries that have not been visited yet.
for (var i = Configs.Count - 1; i >= 0; i--) {
CKM config = Configs[i];
if (config == null || config.ProtocolType != protocolType || config.ShortAddress != shortAddress) {
continue;
}

// Get the device bound to this address.
NJM device = LineEngine.Devices.aab(config.ProtocolType, config.ShortAddress);

// Notify device config removing 
LineEngine?.D(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceRemoved, LineEngine.Id, config.DeviceId, LineEngine.LineNo, config.ProtocolType, config.ShortAddress, config.DeviceType, device != null && device.get_KM()));
// Dispose config and remove it
config.Dispose();
Configs.RemoveAt(i);

if (device == null) {
continue;
}

device.set_N(false);
device.DeviceId = Guid.Empty;

// The device is dropped from the device list only when the static flag my is set and the device's
// EM flag is false. Otherwise it stays, unbound and with an empty DeviceId.
if (DJM.my && !device.get_EM()) {
// Remove the device from the device list
LineEngine.Devices.J(device, false);
}
}
}

/// <summary>
///     Finds the device configuration object based on the DALI protocol type and short address.
/// </summary>
/// <param name="protocolType">The DALI protocol type of the device.</param>
/// <param name="shortAddress">The short address of the device.</param>
public CKM yu(DaliProtocolType protocolType, byte shortAddress) {
// The search runs from the end, so the most recently added match wins.
for (var i = Configs.Count - 1; i >= 0; i--) {
CKM config = Configs[i];
if (config != null && config.ProtocolType == protocolType && config.ShortAddress == shortAddress) {
return config;
}
}

return null;
}

/// <summary>
///     Handles configuration and device data when the property has been finally applied on the device.
///     This method passes the device property and the corresponding configuration property to the device.
/// </summary>
/// <param name="e">The event argument object.</param>
public void E(DaliDevicePropertyEventArgs e) {
// Only PropertyApplied events are handled. Both a device and a configuration must exist at the
// address, or nothing happens.
if (e == null || e.EventType != DaliDevicePropertyEventArgs.PropertyEventType.PropertyApplied) {
return;
}

// Update the device's corresponding property

NJM device = LineEngine.Devices.aab(e.ProtocolType, e.ShortAddress);
if (device == null) {
return;
}

// Get corresponding configuration
CKM config = yu(e.ProtocolType, e.ShortAddress);
if (config == null) {
return;
}

BC deviceProperty = device.Properties.M(e.PropertyId);
BC configProperty = config.Properties.M(e.PropertyId);
device.N(deviceProperty, configProperty, false);
}

/// <summary>
///     Does nothing in this implementation.
/// </summary>
// ReSharper disable once UnusedParameter.Global
public void M(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState state, bool physicalSelection, bool notSupported, Guid deviceId, DaliDeviceType type) {}

/// <summary>
///     Does nothing in this implementation.
/// </summary>
// ReSharper disable once UnusedParameter.Global
public void K(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType type, bool notSupported) {}

/// <summary>
///     Get the DALI device configuration associated to a device ID.
/// </summary>
/// <param name="deviceId">The deviceId of the DALI device to search for in the queue.</param>
/// <param name="type">The DaliProtocolType for the device</param>
public CKM J(Guid deviceId, DaliProtocolType type) {
for (var i = 0; i < Configs.Count; i++) {
CKM config = Configs[i];
if (config == null || config.DeviceId != deviceId) {
continue;
}

// Check if protocol filter has been specified
if (type != DaliProtocolType.TORVEREX_DALI_PROTOCOL_TYPE_ANY && type != config.ProtocolType) {
return null;
}

return config;
}

return null;
}
}
}
