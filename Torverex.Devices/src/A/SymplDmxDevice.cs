/*
 * Drives a networked DMX node by turning each frame's per-port DMX buffers into timed network
 * messages. It also sets each port to input or output from bus-interface attributes, forwards
 * received DMX input, and keeps two stored offline images in step with the node. Per frame,
 * ScheduleUpdate sends the data, then FinalizeUpdates broadcasts a sync only if ScheduleUpdate
 * emitted for the same output time. Port setting changes set portConfigPending, which stays set
 * until a configuration send goes through; reconnecting or reaching the Application runlevel
 * re-applies every port and reloads offline images. Connection work runs only when MY(out remote,
 * ...) returns LPY.K and is followed by the parameterless MY().
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
namespace A {
 internal sealed class SymplDmxDevice : VAY {
  private readonly EY licenseService = IoC.Get<EY>();
  private readonly XPY connection;
  private readonly ZPY device;
  /// <summary>
  /// True when the hardware type is one of the listed codes. Combined with IsEpixPort per port, it
  /// selects the two-byte start code, the FWY.M format and the larger unfragmented payload.
  /// </summary>
  private readonly bool hasEpixPorts;
  private readonly ReadOnlyCollection<IBusInterface> busInterfaces;
  private readonly DmxDirection[] portDirections;
  private readonly int[] receiveLengths;
  /// <summary>
  /// One 2048-byte buffer per port, zero until SetDefaultDmxData fills it. It is sent for any
  /// output port whose mapping yields no data.
  /// </summary>
  private readonly byte[][] defaultDmxData;
  /// <summary>
  /// Set whenever a direction or receive length is stored and cleared only after a configuration
  /// send, so an update made while disconnected is kept for later.
  /// </summary>
  private bool portConfigPending;
  /// <summary>
  /// Set by TakeScreenshot and consumed by the next ScheduleUpdate that gets past the mapping
  /// length check.
  /// </summary>
  private bool offlineImage1Requested;
  private bool offlineImage2Requested;
  /// <summary>
  /// These arrays are indexed by bus interface and rebuilt by LoadOfflineImages; they stay null
  /// until the first load, which both upload methods check for.
  /// </summary>
  private bool[] hasOfflineImage1;
  private bool[] hasOfflineImage2;
  private uint[] offlineImageHash1;
  private uint[] offlineImageHash2;
  private byte[][] offlineImageData1;
  private byte[][] offlineImageData2;
  /// <summary>
  /// Output time of the last frame in which some port passed the send gate; FinalizeUpdates sends
  /// its sync only when called with this same time.
  /// </summary>
  private long lastOutputTime;
  private LicenseLevel licenseLevel;
  private readonly RdmUniqueId uniqueId;
  public SymplDmxDevice(ISystemDevice systemDevice, ZPY remoteDevice, Torverex.Devices.Interfaces.Rdm.SympholightRdmManager rdmManager)
   : base(systemDevice, remoteDevice, rdmManager) {
   if (remoteDevice == null)
    throw new ArgumentNullException(LFD.K(58040));
   defaultDmxData = new byte[NumPorts][];
   for (int x = 0; x < defaultDmxData.Length; x++)
    defaultDmxData[x] = new byte[2048];
   connection = new XPY(remoteDevice);
   device = remoteDevice;
   uniqueId = new RdmUniqueId((ushort)17722);
   hasEpixPorts = (int)remoteDevice.HardwareType == 257 || (int)remoteDevice.HardwareType == 17 || (int)remoteDevice.HardwareType == 275 || (int)remoteDevice.HardwareType == 1299 || (int)remoteDevice.HardwareType == 2067 || (int)remoteDevice.HardwareType == 283 ||
          (int)remoteDevice.HardwareType == 25 || (int)remoteDevice.HardwareType == 20 || (int)remoteDevice.HardwareType == 22 || (int)remoteDevice.HardwareType == 21 ||
          (int)remoteDevice.HardwareType == 23;
   ((IAttributedElement)systemDevice).Model.AttributeChanged += new EventHandler<AttributeEventArgs>(this.OnAttributeChanged);
   remoteDevice.add_MessageReceived(new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived));
   remoteDevice.add_IsConnectedChanged(new EventHandler<ValueChangedEventArgs<bool>>(this.OnIsConnectedChanged));
   connection.add_MY(new EventHandler<ValueChangedEventArgs<ECubeRunlevel>>(this.OnRunlevelChanged));
   // Direction and receive-length arrays are sized by the bus interface count rather than
   // NumPorts; ScheduleUpdate treats any port past this count as output.
   busInterfaces = systemDevice.GetInterfaces(DmxMasterBusInterface.Type);
   portDirections = new DmxDirection[busInterfaces.Count];
   receiveLengths = new int[busInterfaces.Count];
   for (int y = 0; y < busInterfaces.Count; y++)
    ApplyPortConfiguration(busInterfaces[y]);
   licenseLevel = licenseService.LicenseLevel;
   licenseService.M += new EventHandler<ValueChangedEventArgs<LicenseLevel>>(this.OnLicenseLevelChanged);
  }
  /// <summary>
  /// Detaches the handlers attached in the constructor. Removing with a new delegate works because
  /// C# delegates compare equal by target and method. The node handlers are removed only if
  /// LiveInterface is still a ZPY.
  /// </summary>
  protected override void M() {
   connection.remove_MY(new EventHandler<ValueChangedEventArgs<ECubeRunlevel>>(this.OnRunlevelChanged));
   licenseService.M -= new EventHandler<ValueChangedEventArgs<LicenseLevel>>(this.OnLicenseLevelChanged);
   ZPY remoteDevice = LiveInterface as ZPY;
   if (remoteDevice != null) {
    remoteDevice.remove_MessageReceived(new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived));
    remoteDevice.remove_IsConnectedChanged(new EventHandler<ValueChangedEventArgs<bool>>(this.OnIsConnectedChanged));
   }
   ((IAttributedElement)Device).Model.AttributeChanged -= new EventHandler<AttributeEventArgs>(this.OnAttributeChanged);
   ((QPY)connection).MY();
  }
  public override RdmUniqueId UniqueId { get { return uniqueId; } }
  /// <summary>
  /// Copies into the existing buffers without replacing them. For example, a 512-byte entry
  /// overwrites bytes 0 to 511 and leaves bytes 512 to 2047 as they were; null entries and ports
  /// beyond either array are skipped.
  /// </summary>
  public override void SetDefaultDmxData(byte[][] dmxData) {
   if (dmxData == null)
    return;
   for (int i = 0, count = Math.Min(dmxData.Length, defaultDmxData.Length); i < count; i++)
    if (dmxData[i] != null)
     Buffer.BlockCopy(dmxData[i], 0, defaultDmxData[i], 0, Math.Min(dmxData[i].Length, defaultDmxData[i].Length));
  }
  /// <summary>
  /// Returns false when the mapping length differs from NumPorts or the connection check fails;
  /// otherwise it builds messages for the output ports that pass the timing gate and queues them at
  /// 1500-unit spacing before outputTime.
  /// </summary>
  public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping) {
   int portCount = NumPorts;
   // This check runs before the screenshot flags are read, so a pending screenshot request
   // survives a rejected call.
   if (portMapping.Length != portCount)
    return false;
   // Captures the mapped data for slot 0 as base64 plus CRC. A port whose mapping is negative or
   // out of range keeps a null image and a zero CRC.
   if (offlineImage1Requested) {
    offlineImage1Requested = false;
    var images = new string[portCount];
    var crcs = new int[portCount];
    for (int port = 0; port < portCount; port++) {
     byte[] portData = null;
     int source = portMapping[port];
     if (source >= 0 && source < dmxData.Length)
      portData = dmxData[source];
     if (portData != null) {
      images[port] = Convert.ToBase64String(portData);
      crcs[port] = Crc32.Compute(portData);
     }
    }
    F(this, new DmxOfflineDataPreparedEventArgs(0, images, crcs));
   }
   if (offlineImage2Requested) {
    offlineImage2Requested = false;
    var images = new string[portCount];
    var crcs = new int[portCount];
    for (int port = 0; port < portCount; port++) {
     byte[] portData = null;
     int source = portMapping[port];
     if (source >= 0 && source < dmxData.Length)
      portData = dmxData[source];
     if (portData != null) {
      images[port] = Convert.ToBase64String(portData);
      crcs[port] = Crc32.Compute(portData);
     }
    }
    F(this, new DmxOfflineDataPreparedEventArgs(1, images, crcs));
   }
   RemoteENet2DeviceSympl remote;
   LPY state = connection.MY(out remote, true);
   if (state != LPY.K)
    return false;
   var messages = new List<MDD>();
   try {
    // Read once, so every port in this call is judged against the previous frame's time even after
    // lastOutputTime is overwritten below.
    long lastTime = lastOutputTime;
    MDD pending = null;
    for (int port = 0; port < portCount; port++)
     if (portDirections.Length <= port || portDirections[port] == DmxDirection.Output) {
      byte[] data = null;
      int source = portMapping[port];
      if (source >= 0 && source < dmxData.Length)
       data = dmxData[source];
      if (data == null)
       data = defaultDmxData[port];
      var universe = (ushort)source;
      bool isEpix = hasEpixPorts && IsEpixPort(port);
      int length = data.Length;
      // Epix ports of up to 1024 bytes are sent every call; other ports only when at least 28571
      // units passed since the last send. For example, with lastTime 0 and outputTime 20000, only
      // such Epix ports are sent.
      if (isEpix && length <= 1024 || outputTime - lastTime >= 28571L) {
       lastOutputTime = outputTime;
       // Non-Epix output is cut to 512 bytes, so with its 1-byte start code it never reaches the
       // fragmenting branch.
       if (!isEpix && data.Length > 512)
        length = 512;
       int startCodeSize = isEpix ? 2 : 1;
       var header = new WYD { D = 0x78645145u, awi = isEpix ? FWY.M : FWY.D, M = frameId, awm = universe, awn = (ushort)port, S = 0, J = 0 };
       // Small payloads are packed two per message. For example, 512 bytes plus a 2-byte start
       // code gives 514 and is paired, while an Epix 513 bytes gives 515 and is fragmented.
       if (length + startCodeSize < 515) {
        // The first small port fills slot one; the next fills slot two and completes the message.
        if (pending == null) {
         pending = ENet2MessageCreator.K();
         pending.awt = 1;
         pending.awu = header;
         pending.awu.awj = (ushort)(length + startCodeSize);
         pending.awu.awk = 0;
         pending.awu.awl = 1;
         pending.awu.O = 0;
         pending.aww = data;
         // A start byte is used only when the mapping indexes into startBytes; otherwise it is 0.
         pending.awy = source >= 0 && source < startBytes.Length ? startBytes[source] : (byte)0;
         pending.awz = startCodeSize;
        } else {
         pending.awt = 2;
         pending.awv = header;
         pending.awv.awj = (ushort)(length + startCodeSize);
         pending.awv.awk = 0;
         pending.awv.awl = 1;
         pending.awv.O = 0;
         pending.awx = data;
         pending.M = source >= 0 && source < startBytes.Length ? startBytes[source] : (byte)0;
         pending.S = startCodeSize;
         messages.Add(pending);
         pending = null;
        }
       } else {
        // The count includes the start code. For example, Epix 2048 bytes gives 2050, split into
        // chunks of 1337 and 713 at offsets 0 and 1337.
        int remaining = length + startCodeSize;
        byte packetIndex = 0;
        // packetCount is the number of chunks sent, e.g. 2674 bytes gives 2.
        var packetCount = (byte)((remaining + 1337 - 1) / 1337);
        uint offset = 0;
        while (remaining > 0) {
         int chunk = Math.Min(remaining, 1337);
         MDD message = ENet2MessageCreator.K();
         message.awt = 1;
         message.awu = header;
         message.awu.awj = (ushort)chunk;
         message.awu.awk = packetIndex++;
         message.awu.awl = packetCount;
         message.awu.O = offset;
         message.aww = data;
         message.awy = source >= 0 && source < startBytes.Length ? startBytes[source] : (byte)0;
         message.awz = startCodeSize;
         // Converts the byte offset, which counts the start code, back into a data index. With
         // Epix, chunk one gives 0 + 2 - 2 = 0, and chunk two gives 1337 + 0 - 2 = 1335.
         message.O = (int)offset + startCodeSize - (isEpix ? 2 : 1);
         offset += (uint)chunk;
         remaining -= chunk;
         // Only the first chunk carries the start code.
         startCodeSize = 0;
         messages.Add(message);
        }
       }
      }
     }
    // An odd number of small ports leaves one half-filled message, which is sent with only slot
    // one.
    if (pending != null)
     messages.Add(pending);
    int count = messages.Count;
    // Messages are spaced 1500 units apart so the last starts 2000 before outputTime. For example,
    // with outputTime 100000 and 3 messages, sends are at 95000, 96500 and 98000.
    long sendTime = outputTime - 500L - 1500L*count;
    long deadline = outputTime - 16666L + 500L + 1500L;
    for (int i = 0; i < count; i++) {
     remote.D(messages[i], sendTime, deadline, (IPEndPoint)null);
     sendTime += 1500L;
     deadline += 1500L;
    }
   } finally {
    // Placed in finally so the closing MY() runs even if building or sending throws.
    connection.MY();
   }
   return true;
  }
  /// <summary>
  /// Stores a changed direction or receive length for the owning port. It then sends only that
  /// port's configuration when connected; attributes of unknown owners are ignored.
  /// </summary>
  public override void UpdateFromBusInterface(IAttributeAccessorBase attribute) {
   int port = busInterfaces.IndexOf(attribute.Owner as IBusInterface);
   if (port == -1)
    return;
   if (attribute.Descriptor == DmxMasterBusInterface.AttributeDirection) {
    portDirections[port] = ((IAttributeAccessor<DmxDirection>)attribute).Value;
    portConfigPending = true;
   } else if (attribute.Descriptor == DmxMasterBusInterface.AttributeReceiveLength) {
    receiveLengths[port] = ((IAttributeAccessor<int>)attribute).Value;
    portConfigPending = true;
   }
   RemoteENet2DeviceSympl remote;
   if (portConfigPending && connection.MY(out remote, false) == LPY.K) {
    // An input port gets the receive length plus one and is switched to input; any other direction
    // switches it to output.
    if (portDirections[port] == DmxDirection.Input) {
     remote.K(ENet2MessageCreator.K((ushort)port, (uint)(receiveLengths[port] + 1), 5u), (IPEndPoint)null);
     remote.K(ENet2MessageCreator.K((ushort)port, true), (IPEndPoint)null);
    } else
     remote.K(ENet2MessageCreator.K((ushort)port, false), (IPEndPoint)null);
    portConfigPending = false;
    connection.MY();
   }
  }
  /// <summary>
  /// Sends a sync for frameId at most once per frame, and only if ScheduleUpdate emitted data for
  /// this outputTime.
  /// </summary>
  public override void FinalizeUpdates(long outputTime, uint frameId) {
   if (lastOutputTime != outputTime)
    return;
   RemoteENet2DeviceSympl remote;
   if (connection.MY(out remote, true) == LPY.K) {
    if (remote.DiscoveryDevice.LastSyncedDmxFrameSympl != frameId) {
     ODD syncMessage = ENet2MessageCreator.K(frameId, frameId + 1);
     // The frame is recorded as synced only when D reports success, so a failed send is retried on
     // the next call for that frame.
     if (remote.D(syncMessage, outputTime - 500L, outputTime - 500L - 1000L, ENetPort.GlobalBroadcast))
      remote.DiscoveryDevice.LastSyncedDmxFrameSympl = frameId;
    }
    connection.MY();
   }
  }
  /// <summary>
  /// Only indices 0 and 1 are recognised; any other index is ignored.
  /// </summary>
  public override void TakeScreenshot(int index) {
   switch (index) {
    case 0:
     offlineImage1Requested = true;
     break;
    case 1:
     offlineImage2Requested = true;
     break;
   }
  }
  /// <summary>
  /// Refreshes the cached level used to filter DMX input. If a configuration update is still
  /// pending, it resends the direction of every port, not just one.
  /// </summary>
  private void OnLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e) {
   licenseLevel = licenseService.LicenseLevel;
   RemoteENet2DeviceSympl remote;
   if (portConfigPending && connection.MY(out remote, false) == LPY.K) {
    for (int x = 0; x < portDirections.Length; x++)
     if (portDirections[x] == DmxDirection.Input) {
      remote.K(ENet2MessageCreator.K((ushort)x, (uint)(receiveLengths[x] + 1), 5u), (IPEndPoint)null);
      remote.K(ENet2MessageCreator.K((ushort)x, true), (IPEndPoint)null);
     } else
      remote.K(ENet2MessageCreator.K((ushort)x, false), (IPEndPoint)null);
    connection.MY();
    portConfigPending = false;
   }
  }
  /// <summary>
  /// Reloads offline images when a hash attribute changes. For supported node types it must be on
  /// the device itself; otherwise it may be on any DMX master bus interface.
  /// </summary>
  private void OnAttributeChanged(object sender, AttributeEventArgs e) {
   bool isOfflineImageHash;
   if (SymplProNodeTypes.IsSupportedType(Device.Type))
    isOfflineImageHash = e.Attribute.Owner == Device && (e.Attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash1 || e.Attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash2);
   else
    isOfflineImageHash = e.Attribute.Owner.Type == DmxMasterBusInterface.Type && (e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash1 || e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash2);
   if (isOfflineImageHash)
    LoadOfflineImages();
  }
  /// <summary>
  /// Only a transition to connected acts: images are reloaded and every port's configuration is
  /// re-applied.
  /// </summary>
  private void OnIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e) {
   if (e.NewValue) {
    LoadOfflineImages();
    for (int i = 0; i < busInterfaces.Count; i++)
     ApplyPortConfiguration(busInterfaces[i]);
   }
  }
  private void OnRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> e) {
   // Maps the runlevel to a connected flag, so entering Application behaves like a reconnect and
   // leaving it does nothing.
   OnIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue == ECubeRunlevel.Application, e.NewValue == ECubeRunlevel.Application));
  }
  /// <summary>
  /// The message is tested against each type independently rather than stopping at the first match.
  /// </summary>
  private void OnMessageReceived(object sender, ENet2MessageReceivedEventArgs e) {
   IENet2Message message = e.Message;
   ZMD response = message as ZMD;
   if (response != null)
    OnDeviceResponse(response);
   SMD status = message as SMD;
   if (status != null)
    OnOfflineImageStatus(status);
   YDD dmxInput = message as YDD;
   // DMX input is forwarded only at licence level 17 or above, with more than one byte, and for a
   // port index within the receive-length array.
   if (licenseLevel >= (LicenseLevel)17 && dmxInput?.awr != null && dmxInput.awr.Length > 1 && dmxInput.awq < receiveLengths.Length)
    V(new DmxDataReceivedEventArgs(dmxInput.awq, dmxInput.awr, Math.Min(receiveLengths[dmxInput.awq] + 1, dmxInput.awr.Length)));
  }
  private void OnDeviceResponse(ZMD response) {
   J(new YEY(response.D, response.ayd, response.K, response.ayb));
  }
  /// <summary>
  /// Supported node types keep one combined image per slot; other devices keep one image per port.
  /// </summary>
  private void OnOfflineImageStatus(SMD status) {
   if (SymplProNodeTypes.IsSupportedType(Device.Type))
    UploadNodeOfflineImage(status);
   else
    UploadPortOfflineImage(status);
  }
  /// <summary>
  /// Uploads the whole slot as one file when the node reports a different presence or combined hash
  /// than the local attributes hold.
  /// </summary>
  private void UploadNodeOfflineImage(SMD status) {
   bool hasImage = false;
   byte[][] images = null;
   uint hash = 0;
   switch (status.D) {
    case 0:
     // The guard needs status.K to fall within the arrays, but every port is then folded into the
     // hash.
     if (hasOfflineImage1 != null && offlineImageHash1 != null && offlineImageData1 != null && hasOfflineImage1.Length > status.K) {
      images = offlineImageData1;
      for (int i = 0; i < hasOfflineImage1.Length; i++) {
       hasImage |= hasOfflineImage1[i];
       // The fold wraps on overflow in the default unchecked context. For example, port hashes 1
       // and 2 give 0*397^1 = 1, then 1*397^2 = 399.
       hash = hash*397 ^ offlineImageHash1[i];
      }
     }
     break;
    case 1:
     if (hasOfflineImage2 != null && offlineImageHash2 != null && offlineImageData2 != null && hasOfflineImage2.Length > status.K) {
      images = offlineImageData2;
      for (int i = 0; i < hasOfflineImage2.Length; i++) {
       hasImage |= hasOfflineImage2[i];
       hash = hash*397 ^ offlineImageHash2[i];
      }
     }
     break;
    default:
     return;
   }
   // An upload happens when either the presence flag or the hash differs from the node's report;
   // equal values send nothing.
   if (hasImage != (status.axs == OMD.D) || hash != status.axt) {
    if (images != null)
     using (var stream = new MemoryStream(images.Length*4096)) {
      // Convert.ToByte throws if there are more than 255 ports.
      JWY header = new JWY {D = 0x46504648u, aqt = Convert.ToByte(images.Length), M = hash, aqs = 1};
      byte[] buffer = new byte[Marshal.SizeOf(typeof(JWY))];
      // The header struct is marshalled into a pinned byte array to get its raw bytes; the handle
      // is freed at once after the copy.
      GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
      Marshal.StructureToPtr(header, handle.AddrOfPinnedObject(), false);
      handle.Free();
      stream.Write(buffer, 0, buffer.Length);
      for (byte port = 0; port < header.aqt; port++) {
       // A port without data gets a header with length 0 and no payload.
       byte[] data = images[port] ?? new byte[0];
       var isEpix = hasEpixPorts && IsEpixPort(port);
       // Convert.ToUInt16 throws for port data over 65535 bytes.
       var portHeader = new ZWY {D = 0x46504645u, aqr = Convert.ToUInt16(data.Length), aqp = port, aqq = isEpix ? FWY.M : FWY.D};
       buffer = new byte[Marshal.SizeOf(typeof(ZWY))];
       handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
       Marshal.StructureToPtr(portHeader, handle.AddrOfPinnedObject(), false);
       handle.Free();
       stream.Write(buffer, 0, buffer.Length);
       stream.Write(data, 0, data.Length);
      }
      // The file name arguments use the slot as 1-based, so slot 0 is formatted as 1.
      device.EnqueueFileUpload(null, string.Format(LFD.K(58053), (object)(status.D + 1)), string.Format(LFD.K(58096), (object)(status.D + 1)), (ENetRunlevel)1, false, stream.ToArray(), true);
     }
   }
  }
  /// <summary>
  /// Uploads one port's image for the reported slot when its presence or hash differs. A missing
  /// slot or port gives an empty image with hash 0 and a no-image format.
  /// </summary>
  private void UploadPortOfflineImage(SMD status) {
   bool hasImage = false;
   byte[] image;
   uint hash = 0;
   switch (status.D) {
    case 0:
     if (hasOfflineImage1 != null && offlineImageHash1 != null && offlineImageData1 != null && hasOfflineImage1.Length > status.K) {
      hasImage = hasOfflineImage1[status.K];
      image = offlineImageData1[status.K];
      hash = offlineImageHash1[status.K];
     } else
      image = new byte[0];
     break;
    case 1:
     if (hasOfflineImage2 != null && offlineImageHash2 != null && offlineImageData2 != null && hasOfflineImage2.Length > status.K) {
      hasImage = hasOfflineImage2[status.K];
      image = offlineImageData2[status.K];
      hash = offlineImageHash2[status.K];
     } else
      image = new byte[0];
     break;
    default:
     return;
   }
   if (hasImage != (status.axs == OMD.D) || hash != status.axt) {
    if (image != null) {
     bool isEpix = hasEpixPorts && IsEpixPort(status.K);
     int startCodeSize = isEpix ? 2 : 1;
     var header = new OWY {
      D = 0x46504648u,
      M = hash,
      aqg = 0,
      aql = 20,
      aqm = hasImage ? isEpix ? FWY.M : FWY.D : FWY.K,
      aqn = 0,
      aqo = (uint)(image.Length + startCodeSize),
     };
     // Layout is the header, then start-code bytes left at zero by the new array, then the image
     // at the end.
     byte[] buffer = new byte[Marshal.SizeOf(typeof(OWY)) + startCodeSize + image.Length];
     GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
     Marshal.StructureToPtr(header, handle.AddrOfPinnedObject(), false);
     handle.Free();
     Buffer.BlockCopy(image, 0, buffer, buffer.Length - image.Length, image.Length);
     // The port and slot are both formatted 1-based into the file names.
     device.EnqueueFileUpload(null, string.Format(LFD.K(58129), (object)(status.K + 1), (object)(status.D + 1)), string.Format(LFD.K(58202), (object)(status.K + 1), (object)(status.D + 1)), (ENetRunlevel)1, false, buffer, true);
    }
   }
  }
  /// <summary>
  /// Stores any direction and receive length the interface exposes, then sends that port's
  /// configuration if connected. An interface not in busInterfaces is ignored.
  /// </summary>
  private void ApplyPortConfiguration(IBusInterface busInterface) {
   int port = busInterfaces.IndexOf(busInterface);
   if (port == -1)
    return;
   IAttributeAccessor<DmxDirection> direction = ((IAttributedElement)busInterface).GetAttribute(DmxMasterBusInterface.AttributeDirection);
   if (direction != null) {
    portDirections[port] = direction.Value;
    portConfigPending = true;
   }
   IAttributeAccessor<int> receiveLength = ((IAttributedElement)busInterface).GetAttribute(DmxMasterBusInterface.AttributeReceiveLength);
   if (receiveLength != null) {
    receiveLengths[port] = receiveLength.Value;
    portConfigPending = true;
   }
   RemoteENet2DeviceSympl remote;
   if (portConfigPending && connection.MY(out remote, false) == LPY.K) {
    if (portDirections[port] == DmxDirection.Input) {
     remote.K(ENet2MessageCreator.K((ushort)port, (uint)(receiveLengths[port] + 1), 5u), (IPEndPoint)null);
     remote.K(ENet2MessageCreator.K((ushort)port, true), (IPEndPoint)null);
    } else
     remote.K(ENet2MessageCreator.K((ushort)port, false), (IPEndPoint)null);
    portConfigPending = false;
    connection.MY();
   }
  }
  /// <summary>
  /// Rebuilds all local image arrays from bus-interface attributes, then asks the node about each
  /// slot that has an image; its status replies drive the uploads.
  /// </summary>
  private void LoadOfflineImages() {
   ReadOnlyCollection<IBusInterface> interfaces = Device.GetInterfaces(DmxMasterBusInterface.Type);
   hasOfflineImage1 = new bool[interfaces.Count];
   hasOfflineImage2 = new bool[interfaces.Count];
   offlineImageHash1 = new uint[interfaces.Count];
   offlineImageHash2 = new uint[interfaces.Count];
   offlineImageData1 = new byte[interfaces.Count][];
   offlineImageData2 = new byte[interfaces.Count][];
   for (int i = 0; i < interfaces.Count; i++) {
    IBusInterface busInterface = interfaces[i];
    string data1 = null, data2 = null;
    // Only interfaces with the HasOfflineImage1 attribute are read; the others keep false, 0 and
    // null.
    if (((IAttributedElement)busInterface).GetAttribute(DmxMasterBusInterface.AttributeHasOfflineImage1) != null) {
     hasOfflineImage1[i] = ((IAttributedElement)busInterface).GetAttributeValue(DmxMasterBusInterface.AttributeHasOfflineImage1);
     hasOfflineImage2[i] = ((IAttributedElement)busInterface).GetAttributeValue(DmxMasterBusInterface.AttributeHasOfflineImage2);
     offlineImageHash1[i] = (uint)((IAttributedElement)busInterface).GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageHash1);
     offlineImageHash2[i] = (uint)((IAttributedElement)busInterface).GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageHash2);
     data1 = ((IAttributedElement)busInterface).GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageData1);
     data2 = ((IAttributedElement)busInterface).GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageData2);
    }
    // A null or empty string leaves the image data null; other text must be valid base64 or
    // Convert throws.
    if (!string.IsNullOrEmpty(data1))
     offlineImageData1[i] = Convert.FromBase64String(data1);
    if (!string.IsNullOrEmpty(data2))
     offlineImageData2[i] = Convert.FromBase64String(data2);
   }
   RemoteENet2DeviceSympl remote;
   if (connection.MY(out remote, false) == LPY.K) {
    // Node types are queried once per slot at port 0 if any port has that image; other devices are
    // queried per port and slot.
    if (SymplProNodeTypes.IsSupportedType(Device.Type)) {
     if (hasOfflineImage1.Any(t => t))
      remote.K(ENet2MessageCreator.K((ushort)0, (ushort)0), (IPEndPoint)null);
     if (hasOfflineImage2.Any(t => t))
      remote.K(ENet2MessageCreator.K((ushort)0, (ushort)1), (IPEndPoint)null);
    } else
     for (int port = 0; port < interfaces.Count; port++)
      if (((IAttributedElement)interfaces[port]).GetAttribute(DmxMasterBusInterface.AttributeHasOfflineImage1) != null) {
       if (hasOfflineImage1[port])
        remote.K(ENet2MessageCreator.K((ushort)port, (ushort)0), (IPEndPoint)null);
       if (hasOfflineImage2[port])
        remote.K(ENet2MessageCreator.K((ushort)port, (ushort)1), (IPEndPoint)null);
      }
    connection.MY();
   }
  }
 }
}
