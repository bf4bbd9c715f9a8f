/*
 * Writes a DMX receiver's network and per-universe settings to the device as a text settings file,
 * and reports when that write ends. The constructor keeps the device's DMX master bus interfaces,
 * subscribes to file-transfer state changes on the proxy and to attribute changes on the device
 * model, then runs a first save. StartSaveConfiguration builds the name, IP, mask and optional
 * DHCP lines plus one section per universe. It enqueues an upload tagged with a fresh token,
 * unless every universe is at its initial values and no upload is forced. Transfer events that
 * carry the latest token raise SaveFinished, and K detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

namespace A
{
    /// <summary>
    /// The only mutable state is the latest upload token, the released flag and the SaveFinished
    /// handler list; every other field is set once in the constructor.
    /// </summary>
    internal sealed class VPY : UZD
    {
        private readonly ZPY _proxy;
        private readonly ISystemDevice _systemDevice;
        private readonly ENet2DeviceConfigurationSympl _deviceConfiguration;
        /// <summary>
        /// Filled once in the constructor with the DMX master bus interfaces, in BusInterfaces
        /// order; that order gives the universe numbers in the settings file.
        /// </summary>
        private readonly List<IBusInterface> _dmxBusInterfaces;
        /// <summary>
        /// Identifies the most recent upload and is compared by reference in
        /// OnFileTransferStateChanged, so replacing it makes results from earlier uploads ignored.
        /// </summary>
        private object _uploadToken;
        /// <summary>
        /// Set by Release so that a second Release does not unsubscribe again.
        /// </summary>
        private bool _isDisposed;
        private EventHandler<ValueEventArgs<bool>> _saveFinished;

        public VPY(ZPY proxy, ISystemDevice systemDevice, ENet2DeviceConfigurationSympl deviceConfiguration)
        {
            if (proxy == null) throw new ArgumentNullException("proxy");
            if (systemDevice == null) throw new ArgumentNullException("systemDevice");
            if (deviceConfiguration == null) throw new ArgumentNullException("deviceConfiguration");
            // Only the listed node types are accepted; any other type throws before any field is
            // set or any handler is attached.
            if (systemDevice.Type != SymplNodeTypes.SymplDmx && systemDevice.Type != SymplNodeTypes.SymplEpix &&
                systemDevice.Type != SymplNodeTypes.SymplPixel && systemDevice.Type != SymplNodeTypes.DotXlq &&
                systemDevice.Type != SymplNodeTypes.AlDot_SP && systemDevice.Type != SymplNodeTypes.AlDotXS_SP &&
                systemDevice.Type != SymplNodeTypes.AlDot_MP && systemDevice.Type != SymplNodeTypes.AlDotXS_MP)
                throw new ArgumentException("Is not a valid DMX SP receiver.", "systemDevice");
            this._dmxBusInterfaces = new List<IBusInterface>();
            for (var i = 0; i < systemDevice.BusInterfaces.Count; i++)
            {
                // Other bus interface types are skipped, so they add no universe section and their
                // attribute changes trigger no save.
                if (systemDevice.BusInterfaces[i].Descriptor.Type == DmxMasterBusInterface.Type)
                    this._dmxBusInterfaces.Add(systemDevice.BusInterfaces[i]);
            }
            this._proxy = proxy;
            this._systemDevice = systemDevice;
            this._deviceConfiguration = deviceConfiguration;
            // Subscribed before StartSaveConfiguration so that the first upload's state changes
            // are already tracked.
            proxy.FileTransferStateChanged += this.OnFileTransferStateChanged;
            systemDevice.Model.AttributeChanged += this.OnAttributeChanged;
            // This uploads only if some universe differs from its initial values; SaveFinished
            // cannot have handlers yet, so the immediate true result raised on the default path
            // reaches no listener.
            this.StartSaveConfiguration(false);
        }

        public void K()
        {
            // Detaches both handlers; later calls return at once because Release checks the
            // released flag.
            this.Release(true);
        }

        protected void Release(bool detachHandlers)
        {
            if (this._isDisposed) return;
            // With false, the object is only marked released and both handlers stay attached.
            if (detachHandlers)
            {
                this._proxy.FileTransferStateChanged -= this.OnFileTransferStateChanged;
                this._systemDevice.Model.AttributeChanged -= this.OnAttributeChanged;
            }
            this._isDisposed = true;
        }

        public event EventHandler<ValueEventArgs<bool>> SaveFinished
        {
            // Lock-free add: if another thread replaced the delegate between the read and
            // CompareExchange, the returned value differs and the combine is retried on the newer
            // delegate.
            add
            {
                EventHandler<ValueEventArgs<bool>> eventHandler;
                EventHandler<ValueEventArgs<bool>> eventHandler2 = this._saveFinished;
                do
                {
                    eventHandler = eventHandler2;
                    eventHandler2 = Interlocked.CompareExchange(ref this._saveFinished, (EventHandler<ValueEventArgs<bool>>)Delegate.Combine(eventHandler, value), eventHandler);
                }
                while (eventHandler2 != eventHandler);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                EventHandler<ValueEventArgs<bool>> eventHandler;
                EventHandler<ValueEventArgs<bool>> eventHandler2 = this._saveFinished;
                do
                {
                    eventHandler = eventHandler2;
                    eventHandler2 = Interlocked.CompareExchange(ref this._saveFinished, (EventHandler<ValueEventArgs<bool>>)Delegate.Remove(eventHandler, value), eventHandler);
                }
                while (eventHandler2 != eventHandler);
            }
        }

        public void StartSaveConfiguration(bool forceFileUpload)
        {
            var text = this._deviceConfiguration.GetPropertyValue<string>(this._deviceConfiguration.NameProperty);
            // A name longer than MaxLength is cut to its first MaxLength characters, so 20
            // characters with MaxLength 16 keep 16; with no MaxLength or a null name nothing is
            // cut.
            if (text != null && this._deviceConfiguration.NameProperty.MaxLength != null && text.Length > this._deviceConfiguration.NameProperty.MaxLength.Value)
            {
                var maxLength = this._deviceConfiguration.NameProperty.MaxLength.Value;
                text = text.Substring(0, maxLength);
            }
            IPAddress ipAddress = this._deviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = this._deviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            var dhcpMode = this._deviceConfiguration.GetPropertyValue<bool>(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "Auto" : "Static";
            // A null name concatenates as empty, giving a bare Name= line; string.Format writes
            // each address in its ToString form.
            var settings = "Name=" + text + "\n" + string.Format("IpAddress={0}\n", ipAddress) + string.Format("SubnetMask={0}\n", subnetMask);
            // The DHCP line is emitted only when the property is writable, so a device without a
            // writable DHCP setting gets no EnableDhcp key.
            if (this._deviceConfiguration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                settings += "EnableDhcp=" + dhcpMode + "\n";
            }
            var isDefault = default(bool);
            // isDefault reports whether every DMX universe still has its initial attribute values;
            // the name and network values do not affect it.
            settings += this.BuildUniverseSettings(out isDefault);
            // When all universes are default and no upload is forced, nothing is sent, but success
            // is still reported below.
            if (!isDefault || forceFileUpload)
            {
                // A new token per upload makes OnFileTransferStateChanged react only to this
                // upload; a later save replaces it.
                var token = new object();
                // The whole settings text is converted with EPY.ago.GetBytes and uploaded under
                // the fixed file name passed here.
                this._proxy.EnqueueFileUpload(token, "00000001.NCONF", "settings", ENetRunlevel.Configuration, false, EPY.ago.GetBytes(settings), true);
                this._uploadToken = token;
                return;
            }
            this.OnSaveFinished(new ValueEventArgs<bool>(true));
        }

        /// <summary>
        /// Maps a startup behaviour to the text written as DefaultDmxStartupMode; a value outside
        /// the four handled members throws ArgumentOutOfRangeException, which aborts building the
        /// settings text.
        /// </summary>
        internal static string D(SymplDmxStartupBehaviour symplDmxStartupBehaviour)
        {
            switch (symplDmxStartupBehaviour)
            {
                case SymplDmxStartupBehaviour.HighImpedance:
                    return "HighImpedance";
                case SymplDmxStartupBehaviour.SendMark:
                    return "SendMark";
                case SymplDmxStartupBehaviour.ShowContent1:
                    return "ShowContent1";
                case SymplDmxStartupBehaviour.ShowContent2:
                    return "ShowContent2";
            }
            throw new ArgumentOutOfRangeException("symplDmxStartupBehaviour", symplDmxStartupBehaviour, null);
        }

        /// <summary>
        /// Same mapping for the offline behaviour, which also has HoldLastFrame; unhandled values
        /// throw.
        /// </summary>
        internal static string D(SymplDmxOfflineBehaviour symplDmxOfflineBehaviour)
        {
            switch (symplDmxOfflineBehaviour)
            {
                case SymplDmxOfflineBehaviour.HighImpedance:
                    return "HighImpedance";
                case SymplDmxOfflineBehaviour.SendMark:
                    return "SendMark";
                case SymplDmxOfflineBehaviour.HoldLastFrame:
                    return "HoldLastFrame";
                case SymplDmxOfflineBehaviour.ShowContent1:
                    return "ShowContent1";
                case SymplDmxOfflineBehaviour.ShowContent2:
                    return "ShowContent2";
            }
            throw new ArgumentOutOfRangeException("symplDmxOfflineBehaviour", symplDmxOfflineBehaviour, null);
        }

        private void OnFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Reference comparison, so events for other uploads or superseded ones are ignored.
            if (e.Token != this._uploadToken) return;
            // Only Succeeded and Failed raise SaveFinished, with true or false respectively; any
            // other state is ignored.
            switch (e.CurrentState)
            {
                case ENetFileTransferState.Succeeded:
                    this.OnSaveFinished(new ValueEventArgs<bool>(true));
                    break;
                case ENetFileTransferState.Failed:
                    this.OnSaveFinished(new ValueEventArgs<bool>(false));
                    break;
            }
        }

        private void OnAttributeChanged(object sender, AttributeEventArgs attributeEventArgs)
        {
            var busInterface = attributeEventArgs.Attribute.Owner as IBusInterface;
            // Changes to RDM enabling and to the offline image hash, data and presence attributes
            // are excluded, and none of these appears in the settings text; any other attribute
            // change on a tracked interface triggers a save.
            if (busInterface != null && this._dmxBusInterfaces.Contains(busInterface) && attributeEventArgs.Attribute.Descriptor != DmxMasterBusInterface.AttributeIsRdmEnabled && attributeEventArgs.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash1 && attributeEventArgs.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash2 && attributeEventArgs.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData1 && attributeEventArgs.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData2 && attributeEventArgs.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage1 && attributeEventArgs.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage2)
            {
                // Forced so that setting a universe back to its initial values still reaches the
                // device; otherwise isDefault would be true and nothing would be sent.
                this.StartSaveConfiguration(true);
            }
        }

        /// <summary>
        /// Produces one section per DMX interface and ANDs every compared attribute into isDefault;
        /// with no DMX interfaces it returns an empty string and isDefault stays true.
        /// </summary>
        private string BuildUniverseSettings(out bool isDefault)
        {
            var text = string.Empty;
            isDefault = true;
            for (var i = 0; i < this._dmxBusInterfaces.Count; i++)
            {
                var busInterface = this._dmxBusInterfaces[i];
                var direction = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeDirection);
                // Direction and receive length only take part in the default check; neither is
                // written to the section.
                isDefault &= direction == DmxMasterBusInterface.AttributeDirection.InitialValue;
                var receiveLength = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeReceiveLength);
                isDefault &= receiveLength == DmxMasterBusInterface.AttributeReceiveLength.InitialValue;
                var breakLength = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeBreakLength);
                isDefault &= breakLength == DmxMasterBusInterface.AttributeBreakLength.InitialValue;
                var mabLength = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeMabLength);
                isDefault &= mabLength == DmxMasterBusInterface.AttributeMabLength.InitialValue;
                var rdmBreakLength = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeRdmBreakLength);
                isDefault &= rdmBreakLength == DmxMasterBusInterface.AttributeRdmBreakLength.InitialValue;
                var rdmMabLength = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeRdmMabLength);
                isDefault &= rdmMabLength == DmxMasterBusInterface.AttributeRdmMabLength.InitialValue;
                var rdmSwitchDelay = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeRdmSwitchDelay);
                isDefault &= rdmSwitchDelay == DmxMasterBusInterface.AttributeRdmSwitchDelay.InitialValue;
                var startupBehaviour = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeStartupBehavior);
                isDefault &= startupBehaviour == DmxMasterBusInterface.AttributeStartupBehavior.InitialValue;
                var offlineBehaviour = busInterface.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeOfflineBehavior);
                isDefault &= offlineBehaviour == DmxMasterBusInterface.AttributeOfflineBehavior.InitialValue;
                // Sections are numbered from 1 in list order, so two interfaces give
                // [DmxUniverses.Universe1] and [DmxUniverses.Universe2], each preceded by a blank
                // line and starting with Protocol=Dmx512.
                text = 
                    text +
                    string.Format("\n[DmxUniverses.Universe{0}]\nProtocol=Dmx512\n", i + 1) +
                    string.Format("DmxBreakTime={0}\n", breakLength) + 
                    string.Format("DmxMabTime={0}\n", mabLength) + 
                    string.Format("DmxRdmBreakTime={0}\n", rdmBreakLength) +
                    string.Format("DmxRdmMabTime={0}\n", rdmMabLength) + 
                    string.Format("DmxRdmSwitchDelay={0}\n", rdmSwitchDelay) + 
                    "DefaultDmxStartupMode=" + VPY.D(startupBehaviour) + 
                    "\nDefaultDmxOfflineMode=" + VPY.D(offlineBehaviour) + 
                    "\n";
            }
            return text;
        }

        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            // With no subscribers the result is dropped; handlers run synchronously on the thread
            // that called OnSaveFinished.
            this._saveFinished?.Invoke(this, e);
        }
    }
}
