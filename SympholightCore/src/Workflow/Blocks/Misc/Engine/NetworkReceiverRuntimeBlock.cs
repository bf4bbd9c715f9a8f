/*
 * Receives workflow values and events over UDP and writes them onto this block's own ports. The
 * constructor reads the listening port and an optional encryption key from block properties and
 * registers this block with the shared UdpClientManager. Property changes, and runs started by the
 * port input, register it again. Each datagram arrives through NotifyUdpPacketReceived. It is
 * decrypted when a key is set, then parsed as a JSON object with "id", "containsData" and an
 * optional "value". A data message sets the data port with that identifier, and any other message
 * fires the event port with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class NetworkReceiverRuntimeBlock : RuntimeBlock, IUdpListenerCallback
    {
        private readonly UdpClientManager _udpClientManager;
        /// <summary>
        /// Kept for the block's lifetime and reused on every key change; UpdateAesKey reads its
        /// Hash property after each ComputeHash.
        /// </summary>
        private readonly SHA256Managed _hashAlgorithm;
        /// <summary>
        /// CBC with zero padding, a 256-bit key and a 128-bit block; the sender block uses the same
        /// settings, which packets need in order to decode.
        /// </summary>
        private readonly AesManaged _encryptionAlgorithm;
        private int _port;
        /// <summary>
        /// Makes OnDestroy take effect once: later calls neither unregister nor dispose again.
        /// </summary>
        private bool _isDestroyed;
        /// <summary>
        /// Null means no key is set, and incoming bytes are parsed as plain UTF-8 JSON.
        /// </summary>
        private byte[] _aesKey;

        public NetworkReceiverRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            UdpClientManager udpClientManager,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, notifyInitialized, NetworkReceiverBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            _udpClientManager = udpClientManager;
            _hashAlgorithm = new SHA256Managed();
            _hashAlgorithm.Initialize();
            _encryptionAlgorithm = new AesManaged{Mode = CipherMode.CBC, Padding = PaddingMode.Zeros, KeySize = 256, BlockSize = 128};
            UpdateSourcePort();
            // Runs after _hashAlgorithm is created, because the key derivation hashes with it.
            UpdateAesKey();
        }

        protected override void OnDestroy()
        {
            if (!_isDestroyed)
            {
                base.OnDestroy();
                _udpClientManager.RemoveUdpClient(this);
                _hashAlgorithm.Dispose();
                _encryptionAlgorithm.Dispose();
                _isDestroyed = true;
            }
        }

        void IUdpListenerCallback.NotifyUdpPacketReceived(byte[] data, IPEndPoint srcAddress)
        {
            // Packets that arrive while the block is disabled are dropped, not queued for later.
            if (!Enabled)
            {
                return;
            }
            if (data != null)
            {
                if (_aesKey != null)
                {
                    using (var outStream = new MemoryStream())
                    {
                        // The whole datagram is decrypted as one CBC message. The output stream is
                        // read only after the CryptoStream is disposed, which flushes the final
                        // block.
                        using (var transform = _encryptionAlgorithm.CreateDecryptor(_aesKey, _aesIv))
                        {
                            using (var cryptoStream = new CryptoStream(outStream, transform, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(data, 0, data.Length);
                            }
                        }
                        data = outStream.ToArray();
                    }
                }
                // Any parse, cast or lookup exception is swallowed, so a malformed or wrongly
                // keyed packet is dropped without reaching the workflow.
                try
                {
                    var jsonData = JObject.Parse(Encoding.UTF8.GetString(data));
                    var identifier = (string)jsonData["id"];
                    var containsData = (bool)jsonData["containsData"];
                    if (containsData)
                    {
                        var value = (string)jsonData["value"];
                        // An identifier that matches no port, or matches a port of the other kind,
                        // is ignored.
                        if (GetPortById(identifier) is RuntimeDataPort port)
                        {
                            port.SetValueFromOwner(this, value);
                        }
                    }
                    else
                    {
                        if (GetPortById(identifier) is RuntimeEventOutPort port)
                        {
                            port.FireEvent();
                        }
                    }
                } catch (Exception){}
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // A new port number re-registers the listener at once, while a new key applies from
            // the next packet on.
            if (property.Descriptor == NetworkReceiverBlock.PortInput.PropertyDescriptor)
            {
                UpdateSourcePort();
                return;
            }
            if (property.Descriptor == NetworkReceiverBlock.EncryptionKey)
            {
                UpdateAesKey();
                return;
            }
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // A run started by a value on the port input binds the listener to the new port
            // number.
            if (initiator is RuntimeDataPort dataPort && dataPort.PortDescriptor == NetworkReceiverBlock.PortInput.PortDescriptor)
            {
                UpdateSourcePort();
            }

            return true;
        }

        #region Private Members

        private void UpdateSourcePort()
        {
            var property = this.GetProperty<long, long>((Int64BlockPropertyDescriptor)NetworkReceiverBlock.PortInput.PropertyDescriptor);
            var inPort = this.GetPort<long, long>((Int64PortDescriptor)NetworkReceiverBlock.PortInput.PortDescriptor);

            long? value;
            // The property wins over the connected input port, and 5984 is used when neither
            // exists or the value is null. The result is clamped to 0 to 65535, so 70000 becomes
            // 65535.
            if (property != null)
                value = property.Value;
            else if (inPort != null)
                value = inPort.CurrentValue;
            else
                value = 5984;

            _port = Math.Max(0, Math.Min(0xFFFF, (int)(value ?? 5984)));
            // Removing first leaves a single registration for this callback after a port change.
            _udpClientManager.RemoveUdpClient(this);
            _udpClientManager.CreateUdpClient(this, IPAddress.Any, _port);
        }

        private void UpdateAesKey()
        {
            var key = this.GetPropertyValue(NetworkReceiverBlock.EncryptionKey);
            if (string.IsNullOrEmpty(key))
            {
                _aesKey = null;
                return;
            }
            // SHA-256 of the UTF-8 key text always yields 32 bytes, which matches the 256-bit key
            // size, so a key text of any length works. The sender derives its key the same way.
            _hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(key));
            _aesKey = _hashAlgorithm.Hash;
        }

        #endregion

        /// <summary>
        /// Shared by all receiver instances; the sender uses the same bytes, which CBC decryption
        /// requires.
        /// </summary>
        private static readonly byte[] _aesIv = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
    }
}
