/*
 * Command-sequence classes for OSM and input ("Inp") DALI devices: each constructor passes the
 * property and transaction id to DaliCommandSequence and then calls Add once or more to build an
 * ordered list of commands. Most wrap a single command. The multi-step ones load DTR registers
 * before a command that reads them, send a 24-bit search address as three byte commands (low,
 * middle, high), or bracket memory writes with a write-enable. Memory-bank reads and writes for
 * input devices mark their DTR and memory commands Priority4, while other commands keep their
 * default priority.
 */
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine.Commands.PropertyMemory;
using Torverex.Devices.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Exceptions;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Commands;
using Torverex.Dali.Engine.Commands.OsmInput;
using Torverex.Dali.Engine.Commands.StdInput;

namespace Torverex.Dali.Engine
{
  //OSM input device commands

  internal class DaliOsmRandomiseCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Single broadcast-free randomise command for OSM devices; no address is passed, so the
    /// command itself decides which devices respond.
    /// </summary>
    internal DaliOsmRandomiseCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new OsmRandomise());
    }
  }

  internal class DaliOsmSearchAddressCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Sends only the search-address bytes that differ from the previous search address; e.g. new
    /// 0x123456 and old 0x123400 add just OsmSearchAddressL(0x56). Bits above bit 23 are masked off
    /// and never sent.
    /// </summary>
    internal DaliOsmSearchAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, uint newSearchAddress, uint oldSearchAddress) :
        base(daliProperty, transactionId)
    {
      byte newData = (byte)(newSearchAddress & 0xFF);
      byte oldData = (byte)(oldSearchAddress & 0xFF);
      if (newData != oldData)
        Add(new OsmSearchAddressL(newData));
      newData = (byte)((newSearchAddress >> 8) & 0xFF);
      oldData = (byte)((oldSearchAddress >> 8) & 0xFF);
      if (newData != oldData)
        Add(new OsmSearchAddressM(newData));
      newData = (byte)((newSearchAddress >> 16) & 0xFF);
      oldData = (byte)((oldSearchAddress >> 16) & 0xFF);
      if (newData != oldData)
        Add(new OsmSearchAddressH(newData));
      //band aid for SearchAddres(0xFFFFFF)
      if (CommandsCount == 0)
      {
        // When new and old addresses are equal, e.g. both 0xFFFFFF, nothing was added above, so
        // the high byte (0xFF here) is sent on its own and the sequence is never empty.
        newData = (byte)((newSearchAddress >> 16) & 0xFF);
        Add(new OsmSearchAddressH(newData));
      }
    }

    /// <summary>
    /// Unconditional form: always sends all three bytes, low, middle, high; e.g. 0x0A0B0C gives L
    /// 0x0C, M 0x0B, H 0x0A.
    /// </summary>
    internal DaliOsmSearchAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, uint newSearchAddress) :
        base(daliProperty, transactionId)
    {
      byte newData = (byte)(newSearchAddress & 0xFF);
      Add(new OsmSearchAddressL(newData));
      newData = (byte)((newSearchAddress >> 8) & 0xFF);
      Add(new OsmSearchAddressM(newData));
      newData = (byte)((newSearchAddress >> 16) & 0xFF);
      Add(new OsmSearchAddressH(newData));
    }
  }

  internal class DaliOsmCompareCmdSeq : DaliCommandSequence
  {
    internal DaliOsmCompareCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new OsmCompare());
    }
  }

  internal class DaliOsmProgramShortAddressCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Programs the given short address into whichever OSM device or devices are currently
    /// selected; no target address is passed.
    /// </summary>
    internal DaliOsmProgramShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) :
        base(daliProperty, transactionId)
    {
      Add(new OsmProgramShortAddress(shortAddress));
    }
  }

  internal class DaliOsmQueryShortAddressCmdSeq : DaliCommandSequence
  {
    internal DaliOsmQueryShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new OsmQueryShortAddress());
    }
  }

  internal class DaliOsmVerifyShortAddressCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Carries the short address to compare against; the command takes no separate target address.
    /// </summary>
    internal DaliOsmVerifyShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) :
        base(daliProperty, transactionId)
    {
      Add(new OsmVerifyShortAddress(shortAddress));
    }
  }

  internal class DaliOsmWithdrawCmdSeq : DaliCommandSequence
  {
    internal DaliOsmWithdrawCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new OsmWithdraw());
    }
  }

  internal class DaliOsmReadInitialMemoryBankCellCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// DTR0 is loaded with the cell index and DTR1 with the bank index before the read, so the read
    /// addressed to this single short address uses them; reordering would read with stale DTR
    /// values.
    /// </summary>
    internal DaliOsmReadInitialMemoryBankCellCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress,
        byte bankIndex, byte cellIndex) : base(daliProperty, transactionId)
    {
      Add(new OsmDtr0(cellIndex));
      Add(new OsmDtr1(bankIndex));
      Add(new OsmReadMemoryLocationFromDtr0Dtr1(DaliAddressType.Single, shortAddress));
    }
  }

  internal class DaliOsmReadMemoryLocationFromDtr0Dtr1CmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Sets no DTR register, so the location read is whatever DTR0 and DTR1 hold from commands sent
    /// earlier, e.g. a previous DaliOsmReadInitialMemoryBankCellCmdSeq.
    /// </summary>
    internal DaliOsmReadMemoryLocationFromDtr0Dtr1CmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) :
        base(daliProperty, transactionId)
    {
      Add(new OsmReadMemoryLocationFromDtr0Dtr1(DaliAddressType.Single, shortAddress));
    }
  }

  internal class DaliOsmResetCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Unlike the discovery commands above, reset and identify take an address type and address, so
    /// they can be sent to one device, a group or broadcast.
    /// </summary>
    internal DaliOsmResetCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType addressType, byte address) :
        base(daliProperty, transactionId)
    {
      Add(new OsmReset(addressType, address));
    }
  }

  internal class DaliOsmIdentifyDeviceCmdSeq : DaliCommandSequence
  {
    internal DaliOsmIdentifyDeviceCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType addressType, byte address) :
        base(daliProperty, transactionId)
    {
      Add(new OsmIdentifyDevices(addressType, address));
    }
  }

  internal class DaliInpOsmStartQuiescentModeCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Broadcasts quiescent mode to input devices and OSM devices, then disables OSM channel signal
    /// mode and the OSM signal, four commands in this order.
    /// </summary>
    internal DaliInpOsmStartQuiescentModeCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpStartQuiescentMode(DaliAddressType.Broadcast));
      Add(new OsmStartQuiescentMode(DaliAddressType.Broadcast));
      Add(new OsmDisableChannelSignalMode(DaliAddressType.Broadcast));
      Add(new OsmDisableSignal(DaliAddressType.Broadcast));
    }
  }

  internal class DaliInpOsmStopQuiescentModeCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Mirror of the start sequence: leaves quiescent mode for both device kinds and re-enables OSM
    /// channel signal mode and signal.
    /// </summary>
    internal DaliInpOsmStopQuiescentModeCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpStopQuiescentMode(DaliAddressType.Broadcast));
      Add(new OsmStopQuiescentMode(DaliAddressType.Broadcast));
      Add(new OsmEnableChannelSignalMode(DaliAddressType.Broadcast));
      Add(new OsmEnableSignal(DaliAddressType.Broadcast));
    }
  }

  internal class DaliInpStartQuiescentModeCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Input-only counterparts that send just the broadcast quiescent command, without the OSM
    /// commands.
    /// </summary>
    internal DaliInpStartQuiescentModeCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpStartQuiescentMode(DaliAddressType.Broadcast));
    }
  }

  internal class DaliInpStopQuiescentModeCmdSeq : DaliCommandSequence
  {
    internal DaliInpStopQuiescentModeCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpStopQuiescentMode(DaliAddressType.Broadcast));
    }
  }

  internal class DaliInpQueryNumberOfInstancesCmdSeq : DaliCommandSequence
  {
    internal DaliInpQueryNumberOfInstancesCmdSeq(DaliBaseProperty daliProperty, int transactionId,
        DaliAddressType addressType, byte address) : base(daliProperty, transactionId)
    {
      Add(new InpQueryNumberOfInstances(addressType, address));
    }
  }

  internal class DaliInpQueryInstanceTypeCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// instanceAddress picks the instance within the addressed device whose type is queried.
    /// </summary>
    internal DaliInpQueryInstanceTypeCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType addressType,
        byte address, byte instanceAddress) : base(daliProperty, transactionId)
    {
      Add(new InpQueryInstanceType(addressType, address, instanceAddress));
    }
  }

  internal class DaliInpQueryMissingShortAddressCmdSeq : DaliCommandSequence
  {
    internal DaliInpQueryMissingShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId,
        DaliAddressType addressType, byte address) : base(daliProperty, transactionId)
    {
      Add(new InpQueryMissingShortAddress(addressType, address));
    }
  }

  internal class DaliInpQueryDeviceCapabilitiesCmdSeq : DaliCommandSequence
  {
    internal DaliInpQueryDeviceCapabilitiesCmdSeq(DaliBaseProperty daliProperty, int transactionId,
        DaliAddressType addressType, byte address) : base(daliProperty, transactionId)
    {
      Add(new InpQueryDeviceCapabilities(addressType, address));
    }
  }

  //INP_Query_Random_Address
  internal class DaliInpQueryRandomAddressCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Three queries to one short address, low, middle then high, so a caller can rebuild the
    /// 24-bit random address from three one-byte answers.
    /// </summary>
    internal DaliInpQueryRandomAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) :
        base(daliProperty, transactionId)
    {
      Add(new InpQueryRandomAddressL(DaliAddressType.Single, shortAddress));
      Add(new InpQueryRandomAddressM(DaliAddressType.Single, shortAddress));
      Add(new InpQueryRandomAddressH(DaliAddressType.Single, shortAddress));
    }
  }

  //INP_Set_Short_Address
  internal class DaliInpSetShortAddressCmdSeq : DaliCommandSequence
  {
    internal DaliInpSetShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType oldAddressType,
        byte oldAddress, DaliAddressType newAddressType, byte newAddress) : base(daliProperty, transactionId)
    {
      byte shortAddresData;
      // The new address is encoded into a single byte for the input protocol; only when
      // GenerateAddressByte returns true are commands added, otherwise the sequence stays empty.
      // DTR0 must carry the encoded byte before the set-short-address command that reads it.
      if (DaliCommand.GenerateAddressByte(newAddressType, newAddress, true, DaliProtocolType.SyrovioInput, out shortAddresData))
      {
        Add(new InpDtr0(shortAddresData));
        Add(new InpSetShortAddressByDtr0(oldAddressType, oldAddress));
      }
    }
  }

  //INP_Reset
  internal class DaliInpResetCmdSeq : DaliCommandSequence
  {
    internal DaliInpResetCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType addressType, byte address) :
        base(daliProperty, transactionId)
    {
      Add(new InpReset(addressType, address));
    }
  }

  //INP_Identify_Device
  internal class DaliInpIdentifyDeviceCmdSeq : DaliCommandSequence
  {
    internal DaliInpIdentifyDeviceCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType addressType, byte address) :
        base(daliProperty, transactionId)
    {
      Add(new InpIdentifyDevice(addressType, address));
    }
  }

  //INP_Search_Address
  internal class DaliInpSearchAddressCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Same byte-diff logic as the OSM search address: only changed bytes are sent, and an
    /// unchanged address falls through to the high-byte-only step below.
    /// </summary>
    internal DaliInpSearchAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, uint newSearchAddress,
        uint oldSearchAddress) : base(daliProperty, transactionId)
    {
      byte newData = (byte)(newSearchAddress & 0xFF);
      byte oldData = (byte)(oldSearchAddress & 0xFF);
      if (newData != oldData)
        Add(new InpSearchAddressL(newData));
      newData = (byte)((newSearchAddress >> 8) & 0xFF);
      oldData = (byte)((oldSearchAddress >> 8) & 0xFF);
      if (newData != oldData)
        Add(new InpSearchAddressM(newData));
      newData = (byte)((newSearchAddress >> 16) & 0xFF);
      oldData = (byte)((oldSearchAddress >> 16) & 0xFF);
      if (newData != oldData)
        Add(new InpSearchAddressH(newData));
      //band aid for SearchAddres(0xFFFFFF)
      if (CommandsCount == 0)
      {
        // Fallback for an unchanged address, e.g. new and old both 0x000000, which sends
        // InpSearchAddressH(0x00) alone.
        newData = (byte)((newSearchAddress >> 16) & 0xFF);
        Add(new InpSearchAddressH(newData));
      }
    }

    /// <summary>
    /// Unconditional form sending all three input search-address bytes, low to high.
    /// </summary>
    internal DaliInpSearchAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, uint newSearchAddress)
        : base(daliProperty, transactionId)
    {
      byte newData = (byte)(newSearchAddress & 0xFF);
      Add(new InpSearchAddressL(newData));
      newData = (byte)((newSearchAddress >> 8) & 0xFF);
      Add(new InpSearchAddressM(newData));
      newData = (byte)((newSearchAddress >> 16) & 0xFF);
      Add(new InpSearchAddressH(newData));
    }
  }

  //INP_Initialise
  internal class DaliInpInitialiseCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Initialise is addressable by type and address, while compare, terminate, withdraw and the
    /// short-address program/query commands below take none.
    /// </summary>
    internal DaliInpInitialiseCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType addressType, byte address) :
        base(daliProperty, transactionId)
    {
      Add(new InpInitialise(addressType, address));
    }
  }

  //INP_Compare
  internal class DaliInpCompareCmdSeq : DaliCommandSequence
  {
    internal DaliInpCompareCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpCompare());
    }
  }

  //InpTerminate
  internal class DaliInpTerminateCmdSeq : DaliCommandSequence
  {
    internal DaliInpTerminateCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpTerminate());
    }
  }

  //INP_Program_Short_Address
  internal class DaliInpProgramShortAddressCmdSeq : DaliCommandSequence
  {
    internal DaliInpProgramShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) :
        base(daliProperty, transactionId)
    {
      Add(new InpProgramShortAddress(shortAddress));
    }
  }

  //INP_Query_Short_Address
  internal class DaliInpQueryShortAddressCmdSeq : DaliCommandSequence
  {
    internal DaliInpQueryShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpQueryShortAddress());
    }
  }

  //INP_Withdraw
  internal class DaliInpWithdrawCmdSeq : DaliCommandSequence
  {
    internal DaliInpWithdrawCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId)
    {
      Add(new InpWithdraw());
    }
  }

  //INP_Query_Device_Status
  internal class DaliInpQueryDeviceStatusCmdSeq : DaliCommandSequence
  {
    internal DaliInpQueryDeviceStatusCmdSeq(DaliBaseProperty daliProperty, int transactionId, DaliAddressType addressType, byte address) :
        base(daliProperty, transactionId)
    {
      Add(new InpQueryDeviceStatus(addressType, address));
    }
  }

  //Reads a memory bank cell using Dtr 0 and 1 returned in Dtr0
  internal class DaliInpReadInitialMemoryBankCellCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// One InpDtr0Dtr1 command loads cell index into DTR0 and bank index into DTR1, instead of the
    /// two separate OSM DTR commands; the read that follows uses them and is marked Priority4.
    /// </summary>
    internal DaliInpReadInitialMemoryBankCellCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress,
        byte bankIndex, byte cellIndex) : base(daliProperty, transactionId)
    {
      Add(new InpDtr0Dtr1(cellIndex, bankIndex));
      Add(new InpReadMemoryLocationByDtr1Dtr0(DaliAddressType.Single, shortAddress) {Priority = CommandPriority.Priority4});
    }
  }

  //Reads a memory bank cell using Dtr 0 and 1 returned in Dtr0
  internal class DaliInpReadMemoryLocationFromDtr0Dtr1CmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Read only, with no DTR setup; it relies on DTR0 and DTR1 already holding the wanted bank and
    /// cell.
    /// </summary>
    internal DaliInpReadMemoryLocationFromDtr0Dtr1CmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress)
        : base(daliProperty, transactionId)
    {
      Add(new InpReadMemoryLocationByDtr1Dtr0(DaliAddressType.Single, shortAddress) { Priority = CommandPriority.Priority4 });
    }
  }

  //Enables the memory write mode
  internal class DaliInpEnableWriteMemoryCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Only enables memory writes on one short address; no bank, cell or data is written here.
    /// </summary>
    internal DaliInpEnableWriteMemoryCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) :
        base(daliProperty, transactionId)
    {
      Add(new InpEnableWriteMemory(DaliAddressType.Single, shortAddress));
    }
  }

  //Writes the data in a master's cells
  internal class DaliInpWriteInitialMemoryBankCellCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Write-enable comes first. With disableWriteProtection, 0x55 is first written to cell 0x02 of
    /// the same bank, the value the protection sequence below uses to reset write protection, and
    /// only then is the data written to the target cell. E.g. bank 1, cell 4, data 0x20 with
    /// protection disabled gives: enable, DTR 0x02/1, write 0x55, DTR 0x04/1, write 0x20.
    /// </summary>
    internal DaliInpWriteInitialMemoryBankCellCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress, byte bankIndex, byte cellIndex, byte data, bool disableWriteProtection) : base(daliProperty, transactionId)
    {
      Add(new InpEnableWriteMemory(DaliAddressType.Single, shortAddress));
      if (disableWriteProtection)
      {
        const byte lockByte = 0x55;
        // Only the DTR and write commands are marked Priority4; the enable command above keeps its
        // default priority.
        Add(new InpDtr0Dtr1(0x02, bankIndex) { Priority = CommandPriority.Priority4 });
        Add(new InpWriteMemoryLocationNoReplyByDtr1Dtr0(lockByte) { Priority = CommandPriority.Priority4 });
      }
      Add(new InpDtr0Dtr1(cellIndex, bankIndex) { Priority = CommandPriority.Priority4 });
      Add(new InpWriteMemoryLocationNoReplyByDtr1Dtr0(data) { Priority = CommandPriority.Priority4 });
    }
  }

  internal class DaliInpSetMemoryBankWriteProtectionCmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Enables writing, points DTR at cell 0x02 of the bank, then writes 0x00 to set protection or
    /// 0x55 to clear it; e.g. isWriteProtection false writes 0x55.
    /// </summary>
    internal DaliInpSetMemoryBankWriteProtectionCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress, byte bankIndex, bool isWriteProtection) :
      base(daliProperty, transactionId)
    {
      Add(new InpEnableWriteMemory(DaliAddressType.Single, shortAddress));
      Add(new InpDtr0Dtr1(0x02, bankIndex) { Priority = CommandPriority.Priority4 });
      // write protect lock byte = 0x00, reset write protect lock byte = 0x55
      Add(new InpWriteMemoryLocationNoReplyByDtr1Dtr0(isWriteProtection ? (byte)0x00 : (byte)0x55) { Priority = CommandPriority.Priority4 });
    }
  }

  //Writes the data to a master's cells
  internal class DaliInpWriteMemoryLocationFromDtr0Dtr1CmdSeq : DaliCommandSequence
  {
    /// <summary>
    /// Writes one byte without enabling writes or setting DTR0 and DTR1, so it depends on an
    /// earlier write-enable and DTR setup for the target device and location.
    /// </summary>
    internal DaliInpWriteMemoryLocationFromDtr0Dtr1CmdSeq(DaliBaseProperty daliProperty, int transactionId, byte data) :
        base(daliProperty, transactionId)
    {
      Add(new InpWriteMemoryLocationNoReplyByDtr1Dtr0(data) { Priority = CommandPriority.Priority4 });
    }
  }
}
