using System;

using A.CAY;
using Autofac;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceState;
using Torverex.Devices.Contracts.Internal.DeviceState.Attributes;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.AssetManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.ENet;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Services.Contracts.Base.Interfaces;

using IAttributeAccessorBase = Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase;

namespace A {
    /// <summary>
    /// The implementation of the IOutputHandler interface for
    /// sending updates to an ENet device on the DMX512 port.
    /// </summary>
    internal sealed class ENetDmxOutputHandler: VAY {
        private readonly ushort[] packetPorts;
        private readonly HPY deviceAccessor;
        private readonly JAY deviceType;
        private readonly byte[][] encryptedDmx;
        private readonly byte[][] portData;
        private readonly byte[] packetStartBytes;
        private readonly ushort[] packetLengths;
        private readonly FKD[] packetFlags;
        private readonly uint[] packetEncryptionIds;
        private readonly ushort[] packetActualPorts;
        private readonly byte[][] defaultDmx;
        private readonly System.Collections.Generic.List<SKD> packets;
        //WTL0038 - Incremented once per finalized update.
        private uint segmentFrameId;
        private readonly byte[] scratchDmx;
        private readonly Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId uniqueId;
        private ushort segmentCount;
        private long lastUpdateTime;
        /// <summary>
        /// Cosntructor for the output handler.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="enetManager">the main communications manager</param>
        /// <param name="rdmManager">the RDM communications manager</param>
        public ENetDmxOutputHandler(ISystemDevice device, MPY enetManager, SympholightRdmManager rdmManager)
            : base(device, enetManager, rdmManager) {
            if (enetManager == null) {
                throw new ArgumentNullException(LFD.K(58040));
            }
            defaultDmx = new byte[NumPorts][];
            for (var i = 0; i < defaultDmx.Length; i++) {
                // 3072 bytes matches the largest epix payload accepted by SegmentEpixData.
                defaultDmx[i] = new byte[3072];
            }
            packets = new System.Collections.Generic.List<SKD>();
            packetPorts = new ushort[2];
            // Rounded up to an even count so pairs always have two slots; for example 5 ports give
            // 6 entries.
            portData = new byte[((NumPorts + 1) / 2) * 2][];
            packetStartBytes = new byte[2];
            packetLengths = new ushort[2];
            packetFlags = new FKD[2];
            packetEncryptionIds = new uint[2];
            packetActualPorts = new ushort[2];
            scratchDmx = new byte[512];
            deviceAccessor = new HPY(enetManager);
            deviceType = RAY.K(device.Type);
            encryptedDmx = new byte[((NumPorts + 1) / 2) * 2][];
            for (var i = 0; i < encryptedDmx.Length; i++) {
                encryptedDmx[i] = new byte[512];
            }

            //WTL0066: Need to keep this id constant.
            uniqueId = new Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId(0x453a);
            // Unsubscribed in M; without that the manager would keep this handler alive.
            enetManager.ENet2MessageReceived += OnENetMessageReceived;
        }

        /// <summary>
        /// Responsible for disposing of any objects created and
        /// used by this lifetime handler.
        /// </summary>
        protected override void M() {
            var manager = LiveInterface as MPY;
            if (manager != null) {
                manager.ENet2MessageReceived -= OnENetMessageReceived;
            }

            ((QPY)deviceAccessor).MY();
        }

        /// <summary>
        /// Gets the rdm unique ID.
        /// </summary>
        /// <value>The rdm unique ID.</value>
        public override Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId UniqueId => uniqueId;

        /// <summary>
        /// The default dmx data.
        /// </summary>
        /// <param name="dmxData"></param>
        public override void SetDefaultDmxData(byte[][] dmxData) {
            if (dmxData == null) {
                return;
            }

            // Only the overlapping ports and bytes are copied; extra input is ignored and the rest
            // of the defaults keeps its previous content.
            for (int i = 0, j = Math.Min(dmxData.Length, defaultDmx.Length); i < j; i++) {
                if (dmxData[i] != null) {
                    Buffer.BlockCopy(
                        dmxData[i], 0,
                        defaultDmx[i], 0,
                        Math.Min(dmxData[i].Length, defaultDmx[i].Length));
                }
            }
        }


