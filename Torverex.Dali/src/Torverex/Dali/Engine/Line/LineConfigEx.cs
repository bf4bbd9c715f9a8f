using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// The device configurations of one line engine; every change is told to the engine's
    /// <c>ConfigsChanged</c> listeners.
    /// </summary>
    internal sealed class LineConfigEx : IDisposable
    {
        #region Fields

        private readonly DaliLineEngine _lineEngine;
        private readonly List<LocalLineDeviceConfiguration> _items = new List<LocalLineDeviceConfiguration>();
        private readonly object _syncRoot = new object();

        #endregion

        #region Constructors

        public LineConfigEx(DaliLineEngine lineEngine)
        {
            _lineEngine = lineEngine ?? throw new ArgumentNullException(nameof(lineEngine));
        }

        #endregion

        #region Properties

        public IReadOnlyList<LocalLineDeviceConfiguration> Items
        {
            get
            {
                lock (_syncRoot)
                {
                    return _items.ToList();
                }
            }
        }

        #endregion

        #region Public methods

        public LocalLineDeviceConfiguration GetLocalLineDeviceConfiguration(DaliProtocolType protocolType, byte shortAddress)
        {
            lock (_syncRoot)
            {
                return _items.FirstOrDefault(c => c.ProtocolType == protocolType && c.ShortAddress == shortAddress);
            }
        }

        public LocalLineDeviceConfiguration GetDeviceConfigFromList(Guid deviceId, DaliProtocolType protocolType)
        {
            lock (_syncRoot)
            {
                return _items.FirstOrDefault(c => c.ProtocolType == protocolType && c.DeviceId == deviceId);
            }
        }

        public void AddItem(LocalLineDeviceConfiguration configuration)
        {
            if (configuration == null) return;

            lock (_syncRoot)
            {
                _items.RemoveAll(c => c.ProtocolType == configuration.ProtocolType && c.ShortAddress == configuration.ShortAddress);
                _items.Add(configuration);
            }

            FireConfigsChanged(DaliDevicesEventArgs.DevicesEventType.Add, configuration);
        }

        /// <summary>
        /// Removes the configuration of a short address; instance number 255 means the whole device.
        /// </summary>
        public void RemoveItem(DaliProtocolType protocolType, byte shortAddress, byte instanceNo)
        {
            List<LocalLineDeviceConfiguration> removed;
            lock (_syncRoot)
            {
                removed = _items.Where(c => c.ProtocolType == protocolType && c.ShortAddress == shortAddress && (instanceNo == 0xFF || c.InstanceNo == instanceNo)).ToList();
                _items.RemoveAll(removed.Contains);
            }

            foreach (var configuration in removed)
            {
                FireConfigsChanged(DaliDevicesEventArgs.DevicesEventType.Remove, configuration);
            }
        }

        public void RemoveItems(DaliProtocolType protocolType, byte shortAddress)
        {
            RemoveItem(protocolType, shortAddress, 0xFF);
        }

        public void RemoveItems()
        {
            lock (_syncRoot)
            {
                _items.Clear();
            }

            _lineEngine.TriggerConfigsChangedEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Clear, _lineEngine.Id, Guid.Empty,
                _lineEngine.LineNo, DaliProtocolType.None, 0xFF, DaliDeviceType.Undefined, false));
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _items.Clear();
            }
        }

        #endregion

        #region Private methods

        private void FireConfigsChanged(DaliDevicesEventArgs.DevicesEventType eventType, LocalLineDeviceConfiguration configuration)
        {
            _lineEngine.TriggerConfigsChangedEvent(new DaliDevicesEventArgs(eventType, _lineEngine.Id, configuration.DeviceId, _lineEngine.LineNo,
                configuration.ProtocolType, configuration.ShortAddress, configuration.DeviceType, false, configuration.InstanceNo));
        }

        #endregion
    }
}
