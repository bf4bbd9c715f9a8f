/*
 * Defines the base for a single bus command frame of up to three bytes, plus static helpers that
 * build address, instance and channel bytes and read short addresses back out of query replies. A
 * subclass fills the frame through the byte-alias properties, which all index the one Data array.
 * The address and instance helpers store their outcome in IsValid, so the last helper called
 * decides whether the command counts as valid. Each instance takes a process-wide rising id from a
 * static counter when it is built. Dispose drops the Data array, and no byte property can be used
 * after that.
 */
using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands
{
    /// <summary>
    /// Holds the frame bytes and the state a sender tracks for them: whether a reply is expected,
    /// resend counters, priority and timestamp. BitCount decides how many of the three bytes belong
    /// to the frame.
    /// </summary>
    internal abstract class DaliCommand : IDisposable
    {
        #region members

        /// <summary>
        /// OsmStandardCommand, OsmStandardData1 and OsmExtendedCommand all equal 192, so code
        /// comparing raw bytes cannot tell them apart by value alone.
        /// </summary>
        public const byte OsmStandardCommand = 192;
        public const byte OsmStandardData1 = 192;
        public const byte OsmSpecialCommand = 128;
        public const byte OsmSpecialData1 = 255;
        public const byte OsmExtendedCommand = 192;
        /// <summary>
        /// Version and bit-count values are passed to the constructor as protocolVersion and
        /// bitCount. StdBitCount is also the threshold GetCommandHexString uses to decide whether
        /// Data2 is printed.
        /// </summary>
        public const byte StdVersion1 = 0;
        public const byte StdVersion2 = 1;
        public const byte StdBitCount = 16;
        public const byte InpVersion1 = 0;
        public const byte InpBitCount = 24;
        public const byte OsmVersion1 = 0;
        public const byte OsmBitCount = 24;

        /// <summary>
        /// Shared by every instance. GetNewCommandId increments it before returning, so the first
        /// id handed out is 1.
        /// </summary>
        private static uint _lastCommandId;

        /// <summary>
        /// Selects the address encoding that GetAddressByte applies. It is fixed for the object's
        /// lifetime.
        /// </summary>
        internal readonly DaliProtocolType ProtocolType;
        /// <summary>
        /// Set at construction. It decides IsQuery and its two variants, and whether IsTimeoutError
        /// can ever become true.
        /// </summary>
        private readonly QueryMode _queryMode;
        /// <summary>
        /// Backing fields for the resend counters. Their setters clamp negative values to zero, so
        /// these fields never hold a value below 0.
        /// </summary>
        private int _resendQueryCountDown;
        private int _resendCommandCountDown;
        /// <summary>
        /// Stays false for plain commands, because the IsTimeoutError setter ignores writes when
        /// the mode is Command.
        /// </summary>
        private bool _timeoutError;
        /// <summary>
        /// Guards Dispose, so the second and later calls return early.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Index 0 holds the opcode and indexes 1 and 2 hold address or instance bytes, depending
        /// on the protocol. Every byte property indexes this array. A replacement array shorter
        /// than three elements makes those properties throw IndexOutOfRangeException, and after
        /// Dispose the array is null.
        /// </summary>
        public byte[] Data { get; set; } = new byte[3];
        /// <summary>
        /// Public flags with no logic in this class. The constructor sets both to false, and other
        /// code reads and writes them directly.
        /// </summary>
        public bool IsCommandError;
        public bool DoStopSequenceOnNoAnswer;

        #endregion

        #region enums

        /// <summary>
        /// DALI-2 input device command types
        /// </summary>
        internal enum DaliInpGenericCommandType : byte
        {
            // command group 0
            IdentifyDevice = 0x00,
            ResetPowerCycleSeen = 0x01,

            // command group 1
            Reset = 0x10,
            ResetMemoryBankByDtr0 = 0x11,
            SetShortAddressByDtr0 = 0x14,
            EnableWriteMemory = 0x15,
            EnableApplicationController = 0x16,
            DisableApplicationController = 0x17,
            SetOperatingModeByDtr0 = 0x18,
            AddToDeviceGroups0_15ByDtr2Dtr1 = 0x19,
            AddToDeviceGroups16_31ByDtr2Dtr1 = 0x1A,
            RemoveFromDeviceGroups0_15ByDtr2Dtr1 = 0x1B,
            RemoveFromDeviceGroups16_31ByDtr2Dtr1 = 0x1C,
            StartQuiescentMode = 0x1D,
            StopQuiescentMode = 0x1E,
            EnablePowerCycleNotification = 0x1F,
            DisablePowerCycleNotification = 0x20,
            SavePersistentVariables = 0x21,

            // command group 2
            QueryDeviceStatus = 0x30,
            QueryApplicationControllerError = 0x31,
            QueryInputDeviceError = 0x32,
            QueryMissingShortAddress = 0x33,
            QueryVersionNumber = 0x34,
            QueryNumberOfInstances = 0x35,
            QueryContentDtr0 = 0x36,
            QueryContentDtr1 = 0x37,
            QueryContentDtr2 = 0x38,
            QueryRandomAddressH = 0x39,
            QueryRandomAddressM = 0x3a,
            QueryRandomAddressL = 0x3b,
            ReadMemoryLocationByDtr1Dtr0 = 0x3c,
            QueryApplicationControllerEnabled = 0x3d,
            QueryOperatingMode = 0x3e,
            QueryManufacturerSpecificMode = 0x3f,
            QueryQuiescentMode = 0x40,
            QueryDeviceGroups0_7 = 0x41,
            QueryDeviceGroups8_15 = 0x42,
            QueryDeviceGroups16_23 = 0x43,
            QueryDeviceGroups24_31 = 0x44,
            QueryPowerCycleNotification = 0x45,
            QueryDeviceCapabilities = 0x46,
            QueryExtendedVersionNumberByDtr0 = 0x47,
            QueryResetState = 0x48,
            QueryApplicationControllerAlwaysActive = 0x49,

            // command group 3
            SetEventPriorityByDtr0 = 0x61,
            EnableInstance = 0x62,
            DisableInstance = 0x63,
            SetPrimaryInstanceGroupByDtr0 = 0x64,
            SetInstanceGroup1ByDtr0 = 0x65,
            SetInstanceGroup2ByDtr0 = 0x66,
            SetEventSchemeByDtr0 = 0x67,
            SetEventFilterByDtr0Dtr1Dtr2 = 0x68,

            // command group 4
            QueryInstanceType = 0x80,
            QueryResolution = 0x81,
            QueryInstanceError = 0x82,
            QueryInstanceStatus = 0x83,
            QueryEventPriority = 0x84,
            QueryInstanceEnabled = 0x86,
            QueryPrimaryInstanceGroup = 0x88,
            QueryInstanceGroup1 = 0x89,
            QueryInstanceGroup2 = 0x8a,
            QueryEventScheme = 0x8b,
            QueryInputValue = 0x8c,
            QueryInputValueLatch = 0x8d,
            QueryFeatureType = 0x8e,
            QueryNextFeatureType = 0x8f,
            QueryEventFilter0_7 = 0x90,
            QueryEventFilter8_15 = 0x91,
            QueryEventFilter16_23 = 0x92
        }

        /// <summary>
        /// Some values, such as 0x10 and 0x11, coincide with members of DaliInpGenericCommandType.
        /// Only the enum type, not the byte, tells these commands apart.
        /// </summary>
        internal enum DaliInpAbsoluteCommandType : byte
        {
            SetReportTimerByDtr0 = 0x10,
            SetDeadtimeTimerByDtr0 = 0x11,
            QueryDeadtimeTimer = 0x1D,
            QueryReportTimer = 0x1E,
            QuerySwitch = 0x1F
        }

        /// <summary>
        /// These start at 0x00, the same numbers as IdentifyDevice and ResetPowerCycleSeen in the
        /// generic input enum. Once both are cast to byte they overlap and cannot be told apart.
        /// </summary>
        internal enum DaliInpPushButtonCommandType : byte
        {
            SetShortTimerByDtr0 = 0x00,
            SetDoubleTimerByDtr0 = 0x01,
            SetRepeatTimerByDtr0 = 0x02,
            SetStuckTimerByDtr0 = 0x03,
            QueryShortTimer = 0x0A,
            QueryShortTimerMin = 0x0B,
            QueryDoubleTimer = 0x0C,
            QueryDoubleTimerMin = 0x0D,
            QueryRepeatTimer = 0x0E,
            QueryStuckTimer = 0x0F
        }

        /// <summary>
        /// Occupies the 0x20-0x2F block. Its 0x20 and 0x21 coincide with the generic
        /// DisablePowerCycleNotification and SavePersistentVariables.
        /// </summary>
        internal enum DaliInpOccupancySensorCommandType : byte
        {
            CatchMovement = 0x20,
            SetHoldTimerByDtr0 = 0x21,
            SetReportTimerByDtr0 = 0x22,
            SetDeadtimeTimerByDtr0 = 0x23,
            CancelHoldTimer = 0x24,
            QueryDeadtimeTimer = 0x2C,
            QueryHoldTimer = 0x2D,
            QueryReportTimer = 0x2E,
            QueryCatching = 0x2F
        }

        /// <summary>
        /// Occupies 0x30-0x3F, overlapping generic input queries such as QueryDeviceStatus at 0x30.
        /// </summary>
        internal enum DaliInpLightSensorCommandType : byte
        {
            SetReportTimerByDtr0 = 0x30,
            SetHysteresisByDtr0 = 0x31,
            SetDeadtimeTimerByDtr0 = 0x32,
            SetHysteresisMinByDtr0 = 0x33,
            QueryHysteresisMin = 0x3c,
            QueryDeadtimeTimer = 0x3d,
            QueryReportTimer = 0x3e,
            QueryHysteresis = 0x3f
        }

        /// <summary>
        /// Each member is a 24-bit value held in a uint, so it spans all three frame bytes instead
        /// of one. In every member the low byte is zero.
        /// </summary>
        internal enum DaliInpSpecialCommandType : uint
        {
            Terminate = 0xC10000,
            Initialise = 0xC10100,
            Randomise = 0xC10200,
            Compare = 0xC10300,
            Withdraw = 0xC10400,
            SearchAddressH = 0xC10500,
            SearchAddressM = 0xC10600,
            SearchAddressL = 0xC10700,
            ProgramShortAddress = 0xC10800,
            VerifyShortAddress = 0xC10900,
            QueryShortAddress = 0xC10A00,
            WriteMemoryLocationByDtr1Dtr0 = 0xC12000,
            WriteMemoryLocationNoReplyByDtr1Dtr0 = 0xC12100,
            Dtr0 = 0xC13000,
            Dtr1 = 0xC13100,
            Dtr2 = 0xC13200,
            SendTestFrame = 0xC13300,
            DirectWriteMemory = 0xC50000,
            Dtr0Dtr1 = 0xC70000,
            Dtr1Dtr2 = 0xC90000
        }

        /// <summary>
        /// DALI-2 output device command types
        /// </summary>
        internal enum DaliOsmGenericCommandType : byte
        {
            /// <summary>
            /// The query block mirrors several DaliStdGenericCommandType numbers, for example
            /// QueryVersionNumber at 0x97 and QueryContentDtr0 at 0x98.
            /// </summary>
            IdentifyDevices = 0x0c,
            IdentifySelectedDevice = 0x0d,
            Reset = 0x20,
            DeliveryReset = 0x21,
            EnableSignal = 0x27,
            DisableSignal = 0x28,
            StartQuiescentMode = 0x29,
            StopQuiescentMode = 0x2a,
            StoreDtrAsShortAddress = 0x80,
            EnableWriteMemory = 0x81,
            QueryStatus = 0x90,
            QueryDeviceError = 0x91,
            QuerySignalGenerationEnabled = 0x93,
            QueryQuiescentModeEnabled = 0x94,
            QueryInTheLoop = 0x95,
            QueryMissingShortAddress = 0x96,
            QueryVersionNumber = 0x97,
            QueryContentDtr0 = 0x98,
            QueryPlugAndPlayType = 0x99,
            QueryChannelSize = 0x9a,
            QueryMasterResolution = 0x9b,
            QueryContentDtr1 = 0x9c,
            QueryContentDtr2 = 0x9d,
            QueryConfigurationFeatureHigh = 0x9e,
            QueryConfigurationFeatureLow = 0x9f,
            QueryEventHigh = 0xa0,
            QueryEventLow = 0xa1,
            QueryRandomAddressH = 0xc2,
            QueryRandomAddressM = 0xc3,
            QueryRandomAddressL = 0xc4,
            ReadMemoryLocation = 0xc5
        }

        /// <summary>
        /// DALI-2 output device channel command types
        /// </summary>
        internal enum DaliOsmChannelCommandType : byte
        {
            /// <summary>
            /// Shares 0xC1-0xC5 with output generic values such as QueryRandomAddressH at 0xC2 and
            /// ReadMemoryLocation at 0xC5. Only the enum in use gives the byte its meaning.
            /// </summary>
            QueryChannelInputValueHigh = 0xC1,
            QueryChannelInputValueLow = 0xC2,
            SetChannelDisplayValue = 0xC3,
            QueryChannelDisplayValue = 0xC4,
            StoreChannelConfigurationIdFromDtr0Dtr1 = 0xC5,
            QueryChannelConfigurationIdToDtr0Dtr1 = 0xC6,
            QueryChannelPlugAndPlayType = 0xC7,
            QueryChannelResolution = 0xC8,
            QueryChannelConfigurationFeatureToDtr0 = 0xC9,
            QueryChannelState = 0xCA,
            QueryChannelActiveMode = 0xCB,
            QueryChannelSignalMode = 0xCC,
            QueryChannelInputInTheLoop = 0xCD,
            ChannelEnableActiveMode = 0xCE,
            ChannelDisableActiveMode = 0xCF,
            EnableChannelSignalMode = 0xD0,
            DisableChannelSignalMode = 0xD1
        }

        /// <summary>
        /// DALI-2 output device special(no address byte required) command types
        /// </summary>
        internal enum DaliOsmSpecialCommandType : byte
        {
            /// <summary>
            /// Every member is odd, and where names match DaliStdSpecialCommandType the values are
            /// equal. PhysicalSelection at 0xBD has no counterpart in that set.
            /// </summary>
            Terminate = 0xA1,
            Dtr0 = 0xA3,
            Initialise = 0xA5,
            Randomise = 0xA7,
            Compare = 0xA9,
            Withdraw = 0xAB,
            SearchAddressH = 0xB1,
            SearchAddressM = 0xB3,
            SearchAddressL = 0xB5,
            ProgramShortAddress = 0xB7,
            VerifyShortAddress = 0xB9,
            QueryShortAddress = 0xBB,
            PhysicalSelection = 0xBD,
            Dtr1 = 0xC3,
            Dtr2 = 0xC5,
            WriteMemoryLocation = 0xC7        
        }

        /// <summary>
        /// DALI standard special(no address byte required) command types
        /// </summary>
        internal enum DaliStdSpecialCommandType : byte
        {
            /// <summary>
            /// Ping at 0xAD, EnableDeviceType at 0xC1 and WriteMemoryLocationNoReply at 0xC9 exist
            /// only in this set, not in the output-device special set.
            /// </summary>
            Terminate = 0xA1,
            Dtr0 = 0xA3,
            Initialise = 0xA5,
            Randomise = 0xA7,
            Compare = 0xA9,
            Withdraw = 0xAB,
            Ping = 0xAD,
            SearchAddressH = 0xB1,
            SearchAddressM = 0xB3,
            SearchAddressL = 0xB5,
            ProgrammShortAddress = 0xB7,
            VerifyShortAddress = 0xB9,
            QueryShortAddress = 0xBB,
            EnableDeviceType = 0xC1,
            Dtr1 = 0xC3,
            Dtr2 = 0xC5,
            WriteMemoryLocation = 0xC7,
            WriteMemoryLocationNoReply = 0xC9
        }

        /// <summary>
        /// DALI standard fade time definition.
        /// </summary>
        internal enum DaliStdFadeTime : byte
        {
            /// <summary>
            /// Sixteen codes, 0x00-0x0F. GetStdFadeTimeInMs uses FadeTime0 and FadeTime90P5 as its
            /// clamp bounds, so members added past 0x0F would not widen the accepted range.
            /// </summary>
            FadeTime0 = 0x00,
            FadeTime0P7 = 0x01,
            FadeTime1 = 0x02,
            FadeTime1P4 = 0x03,
            FadeTime2 = 0x04,
            FadeTime2P8 = 0x05,
            FadeTime4 = 0x06,
            FadeTime5P7 = 0x07,
            FadeTime8 = 0x08,
            FadeTime11P3 = 0x09,
            FadeTime16 = 0x0A,
            FadeTime22P6 = 0x0B,
            FadeTime32 = 0x0C,
            FadeTime45P3 = 0x0D,
            FadeTime64 = 0x0E,
            FadeTime90P5 = 0x0F
        }

        /// <summary>
        /// DALI standard fade rate definition
        /// </summary>
        internal enum DaliStdFadeRate : byte
        {
            /// <summary>
            /// The byte value is used directly as an index into DaliGeneric.DaliStdFadeRates by
            /// both fade-rate calculators. Renumbering a member therefore selects a different table
            /// entry.
            /// </summary>
            FadeRateMax = 0x00,
            FadeRate358 = 0x01,
            FadeRate253 = 0x02,
            FadeRate179 = 0x03,
            FadeRate126 = 0x04,
            FadeRate89 = 0x05,
            FadeRate63 = 0x06,
            FadeRate45 = 0x07,
            FadeRate32 = 0x08,
            FadeRate22 = 0x09,
            FadeRate16 = 0x0A,
            FadeRate11 = 0x0B,
            FadeRate8 = 0x0C,
            FadeRate6 = 0x0D,
            FadeRate4 = 0x0E,
            FadeRate2P8 = 0x0F
        }

        /// <summary>
        /// DALI standard generic command types
        /// </summary>
        internal enum DaliStdGenericCommandType : byte
        {
            /// <summary>
            /// IsStdLightLevelCommand tests numeric ranges here (0x2A-0x2B and 0x2E-0x30), so
            /// reordering or renumbering members changes its results.
            /// </summary>
            Off = 0x00,
            Up = 0x01,
            Down = 0x02,
            StepUp = 0x03,
            StepDown = 0x04,
            RecallMaxLevel = 0x05,
            RecallMinLevel = 0x06,
            StepDownAndOff = 0x07,
            OnAndStepUp = 0x08,
            EnableDapcSequence = 0x09,
            GoToLastActiveLevel = 0x0A,
            GoToScene0 = 0x10,
            GoToScene1 = 0x11,
            GoToScene2 = 0x12,
            GoToScene3 = 0x13,
            GoToScene4 = 0x14,
            GoToScene5 = 0x15,
            GoToScene6 = 0x16,
            GoToScene7 = 0x17,
            GoToScene8 = 0x18,
            GoToScene9 = 0x19,
            GoToScene10 = 0x1A,
            GoToScene11 = 0x1B,
            GoToScene12 = 0x1C,
            GoToScene13 = 0x1D,
            GoToScene14 = 0x1E,
            GoToScene15 = 0x1F,
            Reset = 0x20,
            StoreActualLevelInDtr0 = 0x21,
            SavePersistentVariables = 0x22,
            SetOperatingModeFromDtr0 = 0x23,
            ResetMemoryBankFromDtr0 = 0x24,
            IdentifyDevice = 0x25,
            SetMaxLevelFromDtr0 = 0x2A,
            SetMinLevelFromDtr0 = 0x2B,
            SetSystemFailureLevelFromDtr0 = 0x2C,
            SetPowerOnLevelFromDtr0 = 0x2D,
            SetFadeTimeFromDtr0 = 0x2E,
            SetFadeRateFromDtr0 = 0x2F,
            SetExtendedFadeTimeFromDtr0 = 0x30,
            SetScene0FromDtr0 = 0x40,
            SetScene1FromDtr0 = 0x41,
            SetScene2FromDtr0 = 0x42,
            SetScene3FromDtr0 = 0x43,
            SetScene4FromDtr0 = 0x44,
            SetScene5FromDtr0 = 0x45,
            SetScene6FromDtr0 = 0x46,
            SetScene7FromDtr0 = 0x47,
            SetScene8FromDtr0 = 0x48,
            SetScene9FromDtr0 = 0x49,
            SetScene10FromDtr0 = 0x4A,
            SetScene11FromDtr0 = 0x4B,
            SetScene12FromDtr0 = 0x4C,
            SetScene13FromDtr0 = 0x4D,
            SetScene14FromDtr0 = 0x4E,
            SetScene15FromDtr0 = 0x4F,
            RemoveFromScene0 = 0x50,
            RemoveFromScene1 = 0x51,
            RemoveFromScene2 = 0x52,
            RemoveFromScene3 = 0x53,
            RemoveFromScene4 = 0x54,
            RemoveFromScene5 = 0x55,
            RemoveFromScene6 = 0x56,
            RemoveFromScene7 = 0x57,
            RemoveFromScene8 = 0x58,
            RemoveFromScene9 = 0x59,
            RemoveFromScene10 = 0x5A,
            RemoveFromScene11 = 0x5B,
            RemoveFromScene12 = 0x5C,
            RemoveFromScene13 = 0x5D,
            RemoveFromScene14 = 0x5E,
            RemoveFromScene15 = 0x5F,
            AddToGroup0 = 0x60,
            AddToGroup1 = 0x61,
            AddToGroup2 = 0x62,
            AddToGroup3 = 0x63,
            AddToGroup4 = 0x64,
            AddToGroup5 = 0x65,
            AddToGroup6 = 0x66,
            AddToGroup7 = 0x67,
            AddToGroup8 = 0x68,
            AddToGroup9 = 0x69,
            AddToGroup10 = 0x6A,
            AddToGroup11 = 0x6B,
            AddToGroup12 = 0x6C,
            AddToGroup13 = 0x6D,
            AddToGroup14 = 0x6E,
            AddToGroup15 = 0x6F,
            RemoveFromGroup0 = 0x70,
            RemoveFromGroup1 = 0x71,
            RemoveFromGroup2 = 0x72,
            RemoveFromGroup3 = 0x73,
            RemoveFromGroup4 = 0x74,
            RemoveFromGroup5 = 0x75,
            RemoveFromGroup6 = 0x76,
            RemoveFromGroup7 = 0x77,
            RemoveFromGroup8 = 0x78,
            RemoveFromGroup9 = 0x79,
            RemoveFromGroup10 = 0x7A,
            RemoveFromGroup11 = 0x7B,
            RemoveFromGroup12 = 0x7C,
            RemoveFromGroup13 = 0x7D,
            RemoveFromGroup14 = 0x7E,
            RemoveFromGroup15 = 0x7F,
            SetShortAddressFromDtr0 = 0x80,
            EnableWriteMemory = 0x81,
            QueryStatus = 0x90,
            QueryControlGearPresent = 0x91,
            QueryLampFailure = 0x92,
            QueryLampPowerOn = 0x93,
            QueryLimitError = 0x94,
            QueryResetState = 0x95,
            QueryMissingShortAddress = 0x96,
            QueryVersionNo = 0x97,
            QueryContentDtr0 = 0x98,
            QueryDeviceType = 0x99,
            QueryPhysicalMinimum = 0x9A,
            QueryPowerFailure = 0x9B,
            QueryContentDtr1 = 0x9C,
            QueryContentDtr2 = 0x9D,
            QueryOperatingMode = 0x9E,
            QueryLightSourceType = 0x9F,
            QueryActualLevel = 0xA0,
            QueryMaxLevel = 0xA1,
            QueryMinLevel = 0xA2,
            QueryPowerOnLevel = 0xA3,
            QuerySystemFailureLevel = 0xA4,
            QueryFadeTimeFadeRate = 0xA5,
            QueryManufacturerSpecificMode = 0xA6,
            QueryNextDeviceType = 0xA7,
            QueryExtendedFadeTime = 0xA8,
            QueryControlGearFailure = 0xAA,
            QuerySceneLevel0 = 0xB0,
            QuerySceneLevel1 = 0xB1,
            QuerySceneLevel2 = 0xB2,
            QuerySceneLevel3 = 0xB3,
            QuerySceneLevel4 = 0xB4,
            QuerySceneLevel5 = 0xB5,
            QuerySceneLevel6 = 0xB6,
            QuerySceneLevel7 = 0xB7,
            QuerySceneLevel8 = 0xB8,
            QuerySceneLevel9 = 0xB9,
            QuerySceneLevel10 = 0xBA,
            QuerySceneLevel11 = 0xBB,
            QuerySceneLevel12 = 0xBC,
            QuerySceneLevel13 = 0xBD,
            QuerySceneLevel14 = 0xBE,
            QuerySceneLevel15 = 0xBF,
            QueryGroup0To7 = 0xC0,
            QueryGroup8To15 = 0xC1,
            QueryRandomAddressH = 0xC2,
            QueryRandomAddressM = 0xC3,
            QueryRandomAddressL = 0xC4,
            ReadMemoryLocationFromDtr0Dtr1 = 0xC5,
            /// <summary>
            /// ApplicationExtendedCommand0-30 cover 0xE0-0xFE, the same byte range that the DT6 and
            /// DT8 enums below give their own names.
            /// </summary>
            ApplicationExtendedCommand0 = 0xE0,
            ApplicationExtendedCommand1 = 0xE1,
            ApplicationExtendedCommand2 = 0xE2,
            ApplicationExtendedCommand3 = 0xE3,
            ApplicationExtendedCommand4 = 0xE4,
            ApplicationExtendedCommand5 = 0xE5,
            ApplicationExtendedCommand6 = 0xE6,
            ApplicationExtendedCommand7 = 0xE7,
            ApplicationExtendedCommand8 = 0xE8,
            ApplicationExtendedCommand9 = 0xE9,
            ApplicationExtendedCommand10 = 0xEA,
            ApplicationExtendedCommand11 = 0xEB,
            ApplicationExtendedCommand12 = 0xEC,
            ApplicationExtendedCommand13 = 0xED,
            ApplicationExtendedCommand14 = 0xEE,
            ApplicationExtendedCommand15 = 0xEF,
            ApplicationExtendedCommand16 = 0xF0,
            ApplicationExtendedCommand17 = 0xF1,
            ApplicationExtendedCommand18 = 0xF2,
            ApplicationExtendedCommand19 = 0xF3,
            ApplicationExtendedCommand20 = 0xF4,
            ApplicationExtendedCommand21 = 0xF5,
            ApplicationExtendedCommand22 = 0xF6,
            ApplicationExtendedCommand23 = 0xF7,
            ApplicationExtendedCommand24 = 0xF8,
            ApplicationExtendedCommand25 = 0xF9,
            ApplicationExtendedCommand26 = 0xFA,
            ApplicationExtendedCommand27 = 0xFB,
            ApplicationExtendedCommand28 = 0xFC,
            ApplicationExtendedCommand29 = 0xFD,
            ApplicationExtendedCommand30 = 0xFE,
            QueryExtendedVersionNo = 0xFF
        }

        /// <summary>
        /// DALI-2 standard commands for type 6 ballasts.
        /// </summary>
        internal enum DaliStdDt6CommandType : byte
        {
            // commands without ProcessWeitingForAnswerByApp
            ReferenceSystemPower = 0xE0,
            /// <summary>
            /// These reuse the 0xE0-0xFF range of the application extended commands. 0xE5-0xEC have
            /// no member here.
            /// </summary>
            EnableCurrentProtector = 0xE1,
            DisableCurrentProtector = 0xE2,
            SelectDimmingCurve = 0xE3,
            StoreDtrAsFastFadeTime = 0xE4,

            // commands with ProcessWeitingForAnswerByApp
            QueryGearType = 0xED,
            QueryDimmingCurve = 0xEE,
            QueryPossibleOperatingModes = 0xEF,
            QueryFeatures = 0xF0,
            QueryFailureStatus = 0xF1,
            QueryShortCircuit = 0xF2,
            QueryOpenCircuit = 0xF3,
            QueryLoadDecrease = 0xF4,
            QueryLoadIncrease = 0xF5,
            QueryCurrentProtectorActive = 0xF6,
            QueryThermalShutDown = 0xF7,
            QueryThermalOverload = 0xF8,
            QueryReferenceRunning = 0xF9,
            QueryReferenceMeasurementFailed = 0xFA,
            QueryCurrentProtectorEnabled = 0xFB,
            QueryOperatingMode = 0xFC,
            QueryFastFadeTime = 0xFD,
            QueryMinFastFadeTime = 0xFE,
            QueryExtendedVersionNumber = 0xFF
        }

        /// <summary>
        /// DALI-2 standard commands for type 8 ballasts.
        /// </summary>
        internal enum DaliStdDt8CommandType : byte
        {
            // commands without ProcessWeitingForAnswerByApp
            SetTemporaryXCoordinate = 0xE0,
            /// <summary>
            /// Like the DT6 set, these reuse 0xE0-0xFF. 0xEF, 0xF4, 0xFD and 0xFE have no member.
            /// </summary>
            SetTemporaryYCoordinate = 0xE1,
            Activate = 0xE2,
            XCoordinateStepUp = 0xE3,
            XCoordinateStepDown = 0xE4,
            YCoordinateStepUp = 0xE5,
            YCoordinateStepDown = 0xE6,
            SetTemporaryColorTemperatureTc = 0xE7,
            ColorTemperatureTcStepCooler = 0xE8,
            ColorTemperatureTcStepWarmer = 0xE9,
            SetTemporaryPrimaryNDimLevel = 0xEA,
            SetTemporaryRgbDimLevel = 0xEB,
            SetTemporaryWafDimLevel = 0xEC,
            SetTemporaryRgbwafControl = 0xED,
            CopyReportToTemporary = 0xEE,
            StoreTyPrimaryNByDtr2 = 0xF0,
            StoreXyCoordinatePrimaryNFromDtr2 = 0xF1,
            StoreColorTemperatureTcLimitFromDtr2 = 0xF2,
            StoreGearFeaturesStatusFromDtr0 = 0xF3,
            AssignColorToLinkedChannelFromDtr0 = 0xF5,
            StartAutoCalibration = 0xF6,
            // commands with ProcessWeitingForAnswerByApp
            QueryGearFeaturesStatus = 0xF7,
            QueryColorStatus = 0xF8,
            QueryColorTypeFeatures = 0xF9,
            QueryColorValueFromDtr0 = 0xFA,
            QueryRgbwafControl = 0xFB,
            QueryAssignedColor = 0xFC,
            QueryExtendedVersionNumber = 0xFF
        }

        internal enum DaliStdDt8QueryColorValueCommandType : byte
        {
            /// <summary>
            /// Grouped by value range: 0x00-0x0F current values, 0x40-0x52 primary data, 0x80-0x83
            /// colour temperature limits, 0xC0-0xD0 temporary values and 0xE0-0xF0 report values.
            /// </summary>
            XCoordinate = 0x00,
            YCoordinate = 0x01,
            ColorTemperatureTc = 0x02,
            PrimaryNDimlevel0 = 0x03,
            PrimaryNDimlevel1 = 0x04,
            PrimaryNDimlevel2 = 0x05,
            PrimaryNDimlevel3 = 0x06,
            PrimaryNDimlevel4 = 0x07,
            PrimaryNDimlevel5 = 0x08,
            RedDimlevel = 0x09,
            GreenDimlevel = 0x0a,
            BlueDimlevel = 0x0b,
            WhiteDimlevel = 0x0c,
            AmberDimlevel = 0x0d,
            FreecolorDimlevel = 0x0e,
            RgbwafControl = 0x0f,
            XCoordinatePrimaryN0 = 0x40,
            YCoordinatePrimaryN0 = 0x41,
            TyPrimaryN0 = 0x42,
            XCoordinatePrimaryN1 = 0x43,
            YCoordinatePrimaryN1 = 0x44,
            TyPrimaryN1 = 0x45,
            XCoordinatePrimaryN2 = 0x46,
            YCoordinatePrimaryN2 = 0x47,
            TyPrimaryN2 = 0x48,
            XCoordinatePrimaryN3 = 0x49,
            YCoordinatePrimaryN3 = 0x4a,
            TyPrimaryN3 = 0x4b,
            XCoordinatePrimaryN4 = 0x4c,
            YCoordinatePrimaryN4 = 0x4d,
            TyPrimaryN4 = 0x4e,
            XCoordinatePrimaryN5 = 0x4f,
            YCoordinatePrimaryN5 = 0x50,
            TyPrimaryN5 = 0x51,
            NumberOfPrimaries = 0x52,
            ColorTemperatureTcCoolest = 0x80,
            ColorTemperatureTcPhysicalCoolest = 0x81,
            ColorTemperatureTcWarmest = 0x82,
            ColorTemperatureTcPhysicalWarmest = 0x83,
            TemporaryXCoordinate = 0xc0,
            TemporaryYCoordinate = 0xc1,
            TemporaryColorTemperatureTc = 0xc2,
            TemporaryPrimaryNDimlevel0 = 0xc3,
            TemporaryPrimaryNDimlevel1 = 0xc4,
            TemporaryPrimaryNDimlevel2 = 0xc5,
            TemporaryPrimaryNDimlevel3 = 0xc6,
            TemporaryPrimaryNDimlevel4 = 0xc7,
            TemporaryPrimaryNDimlevel5 = 0xc8,
            TemporaryRedDimlevel = 0xc9,
            TemporaryGreenDimlevel = 0xca,
            TemporaryBlueDimlevel = 0xcb,
            TemporaryWhiteDimlevel = 0xcc,
            TemporaryAmberDimlevel = 0xcd,
            TemporaryFreecolorDimlevel = 0xce,
            TemporaryRgbwafControl = 0xcf,
            TemporaryColorType = 0xd0,
            ReportXCoordinate = 0xe0,
            ReportYCoordinate = 0xe1,
            ReportColorTemperatureTc = 0xe2,
            ReportPrimaryNDimlevel0 = 0xe3,
            ReportPrimaryNDimlevel1 = 0xe4,
            ReportPrimaryNDimlevel2 = 0xe5,
            ReportPrimaryNDimlevel3 = 0xe6,
            ReportPrimaryNDimlevel4 = 0xe7,
            ReportPrimaryNDimlevel5 = 0xe8,
            ReportRedDimlevel = 0xe9,
            ReportGreenDimlevel = 0xea,
            ReportBlueDimlevel = 0xeb,
            ReportWhiteDimlevel = 0xec,
            ReportAmberDimlevel = 0xed,
            ReportFreecolorDimlevel = 0xee,
            ReportRgbwafControl = 0xef,
            ReportColorType = 0xf0
        }

        /// <summary>
        /// A subset of DaliStdDt8QueryColorValueCommandType with identical numbers. A cast from
        /// this type to that one keeps the meaning of each member.
        /// </summary>
        internal enum DaliStdDt8QueryColorValueType : byte
        {
            ColorTemperatureTc = 0x02,
            ColorTemperatureTcCoolest = 0x80,
            ColorTemperatureTcPhysicalCoolest = 0x81,
            ColorTemperatureTcWarmest = 0x82,
            ColorTemperatureTcPhysicalWarmest = 0x83
        }

        /// <summary>
        /// Numbered 0-3 in a different order from the query selectors. Warmest is 0x01 here but
        /// 0x82 in the query types, and PhysicalCoolest is 0x02 here against 0x81. Map between them
        /// by name, never by cast.
        /// </summary>
        internal enum DaliStdDt8StoreColorTemperatureTcLimitType : byte
        {
            ColorTemperatureTcCoolest = 0x00,
            ColorTemperatureTcWarmest = 0x01,
            ColorTemperatureTcPhysicalCoolest = 0x02,
            ColorTemperatureTcPhysicalWarmest = 0x03
        }

        /// <summary>
        /// Command means no reply is expected. IsQuery is true for both query modes; only
        /// IsQueryExceptAnswer and IsQueryWithoutExceptAnswer tell them apart.
        /// </summary>
        internal enum QueryMode
        {
            Command = 0,
            QueryWithExceptAnswer = 1,
            QueryWithoutExceptAnswer = 2
        }

        #endregion

        #region constructor/destructor

        /// <summary>
        /// A fresh id is drawn first, then the fixed settings are stored and the mutable state is
        /// reset. Data already holds a three-byte array from its initializer, and these lines zero
        /// it.
        /// </summary>
        internal DaliCommand(DaliProtocolType protocolType, QueryMode queryMode, bool isSendTwice,
            CommandPriority priority, byte protocolVersion, byte bitCount)
        {
            CommandId = GetNewCommandId();

            ProtocolType = protocolType;
            ProtocolVersion = protocolVersion;
            _queryMode = queryMode;
            IsSendTwice = isSendTwice;

            Priority = priority;
            IsUsingDtr = false;
            // These assignments go through the clamping setters. The IsTimeoutError write is
            // ignored in Command mode, but its backing field is already false.
            ResendQueryCountDown = 0;
            ResendCommandCountDown = 0;
            TimestampInMicros = 0;
            IsTimeoutError = false;
            // A command starts invalid until a call such as GetAddressByte or GetInpInstanceByte
            // sets IsValid true.
            IsValid = false;
            IsCommandError = false;
            Data[0] = 0;
            Data[1] = 0;
            Data[2] = 0;
            BitCount = bitCount;
            DoStopSequenceOnNoAnswer = false;
        }

        #endregion

        #region dispose pattern

        /// <summary>
        /// Releases only the Data array; the class holds no unmanaged state and has no finalizer.
        /// After this call every byte property reads a null array and throws
        /// NullReferenceException, and so does GetCommandHexString.
        /// </summary>
        public void Dispose()
        {
            if (_disposedValue) return;
            Data = null!;
            _disposedValue = true;
            }
        #endregion

        #region properties

        public CommandPriority Priority { get; set; }

        /// <summary>
        /// A microsecond value, set to 0 by the constructor. AddMilliSecondsToMicros and
        /// AddSecondsToMicros produce values in the same unit.
        /// </summary>
        public long TimestampInMicros { get; set; }

        /// <summary>
        /// Only subclasses can set this; otherwise it stays 0.
        /// </summary>
        public uint AfterSentWaitTimeInMs { get; protected set; }

        public byte ProtocolVersion { get; }

        /// <summary>
        /// The byte properties are aliases over Data. Data0, StdOpCode and InpOpCode use index 0;
        /// Data1, StdAddressCode and InpInstanceCode use index 1; Data2, OsmAddressCode and
        /// InpAddressCode use index 2. Writing one changes the others at the same index.
        /// </summary>
        public byte Data0
        {
            get => Data[0];
            set => Data[0] = value;
        }

        public byte Data1
        {
            get => Data[1];
            set => Data[1] = value;
        }

        public byte Data2
        {
            get => Data[2];
            set => Data[2] = value;
        }

        public byte StdOpCode
        {
            get => Data[0];
            set => Data[0] = value;
        }

        public byte StdAddressCode
        {
            get => Data[1];
            set => Data[1] = value;
        }

        public byte OsmAddressCode 
        {
            get => Data[2];
            set => Data[2] = value;
        }

        public byte InpAddressCode
        {
            get => Data[2];
            set => Data[2] = value;
        }

        public byte InpInstanceCode
        {
            get => Data[1];
            set => Data[1] = value;
        }

        public byte InpOpCode
        {
            get => Data[0];
            set => Data[0] = value;
        }

        /// <summary>
        /// Each GetAddressByte and GetInpInstanceByte call overwrites this rather than combining
        /// with it, so the last helper called decides its value. GetChannelByte can only clear it.
        /// </summary>
        public bool IsValid { get; set; }

        public bool IsQuery => _queryMode != QueryMode.Command;

        public bool IsQueryExceptAnswer => _queryMode == QueryMode.QueryWithExceptAnswer;

        public bool IsQueryWithoutExceptAnswer => _queryMode == QueryMode.QueryWithoutExceptAnswer;

        public bool IsSendTwice { get; }

        public bool IsUsingDtr { get; protected set; }

        /// <summary>
        /// Assigned once from the static counter. Ids rise by one per construction and restart at 1
        /// after uint.MaxValue.
        /// </summary>
        public uint CommandId { get; }

        public byte BitCount { get; }

        /// <summary>
        /// A negative assignment stores 0. Decrementing past zero, for example setting -1, leaves
        /// the counter at 0.
        /// </summary>
        public int ResendQueryCountDown
        {
            get => _resendQueryCountDown;
            set => _resendQueryCountDown = value < 0 ? 0 : value;
        }

        public int ResendCommandCountDown
        {
            get => _resendCommandCountDown;
            set => _resendCommandCountDown = value < 0 ? 0 : value;
        }

        /// <summary>
        /// In Command mode writes are dropped and the getter keeps returning false, so only queries
        /// can record a timeout.
        /// </summary>
        public bool IsTimeoutError
        {
            get => _timeoutError;
            set
            {
                if (_queryMode != QueryMode.Command)
                    _timeoutError = value;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Get command bytes as a string (hex). Size varies depending on the command byte size
        /// </summary>
        /// <returns></returns>
        public string GetCommandHexString()
        {
            // [Data2][Data1][Data0]
            var commandString = string.Empty;
            // Bytes print from high to low, and only those covered by BitCount. At 24 bits,
            // Data2=0x12, Data1=0x34 and Data0=0x05 give "123405"; 16 bits give "3405", 8 bits
            // give "05", and 0 gives an empty string. X1 drops leading zeros, so PadLeft restores
            // two digits per byte.
            if (BitCount > StdBitCount) commandString += Data2.ToString("X1").PadLeft(2, '0');
            if (BitCount > 8) commandString += Data1.ToString("X1").PadLeft(2, '0');
            if (BitCount > 0) commandString += Data0.ToString("X1").PadLeft(2, '0');
            return commandString;
        }

        /// <summary>
        /// Clamps the code instead of throwing. Negative codes give 0 ms, codes above 15 use the
        /// entry for FadeTime90P5, and codes 0-15 index DaliGeneric.DaliStdFadeTimesInMs directly.
        /// </summary>
        public static uint GetStdFadeTimeInMs(int fadeTimeType)
        {
            uint ms = 0;
            if (fadeTimeType < (int)DaliStdFadeTime.FadeTime0)
                ms = 0;
            else if (fadeTimeType > (int)DaliStdFadeTime.FadeTime90P5)
                ms = DaliGeneric.DaliStdFadeTimesInMs[(int)DaliStdFadeTime.FadeTime90P5];
            else
                ms = DaliGeneric.DaliStdFadeTimesInMs[fadeTimeType];
            return ms;
        }

        /// <summary>
        /// Delegates to GenerateAddressByte with this command's ProtocolType and stores the outcome
        /// in IsValid. A failure returns 0, which looks the same as a valid single address 0
        /// without the command bit, so callers must check IsValid.
        /// </summary>
        public byte GetAddressByte(DaliAddressType addressType, byte address, bool isCommand = false)
        {
            IsValid = GenerateAddressByte(addressType, address, isCommand, ProtocolType, out var addressByte);

            if (!IsValid)
                return byte.MinValue;
            return addressByte;
        }

        /// <summary>
        /// Shifts the address left one bit and uses the high bits to mark the address kind.
        /// byte.MaxValue &gt;&gt; 2 is 63, &gt;&gt; 3 is 31 and &gt;&gt; 4 is 15; because shift
        /// binds tighter than &amp;, the address is masked to that width. A protocol or address
        /// type with no case leaves addressByte at 0 and returns false.
        /// </summary>
        public static bool GenerateAddressByte(DaliAddressType addressType, byte address, bool isCommand,
            DaliProtocolType protocolType, out byte addressByte)
        {
            var isValid = true;
            addressByte = byte.MinValue;
            var isValidAddressByte = false;

            switch (protocolType)
            {
                // Only Single and Broadcast are handled here; Group and Unaddressed fall to
                // default and are rejected.
                case (DaliProtocolType.SyrovioInput):
                    switch (addressType)
                    {
                        case (DaliAddressType.Single):
                            if (address < 64)
                            {
                                // Address 5 gives (5 & 63) << 1 = 0x0A. Addresses of 64 and above
                                // are rejected without touching addressByte.
                                addressByte = (byte)((address & byte.MaxValue >> 2) << 1);
                                isValidAddressByte = true;
                            }

                            break;

                        case (DaliAddressType.Broadcast):
                            // Evaluates to 0xFE before the optional command bit is added below.
                            addressByte = byte.MaxValue - 1;
                            isValidAddressByte = true;
                            break;

                        default:
                            break;
                    }

                    break;

                case (DaliProtocolType.DaliStandard):
                    switch (addressType)
                    {
                        case (DaliAddressType.Single):
                            if (address < 64)
                            {
                                addressByte = (byte)((address & byte.MaxValue >> 2) << 1);
                                isValidAddressByte = true;
                            }

                            break;

                        case (DaliAddressType.Group):
                            if (address < 16)
                            {
                                // Group 3 gives (3 << 1) | 0x80 = 0x86. Groups of 16 and above are
                                // rejected.
                                addressByte = (byte)((address & byte.MaxValue >> 4) << 1 | 0x80);
                                isValidAddressByte = true;
                            }

                            break;

                        case (DaliAddressType.Broadcast):
                            addressByte = byte.MaxValue - 1;
                            isValidAddressByte = true;
                            break;

                        case (DaliAddressType.Unaddressed):
                            // Evaluates to 0xFC, and becomes 0xFD when isCommand is set.
                            addressByte = byte.MaxValue - 3;
                            isValidAddressByte = true;
                            break;
                    }

                    break;

                case (DaliProtocolType.DaliInput):
                    switch (addressType)
                    {
                        case (DaliAddressType.Single):
                            if (address < 64)
                            {
                                // Input devices carry bit 0 in the address itself, so address 5
                                // gives 0x0B. The isCommand step below skips this protocol.
                                addressByte = (byte)(((address & byte.MaxValue >> 2) << 1) | 0x01);
                                isValidAddressByte = true;
                            }

                            break;

                        case (DaliAddressType.Group):
                            if (address < 32)
                            {
                                // Input groups allow 0-31; group 3 gives (3 << 1) | 0x81 = 0x87.
                                addressByte = (byte)(((address & byte.MaxValue >> 3) << 1) | 0x81);
                                isValidAddressByte = true;
                            }

                            break;

                        case (DaliAddressType.Broadcast):
                            addressByte = byte.MaxValue; // was 255
                            isValidAddressByte = true;
                            break;

                        case (DaliAddressType.Unaddressed):
                            addressByte = byte.MaxValue - 2;
                            isValidAddressByte = true;
                            break;
                    }

                    break;
            }

            // isValid starts true and is cleared only here, so the return value simply mirrors
            // whether a case produced a byte.
            if (!isValidAddressByte)
                isValid = false;
            else
            {
                // byte.MaxValue >> 7 is 1, so for the non-input protocols isCommand sets bit 0.
                // Single address 5 then becomes 0x0B, and standard broadcast 0xFE becomes 0xFF.
                if (isCommand && protocolType != DaliProtocolType.DaliInput)
                    addressByte |= byte.MaxValue >> 7;
            }

            return isValid;
        }

        /// <summary>
        /// Same pattern as GetAddressByte: the static encoder's result becomes IsValid, and 0 is
        /// returned on failure.
        /// </summary>
        public byte GetInpInstanceByte(DaliInpInstanceAddressType instanceType, byte instanceAddress = 0)
        {
            IsValid = GenerateInpInstanceByte(instanceType, instanceAddress, out var instanceByte);

            if (!IsValid)
                return byte.MinValue;

            return instanceByte;
        }

        /// <summary>
        /// The numbered kinds add an index of 0-31 to the enum member's own underlying value, so
        /// that value acts as a base offset. An index of 32 or more returns false with instanceByte
        /// 0. The broadcast and device kinds ignore instanceAddress and yield fixed bytes counted
        /// down from 0xFF.
        /// </summary>
        public static bool GenerateInpInstanceByte(DaliInpInstanceAddressType instanceType, byte instanceAddress,
            out byte instanceByte)
        {
            instanceByte = byte.MinValue;
            var isValidInstanceByte = false;

            switch (instanceType)
            {
                case (DaliInpInstanceAddressType.InstanceNumber):
                    if (instanceAddress < 32)
                    {
                        // An instanceAddress of 2 gives the underlying value of InstanceNumber
                        // plus 2. The sibling cases repeat this with their own base.
                        instanceByte = (byte)(instanceAddress + DaliInpInstanceAddressType.InstanceNumber);
                        isValidInstanceByte = true;
                    }

                    break;

                case (DaliInpInstanceAddressType.InstanceType):
                    if (instanceAddress < 32)
                    {
                        instanceByte = (byte)(instanceAddress + DaliInpInstanceAddressType.InstanceType);
                        isValidInstanceByte = true;
                    }

                    break;

                case (DaliInpInstanceAddressType.FeatureOnInstanceTypeLevel):
                    if (instanceAddress < 32)
                    {
                        instanceByte = (byte)(instanceAddress + DaliInpInstanceAddressType.FeatureOnInstanceTypeLevel);
                        isValidInstanceByte = true;
                    }

                    break;

                case (DaliInpInstanceAddressType.InstanceGroup):
                    if (instanceAddress < 32)
                    {
                        instanceByte = (byte)(instanceAddress + DaliInpInstanceAddressType.InstanceGroup);
                        isValidInstanceByte = true;
                    }

                    break;

                case (DaliInpInstanceAddressType.FeatureOnInstanceGroupLevel):
                    if (instanceAddress < 32)
                    {
                        instanceByte = (byte)(instanceAddress + DaliInpInstanceAddressType.FeatureOnInstanceGroupLevel);
                        isValidInstanceByte = true;
                    }

                    break;

                case (DaliInpInstanceAddressType.FeatureOnInstanceNumberLevel):
                    if (instanceAddress < 32)
                    {
                        instanceByte = (byte)(instanceAddress + DaliInpInstanceAddressType.FeatureOnInstanceNumberLevel);
                        isValidInstanceByte = true;
                    }

                    break;

                case (DaliInpInstanceAddressType.FeatureBroadcast):
                    // Evaluates to 0xF9, since 255 - 6 = 249.
                    instanceByte = byte.MaxValue - 6;
                    isValidInstanceByte = true;
                    break;

                case (DaliInpInstanceAddressType.FeatureInstanceBroadcastLevel):
                    instanceByte = byte.MaxValue - 2; //was 253
                    isValidInstanceByte = true;
                    break;

                case (DaliInpInstanceAddressType.InstanceBroadcast):
                    instanceByte = byte.MaxValue; //was 255
                    isValidInstanceByte = true;
                    break;

                case (DaliInpInstanceAddressType.FeatureOnBroadcastLevel):
                    instanceByte = byte.MaxValue - 3; //was 252
                    isValidInstanceByte = true;
                    break;

                case (DaliInpInstanceAddressType.Device):
                    instanceByte = byte.MaxValue - 1; //was 254
                    isValidInstanceByte = true;
                    break;
            }

            return isValidInstanceByte;
        }

        /// <summary>
        /// Multiplies the milliseconds by 1000 and adds them to the microseconds, so 500
        /// microseconds plus 3 ms gives 3500.
        /// </summary>
        public static long AddMilliSecondsToMicros(long micros, long milliSeconds)
        {
            try
            {
                micros += milliSeconds * 1000;
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            return micros;
        }

        /// <summary>
        /// Scales seconds to milliseconds and reuses AddMilliSecondsToMicros, so adding 2 seconds
        /// to 0 gives 2,000,000 microseconds.
        /// </summary>
        public static long AddSecondsToMicros(long micros, long seconds)
        {
            try
            {
                var ms = seconds * 1000;
                micros = AddMilliSecondsToMicros(micros, ms);
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            return micros;
        }

        /// <summary>
        /// Packs three bytes into a 24-bit value with the high byte in bits 16-23: low 0x56, mid
        /// 0x34 and high 0x12 give 0x123456. The masks keep each part inside its own byte.
        /// </summary>
        public static uint ConvertToSearchAddress(byte addressLow, byte addressMid, byte addressHigh)
        {
            return (uint)(((addressHigh << 0x10) & 0xFF0000) | (addressMid << 0x8) & 0xFF00 | (addressLow & 0xFF));
        }

        /// <summary>
        /// Accepts only replies with bit 7 clear and bit 0 set, then takes bits 1-6 as the address.
        /// 0x0B yields 5, while 0x0A and 0x8B return false. On false, shortAddress keeps whatever
        /// value the caller passed in.
        /// </summary>
        public static bool ExtractBallastShortAddressFromQueryResult(byte queryResult, ref byte shortAddress)
        {
            if (queryResult == byte.MaxValue)
                return false;

            if ((queryResult & 0x80) == 0 && (queryResult & byte.MaxValue >> 7) == byte.MaxValue >> 7)
            {
                shortAddress = (byte)((queryResult >> 1) & byte.MaxValue >> 2);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the reply as a plain address from 0 to 63, so 0x05 yields 5. Any reply with bit 6
        /// or 7 set, such as 0x45, returns false and leaves shortAddress untouched.
        /// </summary>
        public static bool ExtractStdInputShortAddressFromQueryResult(byte queryResult, ref byte shortAddress)
        {
            if (queryResult == byte.MaxValue)
                return false;
            if ((queryResult & 0xC0) == 0)
            {
                shortAddress = (byte)(queryResult & 0x3F);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Among the scene recalls only GoToScene0 is listed, so GoToScene1-15 return false.
        /// SetSystemFailureLevelFromDtr0 and SetPowerOnLevelFromDtr0 (0x2C, 0x2D) lie between the
        /// two ranges and are never matched. The `is` pattern with `or` is evaluated as one
        /// pattern, so !excludeDtrCommands guards both ranges.
        /// </summary>
        public static bool IsStdLightLevelCommand(DaliStdGenericCommandType commandType, bool excludeDtrCommands)
        {
            // Returns true for direct level changes, plus the level and fade setters when
            // excludeDtrCommands is false. The max/min setters and extended fade time are matched
            // only in the second arm, so they do not count when DTR commands are excluded.
            return commandType switch
            {
                DaliStdGenericCommandType.Off or DaliStdGenericCommandType.Up or DaliStdGenericCommandType.Down or DaliStdGenericCommandType.StepUp
                                or DaliStdGenericCommandType.StepDown or DaliStdGenericCommandType.RecallMaxLevel or DaliStdGenericCommandType.RecallMinLevel
                                or DaliStdGenericCommandType.StepDownAndOff or DaliStdGenericCommandType.OnAndStepUp or DaliStdGenericCommandType.GoToLastActiveLevel
                                or DaliStdGenericCommandType.GoToScene0 or DaliStdGenericCommandType.IdentifyDevice => true,
                _ => !excludeDtrCommands && commandType is >= DaliStdGenericCommandType.SetMaxLevelFromDtr0 and <= DaliStdGenericCommandType.SetMinLevelFromDtr0 or
                >= DaliStdGenericCommandType.SetFadeTimeFromDtr0 and <= DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0
            };
        }

        /// <summary>
        /// Caps the time at 2000 ms and scales it by the rate's entry in
        /// DaliGeneric.DaliStdFadeRates, divided by 2540. With an entry of 254 and 1000 ms the
        /// result is 1000 * 254 / 2540 = 100. Negative times are not raised to zero, so they give a
        /// negative change.
        /// </summary>
        public static double CalcFadeRatePercentValueChange(DaliStdFadeRate fadeRate, long timeInMs)
        {
            var ms = timeInMs > 2000 ? 2000 : timeInMs;
            var item = DaliGeneric.DaliStdFadeRates[(byte)fadeRate];
            var change = ms * item / (254d * 10d);
            return change;
        }

        /// <summary>
        /// First limits the time to (254 / entry) * 2000 ms, which is 5080 ms for an entry of 100.
        /// It then computes ms * entry * 0.98 / 1000, so 1000 ms gives 98, clamps the result to
        /// 0-254, and the byte cast drops the fraction.
        /// </summary>
        public static byte CalcFadeRateArcValue(DaliStdFadeRate fadeRate, long timeInMs)
        {
            var item = DaliGeneric.DaliStdFadeRates[(byte)fadeRate];
            var max = (byte.MaxValue - 1d) / item * 2000;
            var ms = timeInMs > max ? max : timeInMs;
            var arc = ms * item * 0.98 / 1000;
            arc = arc < 0 ? 0 : arc > 254 ? 254 : arc;
            return (byte)arc;
        }

        /// <summary>
        /// SetBit(0b0101, 1, true) gives 0b0111, and SetBit(0b0101, 2, false) gives 0b0001.
        /// </summary>
        public static int SetBit(int value, int bitPosition, bool bitValue)
        {
            return bitValue ? value | (1 << bitPosition) : value & ~(1 << bitPosition);
        }

        public static bool IsBitSet(int value, int bitPosition)
        {
            return (value & (1 << bitPosition)) > 0;
        }

        /// <summary>
        /// True when both values agree at that bit, whether both set or both clear. 0b10 and 0b11
        /// agree at bit 1 but not at bit 0.
        /// </summary>
        public static bool IsBitEqual(int valueA, int valueB, int bitPosition)
        {
            return IsBitSet(valueA, bitPosition) == IsBitSet(valueB, bitPosition);
        }

        /// <summary>
        /// Compares one bit of valueA with an expected state, so IsBitEqual(0b100, true, 2) is
        /// true.
        /// </summary>
        public static bool IsBitEqual(int valueA, bool valueB, int bitPosition)
        {
            return IsBitSet(valueA, bitPosition) == valueB;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Masks a single address to 63, shifts it and sets bit 0, so address 5 gives 0x0B.
        /// Broadcast gives 0 and Unaddressed gives 0xFF, and any other address type also returns 0.
        /// IsValid is not touched, so an unsupported type cannot be detected through it.
        /// </summary>
        internal byte GetInitialiseDeviceByte(DaliAddressType addressType, byte address)
        {
            byte initByte = 0;
            switch (addressType)
            {
                case (DaliAddressType.Single):
                    initByte = (byte)(((address & byte.MaxValue >> 2) << 1) | byte.MaxValue >> 7);
                    break;

                case (DaliAddressType.Broadcast):
                    initByte = 0;
                    break;

                case (DaliAddressType.Unaddressed):
                    initByte = byte.MaxValue;
                    break;
            }

            return initByte;
        }

        /// <summary>
        /// Channels 0-127 are accepted and get bit 0 set, so 0x10 becomes 0x11 and 0x11 stays 0x11.
        /// Channels of 128 and above clear IsValid and return 0, and a valid channel never sets
        /// IsValid back to true.
        /// </summary>
        internal byte GetChannelByte(byte channel)
        {
            byte channelByte = 0;
            if (channel >= 128)
                IsValid = false;
            else
                channelByte = (byte)(channel | 0x01);

            return channelByte;
        }

        #endregion

        #region private methods

        private static uint GetNewCommandId()
        {
            try
            {
                // checked turns the wrap past uint.MaxValue into an OverflowException. The handler
                // restarts the sequence at 1, so id 0 is never issued.
                _lastCommandId = checked(_lastCommandId + 1);
            }
            catch (OverflowException)
            {
                _lastCommandId = 1;
            }

            return _lastCommandId;
        }

        #endregion
    }
}
