/*
 * Describes one command for a group of lights as an immutable value: a type from the nested enum,
 * the target group id, and whatever extra data that type needs. Each constructor fills a different
 * subset of the readonly fields, and every field it skips keeps its default (empty Guid, 0, false
 * or null). Readers must therefore know which overload built a command before trusting a field.
 * The single numeric payload is stored as a uint and read back through byte, short or uint views.
 * A static helper turns the type into its name for text output.
 */
using System;

using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali
{
    public class DaliInstantGroupCommand
    {
        /// <summary>
        /// Only the first two members have explicit numbers, so the members run consecutively from
        /// 0 to 25. Inserting or reordering a member shifts every later number.
        /// </summary>
        public enum GroupCommandType
        {
            StdInitializeGroupValues = 0,

            StdSetArcValue = 1,
            StdSetFadeTime,
            StdSetFadeRate,

            StdOn,
            StdOff,
            StdUp,
            StdDown,
            StdStepUp,
            StdStepDown,
            StdStepDownAndOff,
            StdOnAndStepUp,
            StdRecallMaxLevel,
            StdRecallMinLevel,
            StdRecallLastActiveLevel,
            StdGoToScene,

            StdToggleOnOff,
            StdToggleFadeUpDownStartByDirection,
            StdToggleFadeUpDownStartByLimit,
            StdToggleFadeUpDownStop,

            StdDirectArcValue,
            StdRampArcValue,

            StdSetDaylightHarvestingId,

            StdIdentifyDevices,

            StdDt8SetColorTemperature,
            StdDt8SetColorHsl
        }

        public readonly Guid GroupId;
        public readonly GroupCommandType CommandType;
        public readonly DaliBallastDimmingCurveType DimmingCurveType;
        public readonly Guid ReferenceBallastId;
        public readonly double RampGradient;

        /// <summary>
        /// Only the first two constructors set this, and both default it to true; every other
        /// overload leaves it false.
        /// </summary>
        public readonly bool StopCurrentGroupJob;

        /// <summary>
        /// Set only by the scene overload, so a 0 here does not by itself show that scene 0 was
        /// requested.
        /// </summary>
        public readonly byte SceneNo;

        /// <summary>
        /// Set by the overload with the ramp gradient and by the (groupId, daylightHarvestingId,
        /// commandType) overload; 0 otherwise.
        /// </summary>
        public readonly UInt32 DaylightHarvestingId;

        public readonly DaliInitialGroupValues InitialGroupValues;

        /// <summary>
        /// The shared numeric payload behind the Value* properties; overloads without a value
        /// argument leave it 0.
        /// </summary>
        private readonly uint rawValue;

        /// <summary>
        /// new Guid() equals Guid.Empty, so an omitted reference ballast yields the empty Guid.
        /// RampGradient, SceneNo and DaylightHarvestingId stay 0 and InitialGroupValues stays null.
        /// </summary>
        public DaliInstantGroupCommand(Guid groupId, GroupCommandType commandType, UInt32 value, Guid referenceBallastId = new Guid(), bool stopCurrentGroupJob = true)
        {
            GroupId = groupId;
            CommandType = commandType;
            rawValue = value;
            ReferenceBallastId = referenceBallastId;
            StopCurrentGroupJob = stopCurrentGroupJob;
        }

        /// <summary>
        /// The only overload that sets RampGradient; it carries the raw value and the daylight
        /// harvesting id together.
        /// </summary>
        public DaliInstantGroupCommand(Guid groupId, GroupCommandType commandType, UInt32 value, Guid referenceBallastId, double rampGradient, UInt32 daylightHarvestingId, bool stopCurrentGroupJob = true)
        {
            GroupId = groupId;
            CommandType = commandType;
            rawValue = value;
            RampGradient = rampGradient;
            ReferenceBallastId = referenceBallastId;
            StopCurrentGroupJob = stopCurrentGroupJob;
            DaylightHarvestingId = daylightHarvestingId;
        }

        /// <summary>
        /// Takes no value argument, so rawValue stays 0 and StopCurrentGroupJob stays false.
        /// </summary>
        public DaliInstantGroupCommand(Guid groupId, GroupCommandType commandType, Guid referenceBallastId, DaliInitialGroupValues initialGroupValues)
        {
            GroupId = groupId;
            CommandType = commandType;
            ReferenceBallastId = referenceBallastId;
            InitialGroupValues = initialGroupValues;
        }

        /// <summary>
        /// Unlike the first two overloads, this one leaves StopCurrentGroupJob false.
        /// </summary>
        public DaliInstantGroupCommand(Guid groupId, GroupCommandType commandType, UInt32 value, Guid referenceBallastId, byte sceneNo)
        {
            GroupId = groupId;
            ReferenceBallastId = referenceBallastId;
            CommandType = commandType;
            rawValue = value;
            SceneNo = sceneNo;
        }

        /// <summary>
        /// This overload, the next one and the first one all take a Guid, a type and a uint, in
        /// different orders. Argument order alone decides whether the number lands in
        /// DaylightHarvestingId or in rawValue.
        /// </summary>
        public DaliInstantGroupCommand(Guid groupId, UInt32 daylightHarvestingId, GroupCommandType commandType)
        {
            GroupId = groupId;
            CommandType = commandType;
            DaylightHarvestingId = daylightHarvestingId;
        }

        /// <summary>
        /// Sets only the group, type and raw value. ReferenceBallastId stays empty and
        /// StopCurrentGroupJob false, unlike the first overload, which takes the same arguments in
        /// another order.
        /// </summary>
        public DaliInstantGroupCommand(GroupCommandType commandType, Guid groupId, UInt32 value)
        {
            GroupId = groupId;
            CommandType = commandType;
            rawValue = value;
        }

        /// <summary>
        /// Keeps the low 8 bits of the payload: 0x1234 gives 0x34 (52), and the higher bits are
        /// dropped silently.
        /// </summary>
        public byte ValueAsByte => (byte)(ValueAsUint & 0xff);

        /// <summary>
        /// Keeps the low 16 bits and reads them as signed. 0x1234 gives 4660, but 0xFFFF gives -1
        /// in the default unchecked context, so payloads of 0x8000 and above come out negative.
        /// </summary>
        public short ValueAsShort => (short)(ValueAsUint & 0xffff);

        public uint ValueAsUint => rawValue;

        /// <summary>
        /// Maps each declared member to its own name through an explicit switch. A value outside
        /// the declared members, such as an integer 99 cast to the enum, falls to the default and
        /// returns an empty string rather than throwing. A newly added member also returns empty
        /// until it gets its own case.
        /// </summary>
        public static String GroupCommandTypeToString(GroupCommandType commandType)
        {
            String groupCommandTypeString;

            switch (commandType)
            {
                case (GroupCommandType.StdInitializeGroupValues):
                    groupCommandTypeString = "StdInitializeGroupValues";
                    break;
                case (GroupCommandType.StdSetArcValue):
                    groupCommandTypeString = "StdSetArcValue";
                    break;
                case (GroupCommandType.StdSetFadeTime):
                    groupCommandTypeString = "StdSetFadeTime";
                    break;
                case (GroupCommandType.StdSetFadeRate):
                    groupCommandTypeString = "StdSetFadeRate";
                    break;
                case (GroupCommandType.StdOn):
                    groupCommandTypeString = "StdOn";
                    break;
                case (GroupCommandType.StdOff):
                    groupCommandTypeString = "StdOff";
                    break;
                case (GroupCommandType.StdUp):
                    groupCommandTypeString = "StdUp";
                    break;
                case (GroupCommandType.StdDown):
                    groupCommandTypeString = "StdDown";
                    break;
                case (GroupCommandType.StdStepUp):
                    groupCommandTypeString = "StdStepUp";
                    break;
                case (GroupCommandType.StdStepDown):
                    groupCommandTypeString = "StdStepDown";
                    break;
                case (GroupCommandType.StdStepDownAndOff):
                    groupCommandTypeString = "StdStepDownAndOff";
                    break;
                case (GroupCommandType.StdOnAndStepUp):
                    groupCommandTypeString = "StdOnAndStepUp";
                    break;
                case (GroupCommandType.StdRecallMaxLevel):
                    groupCommandTypeString = "StdRecallMaxLevel";
                    break;
                case (GroupCommandType.StdRecallMinLevel):
                    groupCommandTypeString = "StdRecallMinLevel";
                    break;
                case (GroupCommandType.StdRecallLastActiveLevel):
                    groupCommandTypeString = "StdRecallLastActiveLevel";
                    break;
                case (GroupCommandType.StdGoToScene):
                    groupCommandTypeString = "StdGoToScene";
                    break;
                case (GroupCommandType.StdToggleOnOff):
                    groupCommandTypeString = "StdToggleOnOff";
                    break;
                case (GroupCommandType.StdToggleFadeUpDownStartByDirection):
                    groupCommandTypeString = "StdToggleFadeUpDownStartByDirection";
                    break;
                case (GroupCommandType.StdToggleFadeUpDownStartByLimit):
                    groupCommandTypeString = "StdToggleFadeUpDownStartByLimit";
                    break;
                case (GroupCommandType.StdToggleFadeUpDownStop):
                    groupCommandTypeString = "StdToggleFadeUpDownStop";
                    break;
                case (GroupCommandType.StdDirectArcValue):
                    groupCommandTypeString = "StdDirectArcValue";
                    break;
                case (GroupCommandType.StdRampArcValue):
                    groupCommandTypeString = "StdRampArcValue";
                    break;
                case (GroupCommandType.StdSetDaylightHarvestingId):
                    groupCommandTypeString = "StdSetDaylightHarvestingId";
                    break;
                case (GroupCommandType.StdIdentifyDevices):
                    groupCommandTypeString = "StdIdentifyDevices";
                    break;
                case (GroupCommandType.StdDt8SetColorTemperature):
                    groupCommandTypeString = "StdDt8SetColorTemperature";
                    break;
                case (GroupCommandType.StdDt8SetColorHsl):
                    groupCommandTypeString = "StdDt8SetColorHsl";
                    break;
                default:
                    groupCommandTypeString = "";
                    break;
            }

            return groupCommandTypeString;
        }
    }
}
