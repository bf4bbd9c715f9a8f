/*
 * Holds the static type information of the DALI ballast line block: string identifiers for its
 * ports and events, the descriptors built from them, and the IBlockType that combines them. A
 * static constructor fills every field once, in three steps. It sets identifiers first, because
 * each descriptor is given its identifier when created. It then builds the descriptors and puts
 * attributes on the value ports. It builds the BlockType last, from the plain input ports, an
 * empty property list and four interchangeable inputs. The design-time ballast block and its
 * factory read Type from here.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using SympholightCore.Workflow.Model;
using Descriptors = SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    /// <summary>
    /// Contains type information for the DALI ballast block.
    /// </summary>
    internal static class  DaliLineBallastBlock
    {
        #region Port IDs

        /// <summary>
        /// Identifiers of the value inputs. The static constructor sets each one to its own name
        /// without the PortId prefix: for example, PortIdArcValueIn holds "ArcValueIn". For an
        /// interchangeable input, the port and the property share this one identifier.
        /// </summary>
        internal static readonly string PortIdColorControlModeIn;
        internal static readonly string PortIdAddressTypeIn;
        internal static readonly string PortIdAddressIn;
        internal static readonly string PortIdBallastDimmingCurveIn;
        internal static readonly string PortIdArcValueIn;
        internal static readonly string PortIdHueValueIn;
        internal static readonly string PortIdSaturationValueIn;
        internal static readonly string PortIdColorTemperatureIn;
        internal static readonly string PortIdSceneNumberIn;
        internal static readonly string PortIdFadeTimeIn;
        internal static readonly string PortIdFadeRateIn;

        /// <summary>
        /// Identifiers of the event inputs, each set to its name without the EventId prefix, for
        /// example "OffIn".
        /// </summary>
        internal static readonly string EventIdOffIn;
        internal static readonly string EventIdUpIn;
        internal static readonly string EventIdDownIn;
        internal static readonly string EventIdStepUpIn;
        internal static readonly string EventIdStepDownIn;

        /// <summary>
        /// Identifiers of the combined step events and the three recall events; like the rest, they
        /// are only assigned in the static constructor.
        /// </summary>
        internal static readonly string EventIdStepDownAndOffIn;
        internal static readonly string EventIdOnAndStepUpIn;
        internal static readonly string EventIdRecallLastActiveLevelIn;
        internal static readonly string EventIdRecallMinLevelIn;
        internal static readonly string EventIdRecallMaxLevelIn;
        #endregion

        #region Types

        /// <summary>
        /// Built at the very end of the static constructor, after every descriptor below exists.
        /// The ballast factory passes it both to its base and to each block it creates.
        /// </summary>
        internal static readonly IBlockType Type;

        #endregion

        #region Descriptors

        /// <summary>
        /// Each interchangeable input pairs an Int64 port with a block property under the same
        /// identifier. Its last constructor argument marks it as Property or Port.
        /// </summary>
        internal static readonly Descriptors.InterchangeableInputDescriptor BallastColorControlModeIn;

        internal static readonly Descriptors.InterchangeableInputDescriptor BallastDimmingCurveIn;

        internal static readonly Descriptors.InterchangeableInputDescriptor AddressTypeIn;

        internal static readonly Descriptors.InterchangeableInputDescriptor AddressIn;

        /// <summary>
        /// Luminance, hue and saturation take double values; colour temperature, scene number, fade
        /// time and fade rate take Int64 values. All are passive inputs.
        /// </summary>
        internal static readonly Descriptors.DoublePortDescriptor ArcValueIn;

        internal static readonly Descriptors.DoublePortDescriptor HueValueIn;

        internal static readonly Descriptors.DoublePortDescriptor SaturationValueIn;

        internal static readonly Descriptors.Int64PortDescriptor ColorTemperatureIn;

        internal static readonly Descriptors.Int64PortDescriptor SceneNumberIn;

        internal static readonly Descriptors.Int64PortDescriptor FadeTimeValueIn;

        internal static readonly Descriptors.Int64PortDescriptor FadeRateValueIn;

        /// <summary>
        /// Event inputs carry only an identifier and a display name; no value type or port mode is
        /// given for them.
        /// </summary>
        internal static readonly Descriptors.EventInPortDescriptor OffIn;

        internal static readonly Descriptors.EventInPortDescriptor UpIn;

        internal static readonly Descriptors.EventInPortDescriptor DownIn;

        internal static readonly Descriptors.EventInPortDescriptor StepUpIn;

        internal static readonly Descriptors.EventInPortDescriptor StepDownIn;

        internal static readonly Descriptors.EventInPortDescriptor StepDownAndOffIn;

        internal static readonly Descriptors.EventInPortDescriptor OnAndStepUpIn;

        internal static readonly Descriptors.EventInPortDescriptor RecallLastActiveLevelIn;

        internal static readonly Descriptors.EventInPortDescriptor RecallMinLevelIn;

        internal static readonly Descriptors.EventInPortDescriptor RecallMaxLevelIn;
        #endregion

        /// <summary>
        /// Static constructs the DALI ballast block.
        /// </summary>
        static DaliLineBallastBlock()
        {
            #region Port IDs

            // Static readonly fields stay null until assigned, so these identifiers must come
            // before the descriptors that are built from them further down.
            PortIdColorControlModeIn = "ColorControlModeIn";
            PortIdAddressTypeIn = "AddressTypeIn";
            PortIdAddressIn = "AddressIn";
            PortIdBallastDimmingCurveIn = "BallastDimmingCurveIn";
            PortIdArcValueIn = "ArcValueIn";
            PortIdHueValueIn = "HueValueIn";
            PortIdSaturationValueIn = "SaturationValueIn";
            PortIdColorTemperatureIn = "ColorTemperatureIn";
            PortIdSceneNumberIn = "SceneNumberIn";
            PortIdFadeTimeIn = "FadeTimeIn";
            PortIdFadeRateIn = "FadeRateIn";

            EventIdOffIn = "OffIn";
            EventIdUpIn = "UpIn";
            EventIdDownIn = "DownIn";
            EventIdStepUpIn = "StepUpIn";
            EventIdStepDownIn = "StepDownIn";
            EventIdStepDownAndOffIn = "StepDownAndOffIn";
            EventIdOnAndStepUpIn = "OnAndStepUpIn";
            EventIdRecallLastActiveLevelIn = "RecallLastActiveLevelIn";
            EventIdRecallMinLevelIn = "RecallMinLevelIn";
            EventIdRecallMaxLevelIn = "RecallMaxLevelIn";
            #endregion

            #region Descriptors

            // Colour control mode defaults to ColorRgb as a property. Its description documents 0
            // as RGB and 1 as RGBW, the numbers a user would send on the Int64 port side.
            BallastColorControlModeIn = new Descriptors.InterchangeableInputDescriptor(
                new Descriptors.Int64PortDescriptor(
                    PortIdColorControlModeIn,
                    "Color Control Mode",
                    PortDirection.In,
                    AllowedPortModes.Passive
                ),
                new Descriptors.EnumBlockPropertyDescriptor<DaliBallastColorControlMode>(
                    PortIdColorControlModeIn,
                    "Color Control Mode",
                    DaliBallastColorControlMode.ColorRgb,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "Color Control Mode:" +
                    "\n0 -> RGB" +
                    "\nGenerates RGB color DALI commands." +
                    "\n1 -> RGBW" +
                    "\nGenerates RGBW color DALI commands."
                ),
                InterchangeableInputType.Property
            );

            // Dimming curve defaults to Logarithmic. The description documents 0 for logarithmic
            // and 1 for linear.
            BallastDimmingCurveIn = new Descriptors.InterchangeableInputDescriptor(
                new Descriptors.Int64PortDescriptor(
                    PortIdBallastDimmingCurveIn,
                    "Dimming Curve",
                    PortDirection.In,
                    AllowedPortModes.Passive
                ),
                new Descriptors.EnumBlockPropertyDescriptor<DaliBallastDimmingCurveType>(
                    PortIdBallastDimmingCurveIn,
                    "Dimming Curve",
                    DaliBallastDimmingCurveType.Logarithmic,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "Dimming curve:" +
                    "\n0 -> Logarithmic" +
                    "\n1 -> Linear"
                ),
                InterchangeableInputType.Property
            );

            // Address type defaults to Broadcast. The description lists 0 for single, 1 for group
            // and 2 for broadcast, which sets how the Address input below is to be read.
            AddressTypeIn = new Descriptors.InterchangeableInputDescriptor(
                new Descriptors.Int64PortDescriptor(
                    PortIdAddressTypeIn,
                    "Address Type",
                    PortDirection.In,
                    AllowedPortModes.Passive
                ),
                new Descriptors.EnumBlockPropertyDescriptor<DaliBallastAddressType>(
                    PortIdAddressTypeIn,
                    "Address Type",
                    DaliBallastAddressType.Broadcast,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "defines the current address mode of the block, eg. single device by short address, by group address or all by broadcast." +
                    "\n0 -> Single" +
                    "\n1 -> Group" +
                    "\n2 -> Broadcast"
                ),
                InterchangeableInputType.Property
            );

            // Address is the only one of the four interchangeable inputs marked Port, and its
            // property default is 0. By its description, the value is a ballast address in 0..63
            // or a group address in 0..15, depending on the address type; nothing here checks that
            // range.
            AddressIn = new Descriptors.InterchangeableInputDescriptor(
                new Descriptors.Int64PortDescriptor(
                    PortIdAddressIn,
                    "Address",
                    PortDirection.In,
                    AllowedPortModes.Passive
                ),
                new Descriptors.Int64BlockPropertyDescriptor(
                    PortIdAddressIn,
                    "Address",
                    0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "Ballast Address: 0..63, Group Address 0..15"
                ),
                InterchangeableInputType.Port
            );

            // The identifier speaks of an arc value, while the designer shows this port as
            // "Luminance".
            ArcValueIn = new Descriptors.DoublePortDescriptor(
                PortIdArcValueIn,
                "Luminance",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            HueValueIn = new Descriptors.DoublePortDescriptor(
                PortIdHueValueIn,
                "Hue",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            SaturationValueIn = new Descriptors.DoublePortDescriptor(
                PortIdSaturationValueIn,
                "Saturation",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            // Colour temperature is an Int64 input; no unit or range is given here.
            ColorTemperatureIn = new Descriptors.Int64PortDescriptor(
                PortIdColorTemperatureIn,
                "Temperature",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            SceneNumberIn = new Descriptors.Int64PortDescriptor(
                PortIdSceneNumberIn,
                "Scene Number",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            // Fade time and fade rate are separate Int64 inputs with their own identifiers,
            // FadeTimeIn and FadeRateIn.
            FadeTimeValueIn = new Descriptors.Int64PortDescriptor(
                PortIdFadeTimeIn,
                "Fade Time",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            FadeRateValueIn = new Descriptors.Int64PortDescriptor(
                PortIdFadeRateIn,
                "Fade Rate",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            // Each event descriptor below pairs an EventId field with its display name.
            OffIn = new Descriptors.EventInPortDescriptor(
                EventIdOffIn,
                "Off"
            );

            UpIn = new Descriptors.EventInPortDescriptor(
                EventIdUpIn,
                "Up"
            );

            DownIn = new Descriptors.EventInPortDescriptor(
                EventIdDownIn,
                "Down"
            );

            StepUpIn = new Descriptors.EventInPortDescriptor(
                EventIdStepUpIn,
                "Step Up"
            );

            StepDownIn = new Descriptors.EventInPortDescriptor(
                EventIdStepDownIn,
                "Step Down"
            );

            StepDownAndOffIn = new Descriptors.EventInPortDescriptor(
                EventIdStepDownAndOffIn,
                "Step Down And Off"
            );

            OnAndStepUpIn = new Descriptors.EventInPortDescriptor(
                EventIdOnAndStepUpIn,
                "On And Step Up"
            );

            // The display text itself warns users that this event works only on DALI2 ballasts.
            RecallLastActiveLevelIn = new Descriptors.EventInPortDescriptor(
                EventIdRecallLastActiveLevelIn,
                "Recall Last Active Level, works only on DALI2 ballasts!"
            );

            RecallMinLevelIn = new Descriptors.EventInPortDescriptor(
                EventIdRecallMaxLevelIn,
                "Recall Min Level"
            );

            RecallMaxLevelIn = new Descriptors.EventInPortDescriptor(
                EventIdRecallMinLevelIn,
                "Recall Max Level"
            );

            // These are the fixed inputs handed to BlockType: seven value ports followed by ten
            // event ports. The four interchangeable inputs are left out of this array and passed
            // separately.
            var inputPorts = new Descriptors.PortDescriptor[]
            {
                ArcValueIn,
                HueValueIn,
                SaturationValueIn,
                ColorTemperatureIn,
                SceneNumberIn,
                FadeTimeValueIn,
                FadeRateValueIn,
                OffIn,
                UpIn,
                DownIn,
                StepUpIn,
                StepDownIn,
                StepDownAndOffIn,
                OnAndStepUpIn,
                RecallLastActiveLevelIn,
                RecallMinLevelIn,
                RecallMaxLevelIn,
            };

            // The block has no plain properties. In this class, its only property descriptors come
            // with the interchangeable inputs.
            var properties = new Descriptors.BlockPropertyDescriptor[] {};



            // Every value port gets PortInputValuesUnqueuedAttribute, both the seven plain ones
            // and the port side of each interchangeable input; the ten event ports get none.
            ArcValueIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            HueValueIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            SaturationValueIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ColorTemperatureIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            SceneNumberIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            FadeTimeValueIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            FadeRateValueIn.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // The attribute goes on the PortDescriptor of each interchangeable input; the property
            // descriptor of the pair is left without it.
            BallastColorControlModeIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            BallastDimmingCurveIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            AddressTypeIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            AddressIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // The four interchangeable inputs: colour control mode, dimming curve, address type
            // and address.
            var interchangeableInputs = new[]
            {
                BallastColorControlModeIn,
                BallastDimmingCurveIn,
                AddressTypeIn,
                AddressIn
            };
            #endregion

            // Creates the block type with identifier "DaliBallastLine" and display name "DALI
            // Ballast Line". It has to run after all descriptors and attributes above are in
            // place, since it receives them in its arrays.
            Type = new BlockType(
                "DaliBallastLine",
                "DALI Ballast Line",
                false,
                inputPorts,
                properties,
                interchangeableInputs);
        }
    }
}
