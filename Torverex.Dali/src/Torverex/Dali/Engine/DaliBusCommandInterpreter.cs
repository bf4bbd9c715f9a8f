/*
 * Decodes raw bus frames of 8, 16 or 24 bits into DaliCommandInterpretation objects, marks
 * commands that must arrive twice, runs the result against the attached DaliRealDevices and
 * reports it to registered observers. A frame enters through InterpretBusCommand, which calls
 * CreateCommandInterpretation. That method picks a decoder by bit count and, for 24-bit frames, by
 * the line engine's input type, then copies the raw bytes. The second InterpretBusCommand overload
 * filters by reflection state, sets IsSentTwice through this instance's SendTwiceCommands tracker,
 * executes on Devices and notifies observers unless the frame came from the simulator. The static
 * decoding helpers touch only the interpretation and frame passed to them, so they can decode or
 * format an interpretation without an instance.
 */
namespace Torverex.Dali.Engine
{
    using Commands;
    using static Commands.DaliCommand;
    using Contracts;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;
    using log4net;
    using System;
    using System.Collections.Generic;

    internal partial class DaliBusCommandInterpreter
    {
        /// <summary>
        /// Observers in registration order. RegisterObserver keeps each instance at most once, so
        /// UnregisterObserver has only one entry to remove. The list is enumerated with foreach on
        /// every non-simulated frame, so it must not be changed from inside an observer callback,
        /// because List&lt;T&gt; rejects changes during enumeration.
        /// </summary>
        private readonly List<IDaliBusCommandInterpreterObserver> _observerList;
        /// <summary>
        /// Read only for its LineInputType, which decides how 24-bit frames are decoded.
        /// </summary>
        private readonly DaliLineEngine _lineEngine;

        /// <summary>
        /// Devices may be null. ExecuteCommandInterpretation then skips execution, but observers
        /// are still notified and receive the null Devices.
        /// </summary>
        internal DaliBusCommandInterpreter(DaliLineEngine lineEngine, DaliRealDevices devices, string name)
        {
            _lineEngine = lineEngine;
            _observerList = new List<IDaliBusCommandInterpreterObserver>();

            Name = name;
            SendTwiceCommands = new DaliSentTwiceCommands();
            Devices = devices;
        }

        /// <summary>
        /// Shared by all instances and created once at type initialisation, in the repository that
        /// DaliLogRepositories.Ensure returns for the name Log.
        /// </summary>
        public static ILog Logbook { get; } = LogManager.GetLogger(DaliLogRepositories.Ensure("Log"), "DALI");

        #region Properties

        public string Name { get; }

        public DaliRealDevices Devices { get; }

        /// <summary>
        /// Repeat-detection tracker. Every accepted frame's data and microsecond timestamp are
        /// passed to it, so each interpreter instance keeps its own history.
        /// </summary>
        public DaliSentTwiceCommands SendTwiceCommands { get; }

        #endregion Properties

        /// <summary>
        /// Rejects null with ArgumentNullException. It ignores an observer that is already listed,
        /// comparing by reference, so registering twice still produces one notification per frame.
        /// </summary>
        public void RegisterObserver(IDaliBusCommandInterpreterObserver observer)
        {
            if (observer == null)
            {
                throw new ArgumentNullException(nameof(observer));
            }

            foreach (var com in _observerList)
            {
                if (com == observer)
                {
                    return;
                }
            }
            _observerList.Add(observer);
        }

