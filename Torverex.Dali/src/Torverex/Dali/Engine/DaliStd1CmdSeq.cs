/*
 * Builds short, ordered lists of DALI bus commands, each wrapped in a DaliCommandSequence subclass
 * whose constructor appends commands with base.Add in the order they are meant to go out, tagged
 * with the given property and transaction id. Many sequences first write a data transfer register
 * (DTR0, DTR1 or DTR2) and then add the command that reads that register, so the register write
 * must stay ahead of its consumer. Several constructors add nothing when a precondition fails,
 * which leaves an empty sequence rather than throwing. The search address and group setters
 * compare a new value with an old one and add commands only for what changed. The DaliOsm classes
 * build the same kinds of sequences from the OsmInput command set.
 */
using Torverex.Dali.Engine;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;

namespace Torverex.Dali.Engine
{
/// <summary>
/// Like the other one-command wrappers that follow, this passes addressType, address and arcValue
/// straight to the command; nothing is range-checked here.
/// </summary>
internal class DaliStd1DirectArcPowerControlCmdSeq : DaliCommandSequence
{
    internal DaliStd1DirectArcPowerControlCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte arcValue) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1DirectArcPowerControl(addressType, address, arcValue));
    }
}

internal class DaliStd1SetFadeTimeCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Fade time cannot be sent as a single addressed command here, so it is staged through DTR0.
    /// </summary>
    internal DaliStd1SetFadeTimeCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte fadeTime) : base(daliProperty, transactionId, null)
    {
        // The DTR0 write is added before the command that takes its value from DTR0; with the two
        // swapped, the gear would take whatever DTR0 already held.
        base.Add(new Std1Dtr0(fadeTime));
        base.Add(new Std1SetFadeTimeFromDtr0(addressType, address));
    }
}

internal class DaliStd1SetFadeRateCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Same two-step DTR0 pattern as the fade time setter, with fadeRate as the staged byte; the
    /// order of the two Add calls carries the same requirement.
    /// </summary>
    internal DaliStd1SetFadeRateCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte fadeRate) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Dtr0(fadeRate));
        base.Add(new Std1SetFadeRateFromDtr0(addressType, address));
    }
}

internal class DaliStd1OffCmdSeq : DaliCommandSequence
{
    internal DaliStd1OffCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Off(addressType, address));
    }
}

internal class DaliStd1UpCmdSeq : DaliCommandSequence
{
    internal DaliStd1UpCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Up(addressType, address));
    }
}

internal class DaliStd1DownCmdSeq : DaliCommandSequence
{
    internal DaliStd1DownCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Down(addressType, address));
    }
}

internal class DaliStd1StepUpCmdSeq : DaliCommandSequence
{
    internal DaliStd1StepUpCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1StepUp(addressType, address));
    }
}

internal class DaliStd1StepDownCmdSeq : DaliCommandSequence
{
    internal DaliStd1StepDownCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1StepDown(addressType, address));
    }
}

internal class DaliStd1RecallMaxLevelCmdSeq : DaliCommandSequence
{
    internal DaliStd1RecallMaxLevelCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1RecallMaxLevel(addressType, address));
    }
}

internal class DaliStd1RecallMinLevelCmdSeq : DaliCommandSequence
{
    internal DaliStd1RecallMinLevelCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1RecallMinLevel(addressType, address));
    }
}

internal class DaliStd1StepDownAndOffCmdSeq : DaliCommandSequence
{
    internal DaliStd1StepDownAndOffCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1StepDownAndOff(addressType, address));
    }
}

internal class DaliStd1OnAndStepUpCmdSeq : DaliCommandSequence
{
    internal DaliStd1OnAndStepUpCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1OnAndStepUp(addressType, address));
    }
}

internal class DaliStd1EnableDacpSequenceCmdSeq : DaliCommandSequence
{
    internal DaliStd1EnableDacpSequenceCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1EnableDacpSequence(addressType, address));
    }
}

