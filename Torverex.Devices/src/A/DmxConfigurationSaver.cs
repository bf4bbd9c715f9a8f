/*
 * Produces a DMX device's text configuration file from its name, IP settings and per-interface
 * timing and behaviour values, and sends it as a file upload. Construction accepts several
 * DMX-capable device types, gathers the DMX master interfaces, hooks transfer-state and
 * attribute-change events, and saves once. The file is uploaded when any interface value differs
 * from its initial value, or when a save is forced by a relevant attribute change. Startup and
 * offline behaviours are converted to text by the two static format methods. SaveFinished reports
 * success or failure of the latest upload, or immediate success when none is needed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;

namespace A
{
    /// <summary>
    /// Event subscriptions made in the constructor stay active until Dispose is called.
    /// </summary>
    internal sealed class DmxConfigurationSaver : ISymplConfigurationAdapter
    {
        /// <summary>
        /// Carries true for a skipped upload or a completed one, false for a failed upload.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        /// <summary>
        /// Null arguments are rejected first, then any device type outside the seven accepted
        /// DMX-capable types, so no handlers are attached for a rejected device.
        /// </summary>
        public DmxConfigurationSaver(LiveENet2InterfaceSympl connection, SystemDevice enet, ENet2DeviceConfigurationSympl enetConfig)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(KAE.H(59270));
            }
            if (enet == null)
            {
                throw new ArgumentNullException(KAE.H(35924));
            }
            if (enetConfig == null)
            {
                throw new ArgumentNullException(KAE.H(59291));
            }
            if (enet.Type != SymplNodeTypes.SymplDmx && enet.Type != SymplNodeTypes.SymplEpix && enet.Type != SymplNodeTypes.DotXlq && enet.Type != SymplNodeTypes.AlDot_SP && enet.Type != SymplNodeTypes.AlDotXS_SP && enet.Type != SymplNodeTypes.AlDot_MP && enet.Type != SymplNodeTypes.AlDotXS_MP)
            {
                throw new ArgumentException(KAE.H(61526), KAE.H(35924));
            }
            // Only DmxMaster interfaces are tracked, and the list is fixed at construction.
            this.busInterfaces = new List<BusInterface>();
            for (int i = 0; i < enet.BusInterfaces.Count; i++)
            {
                if (enet.BusInterfaces[i].Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    this.busInterfaces.Add((BusInterface)enet.BusInterfaces[i]);
                }
            }
            this.connection = connection;
            this.device = enet;
            this.configuration = enetConfig;
            // Hooking both events before the first save ensures the resulting upload's completion
            // reaches this object.
            this.connection.FileTransferStateChanged += this.OnFileTransferStateChanged;
            enet.Model.AttributeChanged += this.OnAttributeChanged;
            this.StartSaveConfiguration(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// A second call finds disposed set and does nothing; after the first, no transfer or
        /// attribute events reach this instance.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.connection.FileTransferStateChanged -= this.OnFileTransferStateChanged;
                    this.device.Model.AttributeChanged -= this.OnAttributeChanged;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Reads every value fresh from the configuration and the interfaces, then decides whether
        /// to upload.
        /// </summary>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            string text = this.configuration.GetPropertyValue<string>(this.configuration.NameProperty);
            // A name longer than the property's MaxLength is cut to that many characters; a
            // missing limit or a null name is left untouched.
            if (text != null && this.configuration.NameProperty.MaxLength != null && text.Length > this.configuration.NameProperty.MaxLength.Value)
            {
                text = text.Substring(0, this.configuration.NameProperty.MaxLength.Value);
            }
            IPAddress propertyValue = this.configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress propertyValue2 = this.configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            string text2 = this.configuration.GetPropertyValue<bool>(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? KAE.H(58954) : KAE.H(58947);
            string text3 = KAE.H(58959) + text + KAE.H(59010) + string.Format(KAE.H(59017), propertyValue) + string.Format(KAE.H(59042), propertyValue2);
            // The DHCP line is included only when the configuration allows writing that property.
            if (this.configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                text3 = text3 + KAE.H(59071) + text2 + KAE.H(59010);
            }
            bool allDefault;
            text3 += this.BuildBusInterfaceSection(out allDefault);
            // A forced save always uploads, even when every interface holds initial values;
            // otherwise an all-default state ends at once with success.
            if (!allDefault | forceFileUpload)
            {
                // The new token supersedes any earlier one, so results from a still-running older
                // upload are ignored afterwards.
                object obj = new object();
                this.connection.EnqueueFileUpload(obj, KAE.H(59088), KAE.H(59129), ENetRunlevel.Application, false, EncodingHelper.ToConfigurationFile.GetBytes(text3), true);
                this.uploadToken = obj;
                return;
            }
            this.OnSaveFinished(new ValueEventArgs<bool>(true));
        }

        private void OnFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Only events carrying the current upload's token are acted on.
            if (e.Token != this.uploadToken)
            {
                return;
            }
            switch (e.CurrentState)
            {
            case ENetFileTransferState.Completed:
                this.OnSaveFinished(new ValueEventArgs<bool>(true));
                return;
            case ENetFileTransferState.Failed:
                this.OnSaveFinished(new ValueEventArgs<bool>(false));
                return;
            // Progress states other than Completed and Failed are ignored.
            default:
                return;
            }
        }

        private void OnAttributeChanged(object sender, AttributeEventArgs e)
        {
            BusInterface busInterface = e.Attribute.Owner as BusInterface;
            // Changes to the RDM-enabled flag or the offline image hash, data and presence
            // attributes are excluded; none of them appear in the generated file, so they do not
            // trigger an upload.
            if (busInterface != null && this.busInterfaces.Contains(busInterface) && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeIsRdmEnabled && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash1 && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash2 && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData1 && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData2 && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage1 && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage2)
            {
                this.StartSaveConfiguration(true);
            }
        }

        /// <summary>
        /// allDefault ends false if any of nine read values on any interface differs from its
        /// initial value; an empty interface list gives an empty string and true.
        /// </summary>
        private string BuildBusInterfaceSection(out bool allDefault)
        {
            string text = string.Empty;
            allDefault = true;
            for (int i = 0; i < this.busInterfaces.Count; i++)
            {
                BusInterface busInterface = this.busInterfaces[i];
                DmxDirection direction = busInterface.GetAttributeValueOrDefault<DmxDirection>(DmxMasterBusInterface.AttributeDirection);
                // Direction and receive length take part in the allDefault check, but the block
                // built below contains no entries for them.
                allDefault &= (direction == DmxMasterBusInterface.AttributeDirection.InitialValue);
                int receiveLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeReceiveLength);
                allDefault &= (receiveLength == DmxMasterBusInterface.AttributeReceiveLength.InitialValue);
                int breakLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeBreakLength);
                allDefault &= (breakLength == DmxMasterBusInterface.AttributeBreakLength.InitialValue);
                int mabLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeMabLength);
                allDefault &= (mabLength == DmxMasterBusInterface.AttributeMabLength.InitialValue);
                int rdmBreakLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeRdmBreakLength);
                allDefault &= (rdmBreakLength == DmxMasterBusInterface.AttributeRdmBreakLength.InitialValue);
                int rdmMabLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeRdmMabLength);
                allDefault &= (rdmMabLength == DmxMasterBusInterface.AttributeRdmMabLength.InitialValue);
                int rdmSwitchDelay = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeRdmSwitchDelay);
                allDefault &= (rdmSwitchDelay == DmxMasterBusInterface.AttributeRdmSwitchDelay.InitialValue);
                SymplDmxStartupBehaviour startupBehaviour = busInterface.GetAttributeValueOrDefault<SymplDmxStartupBehaviour>(DmxMasterBusInterface.AttributeStartupBehavior);
                allDefault &= (startupBehaviour == DmxMasterBusInterface.AttributeStartupBehavior.InitialValue);
                SymplDmxOfflineBehaviour offlineBehaviour = busInterface.GetAttributeValueOrDefault<SymplDmxOfflineBehaviour>(DmxMasterBusInterface.AttributeOfflineBehavior);
                allDefault &= (offlineBehaviour == DmxMasterBusInterface.AttributeOfflineBehavior.InitialValue);
                // Per interface: the 1-based block number, the five timing values, then the
                // startup and offline behaviour words with their fixed separators.
                text = string.Concat(new string[]
                {
                    text,
                    string.Format(KAE.H(61129), i + 1),
                    string.Format(KAE.H(59638), breakLength),
                    string.Format(KAE.H(59669), mabLength),
                    string.Format(KAE.H(59801), rdmBreakLength),
                    string.Format(KAE.H(59832), rdmMabLength),
                    string.Format(KAE.H(61491), rdmSwitchDelay),
                    KAE.H(59700),
                    DmxConfigurationSaver.FormatStartupBehaviour(startupBehaviour),
                    KAE.H(59725),
                    DmxConfigurationSaver.FormatOfflineBehaviour(offlineBehaviour),
                    KAE.H(3076)
                });
            }
            return text;
        }

        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            // The local copy keeps the invocation valid if the last handler is removed
            // concurrently.
            EventHandler<ValueEventArgs<bool>> eventHandler = this.SaveFinished;
            if (eventHandler == null)
            {
                return;
            }
            eventHandler(this, e);
        }

        /// <summary>
        /// HighImpedance, SendMark and the two ShowContent values use the same strings as the
        /// offline mapping below; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string FormatStartupBehaviour(SymplDmxStartupBehaviour behaviour)
        {
            switch (behaviour)
            {
            case SymplDmxStartupBehaviour.HighImpedance:
                return KAE.H(61462);
            case SymplDmxStartupBehaviour.SendMark:
                return KAE.H(59495);
            case SymplDmxStartupBehaviour.ShowContent1:
                return KAE.H(59514);
            case SymplDmxStartupBehaviour.ShowContent2:
                return KAE.H(59543);
            default:
                throw new ArgumentOutOfRangeException(KAE.H(5001), behaviour, null);
            }
        }

        /// <summary>
        /// Adds HoldLastFrame, which has no startup counterpart; an unlisted value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static string FormatOfflineBehaviour(SymplDmxOfflineBehaviour behaviour)
        {
            switch (behaviour)
            {
            case SymplDmxOfflineBehaviour.HighImpedance:
                return KAE.H(61462);
            case SymplDmxOfflineBehaviour.SendMark:
                return KAE.H(59495);
            case SymplDmxOfflineBehaviour.HoldLastFrame:
                return KAE.H(59572);
            case SymplDmxOfflineBehaviour.ShowContent1:
                return KAE.H(59514);
            case SymplDmxOfflineBehaviour.ShowContent2:
                return KAE.H(59543);
            default:
                throw new ArgumentOutOfRangeException(KAE.H(5001), behaviour, null);
            }
        }

        private readonly LiveENet2InterfaceSympl connection;

        /// <summary>
        /// Stored so Dispose can detach from the same model it subscribed to.
        /// </summary>
        private readonly SystemDevice device;

        private readonly ENet2DeviceConfigurationSympl configuration;

        private readonly List<BusInterface> busInterfaces;

        /// <summary>
        /// Identifies the latest enqueued upload; it stays null until the first upload is started.
        /// </summary>
        private object uploadToken;

        private bool disposed;
    }
}
