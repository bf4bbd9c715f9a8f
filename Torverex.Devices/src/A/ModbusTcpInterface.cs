/*
 * Manages one Modbus TCP connection for a system device, driven by the Active, IP and Port
 * attributes of its Modbus bus interface. Open creates a client and starts ConnectAsync;
 * OnDiscoveryCompleted marks the live interface available and online on success, or closes and
 * schedules a retry on failure, as OnConnectionLost also does. Close cancels the per-connection
 * token, disconnects and drops the client, and sets the live interface offline.
 * _connectionCancellation covers one connection attempt, while _lifetimeCancellation spans the
 * object's life and stops pending rediscovery once disposed.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Configuration.Accessors;
namespace A {
    using Torverex.Base.Utils;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.DeviceManagement;
    using Torverex.Devices.Interfaces;
    using Torverex.Devices.Interfaces.Modbus;
    using Torverex.Devices.Interfaces.Modbus.Topology;
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed class ModbusTcpInterface : ModbusInterface
    {
        /// <summary>
        /// IPAddress.Any stands for no target: Open and the IpAddress setter treat it like null and
        /// do not connect.
        /// </summary>
        private IPAddress _ipAddress = IPAddress.Any;

        /// <summary>
        /// 502 is the registered Modbus TCP port, kept when no bus interface supplies one.
        /// </summary>
        private int _port = 502;

        private readonly CancellationTokenSource _lifetimeCancellation;

        private bool _disposed;

        private bool _isActive;

        private int _refreshInterval = 50;

        private ModbusTcpClient _client;

        private CancellationTokenSource _connectionCancellation;

        private Task<bool> _discoveryTask;

        public ModbusTcpInterface(ISystemDevice systemDevice, LiveDevice liveInterface)
            : base(systemDevice, liveInterface)
        {
            // Without a Modbus bus interface the defaults stay and _isActive stays false, so
            // SetActive(false) runs.
            IBusInterface busInterface = systemDevice.FindSoleInterface(ModbusBusInterface.Type);
            _lifetimeCancellation = new CancellationTokenSource();
            if (busInterface != null)
            {
                _ipAddress = busInterface.GetAttributeValue<IPAddress>(ModbusBusInterface.AttributeIp);
                _port = busInterface.GetAttributeValue<int>(ModbusBusInterface.AttributePort);
                RefreshInterval = busInterface.GetAttributeValue<int>(ModbusBusInterface.AttributePollInterval);
                _isActive = busInterface.GetAttributeValue<bool>(ModbusBusInterface.AttributeActive);
            }

            SetActive(_isActive);
        }

        public override void Dispose()
        {
            if (!_disposed)
            {
                // Close first stops the current connection; cancelling the lifetime token then
                // aborts any pending rediscovery delay, so no reconnect follows disposal.
                Close();
                if (_lifetimeCancellation != null)
                {
                    _lifetimeCancellation.Cancel();
                    _lifetimeCancellation.Dispose();
                }

                _disposed = true;
            }
        }

        public IPAddress IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                // Only a real change acts: a usable address triggers Reconnect, which does nothing
                // while inactive, and null or Any closes the connection.
                if (!object.Equals(_ipAddress, value))
                {
                    _ipAddress = value;
                    if (_ipAddress != null && !_ipAddress.Equals(IPAddress.Any))
                    {
                        Reconnect();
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
            get
            {
                return _port;
            }
            set
            {
                // Values from 0 to 65535 are stored and trigger a reconnect; out-of-range values
                // are logged, keep the old port and close the connection.
                if (value >= 0 && value <= 65535)
                {
                    _port = value;
                    Reconnect();
                    return;
                }

                _logBook.Error("Port number ought to be set in the range between 0 and 65535");
                Close();
            }
        }

        public int RefreshInterval
        {
            get
            {
                return _refreshInterval;
            }
            set
            {
                _refreshInterval = value;
            }
        }

        public override void Open()
        {
            // Open does nothing while a client exists or after disposal, so a restart needs Close
            // first, which Reconnect does.
            if (_client != null || _disposed)
            {
                return;
            }

            if (_ipAddress != null && !_ipAddress.Equals(IPAddress.Any))
            {
                _connectionCancellation = new CancellationTokenSource();
                _client = new ModbusTcpClient();
                _client.ConnectionLost += OnConnectionLost;
                // The ConnectAsync task is kept in _discoveryTask so OnDiscoveryCompleted can
                // ignore completions from earlier attempts.
                _discoveryTask = _client.ConnectAsync(new IPEndPoint(IpAddress, Port));
                _discoveryTask.ContinueWith(OnDiscoveryCompleted);
            }
        }

        public override void Close()
        {
            // Cancelling ends WaitUntilCancelled for the current connection; setting the field to
            // null marks that no attempt is in progress, which OnDiscoveryCompleted checks.
            if (_connectionCancellation != null)
            {
                _connectionCancellation.Cancel();
                _connectionCancellation.Dispose();
                _connectionCancellation = null;
            }

            if (_client != null)
            {
                _logBook.InfoFormat("Closing modbus-tcp interface [{0}:{1}]", IpAddress, Port);
                _client.Disconnect();
                _client = null;
            }

            ((LiveModbusInterface)LiveInterface).SetAvailable(isAvailable: false);
            ((LiveModbusInterface)LiveInterface).SetOnline(isOnline: false);
        }

        /// <summary>
        /// Restarts only while active; while inactive, new address or port values are stored but no
        /// connection is opened.
        /// </summary>
        public void Reconnect()
        {
            if (_isActive)
            {
                Close();
                Open();
            }
        }

        internal override void ApplyAttributeChange(AttributeAccessorBase attribute)
        {
            // Each handled attribute goes through the same path as the public setters; other
            // descriptors are ignored.
            if (attribute.Descriptor == ModbusBusInterface.AttributeActive)
            {
                _isActive = ((AttributeAccessor<bool>)attribute).Value;
                SetActive(_isActive);
            }
            else if (attribute.Descriptor == ModbusBusInterface.AttributeIp)
            {
                IpAddress = ((AttributeAccessor<IPAddress>)attribute).Value;
            }
            else if (attribute.Descriptor == ModbusBusInterface.AttributePort)
            {
                Port = ((AttributeAccessor<int>)attribute).Value;
            }
        }

        /// <summary>
        /// Polls every 50 ms until the token is cancelled; cancellation inside Task.Delay throws
        /// OperationCanceledException, which is swallowed so the loop ends quietly.
        /// </summary>
        private static async void WaitUntilCancelled(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(50, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void OnConnectionLost(object sender, EventArgs e)
        {
            // A lost connection tears down the client and marks the interface offline, then
            // schedules a retry tied to the lifetime token.
            _logBook.WarnFormat("Rediscovering interface [{0}:{1}] ", IpAddress, Port);
            Close();
            ScheduleRediscovery(_lifetimeCancellation.Token);
        }

        private async void ScheduleRediscovery(CancellationToken cancellationToken)
        {
            // Retries are scheduled only while active; an inactive interface stays closed after a
            // failure.
            if (_isActive)
            {
                try
                {
                    _logBook.InfoFormat(KAE.H(71780), 1.5);
                    // Waits 7500 ms and then calls OnRediscoveryDelayElapsed; when disposal
                    // cancels the lifetime token, the awaited task is cancelled and the exception
                    // is swallowed here.
                    await Task.Delay(7500, cancellationToken).ContinueWith(OnRediscoveryDelayElapsed, cancellationToken);
                }
                catch (Exception)
                {
                }
            }
        }

        private void OnDiscoveryCompleted(Task<bool> task)
        {
            // The token source is read once into a local so a Close that sets the field to null
            // meanwhile cannot change the value used below.
            CancellationTokenSource connectionCancellation = _connectionCancellation;
            // A result from a superseded attempt, or one arriving after Close, is ignored so it
            // cannot mark a newer or closed connection online.
            if (task != _discoveryTask || connectionCancellation == null)
            {
                return;
            }

            if (task.Result)
            {
                _logBook.InfoFormat("Found interface [{0}:{1}] - Establishing connection", IpAddress, Port);
                ((LiveModbusInterface)LiveInterface).SetAvailable(isAvailable: true);
                ((LiveModbusInterface)LiveInterface).SetOnline(isOnline: true);
                // WaitUntilCancelled is started without being awaited and finishes when Close
                // cancels this connection's token.
                WaitUntilCancelled(connectionCancellation.Token);
            }
            else
            {
                _logBook.ErrorFormat("Could not find valid open-tcp interface at [{0}:{1}].", IpAddress, Port);
                Close();
                ScheduleRediscovery(_lifetimeCancellation.Token);
            }
        }

        private void OnRediscoveryDelayElapsed(Task task)
        {
            // After the delay, Reconnect reopens the connection only if the interface is still
            // active.
            if (task.IsCompleted)
            {
                Reconnect();
            }
        }
    }
}
