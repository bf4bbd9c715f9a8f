/*
 * Models the DT6 extension of a DALI device. An abstract handler tied to one device is specialised
 * by a handler that keeps four byte properties in the device's property store: dimming curve
 * support, active dimming curve, possible operating modes and operating mode. HandleCommand
 * dispatches each incoming command. One command sets the curve from a value read off the device,
 * three queries reply with a stored property, one replies with a fixed 2, and the rest pass
 * through unchanged. OnPropertyChanged keeps the device's current curve and the related properties
 * in step when stored values change.
 */
using System;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A
{
    /// <summary>
    /// Base for per-device-type handlers, each bound to the device passed at construction.
    /// Subclasses react to commands, property changes and reset, and decide through the return
    /// value of HandleCommand whether processing continues.
    /// </summary>
    internal abstract class DaliDeviceTypeHandler : IDisposable
    {
        public readonly RBA Device;
        public abstract void Dispose();
        public abstract bool HandleCommand(EZ command, ECA response);
        public abstract void OnPropertyChanged(DaliDevicePropertyEventArgs args);
        public abstract void Reset();
        protected DaliDeviceTypeHandler(RBA device)
        {
            Device = device;
        }
    }

    internal sealed class DaliChannelDt6 : DaliDeviceTypeHandler
    {
        internal readonly KZ supportDimmingCurves;
        internal readonly KZ dimmingCurve;
        internal readonly KZ possibleOperatingModes;
        internal readonly KZ operatingMode;
        /// <summary>
        /// Each of the four properties is created against Device.Properties under its own DT6
        /// property id.
        /// </summary>
        internal DaliChannelDt6(RBA device)
            : base(device)
        {
            supportDimmingCurves = new KZ(Device.Properties, DaliDevicePropertyIds.PropIdDt6SupportDimmingCurves, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 1, HZ.SW.H, 0U, true, null);
            dimmingCurve = new KZ(Device.Properties, DaliDevicePropertyIds.PropIdDt6DimmingCurve, HZ.NW.H, VN.JN.IA, VN.JN.XA, 0, 0, 1, HZ.SW.F, 0U, true, null);
            possibleOperatingModes = new KZ(Device.Properties, DaliDevicePropertyIds.PropIdDt6PossibleOperatingModes, HZ.NW.I, VN.JN.H, VN.JN.KA, 0, 0, 255, HZ.SW.K, 0U, true, null);
            operatingMode = new KZ(Device.Properties, DaliDevicePropertyIds.PropIdDt6OperatingMode, HZ.NW.I, VN.JN.H, VN.JN.FA, 0, 0, 255, HZ.SW.K, 0U, true, null);
        }

        public override void Dispose()
        {
        }

        public override bool HandleCommand(EZ command, ECA response)
        {
            // Stays true unless a case clears it, directly or through NBA.N, and is returned to
            // the caller.
            bool continueProcessing = true;
            // Any command value not listed below throws ArgumentOutOfRangeException, so every
            // command routed here must have a case.
            switch ((PZ.MZ)command.Command)
            {
                case PZ.MZ.K:
                    // The curve byte comes from the device cast to NBA. SetDimmingCurve ignores
                    // values above 1 or equal to the current curve.
                    SetDimmingCurve(((NBA)Device).get_KA());
                    break;
                case PZ.MZ.T:
                    // A reply frame is built only when NBA.N, given the existing response frame
                    // and continueProcessing by reference, returns false.
                    if (!NBA.N(response.SendResponseFrame, ref continueProcessing))
                        response.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetDimmingCurve(), byte.MaxValue, SignalDirection.None);
                    break;
                case PZ.MZ.Q:
                    if (!NBA.N(response.SendResponseFrame, ref continueProcessing))
                        response.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetPossibleOperatingModes(), byte.MaxValue, SignalDirection.None);
                    break;
                case PZ.MZ.EA:
                    if (!NBA.N(response.SendResponseFrame, ref continueProcessing))
                        response.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetOperatingMode(), byte.MaxValue, SignalDirection.None);
                    break;
                case PZ.MZ.IA:
                    // Unlike the queries above, this one always writes its reply of 2, replacing
                    // any frame already set, and stops further processing.
                    response.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(2, byte.MaxValue, SignalDirection.None);
                    continueProcessing = false;
                    break;
                // These commands are accepted without action and leave continueProcessing true.
                case PZ.MZ.H:
                case PZ.MZ.E:
                case PZ.MZ.I:
                case PZ.MZ.F:
                case PZ.MZ.U:
                case PZ.MZ.M:
                case PZ.MZ.D:
                case PZ.MZ.W:
                case PZ.MZ.L:
                case PZ.MZ.P:
                case PZ.MZ.J:
                case PZ.MZ.O:
                case PZ.MZ.V:
                case PZ.MZ.S:
                case PZ.MZ.N:
                case PZ.MZ.HA:
                case PZ.MZ.AA:
                case PZ.MZ.BA:
                case PZ.MZ.CA:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return continueProcessing;
        }

        public override void Reset()
        {
        }

        public override void OnPropertyChanged(DaliDevicePropertyEventArgs args)
        {
            if (args.PropertyId == DaliDevicePropertyIds.PropIdDt6DimmingCurve)
            {
                if (args.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    // The device's current curve is updated before either branch below is chosen.
                    Device.CurrentDimmingCurve = (DaliBallastDimmingCurveType)args.Value;
                    // When the stored curve property is in state HZ.NW.E, the value is written
                    // with S, O is called with HZ.VW.K and the stored value, and the simulator
                    // rule below is skipped.
                    if (((HZ)dimmingCurve).get_O() == HZ.NW.E)
                    {
                        dimmingCurve.S(args.Value);
                        dimmingCurve.O(HZ.VW.K, (object)dimmingCurve.get_O());
                        return;
                    }
                    // On a simulator, any curve other than logarithmic forces the operating mode
                    // to 16.
                    if (Device.IsSimulatorDevice && Device.CurrentDimmingCurve != DaliBallastDimmingCurveType.Logarithmic)
                    {
                        // Mode 16 is 0x10, so bit 4 is set and IsNonLogarithmicDimmingCurveActive
                        // reports true for it.
                        operatingMode.O(16, HZ.NW.K, false);
                        return;
                    }
                }
            }
            else if (args.PropertyId == DaliDevicePropertyIds.PropIdDt6OperatingMode && args.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte && ((HZ)operatingMode).get_O() == HZ.NW.K)
                supportDimmingCurves.O(1, HZ.NW.K, false);
        }

        public bool IsNonLogarithmicDimmingCurveActive()
        {
            // The mode byte is read only when the property is in state HZ.NW.K; in any other state
            // the result is false.
            if (((HZ)operatingMode).get_O() == HZ.NW.K)
                return IsNonLogarithmicDimmingCurveActive(operatingMode.get_O());
            return false;
        }

        public static bool IsNonLogarithmicDimmingCurveActive(byte mode)
        {
            // Tests bit 4 of the mode. For example, 16 (0x10) and 48 (0x30) give true, while 15
            // (0x0F) gives false.
            if ((mode >> 4 & 1) == 1)
                return true;
            return false;
        }

        protected void SetDimmingCurve(byte curve)
        {
            // Only curves 0 and 1 are accepted, and re-sending the current curve changes nothing.
            if (dimmingCurve.get_O() == curve || curve > 1)
                return;
            DaliBallastDimmingCurveType newCurve = (DaliBallastDimmingCurveType)curve;
            DaliBallastDimmingCurveType oldCurve = (DaliBallastDimmingCurveType)dimmingCurve.get_O();
            // The new curve is stored before the level is rescaled, so the old curve must be
            // captured first.
            dimmingCurve.O(curve, HZ.NW.K, false);
            if (!Device.IsSimulatorDevice)
                return;
            // On a simulator, the level in Device.F is converted to a percentage under the old
            // curve. That percentage is then converted back to an arc byte under the new curve, so
            // the percentage is kept across the curve change.
            double percent = DaliGeneric.ConvertArcByteToPercent(oldCurve, Device.F.get_O(), false);
            Device.F.O(DaliGeneric.ConvertArcPercentToByte(newCurve, percent, false), HZ.NW.K, false);
        }

        protected byte GetPossibleOperatingModes()
        {
            return possibleOperatingModes.get_O();
        }

        protected byte GetOperatingMode()
        {
            return operatingMode.get_O();
        }

        private byte GetDimmingCurve()
        {
            return dimmingCurve.get_O();
        }
    }
}