internal class DaliStd1GoToSceneCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// sceneNo goes to the command unchecked; any range limit is left to Std1GoToScene.
    /// </summary>
    internal DaliStd1GoToSceneCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte sceneNo) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1GoToScene(addressType, address, sceneNo));
    }
}

internal class DaliStd1ResetCmdSeq : DaliCommandSequence
{
    internal DaliStd1ResetCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Reset(addressType, address));
    }
}

internal class DaliStd1StoreActualLevelInDtr0CmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Adds only the store command; this sequence reads nothing back, so the level placed in DTR0
    /// stays there for whatever command is sent next.
    /// </summary>
    internal DaliStd1StoreActualLevelInDtr0CmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1StoreActualLevelInDtr0(addressType, address));
    }
}

internal class DaliStd1QueryControlGearPresentCmdSeq : DaliCommandSequence
{
    internal DaliStd1QueryControlGearPresentCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1QueryControlGearPresent(addressType, address));
    }
}

internal class DaliStd1QueryMissingShortAddressCmdSeq : DaliCommandSequence
{
    internal DaliStd1QueryMissingShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1QueryMissingShortAddress(addressType, address));
    }
}

internal class DaliStd1QueryDeviceTypeCmdSeq : DaliCommandSequence
{
    internal DaliStd1QueryDeviceTypeCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1QueryDeviceType(addressType, address));
    }
}

internal class DaliStd1QueryDeviceTypeVersionCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// The device type enum is cast to byte, so its underlying numeric value is what gets enabled.
    /// </summary>
    internal DaliStd1QueryDeviceTypeVersionCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, DaliRealBallastDeviceType realBallastDeviceType) : base(daliProperty, transactionId, null)
    {
        // Std1EnableDeviceType takes no address, so it is added immediately before the addressed
        // query it qualifies; putting another command between the two would separate them.
        base.Add(    
            new Std1EnableDeviceType((byte)realBallastDeviceType));
        base.Add(
            new Std1QueryExtendedVersionNumber(addressType, address));
    }
}

internal class DaliStd2QueryNextDeviceTypeCmdSeq : DaliCommandSequence
{
    internal DaliStd2QueryNextDeviceTypeCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std2QueryNextDeviceType(addressType, address));
    }
}

internal class DaliStd1SetShortAddressCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Two addresses with different roles: oldAddressType/oldAddress select the gear being changed,
    /// while newAddressType/newAddress become the data it stores.
    /// </summary>
    internal DaliStd1SetShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType oldAddressType, byte oldAddress, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType newAddressType, byte newAddress) : base(daliProperty, transactionId, null)
    {
        // GenerateAddressByte encodes the new address for the standard protocol; when it returns
        // false, neither command is added and the sequence stays empty.
        if (DaliCommand.GenerateAddressByte(newAddressType, newAddress, true, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard, out byte addressByte))
        {
            // The encoded new address is staged in DTR0 first, and the set command addressed to
            // the old address then takes it from DTR0.
            base.Add(new Std1Dtr0(addressByte));
            base.Add(new Std1SetShortAddressFromDtr0(oldAddressType, oldAddress));
        }
    }
}

internal class DaliStd1TerminateCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Takes no address, so the command is built without arguments, as are Randomise, Compare,
    /// QueryShortAddress and Withdraw below.
    /// </summary>
    internal DaliStd1TerminateCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Terminate());
    }
}

internal class DaliStd1InitialiseCmdSeq : DaliCommandSequence
{
    internal DaliStd1InitialiseCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Initialise(addressType, address));
    }
}

internal class DaliStd1RandomiseCmdSeq : DaliCommandSequence
{
    internal DaliStd1RandomiseCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Randomise());
    }
}

internal class DaliStd1CompareCmdSeq : DaliCommandSequence
{
    internal DaliStd1CompareCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Compare());
    }
}

internal class DaliStd1VerifyShortAddressCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Only the short address to be verified is passed; there is no address type, unlike the
    /// addressed commands above.
    /// </summary>
    internal DaliStd1VerifyShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1VerifyShortAddress(shortAddress));
    }
}