        /// <summary>
        /// Searches from the end and removes the single matching entry. An observer that is not
        /// listed, including null, is ignored without an exception.
        /// </summary>
        public void UnregisterObserver(IDaliBusCommandInterpreterObserver observer)
        {
            for (int i = _observerList.Count - 1; i >= 0; i--)
            {
                if (_observerList[i] == observer)
                {
                    _observerList.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Drops every observer. Later frames are still decoded and executed, only nobody is
        /// notified.
        /// </summary>
        public void UnregisterAllObserver()
        {
            _observerList.Clear();
        }

        /// <summary>
        /// Builds one line of log text from an interpretation. The command name comes from casting
        /// Command to the enum that matches CommandSetType.
        /// </summary>
        public static string GetInterpretionText(DaliCommandInterpretation interpretation)
        {
            // The prefix is always present. A StdDapc interpretation adds no command part after
            // it, so the text goes straight on to the address.
            string myString = "ProtocolType: " + interpretation.ProtocolType.ToString() + " -> ";

            switch (interpretation.CommandSetType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.StdGenericCommand:
                    // Command is cut to its low byte before the enum cast, so only bits 0 to 7
                    // choose the name that is printed.
                    myString += "Command: " + ((DaliCommand.DaliStdGenericCommandType)((byte)interpretation.Command)).ToString() + " ";
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.StdSpecialCommand:
                    myString += "Command: " + ((DaliCommand.DaliStdSpecialCommandType)((byte)interpretation.Command)).ToString() + " ";
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmGenericCommand:
                    myString += "Command: " + ((DaliCommand.DaliOsmGenericCommandType)((byte)interpretation.Command)).ToString() + " ";
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmSpecialCommand:
                    myString += "Command: " + ((DaliCommand.DaliOsmSpecialCommandType)((byte)interpretation.Command)).ToString() + " ";
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmChannelCommand:
                    myString += "Command: " + ((DaliCommand.DaliOsmChannelCommandType)((byte)interpretation.Command)).ToString() + " ";
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpGenericCommand:
                    myString += "Command: " + ((DaliCommand.DaliInpGenericCommandType)((byte)interpretation.Command)).ToString() + " ";
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpSpecialCommand:
                    // Unlike the other enum branches, the full Command value is cast here without
                    // first being cut to a byte.
                    myString += "Command: " + ((DaliCommand.DaliInpSpecialCommandType)interpretation.Command).ToString() + " ";
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpGenericEvent:
                    // Event set types have no enum, so the raw Command value is printed as six
                    // lowercase hex digits, e.g. 0x1234 prints as 001234.
                    myString += "Command: InpGenericEvent " + String.Format("{0:x6} ", interpretation.Command);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpPowerCycleEvent:
                    myString += "Command: InpPowerCycleEvent" + String.Format("{0:x6} ", interpretation.Command);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.StdDapc:
                    break;
                default:
                    myString += "Command: unknown type " + String.Format("{0:x6} ", interpretation.Command);
                    break;
            }

            // The address number is printed only for Device; group and broadcast addresses show
            // none. Data must hold at least three bytes, each printed as two lowercase hex digits,
            // so the bytes 0x05, 0xA3, 0x00 give Data:05a300.
            myString +=
                "DaliAddressType: " + interpretation.AddressType.ToString() + 
                " address: " + (interpretation.AddressType == DaliAddressType.Device ? "#" + interpretation.Address.ToString() : "none") +
                " Data:" + String.Format("{0:x2}", interpretation.Data[0]) +
                         String.Format("{0:x2}", interpretation.Data[1]) +
                         String.Format("{0:x2} IsSentTwice:", interpretation.Data[2]) + interpretation.IsSentTwice.ToString();

            return myString;
        }

        /// <summary>
        /// Decodes with the line engine's current input type, then runs the full pipeline. Returns
        /// null when the frame is null, cannot be decoded or is dropped because of its reflection
        /// state.
        /// </summary>
        internal DaliCommandInterpretation InterpretBusCommand(
            IDaliCommandFrame commandFrame,
            bool isSimulator)
        {
            var interpretation = CreateCommandInterpretation(commandFrame, _lineEngine.LineInputType);
            return InterpretBusCommand(interpretation, isSimulator);
        }

        /// <summary>
        /// Accepts either an interpretation built by CreateCommandInterpretation or one built
        /// elsewhere. A null interpretation is passed through as null.
        /// </summary>
        internal DaliCommandInterpretation InterpretBusCommand(
            DaliCommandInterpretation interpretation,
            bool isSimulator)
        {
            if (interpretation == null)
            {
                return null;
            }

            // Simulated frames are forced to ReflectionToMasterAndSlave. They therefore always
            // pass the filter below and are always executed on Devices, whatever state the frame
            // carried.
            if (isSimulator)
            {
                interpretation.ReflectionState = BusReflectionState.ReflectionToMasterAndSlave;
            }
            else if (
                interpretation.ReflectionState != BusReflectionState.ReflectionToMasterAndSlave &&
                interpretation.ReflectionState != BusReflectionState.ReflectionToSlave &&
                interpretation.ReflectionState != BusReflectionState.ReflectionActiveFromMaster &&
                interpretation.ReflectionState != BusReflectionState.ReflectionActiveFromMasterToMasterAndSlave)
            {
                // Real frames in any other reflection state stop here: they are not checked for
                // repetition, not executed and not reported. The two ReflectionActiveFromMaster
                // states pass this filter, but ExecuteCommandInterpretation skips them, so they
                // reach observers only.
                return null;
            }

            // Repeated because an interpretation handed straight to this overload may never have
            // passed through CreateCommandInterpretation. The method only ever sets MustSendTwice
            // to true, so a second run changes nothing.
            SetSupportSendTwice(interpretation);
            // Stored before execution, so Devices and observers both see whether this frame
            // repeats an earlier one.
            interpretation.IsSentTwice = SendTwiceCommands.CheckIsSentTwice(interpretation.Data, interpretation.TimestampInMicros);

            ExecuteCommandInterpretation(interpretation, Devices);

            // Observers hear only real bus traffic; simulated frames change device state without
            // notification. Each observer is called synchronously, in registration order, with the
            // same interpretation object and the same Devices.
            if (!isSimulator)
            {
                foreach (var o in _observerList)
                {
                    o.OnNewDaliCommandInterpretion(interpretation, Devices);
                }
            }

            return interpretation;
        }

        /// <summary>
        /// Depends only on the frame and the given line input type. A null frame gives null.
        /// </summary>
        internal static DaliCommandInterpretation CreateCommandInterpretation(IDaliCommandFrame commandFrame, DaliLineInputType lineInputType)
        {
            if (commandFrame == null)
            {
                return null;
            }
            var interpretation = new DaliCommandInterpretation(commandFrame.TimestampInMicros, commandFrame.ReflectionState);
            // The millisecond controller timestamp is set only for frames travelling toward the
            // controller. Frames in the other direction leave it untouched.
            if (commandFrame.Direction == SignalDirection.ToController)
            {
                interpretation.ControllerTimestampInMs = commandFrame.TimestampInMs;
            }

            // Assigned here as well as through the constructor. The error branch of the switch
            // below overrides it.
            interpretation.ReflectionState = commandFrame.ReflectionState;

            // An 8-bit frame is treated as an 8-bit response, 16 bits as a standard forward frame,
            // and 24 bits as an input-device frame decoded by line type. Any other length, e.g.
            // 25, stays a valid frame with set type None but is marked ReflectionActiveFromMaster.
            // A real-bus frame of that length therefore reaches observers but is not executed on
            // devices.
            switch (commandFrame.BitCount)
            {
                case 8:
                    EvaluateSingleByte(interpretation, commandFrame, true);
                    break;
                case 16:
                    EvaluateDoubleBytes(interpretation, commandFrame);
                    break;
                case 24:
                    EvaluateTripleBytes(interpretation, commandFrame, lineInputType);
                    break;
                default: // Error
                    EvaluateSingleByte(interpretation, commandFrame, false);
                    interpretation.ReflectionState = BusReflectionState.ReflectionActiveFromMaster;
                    break;
            }

            // A 16- or 24-bit frame whose command could not be resolved yields null. Examples are
            // an undefined generic opcode, or an input type that is neither Syrovio nor Dali.
            if (!interpretation.IsValid)
            {
                return null;
            }
            // Flags commands that must be sent twice before the interpretation reaches
            // InterpretBusCommand.
            SetSupportSendTwice(interpretation);

            // The raw bytes are copied after decoding for every frame length, so both arrays must
            // hold at least three bytes. For an 8-bit frame the two upper entries are copied
            // exactly as the frame holds them.
            interpretation.Data[0] = commandFrame.Data[0];
            interpretation.Data[1] = commandFrame.Data[1];
            interpretation.Data[2] = commandFrame.Data[2];
            interpretation.BitCount = commandFrame.BitCount;
            return interpretation;
        }

        /// <summary>
        /// Sets MustSendTwice to true for the commands listed in each standard, Syrovio and
        /// input-device command set, and never clears it. DAPC, events, input values, device
        /// checks, 8-bit responses and unlisted values leave the flag as it was. Each switch
        /// matches Command by value, so any value without its own case falls to default.
        /// </summary>
        internal static void SetSupportSendTwice(DaliCommandInterpretation interpretation)
        {
            if (interpretation == null)
            {
                return;
            }
            switch (interpretation.CommandSetType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.StdGenericCommand:
                    switch ((DaliStdGenericCommandType)interpretation.Command)
                    {
                        case DaliStdGenericCommandType.Reset:
                        case DaliStdGenericCommandType.StoreActualLevelInDtr0:
                        case DaliStdGenericCommandType.SavePersistentVariables:
                        case DaliStdGenericCommandType.SetOperatingModeFromDtr0:
                        case DaliStdGenericCommandType.ResetMemoryBankFromDtr0:
                        case DaliStdGenericCommandType.IdentifyDevice:
                        case DaliStdGenericCommandType.SetMaxLevelFromDtr0:
                        case DaliStdGenericCommandType.SetMinLevelFromDtr0:
                        case DaliStdGenericCommandType.SetSystemFailureLevelFromDtr0:
                        case DaliStdGenericCommandType.SetPowerOnLevelFromDtr0:
                        case DaliStdGenericCommandType.SetFadeTimeFromDtr0:
                        case DaliStdGenericCommandType.SetFadeRateFromDtr0:
                        case DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0:
                        case DaliStdGenericCommandType.SetScene0FromDtr0:
                        case DaliStdGenericCommandType.SetScene1FromDtr0:
                        case DaliStdGenericCommandType.SetScene2FromDtr0:
                        case DaliStdGenericCommandType.SetScene3FromDtr0:
                        case DaliStdGenericCommandType.SetScene4FromDtr0:
                        case DaliStdGenericCommandType.SetScene5FromDtr0:
                        case DaliStdGenericCommandType.SetScene6FromDtr0:
                        case DaliStdGenericCommandType.SetScene7FromDtr0:
                        case DaliStdGenericCommandType.SetScene8FromDtr0:
                        case DaliStdGenericCommandType.SetScene9FromDtr0:
                        case DaliStdGenericCommandType.SetScene10FromDtr0:
                        case DaliStdGenericCommandType.SetScene11FromDtr0:
                        case DaliStdGenericCommandType.SetScene12FromDtr0:
                        case DaliStdGenericCommandType.SetScene13FromDtr0:
                        case DaliStdGenericCommandType.SetScene14FromDtr0:
                        case DaliStdGenericCommandType.SetScene15FromDtr0:
                        case DaliStdGenericCommandType.RemoveFromScene0:
                        case DaliStdGenericCommandType.RemoveFromScene1:
                        case DaliStdGenericCommandType.RemoveFromScene2:
                        case DaliStdGenericCommandType.RemoveFromScene3:
                        case DaliStdGenericCommandType.RemoveFromScene4:
                        case DaliStdGenericCommandType.RemoveFromScene5:
                        case DaliStdGenericCommandType.RemoveFromScene6:
                        case DaliStdGenericCommandType.RemoveFromScene7:
                        case DaliStdGenericCommandType.RemoveFromScene8:
                        case DaliStdGenericCommandType.RemoveFromScene9:
                        case DaliStdGenericCommandType.RemoveFromScene10:
                        case DaliStdGenericCommandType.RemoveFromScene11:
                        case DaliStdGenericCommandType.RemoveFromScene12:
                        case DaliStdGenericCommandType.RemoveFromScene13:
                        case DaliStdGenericCommandType.RemoveFromScene14:
                        case DaliStdGenericCommandType.RemoveFromScene15:
                        case DaliStdGenericCommandType.AddToGroup0:
                        case DaliStdGenericCommandType.AddToGroup1:
                        case DaliStdGenericCommandType.AddToGroup2:
                        case DaliStdGenericCommandType.AddToGroup3:
                        case DaliStdGenericCommandType.AddToGroup4:
                        case DaliStdGenericCommandType.AddToGroup5:
                        case DaliStdGenericCommandType.AddToGroup6:
                        case DaliStdGenericCommandType.AddToGroup7:
                        case DaliStdGenericCommandType.AddToGroup8:
                        case DaliStdGenericCommandType.AddToGroup9:
                        case DaliStdGenericCommandType.AddToGroup10:
                        case DaliStdGenericCommandType.AddToGroup11:
                        case DaliStdGenericCommandType.AddToGroup12:
                        case DaliStdGenericCommandType.AddToGroup13:
                        case DaliStdGenericCommandType.AddToGroup14:
                        case DaliStdGenericCommandType.AddToGroup15:
                        case DaliStdGenericCommandType.RemoveFromGroup0:
                        case DaliStdGenericCommandType.RemoveFromGroup1:
                        case DaliStdGenericCommandType.RemoveFromGroup2:
                        case DaliStdGenericCommandType.RemoveFromGroup3:
                        case DaliStdGenericCommandType.RemoveFromGroup4:
                        case DaliStdGenericCommandType.RemoveFromGroup5:
                        case DaliStdGenericCommandType.RemoveFromGroup6:
                        case DaliStdGenericCommandType.RemoveFromGroup7:
                        case DaliStdGenericCommandType.RemoveFromGroup8:
                        case DaliStdGenericCommandType.RemoveFromGroup9:
                        case DaliStdGenericCommandType.RemoveFromGroup10:
                        case DaliStdGenericCommandType.RemoveFromGroup11:
                        case DaliStdGenericCommandType.RemoveFromGroup12:
                        case DaliStdGenericCommandType.RemoveFromGroup13:
                        case DaliStdGenericCommandType.RemoveFromGroup14:
                        case DaliStdGenericCommandType.RemoveFromGroup15:
                            interpretation.MustSendTwice = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.StdSpecialCommand:
                    switch ((DaliStdSpecialCommandType)interpretation.Command)
                    {
                        case DaliStdSpecialCommandType.Initialise:
                        case DaliStdSpecialCommandType.Randomise:
                            interpretation.MustSendTwice = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmGenericCommand:
                    switch ((DaliOsmGenericCommandType)interpretation.Command)
                    {
                        case DaliOsmGenericCommandType.Reset:
                        case DaliOsmGenericCommandType.ConfigurationLock:
                        case DaliOsmGenericCommandType.ShortAddressRestoreFromBackup:
                        case DaliOsmGenericCommandType.ShortAddressBackup:
                        case DaliOsmGenericCommandType.ConfigurationUnlock:
                            interpretation.MustSendTwice = true;
                            break;
                        default:
                            // Values without a case are also flagged when their low byte lies in
                            // 0x20–0x21, 0x27–0x2A or 0x80–0x81. For example, a Syrovio generic
                            // command 0x28 gets MustSendTwice whether or not that value has a name
                            // in the enum.
                            var osmCommand = (byte)interpretation.Command;
                            if ((osmCommand >= 0x20 && osmCommand <= 0x21) ||
                                (osmCommand >= 0x27 && osmCommand <= 0x2a) ||
                                (osmCommand >= 0x80 && osmCommand <= 0x81))
                            {
                                interpretation.MustSendTwice = true;
                            }
                            break;
                    }
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmSpecialCommand:
                    switch ((DaliOsmSpecialCommandType)interpretation.Command)
                    {
                        case DaliOsmSpecialCommandType.Initialise:
                        case DaliOsmSpecialCommandType.Randomise:
                            interpretation.MustSendTwice = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmChannelCommand:
                    switch ((DaliOsmChannelCommandType)interpretation.Command)
                    {
                        case DaliOsmChannelCommandType.StoreChannelConfigurationIdFromDtr0Dtr1:
                        case DaliOsmChannelCommandType.StoreChannelConfigurationLevelFromDtr0Dtr1:
                        case DaliOsmChannelCommandType.StoreChannelConfigurationWattageFromDtr0Dtr1:
                            interpretation.MustSendTwice = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpGenericCommand:
                    switch ((DaliInpGenericCommandType)interpretation.Command)
                    {
                        case DaliInpGenericCommandType.IdentifyDevice:
                        case DaliInpGenericCommandType.ResetPowerCycleSeen:
                        case DaliInpGenericCommandType.Reset:
                        case DaliInpGenericCommandType.ResetMemoryBankByDtr0:
                        case DaliInpGenericCommandType.SetShortAddressByDtr0:
                        case DaliInpGenericCommandType.EnableWriteMemory:
                        case DaliInpGenericCommandType.EnableApplicationController:
                        case DaliInpGenericCommandType.DisableApplicationController:
                        case DaliInpGenericCommandType.SetOperatingModeByDtr0:
                        case DaliInpGenericCommandType.AddToDeviceGroups0_15ByDtr2Dtr1:
                        case DaliInpGenericCommandType.AddToDeviceGroups16_31ByDtr2Dtr1:
                        case DaliInpGenericCommandType.RemoveFromDeviceGroups0_15ByDtr2Dtr1:
                        case DaliInpGenericCommandType.RemoveFromDeviceGroups16_31ByDtr2Dtr1:
                        case DaliInpGenericCommandType.StartQuiescentMode:
                        case DaliInpGenericCommandType.StopQuiescentMode:
                        case DaliInpGenericCommandType.EnablePowerCycleNotification:
                        case DaliInpGenericCommandType.DisablePowerCycleNotification:
                        case DaliInpGenericCommandType.SavePersistentVariables:
                            interpretation.MustSendTwice = true;
                            break;
                        default:
                            // Likewise, any input generic command whose low byte is between 0x61
                            // and 0x68, e.g. 0x65, is flagged.
                            var inpCommand = (byte)interpretation.Command;
                            if (inpCommand >= 0x61 && inpCommand <= 0x68)
                            {
                                interpretation.MustSendTwice = true;
                            }
                            break;
                    }
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpSpecialCommand:
                    switch ((DaliInpSpecialCommandType)interpretation.Command)
                    {
                        case DaliInpSpecialCommandType.Initialise:
                        case DaliInpSpecialCommandType.Randomise:
                            interpretation.MustSendTwice = true;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Decodes the address byte of a 16-bit frame, which EvaluateDoubleBytes passes as Data[1].
        /// It returns the set type and reports the address and address type through the out
        /// parameters, which start as 0xFF and All.
        /// </summary>
        internal static DaliCommandInterpretation.DaliCommandSetType EvaluateStdDoubleData1Byte(out byte address, out DaliAddressType addressType, byte data)
        {
            address = 0xff;
            addressType = DaliAddressType.All;
            // A value from 0xA1 to 0xC9 that names a special command returns at once, before any
            // address decoding, keeping address 0xFF and type All.
            if ((data >= 0xa1) && (data <= 0xc9) && Enum.IsDefined(typeof(DaliCommand.DaliStdSpecialCommandType), data))
            {
                return DaliCommandInterpretation.DaliCommandSetType.StdSpecialCommand;
            }
            // 0xFC to 0xFF: bit 1 set (0xFE, 0xFF) is a broadcast to all, while 0xFC and 0xFD give
            // None. The address stays 0xFF in both cases.
            if ((data & 0xfc) == 0xfc)
            {
                if ((data & 0x02) == 0x02)
                {
                    addressType = DaliAddressType.All;
                }
                else
                {
                    addressType = DaliAddressType.None;
                }
            }
            else if ((data & 0xe0) == 0x80)
            {
                // Values 0x80 to 0x9F address a group held in bits 1 to 4; e.g. 0x85 gives group
                // 2.
                addressType = DaliAddressType.Group;
                address = (byte)((data >> 1) & 0x0f);
            }
            else
            {
                // Also reached by 0xA0–0xFB values not matched above, including 0xA1–0xC9 values
                // that name no special command. For example, 0x0A gives device 5, and 0xA5, if it
                // names no special command, gives device 0x12.
                addressType = DaliAddressType.Device;
                address = (byte)((data >> 1) & 0x3f);
            }
            // Bit 0 separates a command (set) from DAPC (clear). So 0x85 is a group generic
            // command, while 0x0A and 0xFE are DAPC.
            if ((data & 0x01) == 0x01)
            {
                return DaliCommandInterpretation.DaliCommandSetType.StdGenericCommand;
            }
            return DaliCommandInterpretation.DaliCommandSetType.StdDapc;
        }

        /// <summary>
        /// Classifies a 24-bit Syrovio input frame and extracts its address. Unmatched frames return
        /// None with address 0xff.
        /// </summary>
        internal static DaliCommandInterpretation.DaliCommandSetType EvaluateOsmTripleDataBytes(out byte address, out DaliAddressType addressType, byte[] data)
        {
            address = 0xff;
            addressType = DaliAddressType.None;
            DaliCommandInterpretation.DaliCommandSetType setType = DaliCommandInterpretation.DaliCommandSetType.None;
            // Bit 0 of Data[2] clear marks an input value, unless one of the earlier tests below
            // has already matched.
            var zeroD3 = (data[2] & 0x01) == 0x00;
            // True when Data[2] is 0xFE or 0xFF, i.e. a broadcast.
            var FD3 = (data[2] & 0xfe) == 0xfe;
            // The address is 0xFF for a broadcast, otherwise bits 1 to 6 of Data[2]; e.g. Data[2]
            // = 0x0B gives 5.
            var broadcast = FD3 ? (byte)0xff : (byte)((data[2] >> 1) & 0x3f);
            // The tests run in this order and the first match wins. Data[1] = 0xC0 means generic,
            // 0xC1–0xD1 means channel, and 0xFF with a named special command in Data[2] means
            // special. After these, any Data[2] with bit 0 clear is an input value. Only Data[0] =
            // 0x3B, Data[1] = 0xFE, Data[2] = 0xFF forms a device check.
            if (data[1] == 0xc0)
            {
                setType = DaliCommandInterpretation.DaliCommandSetType.OsmGenericCommand;
            }
            else if ((data[1] > 0xc0) && (data[1] <= 0xd1))
            {
                // Data[1] itself selects the channel command, which is why
                // EvaluateTripleBytesSyrovioInput stores Data[1] as the command.
                setType = DaliCommandInterpretation.DaliCommandSetType.OsmChannelCommand;
            }
            else if ((data[1] == 0xff) && Enum.IsDefined(typeof(DaliOsmSpecialCommandType), data[2]))
            {
                setType = DaliCommandInterpretation.DaliCommandSetType.OsmSpecialCommand;
            }
            else if (zeroD3)
            {
                setType = DaliCommandInterpretation.DaliCommandSetType.OsmInputValue;
            }
            else if ((data[2] == 0xff) && (data[1] == 0xfe) && (data[0] == 0x3b))
            {
                // A device check keeps address 0xFF and type None, because the switch below has no
                // case for it.
                setType = DaliCommandInterpretation.DaliCommandSetType.OsmInputDeviceCheck;
            }

            switch (setType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.OsmGenericCommand:
                    // Generic and channel commands share one addressing rule: broadcast gives All
                    // with 0xFF, anything else gives Device with bits 1 to 6 of Data[2].
                    address = broadcast;
                    addressType = FD3 ? DaliAddressType.All : DaliAddressType.Device;
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmSpecialCommand:
                    // Randomise takes its address from Data[0]. 0xFF gives None, 0x00 gives All,
                    // and an odd value below 0x80 gives the device in bits 1 to 6 (0x07 gives
                    // device 3). Anything else gives None.
                    if (data[2] == (byte)DaliOsmSpecialCommandType.Randomise)
                    {
                        if (data[0] == 0xff)
                        {
                            addressType = DaliAddressType.None;
                        }
                        else if (data[0] == 0)
                        {
                            addressType = DaliAddressType.All;
                        }
                        else if (((data[0] & 0x80) == 0x00) && ((data[0] & 0x01) == 0x01))
                        {
                            address = (byte)((data[0] >> 1) & 0x3f);
                            addressType = DaliAddressType.Device;
                        }
                        else
                        {
                            addressType = DaliAddressType.None;
                        }
                    }
                    else
                    {
                        // Every other special command is a broadcast, with the address left at
                        // 0xFF.
                        addressType = DaliAddressType.All;
                    }
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmChannelCommand:
                    address = broadcast;
                    addressType = FD3 ? DaliAddressType.All : DaliAddressType.Device;
                    break;
                // Always Device. When Data[2] is 0xFE the value still counts as an input value,
                // because bit 0 is clear, and broadcast makes the address 0xFF.
                case DaliCommandInterpretation.DaliCommandSetType.OsmInputValue:
                    address = broadcast;
                    addressType = DaliAddressType.Device;
                    break;
                default:
                    break;
            }
            return setType;
        }

        /// <summary>
        /// The bytes are not decoded. A genuine 8-bit frame becomes Query8BitResponse and any other
        /// length becomes set type None, both with no protocol type.
        /// </summary>
        internal static void EvaluateSingleByte(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame, bool isQuery8BitResponse)
        {
            if (interpretation == null)
            {
                return;
            }
            interpretation.ProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.None;
            interpretation.CommandSetType = isQuery8BitResponse ? DaliCommandInterpretation.DaliCommandSetType.Query8BitResponse : DaliCommandInterpretation.DaliCommandSetType.None;
            // Set unconditionally, so frames routed here never make CreateCommandInterpretation
            // return null.
            interpretation.IsValid = true;
        }

        /// <summary>
        /// Decodes and stores the address from Data[1] before the command is checked, then
        /// dispatches on the returned set type. Each sub-evaluator calls SetCommand only for a
        /// recognised opcode; a rejected one leaves the interpretation without a command, which the
        /// check in CreateCommandInterpretation turns into null.
        /// </summary>
        internal static void EvaluateDoubleBytes(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame)
        {
            if (interpretation == null)
            {
                return;
            }
            var data = commandFrame.Data;
            var setType = EvaluateStdDoubleData1Byte(out byte address0xff, out DaliAddressType addressType, data[1]);
            interpretation.SetAddress(addressType, address0xff);

            switch (setType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.StdDapc:
                    EvaluateDoubleBytesStdDapc(interpretation, commandFrame);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.StdGenericCommand:
                    EvaluateDoubleBytesStdGenericCommands(interpretation, commandFrame);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.StdSpecialCommand:
                    EvaluateDoubleBytesStdSpecialCommands(interpretation, commandFrame);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only frames reflected to both master and slave, or to the slave alone, change device
        /// state. Any other state, a null interpretation or null devices return without effect.
        /// </summary>
        internal static void ExecuteCommandInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            if (interpretation == null)
            {
                return;
            }

            if (interpretation.ReflectionState != BusReflectionState.ReflectionToMasterAndSlave &&
                interpretation.ReflectionState != BusReflectionState.ReflectionToSlave)
            {
                return;
            }

            if (devices == null)
            {
                return;
            }

            // Reset first, so a response frame left by an earlier command does not remain in place
            // when this command sets none.
            devices.SendResponseFrame = null;
            devices.ExecuteCommandInterpretation(interpretation);
        }

        /// <summary>
        /// Selects the 24-bit decoder by the line's input type. A null interpretation or frame
        /// returns without decoding.
        /// </summary>
        private static void EvaluateTripleBytes(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame, DaliLineInputType lineInputType)
        {
            if (interpretation == null || commandFrame == null)
            {
                return;
            }
            // Line types other than Syrovio and Dali leave the interpretation unresolved, so
            // CreateCommandInterpretation returns null.
            switch (lineInputType)
            {
                case DaliLineInputType.Syrovio:
                    EvaluateTripleBytesSyrovioInput(interpretation, commandFrame);
                    break;
                case DaliLineInputType.Dali:
                    EvaluateTripleBytesDaliInput(interpretation, commandFrame);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Delegates byte decoding to EvaluateInpTripleDataBytes. Address and sub-address are
        /// stored before the set type is examined, so they are set even when no command is
        /// recorded.
        /// </summary>
        private static void EvaluateTripleBytesDaliInput(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame)
        {
            if (interpretation == null || commandFrame == null)
            {
                return;
            }
            var data = commandFrame.Data;

            var setType = EvaluateInpTripleDataBytes(out var address0xff, out var addressType, out var subDevice0xff, out var subAddressType, out var command, data);
            interpretation.SetAddress(addressType, address0xff);
            interpretation.SetSubAddress(subAddressType, subDevice0xff);

            switch (setType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.InpGenericCommand:
                    // Generic commands are widened to uint, while special commands are passed
                    // exactly as EvaluateInpTripleDataBytes returned them.
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliInput, setType, (uint)command);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpSpecialCommand:
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliInput, setType, command);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpGenericEvent:
                    // Events and power-cycle events store command 0. Their content is kept only in
                    // the raw Data bytes, which CreateCommandInterpretation copies afterwards.
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliInput, setType, 0);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.InpPowerCycleEvent:
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliInput, setType, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each set type takes its command from a different byte: generic from Data[0], special
        /// from Data[2] and channel from Data[1]. Input values and device checks store 0. Example:
        /// Data = {0x21, 0xC0, 0xFF} gives a broadcast generic command 0x21, which
        /// SetSupportSendTwice then flags.
        /// </summary>
        private static void EvaluateTripleBytesSyrovioInput(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame)
        {
            if (interpretation == null || commandFrame == null)
            {
                return;
            }
            var data = commandFrame.Data;

            DaliCommandInterpretation.DaliCommandSetType setType = EvaluateOsmTripleDataBytes(out var address0xff, out var addressType, data);
            // Stored before the switch, so an unmatched frame still carries address 0xFF and type
            // None.
            interpretation.SetAddress(addressType, address0xff);

            switch (setType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.OsmInputValue:
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput, setType, 0);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmGenericCommand:
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput, setType, data[0]);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmSpecialCommand:
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput, setType, data[2]);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmChannelCommand:
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput, setType, data[1]);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmInputDeviceCheck:
                    interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput, setType, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// DAPC has no opcode, so Command is stored as 0 and the value byte stays only in Data[0].
        /// </summary>
        private static void EvaluateDoubleBytesStdDapc(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame)
        {
            var data = commandFrame.Data;
            if ((data[1] & 0x01) == 0x01)
            {
                return;
            }
            interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard, DaliCommandInterpretation.DaliCommandSetType.StdDapc, 0);
        }

        /// <summary>
        /// An opcode in Data[0] that the generic enum does not define leaves the interpretation
        /// without a command. Example: Data[0] = 0x20 with Data[1] = 0x03 decodes device 1 and, if
        /// 0x20 is defined, command 0x20.
        /// </summary>
        private static void EvaluateDoubleBytesStdGenericCommands(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame)
        {
            var data = commandFrame.Data;
            if (!Enum.IsDefined(typeof(DaliCommand.DaliStdGenericCommandType), data[0]))
            {
                return;
            }
            interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                DaliCommandInterpretation.DaliCommandSetType.StdGenericCommand, data[0]);
        }

        /// <summary>
        /// The opcode is Data[1], the same byte that was used for addressing. The address type
        /// stays All from EvaluateStdDoubleData1Byte, except for Randomise.
        /// </summary>
        private static void EvaluateDoubleBytesStdSpecialCommands(DaliCommandInterpretation interpretation, IDaliCommandFrame commandFrame)
        {
            var data = commandFrame.Data;
            if (!Enum.IsDefined(typeof(DaliCommand.DaliStdSpecialCommandType), data[1]))
            {
                return;
            }
            interpretation.SetCommand(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                DaliCommandInterpretation.DaliCommandSetType.StdSpecialCommand, data[1]);
            // For Randomise, Data[0] replaces that broadcast address. 0xFF gives None, 0x00 gives
            // All, and an odd value below 0x80 gives the device in bits 1 to 6. Anything else
            // gives None, with the address left at 0xFF.
            if (data[1] == (byte)DaliCommand.DaliStdSpecialCommandType.Randomise)
            {
                if (data[0] == 0xff)
                {
                    interpretation.AddressType = DaliAddressType.None;
                }
                else if (data[0] == 0)
                {
                    interpretation.AddressType = DaliAddressType.All;
                }
                else if (((data[0] & 0x80) == 0x00) && ((data[0] & 0x01) == 0x01))
                {
                    interpretation.Address = (byte)((data[0] >> 1) & 0x3f);
                    interpretation.AddressType = DaliAddressType.Device;
                }
                else
                {
                    interpretation.AddressType = DaliAddressType.None;
                }
            }
        }
    }
}
