namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    using Torverex.Contracts.Internal.Common;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.Enet.Management;
    using Torverex.Devices.Contracts.Internal.Enet.Protocol;
    using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
    using Torverex.Devices.ENet.Management;
    using System;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Writes only the [Config.Device] section to S:\config.ini and leaves ports untouched. No save
    /// starts until StartSaveConfiguration is called.
    /// </summary>
    internal class SymplConfigurationAdapterGeneric : ISymplConfigurationAdapter
    {
        #region Static Fields

        /// <summary>
        /// Shared with the e:pix adapter so both encode config.ini the same way; on .NET code page
        /// 1252 comes from the code-pages provider.
        /// </summary>
        internal static readonly Encoding Western1252 = CodePagesEncodingProvider.Instance.GetEncoding(1252);

        #endregion

        #region Construction and destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SymplConfigurationAdapterGeneric"/> class.
        /// </summary>
        /// <param name="liveDevice">The live device.</param>
        /// <param name="systemDevice">The system device.</param>
        /// <param name="configuration">The configuration.</param>
        public SymplConfigurationAdapterGeneric(LiveENet2InterfaceSympl liveDevice, SystemDevice systemDevice, ENet2DeviceConfigurationSympl configuration)
        {
            if (liveDevice == null)
            {
                throw new ArgumentNullException("liveDevice");
            }

            if (systemDevice == null)
            {
                throw new ArgumentNullException("systemDevice");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // systemDevice is only checked for null; it is not kept.
            _liveDevice = liveDevice;
            _configuration = configuration;

            // Dispose removes this handler; until then the live device holds a reference to this
            // adapter.
            liveDevice.FileTransferStateChanged += this.HandleManagedDeviceFileTransferStateChanged;
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
        #region Protected Methods

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _liveDevice.FileTransferStateChanged -= this.HandleManagedDeviceFileTransferStateChanged;
                }

                _isDisposed = true;
            }
        }

        #endregion
        
        #region ISymplConfigurationAdapter interface

        /// <summary>
        /// Occurs when all the configuration values have been applied to the device.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        /// <summary>
        /// Every call enqueues an upload, whatever forceFileUpload holds. Truncates the name to
        /// NameProperty.MaxLength, so 20 characters with a maximum of 16 keep the first 16. A null
        /// name or address becomes an empty quoted value, and DHCP is written only when that
        /// property is writable.
        /// </summary>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            string name = _configuration.GetPropertyValue<string>(_configuration.NameProperty);
            if ((name != null) && (_configuration.NameProperty.MaxLength.HasValue))
            {
                if (name.Length > _configuration.NameProperty.MaxLength.Value)
                {
                    name = name.Substring(0, _configuration.NameProperty.MaxLength.Value);
                }
            }

            IPAddress ipAddress = _configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = _configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            string dhcp = _configuration.GetPropertyValue<bool>(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "on" : "off";

            string data = string.Concat
                (
                    "[Config.Device]\r\n",
                    "  Name=\"", name, "\"\r\n",
                    string.Format("  Ip=\"{0}\"\r\n", ipAddress),
                    string.Format("  Mask=\"{0}\"\r\n", subnetMask)
                );
            if (_configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                data += "  DHCP=\"" + dhcp + "\"\r\n";
            }
            
            // Upload the data to the SYMPL device
            // If the upload has already been submitted, we will get an exception. That means that there is still an upload
            // in progress that has not yet completed. We can ignore that (for now) because we will check if there is another
            // pending operation with the same path when the upload finishes.
            object token = new object();
            _liveDevice.EnqueueFileUpload(token, "Device Configuration", "S:\\config.ini", ENetRunlevel.FileServices, false, Western1252.GetBytes(data), true);
            // Stored only after the enqueue returns, so a call that throws leaves the earlier
            // upload tracked.
            _currentToken = token;
        }

        #endregion


        #region Private Methods

        private void HandleManagedDeviceFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Tokens are compared by reference, so only the latest upload's states are reported.
            if (e.Token == _currentToken)
            {
                switch (e.CurrentState)
                {
                    // Completed counts as success and Failed as failure; other states raise
                    // nothing.
                    case ENetFileTransferState.Completed:
                        this.OnSaveFinished(new ValueEventArgs<bool>(true));
                        break;

                    case ENetFileTransferState.Failed:
                        this.OnSaveFinished(new ValueEventArgs<bool>(false));
                        break;
                }
            }
        }

        #endregion

        #region Event Dispatchers

        /// <summary>
        /// Raises the <see cref="E:SaveFinished"/> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="Torverex.Contracts.Internal.Common.ValueEventArgs{bool}"/> instance containing the event data.</param>
        private void OnSaveFinished(ValueEventArgs<bool> eventArgs)
        {
            EventHandler<ValueEventArgs<bool>> handler = this.SaveFinished;
            handler?.Invoke(this, eventArgs);
        }

        #endregion

        #region Constants

        #endregion

        #region Structs

        #endregion

        #region Fields

        readonly LiveENet2InterfaceSympl _liveDevice;
        readonly ENet2DeviceConfigurationSympl _configuration;

        object _currentToken;
        bool _isDisposed;

        #endregion

        #region Properties
        #endregion
    }
}
