using System;
using System.Net;
using System.Text;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Management;

namespace A
{
    /// <summary>
    /// Sympl device configuration saving operation.
    /// </summary>
    internal sealed class SymplConfigurationSaveOperation : UZD
    {
        /// <summary>
        /// Torverex ENet2 configuration product.
        /// </summary>
        private readonly ZPY configurationProduct;

        /// <summary>
        /// ENet2 device configuration.
        /// </summary>
        private readonly ENet2DeviceConfigurationSympl deviceConfiguration;

        /// <summary>
        /// File upload transfer state token.
        /// </summary>
        private object uploadToken;

        /// <summary>
        /// Indicates whether the operation is disposed.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Gets fired when the ENet2 configuration file got fully written.
        /// </summary>
        private EventHandler<ValueEventArgs<bool>> saveFinished;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configurationProduct">ENet2 configuration product.</param>
        /// <param name="device">Device to be configured.</param>
        /// <param name="deviceConfiguration">Device configuration.</param>
        public SymplConfigurationSaveOperation(ZPY configurationProduct, SystemDevice device, ENet2DeviceConfigurationSympl deviceConfiguration)
        {
            if (configurationProduct == null)
            {
                throw new ArgumentNullException("configurationProduct");
            }

            // The device is only checked for null and then not kept, since this operation writes
            // just the device and network sections.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (deviceConfiguration == null)
            {
                throw new ArgumentNullException("deviceConfiguration");
            }

            this.configurationProduct = configurationProduct;
            this.deviceConfiguration = deviceConfiguration;

            // Register event handlers.
            configurationProduct.FileTransferStateChanged += OnFileTransferStateChanged;
        }

        /// <summary>
        /// Code page 1252 is a single-byte encoding, so each character of the file becomes one
        /// byte; characters outside that code page cannot keep their value. The DMX operation uses
        /// this same encoding, so both write the file with identical bytes.
        /// </summary>
        internal static readonly Encoding ConfigurationFileEncoding = Encoding.GetEncoding(1252);

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void K()
        {
            // Only detaches the transfer state handler; an upload already enqueued keeps running
            // but is no longer reported.
            Dispose(true);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposeManagedResources">Flag indicating whether containing
        /// unmanaged resources should be disposed resp. unreferenced (parameter is not
        /// necessarily compatible with the result of IDisposable.IsDisposed).</param>
        protected void Dispose(bool disposeManagedResources)
        {
            if (!isDisposed)
            {
                if (disposeManagedResources)
                {
                    // Unregister event handlers.
                    this.configurationProduct.FileTransferStateChanged -= OnFileTransferStateChanged;
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// Gets fired when the ENet2 configuration file got fully written.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished
        {
            add
            {
                // Lock-free add: retries until the combined delegate is swapped in over the value
                // it was built from, so concurrent subscribers are not lost.
                var current = saveFinished;
                EventHandler<ValueEventArgs<bool>> previous;

                do
                {
                    previous = current;
                    var combined = (EventHandler<ValueEventArgs<bool>>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref saveFinished, combined, previous);
                }
                while (current != previous);
            }

            remove
            {
                // Same compare-and-retry as add, so a concurrent change is never replaced by a
                // stale list.
                var current = saveFinished;
                EventHandler<ValueEventArgs<bool>> previous;

                do
                {
                    previous = current;
                    var removed = (EventHandler<ValueEventArgs<bool>>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref saveFinished, removed, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Starts the upload of a configuration file for the ENet2 device.
        /// </summary>
        /// <param name="forceFileUpload">Forces the upload of a configuration file.
        /// Should be used when extended device information gets modified.</param>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            // Retrieve device name.
            string name = deviceConfiguration.GetPropertyValue(deviceConfiguration.NameProperty);

            // A null name is written as Name=""; a longer name is cut to MaxLength characters.
            if (name != null)
            {
                if (deviceConfiguration.NameProperty.MaxLength.HasValue)
                {
                    if (name.Length > deviceConfiguration.NameProperty.MaxLength.Value)
                    {
                        name = name.Substring(0, deviceConfiguration.NameProperty.MaxLength.Value);
                    }
                }
            }

            // Retrieve device settings.
            IPAddress ipAddress = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            string enableDhcp = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "true" : "false";

            string content = String.Empty +
                "[Device]\r\n" +
                "Name=\"" + name + "\"\r\n" +
                "\r\n" +
                "[Network]\r\n" +
                string.Format("IpAddress={0}\r\n", ipAddress) +
                string.Format("SubnetMask={0}\r\n", subnetMask);
            // When DHCP cannot be written, the file ends right after the SubnetMask line with no
            // closing blank line.
            if (deviceConfiguration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                content = content +
                    "EnableDhcp=" + enableDhcp + "\r\n" +
                    "\r\n";
            }

            // Always uploads; forceFileUpload is never read. A new token per call replaces the old
            // one, so only the latest upload reports completion.
            object obj = new object();
            this.configurationProduct.EnqueueFileUpload(obj, "/SYMPL.CFG", "Device configuration.", ENetRunlevel.Rlvl1, false, ConfigurationFileEncoding.GetBytes(content), true);
            uploadToken = obj;
        }

        /// <summary>
        /// Is called when the file transfer state of an enqueued file upload changed.
        /// </summary>
        /// <param name="sender">Sender of the notification.</param>
        /// <param name="e">Event arguments</param>
        private void OnFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Only the upload enqueued by this instance is handled; other transfers and states
            // other than Completed and Failed are ignored.
            if (e.Token == uploadToken)
            {
                switch (e.CurrentState)
                {
                    case ENetFileTransferState.Completed:
                        OnSaveFinished(new ValueEventArgs<bool>(true));
                        break;
                    case ENetFileTransferState.Failed:
                        OnSaveFinished(new ValueEventArgs<bool>(false));
                        break;
                }
            }
        }

        /// <summary>
        /// Invokes the save finished event.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void OnSaveFinished(ValueEventArgs<bool> args)
        {
            // The field is read into a local so a concurrent remove cannot null it between the
            // check and the invocation.
            var handler = saveFinished;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
