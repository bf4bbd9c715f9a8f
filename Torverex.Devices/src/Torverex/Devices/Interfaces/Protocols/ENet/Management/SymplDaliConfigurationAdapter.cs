#region Using directives

using System;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;

#endregion

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Provides the means to bind the configuration of a managed node from the device manager
    /// to a live device. Configuration changes of the device manager are instantly applied
    /// on the managed node without the need for a configuration push.
    /// </summary>
    public class SymplDaliConfigurationAdapter : ISymplConfigurationAdapter, IDisposable
    {
        #region Private fields

        private readonly ILiveENet2InterfaceSympl liveDevice;
        private readonly ISystemDevice systemDevice;
        private readonly ENet2DeviceConfigurationSympl configuration;
        private object fileToken;
        /// <summary>
        /// Identity of the most recent upload request; transfer events carrying any other token are
        /// ignored, so only the latest upload can raise SaveFinished.
        /// </summary>
        private bool disposed;

        #endregion


        #region Constructor / Destructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="liveDevice">The live device to use.</param>
        /// <param name="systemDevice">The system device with the device model to manipulate.</param>
        /// <param name="configuration">The configuration to use.</param>
        public SymplDaliConfigurationAdapter(ILiveENet2InterfaceSympl liveDevice,
                                             ISystemDevice systemDevice,
                                             ENet2DeviceConfigurationSympl configuration)
        {
            if(liveDevice == null)
            {
                throw new ArgumentNullException(nameof(liveDevice));
            }

            if(systemDevice == null)
            {
                throw new ArgumentNullException(nameof(systemDevice));
            }

            if(configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Checked after the null checks because it reads systemDevice.Type; the DALI bus-power
            // attributes read later are only expected on these node types.
            if (!SymplNodeDaliTypes.IsSupportedType(systemDevice.Type))
            {
                throw new ArgumentException("Only Sympholight Dali node device are supported by this dali configuration adapter.", nameof(systemDevice));
            }

            this.liveDevice = liveDevice;
            this.systemDevice = systemDevice;
            this.configuration = configuration;

            // Register for device configuration changes on engine upload events
            liveDevice.FileTransferStateChanged += OnLiveENetDeviceFileTransferStateChanged;
            systemDevice.Model.AttributeChanged += OnSystemDeviceModelAttributeChanged;

            // Runs last, after all fields are assigned and handlers are attached, and always
            // forces an upload so the node matches the model from the start. SaveFinished may be
            // raised before the caller has subscribed.
            StartSaveConfiguration(true);
        }

        /// <summary>
        /// Destroys the current instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing"><b>true</b> to destroy the engines and other resources
        ///                         correctly, or <b>false</b> to ignore it.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are harmless: handlers are detached at most once.
            if(disposed)
            {
                return;
            }

            // With disposing false the event handlers stay attached, so the live device and model
            // keep this instance alive and keep calling it.
            if (disposing)
            {
                // Deregister from device configuration events
                liveDevice.FileTransferStateChanged -= OnLiveENetDeviceFileTransferStateChanged;
                systemDevice.Model.AttributeChanged -= OnSystemDeviceModelAttributeChanged;
            }

            disposed = true;
        }

        #endregion


        #region Event overwrites

        /// <summary>
        /// Event fired when the saving the configuration is done
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        #endregion


        #region Methods

        /// <summary>
        ///     Starts the upload of the configuration file. If a configuration file upload
        ///     is already running it will be aborted.
        /// </summary>
        /// <param name="forceFileUpload">if set to <c>true</c> [force file upload].</param>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            // A null name is kept as is, and interpolation then writes an empty quoted area name.
            string deviceName = configuration.GetPropertyValue(configuration.NameProperty);

            // cut device name if DeviceNameProperty.MaxLength is set
            if (deviceName != null &&
                configuration.NameProperty.MaxLength.HasValue &&
                deviceName.Length > configuration.NameProperty.MaxLength.Value)
            {
                // Example: with MaxLength 8, "Stage Left Rack" becomes "Stage Le".
                deviceName = deviceName.Substring(0, configuration.NameProperty.MaxLength.Value);
            }

            IPAddress ipAddress = configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);

            string onOffValue = configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "on" : "off";

            // Set by GetDaliAreaContent; true only when both bus-power attributes still hold their
            // initial values.
            bool attributesOnDefault;
            string deviceArea = $"area \"{deviceName}\"\n" +
                                string.Format("ip-address {0:D}\n", ipAddress) +
                                string.Format("subnet-mask {0:D}\n", subnetMask);

            // only add changeable parameters
            if (configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                // The braces wrap a string literal, so the key is always written as enable-dhcp.
                deviceArea += $"{"enable-dhcp"} {onOffValue}\n";
            }

            deviceArea += GetDaliAreaContent(out attributesOnDefault);

            // A forced call always uploads; otherwise an all-default DALI area skips the transfer
            // and reports success straight away.
            if(attributesOnDefault == false || forceFileUpload)
            {
                // start upload and store the token of the transaction
                object token = new object();

                liveDevice.EnqueueFileUpload(token, SymplProNodeTypes.ENetConfigurationFileName, SymplProNodeTypes.ENetConfigurationFilename, ENetRunlevel.Application, false, EncodingHelper.ToConfigurationFile.GetBytes(deviceArea), true);
                // Stored only after EnqueueFileUpload returns, so a transfer event raised during
                // that call does not yet match this token.
                fileToken = token;
            }
            else
            {
                // No upload happens here, yet success is reported so listeners always get a
                // result.
                OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }

        internal static string GetBusPowerSetting(SymplDaliBusPower state)
        {
            switch (state)
            {
                case SymplDaliBusPower.On:
                    return "on";
                case SymplDaliBusPower.Off:
                    return "off";
                default:
                    // Any value other than On or Off throws, which aborts building the file and
                    // the upload.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        #endregion


        #region Event handling

        private void OnLiveENetDeviceFileTransferStateChanged(object sender, Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs.ENetFileTransferStateEventArgs e)
        {
            // Reference comparison against the object created in StartSaveConfiguration; events
            // from earlier or foreign uploads are dropped.
            if(e.Token == fileToken)
            {
                // Only Completed and Failed end a save; every other state is ignored.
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

        private void OnSystemDeviceModelAttributeChanged(object sender, Devices.Contracts.Internal.Configuration.EventArgs.AttributeEventArgs e)
        {
            // Only attributes owned by this exact device trigger an upload; changes to other
            // devices in the same model are ignored.
            if (e.Attribute.Owner is SystemDevice && systemDevice == e.Attribute.Owner)
            {
                // Offline image hash updates are excluded, so writing them does not start yet
                // another configuration upload.
                if (e.Attribute.Descriptor != SymplProNodeTypes.AttributeOfflineImageHash1 &&
                    e.Attribute.Descriptor != SymplProNodeTypes.AttributeOfflineImageHash2)
                {
                  StartSaveConfiguration(true);
                }
            }
        }


        #endregion


        #region Utility functions

        private string GetDaliAreaContent(out bool attributesOnDefault)
        {
            string daliContent = string.Empty;
            attributesOnDefault = true;

            SymplDaliBusPower busPowerOnStartMode = systemDevice.GetAttributeValue(SymplNodeDaliTypes.AttributeBusPowerOnStartMode);
            // Stays true only while each attribute equals its descriptor's InitialValue.
            attributesOnDefault = attributesOnDefault && busPowerOnStartMode == SymplNodeDaliTypes.AttributeBusPowerOnStartMode.InitialValue;

            int busPowerOffTimeout = systemDevice.GetAttributeValue(SymplNodeDaliTypes.AttributeBusPowerOffTimeout);
            attributesOnDefault = attributesOnDefault && busPowerOffTimeout == SymplNodeDaliTypes.AttributeBusPowerOffTimeout.InitialValue;

            // Both lines are written even when the values are defaults; the flag decides only
            // whether an upload is needed.
            daliContent += $"bus-power-on-start {GetBusPowerSetting(busPowerOnStartMode)}\n" +
                           $"bus-power-off-timeout {busPowerOffTimeout}\n";

            return daliContent;
        }

        /// <summary>
        /// Fires the save finished event if at least one of its handlers has been registered.
        /// </summary>
        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            SaveFinished?.Invoke(this, e);
        }

        #endregion
    }
}