internal class DaliStd1QueryShortAddressCmdSeq : DaliCommandSequence
{
    internal DaliStd1QueryShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1QueryShortAddress());
    }
}

internal class DaliStd1QueryRandomAddressCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// The random address is read as three separate queries, low, middle and high, all sent to the
    /// same single short address, so the result arrives as three replies in L, M, H order.
    /// </summary>
    internal DaliStd1QueryRandomAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1QueryRandomAddressL(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
        base.Add(new Std1QueryRandomAddressM(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
        base.Add(new Std1QueryRandomAddressH(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
    }
}

internal class DaliStd1ProgramShortAddressCmdSeq : DaliCommandSequence
{
    internal DaliStd1ProgramShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1ProgramShortAddress(shortAddress));
    }
}

internal class DaliStd1WithdrawCmdSeq : DaliCommandSequence
{
    internal DaliStd1WithdrawCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Withdraw());
    }
}

internal class DaliStd1SearchAddressCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Splits each 24-bit search address into low (bits 0-7), middle (8-15) and high (16-23) bytes
    /// and adds a search register command only for a byte that differs from oldSearchAddress.
    /// Example: new 0x123456, old 0x120056 gives L 0x56 vs 0x56 (skipped), M 0x34 vs 0x00
    /// (SearchAddressM(0x34) added), H 0x12 vs 0x12 (skipped), so one command. Bits 24 and up are
    /// masked away and never compared.
    /// </summary>
    internal DaliStd1SearchAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, uint newSearchAddress, uint oldSearchAddress) : base(daliProperty, transactionId, null)
    {
        byte newByte = (byte)(newSearchAddress & 255u);
        byte oldByte = (byte)(oldSearchAddress & 255u);
        if (newByte != oldByte)
        {
            base.Add(new Std1SearchAddressL(newByte));
        }

        // Shifting by 8 before masking isolates the middle byte; for 0x123456 that is 0x34.
        newByte = (byte)((newSearchAddress >> 8) & 255u);
        oldByte = (byte)((oldSearchAddress >> 8) & 255u);
        if (newByte != oldByte)
        {
            base.Add(new Std1SearchAddressM(newByte));
        }

        // Shifting by 16 isolates the high byte; for 0x123456 that is 0x12.
        newByte = (byte)((newSearchAddress >> 16) & 255u);
        oldByte = (byte)((oldSearchAddress >> 16) & 255u);
        if (newByte != oldByte)
        {
            base.Add(new Std1SearchAddressH(newByte));
        }

        // If all three bytes matched, no command was added; this branch then adds the high byte
        // anyway, so the sequence is never empty. For new equal to old 0x123456, the only command
        // is OsmSearchAddressH(0x12), taken from the OsmInput set rather than Std1.
        if (base.CommandsCount == 0)
        {
            newByte = (byte)((newSearchAddress >> 16) & 255u);
            base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmSearchAddressH(newByte));
        }
    }

    /// <summary>
    /// Unconditional variant with no old value: all three bytes are always added, in L, M, H order.
    /// Example: 0x123456 sends 0x56, then 0x34, then 0x12.
    /// </summary>
    internal DaliStd1SearchAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, uint newSearchAddress)
        : base(daliProperty, transactionId, null)
    {
        byte createSearchAddressByte = (byte)(newSearchAddress & 0xFF);

        base.Add(new Std1SearchAddressL(createSearchAddressByte));

        createSearchAddressByte = (byte)((newSearchAddress >> 8) & 0xFF);
        base.Add(new Std1SearchAddressM(createSearchAddressByte));

        createSearchAddressByte = (byte)((newSearchAddress >> 16) & 0xFF);
        base.Add(new Std1SearchAddressH(createSearchAddressByte));
    }
}

internal class DaliStd1Dtr0CmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Writes one byte to DTR0 on its own, for use by a command in a later sequence.
    /// </summary>
    internal DaliStd1Dtr0CmdSeq(DaliBaseProperty daliProperty, int transactionId, byte dtr0) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Dtr0(dtr0));
    }
}

