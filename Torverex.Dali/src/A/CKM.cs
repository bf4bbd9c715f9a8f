using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A {
/// <summary>
///     Represents a class that implements the behavior of a DALI device.
/// </summary>
internal class CKM : CUM, IDisposable {
private VUM queue;
private bool disposed;
public static readonly string jz = "ZORimX";
public DaliBallastDimmingCurveType kc;
private readonly YC properties;
private readonly DaliProtocolType protocolType;
private Guid deviceId;
private DaliDeviceType deviceType;
private readonly byte shortAddress;

/// <summary>
///     Constructor for the DaliDeviceConfig class.
/// </summary>
/// <param name="protocolType">The communication protocol used by the device.</param>
/// <param name="shortAddress">The short address used by the device.</param>
/// <param name="deviceId">The unique identifier of the device.</param>
/// <param name="type">The type of device.</param>
internal CKM(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType type) {
this.protocolType = protocolType;
DeviceId = deviceId;
DeviceType = type;
properties = new YC(this);
this.shortAddress = shortAddress;
}

/// <summary>
///     Disposes the property collection of the current instance.
///     If this method is finished executing and disposing of all resources, future calls to this method do nothing.
/// </summary>
public virtual void Dispose() {
if (disposed) {
return;
}

disposed = true;
// The flag is set before disposing the properties, so a re-entrant call returns early.
Properties.Dispose();
}

/// <summary>
///     Gets the YC object associated with the object.
/// </summary>
public YC Properties {
get {
return properties;
}
}

/// <summary>
///     Gets the <see cref="DaliProtocolType" /> value of the dali protocol type.
/// </summary>
public DaliProtocolType ProtocolType {
get {
return protocolType;
}
}

/// <summary>
///     Gets or sets the current ID of the Dali device.
/// </summary>
public Guid DeviceId {
get {
return deviceId;
}
set {
deviceId = value;
}
}

/// <summary>
///     Gets the type of the Dali device.
/// </summary>
public DaliDeviceType DeviceType {
get {
return deviceType;
}
protected set {
deviceType = value;
}
}

/// <summary>
///     Gets the short address of the device.
/// </summary>
public byte ShortAddress {
get {
return shortAddress;
}
}

/// <summary>
///     Gets or sets the <see cref="VUM" /> device.
/// </summary>
public VUM K {
get {
return queue;
}
set {
// The reference check avoids pushing the same queue to the properties again when the value is set
// twice.
if (ReferenceEquals(queue, value)) {
return;
}

queue = value;
Properties.set_M(queue);
}
}

/// <summary>
///     Handles DALI device property events and updates the device instance accordingly.
/// </summary>
/// <param name="e">The <see cref="DaliDevicePropertyEventArgs" /> containing the event data.</param>
public virtual void E(DaliDevicePropertyEventArgs e) {}

/// <summary>
///     Called when a property change event is being handled in the data.
///     Does not perform any action in this implementation.
/// </summary>
/// <param name="property">The property passed to the event.</param>
// ReSharper disable once UnusedParameter.Global
public void J(BC property) {}

/// <summary>
///     Called when a property cannot be read completely or partially.
///     Does not perform any action in this implementation.
/// </summary>
/// <param name="property">The invalid property.</param>
// ReSharper disable once UnusedParameter.Global
public void U(BC property) {}

/// <summary>
///     Copies a numeric value from a key-value pair into the matching property of the given collection.
/// </summary>
/// <param name="type">The <see cref="DaliBallastDimmingCurveType" /> to be set.</param>
/// <param name="copyTo">The <see cref="YC" /> to copy the properties to.</param>
/// <param name="pair">The <see cref="DaliKeyValuePair" /> containing the property key and value.</param>
protected virtual void M(DaliBallastDimmingCurveType type, YC copyTo, DaliKeyValuePair pair) {
string id = pair.Key;
if (!copyTo.Properties.TryGetValue(id, out BC property)) {
return;
}

// Only byte, int, uint, long, ulong and double values are copied. A pair with any other value
// type, or with a null value, is skipped.
if (!(pair.Value is byte || pair.Value is int || pair.Value is uint || pair.Value is long || pair.Value is ulong || pair.Value is double)) {
return;
}

// Doubles go through set_H when the property is an AJM. Every other type goes through L.
if (pair.Value is double d) {
if (property is AJM rit) {
rit.set_H(d);
} else {
property.L(d);
}
} else {
property.L(pair.Value);
}

// Group membership gets an extra H call with TC.K and the property's current T value, after the
// value itself has been copied.
if (pair.Key == DaliDevicePropertyIds.PropIdMemberOfGroups) {
property.H(BC.TC.K, property.get_T());
}
}

/// <summary>
///     Copies the properties from a given list of key-value pairs to this device configuration.
/// </summary>
/// <param name="type">The dimming curve type passed on for each pair.</param>
/// <param name="s">The list of key-value pairs to copy to the Dali device.</param>
internal void N(DaliBallastDimmingCurveType type, List<DaliKeyValuePair> s) {
// A null list copies nothing. The dimming curve type is passed on to M unchanged for each pair.
if (s == null) {
return;
}

foreach (DaliKeyValuePair p in s) {
M(type, Properties, p);
}
}
}
}
