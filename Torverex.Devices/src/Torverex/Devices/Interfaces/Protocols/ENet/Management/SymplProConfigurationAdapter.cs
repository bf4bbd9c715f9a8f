/*
 * Builds an INI-style configuration file for a supported SYMPL Pro node and uploads it to the live
 * device. A bridge node writes to S:\config.cfg, and every other node writes to S:\config.ini. The
 * device section comes from the configuration's name, IP address, subnet mask and DHCP properties.
 * The single [Config.Port] section comes from attributes on the system device itself, and its keys
 * depend on the node type. The constructor runs a first, unforced save. Later changes to this
 * device's attributes force re-saves, and each upload's outcome is reported once through
 * SaveFinished, matched by token. Dispose detaches both handlers, and the static GetConfigString
 * overloads turn behaviour enums into file text.
 */
using System;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    ///     Facilitates SYMPL configuration+save using the device's live connection.
    /// </summary>
    internal class SymplProConfigurationAdapter : ISymplConfigurationAdapter
    {
        /// <summary>
        /// Supplies the name, IP, mask and DHCP values, the name's optional maximum length and
        /// whether DHCP is writable.
        /// </summary>
        private readonly ENet2DeviceConfigurationSympl _configuration;
        private readonly LiveENet2InterfaceSympl _liveDevice;
        /// <summary>
        /// Source of the port attributes and the node type; the type selects both the file name and
        /// the layout of the port section.
        /// </summary>
        private readonly SystemDevice _systemDevice;
        /// <summary>
        /// Identity of the most recent upload; earlier uploads' transfer events fail the reference
        /// comparison and are ignored.
        /// </summary>
        private object _currentToken;
        private bool _isDisposed;

        /// <summary>
        ///     Constructs a new <see cref="SymplProConfigurationAdapter" />.
        /// </summary>
        /// <param name="liveDevice">The device to which to apply configuration changes.</param>
        /// <param name="systemDevice">File upload-relevant system configuration.</param>
        /// <param name="configuration">Device properties and their states/values.</param>
        /// <exception cref="ArgumentNullException"><paramref name="liveDevice" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="systemDevice" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="configuration" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="systemDevice" /> is not one of the
        ///     <see cref="SymplProNodeTypes">SYMPL Pro Nodes.</see>
        /// </exception>
        public SymplProConfigurationAdapter(LiveENet2InterfaceSympl liveDevice, SystemDevice systemDevice,
            ENet2DeviceConfigurationSympl configuration)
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

            // Any device type that SymplProNodeTypes.IsSupportedType rejects is refused here,
            // after the null checks.
            if (!SymplProNodeTypes.IsSupportedType(systemDevice.Type))
            {
                throw new ArgumentException("SymplProConfigurationAdapterDmxPro can only be applied to SYMPL pro dmx/epix Nodes", "systemDevice");
            }

            _liveDevice = liveDevice;
            _systemDevice = systemDevice;
            _configuration = configuration;

            // Both handlers are attached before the first save, and Dispose(bool) removes both.
            liveDevice.FileTransferStateChanged += HandleManagedDeviceFileTransferStateChanged;
            systemDevice.Model.AttributeChanged += HandleSystemDeviceAttributeChanged;

            // The first save is unforced, so it uploads only when some port attribute differs from
            // its initial value.
            StartSaveConfiguration(false);
        }

        /// <summary>
        ///     Releases all resources used by this <see cref="SymplProConfigurationAdapter" />.
        /// </summary>
        public void Dispose()
        {
            // Only the deterministic path is used here; it detaches the handlers and marks the
            // adapter disposed.
            Dispose(true);
        }

        /// <summary>
        ///     Stops saving this <see cref="SymplProConfigurationAdapter" />.
        /// </summary>
        /// <param name="disposing">
        ///     <see langword="true" /> if being called as part of a deterministic dispose operation. (Not a
        ///     finalizer -based GC)
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing once the flag is set.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _liveDevice.FileTransferStateChanged -= HandleManagedDeviceFileTransferStateChanged;
                    _systemDevice.Model.AttributeChanged -= HandleSystemDeviceAttributeChanged;
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        ///     Occurs when the adapter has finished saving the device SYMPL configuration file.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        /// <summary>
        ///     Starts (re)saving the device configuration file adapted from the device properties supplied to the constructor.
        /// </summary>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            // Almost everything that _configuration contains will be written to the properties file. Any that
            // are not simply will not be written, and will be left untouched from whatever they currently are.
            string name = _configuration.GetPropertyValue(_configuration.NameProperty);
            // A null name is left as it is and written as Name=""; a longer name is cut to
            // MaxLength, e.g. 10 turns "MainStageNode" into "MainStageN".
            if (name != null)
            {
                if (_configuration.NameProperty.MaxLength.HasValue)
                {
                    if (name.Length > _configuration.NameProperty.MaxLength.Value)
                    {
                        name = name.Substring(0, _configuration.NameProperty.MaxLength.Value);
                    }
                }
            }

            // A null address is formatted as an empty string, giving Ip="" or Mask="".
            IPAddress ipAddress = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            string dhcp = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "on" : "off";
            bool allDefaults;
            string content = "[Config.Device]\r\n" +
                             "  Name=\"" + name + "\"\r\n" +
                             string.Format("  Ip=\"{0}\"\r\n", ipAddress) +
                             string.Format("  Mask=\"{0}\"\r\n", subnetMask);
            // The DHCP line is written only when the property is writable.
            if (_configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                content += "  DHCP=\"" + dhcp + "\"\r\n";
            }
            content += GetDmxConfiguration(out allDefaults);
            // Device-section changes alone never cause an upload; without forcing, an upload needs
            // a port attribute that differs from its default.
            if (!allDefaults || forceFileUpload)
            {
                // Only the bridge type switches the extension to .cfg; the rest of the upload is
                // the same for every type.
                bool isBridge = _systemDevice.Type == SymplNodeTypes.SymplBridge;
                object token = new object();
                string fileName = "S:\\config" + (isBridge ? ".cfg" : ".ini");
                // The encoded text is queued, so this method returns before the transfer finishes.
                _liveDevice.EnqueueFileUpload(token, "Device Configuration", fileName, Torverex.Devices.Contracts.Internal.Enet.Protocol.ENetRunlevel.Zero, false, SymplConfigurationAdapterGeneric.Western1252.GetBytes(content), true);
                // The token is stored after enqueuing; from then on the transfer handler matches
                // only this upload.
                _currentToken = token;
            }
            else
            {
                // Nothing needs uploading, so success is reported at once, on the calling thread.
                OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }

        /// <summary>
        /// Maps a startup behaviour to the exact text written after OnStartup=. Any other value
        /// throws ArgumentOutOfRangeException, which propagates out of StartSaveConfiguration and,
        /// on the first save, out of the constructor.
        /// </summary>
        internal static string GetConfigString(SymplProDmxStartupBehaviour input)
        {
            switch (input)
            {
                case SymplProDmxStartupBehaviour.SendMark:
                    return "send MARK";

                case SymplProDmxStartupBehaviour.ShowContent1:
                    return "show content 1";

                case SymplProDmxStartupBehaviour.ShowContent2:
                    return "show content 2";

                default:
                    throw new ArgumentOutOfRangeException("input", input, null);
            }
        }

        /// <summary>
        /// Same mapping for OnDisconnect=; HoldLastFrame exists only in this enum, and any unlisted
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetConfigString(SymplProDmxOfflineBehaviour input)
        {
            switch (input)
            {
                case SymplProDmxOfflineBehaviour.SendMark:
                    return "send MARK";

                case SymplProDmxOfflineBehaviour.HoldLastFrame:
                    return "hold last frame";

                case SymplProDmxOfflineBehaviour.ShowContent1:
                    return "show content 1";

                case SymplProDmxOfflineBehaviour.ShowContent2:
                    return "show content 2";

                default:
                    throw new ArgumentOutOfRangeException("input", input, null);
            }
        }

        private void HandleManagedDeviceFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Reference comparison; transfer events for other uploads on the same live device are
            // ignored.
            if (e.Token == _currentToken)
            {
                switch (e.CurrentState)
                {
                    case ENetFileTransferState.Completed:
                        OnSaveFinished(new ValueEventArgs<bool>(true));
                        break;

                    case ENetFileTransferState.Failed:
                        OnSaveFinished(new ValueEventArgs<bool>(false));
                        break;

                    default:
                        // Intermediate states raise nothing. Completed gives true and Failed gives
                        // false, once per upload.
                        return;
                }
            }
        }

        private void HandleSystemDeviceAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Only attributes owned by this exact system device count, and only the offline image
            // hashes are ignored. Unlike the pixel adapter, image data and has-image changes here
            // do force a re-save.
            if (e.Attribute.Owner is SystemDevice)
            {
                if (_systemDevice == e.Attribute.Owner)
                {
                    if (e.Attribute.Descriptor != SymplProNodeTypes.AttributeOfflineImageHash1
                        && e.Attribute.Descriptor != SymplProNodeTypes.AttributeOfflineImageHash2)
                    {
                        // Forced so the file is sent even when every value has returned to its
                        // default.
                        StartSaveConfiguration(true);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which attributes to read and write by node type. Essential: DMX break/MAB,
        /// startup, disconnect and min frame distance. FastDmx: the same plus Speed. Pure,
        /// PureSalesSample and Essential2: min frame distance only. Bridge: DMX break/MAB and min
        /// frame distance. Distributor8: nothing, so output is empty and allDefaults stays true.
        /// Any other type also writes the RDM timings, discovery timeout and packet spacing. Only
        /// attributes that are read affect allDefaults.
        /// </summary>
        private string GetDmxConfiguration(out bool allDefaults)
        {
            string output = string.Empty;
            allDefaults = true;
            bool isEssential = _systemDevice.Type == SymplNodeTypes.SymplEssential;
            bool isEssential2 = _systemDevice.Type == SymplNodeTypes.SymplEssential2;
            bool isPureSampleSales = _systemDevice.Type == SymplNodeTypes.SymplPureSalesSample;
            bool isPureSymplDmx = _systemDevice.Type == SymplNodeTypes.SymplPure;
            bool isSymplBridge = _systemDevice.Type == SymplNodeTypes.SymplBridge;
            bool isSymplFastDmx = _systemDevice.Type == SymplNodeTypes.SymplFastDmx;
            bool isSymplDistributor8 = _systemDevice.Type == SymplNodeTypes.PixelDistributorPro8;

            // The zero values stay only for types that skip reading them, and those types'
            // branches never write DMX_BRK or DMX_MAB.
            var breakLength = 0;
            var mabLength = 0;
            if (!isPureSampleSales && !isPureSymplDmx && !isEssential2 && !isSymplDistributor8)
            {
                breakLength = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeBreakLength);
                allDefaults = allDefaults && breakLength == SymplProNodeTypes.AttributeBreakLength.InitialValue;

                mabLength = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeMabLength);
                allDefaults = allDefaults && mabLength == SymplProNodeTypes.AttributeMabLength.InitialValue;
            }

            // Distributor8 skips this read and writes no port section, so the zero is never
            // written.
            var minFrameDistance = 0;
            if (!isSymplDistributor8)
            {
                minFrameDistance = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeMinFrameDistance);
                allDefaults = allDefaults && minFrameDistance == SymplProNodeTypes.AttributeMinFrameDistance.InitialValue;
            }

            // Non-short-circuit OR on two plain bools; the result is the same as with ||.
            if (isEssential | isSymplFastDmx)
            {
                var startupBehaviour = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeStartupBehavior);
                allDefaults = allDefaults && startupBehaviour == SymplProNodeTypes.AttributeStartupBehavior.InitialValue;

                var offlineBehaviour = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeOfflineBehavior);
                allDefaults = allDefaults && offlineBehaviour == SymplProNodeTypes.AttributeOfflineBehavior.InitialValue;

                output += "\r\n[Config.Port]\r\n" +
                          string.Format("  DMX_BRK={0}\r\n", breakLength) +
                          string.Format("  DMX_MAB={0}\r\n", mabLength) +
                          "  OnStartup=" + GetConfigString(startupBehaviour) + "\r\n" +
                          "  OnDisconnect=" + GetConfigString(offlineBehaviour) + "\r\n" +
                          string.Format("  MinFrameDist={0}\r\n", minFrameDistance);

                if (isSymplFastDmx)
                {
                    var dmxBaudRate = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeDmxBaudrate);
                    allDefaults = allDefaults && dmxBaudRate == SymplProNodeTypes.AttributeDmxBaudrate.InitialValue;

                    // The baud rate is written as its integer value, and its default check runs
                    // before this line.
                    output += string.Format("  Speed={0}\r\n", (int)dmxBaudRate);
                }
            }
            else if (isPureSampleSales || isPureSymplDmx || isEssential2)
            {
                // Break and MAB were not read for these types, so only the frame distance goes
                // into the section.
                output += "\r\n[Config.Port]\r\n" +
                          string.Format("  MinFrameDist={0}\r\n", minFrameDistance);
            }
            else if (isSymplBridge)
            {
                output += "\r\n[Config.Port]\r\n" +
                          string.Format("  DMX_BRK={0}\r\n", breakLength) +
                          string.Format("  DMX_MAB={0}\r\n", mabLength) +
                          string.Format("  MinFrameDist={0}\r\n", minFrameDistance);
            }
            else if (!isSymplDistributor8)
            {
                // Remaining supported types other than Distributor8 get the full section,
                // including RDM break, MAB, packet spacing and discovery timeout.
                var startupBehaviour = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeStartupBehavior);
                allDefaults = allDefaults && startupBehaviour == SymplProNodeTypes.AttributeStartupBehavior.InitialValue;

                var offlineBehaviour = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeOfflineBehavior);
                allDefaults = allDefaults && offlineBehaviour == SymplProNodeTypes.AttributeOfflineBehavior.InitialValue;

                var rdmBreakLength = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmBreakLength);
                allDefaults = allDefaults && rdmBreakLength == SymplProNodeTypes.AttributeRdmBreakLength.InitialValue;

                var rdmMabLength = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmMabLength);
                allDefaults = allDefaults && rdmMabLength == SymplProNodeTypes.AttributeRdmMabLength.InitialValue;

                var packetSpacing = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmPacketSpacing);
                allDefaults = allDefaults && packetSpacing == SymplProNodeTypes.AttributeRdmPacketSpacing.InitialValue;

                var discoveryTimeout = _systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmDiscTimeout);
                allDefaults = allDefaults && discoveryTimeout == SymplProNodeTypes.AttributeRdmDiscTimeout.InitialValue;

                // Packet spacing is divided by 16 before writing, e.g. an attribute value of 64 is
                // written as PacketSpacing=4; the default check uses the undivided value.
                output += "\r\n[Config.Port]\r\n" +
                          string.Format("  DMX_BRK={0}\r\n", breakLength) +
                          string.Format("  DMX_MAB={0}\r\n", mabLength) +
                          string.Format("  RDM_BRK={0}\r\n", rdmBreakLength) +
                          string.Format("  RDM_MAB={0}\r\n", rdmMabLength) +
                          "  OnStartup=" + GetConfigString(startupBehaviour) + "\r\n" +
                          "  OnDisconnect=" + GetConfigString(offlineBehaviour) + "\r\n" +
                          string.Format("  MinFrameDist={0}\r\n", minFrameDistance) +
                          string.Format("  DiscTio={0}\r\n", discoveryTimeout) +
                          string.Format("  PacketSpacing={0}\r\n", packetSpacing / 16);
            }
            // An empty string here adds no port section, which happens only for Distributor8.
            return output;
        }

        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if
            // the last subscriber is removed in between.
            var handler = SaveFinished;
            if (handler != null) handler(this, e);
        }
    }
}
