/*
 * Builds the configuration for a D4i device. The constructor passes the D4i protocol type to the
 * CKM base, then creates one property object for each button, presence-sensor and light-sensor
 * setting. Each object receives the inherited Properties collection and a DaliDevicePropertyIds
 * key. The base N method later looks up properties in that collection by key when copying values.
 */
using System;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A {
internal sealed class RKM : CKM {
/// <summary>
/// Each field refers to a property object created in the constructor. The fields are internal and
/// not readonly, so other code in the assembly can replace them.
/// </summary>
internal GS E;
internal GS M;
internal GS K;
internal GS J;
internal GS U;
internal GS P;
internal GS D;
/// <summary>
/// The lux limits use PJM instead of GS, and their maximum argument is int.MaxValue rather than
/// 255.
/// </summary>
internal PJM kl;
internal PJM km;
internal GS F;
internal GJM kn;
internal GS O;
internal GS W;

/// <summary>
///     Initializes a new D4i device configuration with its button, presence and light sensor properties.
/// </summary>
/// <param name="shortAddress">The short address of the Dali device.</param>
/// <param name="deviceId">The unique ID of the device.</param>
/// <param name="type">The type of Dali device.</param>
public RKM(byte shortAddress, Guid deviceId, DaliDeviceType type) : base(DaliProtocolType.TORVEREX_DALI_PROTOCOL_TYPE_D4i, shortAddress, deviceId, type) {
// Button properties
E = new GS(Properties, DaliDevicePropertyIds.PropIdIsPlugAndPlay, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 1, 0, 255, BC.LC.M, 0, false, null);
M = new GS(Properties, DaliDevicePropertyIds.PropIdBtnShortPress, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 1, 0, 1, BC.LC.E, 0, false, null);
K = new GS(Properties, DaliDevicePropertyIds.PropIdBtnLongPress, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 1, 0, 1, BC.LC.E, 0, false, null);
J = new GS(Properties, DaliDevicePropertyIds.PropIdBtnDoublePress, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 1, 0, 1, BC.LC.E, 0, false, null);
// Differs from the three press properties above only in its first numeric argument, 0 instead of
// 1.
U = new GS(Properties, DaliDevicePropertyIds.PropIdBtnSwitch, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 1, BC.LC.E, 0, false, null);

// PIR Properties
P = new GS(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 255, BC.LC.E, 0, false, null);
D = new GS(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 255, BC.LC.E, 0, false, null);

// LS Lux Properties
kl = new PJM(Properties, DaliDevicePropertyIds.PropIdLsLuxMin, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, int.MaxValue, BC.LC.E, 0, false, null);
// Unlike the lux minimum, this passes 800 and 1 as its first two numeric arguments.
km = new PJM(Properties, DaliDevicePropertyIds.PropIdLsLuxMax, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 800, 1, int.MaxValue, BC.LC.E, 0, false, null);

F = new GS(Properties, DaliDevicePropertyIds.PropIdLsDelta, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 3, 24, BC.LC.E, 0, false, null);
// This is the only property here built from double arguments, and it takes an extra trailing 1e-05
// value.
kn = new GJM(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0d, 0d, 15.75, BC.LC.E, 0, false, null, 1e-05);
O = new GS(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 155, BC.LC.E, 0, false, null);
W = new GS(Properties, DaliDevicePropertyIds.PropIdLsHighResolution, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 1, BC.LC.E, 0, false, null);
}
}
}