        /// <summary>
        /// Schedules the dmx update associated with this output handler.
        /// </summary>
        /// <param name="dmxData">The dmx data.</param>
        /// <param name="startBytes"></param>
        /// <param name="outputTime">output time.</param>
        /// <param name="frameId">frame ID for the update.</param>
        /// <param name="portMapping">Mapping between physical port data and output port data for the update.</param>
        /// <returns>True if update scheduling is successful</returns>
        public override bool ScheduleUpdate(
            byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping) {
            //error condition
            if (portMapping.Length != NumPorts) {
                return false;
            }

            // The rate check compares against the time captured before the loop, so one port
            // passing the check does not block the remaining ports in the same call.
            long currentPoint = lastUpdateTime;

            RemoteENet2DeviceLegacy deviceLegacy;
            // Scheduling is skipped unless device access is granted; the access is released in the
            // finally block.
            if (deviceAccessor.MY(out deviceLegacy, true) != global::A.CAY.IY.J) {
                return false;
            }

            try {
                packets.Clear();
                packetStartBytes[0] = 0;
                packetStartBytes[1] = 0;
                int packet = 0;
                packetFlags[0] = packetFlags[1] = GetUpdateFlags(false);
                for (int i = 0; i < NumPorts; ++i) {
                    byte[] dmx = null;
                    int actualPort = portMapping[i];
                    if (actualPort >= 0 && actualPort < dmxData.Length) {
                        dmx = dmxData[actualPort];
                    }

                    if (dmx == null) {
                        dmx = defaultDmx[i];
                    }

                    if (dmx == null) {
                        continue;
                    }

                    // The cast to ushort wraps arrays of 65536 bytes or more, so lengths are only
                    // meaningful below that.
                    var dmxLen = (ushort)dmx.Length;
                    if (dmxLen <= 0) {
                        continue;
                    }

                    var ap = (ushort)actualPort;
                    //from 2.7b - this is what happens for epix or rtp-e-assisted
                    if (IsEpixPort(i) && deviceType.SupportsEpix) {
                        // Epix data up to 1024 bytes is segmented on every call; larger data only
                        // when at least 1000000 / 35 (28571) time units have passed since the last
                        // update, roughly 35 updates per second if the unit is microseconds.
                        if (dmxLen <= 1024 || outputTime - currentPoint >= 1000000 / 35) {
                            lastUpdateTime = outputTime;
                            SegmentEpixData(packets, i, dmx, ap, frameId);
                        }
                        continue;
                    }

                    //limit to 0x200 of data if it is too big
                    if (dmxLen > 512) {
                        dmxLen = 512;
                    }

                    //if the policy time is not met just continue without update.
                    if (outputTime - currentPoint >= 1000000 / 35) {
                        lastUpdateTime = outputTime;
                        //don't clear entire tmp dmx but only the portion that will be used.
                        Buffer.BlockCopy(dmx, 0, scratchDmx, 0, dmxLen);
                        // scratchDmx is reused across calls, so only the tail beyond dmxLen is
                        // zeroed; every port is sent as a full 512-byte buffer.
                        for (var k = dmxLen; k < 512; k++) {
                            scratchDmx[k] = 0;
                        }

                        if (deviceType.UsesDmxEncryption) {
                            portData[i] = encryptedDmx[i];
                            if (deviceType.IsNewEncryption) {
                                packetEncryptionIds[packet] = deviceLegacy.EncryptFrameDataNew(scratchDmx, encryptedDmx[i]);
                            }
                            else {
                                packetEncryptionIds[packet] = deviceLegacy.EncryptFrameData(scratchDmx, encryptedDmx[i]);
                            }
                        } else {
                            // Without encryption each port keeps its own copy of scratchDmx, since
                            // the next port overwrites scratchDmx before the pair is built.
                            Buffer.BlockCopy(scratchDmx, 0, encryptedDmx[i], 0, 512);
                            portData[i] = encryptedDmx[i];
                        }

                        // A start byte missing for this port defaults to 0.
                        packetStartBytes[packet] = ap < startBytes.Length ? startBytes[ap] : (byte)0;
                        packetLengths[packet] = dmxLen;
                        packetPorts[packet] = (ushort)i;
                        packetActualPorts[packet] = ap;
                        packet++;

                        // Ports are packed two per message; the slots are looked up by the recorded
                        // port indices, so ports skipped between them do not matter.
                        if (packet == 2) {
                            SKD packet1 = ENet2MessageCreator.K(
                                portData[packetPorts[0]], portData[packetPorts[1]], packetEncryptionIds[0], packetEncryptionIds[1],
                                RKD.K, packetFlags[0], packetFlags[1],
                                packetStartBytes[0], packetStartBytes[1], packetActualPorts[0], packetActualPorts[1], packetPorts[0], packetPorts[1],
                                packetLengths[0], packetLengths[1], 0, 1, frameId);
                            packet1.K();
                            packets.Add(packet1);
                            packet = 0;
                        }
                    }
                }

                //pick up the used one
                if (packet == 1) {
                    //pad the unused one
                    packetFlags[1] = FKD.K;
                    var lonePortData = portData[packetPorts[0]];
                    portData[1] = null;
                    packetPorts[1] = 0;
                    packetActualPorts[1] = 0;
                    packetEncryptionIds[1] = 0;
                    packetLengths[1] = 0;
                    SKD packet2 = ENet2MessageCreator.K(lonePortData, null,
                        packetEncryptionIds[0], packetEncryptionIds[1],
                        RKD.K, packetFlags[0], packetFlags[1],
                        packetStartBytes[0], packetStartBytes[1], packetActualPorts[0], packetActualPorts[1], packetPorts[0], packetPorts[1],
                        packetLengths[0], packetLengths[1], 0, 1, frameId);
                    packet2.K();
                    packets.Add(packet2);
                }

                //the port-data
                int syncedPackets = packets.Count;

                //schedule the update in terms of time - 3ms in the past (the end)
                var sendTime = outputTime - 3000 //nickle and dime
                               - 500  //for the sync
                               - 750 * (syncedPackets - 1);  //for the port-data

                //for the epix or rtp-e-assisted schedule the sync message in the past
                if (deviceType.RequiresSyncFrame) {
                    sendTime -= 2250;
                }

                if (syncedPackets == 1 && !deviceType.RequiresSyncFrame) {
                    // Without a sync frame, a single message is scheduled plainly with no segment
                    // numbering; the earliest allowed time is 4000 before the send time.
                    deviceLegacy.ScheduleMessage(packets[0].ENet2Message,
                        sendTime, sendTime - 4000, null);
                } else {
                    segmentCount = (ushort)syncedPackets;
                    if (deviceType.RequiresSyncFrame) {
                        segmentCount++;
                    }

                    for (var j = 0; j < syncedPackets; j++) {
                        deviceLegacy.ScheduleSegmentedMessage(packets[j].ENet2Message,
                            sendTime, sendTime - 4000, (uint)segmentFrameId,
                            (ushort)(j), segmentCount, null);
                        sendTime += 750;
                    }
                }

                // Messages are released only after scheduling; the finally block releases the
                // device access taken above even if scheduling throws.
                for (var j = 0; j < packets.Count; j++) {
                    packets[j].D();
                }
            } finally {
                deviceAccessor.MY();
            }

            return true;
        }