internal class DaliStd1Dtr1CmdSeq : DaliCommandSequence
{
    /// <summary>
    /// The byte argument, despite its parameter name, is written to DTR1.
    /// </summary>
    internal DaliStd1Dtr1CmdSeq(DaliBaseProperty daliProperty, int transactionId, byte dtr0) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Dtr1(dtr0));
    }
}

internal class DaliStd1Dtr2CmdSeq : DaliCommandSequence
{
    /// <summary>
    /// The byte argument, despite its parameter name, is written to DTR2.
    /// </summary>
    internal DaliStd1Dtr2CmdSeq(DaliBaseProperty daliProperty, int transactionId, byte dtr0) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Dtr2(dtr0));
    }
}

internal class DaliStd1ReadInitialMemoryBankCellCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// The cell index goes to DTR0 and the bank index to DTR1; both writes are added before the
    /// read so that the read uses this bank and cell.
    /// </summary>
    internal DaliStd1ReadInitialMemoryBankCellCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress, byte bankIndex, byte cellIndex) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1Dtr0(cellIndex));
        base.Add(new Std1Dtr1(bankIndex));
        base.Add(new Std1ReadMemoryLocationFromDtr0Dtr1(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
    }
}

internal class DaliStd1ReadMemoryLocationFromDtr0Dtr1CmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Adds no register writes, so the location read is whatever DTR0 and DTR1 hold when it is
    /// sent, for example values set by DaliStd1Dtr0CmdSeq and DaliStd1Dtr1CmdSeq.
    /// </summary>
    internal DaliStd1ReadMemoryLocationFromDtr0Dtr1CmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        base.Add(new Std1ReadMemoryLocationFromDtr0Dtr1(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
    }
}

internal class DaliStd1SetterGroupsCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Per-group outcome of comparing one bit of the new and old masks; None means the bit did not
    /// change and no command is sent.
    /// </summary>
    private enum GroupAction
    {
        None,
        Add,
        Remove
    }

    /// <summary>
    /// Bit i of each ushort stands for group i, 0 to 15, and only differing bits produce a command.
    /// Example: new 0x0005 (groups 0 and 2) and old 0x0006 (groups 1 and 2) give AddToGroup 0 and
    /// then RemoveFromGroup 1, in ascending group order. Equal values give an empty sequence.
    /// </summary>
    internal DaliStd1SetterGroupsCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress, ushort newValue, ushort oldValue) : base(daliProperty, transactionId, null)
    {
        // This check runs after the base constructor has already received daliProperty;
        // constructors without such a check pass it on unchecked.
        if (daliProperty == null)
        {
            throw new ArgumentNullException("daliProperty");
        }

        for (int i = 0; i < 16; i++)
        {
            // For i from 0 to 15, 1 << i always fits in a ushort, so the cast loses nothing; for
            // example i = 3 gives mask 0x0008.
            uint mask = (ushort)(1 << i);
            bool isInNew = (newValue & mask) != 0;
            bool isInOld = (oldValue & mask) != 0;
            GroupAction action = GroupAction.None;
            if (isInNew != isInOld)
            {
                action = (isInNew ? GroupAction.Add : GroupAction.Remove);
            }

            switch (action)
            {
                case GroupAction.Add:
                    {
                        base.Add(new Std1AddToGroup(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress, (byte)i));
                        break;
                    }
                case GroupAction.Remove:
                    {
                        base.Add(new Std1RemoveFromGroup(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress, (byte)i));
                        break;
                    }
            }
        }
    }
}

