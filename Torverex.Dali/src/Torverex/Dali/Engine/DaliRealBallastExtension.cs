/*
 * Models the device type 6 extension of a real or simulated DALI ballast. The abstract base keeps
 * the ballast being extended and declares four hooks: disposal, bus-command handling,
 * property-change handling and simulator reset. The DT6 subclass registers four byte properties in
 * that ballast's property collection. ExecuteInterpretation dispatches incoming DT6 commands: a
 * dimming-curve selection is taken from the ballast's DTR0, and queries place an 8-bit reflection
 * frame carrying a property value into the device collection's shared response slot.
 * OnPropertyChanged keeps the ballast's cached dimming curve, the operating mode and the
 * curve-support flag consistent when values change internally.
 */
using System;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Engine
{
    #region DaliRealBallastExtension

    /// <summary>
    /// Base for per-device-type additions to a ballast; subclasses create their own properties in
    /// the base ballast's collection and handle the commands of their device type.
    /// </summary>
    internal abstract class DaliRealBallastExtension : IDisposable
    {
        #region Public Fields

        /// <summary>
        /// The extended ballast, whose property collection, DTR0 and simulator flag are read and
        /// updated by subclasses.
        /// </summary>
        public readonly DaliRealBallast BaseBallast;

        #endregion

        #region Constructor

        /// <summary>
        ///   This constructor should only be used in an inherited class.
        /// </summary>
        protected DaliRealBallastExtension(DaliRealBallast baseBallast)
        {
            BaseBallast = baseBallast;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Subclasses release whatever they hold; the DT6 subclass holds nothing to release.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        ///   Execute a bus command interpretation. This method will interpretate bus commands intented for this smart-device.
        /// </summary>
        /// <param name="interpretation"> The bus command interpretation. </param>
        /// <param name="devices"> The devices on the bus. </param>
        public abstract bool ExecuteInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices);

        /// <summary>
        /// Called with property change notifications so the extension can react to changes of its
        /// own properties.
        /// </summary>
        public abstract void OnPropertyChanged(DaliDevicePropertyEventArgs e);

        /// <summary>
        ///   Reset all simulator settings to their respective default values.
        /// </summary>
        public abstract void ResetSimulatorValues();

        #endregion
    }

    #endregion

    #region DaliRealBallastExtension_DALI_2_4

    /// <summary>
    /// Adds DT6 dimming-curve and operating-mode handling to a ballast.
    /// </summary>
    internal class DaliRealBallastExtensionDt6 : DaliRealBallastExtension
    {
        #region Fields

        /// <summary>
        /// Curve-support flag; it has no read or write sequence, so it is only set locally, when
        /// the operating mode is confirmed.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt6SupportDimmingCurves;
        /// <summary>
        /// Selected dimming curve; the only DT6 property here with both a write and a read
        /// sequence.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt6DimmingCurve;
        /// <summary>
        /// Read-only (no write sequence) and starts waiting for confirmation, so it is filled by
        /// the low-priority read.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt6PossibleOperatingModes;
        /// <summary>
        /// Read-only operating mode, filled by the low-priority read; bit 4 selects the
        /// non-logarithmic curve.
        /// </summary>
        internal readonly DaliByteProperty PropObjDt6OperatingMode;

        #endregion

        #region Properties

        /// <summary>
        /// An operating mode that is not yet confirmed counts as inactive, even if its stored value
        /// has bit 4 set.
        /// </summary>
        public bool IsNonLogarithmicDimmingCurveActive()
        {
            if (PropObjDt6OperatingMode.State == DaliBaseProperty.ValueState.Confirmed)
                return IsNonLogarithmicDimmingCurveActive(PropObjDt6OperatingMode.Value);
            return false;
        }

        /// <summary>
        /// The shift binds tighter than the mask, so this tests bit 4: 16 (0x10) gives 1 and true,
        /// 32 (0x20) gives 2 &amp; 1 = 0 and false.
        /// </summary>
        public static bool IsNonLogarithmicDimmingCurveActive(byte value)
        {
            return (value >> 4 & 0x01) == 1;
        }

        #endregion

        #region Constructor

        internal DaliRealBallastExtensionDt6(DaliRealBallast baseBallast)
            : base(baseBallast)

        {
            PropObjDt6SupportDimmingCurves = new DaliByteProperty(BaseBallast.Properties,
                DaliDevicePropertyIds.PropIdDt6SupportDimmingCurves, DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0, 0, 1, DaliBaseProperty.UpdatePriority.None, 0u, true, 255, null);
            PropObjDt6DimmingCurve = new DaliByteProperty(BaseBallast.Properties,
                DaliDevicePropertyIds.PropIdDt6DimmingCurve, DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt6SetDimmingCurve,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt6GetDimmingCurve,
                0, 0, 1, DaliBaseProperty.UpdatePriority.Normal, 0u, true, 255, null);
            PropObjDt6PossibleOperatingModes = new DaliByteProperty(BaseBallast.Properties,
                DaliDevicePropertyIds.PropIdDt6PossibleOperatingModes,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt6GetPossibleOperatingModes,
                0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0u, true, 255, null);
            PropObjDt6OperatingMode = new DaliByteProperty(BaseBallast.Properties,
                DaliDevicePropertyIds.PropIdDt6OperatingMode,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1Dt6GetOperatingMode,
                0, 0, 255, DaliBaseProperty.UpdatePriority.Low, 0u, true, 255, null);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public override void Dispose()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Execute a bus command interpretation. This method will interpretate bus commands intended for this smart-device.
        /// </summary>
        /// <param name="interpretation"> The bus command interpretation. </param>
        /// <param name="devices"> The devices on the bus. </param>
        public override bool ExecuteInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            // Returned to the caller; the collision check may clear it through the ref argument,
            // and the extended-version query clears it.
            bool block800Ms = true;

            // The command is narrowed to a byte and read as a DT6 command; a value that matches no
            // case reaches the default branch and throws.
            switch ((DaliCommand.DaliStdDt6CommandType) (byte) interpretation.Command)
            {
                case DaliCommand.DaliStdDt6CommandType.SelectDimmingCurve:
                    // The requested curve arrives in DTR0; invalid or unchanged values are ignored
                    // inside the called method.
                    BusCmdDt6SelectDimmingCurve(BaseBallast.VarDtr0);
                    break;
                case DaliCommand.DaliStdDt6CommandType.QueryDimmingCurve:
                    // A reply is stored only when the check reports no collision with a frame
                    // already waiting in the response slot.
                    if (
                        !DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref block800Ms))
                        devices.SendResponseFrame =
                            DaliCommandFrame.CreateBusReflectionFrame8Bit(BusCmdDt6QueryDimmingCurve(),
                                255);
                    break;
                case DaliCommand.DaliStdDt6CommandType.QueryPossibleOperatingModes:
                    if (
                        !DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref block800Ms))
                        devices.SendResponseFrame =
                            DaliCommandFrame.CreateBusReflectionFrame8Bit(BusCmdDt6QueryPossibleOperatingModes(),
                                255);
                    break;
                case DaliCommand.DaliStdDt6CommandType.QueryOperatingMode:
                    if (
                        !DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref block800Ms))
                        devices.SendResponseFrame =
                            DaliCommandFrame.CreateBusReflectionFrame8Bit(BusCmdDt6QueryOperatingMode(),
                                255);
                    break;
                case DaliCommand.DaliStdDt6CommandType.QueryExtendedVersionNumber:
                    // Note: A specific situation may occure, if the device is addressed by a group command. Multiple devices return an answer, but the status flags are
                    // different. This can lead to an arbitration error which makes it necessary to respond with a backward frame. If so, there is a potential collision.
                    // This question is answered immediately no matter if the DALI network is busy or not.
                    devices.SendResponseFrame =
                        DaliCommandFrame.CreateBusReflectionFrame8Bit(2,
                            255);
                    block800Ms = false;
                    break;
                // These commands are accepted without a state change or reply, and the method
                // returns true for them.
                case DaliCommand.DaliStdDt6CommandType.ReferenceSystemPower:
                case DaliCommand.DaliStdDt6CommandType.EnableCurrentProtector:
                case DaliCommand.DaliStdDt6CommandType.DisableCurrentProtector:
                case DaliCommand.DaliStdDt6CommandType.StoreDtrAsFastFadeTime:
                case DaliCommand.DaliStdDt6CommandType.QueryGearType:
                case DaliCommand.DaliStdDt6CommandType.QueryFeatures:
                case DaliCommand.DaliStdDt6CommandType.QueryFailureStatus:
                case DaliCommand.DaliStdDt6CommandType.QueryShortCircuit:
                case DaliCommand.DaliStdDt6CommandType.QueryOpenCircuit:
                case DaliCommand.DaliStdDt6CommandType.QueryLoadDecrease:
                case DaliCommand.DaliStdDt6CommandType.QueryLoadIncrease:
                case DaliCommand.DaliStdDt6CommandType.QueryCurrentProtectorActive:
                case DaliCommand.DaliStdDt6CommandType.QueryThermalShutDown:
                case DaliCommand.DaliStdDt6CommandType.QueryThermalOverload:
                case DaliCommand.DaliStdDt6CommandType.QueryReferenceRunning:
                case DaliCommand.DaliStdDt6CommandType.QueryReferenceMeasurementFailed:
                case DaliCommand.DaliStdDt6CommandType.QueryCurrentProtectorEnabled:
                case DaliCommand.DaliStdDt6CommandType.QueryFastFadeTime:
                case DaliCommand.DaliStdDt6CommandType.QueryMinFastFadeTime:
                    break;
                default:
                    // Thrown for any DT6 command value not listed above.
                    throw new ArgumentOutOfRangeException();
            }

            return block800Ms;
        }

        public override void ResetSimulatorValues()
        {
            // Not used.
        }

        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            // Only dimming-curve and operating-mode changes are handled; all other property ids
            // are ignored.
            if (e.PropertyId == DaliDevicePropertyIds.PropIdDt6DimmingCurve)
            {
                // Only internally set values are acted on.
                if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Internal)
                {
                    // The cast goes through object, so e.Value must hold a boxed value that
                    // unboxes to the curve enum, or an InvalidCastException is thrown.
                    BaseBallast.CurrentDimmingCurve =
                        (DaliBallastDimmingCurveType) (object) e.Value; // Update cached current value.
                    // A locally modified curve is stored and queued as an instant write job, so
                    // the new value is sent to the device.
                    if (PropObjDt6DimmingCurve.State == DaliBaseProperty.ValueState.Modified)
                    {
                        PropObjDt6DimmingCurve.SetCastedValue(e.Value);
                        PropObjDt6DimmingCurve.AddInstantUpdateJob(
                            DaliBaseProperty.InstantUpdateType.UpdateByWriting,
                            PropObjDt6DimmingCurve.Value);
                    }
                    else if (BaseBallast.IsSimulatorDevice &&
                             BaseBallast.CurrentDimmingCurve !=
                             DaliBallastDimmingCurveType
                                 .Logarithmic) // As simulator controller actually supports SelectDimmingCuve, we mimic simulator controllers behaviors.
                    {
                        // A simulated device mirrors a non-logarithmic selection by confirming
                        // operating mode 16. Switching back to logarithmic does not change the
                        // operating mode here.
                        PropObjDt6OperatingMode.SetValue((byte) 16,
                            DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
                    }
                }
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdDt6OperatingMode)
            {
                if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Internal)
                {
                    // A confirmed operating mode marks dimming-curve support as confirmed with
                    // value 1.
                    if (PropObjDt6OperatingMode.State == DaliBaseProperty.ValueState.Confirmed)
                    {
                        PropObjDt6SupportDimmingCurves.SetValue((byte) 1,
                            DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only 0 or 1 that differ from the stored curve. For example, with stored 0 and
        /// DTR0 = 1 the curve is set to 1 and confirmed; DTR0 = 2 or a repeated 0 returns without
        /// change.
        /// </summary>
        protected void BusCmdDt6SelectDimmingCurve(byte dimmingCurve)
        {
            if (PropObjDt6DimmingCurve.Value == dimmingCurve || dimmingCurve > 1)
                return;

            var newDimmCurve = (DaliBallastDimmingCurveType) dimmingCurve;
            // Read before SetValue overwrites it, because the simulator rescaling below needs the
            // old curve.
            var currentDimCurve = (DaliBallastDimmingCurveType) PropObjDt6DimmingCurve.Value;
            PropObjDt6DimmingCurve.SetValue(dimmingCurve, DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
            // For a simulated device, the minimum level is converted to a percentage using the old
            // curve and back to a byte using the new one, so it keeps the same percentage under
            // the new curve.
            if (BaseBallast.IsSimulatorDevice)
            {
                var percentMinLevel =
                    DaliGeneric.ConvertArcByteToPercent(currentDimCurve, BaseBallast.PropObjMinLevel.Value, false);
                BaseBallast.PropObjMinLevel.SetValue(
                    DaliGeneric.ConvertArcPercentToByte(newDimmCurve, percentMinLevel, false),
                    DaliBaseProperty.ValueState.Confirmed,
                    false, Guid.Empty);
            }
        }

        /// <summary>
        /// Each query helper returns the stored value whatever its confirmation state.
        /// </summary>
        protected byte BusCmdDt6QueryPossibleOperatingModes()
        {
            return PropObjDt6PossibleOperatingModes.Value;
        }

        protected byte BusCmdDt6QueryOperatingMode()
        {
            return PropObjDt6OperatingMode.Value;
        }

        byte BusCmdDt6QueryDimmingCurve()
        {
            return PropObjDt6DimmingCurve.Value;
        }

        #endregion
    }

    #endregion
}