        /// <summary>
        /// Handles refresh of the output agent from general bus message.
        /// </summary>
        /// <param name="attribute">attribute containing the refresh message.</param>
        public override void UpdateFromBusInterface(IAttributeAccessorBase attribute) {
        }

        /// <summary>
        /// Perform any operations required after a call to ScheduleUpdate, such as assigning
        /// synchronization frame ID values to ports that require it.
        /// </summary>
        /// <param name="outputTime">output time</param>
        /// <param name="frameId">frame id</param>
        public override void FinalizeUpdates(long outputTime, uint frameId) {
            //below here - do sync stuff
            // for the rtp-e-assisted and epix.
            //modified so that now we can schedule the update in the 
            //past and just send it once.
            if (!deviceType.RequiresSyncFrame) {
                return;
            }

            //Should not synch if nothing sent above.
            if (lastUpdateTime != outputTime) {
                return;
            }

            RemoteENet2DeviceLegacy deviceLegacy;

            if (deviceAccessor.MY(out deviceLegacy, true) != global::A.CAY.IY.J) {
                return;
            }

            // The sync is sent once per frame id per device, and it is recorded only if scheduling
            // succeeded while connected.
            if (deviceLegacy.DiscoveryDevice.LastSyncedDmxFrameLegacy != frameId) {
                IENet2Message message = ENet2MessageCreator.K(frameId);
                if (deviceLegacy.ScheduleSegmentedMessageIfConnected(message,
                    outputTime - 500, outputTime - 500 - 4000,
                    segmentFrameId, (ushort)(segmentCount - 1), segmentCount, ENetPort.GlobalBroadcast)) {
                    deviceLegacy.DiscoveryDevice.LastSyncedDmxFrameLegacy = frameId;
                }
            }

            //WTL0038
            segmentFrameId++;
            // Access is released only on this path; the early return after a failed acquire does
            // not release.
            deviceAccessor.MY();
        }

