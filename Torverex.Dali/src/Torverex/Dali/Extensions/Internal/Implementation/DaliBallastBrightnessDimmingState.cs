/*
 * Models device-type-6 dimming curve and operating-mode support as an extension attached to a DALI
 * ballast. The abstract base keeps the owning ballast and declares the hooks a ballast calls:
 * building a reply to an addressed command, reacting to property responses, and setting
 * properties. The DT6 model registers four properties in the parent's property collection when it
 * is constructed, answers DT6 queries from their stored values, and on responses copies the curve
 * into the parent and adjusts related properties. On simulator ballasts, selecting a new curve
 * rescales the actual level so its percentage is kept under the new curve.
 */
using System;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Extensions.Internal.Implementation
{
    /// <summary>
    /// Base for per-device-type ballast extensions; Parent is fixed at construction and is how
    /// subclasses reach the ballast's properties and state.
    /// </summary>
    internal abstract class AbstractDaliBallastExtensionModel : IDisposable
    {
        public readonly DaliBallast Parent;
        public abstract void Dispose();
        public abstract bool HandleSetRenderResponse(DaliAddressCommand command, DaliCommand responseFrame);
        public abstract void HandleReceiveResponse(DaliDevicePropertyEventArgs e);
        public abstract void SetProperties();
        protected AbstractDaliBallastExtensionModel(DaliBallast parent)
        {
            Parent = parent;
        }
    }

    internal sealed class DaliBallastDt6DimmingCurveExtensionModel : AbstractDaliBallastExtensionModel
    {
        /// <summary>
        /// Nothing to release in this model.
        /// </summary>
        public override void Dispose()
        {

        }

        internal readonly DaliBallastDaliProperty PropDimmingCurves;
        internal readonly DaliBallastDaliProperty PropDimmingCurve;
        internal readonly DaliBallastDaliProperty PropPossibleOperatingModes;
        internal readonly DaliBallastDaliProperty PropOperatingMode;
        internal DaliBallastDt6DimmingCurveExtensionModel(DaliBallast parent) : base(parent)
        {
            // With no set or get opcode, this property is never read or written by a DALI command
            // in this class; HandleReceiveResponse writes it when an operating-mode response
            // arrives.
            PropDimmingCurves = new DaliBallastDaliProperty(parent.Properties,
                DaliDevicePropertyIds.PropIdDt6SupportDimmingCurves,
                DevicePropertyAccess.ReadWrite, OperationCodes.None, OperationCodes.None, 0, 0, 1, DaliDataType.Unsigned, 0, true, 0xFF);
            // The only property here with both set and get opcodes, so the curve can be written
            // and read back over the bus.
            PropDimmingCurve = new DaliBallastDaliProperty(parent.Properties,
                DaliDevicePropertyIds.PropIdDt6DimmingCurve,
                DevicePropertyAccess.ReadWrite,
                OperationCodes.Std1Dt6SetDimmingCurve,
                OperationCodes.Std1Dt6GetDimmingCurve, 0, 0, 1, DaliDataType.Enumeration
                );
            // Read-only properties filled by their DT6 query opcodes; the handler below answers
            // the matching queries from these cached values.
            PropPossibleOperatingModes = new DaliBallastDaliProperty(parent.Properties,
                DaliDevicePropertyIds.PropIdDt6PossibleOperatingModes,
                DevicePropertyAccess.ReadOnly, OperationCodes.None,
                OperationCodes.Std1Dt6GetPossibleOperatingModes, 0, 0, 0xFF, DaliDataType.InstanceNumber);
            PropOperatingMode = new DaliBallastDaliProperty(parent.Properties,
                DaliDevicePropertyIds.PropIdDt6OperatingMode,
                DevicePropertyAccess.ReadOnly,
                OperationCodes.None,
                OperationCodes.Std1Dt6GetOperatingMode, 0, 0, 0xFF, DaliDataType.InstanceNumber);
        }

        /// <summary>
        /// Returns the sendResponseFrame flag: it starts true, EnsureResponseToSend may change it
        /// through ref for the query cases, and a reply frame is built only when that call returns
        /// false.
        /// </summary>
        public override bool HandleSetRenderResponse(DaliAddressCommand command, DaliCommand responseFrame)
        {
            var sendResponseFrame = true;
            // The command byte is cast to the DT6 enum, so any value outside the listed cases
            // reaches the default and throws.
            switch ((DaliDt6Command)(byte)command.Command)
            {
                case DaliDt6Command.SelectDimmingCurve:
                    // Parent must also be a BaseDaliCommunicationChannel, because the curve number
                    // comes from its DTR; otherwise the cast throws.
                    SelectDimmingCurve(((BaseDaliCommunicationChannel)Parent).Dtr);
                    break;
                case DaliDt6Command.QueryDimmingCurve:
                    if (!BaseDaliCommunicationChannel.EnsureResponseToSend(responseFrame.SendResponseFrame, ref sendResponseFrame))
                    {
                        responseFrame.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetDimmingCurve());
                    }
                    break;
                case DaliDt6Command.QueryPossibleOperatingModes:
                    if (!BaseDaliCommunicationChannel.EnsureResponseToSend(responseFrame.SendResponseFrame, ref sendResponseFrame))
                    {
                        responseFrame.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetPossibleOperatingModes());
                    }
                    break;
                case DaliDt6Command.QueryOperatingMode:
                    if (!BaseDaliCommunicationChannel.EnsureResponseToSend(responseFrame.SendResponseFrame, ref sendResponseFrame))
                    {
                        responseFrame.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetOperatingMode());
                    }
                    break;
                case DaliDt6Command.QueryExtendedVersionNumber:
                    // Always reports extended version 2 and returns false whether or not a frame
                    // was already set.
                    responseFrame.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(2);
                    sendResponseFrame = false;
                    break;
                // These commands are accepted but produce no reply here, so the flag stays true.
                case DaliDt6Command.ReferenceSystemPower:
                case DaliDt6Command.EnableCurrentProtector:
                case DaliDt6Command.DisableCurrentProtector:
                case DaliDt6Command.StoreDtrAsFastFadeTime:
                case DaliDt6Command.QueryGearType:
                case DaliDt6Command.QueryFeatures:
                case DaliDt6Command.QueryFailureStatus:
                case DaliDt6Command.QueryShortCircuit:
                case DaliDt6Command.QueryOpenCircuit:
                case DaliDt6Command.QueryLoadDecrease:
                case DaliDt6Command.QueryLoadIncrease:
                case DaliDt6Command.QueryCurrentProtectorActive:
                case DaliDt6Command.QueryThermalShutdown:
                case DaliDt6Command.QueryThermalOverload:
                case DaliDt6Command.QueryReferenceRunning:
                case DaliDt6Command.QueryReferenceMeasurementFailed:
                case DaliDt6Command.QueryCurrentProtectorEnabled:
                case DaliDt6Command.QueryFastFadeTime:
                case DaliDt6Command.QueryMinFastFadeTime:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return sendResponseFrame;
        }

        public override void HandleReceiveResponse(DaliDevicePropertyEventArgs e)
        {
            if (e.PropertyId == DaliDevicePropertyIds.PropIdDt6DimmingCurve)
            {
                if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.ResponseValue)
                {
                    // The parent's current curve is updated from every dimming-curve response,
                    // whatever the property's change state.
                    Parent.CurrentDimmingCurve = (DaliBallastDimmingCurveType)e.Value;
                    // When the property's change state is Parent, the response is checked by
                    // CallEnsureValueIsSuccess and then written back as a device value.
                    if (PropDimmingCurve.ChangeState == DaliBallastDataType.Parent)
                    {
                        PropDimmingCurve.CallEnsureValueIsSuccess(e.Value);
                        PropDimmingCurve.DeviceValue(PropDimmingCurve.Value, DevicePropertyRequestSource.Device);
                    }
                    else if (Parent.IsSimulatorDevice && Parent.CurrentDimmingCurve != DaliBallastDimmingCurveType.StandardLogarithmic)
                    {
                        //simulator device should select the OperatingMode
                        //in simulator device after change DimCurve the OperatingMode should change internal for right calculation
                        PropOperatingMode.DeviceValue((byte)0x08, DevicePropertyRequestSource.Device);
                    }
                }
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdDt6OperatingMode)
            {
                // An operating-mode response while that property's change state is Device marks
                // the supported-curves property as 0x01.
                if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.ResponseValue && PropOperatingMode.ChangeState == DaliBallastDataType.Device)
                {
                    PropDimmingCurves.DeviceValue((byte)0x01, DevicePropertyRequestSource.Device);
                }

            }
        }

        /// <summary>
        /// This model has no properties to set.
        /// </summary>
        public override void SetProperties()
        {
        }

        /// <summary>
        /// Requires both a Device change state and bit 4 of the stored mode byte.
        /// </summary>
        public bool IsSimulatorMode()
        {
            return PropOperatingMode.ChangeState == DaliBallastDataType.Device && IsSimulatorMode(PropOperatingMode.Value);
        }

        public static bool IsSimulatorMode(byte value)
        {
            // Shifts bit 4 down and masks it; for 0x18, 0x18 >> 4 is 1, so the result is true,
            // while for 0x08 the shift gives 0 and the result is false.
            return ((value >> 4) & 0x01) == 1;
        }

        protected void SelectDimmingCurve(byte value)
        {
            // Only curve values 0 and 1 are accepted; repeating the current curve or giving
            // anything above 1 changes nothing.
            if (PropDimmingCurve.Value == value || value > 1)
            {
                return;
            }
            var newCurve = (DaliBallastDimmingCurveType)value;
            var oldCurve = (DaliBallastDimmingCurveType)PropDimmingCurve.Value;
            PropDimmingCurve.DeviceValue(value, DevicePropertyRequestSource.Device);
            if (Parent.IsSimulatorDevice)
            {
                // The old curve must be read before the write above changes it, because the level
                // is converted to a percentage under the old curve and back to an arc byte under
                // the new one, so the percentage stays the same.
                var levelPercent = DaliGeneric.ConvertArcByteToPercent(oldCurve, Parent.PropActualLevel.Value, false);
                Parent.PropActualLevel.DeviceValue(DaliGeneric.ConvertArcPercentToByte(newCurve, levelPercent, false), DevicePropertyRequestSource.Device);
            }
        }

        /// <summary>
        /// These getters return cached property values and send nothing on the bus.
        /// </summary>
        protected byte GetPossibleOperatingModes()
        {
            return PropPossibleOperatingModes.Value;
        }

        protected byte GetOperatingMode()
        {
            return PropOperatingMode.Value;
        }

        private byte GetDimmingCurve()
        {
            return PropDimmingCurve.Value;
        }
    }
}
