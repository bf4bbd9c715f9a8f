/*
 * Turns raw DALI bus frames into AH command frames and hands them on. K(IDaliCommandFrame, bool)
 * converts a frame by its bit count (8, 16 or 24) and, for 24-bit frames, by the line's input
 * type. The AH overload then filters by reflection state, flags commands that must be sent twice
 * and records whether the frame actually repeats an earlier one. It then passes Collision-state
 * frames to the device manager and finally runs each registered NW processor in registration
 * order. The address and command decoders are static and stateless. The instance state is the
 * processor list, the line, the device manager and the send-twice tracker, all set in the
 * constructor.
 */
namespace Torverex.Dali {
  using Torverex.Devices.Contracts.Internal.Dali.Engine;
  using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
  using log4net;
  using System;
  using System.Collections.Generic;
  /// <summary>
  /// Manages DALI packet commandframe processing that is independent of specific impementations
  /// </summary>
  sealed partial class GH {
    /// <summary>
    /// Shared by every GH instance; the repository and logger names come from QBY.K lookups.
    /// </summary>
    private static readonly ILog logbook = LogManager.GetLogger(DaliLogRepositories.Ensure(QBY.K(4942)), QBY.K(4949));
    /// <summary>
    /// Registered processors, kept free of duplicate references by K(NW) and run in list order for
    /// each processed frame.
    /// </summary>
    private readonly List<NW> processors;
    /// <summary>
    /// Supplies LineInputType, which decides how 24-bit frames are parsed.
    /// </summary>
    private readonly MI line;
    private readonly string name;
    private readonly AI devices;
    /// <summary>
    /// Tracks frame data and timestamps so K(AH, bool) can set IsSentTwice.
    /// </summary>
    private readonly WH sendTwiceCommands;

