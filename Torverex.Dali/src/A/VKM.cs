using System;
using System.Collections.Generic;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A {
/// <summary>
/// Colour-specific configuration built on top of AKM. It holds the colour defaults plus sixteen
/// RGBW and sixteen colour temperature scene values, which are kept in jx and jy.
/// </summary>
internal sealed class VKM : AKM {
internal readonly GS jr;
internal readonly FUM js;
internal readonly GS jt;
internal readonly FUM ju;
internal readonly GS jv;
internal readonly GS jw;
internal readonly List<FUM> jx;
internal readonly List<FUM> jy;
internal VKM(QKM parent) : base(parent) {
jv = new GS(jp.Properties, DaliDevicePropertyIds.PropIdDt8InitColorType, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 255, 0, 255, BC.LC.J, 0, false, null);
jw = new GS(jp.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwInterpretationMode, BC.NC.J, TEM.HEM.E, TEM.HEM.E, 0, 0, 255, BC.LC.E, 0, false, null);
jr = new GS(jp.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorType, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 255, BC.LC.D, 0, false, null);
js = new FUM(jp.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorValue, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0xFFFFFFu, 0, uint.MaxValue, BC.LC.D, 0, false, null);
jt = new GS(jp.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorType, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 255, BC.LC.D, 0, false, null);
ju = new FUM(jp.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorValue, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0xFFFFFFu, 0, uint.MaxValue, BC.LC.D, 0, false, null);
jx = new List<FUM>();
jy = new List<FUM>();
// The scene lists start empty here, so the Count guards in the create methods let both calls fill
// them. The guards would skip a second call.
CreateTcSceneValues();
CreateRgbwSceneValues();
}

/// <inheritdoc />
public override void Dispose() {
// Both scene lists are disposed and cleared, so a second Dispose finds empty lists and disposes
// nothing again.
DisposeTcSceneValues();
DisposeRgbwSceneValues();
}

/// <summary>
///     Disposes and clears the list of RGBW scene color values.
/// </summary>
private void DisposeRgbwSceneValues() {
foreach (FUM i in jx) {
i.Dispose();
}

jx.Clear();
}

/// <summary>
///     Disposes and clears the list of color temperature scene values.
/// </summary>
private void DisposeTcSceneValues() {
foreach (FUM i in jy) {
i.Dispose();
}

jy.Clear();
}

/// <inheritdoc />
public override void E(DaliDevicePropertyEventArgs e) {
if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8InitColorType) {
HandleInitColorType((byte)e.Value);
}

return;

// Init colour type 1 resets only the colour temperature scenes and type 3 resets only the RGBW
// scenes. Any other value leaves both lists untouched.
void HandleInitColorType(byte colorType) {
switch (colorType) {
case 1:
J();
break;
case 3:
ResetRgbwScenes();
break;
}
}
}

/// <summary>
///     Re-applies the current value of every RGBW scene color value with the specified mode.
/// </summary>
/// <param name="mode">The mode to set for all properties in the collection.</param>
internal void M(BC.NC mode) {
foreach (FUM i in jx) {
// The stored value is written back unchanged, so only the mode changes.
uint value = i.get_H();
i.H(value, mode, true);
}
}

/// <summary>
///     Re-applies the current value of every color temperature scene value with the specified mode.
/// </summary>
/// <param name="mode">
///     The mode to set for each property. Must be a valid NC enum value indicating how to set the
///     property's value.
/// </param>
internal void K(BC.NC mode) {
foreach (FUM i in jy) {
uint value = i.get_H();
i.H(value, mode, true);
}
}

/// <summary>
///     Resets the pending color temperature scene values.
/// </summary>
internal void J() {
ResetPendingTcSceneValues();
}

/// <summary>
///     Resets the pending RGBW scene color values.
/// </summary>
private void ResetRgbwScenes() {
ResetPendingRgbwSceneValues();
}

/// <summary>
///     Sets every RGBW scene color value that is in mode P to its maximum value with mode M.
/// </summary>
private void ResetPendingRgbwSceneValues() {
foreach (FUM i in jx) {
// Only values still in mode P are touched. Values already moved to another mode keep their
// setting.
if (((BC)i).get_H() == BC.NC.P) {
i.H(uint.MaxValue, BC.NC.M, false);
}
}
}

/// <summary>
///     Sets every color temperature scene value that is in mode P to its maximum value with mode M.
/// </summary>
private void ResetPendingTcSceneValues() {
foreach (FUM i in jy) {
if (((BC)i).get_H() == BC.NC.P) {
// The colour temperature scenes reset to 0xFFFF and not uint.MaxValue, because that is their upper
// bound as set in CreateTcSceneValues.
i.H(0xFFFFu, BC.NC.M, false);
}
}
}

/// <summary>
///     Creates the RGBW scene color values list
/// </summary>
private void CreateRgbwSceneValues() {
if (jx.Count != 0) {
return;
}

// The property id is offset by the scene index, so scene 5 uses PropIdDt8ColorRgbwSceneX + 5. The
// same index is also stored under "Index" as a byte.
for (var i = 0; i < 16; i++) {
jx.Add(new FUM(jp.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX + i, BC.NC.P, TEM.HEM.E, TEM.HEM.E, uint.MaxValue, 0, uint.MaxValue, BC.LC.K, 0, false, new Dictionary<string, object> { { "Index", (byte)i } }));
}
}

/// <summary>
///     Creates the color temperature scene values list
/// </summary>
private void CreateTcSceneValues() {
if (jy.Count != 0) {
return;
}

for (var i = 0; i < 16; i++) {
// Unlike the RGBW scenes, the minimum here is 1, so 0xFFFF is both the default and the maximum.
jy.Add(new FUM(jp.Properties, DaliDevicePropertyIds.PropIdDt8ColorTcSceneX + i, BC.NC.P, TEM.HEM.E, TEM.HEM.AM, 0xFFFFu, 1, 0xFFFFu, BC.LC.K, 0, false, new Dictionary<string, object> { { "Index", (byte)i } }));
}
}
}
}
