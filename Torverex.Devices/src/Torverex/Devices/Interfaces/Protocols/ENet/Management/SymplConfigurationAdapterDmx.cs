/*
 * Builds a config.ini text for a DMX-capable node from its name, network settings and the
 * attributes of each DMX master bus interface, then uploads it through the live device's file
 * transfer queue. The constructor collects the DMX bus interfaces, subscribes to transfer state
 * changes and model attribute changes, and then runs a first, unforced save. A save uploads only
 * when some port attribute differs from its initial value or when it is forced; otherwise
 * SaveFinished is raised at once with true. Later relevant attribute changes force an upload, and
 * the transfer handler matches events to the latest token and reports the outcome through
 * SaveFinished.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;


#endregion


namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    internal class SymplConfigurationAdapterDmx :
        ISymplConfigurationAdapter
    {
        #region Fields
        private readonly LiveENet2InterfaceSympl _liveDevice;
        private readonly ISystemDevice _systemDevice;
        private readonly ENet2DeviceConfigurationSympl _configuration;
        /// <summary>
        /// Holds only the bus interfaces whose descriptor type equals DmxMasterBusInterface.Type,
        /// in the order they appear in systemDevice.BusInterfaces; that order decides the port
        /// number each one gets in the generated file.
        /// </summary>
        private readonly List<IBusInterface> _dmxInterfaces;
        private bool _isDisposed;
        /// <summary>
        /// Token of the most recent enqueued upload, compared by reference, so transfer events
        /// belonging to an earlier upload are ignored once a newer one has been enqueued.
        /// </summary>
        private object _currentToken;
        #endregion

        #region Constructors
        public SymplConfigurationAdapterDmx(
            LiveENet2InterfaceSympl liveDevice,
            ISystemDevice systemDevice,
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
            // Only the listed SYMPL node types are accepted; any other type is rejected before any
            // field is set or any event is subscribed.
            if (systemDevice.Type != SymplNodeTypes.SymplDmx &&
                systemDevice.Type != SymplNodeTypes.SymplEpix &&
                systemDevice.Type != SymplNodeTypes.SymplPixel &&
                systemDevice.Type != SymplNodeTypes.DotXlq &&
                systemDevice.Type != SymplNodeTypes.AlDot_SP && systemDevice.Type != SymplNodeTypes.AlDotXS_SP &&
                systemDevice.Type != SymplNodeTypes.AlDot_MP && systemDevice.Type != SymplNodeTypes.AlDotXS_MP)
            {
                throw new ArgumentException(
                    "SymplConfigurationAdapterDmx can only be applied to SYMPL dmx Nodes", "systemDevice");
            }
            _dmxInterfaces = new List<IBusInterface>();
            // Filtering happens once here, so bus interfaces added to the device later are neither
            // written to the file nor watched for attribute changes.
            for (int i = 0; i < systemDevice.BusInterfaces.Count; i++)
            {
                if (systemDevice.BusInterfaces[i].Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    _dmxInterfaces.Add(systemDevice.BusInterfaces[i]);
                }
            }
            _liveDevice = liveDevice;
            _systemDevice = systemDevice;
            _configuration = configuration;
            // Both handlers are attached before the first save so the transfer events of that
            // upload reach the token check.
            liveDevice.FileTransferStateChanged += HandleManagedDeviceFileTransferStateChanged;
            systemDevice.Model.AttributeChanged += HandleSystemDeviceAttributeChanged;
            // No handler can be attached to SaveFinished while the constructor runs, so on this
            // first call only a possible upload has an effect.
            StartSaveConfiguration(false);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Disposal Members
        /// <summary>
        /// Only unsubscribes the two handlers; a second call finds _isDisposed set and does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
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
        #endregion

        #region ISymplConfigurationAdapter Members
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            // build a config.ini contents based on configuration settings
            string symplDeviceName = _configuration.GetPropertyValue(_configuration.NameProperty);
            // A null name is left as is and concatenates as an empty string, giving Name="". A
            // longer name is cut to MaxLength, e.g. "StageLeft01" with MaxLength 8 becomes
            // "StageLef".
            if (symplDeviceName != null)
            {
                if (_configuration.NameProperty.MaxLength.HasValue)
                {
                    if (symplDeviceName.Length > _configuration.NameProperty.MaxLength.Value)
                    {
                        symplDeviceName = symplDeviceName.Substring(0, _configuration.NameProperty.MaxLength.Value);
                    }
                }
            }
            // The addresses are written through string.Format, so each appears in its ToString
            // form, and a null value gives an empty quoted value.
            IPAddress ipValue = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress ipmask = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            bool dhcpState = _configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty);
            string dhcpString = dhcpState ? "on" : "off";

            string configurationFile = "[Config.Device]\r\n" +
                                       "  Name=\"" + symplDeviceName + "\"\r\n" +
                                       string.Format("  Ip=\"{0}\"\r\n", ipValue) +
                                       string.Format("  Mask=\"{0}\"\r\n", ipmask);
            // The DHCP line is emitted only when the configuration allows writing that property,
            // so for other nodes the file carries no DHCP entry at all.
            if (_configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                configurationFile += "  DHCP=\"" + dhcpString + "\"\r\n";
            }
            bool allDefaults;
            configurationFile += GetDmxConfiguration(out allDefaults);
            // allDefaults reflects only the port attributes; name, address, mask and DHCP do not
            // take part, so an unforced call with default ports skips the upload even when those
            // differ.
            if (!allDefaults || forceFileUpload)
            {
                // A fresh object per upload makes the token unique, and storing it after
                // enqueueing replaces any earlier token so only this upload can finish the save.
                object token = new object();
                _liveDevice.EnqueueFileUpload(
                    token,
                    "Device Configuration",
                    "S:\\config.ini",
                    ENetRunlevel.System,
                    false,
                    SymplConfigurationAdapterGeneric.Western1252.GetBytes(configurationFile),
                    true);
                _currentToken = token;
            }
            else
            {
                OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }
        #endregion

        #region Transfer
        private void HandleManagedDeviceFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Events for other uploads, including those of other adapters sharing the live device,
            // are filtered out by reference comparison.
            if (e.Token != _currentToken)
            {
                return;
            }
            switch (e.CurrentState)
            {
                // Intermediate transfer states are ignored. Only Completed or Failed end a save.
                case ENetFileTransferState.Completed:
                    OnSaveFinished(new ValueEventArgs<bool>(true));
                    break;
                case ENetFileTransferState.Failed:
                    OnSaveFinished(new ValueEventArgs<bool>(false));
                    break;
            }
        }
        #endregion

        #region Configuration
        private void HandleSystemDeviceAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Changes on elements that are not one of the collected DMX interfaces are ignored,
            // including changes on other bus interface types.
            BusInterface busInterface = e.Attribute.Owner as BusInterface;
            if (busInterface == null ||
                !_dmxInterfaces.Contains(busInterface))
            {
                return;
            }
            // RDM enablement and the offline image attributes do not start a new upload.
            if (e.Attribute.Descriptor == DmxMasterBusInterface.AttributeIsRdmEnabled ||
                e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash1 ||
                e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash2 ||
                e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageData1 ||
                e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageData2 ||
                e.Attribute.Descriptor == DmxMasterBusInterface.AttributeHasOfflineImage1 ||
                e.Attribute.Descriptor == DmxMasterBusInterface.AttributeHasOfflineImage2)
            {
                return;
            }
            // Any other attribute change forces an upload, even when the new value equals the
            // initial value.
            StartSaveConfiguration(true);
        }

        /// <summary>
        /// Appends one [Config.Port.n] section per collected interface, n starting at 1.
        /// allDefaults starts true and stays true for an empty list, in which case the returned
        /// text is empty.
        /// </summary>
        private string GetDmxConfiguration(out bool allDefaults)
        {
            string configFile = string.Empty;
            allDefaults = true;
            for (int i = 0; i < _dmxInterfaces.Count; i++)
            {
                IAttributedElement busInterface = _dmxInterfaces[i];

                DmxDirection dir = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeDirection);
                // The &= chain keeps allDefaults false once any attribute on any port differs from
                // its descriptor's initial value.
                allDefaults &= dir == DmxMasterBusInterface.AttributeDirection.InitialValue;

                int recLength = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeReceiveLength);
                allDefaults &= recLength == DmxMasterBusInterface.AttributeReceiveLength.InitialValue;

                int brkLength = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeBreakLength);
                allDefaults &= brkLength == DmxMasterBusInterface.AttributeBreakLength.InitialValue;

                int mabLength = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeMabLength);
                allDefaults &= mabLength == DmxMasterBusInterface.AttributeMabLength.InitialValue;

                int rdmBreakLength = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeRdmBreakLength);
                allDefaults &= rdmBreakLength == DmxMasterBusInterface.AttributeRdmBreakLength.InitialValue;

                int rdmMabLength = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeRdmMabLength);
                allDefaults &= rdmMabLength == DmxMasterBusInterface.AttributeRdmMabLength.InitialValue;

                int rdmModeSwitchDelay = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeRdmSwitchDelay);
                allDefaults &= rdmModeSwitchDelay == DmxMasterBusInterface.AttributeRdmSwitchDelay.InitialValue;

                SymplDmxStartupBehaviour onStartup = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeStartupBehavior);
                allDefaults &= onStartup == DmxMasterBusInterface.AttributeStartupBehavior.InitialValue;

                SymplDmxOfflineBehaviour onDisconnect = busInterface.GetAttributeValueOrDefault(
                    DmxMasterBusInterface.AttributeOfflineBehavior);
                allDefaults &= onDisconnect == DmxMasterBusInterface.AttributeOfflineBehavior.InitialValue;

                // For the second interface with break 176 and MAB 12 this yields a leading blank
                // line, "[Config.Port.2]", then "  DMX_BRK=176" and "  DMX_MAB=12", then the RDM
                // timing and behaviour lines, each ending in CRLF.
                configFile += string.Format("\r\n[Config.Port.{0}]\r\n", i + 1) +
                              string.Format("  DMX_BRK={0}\r\n", brkLength) +
                              string.Format("  DMX_MAB={0}\r\n", mabLength) +
                              string.Format("  RDM_BRK={0}\r\n", rdmBreakLength) +
                              string.Format("  RDM_MAB={0}\r\n", rdmMabLength) +
                              string.Format("  RDM_Delay={0}\r\n", rdmModeSwitchDelay) +
                              "  OnStartup=" + GetConfigString(onStartup) + "\r\n" +
                              "  OnDisconnect=" + GetConfigString(onDisconnect) + "\r\n";
            }
            return configFile;
        }

        /// <summary>
        /// Maps each startup behaviour to the text placed after OnStartup=. Any other value throws
        /// ArgumentOutOfRangeException, which passes out of StartSaveConfiguration and so out of
        /// the constructor or the attribute handler.
        /// </summary>
        internal static string GetConfigString(SymplDmxStartupBehaviour input)
        {
            switch (input)
            {
                case SymplDmxStartupBehaviour.HighImpedance:
                    return "high impedance";
                case SymplDmxStartupBehaviour.SendMark:
                    return "send MARK";
                case SymplDmxStartupBehaviour.ShowContent1:
                    return "show content 1";
                case SymplDmxStartupBehaviour.ShowContent2:
                    return "show content 2";
            }
            throw new ArgumentOutOfRangeException("input", input, null);
        }

        /// <summary>
        /// Same mapping for OnDisconnect=, with the additional hold last frame value; unlisted
        /// values throw ArgumentOutOfRangeException in the same way.
        /// </summary>
        internal static string GetConfigString(SymplDmxOfflineBehaviour input)
        {
            switch (input)
            {
                case SymplDmxOfflineBehaviour.HighImpedance:
                    return "high impedance";
                case SymplDmxOfflineBehaviour.SendMark:
                    return "send MARK";
                case SymplDmxOfflineBehaviour.HoldLastFrame:
                    return "hold last frame";
                case SymplDmxOfflineBehaviour.ShowContent1:
                    return "show content 1";
                case SymplDmxOfflineBehaviour.ShowContent2:
                    return "show content 2";
            }
            throw new ArgumentOutOfRangeException("input", input, null);
        }
        #endregion

        #region ISymplConfigurationAdapter Events
        /// <summary>
        /// Carries true when the upload completed or was skipped because every port value is
        /// default, and false when the transfer failed.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;
        #endregion

        #region Help
        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance, even if a handler unsubscribes in between; handlers run synchronously on
            // the calling thread.
            EventHandler<ValueEventArgs<bool>> handler = SaveFinished;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
}
