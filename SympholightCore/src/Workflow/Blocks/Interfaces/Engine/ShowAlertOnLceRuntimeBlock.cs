/*
 * Forwards alert text that arrives on the block's alert text port to a live LCE device, which
 * shows it for the number of seconds set in the timeout property. GetDevice caches the live device
 * at construction and refreshes it whenever the target id, the target validity or the live device
 * changes. If text arrives while no device is cached, WriteAlertToLce records the arrival time
 * instead of writing. Each of the three change handlers then replays the port's current value, so
 * the text appears once a device is available, shortened by the time already waited.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class ShowAlertOnLceRuntimeBlock : DeviceBasedRuntimeBlock
    {
        private readonly RuntimeBlockProperty<double> _timeoutProperty;
        private ILiveLceInterface<string> _liveDevice;
        /// <summary>
        /// Zero means nothing is held back. Otherwise it is the millisecond counter time at which
        /// text arrived with no device. A further arrival while still without a device overwrites
        /// it, restarting the wait.
        /// </summary>
        private long _lastAlertWriteTimeMs;

        public ShowAlertOnLceRuntimeBlock(RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized, IBlockType blockType, IDevicesManager devicesManager, Guid blockId,
            object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance,
            Guid targetId)
            : base(
            owner,
            notifyInitialized, blockType, devicesManager, blockId, designTimeBlockIdentifier, scheduleMode,
            scheduleInstance, targetId)
        {
            _timeoutProperty = GetProperty(ShowAlertOnLceBlock.Timeout);
            _lastAlertWriteTimeMs = 0;
            GetDevice();
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor,
            RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            // Only the alert text port leads to a write; any other initiator still returns true
            // with no output.
            if (initiatorDescriptor == ShowAlertOnLceBlock.AlertText)
            {
                RuntimeDataPort<string> alertTextPort = (RuntimeDataPort<string>) initiator;
                WriteAlertToLce(alertTextPort.CurrentValue);
            }

            return true;
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);
            GetDevice();

            // Lazy write alert if already pushed
            if (_lastAlertWriteTimeMs != 0)
            {
                // This replays the port's latest value rather than a stored copy. If GetDevice
                // found no device, the call sets the mark to the current time again.
                var alertTextPort = GetPort(ShowAlertOnLceBlock.AlertText);
                WriteAlertToLce(alertTextPort.CurrentValue);
            }
        }

        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);
            if (isTargetValid)
            {
                GetDevice();

                // Lazy write alert if already pushed
                if (_lastAlertWriteTimeMs != 0)
                {
                    var alertTextPort = GetPort(ShowAlertOnLceBlock.AlertText);
                    WriteAlertToLce(alertTextPort.CurrentValue);
                }
            }
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);
            GetDevice();

            // Lazy write alert if already pushed
            if (_lastAlertWriteTimeMs != 0)
            {
                var alertTextPort = GetPort(ShowAlertOnLceBlock.AlertText);
                WriteAlertToLce(alertTextPort.CurrentValue);
            }
        }

        private void WriteAlertToLce(string alertText)
        {
            long now = TimeUtils.MicrosToMilliSeconds(HighResolutionCounter.Microseconds);
            if (_liveDevice != null)
            {
                // The timeout is a number of seconds, so 2.5 gives 2500 ms; the cast truncates any
                // fraction of a millisecond.
                int milliSecondTimeout = (int)(_timeoutProperty.Value * 1000);

                int writeTimeoutMilliSeconds = milliSecondTimeout;
                // A nonzero mark means the text was held back; the display time becomes the
                // timeout less the elapsed wait since then, e.g. held at 10000 ms and written at
                // 10800 ms with a 2500 ms timeout gives 1700.
                if (_lastAlertWriteTimeMs > 0)
                {
                    writeTimeoutMilliSeconds = milliSecondTimeout - (int)(now - _lastAlertWriteTimeMs);
                }

                // If the wait was longer than the timeout, the value is negative and the alert is
                // dropped rather than shown.
                if (writeTimeoutMilliSeconds >= 0)
                {
                    _liveDevice.DisplayAlert(alertText, writeTimeoutMilliSeconds);
                }

                // The mark is cleared whether or not the alert was shown, so later change handlers
                // do not replay it.
                _lastAlertWriteTimeMs = 0;
            }
            else
            {
                _lastAlertWriteTimeMs = now;
            }
        }

        private void GetDevice()
        {
            if (Device?.LiveDevice != null)
            {
                // The cast goes through object, so a live device that does not implement the
                // interface throws InvalidCastException here.
                _liveDevice = (ILiveLceInterface<string>)(object)Device.LiveDevice;
            }
            else
            {
                _liveDevice = null;
            }
        }
    }
}
