/*
 * Models the DT8 colour-control side of a DALI ballast on top of a base ballast. It registers
 * colour properties in the base ballast's property set and applies incoming DT8 bus commands to
 * them. It turns Activate into fades on the ballast's channel fader. Bus commands arrive through
 * ExecuteInterpretation, which reads the DTR registers held by the base ballast, stages values in
 * the Temporary* properties and mirrors most of them into Report* properties. The temporary colour
 * type decides what scene storage and system-failure storage do with the staged values, while
 * Activate switches on BaseBallast.CurrentColorType, which OnPropertyChanged selects when the
 * init-colour-type property changes. Kelvin limits of the base ballast are copied into the
 * colour-temperature limits through KelvinToMirek, and two lists of sixteen scene properties hold
 * per-scene colour values.
 */
using System;
using System.Collections.Generic;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    internal class DaliRealBallastExtensionDt8 : DaliRealBallastExtension
    {
        /// <summary>
        /// Two 0/1 flags derived in OnPropertyChanged from the colour-type-features byte: one from
        /// bit 1, one from a non-zero channel count in bits 5..7.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt8SupportColorTemperature;
        internal readonly DaliByteProperty PropObjDt8SupportColorRgb;
        /// <summary>
        /// Changes to this property drive OnPropertyChanged: 0x01 selects colour temperature, 0x03
        /// selects RGBWAF and any other value selects plain intensity.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt8InitColorType;
        internal readonly DaliByteProperty PropObjDt8ColorTypeFeatures;
        internal readonly DaliByteProperty PropObjDt8ColorRgbwInterpretationMode;
        /// <summary>
        /// Temporary, report and current colour temperature; 65535 in the temporary value makes
        /// Activate skip the temperature fade.
        /// </summary>
        internal readonly DaliUIntProperty PropObjDt8TemporaryColorTemperatureTc;
        internal readonly DaliUIntProperty PropObjDt8ReportColorTemperatureTc;
        internal readonly DaliUIntProperty PropObjDt8ColorTemperatureTc;
        /// <summary>
        /// Configured (Coolest/Warmest) and physical colour-temperature limits; the physical
        /// setters below narrow the range of Coolest and can lower Warmest.
        /// </summary>
        internal readonly DaliUIntProperty PropObjDt8ColorTemperatureTcCoolest;
        internal readonly DaliUIntProperty PropObjDt8ColorTemperatureTcWarmest;
        internal readonly DaliUIntProperty PropObjDt8ColorTemperatureTcPhysicalCoolest;
        internal readonly DaliUIntProperty PropObjDt8ColorTemperatureTcPhysicalWarmest;
        /// <summary>
        /// Red, green, blue and white each have a temporary, a report and a current property; a
        /// temporary value of 0xFF in red, green or blue makes Activate skip the RGB fade.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt8TemporaryRedDimLevel;
        internal readonly DaliByteProperty PropObjDt8ReportRedDimLevel;
        internal readonly DaliByteProperty PropObjDt8RedDimLevel;
        internal readonly DaliByteProperty PropObjDt8TemporaryGreenDimLevel;
        internal readonly DaliByteProperty PropObjDt8ReportGreenDimLevel;
        internal readonly DaliByteProperty PropObjDt8GreenDimLevel;
        internal readonly DaliByteProperty PropObjDt8TemporaryBlueDimLevel;
        internal readonly DaliByteProperty PropObjDt8ReportBlueDimLevel;
        internal readonly DaliByteProperty PropObjDt8BlueDimLevel;
        internal readonly DaliByteProperty PropObjDt8TemporaryWhiteDimLevel;
        internal readonly DaliByteProperty PropObjDt8ReportWhiteDimLevel;
        internal readonly DaliByteProperty PropObjDt8WhiteDimLevel;
        internal readonly DaliByteProperty PropObjDt8RgbwafControl;
        internal readonly DaliByteProperty PropObjDt8AssignedColor;
        /// <summary>
        /// Staged colour type set by every SetTemporary* bus command and consumed by scene and
        /// system-failure storage; storing or removing a scene resets it to 0xFF.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt8TemporaryColorType;
        internal readonly DaliByteProperty PropObjDt8ReportColorType;
        internal readonly DaliByteProperty PropObjDt8Scene0To15ColorType;
        internal readonly DaliByteProperty PropObjDt8Scene0To15ColorValue;
        internal readonly DaliByteProperty PropObjDt8PowerOnColorType;
        internal readonly DaliUIntProperty PropObjDt8PowerOnColorValue;
        internal readonly DaliByteProperty PropObjDt8SystemFailureColorType;
        internal readonly DaliUIntProperty PropObjDt8SystemFailureColorValue;
        /// <summary>
        /// Bit field read and written by the Var* properties below: bit 0 auto activation, bit 6
        /// auto calibration, bit 7 auto-calibration recovery.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt8GearFeaturesStatus;
        internal readonly DaliByteProperty PropObjDt8ColorStatus;
        /// <summary>
        /// Sixteen per-scene properties each, indexed directly by scene number in BusCmdSetScene
        /// and BusCmdRemoveFromScene, so indices run 0..15.
        /// </summary>
        internal readonly List<DaliUIntProperty> PropObjColorRgbwScenes;
        internal readonly List<DaliUIntProperty> PropObjColorTcScenes;

        /// <summary>
        /// Every property is created against BaseBallast.Properties with an id, a start state, a
        /// setter and a getter command-sequence type, then three numbers and an update priority;
        /// the scene lists are filled last, once both lists exist.
        /// </summary>
        internal DaliRealBallastExtensionDt8(DaliRealBallast baseDevice) : base(baseDevice)
        {
            // Start state is Initial and both sequence types are None, so this flag only changes
            // through OnPropertyChanged when the features byte arrives.
            PropObjDt8SupportColorTemperature = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8SupportColorTemperature, DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 1, DaliBaseProperty.UpdatePriority.None, 0, true);

            PropObjDt8SupportColorRgb = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8SupportColorRgb, DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 1, DaliBaseProperty.UpdatePriority.None, 0, true);

            // Read only by BusCmdDt8Activate: a value of 1 turns on mixing the white level into
            // red, green and blue.
            PropObjDt8ColorRgbwInterpretationMode = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwInterpretationMode, DaliBaseProperty.ValueState.Confirmed,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.None, 0);

            // No command sequences, so its value comes from local writes; each change is routed to
            // one of the Init*Type methods by OnPropertyChanged.
            PropObjDt8InitColorType = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8InitColorType, DaliBaseProperty.ValueState.Confirmed,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ColorTypeFeatures = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorTypeFeatures, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8GetColorTypeFeatures, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            // Both physical limits start without a setter sequence; InitColorTemperatureType
            // assigns one when colour-temperature mode is chosen.
            PropObjDt8ColorTemperatureTcPhysicalWarmest = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcPhysicalWarmest, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 65535, 1, 65535, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ColorTemperatureTcPhysicalCoolest = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcPhysicalCoolest, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 65535, 1, 65535, DaliBaseProperty.UpdatePriority.Low, 0);

            // Warmest starts at 65534 and Coolest at 1, the two ends of the 1..65534 span both
            // share; InitColorTemperatureType later gives them setter sequences.
            PropObjDt8ColorTemperatureTcWarmest = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcWarmest, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8GetColorTemperatureTcWarmest, 65534, 1, 65534, DaliBaseProperty.UpdatePriority.Low, 0, true);

            PropObjDt8ColorTemperatureTcCoolest = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcCoolest, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8GetColorTemperatureTcCoolest, 1, 1, 65534, DaliBaseProperty.UpdatePriority.Low, 0, true);

            // These two only have setter sequences, so they can be written out but are never read
            // back through a getter here.
            PropObjDt8RgbwafControl = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8RgbwafControl, DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetRgbwafControl,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8AssignedColor = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8AssignedColor, DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetAssignedColor,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            // All colour channel properties start at 255, the same 0xFF that BusCmdDt8Activate
            // treats as an unset red, green or blue level.
            PropObjDt8TemporaryRedDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryRedDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ReportRedDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ReportRedDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8RedDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8RedDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8TemporaryGreenDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryGreenDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ReportGreenDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ReportGreenDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8GreenDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8GreenDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8TemporaryBlueDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryBlueDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ReportBlueDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ReportBlueDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8BlueDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8BlueDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8TemporaryWhiteDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryWhiteDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ReportWhiteDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ReportWhiteDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8WhiteDimLevel = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8WhiteDimLevel, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 255, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            // 65535 is listed in ExceptionalValues because it falls outside 1..65534 yet is used
            // throughout the class as the "no temperature" marker.
            PropObjDt8TemporaryColorTemperatureTc = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryColorTemperatureTc,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 65535, 1, 65534, DaliBaseProperty.UpdatePriority.Low, 0)
            { ExceptionalValues = new List<uint> { 65535 } };

            PropObjDt8ReportColorTemperatureTc = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ReportColorTemperatureTc, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 65535, 1, 65534, DaliBaseProperty.UpdatePriority.Low, 0)
            { ExceptionalValues = new List<uint> { 65535 } };

            // Unlike the temporary and report values, the current temperature has a getter
            // sequence and is only written by BusCmdDt8SetTemporaryColorTemperatureTc when the
            // staged value is not 65535.
            PropObjDt8ColorTemperatureTc = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTc, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8GetColorTemperatureTc, 65535, 1, 65534, DaliBaseProperty.UpdatePriority.Low, 0, true)
            { ExceptionalValues = new List<uint> { 65535 } };

            // Starts Initial with 0; it is overwritten through SetTemporaryColorType and reset to
            // 0xFF after scene storage.
            PropObjDt8TemporaryColorType = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryColorType, DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ReportColorType = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ReportColorType, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8Scene0To15ColorType = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8Scene0To15ColorType, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8Scene0To15ColorValue = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8Scene0To15ColorValue, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8PowerOnColorType = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorType, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            // Colour values are UInt properties spanning 0..0xFFFFFFFF because the RGBWAF case
            // stores four packed levels from DaliGeneric.RgbwToUInt, while the colour-temperature
            // case stores a mirek value.
            PropObjDt8PowerOnColorValue = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorValue, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFFFFFF, 0x000000, 0xFFFFFFFF, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8SystemFailureColorType = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorType, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8SystemFailureColorValue = new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorValue, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFFFFFF, 0x000000, 0xFFFFFFFF, DaliBaseProperty.UpdatePriority.Low, 0);

            // Starts Modified with value 1, so bit 0 is set and VarIsAutoActivation reads true; it
            // is the only property here with both a setter and a getter sequence.
            PropObjDt8GearFeaturesStatus = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8GearFeaturesStatus, DaliBaseProperty.ValueState.Modified,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetGearFeaturesStatus,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8GetGearFeaturesStatus, 1, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            PropObjDt8ColorStatus = new DaliByteProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorStatus, DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0);

            // Both lists are created empty; the Create* calls below fill them only while they are
            // empty.
            PropObjColorRgbwScenes = new List<DaliUIntProperty>();

            PropObjColorTcScenes = new List<DaliUIntProperty>();

            // Creation does not reset existing entries; InitColorTcScenes and
            // InitColorRgbwafScenes later give entries still in IgnoreUpdate their "unset" values.
            CreateColorTcScenes();
            CreateColorRgbwafScenes();
        }

        /// <summary>
        /// Disposes and clears the two scene lists only; the single properties built in the
        /// constructor are not touched here. After the lists are cleared, a later Create* call
        /// would build them again because of its Count == 0 check.
        /// </summary>
        public override void Dispose()
        {
            DisposeColorTcScenes();
            DisposeColorRgbwafScenes();
        }

        /// <summary>
        /// Clearing after disposal leaves the list empty, so no disposed property stays reachable
        /// through PropObjColorRgbwScenes.
        /// </summary>
        private void DisposeColorRgbwafScenes()
        {
            foreach (var p in PropObjColorRgbwScenes)
            {
                p.Dispose();
            }
            PropObjColorRgbwScenes.Clear();
        }

        /// <summary>
        /// Same pattern as the RGBWAF list: dispose each entry, then empty the list.
        /// </summary>
        private void DisposeColorTcScenes()
        {
            foreach (var p in PropObjColorTcScenes)
            {
                p.Dispose();
            }
            PropObjColorTcScenes.Clear();
        }

        /// <summary>
        /// Reads and writes bit 6 of the gear-features byte; the setter returns early when the bit
        /// already has the wanted value, so an unchanged bit causes no SetValue call and no state
        /// change.
        /// </summary>
        protected bool VarIsAutoCalibrationSupported
        {
            get => DaliCommand.IsBitSet(PropObjDt8GearFeaturesStatus.Value, 6);
            // Otherwise the whole byte is rebuilt with only bit 6 changed and written back as
            // Confirmed; the other bits keep their current values.
            set
            {
                if (DaliCommand.IsBitEqual((int) PropObjDt8GearFeaturesStatus.Value, value, 6))
                {
                    return;
                }

                PropObjDt8GearFeaturesStatus.SetValue(DaliCommand.SetBit(PropObjDt8GearFeaturesStatus.Value, 6, value), DaliBaseProperty.ValueState.Confirmed);
            }
        }

        /// <summary>
        /// Same scheme as VarIsAutoCalibrationSupported but for bit 7; e.g. a byte of 0x41 with
        /// value true becomes 0xC1.
        /// </summary>
        protected bool VarIsAutoCalibrationRecoverySupported
        {
            get => DaliCommand.IsBitSet(PropObjDt8GearFeaturesStatus.Value, 7);
            set
            {
                if (DaliCommand.IsBitEqual((int)PropObjDt8GearFeaturesStatus.Value, value, 7))
                {
                    return;
                }

                PropObjDt8GearFeaturesStatus.SetValue(DaliCommand.SetBit(PropObjDt8GearFeaturesStatus.Value, 7, value), DaliBaseProperty.ValueState.Confirmed);
            }
        }

        /// <summary>
        /// Writes here are always marked Confirmed and, unlike SetTemporaryColorTemperatureTc, do
        /// not touch the report value.
        /// </summary>
        protected uint VarTemporaryColorTemperatureTc
        {
            get => PropObjDt8TemporaryColorTemperatureTc.Value;
            set => PropObjDt8TemporaryColorTemperatureTc.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Plain pass-through with Confirmed state; no range clamping is done here beyond what the
        /// property itself applies.
        /// </summary>
        protected uint VarColorTemperatureTcWarmest
        {
            get => PropObjDt8ColorTemperatureTcWarmest.Value;
            set => PropObjDt8ColorTemperatureTcWarmest.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
        }

        protected uint VarColorTemperatureTcCoolest
        {
            get => PropObjDt8ColorTemperatureTcCoolest.Value;
            set => PropObjDt8ColorTemperatureTcCoolest.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Setting the physical warmest limit also resets the allowed range of Coolest to physical
        /// coolest..physical warmest and pulls the configured Warmest down if it now lies beyond
        /// the new limit.
        /// </summary>
        protected uint VarColorTemperatureTcPhysicalWarmest
        {
            get => PropObjDt8ColorTemperatureTcPhysicalWarmest.Value;
            set
            {
                PropObjDt8ColorTemperatureTcPhysicalWarmest.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
                PropObjDt8ColorTemperatureTcCoolest.SetMinMax(PropObjDt8ColorTemperatureTcPhysicalCoolest.Value, PropObjDt8ColorTemperatureTcPhysicalWarmest.Value);
                // Example: physical warmest set to 370 while Warmest is 400, so Warmest becomes
                // 370 through its own setter; if Warmest were 300 it stays.
                if (VarColorTemperatureTcPhysicalWarmest < VarColorTemperatureTcWarmest)
                {
                    VarColorTemperatureTcWarmest = VarColorTemperatureTcPhysicalWarmest;
                }
            }
        }

        /// <summary>
        /// Only the range of Coolest is updated here; unlike the warmest setter, the configured
        /// Coolest value is not clamped.
        /// </summary>
        protected uint VarColorTemperatureTcPhysicalCoolest
        {
            get => PropObjDt8ColorTemperatureTcPhysicalCoolest.Value;
            set
            {
                PropObjDt8ColorTemperatureTcPhysicalCoolest.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
                // Both bounds are re-read from the properties, so the order in which the two
                // physical limits are set does not change the final range.
                PropObjDt8ColorTemperatureTcCoolest.SetMinMax(PropObjDt8ColorTemperatureTcPhysicalCoolest.Value, PropObjDt8ColorTemperatureTcPhysicalWarmest.Value);
            }
        }

        /// <summary>
        /// Bit 0 of the gear-features byte; the setter is private and, like the others, skips the
        /// write when the bit is already equal.
        /// </summary>
        internal bool VarIsAutoActivation
        {
            get => DaliCommand.IsBitSet(PropObjDt8GearFeaturesStatus.Value, 0);
            private set
            {
                if (DaliCommand.IsBitEqual((int) PropObjDt8GearFeaturesStatus.Value, value, 0))
                {
                    return;
                }

                PropObjDt8GearFeaturesStatus.SetValue(DaliCommand.SetBit(PropObjDt8GearFeaturesStatus.Value, 0, value), DaliBaseProperty.ValueState.Confirmed);
            }
        }

        /// <summary>
        /// Uses the Value setter directly rather than SetValue, so no state is passed along with
        /// the new value.
        /// </summary>
        internal byte VarReportColorType
        {
            get => PropObjDt8ReportColorType.Value;
            set => PropObjDt8ReportColorType.Value = value;
        }


        /// <summary>
        /// Decodes the low byte of the command as a DT8 command type and dispatches it. Three
        /// queries place an 8-bit reply in devices.SendResponseFrame and return false; every other
        /// handled command returns true. Commands in the long group below are accepted without any
        /// effect, and a code outside the enumeration reaches the default branch and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override bool ExecuteInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            bool result = true;
            // The cast through byte keeps only the low eight bits of the command value before
            // mapping it to the enumeration.
            DaliCommand.DaliStdDt8CommandType cmdCode = (DaliCommand.DaliStdDt8CommandType)(byte)interpretation.Command;
            switch (cmdCode)
            {
                case DaliCommand.DaliStdDt8CommandType.SetTemporaryXCoordinate:
                    BusCmdDt8SetTemporaryXCoordinate();
                    break;

                case DaliCommand.DaliStdDt8CommandType.SetTemporaryYCoordinate:
                    BusCmdDt8SetTemporaryYCoordinate();
                    break;

                case DaliCommand.DaliStdDt8CommandType.Activate:
                    BusCmdDt8Activate(interpretation.TimestampInMicros);
                    break;

                case DaliCommand.DaliStdDt8CommandType.SetTemporaryColorTemperatureTc:
                    BusCmdDt8SetTemporaryColorTemperatureTc();
                    break;

                case DaliCommand.DaliStdDt8CommandType.ColorTemperatureTcStepCooler:
                    BusCmdDt8ColorTemperatureTcStepCooler();
                    break;

                case DaliCommand.DaliStdDt8CommandType.ColorTemperatureTcStepWarmer:
                    BusCmdDt8ColorTemperatureTcStepWarmer();
                    break;

                case DaliCommand.DaliStdDt8CommandType.SetTemporaryPrimaryNDimLevel:
                    BusCmdDt8SetTemporaryPrimaryNDimLevel();
                    break;

                case DaliCommand.DaliStdDt8CommandType.SetTemporaryRgbDimLevel:
                    // DTR0, DTR1 and DTR2 of the base ballast supply red, green and blue in that
                    // order.
                    BusCmdSetTemporaryRgbDimLevel(BaseBallast.VarDtr0, BaseBallast.VarDtr1, BaseBallast.VarDtr2);
                    break;

                case DaliCommand.DaliStdDt8CommandType.SetTemporaryWafDimLevel:
                    // Only DTR0 is read by the called overload; it becomes the white level, and
                    // DTR1 and DTR2 are passed but ignored.
                    BusCmdSetTemporaryWafDimLevel(BaseBallast.VarDtr0, BaseBallast.VarDtr1, BaseBallast.VarDtr2);
                    break;

                case DaliCommand.DaliStdDt8CommandType.StoreColorTemperatureTcLimitFromDtr2:
                    // DTR2 selects which limit to store and DTR1:DTR0 form the 16-bit value.
                    BusCmdDt8StoreColorTemperatureTcLimitFromDtr2(BaseBallast.VarDtr0, BaseBallast.VarDtr1, BaseBallast.VarDtr2);
                    break;

                case DaliCommand.DaliStdDt8CommandType.SetTemporaryRgbwafControl:
                    BusCmdSetTemporaryRgbwafControl();
                    break;

                case DaliCommand.DaliStdDt8CommandType.QueryGearFeaturesStatus:
                    // Replies with the raw gear-features byte, including the auto-activation and
                    // calibration bits.
                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(PropObjDt8GearFeaturesStatus.Value);
                    result = false;
                    break;

                case DaliCommand.DaliStdDt8CommandType.QueryColorTypeFeatures:
                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(BusCmdDt8ColorTypeFeatures());
                    result = false;
                    break;

                case DaliCommand.DaliStdDt8CommandType.QueryExtendedVersionNumber:
                    // Replies with the constant 2 regardless of any property value.
                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(2);
                    result = false;
                    break;

                // These commands are recognised so that they do not hit the default branch, but
                // they change no state and send no reply.
                case DaliCommand.DaliStdDt8CommandType.XCoordinateStepUp:
                case DaliCommand.DaliStdDt8CommandType.XCoordinateStepDown:
                case DaliCommand.DaliStdDt8CommandType.YCoordinateStepUp:
                case DaliCommand.DaliStdDt8CommandType.YCoordinateStepDown:
                case DaliCommand.DaliStdDt8CommandType.CopyReportToTemporary:
                case DaliCommand.DaliStdDt8CommandType.StoreTyPrimaryNByDtr2:
                case DaliCommand.DaliStdDt8CommandType.StoreXyCoordinatePrimaryNFromDtr2:
                case DaliCommand.DaliStdDt8CommandType.StoreGearFeaturesStatusFromDtr0:
                case DaliCommand.DaliStdDt8CommandType.AssignColorToLinkedChannelFromDtr0:
                case DaliCommand.DaliStdDt8CommandType.StartAutoCalibration:
                case DaliCommand.DaliStdDt8CommandType.QueryColorStatus:
                case DaliCommand.DaliStdDt8CommandType.QueryColorValueFromDtr0:
                case DaliCommand.DaliStdDt8CommandType.QueryRgbwafControl:
                case DaliCommand.DaliStdDt8CommandType.QueryAssignedColor:
                    break;

                default:
                    // Any command code not listed above ends the interpretation with an exception
                    // rather than a false result.
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }


        /// <summary>
        /// Bit 0 of the colour-type-features byte; e.g. 0x62 has bit 0 clear, so this returns
        /// false.
        /// </summary>
        public static bool DoSupportColorTypeXyCoordinate(byte value) => ((value >> 0) & 1) == 1;

        /// <summary>
        /// The instance form only trusts the stored features byte once its state is Confirmed;
        /// before that it answers false whatever the value.
        /// </summary>
        public bool DoSupportColorTypeXyCoordinate()
        {
            return PropObjDt8ColorTypeFeatures.State == DaliBaseProperty.ValueState.Confirmed && DoSupportColorTypeXyCoordinate(PropObjDt8ColorTypeFeatures.Value);
        }

        /// <summary>
        /// Bit 1 of the features byte; for 0x62 (binary 0110 0010) it is set, so this returns true.
        /// </summary>
        public static bool DoSupportColorTypeColorTemperature(byte value) => ((value >> 1) & 1) == 1;

        public bool DoSupportColorTypeColorTemperature()
        {
            return PropObjDt8ColorTypeFeatures.State == DaliBaseProperty.ValueState.Confirmed && DoSupportColorTypeColorTemperature(PropObjDt8ColorTypeFeatures.Value);
        }

        /// <summary>
        /// Bits 2..4 of the features byte as a count 0..7; for 0x62, 0x62 &gt;&gt; 2 is 24 and 24
        /// &amp; 7 is 0.
        /// </summary>
        public static byte GetSupportedColorTypeNumberOfPrimaries(byte value) => (byte)((value >> 2) & 7);

        /// <summary>
        /// Returns 0 until the features property is Confirmed, so callers cannot tell an
        /// unconfirmed byte from a confirmed count of zero.
        /// </summary>
        public byte GetSupportedColorTypeNumberOfPrimaries()
        {
            if (PropObjDt8ColorTypeFeatures.State != DaliBaseProperty.ValueState.Confirmed)
            {
                return 0;
            }

            return GetSupportedColorTypeNumberOfPrimaries(PropObjDt8ColorTypeFeatures.Value);
        }

        /// <summary>
        /// Reads bits 5..7, above the primaries count.
        /// </summary>
        public static byte GetSupportedColorTypeNumberOfRgbwafChannels(byte value) => (byte)((value >> 5) & 7);

        /// <summary>
        /// Same Confirmed guard as the other instance helpers; 0 is returned while the features
        /// byte is unconfirmed.
        /// </summary>
        public byte GetSupportedColorTypeNumberOfRgbwafChannels()
        {
            if (PropObjDt8ColorTypeFeatures.State != DaliBaseProperty.ValueState.Confirmed)
            {
                return 0;
            }

            return GetSupportedColorTypeNumberOfRgbwafChannels(PropObjDt8ColorTypeFeatures.Value);
        }

        /// <summary>
        /// Left empty, so no DT8 values are reset by this override.
        /// </summary>
        public override void ResetSimulatorValues()
        {
        }

        /// <summary>
        /// Reacts to changes of other properties by the property id in the event. The
        /// init-colour-type value picks the colour mode, features bytes refresh the two support
        /// flags, and the base ballast's kelvin limits are copied into the temperature limits.
        /// Changes to any scene property are caught by the empty branch and go no further.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8InitColorType)
            {
                // Only 0x01 and 0x03 select a colour mode; 0x00, 0x02 and every other value fall
                // back to plain intensity.
                if ((byte) e.Value == 0x01)
                {
                    InitColorTemperatureType();
                }
                else if ((byte) e.Value == 0x03)
                {
                    InitColorRgbwafType();
                }
                else
                {
                    InitColorIntensityType();
                }
            }
            else if (e.PropertyId.Contains(DaliDevicePropertyIds.PropIdDt8ColorTcSceneX) || e.PropertyId.Contains(DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX))
            {
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8ColorTypeFeatures)
            {
                // Only a byte-typed event is decoded; an event with another value type leaves both
                // support flags as they were.
                if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.ByteValue)
                {
                    var val = (byte) e.Value;

                    PropObjDt8SupportColorTemperature.SetValue(DoSupportColorTypeColorTemperature(val) ? (byte) 1 : (byte) 0, DaliBaseProperty.ValueState.Confirmed);
                    // RGB counts as supported when the channel count in bits 5..7 is above zero.
                    PropObjDt8SupportColorRgb.SetValue(GetSupportedColorTypeNumberOfRgbwafChannels(val) > 0 ? (byte) 1 : (byte) 0, DaliBaseProperty.ValueState.Confirmed);
                }
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdTemperatureKelvinMin)
            {
                // The minimum kelvin value feeds both warmest limits with state Modified; these
                // writes go straight to the properties, so the SetMinMax update and Warmest clamp
                // done by the Var setters are not applied here.
                PropObjDt8ColorTemperatureTcPhysicalWarmest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMin.Value), DaliBaseProperty.ValueState.Modified);
                PropObjDt8ColorTemperatureTcWarmest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMin.Value), DaliBaseProperty.ValueState.Modified);
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdTemperatureKelvinMax)
            {
                // The maximum kelvin value feeds both coolest limits, again directly and with
                // state Modified.
                PropObjDt8ColorTemperatureTcPhysicalCoolest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMax.Value), DaliBaseProperty.ValueState.Modified);
                PropObjDt8ColorTemperatureTcCoolest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMax.Value), DaliBaseProperty.ValueState.Modified);
            }
        }

        /// <summary>
        /// Copies the staged colour into the report properties according to the temporary colour
        /// type: temperature copies the Tc value, RGBWAF copies red, green, blue and white, and any
        /// other type only sets the report colour type to 0xFF.
        /// </summary>
        public void BusCmdStoreActualLevelInDtr0()
        {
            switch ((DaliStdDt8ColorType) PropObjDt8TemporaryColorType.Value)
            {
                case DaliStdDt8ColorType.ColorTemperature:

                    PropObjDt8ReportColorType.Value = PropObjDt8TemporaryColorType.Value;
                    PropObjDt8ReportColorTemperatureTc.Value = PropObjDt8TemporaryColorTemperatureTc.Value;
                    return;

                case DaliStdDt8ColorType.ColorRgbwaf:

                    PropObjDt8ReportColorType.Value = PropObjDt8TemporaryColorType.Value;
                    PropObjDt8ReportRedDimLevel.Value = PropObjDt8TemporaryRedDimLevel.Value;
                    PropObjDt8ReportGreenDimLevel.Value = PropObjDt8TemporaryGreenDimLevel.Value;
                    PropObjDt8ReportBlueDimLevel.Value = PropObjDt8TemporaryBlueDimLevel.Value;
                    PropObjDt8ReportWhiteDimLevel.Value = PropObjDt8TemporaryWhiteDimLevel.Value;
                    return;
                default:

                    // For xy, primary-N or an unset type no report levels are copied; only the
                    // report type is marked with 0xFF.
                    PropObjDt8ReportColorType.Value = 0xFF;
                    return;
            }
        }

        /// <summary>
        /// Stores the staged colour as the system-failure colour: temperature stores the mirek
        /// value, RGBWAF stores the four levels packed by RgbwToUInt, and any other type sets the
        /// type to 0xFF while leaving the stored value unchanged.
        /// </summary>
        public void BusCmdSetSystemFailureLevelFromDtr0()
        {
            switch ((DaliStdDt8ColorType) PropObjDt8TemporaryColorType.Value)
            {
                case DaliStdDt8ColorType.ColorTemperature:

                    PropObjDt8SystemFailureColorType.Value = PropObjDt8TemporaryColorType.Value;
                    PropObjDt8SystemFailureColorValue.Value = PropObjDt8TemporaryColorTemperatureTc.Value;
                    return;

                case DaliStdDt8ColorType.ColorRgbwaf:

                    PropObjDt8SystemFailureColorType.Value = PropObjDt8TemporaryColorType.Value;
                    PropObjDt8SystemFailureColorValue.Value = DaliGeneric.RgbwToUInt(PropObjDt8TemporaryRedDimLevel.Value, PropObjDt8TemporaryGreenDimLevel.Value, PropObjDt8TemporaryBlueDimLevel.Value, PropObjDt8TemporaryWhiteDimLevel.Value);
                    return;
                default:

                    PropObjDt8SystemFailureColorType.Value = 0xFF;
                    return;
            }
        }


        protected byte BusCmdDt8ColorTypeFeatures()
        {
            return PropObjDt8ColorTypeFeatures.Value;
        }

        /// <summary>
        /// Marks the staged type as RGBWAF and writes red, green and blue from DTR0..DTR2 into both
        /// the temporary and the report properties as Confirmed; the white level is left unchanged.
        /// </summary>
        protected void BusCmdSetTemporaryRgbDimLevel(byte dtr0, byte dtr1, byte dtr2)
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorRgbwaf);

            PropObjDt8TemporaryRedDimLevel.SetValue(dtr0, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8TemporaryGreenDimLevel.SetValue(dtr1, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8TemporaryBlueDimLevel.SetValue(dtr2, DaliBaseProperty.ValueState.Confirmed);

            PropObjDt8ReportRedDimLevel.SetValue(dtr0, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8ReportGreenDimLevel.SetValue(dtr1, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8ReportBlueDimLevel.SetValue(dtr2, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Only dtr0 is used, as the white level written to temporary and report; dtr1 and dtr2
        /// have defaults of 0xFF and are never read.
        /// </summary>
        protected void BusCmdSetTemporaryWafDimLevel(byte dtr0, byte dtr1 = 0xFF, byte dtr2 = 0xFF)
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorRgbwaf);
            PropObjDt8TemporaryWhiteDimLevel.SetValue(dtr0, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8ReportWhiteDimLevel.SetValue(dtr0, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Switches the ballast to colour-temperature mode. The four limit properties receive
        /// setter sequences, which they lack from construction, and are then seeded from the base
        /// ballast's kelvin limits as Modified. The Tc scenes are initialised last, after the
        /// limits are set.
        /// </summary>
        protected void InitColorTemperatureType()
        {
            BaseBallast.CurrentColorType = DaliRealBallast.ColorType.ColorTc;

            PropObjDt8ColorTemperatureTcPhysicalWarmest.SetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcPhysicalWarmest;
            PropObjDt8ColorTemperatureTcPhysicalCoolest.SetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcPhysicalCoolest;
            PropObjDt8ColorTemperatureTcWarmest.SetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcWarmest;
            PropObjDt8ColorTemperatureTcCoolest.SetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcCoolest;

            PropObjDt8ColorTemperatureTcPhysicalWarmest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMin.Value), DaliBaseProperty.ValueState.Modified);
            PropObjDt8ColorTemperatureTcPhysicalCoolest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMax.Value), DaliBaseProperty.ValueState.Modified);
            PropObjDt8ColorTemperatureTcWarmest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMin.Value), DaliBaseProperty.ValueState.Modified);
            PropObjDt8ColorTemperatureTcCoolest.SetValue(DaliGeneric.KelvinToMirek(BaseBallast.PropObjTemperatureKelvinMax.Value), DaliBaseProperty.ValueState.Modified);

            InitColorTcScenes();
        }

        /// <summary>
        /// Switches the ballast to RGB mode; the channel step is currently empty, so the visible
        /// work is the scene initialisation.
        /// </summary>
        protected void InitColorRgbwafType()
        {
            BaseBallast.CurrentColorType = DaliRealBallast.ColorType.ColorRgb;

            InitColorRgbwafChannels();
            InitColorRgbwafScenes();
        }


        /// <summary>
        /// Writes all four levels to temporary and report properties as Confirmed but, unlike the
        /// BusCmd setters, does not change the temporary colour type.
        /// </summary>
        internal void SetTemporaryRgbwDimLevel(byte r, byte g, byte b, byte w)
        {
            PropObjDt8TemporaryRedDimLevel.SetValue(r, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8TemporaryGreenDimLevel.SetValue(g, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8TemporaryBlueDimLevel.SetValue(b, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8TemporaryWhiteDimLevel.SetValue(w, DaliBaseProperty.ValueState.Confirmed);

            PropObjDt8ReportRedDimLevel.SetValue(r, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8ReportGreenDimLevel.SetValue(g, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8ReportBlueDimLevel.SetValue(b, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8ReportWhiteDimLevel.SetValue(w, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Writes the staged and report temperature without changing the temporary colour type and
        /// without checking for 65535, so callers decide both.
        /// </summary>
        internal void SetTemporaryColorTemperatureTc(uint temperatureInMirek)
        {
            PropObjDt8TemporaryColorTemperatureTc.SetValue(temperatureInMirek, DaliBaseProperty.ValueState.Confirmed);
            PropObjDt8ReportColorTemperatureTc.SetValue(temperatureInMirek, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Empty; called from InitColorRgbwafType before the scenes are prepared.
        /// </summary>
        internal void InitColorRgbwafChannels()
        {
        }

        /// <summary>
        /// White is not returned; BusCmdDt8Activate reads it separately from its property.
        /// </summary>
        internal void GetTemporaryColorRgbDimLevels(out byte red, out byte green, out byte blue)
        {
            red = PropObjDt8TemporaryRedDimLevel.Value;
            green = PropObjDt8TemporaryGreenDimLevel.Value;
            blue = PropObjDt8TemporaryBlueDimLevel.Value;
        }

        /// <summary>
        /// Setting red, green and blue to 0xFF makes a following Activate in RGB mode skip the fade
        /// until new levels are staged; white and the report levels are not changed.
        /// </summary>
        internal void SetTemporaryColorRgbDimLevelsToMask()
        {
            PropObjDt8TemporaryRedDimLevel.Value = 0xFF;
            PropObjDt8TemporaryGreenDimLevel.Value = 0xFF;
            PropObjDt8TemporaryBlueDimLevel.Value = 0xFF;
        }

        internal void GetTemporaryColorTc(out uint temperature)
        {
            temperature = PropObjDt8TemporaryColorTemperatureTc.Value;
        }

        /// <summary>
        /// Stores the staged colour into scene sceneNo when the temporary type is temperature or
        /// RGBWAF, resets the temporary type to 0xFF and returns true; any other type stores
        /// nothing and returns false. sceneNo indexes a 16-entry list, so a value above 15 throws
        /// ArgumentOutOfRangeException from the List indexer; the ?. only covers a null entry.
        /// </summary>
        internal bool BusCmdSetScene(byte sceneNo)
        {
            if (PropObjDt8TemporaryColorType.Value == (byte) DaliStdDt8ColorType.ColorTemperature)
            {
                PropObjColorTcScenes[sceneNo]?.SetValue(PropObjDt8TemporaryColorTemperatureTc.Value, DaliBaseProperty.ValueState.Confirmed);

                PropObjDt8TemporaryColorType.Value = 0xFF;
                return true;
            }

            if (PropObjDt8TemporaryColorType.Value == (byte) DaliStdDt8ColorType.ColorRgbwaf)
            {
                // The RGBWAF scene value is the four temporary levels packed by RgbwToUInt into
                // one uint.
                PropObjColorRgbwScenes[sceneNo]?.SetValue(DaliGeneric.RgbwToUInt(PropObjDt8TemporaryRedDimLevel.Value, PropObjDt8TemporaryGreenDimLevel.Value, PropObjDt8TemporaryBlueDimLevel.Value, PropObjDt8TemporaryWhiteDimLevel.Value),
                    DaliBaseProperty.ValueState.Confirmed);

                PropObjDt8TemporaryColorType.Value = 0xFF;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks scene sceneNo as empty for the staged colour type, with 65535 for a temperature
        /// scene and uint.MaxValue for an RGBWAF scene, and resets the temporary type to 0xFF;
        /// unlike BusCmdSetScene it reports nothing back. The same 0..15 index rule applies.
        /// </summary>
        internal void BusCmdRemoveFromScene(byte sceneNo)
        {
            if (PropObjDt8TemporaryColorType.Value == (byte) DaliStdDt8ColorType.ColorTemperature)
            {
                PropObjColorTcScenes[sceneNo]?.SetValue(65535u, DaliBaseProperty.ValueState.Confirmed);
                PropObjDt8TemporaryColorType.Value = 0xFF;
            }

            if (PropObjDt8TemporaryColorType.Value == (byte) DaliStdDt8ColorType.ColorRgbwaf)
            {
                PropObjColorRgbwScenes[sceneNo]?.SetValue(uint.MaxValue, DaliBaseProperty.ValueState.Confirmed);
                PropObjDt8TemporaryColorType.Value = 0xFF;
            }
        }

        /// <summary>
        /// The limit value is DTR1 as high byte and DTR0 as low byte; e.g. DTR1 = 0x01 and DTR0 =
        /// 0x72 give 0x0172 = 370. A DTR2 value outside the four cases writes nothing.
        /// </summary>
        private void BusCmdDt8StoreColorTemperatureTcLimitFromDtr2(byte dtr0, byte dtr1, byte dtr2)
        {
            var stcl = (DaliCommand.DaliStdDt8StoreColorTemperatureTcLimitType) dtr2;
            switch (stcl)
            {
                case DaliCommand.DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcCoolest:
                    // Written directly with SetValue, so the range updates and Warmest clamp done
                    // by the Var setters for the physical limits do not run on this path.
                    PropObjDt8ColorTemperatureTcCoolest.SetValue((uint) ((dtr1 << 8) + dtr0), DaliBaseProperty.ValueState.Confirmed);
                    break;

                case DaliCommand.DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcWarmest:
                    PropObjDt8ColorTemperatureTcWarmest.SetValue((uint) ((dtr1 << 8) + dtr0), DaliBaseProperty.ValueState.Confirmed);
                    break;

                case DaliCommand.DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcPhysicalCoolest:

                    PropObjDt8ColorTemperatureTcPhysicalCoolest.SetValue((uint) ((dtr1 << 8) + dtr0), DaliBaseProperty.ValueState.Confirmed);
                    break;

                case DaliCommand.DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcPhysicalWarmest:

                    PropObjDt8ColorTemperatureTcPhysicalWarmest.SetValue((uint) ((dtr1 << 8) + dtr0), DaliBaseProperty.ValueState.Confirmed);
                    break;
            }
        }

        /// <summary>
        /// Marks the intensity scene properties as Modified, whereas both colour modes mark them
        /// Confirmed.
        /// </summary>
        private void InitColorIntensityType()
        {
            BaseBallast.CurrentColorType = DaliRealBallast.ColorType.Intensity;
            SetIntensitySceneStates(DaliBaseProperty.ValueState.Modified);
        }

        /// <summary>
        /// Left empty, so stepping the temperature changes no state.
        /// </summary>
        private void BusCmdDt8ColorTemperatureTcStepWarmer()
        {
        }

        private void BusCmdDt8ColorTemperatureTcStepCooler()
        {
        }

        /// <summary>
        /// Starts a fade for the staged colour, switching on the ballast's current colour mode
        /// rather than on the temporary colour type. In intensity mode nothing is faded. Both fades
        /// start at the bus command's timestamp and use the ballast's current fade duration.
        /// </summary>
        private void BusCmdDt8Activate(long startFadeTimeInMicros)
        {
            switch (BaseBallast.CurrentColorType)
            {
                case DaliRealBallast.ColorType.ColorTc:

                    var fadeDuration = BaseBallast.GetCurrentFadeDurationInMs();
                    GetTemporaryColorTc(out var temperature);

                    // 65535 means no temperature is staged, so in that case no fade is started at
                    // all, not even for luminance.
                    if (temperature != 65535u)
                    {
                        // Luminance is the target arc level converted to a percent with the
                        // current dimming curve and divided by 100, giving a fraction; the
                        // temperature is converted from mirek to kelvin.
                        BaseBallast.ChannelFader.FadeToLuminanceAndTemperature(startFadeTimeInMicros, fadeDuration, DaliGeneric.ConvertArcByteToPercent(BaseBallast.CurrentDimmingCurve, BaseBallast.PropObjTargetLevel.Value, false) / 100, DaliGeneric.MirekToKelvin(temperature));
                    }

                    break;
                
                case DaliRealBallast.ColorType.ColorRgb:
                    
                    var fadeDurationRgb = BaseBallast.GetCurrentFadeDurationInMs();
                    GetTemporaryColorRgbDimLevels(out var r, out var g, out var b);
                    // If any of red, green or blue is 0xFF the whole RGB fade is skipped.
                    if (r != 0xFF && g != 0xFF && b != 0xFF)
                    {
                        // RGB 1->254 --> 1->100%
                        var redPerThousand = r / 254.0;
                        // Each level becomes a fraction of 254, e.g. 127 gives 0.5 and 254 gives
                        // 1.0.
                        var greenPerThousand = g / 254.0;
                        var bluePerThousand = b / 254.0;

                        // White mixing runs only in interpretation mode 1 and only when a white
                        // level is staged (not 0xFF).
                        if (PropObjDt8ColorRgbwInterpretationMode.Value == 1 && PropObjDt8TemporaryWhiteDimLevel.Value != 0xFF)
                        {
                            // W 1->254 --> 1->100%
                            var whitePerThousand = PropObjDt8TemporaryWhiteDimLevel.Value / 254.0;

                            // Each channel keeps its share of the non-white part and gains the
                            // full white share: r = 127 and w = 127 give 0.5 * 0.5 + 0.5 = 0.75,
                            // and any channel with w = 254 becomes 1.0. With both inputs in 0..1
                            // the result stays in 0..1.
                            var nonWhiteDiameterScaler = 1 - whitePerThousand;

                            redPerThousand = redPerThousand * nonWhiteDiameterScaler + whitePerThousand;
                            greenPerThousand = greenPerThousand * nonWhiteDiameterScaler + whitePerThousand;
                            bluePerThousand = bluePerThousand * nonWhiteDiameterScaler + whitePerThousand;
                        }

                        BaseBallast.ChannelFader.FadeToRgb(startFadeTimeInMicros, fadeDurationRgb, redPerThousand, greenPerThousand, bluePerThousand);
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds sixteen RGBWAF scene properties, id prefix plus index 0..15, starting in
        /// IgnoreUpdate with value uint.MaxValue. Each carries its scene number as a byte under the
        /// "SceneNo" key and has only a setter sequence. Nothing is added when the list already
        /// holds entries.
        /// </summary>
        private void CreateColorRgbwafScenes()
        {
            if (PropObjColorRgbwScenes.Count == 0)
            {
                for (int i = 0; i < 16; i++)
                {
                    PropObjColorRgbwScenes.Add(new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX + i.ToString(), DaliBaseProperty.ValueState.IgnoreUpdate,
                        DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetRgbScene,
                        DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                        uint.MaxValue, 0, uint.MaxValue,
                        DaliBaseProperty.UpdatePriority.Lowest, 0, false, 255,
                        new Dictionary<string, object> {{"SceneNo", (byte) i}}));
                }
            }
        }

        /// <summary>
        /// Confirms the intensity scene states, then gives every RGBWAF scene still in IgnoreUpdate
        /// the empty marker uint.MaxValue as Modified; scenes that already left IgnoreUpdate keep
        /// their value, so a repeated call does not wipe them.
        /// </summary>
        private void InitColorRgbwafScenes()
        {
            SetIntensitySceneStates(DaliBaseProperty.ValueState.Confirmed);

            foreach (DaliUIntProperty prop in PropObjColorRgbwScenes)
            {
                if (prop.State == DaliBaseProperty.ValueState.IgnoreUpdate)
                {
                    prop.SetValue(uint.MaxValue, DaliBaseProperty.ValueState.Modified);
                }
            }
        }

        /// <summary>
        /// Builds sixteen temperature scene properties with both a setter and a getter sequence,
        /// starting in IgnoreUpdate at 65535 and tagged with their scene number; skipped when the
        /// list already holds entries.
        /// </summary>
        private void CreateColorTcScenes()
        {
            if (PropObjColorTcScenes.Count == 0)
            {
                for (int i = 0; i < 16; i++)
                {
                    PropObjColorTcScenes.Add(new DaliUIntProperty(BaseBallast.Properties, DaliDevicePropertyIds.PropIdDt8ColorTcSceneX + i.ToString(), DaliBaseProperty.ValueState.IgnoreUpdate,
                        DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8SetColorTemperatureScene,
                        DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt8GetColorTemperatureScene,
                        65535u, 1u, 65535u,
                        DaliBaseProperty.UpdatePriority.Lowest, 0, false, 255,
                        new Dictionary<string, object> {{"SceneNo", (byte) i}}));
                }
            }
        }

        /// <summary>
        /// Sets the state of every intensity scene of the base ballast; the foreach casts each
        /// element to DaliByteProperty, so an element of another type would throw
        /// InvalidCastException.
        /// </summary>
        private void SetIntensitySceneStates(DaliBaseProperty.ValueState state)
        {
            foreach (DaliByteProperty prop in BaseBallast.PropObjScenes)
            {
                prop.State = state;
            }
        }

        /// <summary>
        /// Same scheme as the RGBWAF variant, with 65535 as the empty temperature-scene marker.
        /// </summary>
        private void InitColorTcScenes()
        {
            SetIntensitySceneStates(DaliBaseProperty.ValueState.Confirmed);

            foreach (DaliUIntProperty prop in PropObjColorTcScenes)
            {
                if (prop.State == DaliBaseProperty.ValueState.IgnoreUpdate)
                {
                    prop.SetValue(65535u, DaliBaseProperty.ValueState.Modified);
                }
            }
        }

        /// <summary>
        /// Only marks the staged type as RGBWAF; the RGBWAF control property itself is not written
        /// here.
        /// </summary>
        private void BusCmdSetTemporaryRgbwafControl()
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorRgbwaf);
        }

        /// <summary>
        /// Parameterless variant that only marks the staged type as RGBWAF without touching any dim
        /// level.
        /// </summary>
        private void BusCmdSetTemporaryWafDimLevel()
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorRgbwaf);
        }

        /// <summary>
        /// Only the staged type changes; no primary-N level is stored.
        /// </summary>
        private void BusCmdDt8SetTemporaryPrimaryNDimLevel()
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorPrimaryN);
        }

        /// <summary>
        /// Stages a temperature taken from DTR0 and DTR1 and marks the staged type as temperature.
        /// A staged 65535 is not copied into the current temperature, so the "no temperature"
        /// marker never reaches it. The report temperature is not updated on this path.
        /// </summary>
        private void BusCmdDt8SetTemporaryColorTemperatureTc()
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorTemperature);
            PropObjDt8TemporaryColorTemperatureTc.Value = DaliGeneric.Dtr0Dtr1ToMirek(BaseBallast.VarDtr0, BaseBallast.VarDtr1);
            if (PropObjDt8TemporaryColorTemperatureTc.Value != 65535u)
            {
                PropObjDt8ColorTemperatureTc.SetValue(PropObjDt8TemporaryColorTemperatureTc.Value, DaliBaseProperty.ValueState.Confirmed);
            }
        }

        /// <summary>
        /// Both coordinate commands only mark the staged type as xy; no coordinate value is kept.
        /// </summary>
        private void BusCmdDt8SetTemporaryYCoordinate()
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorXy);
        }

        private void BusCmdDt8SetTemporaryXCoordinate()
        {
            SetTemporaryColorType(DaliStdDt8ColorType.ColorXy);
        }

        /// <summary>
        /// Single place where bus commands set the staged colour type; writes through Value without
        /// passing a state.
        /// </summary>
        private void SetTemporaryColorType(DaliStdDt8ColorType colorType)
        {
            PropObjDt8TemporaryColorType.Value = (byte) colorType;
        }
    }
}