        private void OnENetMessageReceived(object sender, ENet2MessageReceivedEventArgs eventArgs) {
            OnENetMessageReceived(eventArgs.Message);
        }

        private void OnENetMessageReceived(IENet2Message message) {
            var syncMessage = message as BKD;

            if (syncMessage != null) {
                J(new YEY(
                    syncMessage.avj, syncMessage.avk, syncMessage.avi,
                    syncMessage.M));
            }
        }

        //2.7 and 2.7.b - Slightly different because of the introdction of
        //epix support, but logic sent packets in time is the same.
        //does the segmenting of the epix data.
        private void SegmentEpixData(System.Collections.Generic.List<SKD> packetList,
                        int port, byte[] dmx, ushort actualPort, uint frameId) {
            ushort lene = (ushort)dmx.Length;
            // Data over 0xC00 (3072) bytes, the size of the default buffers, is dropped entirely
            // instead of truncated.
            if (lene > 0xC00) {
                return;
            }

            ushort offset = 0;
            while (offset < lene) {
                //can't send any more than this
                var left = (ushort)(lene - offset);
                // Each segment carries at most 0x539 (1337) bytes; for example 3072 bytes become
                // segments of 1337, 1337 and 398 at offsets 0, 1337 and 2674.
                ushort subpacket = Math.Min((ushort)0x539, left);
                SKD packet = ENet2MessageCreator.K(dmx, subpacket, lene, offset,
                    0, RKD.K, actualPort, (byte)port, 0,
                    GetUpdateFlags(true), frameId);
                packet.K();
                packetList.Add(packet);
                offset += subpacket;
            }
        }

        /// <summary>
        /// Translates the dbn update flags from the device core into a set of flags that can be used
        /// to update the ports on an INC device.
        /// </summary>
        /// <param name="epix"></param>
        /// <returns></returns>
        private FKD GetUpdateFlags(bool epix = false) {
            if (epix) {
                //assume its RTP or EPIX
                return FKD.J;
            }
            if (!deviceType.UsesDmxEncryption) {
                //not same as for DMX.
                return FKD.O;
            }
            return FKD.D;
        }


        //WTL0060 - New as of V2.7.b - Blackout the epix or
        //rtp-e-assisted port without out causing any data
        //race with the updates.
        private static void SendBlackOut(RemoteENet2DeviceLegacy deviceLegacy, XEY blackOutMessageData) {
            SKD port = ENet2MessageCreator.K(
                blackOutMessageData.Data,
                null,
                blackOutMessageData.PacketId,
                0,
                RKD.K,
                (FKD)2,
                0,
                0xcc,
                0,
                0,
                1,
                (ushort)blackOutMessageData.DestinationPort,
                0,
                blackOutMessageData.DataLength,
                0,
                0,
                1,
                0);
            port.K();
            deviceLegacy.SendMessage(port.ENet2Message, null);
            port.D();
        }
    }
}
