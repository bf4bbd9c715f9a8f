/*
 * Handles device-type-specific commands and property changes for a DALI device. The abstract base
 * keeps the device it serves, and the Dt6 handler stores dimming curve and operating mode values
 * as properties on that device. ProcessCommand dispatches on the command byte: it either selects a
 * dimming curve or answers queries with 8-bit reflection frames built from the stored values.
 * OnPropertyChanged keeps the device's current curve and the related properties in step, and on
 * simulated devices it links the curve to the operating mode.
 */
using System;

namespace A
{
	internal abstract class DeviceTypeHandler : IDisposable
	{
		public readonly GWP Device;

		public abstract void Dispose();

		public abstract bool ProcessCommand(BG command, PCP response);

		public abstract void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs args);

		public abstract void Reset();

		protected DeviceTypeHandler(GWP device)
		{
			Device = device;
		}
	}

	internal sealed class Dt6DeviceTypeHandler : DeviceTypeHandler
	{
		internal readonly CG SupportedDimmingCurves;

		internal readonly CG DimmingCurve;

		internal readonly CG PossibleOperatingModes;

		internal readonly CG OperatingMode;

		internal Dt6DeviceTypeHandler(GWP device)
			: base(device)
		{
			// Each property is created on the device's own property set under its Dt6 id. The
			// curve properties pass 1 where the operating-mode properties pass 255 in the same
			// argument position.
			SupportedDimmingCurves = new CG(Device.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt6SupportDimmingCurves, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0, 0, 1, DH.TH.P, 0u, true, null);
			DimmingCurve = new CG(Device.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt6DimmingCurve, DH.YH.P, TBP.EBP.CP, TBP.EBP.RP, 0, 0, 1, DH.TH.V, 0u, true, null);
			PossibleOperatingModes = new CG(Device.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt6PossibleOperatingModes, DH.YH.W, TBP.EBP.P, TBP.EBP.SP, 0, 0, 255, DH.TH.S, 0u, true, null);
			OperatingMode = new CG(Device.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdDt6OperatingMode, DH.YH.W, TBP.EBP.P, TBP.EBP.VP, 0, 0, 255, DH.TH.S, 0u, true, null);
		}

		public override void Dispose()
		{
		}

		public override bool ProcessCommand(BG command, PCP response)
		{
			bool handled = true;
			// The command byte is cast to GG.OG, so any byte without a case here reaches the
			// default branch and throws.
			switch ((GG.OG)(byte)command.Command)
			{
			case GG.OG.S:
				// The requested curve is read from the device, which must therefore be a DWP or
				// this cast throws.
				SelectDimmingCurve(((DWP)Device).SP);
				break;
			case GG.OG.U:
				// A reply is built only when DWP.I returns false for the frame already set. DWP.I
				// can also change handled through the ref argument, and that changed value is what
				// gets returned.
				if (!DWP.I(response.SendResponseFrame, ref handled))
				{
					response.SendResponseFrame = Torverex.Dali.Engine.DaliCommandFrame.CreateBusReflectionFrame8Bit(GetDimmingCurve(), 255, Torverex.Devices.Contracts.Internal.Dali.Engine.SignalDirection.ToEngine);
				}
				break;
			case GG.OG.O:
				if (!DWP.I(response.SendResponseFrame, ref handled))
				{
					response.SendResponseFrame = Torverex.Dali.Engine.DaliCommandFrame.CreateBusReflectionFrame8Bit(GetPossibleOperatingModes(), 255, Torverex.Devices.Contracts.Internal.Dali.Engine.SignalDirection.ToEngine);
				}
				break;
			case GG.OG.KP:
				if (!DWP.I(response.SendResponseFrame, ref handled))
				{
					response.SendResponseFrame = Torverex.Dali.Engine.DaliCommandFrame.CreateBusReflectionFrame8Bit(GetOperatingMode(), 255, Torverex.Devices.Contracts.Internal.Dali.Engine.SignalDirection.ToEngine);
				}
				break;
			case GG.OG.CP:
				// This case always answers 2 but reports the command as not handled, so the caller
				// gets false even though a reply frame is set.
				response.SendResponseFrame = Torverex.Dali.Engine.DaliCommandFrame.CreateBusReflectionFrame8Bit(2, 255, Torverex.Devices.Contracts.Internal.Dali.Engine.SignalDirection.ToEngine);
				handled = false;
				break;
			default:
				// The cases listed after default still match normally; they are accepted and leave
				// handled true without producing a reply.
				throw new ArgumentOutOfRangeException();
			case GG.OG.P:
			case GG.OG.K:
			case GG.OG.W:
			case GG.OG.V:
			case GG.OG.J:
			case GG.OG.F:
			case GG.OG.M:
			case GG.OG.Q:
			case GG.OG.H:
			case GG.OG.N:
			case GG.OG.E:
			case GG.OG.L:
			case GG.OG.T:
			case GG.OG.D:
			case GG.OG.I:
			case GG.OG.BP:
			case GG.OG.PP:
			case GG.OG.AP:
			case GG.OG.WP:
				break;
			}
			return handled;
		}

		public override void Reset()
		{
		}

		public override void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs args)
		{
			if (args.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt6DimmingCurve)
			{
				if (args.ValueType == Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs.PropertyValueType.ArcLevel)
				{
					// The device's current curve is updated before either branch, so the simulator
					// check below sees the new value.
					Device.CurrentDimmingCurve = (Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType)args.Value;
					if (((DH)DimmingCurve).L == DH.YH.K)
					{
						DimmingCurve.D(args.Value);
						DimmingCurve.L(DH.LH.S, (object)DimmingCurve.L);
					}
					else if (Device.IsSimulatorDevice && Device.CurrentDimmingCurve != (Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType)0)
					{
						// On a simulated device, any curve other than 0 sets operating mode 16.
						OperatingMode.L((byte)16, DH.YH.S, false);
					}
				}
			}
			else if (args.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt6OperatingMode && args.ValueType == Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs.PropertyValueType.ArcLevel && ((DH)OperatingMode).L == DH.YH.S)
			{
				// Once an operating mode value is accepted, the supported curves value is set to
				// 1.
				SupportedDimmingCurves.L(1, DH.YH.S, false);
			}
		}

		public bool IsNonLogarithmicDimmingCurveActive()
		{
			// Without an operating mode in state DH.YH.S, the stored byte is not used and false is
			// returned.
			if (((DH)OperatingMode).L == DH.YH.S)
			{
				return IsNonLogarithmicDimmingCurveActive(OperatingMode.L);
			}
			return false;
		}

		public static bool IsNonLogarithmicDimmingCurveActive(byte operatingMode)
		{
			// Bit 4 of the mode byte decides the result: for 16 (binary 10000), 16 >> 4 = 1, which
			// gives true; for 15, 15 >> 4 = 0, which gives false.
			return (operatingMode >> 4 & 1) == 1;
		}

		private void SelectDimmingCurve(byte curve)
		{
			// Only curves 0 and 1 are accepted. A request for 2, or for the curve already stored,
			// changes nothing.
			if (DimmingCurve.L == curve || curve > 1)
			{
				return;
			}
			Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType newCurve = (Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType)curve;
			// The old curve is captured before the property is overwritten, because the level
			// conversion below needs it.
			Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType oldCurve = (Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType)DimmingCurve.L;
			DimmingCurve.L(curve, DH.YH.S, false);
			if (Device.IsSimulatorDevice)
			{
				// The current arc byte is turned into a percentage under the old curve and back
				// into a byte under the new one, so the simulated output percentage stays the same
				// across the switch.
				double percent = Torverex.Dali.DaliGeneric.ConvertArcByteToPercent(oldCurve, Device.V.L, false);
				Device.V.L(Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(newCurve, percent, false), DH.YH.S, false);
			}
		}

		private byte GetPossibleOperatingModes()
		{
			return PossibleOperatingModes.L;
		}

		private byte GetOperatingMode()
		{
			return OperatingMode.L;
		}

		private byte GetDimmingCurve()
		{
			return DimmingCurve.L;
		}
	}
}
