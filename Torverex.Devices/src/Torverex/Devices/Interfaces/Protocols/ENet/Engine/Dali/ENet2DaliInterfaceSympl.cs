/*
 * Bridges a DALI line on an ENet2 device to the DALI engine. Outgoing command frames are packed
 * into a three-byte payload and sent, and incoming bus reflection messages are unpacked into
 * engine frames and raised as received. Both directions are dropped unless the runlevel is
 * Application, and incoming frames also need a license level of at least Standard_L25. Incoming
 * sequence numbers are checked for gaps, with lost packets reported at most once a minute. The
 * license, connection and runlevel handlers keep shared state and request a device rescan whenever
 * all three conditions hold.
 */
using System;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using log4net;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.Dali
{
    internal sealed class ENet2DaliInterfaceSympl : ENetDaliInterface
    {
        #region Fields

        private static readonly ILog _notifier = LogManager.GetLogger("Notify", "DALI");
        private static readonly ILog _logger = LogManager.GetLogger("Log", "DALI");

        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
        private readonly ENet2FunctionalInterfaceAssistantSympl _assistant;

        /// <summary>
        /// Result of the previous send preparation. It starts as NotConnected, so the first
        /// NoLicense result logs its warning.
        /// </summary>
        private FunctionalInterfacePrepareSendMessageResult _lastSendPrepareResult = FunctionalInterfacePrepareSendMessageResult.NotConnected;
        /// <summary>
        /// Zero means no reference number yet: the gap check is skipped, and the value is reset to
        /// zero whenever a message arrives outside the Application runlevel.
        /// </summary>
        private uint _lastReceivedSequenceNumber;
        /// <summary>
        /// Counts discontinuities rather than missing frames, so a single jump of several numbers
        /// adds one.
        /// </summary>
        private long _droppedUdpFramesCounter;
        /// <summary>
        /// HighResolutionCounter time in microseconds until which further gap reports are
        /// suppressed.
        /// </summary>
        private long _blockSequenceNumberErrorReportUntiInMicros;
        private LicenseLevel _lastLicenseLevel;
        private ECubeRunlevel _runLevel;
        /// <summary>
        /// Volatile so that the rescan checks in the other handlers read the latest connection
        /// state written by the connection handler.
        /// </summary>
        private volatile bool _isConnected;

        #endregion

        #region Constructor

        public ENet2DaliInterfaceSympl(ISystemDevice device, LiveENet2InterfaceSympl driver)
            : base(device, driver)
        {
            if (driver == null)
            {
                throw new ArgumentNullException("driver");
            }

            // Starts as Application, so frames flow until the assistant reports a different
            // runlevel.
            _runLevel = ECubeRunlevel.Application;
            _lastReceivedSequenceNumber = 0;

            _assistant = new ENet2FunctionalInterfaceAssistantSympl(driver);

            driver.MessageReceived += HandleManagedENetDeviceMessageReceived;
            driver.IsConnectedChanged += HandleManagedENetDeviceIsConnectedChanged;

            _assistant.RunlevelChanged += HandleDeviceRunlevelChanged;

            // Initial snapshots let the rescan condition be evaluated correctly before the first
            // change event arrives.
            _isConnected = driver.IsConnected;
            _lastLicenseLevel = _protectionService.LicenseLevel;

            _protectionService.CurrentLicenseLevelChanged += HandleProtectionServiceCurrentLicenseLevelChanged;
        }

        #endregion

        #region Public methods

        public override void Dispose()
        {
            _assistant.RunlevelChanged -= HandleDeviceRunlevelChanged;
            _protectionService.CurrentLicenseLevelChanged -= HandleProtectionServiceCurrentLicenseLevelChanged;

            _assistant.Dispose();

            var driver = LiveInterface as LiveENet2InterfaceSympl;
            if (driver != null)
            {
                driver.MessageReceived -= HandleManagedENetDeviceMessageReceived;
                driver.IsConnectedChanged -= HandleManagedENetDeviceIsConnectedChanged;
            }
        }

        #endregion

        #region DaliInterface members

        public override void SendDaliCommandFrame(IDaliCommandFrame commandFrame)
        {
            // Frames are dropped without notice outside the Application runlevel.
            if (_runLevel != ECubeRunlevel.Application)
            {
                return;
            }

            var sendPrepareResult = _assistant.PrepareSendMessage(out var remoteDevice, false);
            if (sendPrepareResult == FunctionalInterfacePrepareSendMessageResult.NoError)
            {
                // compute real size of DALI command within data buffer
                var realSendDataSize = (commandFrame.BitCount + 7) / 8;
                // The byte count is BitCount rounded up to whole bytes and then clamped to the
                // buffer length. For example, BitCount 16 gives 2 and BitCount 25 gives 4. With
                // BitCount 0 nothing is sent, but the successful prepare is still finalized.
                if (realSendDataSize > 0)
                {
                    // adjust it to the length of the source buffer
                    if (commandFrame.Data.Length < realSendDataSize)
                    {
                        realSendDataSize = commandFrame.Data.Length;
                    }

                    // align the data kept in the DALI engine frame
                    var data = new byte[3];
                    {
                        var index = 0;
                        // Copies bytes last-first into at most three slots. For example, Data {a,
                        // b} with 16 bits yields {b, a, 0}; with four bytes {a, b, c, d}, only d,
                        // c and b are kept.
                        for (var i = realSendDataSize - 1; i >= 0 && index < 3; ++index, --i)
                        {
                            data[index] = commandFrame.Data[i];
                        }
                    }

                    // send the DALI command
                    var command = ENet2MessageCreator.CreateENetECubeDaliCommand(commandFrame.LineNo, commandFrame.CommandPriority, 100, commandFrame.BitCount, commandFrame.SendTwice, new[]
                    {
                        data[0],
                        data[1],
                        data[2]
                    });
                    remoteDevice.SendIfConnected(command);
                }

                _assistant.FinalizeSendMessage();
            }

            // Warns only on the transition into NoLicense, so repeated sends without a license log
            // once until another result occurs.
            if (sendPrepareResult == FunctionalInterfacePrepareSendMessageResult.NoLicense && sendPrepareResult != _lastSendPrepareResult)
            {
                var deviceName = Device?.Name ?? "DALI Interface Device";
                _notifier.Warn($"Missing dongle license for interface [{deviceName}]. DALI do not work on this interface. Please upgrade your dongle license!");
            }

            _lastSendPrepareResult = sendPrepareResult;
        }

        #endregion

        #region Private methods

        private void HandleManagedENetDeviceMessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            // Leaving the Application runlevel clears the sequence reference and drop count, so
            // the gap check restarts cleanly afterwards.
            if (_runLevel != ECubeRunlevel.Application)
            {
                _droppedUdpFramesCounter = 0;
                _lastReceivedSequenceNumber = 0;

                return;
            }

            // only evaluate the physical DALI engine data if license is OK (STANDARD license level is required to use DALI!)
            if (_lastLicenseLevel < LicenseLevel.Standard_L25)
            {
                return;
            }

            switch (e.Message)
            {
                case ENetECubeDaliBusReflection daliBusReflection:
                {
                    // compute real size of DALI command within data buffer
                    var dataSize = (daliBusReflection.BitCount + 7) / 8;
                    // Positions that are not filled stay zero, so short frames are padded to three
                    // bytes.
                    var align = new byte[3];
                    if (dataSize > 0)
                    {
                        // ensure that we are not out of bounds of the data array
                        var commandSize = 15 + dataSize;
                        // The payload is the dataSize bytes ending at offset 15 + dataSize - 1.
                        // For example, BitCount 16 gives dataSize 2, so DaliData[16] and then
                        // DaliData[15] are read. Both limits are clamped to the array length.
                        if (commandSize > daliBusReflection.DaliData.Length)
                        {
                            commandSize = daliBusReflection.DaliData.Length;
                        }

                        if (commandSize < dataSize)
                        {
                            dataSize = commandSize;
                        }

                        // align the data kept in the Torverex engine frame. All 3 fields MUST be set, even if the BitCount is smaller
                        for (int index = 0, i = commandSize - 1; i >= commandSize - dataSize && index < 3; ++index, --i)
                        {
                            align[index] = daliBusReflection.DaliData[i];
                        }
                    }

                    // check if the incoming UDP packet sequence number was continuous
                    if (_lastReceivedSequenceNumber != 0 && _lastReceivedSequenceNumber != uint.MaxValue && _lastReceivedSequenceNumber + 1 != daliBusReflection.SequenceNumber)
                    {
                        // The check is skipped while the stored number is 0 or uint.MaxValue; any
                        // other non-consecutive number counts as one gap.
                        _droppedUdpFramesCounter++;

                        // The counter keeps counting every gap, but the error message is
                        // suppressed for one minute after each report.
                        if (_blockSequenceNumberErrorReportUntiInMicros < HighResolutionCounter.Microseconds)
                        {
                            _blockSequenceNumberErrorReportUntiInMicros = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 1);

                            var deviceName = Device?.Name ?? "DALI Interface Device";
                            _notifier.Error($"Lost DALI network UDP packet at [{deviceName}]. DALI can not work unfailing on this interface. Please check the current network performance! Avoid WIFI connections for DALI interfaces, please. "
                                            + "Sequence Numbers: " + _lastReceivedSequenceNumber + " / " + daliBusReflection.SequenceNumber + " total dropped UDP frames: " + _droppedUdpFramesCounter);
                        }
                    }

                    // Stored even after a gap, so the next frame is compared against this one.
                    _lastReceivedSequenceNumber = daliBusReflection.SequenceNumber;

                    // Status errors are logged on every frame that carries them, without
                    // throttling. The frame is still forwarded below, with its status cast to a
                    // byte, the local receive time and the device timestamp.
                    if (daliBusReflection.Status == ENetECubeDali.BusReflectionStatus.ErrorBusVoltage)
                    {
                        var deviceName = Device?.Name ?? "DALI Interface Device";
                        _notifier.Error($"DALI Bus Voltage Error at [{deviceName}]. There is a problem on DALI bus powering. It seems that there is an forbidden external bus powering active!");
                    }

                    if (daliBusReflection.Status == ENetECubeDali.BusReflectionStatus.ErrorShort)
                    {
                        var deviceName = Device?.Name ?? "DALI Interface Device";
                        _notifier.Error($"DALI Bus Short-Circuit Error at [{deviceName}]. There is a short-circuit problem on the DALI bus!");
                    }

                    // return the physical unchanged ADC DALI command frame from the backbone
                    OnDaliCommandFrameReceived(new ValueEventArgs<IDaliCommandFrame>(
                        DaliInterfaceCommandFrame.CreateToEngineFrame(
                            daliBusReflection.LineNo,
                            align[0],
                            align[1],
                            align[2],
                            daliBusReflection.BitCount,
                            HighResolutionCounter.Microseconds,
                            daliBusReflection.Timestamp,
                            (byte) daliBusReflection.Status)));

                    break;
                }
            }
        }

        private void HandleProtectionServiceCurrentLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e)
        {
            // Reads the service's current level instead of e.NewValue.
            _lastLicenseLevel = _protectionService.LicenseLevel;

            // rescan if we have gained the required license level for DALI to work
            if (_lastLicenseLevel >= LicenseLevel.Standard_L25 && _isConnected && _runLevel == ECubeRunlevel.Application)
            {
                // trigger a system rescan
                OnNeedDeviceRescan(this);
            }
        }

        /// <summary>
        /// Each of the three state handlers updates its own field and then checks the same
        /// condition: license at least Standard_L25, connected, and runlevel Application.
        /// </summary>
        private void HandleManagedENetDeviceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            _isConnected = e.NewValue;

            // rescan if we have re-established the connection to a system and we have a valid license
            if (_lastLicenseLevel >= LicenseLevel.Standard_L25 && _isConnected && _runLevel == ECubeRunlevel.Application)
            {
                // trigger a system rescan
                OnNeedDeviceRescan(this);
            }
        }

        private void HandleDeviceRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> e)
        {
            // A change that does not end in Application stops sending and receiving through the
            // runlevel checks above, without a rescan.
            _runLevel = e.NewValue;

            // rescan if we have switched to the 'Application' runlevel
            if (_lastLicenseLevel >= LicenseLevel.Standard_L25 && _isConnected && _runLevel == ECubeRunlevel.Application)
            {
                // trigger a system rescan
                OnNeedDeviceRescan(this);
            }
        }

        #endregion
    }
}
