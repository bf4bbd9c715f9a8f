/*
 * Drives DALI ballasts on an external DALI line from workflow inputs: one ballast, a group, or
 * every ballast by broadcast. Each trigger of RunInternal is matched against one input descriptor.
 * Command inputs send an instant command at once. Address, address type, dimming curve and color
 * mode inputs only update fields that later commands read. Property edits reach the same fields
 * through OnPropertyChanged. Every outgoing command passes through ExecuteDeviceInstantCommand,
 * which checks the current address and sends on the line resolved from the target id at
 * construction or on a target change.
 */
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    /// <summary>
    /// Runtime counterpart of the ballast workflow block. It holds addressing and color state
    /// between triggers, so the effect of a command input depends on which configuration inputs
    /// arrived before it.
    /// </summary>
    internal class DaliLineBallastRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Scales a hue in degrees onto a byte; for example 180 degrees gives about 127.5, which
        /// the byte cast in SendCurrentColor truncates to 127.
        /// </summary>
        private static readonly double _toHueByteFactor = 255.0 / 360.0;

        /// <summary>
        /// Source of the DALI line, consulted again whenever the target id changes.
        /// </summary>
        private readonly ExternalDaliManager _externalDaliManager;

        /// <summary>
        /// Every command is built for standard DALI ballasts; nothing in this block changes it.
        /// </summary>
        private readonly DaliProtocolType _protocolType = DaliProtocolType.DaliStandard;

        /// <summary>
        /// Line that receives the commands; while it is null, ExecuteDeviceInstantCommand drops
        /// every command without error.
        /// </summary>
        private ExternalDaliLine _externalDaliLine;

        /// <summary>
        /// Together with _address, decides which ballasts a command reaches and whether it is sent
        /// at all (see IsCurrentAddressValid).
        /// </summary>
        private DaliAddressType _addressType;
        private long _address;
        /// <summary>
        /// Read only when an arc value is converted to the byte sent to the ballast, so changing it
        /// does not resend the current level.
        /// </summary>
        private DaliBallastDimmingCurveType _dimmingCurve;

        #region RGB
        /// <summary>
        /// Set only by the arc value input, yet SendCurrentColor also uses it as lightness; it
        /// starts at 0, so a color sent before any arc value carries zero lightness.
        /// </summary>
        private double _luminance;
        /// <summary>
        /// Hue in degrees and saturation in percent, kept so that a change to one resends the color
        /// with the other's last value.
        /// </summary>
        private double _hue;
        private double _saturation;
        /// <summary>
        /// Only ColorRgbw changes the color command, by sending extra data 1; any other mode sends
        /// extra data 0.
        /// </summary>
        private DaliBallastColorControlMode _colorControlMode;
        #endregion

        /// <summary>
        /// Starts with Broadcast addressing at address 0, a logarithmic curve and RGB color mode,
        /// so commands can go out before any address input arrives. The line is resolved last
        /// because the lookup needs _externalDaliManager to be set first.
        /// </summary>
        public DaliLineBallastRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId,
            object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance, Guid targetId, ExternalDaliManager externalDaliManager)
            : base(owner, notifyInitialized, DaliLineBallastBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId.ToString())
        {
            _externalDaliManager = externalDaliManager;
            _addressType = DaliAddressType.Broadcast;
            _address = 0;
            _dimmingCurve = DaliBallastDimmingCurveType.Logarithmic;
            _colorControlMode = DaliBallastColorControlMode.ColorRgb;

            SetLineEngineByTargetId(targetId.ToString());
        }

        /// <summary>
        /// Maps the design-time address kind onto the protocol's address type; any value outside
        /// the three named cases falls back to Broadcast, so a bad setting widens the command's
        /// reach rather than blocking it.
        /// </summary>
        public static DaliAddressType ConvertToDaliAddressType(DaliBallastAddressType ballastAddressType)
        {
            switch (ballastAddressType)
            {
                case DaliBallastAddressType.Single:
                    return DaliAddressType.Single;
                case DaliBallastAddressType.Group:
                    return DaliAddressType.Group;
                case DaliBallastAddressType.Broadcast:
                    return DaliAddressType.Broadcast;
                default:
                    return DaliAddressType.Broadcast;
            }
        }

        /// <summary>
        /// Handles one trigger. initiatorDescriptor is compared by reference with each input
        /// descriptor, and only the first match is handled; an unmatched descriptor does nothing
        /// and returns true. For data ports, GetValue fills waitingForBlocks with the blocks whose
        /// values are not ready yet. When that list is non-null nothing is applied or sent, and rv,
        /// the result of GetValue, is returned to the engine.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            bool rv = true;
            waitingForBlocks = null;
            if (initiatorDescriptor == DaliLineBallastBlock.OffIn)
            {
                // Command: Off
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdOff);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.UpIn)
            {
                // Command: Up
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdUp);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.DownIn)
            {
                // Command: Down
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdDown);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.StepUpIn)
            {
                // Command: StepUp
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdStepUp);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.StepDownIn)
            {
                // Command: StepDown
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdStepDown);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.StepDownAndOffIn)
            {
                // Command: StepDownAndOff
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.OnAndStepUpIn)
            {
                // Command: OnAndStepUp
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.RecallLastActiveLevelIn)
            {
                // Command: RecallLastActiveLevel
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdGoToLastActiveLevel);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.RecallMinLevelIn)
            {
                // Command: RecallMinLevel
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.RecallMaxLevelIn)
            {
                // Command: RecallMaxLevel
                ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel);
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.BallastColorControlModeIn.PortDescriptor)
            {
                // Accepts only 0 or 1 as a color mode; any other value, or a failed read, keeps
                // the current mode.
                var daliLineBallastColorControlModePort = (RuntimeDataPort<long>)GetPort(DaliLineBallastBlock.BallastColorControlModeIn.PortDescriptor);
                long value;
                rv = daliLineBallastColorControlModePort.GetValue(daliLineBallastColorControlModePort, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv && (value >= 0 && value <= 1))
                    {
                        _colorControlMode = (DaliBallastColorControlMode)value;
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.BallastColorControlModeIn.PropertyDescriptor)
            {
                // Property triggers read the configured value directly; a missing property leaves
                // the field unchanged.
                var daliLineBallastColorControlModeProp = (RuntimeBlockProperty<DaliBallastColorControlMode>)GetProperty(DaliLineBallastBlock.BallastColorControlModeIn.PropertyDescriptor);
                if (daliLineBallastColorControlModeProp != null)
                {
                    _colorControlMode = daliLineBallastColorControlModeProp.Value;
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.AddressTypeIn.PortDescriptor)
            {
                var daliLineBallastAddressTypeInPort = (RuntimeDataPort<long>)GetPort(DaliLineBallastBlock.AddressTypeIn.PortDescriptor);
                long value;
                rv = daliLineBallastAddressTypeInPort.GetValue(daliLineBallastAddressTypeInPort, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    // The port value is shifted by one before the range check, so input 0 becomes
                    // DaliAddressType.Single and the highest accepted input maps to Broadcast;
                    // out-of-range values keep the previous address type.
                    value++;
                    if (rv && (value >= (long)DaliAddressType.Single && value <= (long)DaliAddressType.Broadcast))
                    {
                        _addressType = (DaliAddressType)value;
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.AddressTypeIn.PropertyDescriptor)
            {
                // The property path maps through ConvertToDaliAddressType and does not apply the
                // +1 shift used by the port path.
                var daliLineBallastAddressTypeInProp = (RuntimeBlockProperty<DaliBallastAddressType>)GetProperty(DaliLineBallastBlock.AddressTypeIn.PropertyDescriptor);
                if (daliLineBallastAddressTypeInProp != null)
                {
                    _addressType = ConvertToDaliAddressType(daliLineBallastAddressTypeInProp.Value);
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.AddressIn.PortDescriptor)
            {
                // Any number is stored here; the range check happens only when a command is sent,
                // so an out-of-range Single or Group address silently suppresses later commands.
                var daliLineBallastAddressInPort = (RuntimeDataPort<long>)GetPort(DaliLineBallastBlock.AddressIn.PortDescriptor);
                long value;
                rv = daliLineBallastAddressInPort.GetValue(daliLineBallastAddressInPort, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv)
                    {
                        _address = value;
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.AddressIn.PropertyDescriptor)
            {
                var daliLineBallastAddressInProperty = (RuntimeBlockProperty<long>)GetProperty(DaliLineBallastBlock.AddressIn.PropertyDescriptor);
                if (daliLineBallastAddressInProperty != null)
                {
                    long value = daliLineBallastAddressInProperty.Value;
                    _address = value;
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.BallastDimmingCurveIn.PortDescriptor)
            {
                var daliLineBallastDimmingCurveInPort = (RuntimeDataPort<long>)GetPort(DaliLineBallastBlock.BallastDimmingCurveIn.PortDescriptor);
                long value;
                rv = daliLineBallastDimmingCurveInPort.GetValue(daliLineBallastDimmingCurveInPort, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv)
                    {
                        // Only the value 1 selects the linear curve; any other number, including
                        // out-of-range ones, falls back to logarithmic.
                        _dimmingCurve = value == 1 ? DaliBallastDimmingCurveType.Linear : DaliBallastDimmingCurveType.Logarithmic;
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.BallastDimmingCurveIn.PropertyDescriptor)
            {
                // The property is read as a long and mapped the same way as the port value: only 1
                // selects Linear.
                var daliLineBallastDimmingCurveInProperty = (RuntimeBlockProperty<long>)GetProperty(DaliLineBallastBlock.BallastDimmingCurveIn.PropertyDescriptor);
                if (daliLineBallastDimmingCurveInProperty != null)
                {
                    long value = daliLineBallastDimmingCurveInProperty.Value;
                    _dimmingCurve = value == 1 ? DaliBallastDimmingCurveType.Linear : DaliBallastDimmingCurveType.Logarithmic;
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.ArcValueIn)
            {
                // The arc value is sent at once and also kept as luminance for later color
                // commands.
                var daliLineBallastArcValueInPort = GetPort<double, double>(DaliLineBallastBlock.ArcValueIn);
                double arcValue;
                rv = daliLineBallastArcValueInPort.GetValue(daliLineBallastArcValueInPort, out arcValue, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv)
                    {
                        _luminance = arcValue;
                        // Converted with the curve in force at this moment.
                        byte valueToSend = DaliGeneric.ConvertArcPercentToByte(_dimmingCurve, _luminance, false);
                        ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue, valueToSend);
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.HueValueIn)
            {
                // Hue and saturation inputs update only their own field and then resend the whole
                // color through SendCurrentColor; no range check is made here.
                var daliLineBallastHueValueInPort = GetPort<double, double>(DaliLineBallastBlock.HueValueIn);
                double arcValue;
                rv = daliLineBallastHueValueInPort.GetValue(daliLineBallastHueValueInPort, out arcValue, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv)
                    {
                        _hue = arcValue;
                        SendCurrentColor();
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.SaturationValueIn)
            {
                var daliLineBallastSaturationValueInPort = GetPort<double, double>(DaliLineBallastBlock.SaturationValueIn);
                double arcValue;
                rv = daliLineBallastSaturationValueInPort.GetValue(daliLineBallastSaturationValueInPort, out arcValue, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv)
                    {
                        _saturation = arcValue;
                        SendCurrentColor();
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.ColorTemperatureIn)
            {
                var daliLineBallastColorTemperatureInPort = GetPort<long, long>(DaliLineBallastBlock.ColorTemperatureIn);
                long value;
                rv = daliLineBallastColorTemperatureInPort.GetValue(daliLineBallastColorTemperatureInPort, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {     
                    if (rv)
                    {
                        // Clamped to 2000–20000 K before the mirek conversion; for example 1500
                        // becomes 2000 and 25000 becomes 20000.
                        long colorTemperature = ((value < 2000) ? 2000 : ((value > 20000) ? 20000 : value));
                        uint mirek = DaliGeneric.KelvinToMirek((uint)colorTemperature);
                        ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature, mirek); 
                    }
                }

            }
            else if (initiatorDescriptor == DaliLineBallastBlock.SceneNumberIn)
            {
                var daliLineBallastSceneNumberInPort = GetPort<long, long>(DaliLineBallastBlock.SceneNumberIn);
                long value;
                rv = daliLineBallastSceneNumberInPort.GetValue(daliLineBallastSceneNumberInPort, out value, out waitingForBlocks);
                if(waitingForBlocks == null)
                {
                    // DALI scenes are numbered 0 to 15; any other number is ignored rather than
                    // clamped.
                    if(rv && (value >= 0 && value < 16))
                    {
                        ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdGoToScene, (uint)value);
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.FadeTimeValueIn)
            {
                var daliLineBallastFadeTimeValueInPort = GetPort<long, long>(DaliLineBallastBlock.FadeTimeValueIn);
                long value;
                rv = daliLineBallastFadeTimeValueInPort.GetValue(daliLineBallastFadeTimeValueInPort, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv)
                    {
                        // Clamped rather than rejected: -3 becomes 0 and 20 becomes 15.
                        value = ((value < 0) ? 0 : ((value > 15) ? 15 : value));
                        ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdSetFadeTime, (byte)value);
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineBallastBlock.FadeRateValueIn)
            {
                var daliLineBallastFadeRateValueInPort = GetPort<long, long>(DaliLineBallastBlock.FadeRateValueIn);
                long value;
                rv = daliLineBallastFadeRateValueInPort.GetValue(daliLineBallastFadeRateValueInPort, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (rv)
                    {
                        // The fade rate range starts at 1, so 0 or any negative value becomes 1,
                        // and values above 15 become 15.
                        value = ((value < 1) ? 1 : ((value > 15) ? 15 : value));
                        ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdSetFadeRate, (byte)value);
                    }
                }
            }
            return rv;
        }

        #region Overrides of RuntimeObject
        /// <summary>
        /// Keeps the fields in step with design-time edits without waiting for a trigger. Matching
        /// is by descriptor identifier, unknown properties are ignored, and nothing is sent to the
        /// line here.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            if (property.Descriptor.Identifier == DaliLineBallastBlock.AddressTypeIn.PropertyDescriptor.Identifier)
            {
                _addressType = ConvertToDaliAddressType(((RuntimeBlockProperty<DaliBallastAddressType>)property).Value);
            }
            else if (property.Descriptor.Identifier == DaliLineBallastBlock.AddressIn.PropertyDescriptor.Identifier)
            {
                _address = ((RuntimeBlockProperty<long>)property).Value;
            }
            else if (property.Descriptor.Identifier == DaliLineBallastBlock.BallastDimmingCurveIn.PropertyDescriptor.Identifier)
            {
                _dimmingCurve = ((RuntimeBlockProperty<DaliBallastDimmingCurveType>)property).Value;
            }
            else if (property.Descriptor.Identifier == DaliLineBallastBlock.BallastColorControlModeIn.PropertyDescriptor.Identifier)
            {
                _colorControlMode = ((RuntimeBlockProperty<DaliBallastColorControlMode>)property).Value;
            }
        }

        /// <summary>
        /// Base handling runs first; then the DALI line is looked up again so that later commands
        /// go to the new target.
        /// </summary>
        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);
            SetLineEngineByTargetId(newTargetId);
        }
        #endregion Overrides of RuntimeObject

        #region DaliLine engine method wrappers
        /// <summary>
        /// Packs hue, saturation and luminance into one color code with alpha 0. Saturation and
        /// luminance are percentages scaled by 2.55, and each product is truncated by the byte
        /// cast; for example hue 180 and saturation 50 both come out as 127.
        /// </summary>
        private void SendCurrentColor()
        {
            uint colorCode = DaliGeneric.AhslToUInt(0, (byte)(_hue * _toHueByteFactor), (byte)(_saturation * 2.55), (byte)(_luminance * 2.55));
            int extraData = 0;
            if (_colorControlMode == DaliBallastColorControlMode.ColorRgbw)
            {
                extraData = 1;
            }
            // The RGBW flag reaches the line only as extraData.
            ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl, colorCode, extraData);
        }

        /// <summary>
        /// Common exit for all commands. It builds a standard-DALI instant command from the current
        /// address fields, but sends it only if IsCurrentAddressValid passes and a line has been
        /// resolved. The address is cast to a byte, which keeps every value in the Single and Group
        /// ranges that IsCurrentAddressValid accepts.
        /// </summary>
        private void ExecuteDeviceInstantCommand(DaliInstantDeviceCommand.InstantCommandType commandType, uint value = 0, int extraData = 0)
        {
            if (IsCurrentAddressValid() == true)
            {
                _externalDaliLine?.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(_protocolType, _addressType, (byte)_address, commandType, value, extraData));
            }
        }

        /// <summary>
        /// A null or empty target id is looked up as Guid.Empty. A non-empty string that is not a
        /// GUID makes the Guid constructor throw, and when called from the constructor the
        /// exception leaves the constructor.
        /// </summary>
        private void SetLineEngineByTargetId(string targetId)
        {
            Guid guidId = string.IsNullOrEmpty(targetId) ? Guid.Empty : new Guid(targetId);
            _externalDaliLine = _externalDaliManager.GetDaliLine(guidId);
        }

        /// <summary>
        /// Single addresses must be 0–63 and group addresses 0–15. Broadcast ignores _address
        /// entirely, while Unaddressed or any unlisted type blocks sending.
        /// </summary>
        private bool IsCurrentAddressValid()
        {
            switch (_addressType)
            {
                case DaliAddressType.Unaddressed:
                    return false;
                case DaliAddressType.Single:
                    return (_address >= 0 && _address < 64);
                case DaliAddressType.Group:
                    return (_address >= 0 && _address < 16);
                case DaliAddressType.Broadcast:
                    return true;
                default:
                    return false;
            }
        }
        #endregion DaliLine engine method wrappers
    }
}