internal class DaliStd1GetterFadeTimeCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Fade time and fade rate come from the same query; the two getters differ only in which
    /// nibble of the reply they keep.
    /// </summary>
    internal DaliStd1GetterFadeTimeCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        if (daliProperty == null)
        {
            throw new ArgumentNullException("daliProperty");
        }

        base.Add(new Std1QueryFadeTimeFadeRate(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
    }

    /// <summary>
    /// Overrides the base hook so that only the high nibble of QueryResultByte becomes the property
    /// value.
    /// </summary>
    protected override void AssignQueryResultToPropertyValue()
    {
        // Example: reply 0x7A gives (0x7A & 0xF0) >> 4 = 7 as the fade time.
        base.Property.SetCastedValue((byte)((base.QueryResultByte & 0xF0) >> 4));
    }
}

internal class DaliStd1GetterFadeRateCmdSeq : DaliCommandSequence
{
    internal DaliStd1GetterFadeRateCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        if (daliProperty == null)
        {
            throw new ArgumentNullException("daliProperty");
        }

        base.Add(new Std1QueryFadeTimeFadeRate(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
    }

    /// <summary>
    /// Keeps only the low nibble of the same shared reply.
    /// </summary>
    protected override void AssignQueryResultToPropertyValue()
    {
        // Example: reply 0x7A gives 0x7A & 0x0F = 10 as the fade rate.
        base.Property.SetCastedValue((byte)(base.QueryResultByte & 0xF));
    }
}

internal class DaliStd1SetterSceneLevelCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// The scene addressed by this setter; it stays 255 when no number could be taken from the
    /// property id.
    /// </summary>
    public byte SceneNo
    {
        get;
    }

    internal DaliStd1SetterSceneLevelCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        if (daliProperty == null)
        {
            throw new ArgumentNullException("daliProperty");
        }

        // 255 is both the default and the initial value handed to ExtractPosfixNumberAsInt by ref;
        // if the call returns false, nothing is added and SceneNo stays 255.
        SceneNo = byte.MaxValue;
        int sceneNoInt = SceneNo;
        if (DaliCommandSequenceFactory.ExtractPosfixNumberAsInt(daliProperty.Id, ref sceneNoInt))
        {
            // The int is narrowed to byte without a check, so the result keeps only the low 8 bits
            // of the extracted number; 5 gives scene 5.
            SceneNo = (byte)sceneNoInt;
            // The property value, cast to byte, is the level staged in DTR0 before the scene store
            // command takes it from there.
            base.Add(new Std1Dtr0((byte)daliProperty.Value));
            base.Add(new Std1SetSceneLevelFromDtr0(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress, SceneNo));
        }
    }
}

internal class DaliStd1GetterSceneLevelCmdSeq : DaliCommandSequence
{
    public byte SceneNo
    {
        get;
    }

    /// <summary>
    /// Uses the same scene-number extraction as the setter, but sends one query and keeps the base
    /// handling of the reply, since there is no AssignQueryResultToPropertyValue override here.
    /// </summary>
    internal DaliStd1GetterSceneLevelCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        if (daliProperty == null)
        {
            throw new ArgumentNullException("daliProperty");
        }

        SceneNo = byte.MaxValue;
        int sceneNoInt = SceneNo;
        if (DaliCommandSequenceFactory.ExtractPosfixNumberAsInt(daliProperty.Id, ref sceneNoInt))
        {
            SceneNo = (byte)sceneNoInt;
            base.Add(new Std1QuerySceneLevel(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress, SceneNo));
        }
    }
}

internal class DaliStd1Type8QueryColorValueCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// The colour value selector travels in DTR0, and device type 8 must be enabled for the query
    /// that follows.
    /// </summary>
    internal DaliStd1Type8QueryColorValueCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress, DaliCommand.DaliStdDt8QueryColorValueCommandType colorValueCommandType) : base(daliProperty, transactionId, null)
    {
        if (daliProperty == null)
        {
            throw new ArgumentNullException("daliProperty");
        }

        // DTR0 is written before the enable, so the enable sits directly ahead of the query it
        // applies to.
        base.Add(new Std1Dtr0((byte)colorValueCommandType));
        base.Add(new Std1EnableDeviceType(8));
        base.Add(new Std1Type8QueryColorValueByDtr0(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
    }
}

internal class DaliOsmSetShortAddressCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Mirrors DaliStd1SetShortAddressCmdSeq but encodes the new address for the SyrovioInput
    /// protocol and uses the OsmInput register and store commands.
    /// </summary>
    internal DaliOsmSetShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType oldAddressType, byte oldAddress, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType newAddressType, byte newAddres) : base(daliProperty, transactionId, null)
    {
        // When encoding fails, nothing is added and the sequence is empty.
        if (DaliCommand.GenerateAddressByte(newAddressType, newAddres, true, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput, out byte addressByte))
        {
            base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmDtr0(addressByte));
            base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmStoreDtr0AsShortAddress(oldAddressType, oldAddress));
        }
    }
}

internal class DaliOsmStoreConfigurationIdCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// highByte and lowByte are staged in DTR1 and DTR0, and the store command for the given
    /// channel then takes both.
    /// </summary>
    internal DaliOsmStoreConfigurationIdCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte channel, byte highByte, byte lowByte) : base(daliProperty, transactionId, null)
    {
        // Channels above 127 add nothing, so such a request yields an empty sequence rather than
        // an error.
        if (channel <= 127)
        {
            // DTR1 is written before DTR0 here, the reverse of the memory-read sequence; only
            // completing both before the store command matters.
            base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmDtr1(highByte));
            base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmDtr0(lowByte));
            base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmStoreChannelConfigurationIdFromDtr0Dtr1(addressType, address, channel));
        }
    }
}

internal class DaliOsmQueryControlGearPresentCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Presence is probed with OsmQueryVersionNumber rather than with a dedicated presence command.
    /// </summary>
    internal DaliOsmQueryControlGearPresentCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmQueryVersionNumber(addressType, address));
    }
}

internal class DaliOsmQueryMissingShortAddressCmdSeq : DaliCommandSequence
{
    internal DaliOsmQueryMissingShortAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmQueryMissingShortAddress(addressType, address));
    }
}

internal class DaliOsmQueryPlugAndPlayTypeCmdSeq : DaliCommandSequence
{
    internal DaliOsmQueryPlugAndPlayTypeCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmQueryPlugAndPlayType(addressType, address));
    }
}

internal class DaliOsmQueryRandomAddressCmdSeq : DaliCommandSequence
{
    internal DaliOsmQueryRandomAddressCmdSeq(DaliBaseProperty daliProperty, int transactionId, byte shortAddress) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmQueryRandomAddressL(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmQueryRandomAddressM(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmQueryRandomAddressH(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress));
    }
}

internal class DaliOsmDisableAllSignalingCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Broadcasts to every device, with byte.MaxValue as the address argument, three commands in a
    /// fixed order: start quiescent mode, disable channel signal mode with argument 0, then disable
    /// the signal.
    /// </summary>
    internal DaliOsmDisableAllSignalingCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmStartQuiescentMode(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmDisableChannelSignalMode(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue, 0));
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmDisableSignal(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
    }
}

internal class DaliOsmEnableAllSignalingCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Counterpart of the disable sequence: the same broadcast target and argument 0, with the
    /// stop, enable and enable commands in the same positions.
    /// </summary>
    internal DaliOsmEnableAllSignalingCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmStopQuiescentMode(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmEnableChannelSignalMode(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue, 0));
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmEnableSignal(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
    }
}

internal class DaliOsmTerminateCmdSeq : DaliCommandSequence
{
    internal DaliOsmTerminateCmdSeq(DaliBaseProperty daliProperty, int transactionId) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmTerminate());
    }
}

internal class DaliOsmInitialiseCmdSeq : DaliCommandSequence
{
    /// <summary>
    /// Unlike DaliOsmTerminateCmdSeq, initialise is addressed, so addressType and address are
    /// passed through to the command.
    /// </summary>
    internal DaliOsmInitialiseCmdSeq(DaliBaseProperty daliProperty, int transactionId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address) : base(daliProperty, transactionId, null)
    {
        base.Add(new Torverex.Dali.Engine.Commands.OsmInput.OsmInitialise(addressType, address));
    }
}
}
