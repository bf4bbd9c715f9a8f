/*
 * Holds the Modbus TCP settings of a logic device (active flag, IP address and port), read from
 * the device's bus interfaces, and reacts to attribute changes by reopening or closing. Open
 * creates a per-session cancellation token source, while Close cancels it and marks the live
 * interface offline and disconnected. Active reopens only while the active flag is set. After a
 * lost connection, the reconnect path waits 7.5 seconds on the instance-wide _stop token before
 * calling Active, and Dispose cancels that wait.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Modbus.Topology;

namespace Torverex.Devices.ENet.Devices
{
    /// <summary>
    /// Modbus TCP interface of a logic device.
    /// </summary>
    /// <seealso cref="Torverex.Devices.Interfaces.Modbus.ModbusTcpInterface" />
    internal sealed class LogicModbusTcp : Torverex.Devices.Interfaces.Modbus.ModbusTcpInterface
    {
        private static int _clientCounter;
        /// <summary>
        /// Lives as long as the instance and cancels pending reconnect waits on Dispose;
        /// _tokenSource, by contrast, is replaced on every Open.
        /// </summary>
        private readonly CancellationTokenSource _stop;
        private bool _isDisposed;
        private bool _isActive;
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// IPAddress.Any counts as no configured address: Open then creates no token source, and
        /// the IpAddress setter closes.
        /// </summary>
        private IPAddress _ipAddress = IPAddress.Any;
        /// <summary>
        /// 502 is the registered Modbus TCP port, used when no TCP bus interface is found.
        /// </summary>
        private int _port = 502;
        private int _ipRange = 50;

        /// <summary>Initializes a new instance of the <see cref="LogicModbusTcp" /> class.</summary>
        /// <param name="systemDevice">The required target device instance.</param>
        /// <param name="liveInterface">The live interface.</param>
        public LogicModbusTcp(ISystemDevice systemDevice, ILiveDevice liveInterface) :
            base(systemDevice, liveInterface)
        {
            _stop = new CancellationTokenSource();

            // Each setting keeps its field default when the matching interface is absent.
            var bus = systemDevice.FindSoleInterface(ModbusBusGenericInterface.Type);
            if (bus != null)
            {
                _isActive = bus.GetAttributeValue(ModbusBusGenericInterface.AttributeActive);
            }

            bus = systemDevice.FindSoleInterface(ModbusBusTcpInterface.Type);
            if (bus != null)
            {
                _ipAddress = bus.GetAttributeValue(ModbusBusTcpInterface.AttributeIp);
                _port = bus.GetAttributeValue(ModbusBusTcpInterface.AttributePort);
            }

            SetActive(_isActive);
        }

        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        public override void Dispose()
        {
            // The flag turns repeated Dispose calls into no-ops.
            if (!_isDisposed)
            {
                Close();

                if (_stop != null)
                {
                    _stop.Cancel();
                    _stop.Dispose();
                }

                _isDisposed = true;
            }
        }

        public IPAddress IpAddress
        {
            get => _ipAddress;
            set
            {
                // Reopens only on a real change to a concrete address; a change to null or Any
                // closes instead.
                if (!Equals(_ipAddress, value))
                {
                    _ipAddress = value;

                    if (_ipAddress != null && !_ipAddress.Equals(IPAddress.Any))
                    {
                        Active();
                    }
                    else
                    {
                        Close();
                    }
                }
            }
        }

        public int Port
        {
            get => _port;
            set
            {
                // An in-range value reopens even when unchanged; an out-of-range value is logged
                // and closes while the old port is kept.
                if (value >= 0 && value <= ushort.MaxValue)
                {
                    _port = value;

                    Active();
                }
                else
                {
                    _logBook.Error("Modbus port has to be between 0 and 65535");
                    Close();
                }
            }
        }

        public int RefreshInterval
        {
            get => _ipRange;
            set => _ipRange = value;
        }

        /// <summary>Begin listening for incoming operation request messages.</summary>
        public override void Open()
        {
            if (_isDisposed)
            {
                return;
            }

            if (_ipAddress != null && !_ipAddress.Equals(IPAddress.Any))
            {
                _tokenSource = new CancellationTokenSource();
            }
        }

        /// <summary>Stops the listening for incoming operation request messages.</summary>
        public override void Close()
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
                _tokenSource = null;
            }

            ((ILiveInterfaceState)LiveInterface).SetOnline(false);
            ((ILiveInterfaceState)LiveInterface).SetConnected(false);
        }

        /// <summary>
        /// Close runs before Open so the previous token source is cancelled and disposed before a
        /// new one replaces it.
        /// </summary>
        public void Active()
        {
            if (_isActive)
            {
                Close();
                Open();
            }
        }

        internal override void Accessor_AttributeValueChanged(IAttributeAccessorBase accessor)
        {
            if (accessor.Descriptor == ModbusBusGenericInterface.AttributeActive)
            {
                // A change to the active flag goes to SetActive rather than to Active.
                _isActive = ((AttributeAccessor<bool>) accessor).Value;
                SetActive(_isActive);
            }
            else if (accessor.Descriptor == ModbusBusTcpInterface.AttributeIp)
            {
                IpAddress = ((AttributeAccessor<IPAddress>) accessor).Value;
            }
            else if (accessor.Descriptor == ModbusBusTcpInterface.AttributePort)
            {
                Port = ((AttributeAccessor<int>) accessor).Value;
            }
        }

        private static async void ExceptionHandling(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(50, token);
            }
        }

        private void RecoveryHandling(object sender, EventArgs eventArgs)
        {
            _logBook.WarnFormat("Modbus tcp connection is no longer available at {0}:{1}", IpAddress, Port);

            Close();

            // Uses _stop.Token so that Dispose cancels the pending wait.
            ReconnectHandling(_stop.Token);
        }

        private async void ReconnectHandling(CancellationToken token)
        {
            if (_isActive)
            {
                try
                {
                    _logBook.InfoFormat(Resources.Torverex_Devices_ENet_Devices_ReconnectTimeoutFormat, 1.5);
                    // A cancelled delay ends the wait without calling Active, and the catch
                    // absorbs any cancellation exception.
                    await Task.Delay(7500, token).ContinueWith(Active, token);
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }

        private void Active(Task task)
        {
            // IsCompleted is true for any final state of the task, including faulted or cancelled.
            if (task.IsCompleted)
            {
                Active();
            }
        }
    }
}
