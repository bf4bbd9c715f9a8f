namespace A {
    using Torverex.Contracts.Internal.Rdm;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Logic;
    using Torverex.Devices.Rdm.Model;

    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

    /// <summary>
    /// RDM request helper
    /// </summary>
    internal sealed class NFM {
        /// <summary>
        /// Sends the get device information.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        public static void E(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker) {
            // Reading device information allows 3 attempts of 150 ms each. The other targeted
            // requests allow 5, and discovery and unique branch allow 1.
            UPM request = new FDM(broker).E(deviceId, null, null, 0);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 3, 150));
        }

        /// <summary>
        /// Sends the discovery.
        /// </summary>
        /// <param name="broker">The broker.</param>
        public static void E(LFM broker) {
            UPM request = new WDM(broker).E(null, null, null, 0);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 1, 150));
        }

        /// <summary>
        /// Sends the discovery unique branch.
        /// </summary>
        /// <param name="cachedValue">The cached value.</param>
        /// <param name="broker">The broker.</param>
        public static void E(YGM cachedValue, LFM broker) {
            ODM rdmRequestDiscoveryUniqueBranch = new ODM(broker);
            byte[] lowHigh = new byte[12];
            // The branch payload is 12 bytes: the lower unique identifier in bytes 0 to 5 and the
            // upper one in bytes 6 to 11.
            System.Buffer.BlockCopy(ByteConversion.StructureToBytes(cachedValue.Lower.ToRawUniqueId()), 0, lowHigh, 0, 6);
            System.Buffer.BlockCopy(ByteConversion.StructureToBytes(cachedValue.Upper.ToRawUniqueId()), 0, lowHigh, 6, 6);
            UPM request = rdmRequestDiscoveryUniqueBranch.E(null, lowHigh, null, 0);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 1, 150));
        }

        /// <summary>
        /// Sends the discovery mute.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        public static void E(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId) {
            // Subdevice and parameter values are swapped on little-endian hosts, so they go on the
            // wire in big-endian order.
            subDeviceId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceId) : subDeviceId;
            ZDM rdmRequestDiscoveryMute = new ZDM(broker);
            UPM request = rdmRequestDiscoveryMute.E(deviceId, null, null, subDeviceId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the discovery un mute.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="manufacturerId">The manufacturer identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        public static void M(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, ushort manufacturerId, LFM broker, ushort subDeviceId) {
            subDeviceId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceId) : subDeviceId;
            UDM rdmRequestDiscoveryUnMute = new UDM(broker);
            byte[] manufacturerIdBytes = new byte[2];
            ByteConversion.GetBytes(manufacturerId, manufacturerIdBytes, 2);
            // Reversing the two bytes puts the manufacturer id in big-endian order. This assumes
            // that GetBytes writes the low byte first.
            UPM request = rdmRequestDiscoveryUnMute.E(deviceId, new byte[] { manufacturerIdBytes[1], manufacturerIdBytes[0] }, null, subDeviceId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the identify device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        public static void M(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId) {
            subDeviceId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceId) : subDeviceId;
            JDM rdmRequestIdentifyDevice = new JDM(broker);
            UPM request = rdmRequestIdentifyDevice.E(deviceId, null, null, subDeviceId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the reset device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="resetMode">The reset mode.</param>
        public static void K(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, ushort resetMode) {
            resetMode = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(resetMode) : resetMode;
            EDM rdmRequestResetDevice = new EDM(broker);
            // For reset, subDeviceId is passed in the third argument without a swap, and the
            // swapped resetMode goes in the fourth.
            UPM request = rdmRequestResetDevice.E(deviceId, null, subDeviceId, resetMode);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the get parameter with data.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void E(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, byte[] data, ushort rdmParameterId) {
            rdmParameterId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterId) : rdmParameterId;
            UPM request = new MDM(broker).E(deviceId, data, subDeviceId, rdmParameterId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the get parameter with a parameter identifier as data.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="rdmParameterId">The parameter identifier sent as data.</param>
        /// <param name="rdmParameterIdType">The requested parameter identifier.</param>
        public static void K(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, ushort rdmParameterId, ushort rdmParameterIdType) {
            rdmParameterIdType = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterIdType) : rdmParameterIdType;
            MDM rdmRequestSetParameter = new MDM(broker);
            byte[] parameterIdBytes = new byte[2];
            // The parameter id carried as data is not swapped here, unlike rdmParameterIdType.
            ByteConversion.GetBytes(rdmParameterId, parameterIdBytes, 2);
            UPM request = rdmRequestSetParameter.E(deviceId, parameterIdBytes, subDeviceId, rdmParameterIdType);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the get parameter.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void J(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, ushort rdmParameterId) {
            rdmParameterId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterId) : rdmParameterId;
            UPM request = new KDM(broker).E(deviceId, null, subDeviceId, rdmParameterId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the set parameter.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void M(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, byte[] data, ushort rdmParameterId) {
            rdmParameterId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterId) : rdmParameterId;
            UPM request = new XDM(broker).E(deviceId, data, subDeviceId, rdmParameterId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the set parameter.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void E(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, ushort[] data, ushort rdmParameterId) {
            rdmParameterId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterId) : rdmParameterId;
            XDM rdmRequestChangeParameter = new XDM(broker);
            // Each ushort takes 2 bytes in the order that GetBytes produces, so 3 values give 6
            // bytes. A null array throws.
            byte[] transportData = new byte[(sizeof(ushort)) * data.Length];
            for (int i = 0; i < data.Length; i++) {
                byte[] bytes = new byte[(sizeof(ushort))];
                ByteConversion.GetBytes(data[i], bytes, 2);
                System.Array.Copy(bytes, 0, transportData, i * (sizeof(ushort)), 2);
            }

            UPM request = rdmRequestChangeParameter.E(deviceId, transportData, subDeviceId, rdmParameterId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the set parameter.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void E(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, uint[] data, ushort rdmParameterId) {
            rdmParameterId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterId) : rdmParameterId;
            XDM rdmRequestChangeParameter = new XDM(broker);
            byte[] transportData = new byte[(sizeof(uint)) * data.Length];
            for (int i = 0; i < data.Length; i++) {
                byte[] bytes = new byte[(sizeof(uint))];
                ByteConversion.GetBytes(data[i], bytes, 4);
                System.Array.Copy(bytes, 0, transportData, i * (sizeof(uint)), 4);
            }
            UPM request = rdmRequestChangeParameter.E(deviceId, transportData, subDeviceId, rdmParameterId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the set parameter.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void E(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, string data, ushort rdmParameterId) {
            rdmParameterId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterId) : rdmParameterId;
            XDM rdmRequestChangeParameter = new XDM(broker);
            byte[] asciiData = ByteConversion.StringToByteArray(data);
            // Text is cut to 32 bytes, and shorter text is sent as it is, with no padding.
            if (asciiData.Length > 32) {
                System.Array.Resize<byte>(ref asciiData, 32);
            }

            UPM request = rdmRequestChangeParameter.E(deviceId, asciiData, subDeviceId, rdmParameterId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Sends the set parameter.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void E(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, System.DateTime data, ushort rdmParameterId) {
            // Each field is truncated to a byte except the year, which is stored as a ushort. The
            // field order on the wire follows the layout of JPM.
            JPM rdmCurrentTime = new JPM {
                M = (byte)data.Day,
                K = (byte)data.Hour,
                J = (byte)data.Minute,
                cj = (byte)data.Month,
                U = (byte)data.Second,
                E = (ushort)data.Year
            };
            E<JPM>(deviceId, broker, subDeviceId, rdmCurrentTime, rdmParameterId);
        }

        /// <summary>
        /// Sends the set parameter.
        /// </summary>
        /// <typeparam name="T">The structure type.</typeparam>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="broker">The broker.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="rdmParameterId">The parameter identifier.</param>
        public static void E<T>(Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmUniqueId deviceId, LFM broker, ushort subDeviceId, T data, ushort rdmParameterId) where T : struct {
            rdmParameterId = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmParameterId) : rdmParameterId;
            XDM rdmRequestChangeParameter = new XDM(broker);
            byte[] structData = ByteConversion.StructureToBytes<T>(data);
            UPM request = rdmRequestChangeParameter.E(deviceId, structData, subDeviceId, rdmParameterId);
            broker.E(new SFM(request, broker, request.RequestStruct.cc, 5, 150));
        }

        /// <summary>
        /// Computes the mid uid.
        /// </summary>
        /// <param name="uids">The uids.</param>
        /// <returns></returns>
        public static XPM.MPM[][] E(XPM.MPM[] uids) {
            // The range midpoint is worked out on 48-bit values. The lower 47 bits are averaged,
            // and 0x400000000000 is added for each value whose bit 47 is set. The result is the
            // split [low, mid] and [mid+1, high]. For example, low 0 and high 10 give [0,5] and
            // [6,10].
            long high1 = ByteConversion.ToInt64(uids[0].bur, 0);
            long low1 = ByteConversion.ToInt64(uids[1].bur, 0);
            long mid1 = ((high1 &0x7FFFFFFFFFFF) + (low1 &0x7FFFFFFFFFFF)) / 2 + ((low1 &0x800000000000) != 0 ? 0x400000000000 : 0) + ((high1 &0x800000000000) != 0 ? 0x400000000000 : 0);

            byte[] low2Array = new byte[6];
            byte[] high2Array = new byte[6];
            ByteConversion.GetBytes(mid1, low2Array, 6);
            ByteConversion.GetBytes(mid1 + 1, high2Array, 6);
            return new XPM.MPM[][] {
                new XPM.MPM[]{ new XPM.MPM(uids[0].bur), new XPM.MPM( low2Array)},
                new XPM.MPM[]{ new XPM.MPM(high2Array),  new XPM.MPM(uids[1].bur)},
                };

        }
    }
}
