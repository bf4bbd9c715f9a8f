using System.Collections.Generic;
using Torverex.Dali.Engine.Commands.OsmInput;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Scans the line: every short address is asked whether a control gear answers there; a gear
    /// that does is read (device types, random address, levels, groups, version, memory banks) and
    /// added to the engine's devices; a known gear that no longer answers goes offline. On a line with
    /// OSM inputs the input devices are scanned as well.
    /// </summary>
    internal sealed class ScanningTaskItem : EngineTaskItemBase
    {
        #region Constants

        public const string ParamFullScan = "FullScan";
        public const string ParamScanMode = "ScanMode";
        public const string ParamRescan = "Rescan";
        public const string RefreshScanMode = "Refresh";

        /// <summary>
        /// Memory bank 0 of IEC 62386-102 has at most this many locations (0x00..0xFE).
        /// </summary>
        private const int MaxBankLength = 0xFF;

        /// <summary>
        /// Highest memory bank number read by a scan.
        /// </summary>
        private const int MaxBankNumber = 15;

        #endregion

        #region Constructors

        public ScanningTaskItem(DaliLineEngine lineEngine)
            : base(lineEngine)
        {
        }

        #endregion

        #region Protected methods

        protected override IEnumerable<DaliTransaction> CreateSteps(TaskParameters parameters)
        {
            bool fullScan = GetParameter(ParamFullScan, false);
            bool rescan = GetParameter(ParamRescan, false);
            bool refresh = GetParameter(ParamScanMode, string.Empty) == RefreshScanMode;

            var missing = CreateTransaction(new Std1QueryMissingShortAddress(DaliAddressType.Broadcast, 0));
            missing.MaximumRetries = 0;
            yield return missing;

            LineEngine.UnaddressedDevicesPresent = missing.IsAnswered(0);

            for (byte shortAddress = 0; shortAddress < 64; shortAddress++)
            {
                var known = LineEngine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, shortAddress);
                if ((rescan || refresh) && (known == null || (rescan && !known.IsScanPending)))
                    continue;

                var presence = CreateTransaction(new Std1QueryControlGearPresent(DaliAddressType.Single, shortAddress));
                presence.MaximumRetries = fullScan ? 2 : 0;
                yield return presence;

                if (!presence.IsAnswered(0))
                {
                    if (known != null)
                    {
                        known.IsScanPending = false;
                        if (known.OperationCurrentState != DaliDeviceState.Offline)
                        {
                            known.OperationCurrentState = DaliDeviceState.Offline;
                            LineEngine.Devices.FireDevicesChanged(DaliDevicesEventArgs.DevicesEventType.Lost, known);
                        }
                    }

                    continue;
                }

                bool isCollision = presence.GetResult(0) == DaliTransaction.CommandResult.Collision;

                var info = CreateTransaction(
                    new Std1QueryDeviceType(DaliAddressType.Single, shortAddress),
                    new Std1QueryRandomAddressH(DaliAddressType.Single, shortAddress),
                    new Std1QueryRandomAddressM(DaliAddressType.Single, shortAddress),
                    new Std1QueryRandomAddressL(DaliAddressType.Single, shortAddress),
                    new Std1QueryActualLevel(DaliAddressType.Single, shortAddress),
                    new Std1QueryMaxLevel(DaliAddressType.Single, shortAddress),
                    new Std1QueryMinLevel(DaliAddressType.Single, shortAddress),
                    new Std1QueryGroups0To7(DaliAddressType.Single, shortAddress),
                    new Std1QueryGroups8To15(DaliAddressType.Single, shortAddress),
                    new Std1QueryVersionNo(DaliAddressType.Single, shortAddress));
                yield return info;

                // Two gears on one short address answer the value queries differently: the answers
                // collide.
                for (int i = 0; i < info.Commands.Count; i++)
                {
                    isCollision |= info.GetResult(i) == DaliTransaction.CommandResult.Collision;
                }

                var deviceTypes = new List<DaliRealBallastDeviceType>();
                if (info.TryGetAnswer(0, out byte deviceType))
                {
                    if (deviceType != 0xFF)
                    {
                        deviceTypes.Add((DaliRealBallastDeviceType)deviceType);
                    }
                    else
                    {
                        // Several device types: QUERY NEXT DEVICE TYPE lists them, in ascending order,
                        // until 254 (no more).
                        for (int i = 0; i < 32; i++)
                        {
                            var next = CreateTransaction(new Std2QueryNextDeviceType(DaliAddressType.Single, shortAddress));
                            yield return next;

                            if (!next.TryGetAnswer(0, out byte nextType) || nextType == 0xFE) break;

                            deviceTypes.Add((DaliRealBallastDeviceType)nextType);
                        }
                    }
                }

                // Memory bank 0 first: its location 0 is the bank's last location, location 2 the
                // number of the last bank; the other banks follow.
                var banks = new SortedDictionary<byte, byte[]>();
                int lastBank = 0;
                for (int bankNo = 0; bankNo <= lastBank && bankNo <= MaxBankNumber; bankNo++)
                {
                    var header = CreateTransaction(new Std1Dtr1((byte)bankNo), new Std1Dtr0(0), new Std1ReadMemoryLocationFromDtr0Dtr1(DaliAddressType.Single, shortAddress));
                    yield return header;

                    if (!header.TryGetAnswer(2, out byte lastLocation)) continue;

                    int length = System.Math.Min(lastLocation + 1, MaxBankLength);
                    var read = CreateTransaction(new Std1Dtr1((byte)bankNo), new Std1Dtr0(1));
                    for (int location = 1; location < length; location++)
                    {
                        read.AddCommand(new Std1ReadMemoryLocationFromDtr0Dtr1(DaliAddressType.Single, shortAddress));
                    }

                    yield return read;

                    var content = new byte[length];
                    content[0] = lastLocation;
                    for (int location = 1; location < length; location++)
                    {
                        read.TryGetAnswer(location + 1, out content[location]);
                    }

                    banks[(byte)bankNo] = content;
                    if (bankNo == 0 && length > 2) lastBank = content[2];
                }

                uint randomAddress = 0;
                if (info.TryGetAnswer(1, out byte randomH) && info.TryGetAnswer(2, out byte randomM) && info.TryGetAnswer(3, out byte randomL))
                    randomAddress = (uint)((randomH << 16) | (randomM << 8) | randomL);

                var device = known ?? new DaliDevice(DaliProtocolType.DaliStandard, shortAddress, randomAddress, LineEngine.Id, DaliDeviceState.Online,
                    isCollision, false, DaliDeviceType.StdBallast);
                device.RandomAddress = randomAddress;
                device.IsCollisionDetected = isCollision;
                device.OperationCurrentState = DaliDeviceState.Online;
                device.IsScanPending = false;
                device.DeviceType = DaliDeviceType.StdBallast;
                device.SetDeviceTypes(deviceTypes.ToArray());
                foreach (var bank in banks)
                {
                    device.SetMemoryBank(bank.Key, bank.Value);
                }
                if (info.TryGetAnswer(4, out byte actualLevel)) device.ActualLevel.Value = actualLevel;
                if (info.TryGetAnswer(5, out byte maxLevel)) device.MaxLevel.Value = maxLevel;
                if (info.TryGetAnswer(6, out byte minLevel)) device.MinLevel.Value = minLevel;
                if (info.TryGetAnswer(7, out byte groupsLow) && info.TryGetAnswer(8, out byte groupsHigh))
                    device.PropObjMemberOfGroups.Value = (uint)((groupsHigh << 8) | groupsLow);
                if (info.TryGetAnswer(9, out byte version)) device.PropObjVersionNo.Value = version;

                LineEngine.Devices.AddDevice(device);
            }

            if (LineEngine.LineInputType != DaliLineInputType.SyrovioInput) yield break;

            foreach (var transaction in ScanOsmInputs(rescan, refresh))
            {
                yield return transaction;
            }
        }

        /// <summary>
        /// Scans the single-channel (OSM) input devices of the line: status at each short address,
        /// then the plug-and-play type, which tells the kind of input.
        /// </summary>
        private IEnumerable<DaliTransaction> ScanOsmInputs(bool rescan, bool refresh)
        {
            for (byte shortAddress = 0; shortAddress < 64; shortAddress++)
            {
                var known = LineEngine.Devices.GetDeviceFromList(DaliProtocolType.SyrovioInput, shortAddress);
                if ((rescan || refresh) && (known == null || (rescan && !known.IsScanPending)))
                    continue;

                var presence = CreateTransaction(new OsmQueryStatus(DaliAddressType.Single, shortAddress));
                presence.MaximumRetries = 0;
                yield return presence;

                if (!presence.IsAnswered(0))
                {
                    if (known != null && known.OperationCurrentState != DaliDeviceState.Offline)
                    {
                        known.OperationCurrentState = DaliDeviceState.Offline;
                        LineEngine.Devices.FireDevicesChanged(DaliDevicesEventArgs.DevicesEventType.Lost, known);
                    }

                    continue;
                }

                var info = CreateTransaction(new OsmQueryPlugAndPlayType(DaliAddressType.Single, shortAddress));
                yield return info;

                var deviceType = DaliDeviceType.OsmInput;
                if (info.TryGetAnswer(0, out byte plugAndPlayType))
                {
                    switch (plugAndPlayType)
                    {
                        case 1:
                            deviceType = DaliDeviceType.OsmButtonSwitchInput;
                            break;
                        case 2:
                            deviceType = DaliDeviceType.OsmMotionDetectorInput;
                            break;
                        case 3:
                            deviceType = DaliDeviceType.OsmLightSensorInput;
                            break;
                    }
                }

                var device = known ?? new DaliDevice(DaliProtocolType.SyrovioInput, shortAddress, 0, LineEngine.Id, DaliDeviceState.Online,
                    presence.GetResult(0) == DaliTransaction.CommandResult.Collision, false, deviceType);
                device.DeviceType = deviceType;
                device.OperationCurrentState = DaliDeviceState.Online;
                device.IsScanPending = false;
                LineEngine.Devices.AddDevice(device);
            }
        }

        #endregion
    }
}