    /// <summary>
    /// Collaborators are stored as given with no null checks; a null line only fails when a frame
    /// is first converted, and a null device manager is skipped during processing.
    /// </summary>
    internal GH(MI line, AI devices, string name) {
      this.line = line;
      processors = new List<NW>();
      this.name = name;
      sendTwiceCommands = new WH();
      this.devices = devices;
    }
    /// <summary>
    /// Gets the name of the manager.
    /// </summary>
    public string Name {
      get { return name; }
    }
    /// <summary>
    /// Gets the logbook for this class.
    /// </summary>
    public static log4net.ILog Logbook {
      get { return logbook; }
    }
    /// <summary>
    /// Gets the devices manager.
    /// </summary>
    public AI Devices {
      get { return devices; }
    }
    /// <summary>
    /// Gets the send twice commands manager.
    /// </summary>
    public WH SendTwiceCommands {
      get { return sendTwiceCommands; }
    }
    /// <summary>
    /// Registers a processor once, comparing by reference regardless of any Equals override, so
    /// repeating the call with the same object does nothing; a null processor throws
    /// ArgumentNullException.
    /// </summary>
    public void K(NW processor) {
      if(processor == null) {
        throw new ArgumentNullException(QBY.K(7538));
      }
      foreach(NW other in processors) {
        if((object)other == (object)processor) {
          return;
        }
      }
      processors.Add(processor);
    }
    /// <summary>
    /// Removes the processor by reference, scanning from the end; since K(NW) forbids duplicates at
    /// most one entry matches, and an unknown or null processor leaves the list unchanged.
    /// </summary>
    public void D(NW processor) {
      for(int i = processors.Count - 1; i >= 0; i--) {
        if((object)processors[i] == (object)processor) {
          processors.RemoveAt(i);
          return;
        }
      }
    }
    /// <summary>
    /// Unregisters all processors; frames processed afterwards still reach the device manager.
    /// </summary>
    public void K() {
      processors.Clear();
    }
    /// <summary>
    /// Builds a one-line diagnostic text for a frame. It shows the protocol, then the command name
    /// from the enum matching its command set (UG for five sets), no command for M frames and the
    /// raw number for unknown sets. It then adds the address type, the address only when it is
    /// Single, the three data bytes and the sent-twice flag. The frame must not be null and Data
    /// must hold at least three bytes.
    /// </summary>
    public static string K(AH frame) {
      string sResult = QBY.K(7555) + frame.ProtocolType.ToString() + QBY.K(7584);
      switch(frame.CommandSetType) {
        case AH.PH.S: {
          // Casting to an enum prints the member name when defined and the plain number otherwise,
          // so undefined commands still appear.
          sResult += QBY.K(7593) + ((DaliCommandBase.DaliStdGenericCommandType)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.O: {
          sResult += QBY.K(7593) + ((DaliCommandBase.DaliStdSpecialCommandType)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.J: {
          sResult += QBY.K(7593) + ((DaliCommandBase.CG)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.F: {
          sResult += QBY.K(7593) + ((DaliCommandBase.DaliOsmSpecialCommandType)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.N: {
          sResult += QBY.K(7593) + ((DaliCommandBase.UG)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.U: {
          sResult += QBY.K(7593) + ((DaliCommandBase.UG)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.T: {
          sResult += QBY.K(7593) + ((DaliCommandBase.UG)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.H: {
          sResult += QBY.K(7593) + ((DaliCommandBase.UG)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.Q: {
          sResult += QBY.K(7593) + ((DaliCommandBase.UG)(uint)frame.Command) + QBY.K(5265);
          break;
        }
        case AH.PH.M: {
          break;
        }
        default: {
          sResult += QBY.K(7612) + frame.Command.ToString() + QBY.K(5265);
          break;
        }
      }
      sResult += QBY.K(7657) + frame.AddressType.ToString() + QBY.K(7692) + ((frame.AddressType == (DaliAddressType)DaliAddressType.Single) ? (QBY.K(7722) + frame.Address.ToString()) : QBY.K(7713)) + QBY.K(7725) + frame.Data[0].ToString() + QBY.K(7734) + frame.Data[1].ToString() + QBY.K(7743) + frame.Data[2].ToString() + QBY.K(7752) + frame.IsSentTwice.ToString() + QBY.K(4925);
      return sResult;
    }
    /// <summary>
    /// Converts the raw frame using this line's input type and processes the result; a frame that
    /// cannot be converted yields null.
    /// </summary>
    internal AH K(IDaliCommandFrame frame, bool skipProcessors) {
      AH cmdFrame = K(frame, line.LineInputType);
      return this.K(cmdFrame, skipProcessors);
    }
    /// <summary>
    /// Processes a converted frame. With skipProcessors the reflection state is forced to Collision
    /// so the frame passes the device manager's state check, while the processors are skipped.
    /// Otherwise only frames already in the Collision, FrameErrorResponse or Timeout state
    /// continue, and all others return null.
    /// </summary>
    internal AH K(AH frame, bool skipProcessors) {
      if(frame == null) {
        return null;
      }
      if(skipProcessors) {
        frame.fv = BusReflectionState.Collision;
      } else if(frame.fv != BusReflectionState.Collision && frame.fv != BusReflectionState.Collision && frame.fv != BusReflectionState.FrameErrorResponse && frame.fv != BusReflectionState.Timeout) {
        return null;
      }
      // Marks MustSendTwice for the command before the tracker decides, from the data bytes and
      // timestamp, whether this frame repeats an earlier one.
      abu(frame);
      frame.IsSentTwice = SendTwiceCommands.K(frame.Data, frame.TimestampInMicros);
      // The device manager sees the frame before any processor, and only if its state is
      // Collision.
      K(frame, Devices);
      if(!skipProcessors) {
        // Every processor receives the same frame object, so changes made by one are visible to
        // the next.
        foreach(NW processor in processors) {
          processor.Q(frame, Devices);
        }
      }
      return frame;
    }
    /// <summary>
    /// Builds an AH from a raw frame, with the bit count picking the parser. 8 bits gives an S
    /// frame, and 16 bits a forward frame decoded from Data[1] as address and Data[0] as command.
    /// 24 bits gives an extended frame parsed per line input type, and any other length an M frame
    /// marked FrameErrorResponse. Null input or a frame left invalid returns null; otherwise the
    /// three data bytes and the bit count are copied, so Data must hold at least three bytes.
    /// </summary>
    internal static AH K(IDaliCommandFrame frame, DaliLineInputType lineInputType) {
      if((object)frame == null) {
        return null;
      }
      AH cmdResult = new AH(frame.TimestampInMicros, frame.ReflectionState);
      if(frame.Direction == SignalDirection.ToEngine) {
        // The controller timestamp is only recorded for frames travelling toward the engine.
        cmdResult.ControllerTimestampInMs = frame.TimestampInMs;
      }
      // fv starts as the source's reflection state; only the default branch below overrides it.
      cmdResult.fv = frame.ReflectionState;
      int bitCount = frame.BitCount;
      switch(bitCount) {
        case 8: {
          K(cmdResult, frame, true);
          break;
        }

        case 16: {
          K(cmdResult, frame);
          break;
        }

        case 24: {
          ParseExtendedFrame(cmdResult, frame, lineInputType);
          break;
        }

        default: {
          K(cmdResult, frame, false);
          cmdResult.fv = BusReflectionState.FrameErrorResponse;
          break;
        }
      }
      if(!cmdResult.IsValid) {
        return null;
      }
      // MustSendTwice is set from the parsed command set and command before the data copy.
      abu(cmdResult);
      cmdResult.Data[0] = frame.Data[0];
      cmdResult.Data[1] = frame.Data[1];
      cmdResult.Data[2] = frame.Data[2];
      cmdResult.set_K(frame.BitCount);
      return cmdResult;
    }
    /// <summary>
    /// Flags commands that must be sent twice, by command set. In S these are the listed generic
    /// commands, in O and F Initialise and Randomise, in J commands 32–33, 39–42 and 128–129. In N
    /// they are StoreChannelConfigurationIdFromDtr0Dtr1 or commands 208–209. The flag is only ever
    /// set, never cleared, and other command sets are left alone.
    /// </summary>
    internal static void abu(AH frame) {
      if(frame == null) {
        return;
      }
      AH.PH t = frame.CommandSetType;
      switch(t) {
        default: {
          break;
        }

        case AH.PH.S: {
          DaliCommandBase.DaliStdGenericCommandType command = (DaliCommandBase.DaliStdGenericCommandType)(uint)frame.Command;
          switch(command) {
            case DaliCommandBase.DaliStdGenericCommandType.Reset:
            case DaliCommandBase.DaliStdGenericCommandType.StoreActualLevelInDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SavePersistentVariables:
            case DaliCommandBase.DaliStdGenericCommandType.SetOperatingModeFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.ResetMemoryBankFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.IdentifyDevice:
            case DaliCommandBase.DaliStdGenericCommandType.SetMaxLevelFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetMinLevelFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetSystemFailureLevelFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetPowerOnLevelFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetFadeTimeFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetFadeRateFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene0FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene1FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene2FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene3FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene4FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene5FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene6FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene7FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene8FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene9FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene10FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene11FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene12FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene13FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene14FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.SetScene15FromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene0:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene1:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene2:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene3:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene4:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene5:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene6:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene7:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene8:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene9:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene10:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene11:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene12:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene13:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene14:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromScene15:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup0:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup1:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup2:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup3:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup4:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup5:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup6:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup7:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup8:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup9:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup10:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup11:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup12:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup13:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup14:
            case DaliCommandBase.DaliStdGenericCommandType.AddToGroup15:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup0:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup1:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup2:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup3:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup4:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup5:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup6:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup7:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup8:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup9:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup10:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup11:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup12:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup13:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup14:
            case DaliCommandBase.DaliStdGenericCommandType.RemoveFromGroup15:
            case DaliCommandBase.DaliStdGenericCommandType.SetShortAddressFromDtr0:
            case DaliCommandBase.DaliStdGenericCommandType.EnableWriteMemory: {
              frame.MustSendTwice = true;
              break;
            }

            default: {
              break;
            }
          }
          break;
        }

        case AH.PH.O: {
          DaliCommandBase.DaliStdSpecialCommandType command = (DaliCommandBase.DaliStdSpecialCommandType)(uint)frame.Command;
          switch(command) {
            case DaliCommandBase.DaliStdSpecialCommandType.Initialise:
            case DaliCommandBase.DaliStdSpecialCommandType.Randomise: {
              frame.MustSendTwice = true;
              break;
            }

            default: {
              break;
            }
          }
          break;
        }

        case AH.PH.J: {
          // Only the low byte of the command is tested; e.g. 40 falls in 39–42 and is flagged, 34
          // is not.
          byte command = (byte)frame.Command;
          if((command >= 32 && command <= 33) || (command >= 39 && command <= 42) || (command >= 128 && command <= 129)) {
            frame.MustSendTwice = true;
          }
          break;
        }

        case AH.PH.F: {
          DaliCommandBase.DaliOsmSpecialCommandType command = (DaliCommandBase.DaliOsmSpecialCommandType)(uint)frame.Command;
          switch(command) {
            case DaliCommandBase.DaliOsmSpecialCommandType.Initialise:
            case DaliCommandBase.DaliOsmSpecialCommandType.Randomise: {
              frame.MustSendTwice = true;
              break;
            }

            default: {
              break;
            }
          }
          break;
        }

        case AH.PH.N: {
          DaliCommandBase.UG command = (DaliCommandBase.UG)(uint)frame.Command;
          // The byte cast keeps the low 8 bits; e.g. command 209 is flagged, 210 is not.
          if(command == DaliCommandBase.UG.StoreChannelConfigurationIdFromDtr0Dtr1 || ((byte)command >= 208 && (byte)command <= 209)) {
            frame.MustSendTwice = true;
          }
          break;
        }
      }
    }
    /// <summary>
    /// Decodes a 16-bit frame's address byte. Bytes 161–201 that name a special command return O
    /// with the defaults address 255 and Broadcast. Otherwise 0xFC–0xFF give Special (bit 1 clear)
    /// or Broadcast (bit 1 set) with address 255, and 0x80–0x9F give Group with bits 1–4. Anything
    /// else gives Single with bits 1–6. Bit 0 then picks S (set) or M (clear). E.g. 0x85 is group 2
    /// with S; 0x06 is single 3 with M.
    /// </summary>
    internal static AH.PH K(out byte address, out DaliAddressType addressType, byte addressByte) {
      address = 255;
      addressType = (DaliAddressType)DaliAddressType.Broadcast;
      if(addressByte >= 161 && addressByte <= 201 && Enum.IsDefined(typeof(DaliCommandBase.DaliStdSpecialCommandType), addressByte)) {
        return AH.PH.O;
      }
      if((addressByte & 252) == 252) {
        addressType = (addressByte & 2) == 2 ? ((DaliAddressType)DaliAddressType.Broadcast) : ((DaliAddressType)DaliAddressType.Special);
      } else if((addressByte & 224) == 128) {
        addressType = (DaliAddressType)DaliAddressType.Group;
        address = (byte)((addressByte >> 1) & 15);
      } else {
        addressType = (DaliAddressType)DaliAddressType.Single;
        address = (byte)((addressByte >> 1) & 63);
      }
      if((addressByte & 1) == 1) {
        return AH.PH.S;
      } else {
        return AH.PH.M;
      }
    }
    /// <summary>
    /// Decodes a 24-bit frame with Data[2] as address byte, testing in this order. Data[1] = 192
    /// gives J, and 193–209 gives N. Data[1] = 255 with Data[2] defined in
    /// DaliOsmSpecialCommandType gives F. A clear bit 0 in Data[2] gives V, and Data[0..2] = 59,
    /// 254, 255 gives E. Anything else stays K. Defaults are address 255 and Special; because of
    /// the order, Data[1] = 192 is J even when bit 0 of Data[2] is clear.
    /// </summary>
    internal static AH.PH K(out byte address, out DaliAddressType addressType, byte[] data) {
      address = 255;
      addressType = (DaliAddressType)DaliAddressType.Special;
      AH.PH t = AH.PH.K;
      bool isLongAddress = (data[2] & 1) == 0;
      bool isBroadcastAddress = (data[2] & 254) == 254;
      // Broadcast bytes 0xFE and 0xFF map to 255; otherwise bits 1–6 are used, e.g. 0x0B gives 5.
      byte short_address = (byte)(isBroadcastAddress ? 255 : ((data[2] >> 1) & 63));
      if(data[1] == 192) {
        t = AH.PH.J;
      } else if(data[1] > 192 && data[1] <= 209) {
        t = AH.PH.N;
      } else if(data[1] == 255 && Enum.IsDefined(typeof(DaliCommandBase.DaliOsmSpecialCommandType), data[2])) {
        t = AH.PH.F;
      } else if(isLongAddress) {
        t = AH.PH.V;
      } else if(data[2] == 255 && data[1] == 254 && data[0] == 59) {
        t = AH.PH.E;
      }
      switch(t) {
        case AH.PH.J: {
          address = short_address;
          addressType = isBroadcastAddress ? ((DaliAddressType)DaliAddressType.Broadcast) : ((DaliAddressType)DaliAddressType.Single);
          break;
        }

        case AH.PH.F: {
          // For commands 183 and 185 only, Data[0] with bits 0 and 7 both set carries a single
          // address in bits 1–6, e.g. 0x85 gives 2; otherwise the defaults stay.
          if(data[2] == 183 || data[2] == 185) {
            if(((data[0] & 1) == 1) && (data[0] & 128) == 128) {
              address = (byte)((data[0] >> 1) & 63);
              addressType = (DaliAddressType)DaliAddressType.Single;
            }
          }
          break;
        }

        case AH.PH.N: {
          address = short_address;
          addressType = isBroadcastAddress ? ((DaliAddressType)DaliAddressType.Broadcast) : ((DaliAddressType)DaliAddressType.Single);
          break;
        }

        // V frames take the short address as Single regardless of the broadcast test.
        case AH.PH.V: {
          address = short_address;
          addressType = (DaliAddressType)DaliAddressType.Single;
          break;
        }
      }
      return t;
    }
    /// <summary>
    /// Initializes an 8-bit frame (S) or an unrecognized-length frame (M) as DaliInput and valid,
    /// without decoding any command or address; source is not read.
    /// </summary>
    internal static void K(AH frame, IDaliCommandFrame source, bool isStandardCommand) {
      if(frame == null) {
        return;
      }
      frame.ProtocolType = (DaliProtocolType)DaliProtocolType.DaliInput;
      frame.CommandSetType = (AH.PH)(isStandardCommand ? ((uint)AH.PH.S) : ((uint)AH.PH.M));
      frame.IsValid = true;
    }
    /// <summary>
    /// Parses a 16-bit forward frame: the address byte Data[1] sets address and type, and its
    /// decoded command set chooses the parser. The decoder returns only S, M or O, so one of the
    /// three branches always runs.
    /// </summary>
    internal static void K(AH frame, IDaliCommandFrame source) {
      if(frame == null) {
        return;
      }
      byte[] data = source.Data;
      byte iSub = 0;
      DaliAddressType iType = (DaliAddressType)DaliAddressType.Single;
      AH.PH t = K(out iSub, out iType, data[1]);
      frame.K(iType, iSub);
      switch(t) {
        case AH.PH.S: {
          ParseGenericCommandFrame(frame, source);
          break;
        }

        case AH.PH.M: {
          ParseDirectLevelFrame(frame, source);
          break;
        }

        case AH.PH.O: {
          ParseSpecialCommandFrame(frame, source);
          break;
        }
      }
    }
    /// <summary>
    /// Passes the frame to the device manager only when its state is Collision and a manager
    /// exists, clearing SendResponseFrame before the call.
    /// </summary>
    internal static void K(AH frame, AI deviceManager) {
      if(frame == null) {
        return;
      }
      if(frame.fv != BusReflectionState.Collision && frame.fv != BusReflectionState.Collision) {
        return;
      }
      if(deviceManager == null) {
        return;
      }
      deviceManager.SendResponseFrame = null;
      deviceManager.S(frame);
    }
    /// <summary>
    /// Only the two input types below parse 24-bit frames; any other type leaves the frame as
    /// constructed, and the converter then returns it only if it is already valid.
    /// </summary>
    private static void ParseExtendedFrame(AH frame, IDaliCommandFrame source, DaliLineInputType lineInputType) {
      if(frame == null || (object)source == null) {
        return;
      }
      switch(lineInputType) {
        case DaliLineInputType.SpecialPacket11Bit: {
          ParseSpecialPacketFrame(frame, source);
          break;
        }

        case DaliLineInputType.StandardPacket9_24Bit: {
          ParseStandardPacketFrame(frame, source);
          break;
        }
      }
    }
    /// <summary>
    /// Decodes Data through the six-output K overload and stores address, sub-address and master
    /// value. It then sets protocol Terminate: U and T carry the decoded value, H and Q carry 0,
    /// and other sets leave the command unset.
    /// </summary>
    private static void ParseStandardPacketFrame(AH frame, IDaliCommandFrame source) {
      if(frame == null || (object)source == null) {
        return;
      }
      byte[] data = source.Data;
      byte iSub = 0, iMaster = 0;
      uint value2 = 0u;
      DaliAddressType iType = (DaliAddressType)DaliAddressType.Single;
      DaliSubAddressType sSub;
      AH.PH t = K(out iSub, out iType, out iMaster, out sSub, out value2, data);
      frame.K(iType, iSub);
      frame.K(sSub, iMaster);
      switch(t) {
        case AH.PH.U: {
          frame.K(DaliProtocolType.Terminate, t, value2);
          break;
        }

        case AH.PH.T: {
          frame.K(DaliProtocolType.Terminate, t, value2);
          break;
        }

        case AH.PH.H: {
          frame.K(DaliProtocolType.Terminate, t, 0u);
          break;
        }

        case AH.PH.Q: {
          frame.K(DaliProtocolType.Terminate, t, 0u);
          break;
        }
      }
    }
    /// <summary>
    /// Decodes Data with the 24-bit address decoder and stores the command per set: V and E carry
    /// 0, J carries Data[0], F Data[2], N Data[1]; a K result sets nothing more.
    /// </summary>
    private static void ParseSpecialPacketFrame(AH frame, IDaliCommandFrame source) {
      if(frame == null || (object)source == null) {
        return;
      }
      byte[] data = source.Data;
      byte iSub = 0;
      DaliAddressType iType = (DaliAddressType)DaliAddressType.Special;
      AH.PH t = K(out iSub, out iType, data);
      frame.K(iType, iSub);
      switch(t) {
        case AH.PH.V: {
          frame.K(DaliProtocolType.ExtendedStandardDq, t, 0u);
          break;
        }

        case AH.PH.J: {
          frame.K(DaliProtocolType.ExtendedStandardDq, t, (uint)data[0]);
          break;
        }

        case AH.PH.F: {
          frame.K(DaliProtocolType.ExtendedStandardDq, t, (uint)data[2]);
          break;
        }

        case AH.PH.N: {
          frame.K(DaliProtocolType.ExtendedStandardDq, t, (uint)data[1]);
          break;
        }

        case AH.PH.E: {
          frame.K(DaliProtocolType.ExtendedStandardDq, t, 0u);
          break;
        }
      }
    }
    /// <summary>
    /// Direct-level frames carry command value 0, and the level stays in Data[0], which the
    /// converter copies afterwards. The bit-0 test matches the decoder's rule for M, so a set bit
    /// leaves the frame unparsed.
    /// </summary>
    private static void ParseDirectLevelFrame(AH frame, IDaliCommandFrame source) {
      var data = source.Data[1];
      if((data & 1) == 1) {
        return;
      }

      frame.K(DaliProtocolType.DaliStandard, AH.PH.M, 0u);
    }
    /// <summary>
    /// Only opcodes in Data[0] defined in the generic command enum are accepted; others leave the
    /// frame unparsed.
    /// </summary>
    private static void ParseGenericCommandFrame(AH frame, IDaliCommandFrame source) {
      if(!Enum.IsDefined(typeof(DaliCommandBase.DaliStdGenericCommandType), source.Data[0])) {
        return;
      }
      frame.K(DaliProtocolType.DaliStandard, AH.PH.S, (uint)source.Data[0]);
    }
    /// <summary>
    /// For special commands the code sits in the address byte Data[1]. Command 165 also reads an
    /// address from Data[0]: 255 gives Special and 0 Broadcast. Bit 7 clear with bit 0 set gives
    /// Single with bits 1–6 (e.g. 0x07 gives 3). Any other value gives Special.
    /// </summary>
    private static void ParseSpecialCommandFrame(AH frame, IDaliCommandFrame source) {
      if(!Enum.IsDefined(typeof(DaliCommandBase.DaliStdSpecialCommandType), source.Data[1])) {
        return;
      }
      frame.K(DaliProtocolType.DaliStandard, AH.PH.O, (uint)source.Data[1]);
      if(frame.Command == 165u) {
        if(source.Data[0] == 255) {
          frame.AddressType = (DaliAddressType)DaliAddressType.Special;
        } else if(source.Data[0] == 0) {
          frame.AddressType = (DaliAddressType)DaliAddressType.Broadcast;
        } else if((source.Data[0] & 128) == 0 && (source.Data[0] & 1) == 1) {
          byte device = (byte)((source.Data[0] >> 1) & 63);
          frame.Address = device;
          frame.AddressType = (DaliAddressType)DaliAddressType.Single;
        } else {
          frame.AddressType = (DaliAddressType)DaliAddressType.Special;
        }
      }
    }
  }
}
