/*
 * Sends workflow values and events as UDP datagrams to one or more targets. Address and port come
 * from properties or input ports and are resolved into a list of end points. When nothing parses,
 * the list holds a single broadcast target. Each run started by a dynamic data port or an event
 * port builds a compact JSON message with "id", "containsData" and, for data, "value". The message
 * is encrypted with a key derived from the key property when one is set, and the same bytes are
 * sent to every end point. The receiver block reverses these steps.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System.IO;
using System.Security.Cryptography;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class NetworkSenderRuntimeBlock : RuntimeBlock
    {
        private readonly UdpClient _udpClient;
        /// <summary>
        /// Rebuilt whole by UpdateSendTarget; every message goes to each entry in turn.
        /// </summary>
        private readonly List<IPEndPoint> _endPoints;
        private readonly SHA256Managed _hashAlgorithm;
        private readonly AesManaged _encryptionAlgorithm;
        private int _port;
        private bool _isDestroyed;
        private byte[] _aesKey;

        public NetworkSenderRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, notifyInitialized, NetworkSenderBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            // A 32 MiB send buffer and a TTL of 128; broadcast is enabled so the fallback
            // broadcast end point can be used.
            _udpClient = new UdpClient{Client = {SendBufferSize = 32*1024*1024}, Ttl = 128, EnableBroadcast = true};
            _endPoints = new List<IPEndPoint>();
            _hashAlgorithm = new SHA256Managed();
            _hashAlgorithm.Initialize();
            _encryptionAlgorithm = new AesManaged { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros, KeySize = 256, BlockSize = 128 };

            UpdateSendTarget();
            // Called after _hashAlgorithm is created, since the key derivation uses it.
            UpdateAesKey();
        }

        protected override void OnDestroy()
        {
            if (!_isDestroyed)
            {
                base.OnDestroy();
                // The socket is disposed after base.OnDestroy. RunInternal checks _isDestroyed so
                // that it does not send through the disposed socket.
                _udpClient.Dispose();
                _hashAlgorithm.Dispose();
                _encryptionAlgorithm.Dispose();

                _isDestroyed = true;
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // There is no early return, so the same change is then also checked against the key
            // property.
            if (property.Descriptor == NetworkSenderBlock.IpAddressInput.PropertyDescriptor ||
                property.Descriptor == NetworkSenderBlock.PortInput.PropertyDescriptor)
            {
                UpdateSendTarget();
            }

            if (property.Descriptor == NetworkSenderBlock.EncryptionKey)
            {
                UpdateAesKey();
            }
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // A run after destruction reports failure instead of touching disposed objects.
            if (_isDestroyed)
            {
                return false;
            }

            var dataPort = initiator as RuntimeDataPort;
            var eventPort = initiator as RuntimeEventInPort;

            JObject jsonData = null;

            if (dataPort != null)
            {
                // Values on the address and port inputs only reconfigure the targets and are never
                // sent.
                if (dataPort.PortDescriptor == NetworkSenderBlock.IpAddressInput.PortDescriptor ||
                    dataPort.PortDescriptor == NetworkSenderBlock.PortInput.PortDescriptor)
                {
                    UpdateSendTarget();
                    return true;
                }
                // Only dynamic data ports are forwarded; any other fixed data port ends the run
                // without sending.
                if (!(dataPort.PortDescriptor is DynamicPortDescriptor))
                {
                    return true;
                }
                // The receiver finds its port by this identifier, so dynamic ports meant to pair
                // must share identifiers on both blocks. The value is sent as text produced by the
                // port's data type.
                jsonData = new JObject
                {
                    ["id"] = dataPort.Identifier,
                    ["containsData"] = true,
                    ["value"] = dataPort.DataType.GetTextValueFromPort(dataPort),
                };
            }
            else if (eventPort != null)
            {
                // Event messages carry no "value"; the receiver fires the event port that has the
                // same identifier.
                jsonData = new JObject
                {
                    ["id"] = eventPort.Identifier,
                    ["containsData"] = false,
                };
            }
            // An initiator that is neither a data port nor an event port sends nothing, and the
            // run still returns true.
            if (jsonData != null)
            {
                var data = jsonData.ToString(Formatting.None);
                var dataBytes = Encoding.UTF8.GetBytes(data);
                // With a key set, the UTF-8 bytes are encrypted as one CBC message, using the same
                // settings as the receiver. Disposing the CryptoStream flushes the last block
                // before the bytes are read.
                if (_aesKey != null)
                {
                    using (var outStream = new MemoryStream())
                    {
                        using (var transform = _encryptionAlgorithm.CreateEncryptor(_aesKey, _aesIv))
                        {
                            using (var cryptoStream = new CryptoStream(outStream, transform, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(dataBytes, 0, dataBytes.Length);
                            }
                        }
                        dataBytes = outStream.ToArray();
                    }
                }
                // A send that returns zero or less ends the run with false and skips any remaining
                // end points.
                foreach (var endPoint in _endPoints)
                {
                    var result = _udpClient.Send(dataBytes, dataBytes.Length, endPoint);
                    if (result <= 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void UpdateSendTarget()
        {
            // Cleared first so that a rebuild never keeps targets from an earlier address text.
            _endPoints.Clear();

            var ipProp = this.GetProperty<string, string>((StringBlockPropertyDescriptor)NetworkSenderBlock.IpAddressInput.PropertyDescriptor);
            var ipInPort = this.GetPort<string, string>((StringPortDescriptor)NetworkSenderBlock.IpAddressInput.PortDescriptor);
            // The property wins, then the input port's current value, then an empty string, which
            // leads to the broadcast fallback.
            var ipAddressText = (ipProp != null ? ipProp.Value : null) ?? (ipInPort != null ? ipInPort.CurrentValue : null) ?? string.Empty;

            var portProp = this.GetProperty<long, long>((Int64BlockPropertyDescriptor)NetworkSenderBlock.PortInput.PropertyDescriptor);
            var portInPort = this.GetPort<long, long>((Int64PortDescriptor)NetworkSenderBlock.PortInput.PortDescriptor);

            long? value;
            if (portProp != null)
                value = portProp.Value;
            else if (portInPort != null)
                value = portInPort.CurrentValue;
            else
                value = 5984;

            // Clamped to 0 to 65535, so 70000 becomes 65535. 5984 is used when no value is
            // available.
            _port = Math.Max(0, Math.Min(0xFFFF, (int)(value ?? 5984)));

            // Entries may be separated by commas, spaces or both. IPAddress.TryParse does not
            // resolve host names, so text holding two numeric addresses and one host name gives
            // two end points.
            foreach (var textItem in ipAddressText.Split(new[]{',', ' '}, StringSplitOptions.RemoveEmptyEntries))
            {
                IPAddress address;
                if (IPAddress.TryParse(textItem, out address))
                {
                    _endPoints.Add(new IPEndPoint(address, _port));
                }
            }
            // With no parsable address, every message goes to the limited broadcast address on the
            // chosen port.
            if (_endPoints.Count == 0)
            {
                _endPoints.Add(new IPEndPoint(IPAddress.Broadcast, _port));
            }
        }

        private void UpdateAesKey()
        {
            var key = this.GetPropertyValue(NetworkSenderBlock.EncryptionKey);
            if (string.IsNullOrEmpty(key))
            {
                _aesKey = null;
                return;
            }
            // The SHA-256 of the UTF-8 key text gives the 32-byte AES key, derived the same way as
            // in the receiver block.
            _hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(key));
            _aesKey = _hashAlgorithm.Hash;
        }

        /// <summary>
        /// Shared by all sender instances and matched byte for byte by the receiver block.
        /// </summary>
        private static readonly byte[] _aesIv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    }
}
