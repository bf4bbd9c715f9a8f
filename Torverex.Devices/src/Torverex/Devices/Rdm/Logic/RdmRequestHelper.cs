using System;
using System.Text;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.RdmRequests;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Rdm.Structs.RdmPayload;
using RdmRequest = Torverex.Devices.Rdm.Structs.RdmRequest;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    ///     Used to support request/response device communication.
    /// </summary>
    internal class RdmRequestHelper
    {
        private const int RetryCounterDefault = 5;


        /// <summary>
        ///     Send DiscMute message to a port
        /// </summary>
        /// <param name="id">UID of port to mute.</param>
        /// <param name="portDevice">Destination Port Device</param>
        public static void SendDiscMute(RdmUniqueId id, RdmPortDevice portDevice)
        {
            // The mute job passes 3 to RdmJob where the get and set senders pass 5. The unmute and
            // DUB jobs pass 1, and DUB uses 150 instead of 500.
            var rdmRequest = new RdmMuteRequest(portDevice).BuildRequest(id, null);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 3, 500));
        }

        /// <summary>
        ///     Send DiscUnMute message to a port
        /// </summary>
        /// <param name="portDevice">Destination Port Device</param>
        public static void SendDiscUnMute(RdmPortDevice portDevice)
        {
            // Both the target and the payload are null here, so BuildRequest decides the
            // destination of the unmute request.
            var rdmRequest = new RdmUnmuteRequest(portDevice).BuildRequest(null, null);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 1, 500));
        }

        /// <summary>
        ///     Send DiscUniqueBranch message.
        /// </summary>
        /// <param name="bounds">Lower and Upper bound for DUB messages</param>
        /// <param name="portDevice">Destination Port Device</param>
        public static void SendDiscUniqueBranch(RdmDiscoveryBounds bounds, RdmPortDevice portDevice)
        {
            //Discovery messages use a broadcast uid of all 0xF
            var uniqueBranch = new RdmUniqueBranchRequest(portDevice);

            // The DUB payload is 12 bytes: the lower-bound UID at offset 0 and the upper-bound UID
            // at offset 6. Swapping these two copies would send the bounds in the wrong order.
            var temp = new byte[12];

            //Upper and Lower bounds.
            Buffer.BlockCopy(ByteConversion.StructureToBytes(bounds.Lower.ToRawUniqueId()), 0, temp, 0, 6);
            Buffer.BlockCopy(ByteConversion.StructureToBytes(bounds.Upper.ToRawUniqueId()), 0, temp, 6, 6);
                
            var rdmRequest = uniqueBranch.BuildRequest(null, temp);
            // Nothing is sent when BuildRequest returns null for this payload. The other senders
            // in this class pass the result on without checking.
            if (rdmRequest != null)
                portDevice.SendRequest(new RdmJob(rdmRequest, portDevice,
                                           rdmRequest.RequestStruct.ParameterId, 1, 150));
        }

        /// <summary>
        ///     Send GET SUPPORTED_PARAMETERS to a destination device.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendGetSupportedParameters(RdmUniqueId id, RdmPortDevice portDevice, UInt16 subDeviceIndex)
        {
            // The sub-device index is swapped on little-endian hosts, so BuildRequest receives it
            // in big-endian order. Callers pass it in host order and must not swap it themselves.
            // The same step opens every get and set sender below.
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;

            // No payload and no request type are given: the PID comes from RdmSuppParamsRequest
            // itself.
            var rdmRequest = new RdmSuppParamsRequest(portDevice).BuildRequest(id, null, null, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send GET PARAMETER DESCRIPTION to a destination device
        /// </summary>
        /// <param name="deviceCurrentlyDiscovered">Device UID that was discovered by the Discovery process.</param>
        /// <param name="pid">Parameter ID to be described</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendGetParameterDescription(RdmUniqueId deviceCurrentlyDiscovered, ushort pid,
                                                       RdmPortDevice portDevice, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            var desc = new RdmGetParamDescRequest(portDevice);
            var bPID = new byte[2];
            ByteConversion.GetBytes(pid, bPID, 2);

            // The request payload is the two PID bytes in the reverse of the order
            // ByteConversion.GetBytes wrote them into bPID.
            var rdmRequest = desc.BuildRequest(deviceCurrentlyDiscovered, new[] {bPID[1], bPID[0]}, null, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send GET DEVICE_INFO request to a destination device.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendGetDeviceInfo(RdmUniqueId id, RdmPortDevice portDevice, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            // Like SUPPORTED_PARAMETERS, the PID comes from the request type and no parameter data
            // is sent.
            var rdmRequest = new RdmGetDeviceInfoRequest(portDevice).BuildRequest(id, null, null, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send GET message to a destination device.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendDefaultGetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice,
                                                          ushort requestType, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            // requestType supplies the PID, and a null payload means no parameter data is sent.
            var rdmRequest = new RdmDefaultGetParameterRequest(portDevice).BuildRequest(id, null, requestType,
                                                                                        subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send GET message to a destination device with a payload and an request type.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">Byte[ARRAY] of payload to send in request</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendBytePayloadGetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice, ushort requestType,
                                                              byte[] payload, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            // The payload array is handed to BuildRequest as given, with no length check or byte
            // reordering.
            var rdmRequest = new DefaultBytePayloadGetParameterRequest(portDevice).BuildRequest(id, payload,
                                                                                                requestType,
                                                                                                subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send GET message to a destination device with a payload and an request type.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">Ushort value to send as payload in request</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendUShortPayloadGetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice,
                                                                ushort requestType, ushort payload, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            var req = new DefaultBytePayloadGetParameterRequest(portDevice);
            var requestBytes = new byte[2];
            // The ushort payload goes to BuildRequest in the byte order GetBytes produces, with no
            // reversal.
            ByteConversion.GetBytes(payload, requestBytes, 2);

            var rdmRequest = req.BuildRequest(id, requestBytes, requestType, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send SET message to a destination device with an request type.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendDefaultSetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice,
                                                          ushort requestType, ushort subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            // A SET with no parameter data. Only the PID in requestType and the sub-device index
            // are sent.
            var rdmRequest = new RdmDefaultSetParameterRequest(portDevice).BuildRequest(id, null, requestType, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send SET message to a destination device with an request type and  with a payload.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">Byte[ARRAY] of payload to send in request</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendBytePayloadSetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice,
                                                              ushort requestType, byte[] payload, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            // Like the byte GET above, the payload is passed through unchanged.
            var rdmRequest = new RdmDefaultPayloadSetParameterRequest(portDevice).BuildRequest(id, payload, requestType,
                                                                                                subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send SET message to a destination device with an request type and With a Ushort for payload.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">Ushort values to send as payload in request</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendUShortPayloadSetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice,
                                                                ushort requestType, ushort[] payload, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            var req = new RdmDefaultPayloadSetParameterRequest(portDevice);
            // Each ushort takes two bytes, with element i at offset 2 * i. For example, three
            // values give a 6-byte payload with the third value at offset 4. An empty array gives
            // an empty payload, and a null array throws at payload.Length.
            var requestBytes = new byte[2 * payload.Length];
            for (var i = 0; i < payload.Length; i++)
            {
                var requestBytes1 = new byte[2];
                ByteConversion.GetBytes(payload[i], requestBytes1, 2);
                Array.Copy(requestBytes1, 0, requestBytes, i * 2, 2);
            }

            var rdmRequest = req.BuildRequest(id, requestBytes, requestType, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send SET message to a destination device with an request type and With a DWord for payload.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">UInt32 values to send as payload in request</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendDWordPayloadSetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice,
                                                               ushort requestType, UInt32[] payload, UInt16 subDeviceIndex)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            var req = new RdmDefaultPayloadSetParameterRequest(portDevice);
            // Each UInt32 takes four bytes, with element i at offset 4 * i. For example, two
            // values give an 8-byte payload with the second value at offset 4. An empty array
            // gives an empty payload, and a null array throws at payload.Length.
            var requestBytes = new byte[4 * payload.Length];
            for (var i = 0; i < (payload.Length); i++)
            {
                var requestBytes1 = new byte[4];
                ByteConversion.GetBytes(payload[i], requestBytes1, 4);
                Array.Copy(requestBytes1, 0, requestBytes, i * 4, 4);
            }

            var rdmRequest = req.BuildRequest(id, requestBytes, requestType, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send SET message to a destination device with an request type and  with a payload.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">Text to send as payload in request</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        /// <param name="maxLength">int</param>
        public static void SendAsciiTextSetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice, ushort requestType,
                                                            string payload, UInt16 subDeviceIndex, int maxLength)
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            var req = new RdmDefaultPayloadSetParameterRequest(portDevice);
            var bytePayload = ByteConversion.StringToByteArray(payload);
            // A negative maxLength falls back to 32 bytes. A maxLength of zero keeps zero bytes,
            // so an empty text is sent.
            if (maxLength < 0)
            {
                maxLength = 32;
            }

            // The payload is truncated by converted bytes, not by characters. Text that is already
            // within maxLength is sent unchanged and is not padded.
            if (bytePayload.Length > maxLength)
            {
                Array.Resize(ref bytePayload, maxLength);
            }

            var rdmRequest = req.BuildRequest(id, bytePayload, requestType, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Send SET message to a destination device with an request type and  with a payload.
        /// </summary>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">DateTime value to send as payload in request</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendDateTimeSetParameterRequest(RdmUniqueId id, RdmPortDevice portDevice, ushort requestType,
                                                           DateTime payload, UInt16 subDeviceIndex)
        {
            // Each DateTime field fits its cast: Day, Hour, Minute, Month and Second are at most
            // 59, and Year is at most 9999, which is within ushort. The byte layout on the wire
            // follows the field declaration order of RdmRealTimeClock, not the order of this
            // initializer.
            var superTime = new RdmRealTimeClock
                {
                    Day = (byte) payload.Day,
                    Hour = (byte) payload.Hour,
                    Minute = (byte) payload.Minute,
                    Month = (byte) payload.Month,
                    Second = (byte) payload.Second,
                    Year = (ushort) payload.Year
                };
            SendGenericSetParameterRequest(id, portDevice, requestType, superTime, subDeviceIndex);
        }


        /// <summary>
        ///     Send SET message to a destination device with an request type and  with a payload.
        /// </summary>
        /// <typeparam name="TStructType">Struct type</typeparam>
        /// <param name="id">Device UID that was discovered by the Discovery process.</param>
        /// <param name="portDevice">Destination Port Device</param>
        /// <param name="requestType">The PID to reference</param>
        /// <param name="payload">Struct to send</param>
        /// <param name="subDeviceIndex">Sub Device Index</param>
        public static void SendGenericSetParameterRequest<TStructType>(RdmUniqueId id, RdmPortDevice portDevice,
                                                                       ushort requestType, TStructType payload,
                                                                       UInt16 subDeviceIndex) where TStructType : struct
        {
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;
            var req = new RdmDefaultPayloadSetParameterRequest(portDevice);
            // The payload bytes are whatever StructureToBytes produces from TStructType's layout.
            // Any byte order inside the struct must already be set by the caller.
            var rdmRequest = req.BuildRequest(id, ByteConversion.StructureToBytes(payload), requestType, subDeviceIndex);
            portDevice.SendRequest(new RdmJob(rdmRequest, portDevice, rdmRequest.RequestStruct.ParameterId, 5, 500));
        }

        /// <summary>
        ///     Calculates the new discovery bounds given the range of the previous bounds provided.
        /// </summary>
        /// <param name="bounds">Length = 2
        ///     <para>[0] = Lower Bound (0x0000000000000001 to 0xFFFFFFFFFFFF)</para>
        ///     <para>[1] = Upper Bound (0x000000000002 to 0xFFFFFFFFFFFF)</para>
        /// </param>
        /// <returns>Length = 2 :  
        ///     <para>[0] = New Lower Bound (0x0000000000000001 to 0xFFFFFFFFFFFF)</para>
        ///     <para>[1] = New Upper Bound (0x000000000002 to 0xFFFFFFFFFFFF)</para>
        /// </returns>
        public static Bit48Bound[][] CalcNewBounds(Bit48Bound[] bounds)
        {
            // bounds must hold at least two entries: [0] is read as the lower bound and [1] as the
            // upper bound. The six-byte Bound values are read through ByteConversion, and the
            // results are written back through it, so both directions use the same byte order.
            var lower = ByteConversion.ToInt64(bounds[0].Bound, 0);
            var upper = ByteConversion.ToInt64(bounds[1].Bound, 0);
            // Midpoint of the two 48-bit bounds. Bit 47 is masked off both values, the low 47 bits
            // are averaged, and half of bit 47 (0x400000000000) is added back for each bound that
            // has it set. For example, lower 0x000000000000 and upper 0xFFFFFFFFFFFF give
            // 0x7FFFFFFFFFFF / 2 = 0x3FFFFFFFFFFF, plus 0x400000000000 for the upper bound, so id
            // is 0x7FFFFFFFFFFF. Integer division rounds down, so id never exceeds the true
            // midpoint.
            long id = ((lower & 0x7FFFFFFFFFFFL) + (upper & 0x7FFFFFFFFFFFL)) / 2 +
                ((upper & 0x800000000000L) != 0 ? 0x400000000000L : 0L) + ((lower & 0x800000000000L) != 0 ? 0x400000000000L : 0L);

            var newUpper = new byte[6];
            var newLower = new byte[6];
            // The first half ends at id and the second half starts at id + 1, so the two ranges do
            // not overlap and together cover every UID of the original range. With the example
            // above the halves are 0x000000000000..0x7FFFFFFFFFFF and
            // 0x800000000000..0xFFFFFFFFFFFF. When lower equals upper, id equals lower and the
            // second half starts one above its own upper bound.
            ByteConversion.GetBytes(id, newUpper, 6);
            ByteConversion.GetBytes(id + 1, newLower, 6);

            // Result shape is [0] = {old lower, id} and [1] = {id + 1, old upper}, so callers can
            // search each half in turn.
            return new[]
                {
                    new[]
                        {
                            new Bit48Bound(bounds[0].Bound),
                            new Bit48Bound(newUpper)
                        },
                    new[]
                        {
                            new Bit48Bound(newLower),
                            new Bit48Bound(bounds[1].Bound)
                        }
                };
        }
    }
}
