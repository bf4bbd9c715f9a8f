/*
 * Keeps two static tables of canned RDM response handlers, both keyed first by the manufacturer id
 * taken from a request's destination UID. One table is keyed further by device id and sub-device,
 * the other by parameter id, with an optional eligibility check. The static constructor fills the
 * tables, the Add methods extend them, and TryGenerateResponse consults both for one request,
 * letting each matching handler rewrite the response through its ref parameter. The parameter
 * table is tried before the device table, and both may run for the same request.
 */
using A;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using System;
using System.Collections.Generic;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Client.Entity
{
    /// <summary>
    /// Let the user add response generators based on there device id means they can return hard coded responses
    /// for cases where they do not have a controller/device to work with but wish to use one.
    /// 
    /// Only responds to non-broadcast messages
    /// </summary>
    internal static class PredefinedResponseGenerators
    {
        #region Delegates

        /// <summary>
        /// Handler signature: it receives the request and may replace the response, and the change
        /// reaches the caller because the response is passed by ref.
        /// </summary>
        public delegate void ResponseGenerator(RdmRequest request, ref RdmResponse response);

        /// <summary>
        /// Gate run before a parameter handler; returning false skips that handler. It also
        /// receives the response by ref, so it can inspect or replace it before the handler runs.
        /// </summary>
        public delegate bool EligibilityCheck(RdmPort port, RdmRequest request, ref RdmResponse response);

        #endregion

        /// <summary>
        /// Outer key is the manufacturer id. The inner key holds device id and sub-device in the
        /// byte order produced by ReverseBytes, matching how TryGenerateResponse builds its lookup
        /// key.
        /// </summary>
        private static readonly Dictionary<ushort, Dictionary<UniqueIdentifierKey, ResponseGenerator>> deviceGenerators;
        /// <summary>
        /// Outer key is the manufacturer id; each parameter id maps to a handler plus its
        /// eligibility check, which may be null.
        /// </summary>
        private static readonly Dictionary<ushort, Dictionary<RdmParameterId, Tuple<ResponseGenerator, EligibilityCheck>>> parameterGenerators;

        /// <summary>
        /// Registers the built-in entries. Each of the three parameter entries fires only when the
        /// response carries a TimingPreamble whose DestinationUid equals the port's UniqueId, so
        /// responses addressed elsewhere are left alone.
        /// </summary>
        static PredefinedResponseGenerators()
        {
            deviceGenerators = new Dictionary<ushort, Dictionary<UniqueIdentifierKey, ResponseGenerator>>();
            parameterGenerators = new Dictionary<ushort, Dictionary<RdmParameterId, Tuple<ResponseGenerator, EligibilityCheck>>>();

            AddDeviceResponseGenerator(0x174E, 0x6464, 0x201, new ResponseGenerator(HardCodedResponses.AnswerAsAddressedDevice));

            AddParameterResponseGenerator(0x174E, (RdmParameterId)0x200, new ResponseGenerator(HardCodedResponses.AnswerAsAddressedDevice),
                new EligibilityCheck((RdmPort port, RdmRequest request, ref RdmResponse response) =>
                {
                    var messageStruct = response.MessageStruct;
                    if (messageStruct is TimingPreamble)
                    {
                        return port.UniqueId.Equals(((TimingPreamble)messageStruct).DestinationUid);
                    }
                    // A response whose message struct is not a TimingPreamble is never eligible,
                    // so the handler is skipped.
                    return false;
                }));
            AddParameterResponseGenerator(0x174E, (RdmParameterId)0x300, new ResponseGenerator(HardCodedResponses.AnswerAsAddressedDevice),
                new EligibilityCheck((RdmPort port, RdmRequest request, ref RdmResponse response) =>
                {
                    var messageStruct = response.MessageStruct;
                    if (messageStruct is TimingPreamble)
                    {
                        return port.UniqueId.Equals(((TimingPreamble)messageStruct).DestinationUid);
                    }
                    return false;
                }));
            AddParameterResponseGenerator(0x174E, (RdmParameterId)0x6000, new ResponseGenerator(HardCodedResponses.AnswerAsAddressedDevice),
                new EligibilityCheck((RdmPort port, RdmRequest request, ref RdmResponse response) =>
                {
                    var messageStruct = response.MessageStruct;
                    if (messageStruct is TimingPreamble)
                    {
                        return port.UniqueId.Equals(((TimingPreamble)messageStruct).DestinationUid);
                    }
                    return false;
                }));
        }

        /// <summary>
        /// Creates the manufacturer's inner table on first use. Dictionary.Add throws
        /// ArgumentException if the same device id and sub-device pair is registered twice for one
        /// manufacturer.
        /// </summary>
        public static void AddDeviceResponseGenerator(ushort manufacturerId, ushort deviceId, uint subDevice, ResponseGenerator callback)
        {
            if (!deviceGenerators.ContainsKey(manufacturerId))
            {
                deviceGenerators.Add(manufacturerId, new Dictionary<UniqueIdentifierKey, ResponseGenerator>());
            }
            var d = deviceGenerators[manufacturerId];
            UniqueIdentifierKey key;
            // Both values are byte-reversed before storing, and the lookup in TryGenerateResponse
            // reverses its values the same way; the keys only match while both sides keep this
            // step.
            key.DeviceId = deviceId.ReverseBytes();
            key.SubDevice = subDevice.ReverseBytes();
            d.Add(key, callback);
        }

        /// <summary>
        /// When the eligibility check is omitted, the handler runs for every request with this
        /// manufacturer and parameter id. Registering the same parameter id twice for one
        /// manufacturer throws from Dictionary.Add.
        /// </summary>
        public static void AddParameterResponseGenerator(ushort manufacturerId, RdmParameterId parameterId, ResponseGenerator callback,
            EligibilityCheck eligibilityCheckCallback = null)
        {
            if (!parameterGenerators.ContainsKey(manufacturerId))
            {
                parameterGenerators.Add(manufacturerId, new Dictionary<RdmParameterId, Tuple<ResponseGenerator, EligibilityCheck>>());
            }
            parameterGenerators[manufacturerId].Add(parameterId, new Tuple<ResponseGenerator, EligibilityCheck>(callback, eligibilityCheckCallback));
        }

        public static bool TryGenerateResponse(RdmPort port, RdmRequest request, ref RdmResponse response)
        {
            // The two manufacturer bytes are combined high byte first: bytes 0x12 and 0x34 give
            // 0x1234.
            var manufacturerId =
                (ushort)(request.RequestStruct.DestinationUid.ManufacturerID[0] << 8 | request.RequestStruct.DestinationUid.ManufacturerID[1]);
            // Returns before either table is consulted, so no handler and no eligibility check
            // runs.
            if (manufacturerId == 0xFFFF)
            {
                return false; //broadcast requests are not answered
            }
            var responded = false;
            // Used only to identify the device in the model lookup below; the device-table key
            // itself comes from the model's attributes.
            var deviceIdValue = ByteConversion.ToUInt32(request.RequestStruct.DestinationUid.DeviceID, 0);
            Dictionary<RdmParameterId, Tuple<ResponseGenerator, EligibilityCheck>> manufacturerPredefines;
            Dictionary<UniqueIdentifierKey, ResponseGenerator> perSubDevicePredefinedResponses;
            Tuple<ResponseGenerator, EligibilityCheck> predefinedResponse;

            // Both lookups must succeed; a missing manufacturer or parameter id just leaves
            // responded false at this stage.
            if (parameterGenerators.TryGetValue(manufacturerId, out manufacturerPredefines)
                && manufacturerPredefines.TryGetValue(request.RequestStruct.ParameterId, out predefinedResponse))
            {
                // A null check counts as eligible. The check runs before the handler, so it sees
                // the response before the handler rewrites it.
                if (predefinedResponse.Item2 == null || predefinedResponse.Item2(port, request, ref response))
                {
                    predefinedResponse.Item1(request, ref response);
                    responded = true;
                }
            }
            // Runs even when a parameter handler already answered, so a device handler can change
            // the same response again.
            if (deviceGenerators.TryGetValue(manufacturerId, out perSubDevicePredefinedResponses))
            {
                // Identifies the root device of the addressed UID on this port and controller, so
                // its stored device information can be found in the run-time model.
                var modelElementId = new RdmModelElementId
                {
                    ControllerGuid = port.RdmControllerDevice.Guid,
                    PortId = port.PortId,
                    DeviceId = deviceIdValue,
                    ManufacturerId = manufacturerId,
                    TargetModelElement = RdmModelElementTarget.RootDevice
                };
                // Each step may yield null through the ?. operators, so a device not present in
                // the model gets no device-level answer.
                var deviceInfoElement = port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel
                    .GetTopologyElement(modelElementId)?.GetElement(LFD.K(4386));
                var controllerDeviceId = deviceInfoElement?.GetAttribute(LFD.K(6067)) as RdmUInt16Attribute;
                var subDevice = deviceInfoElement?.GetAttribute(LFD.K(6094)) as RdmUInt32Attribute;
                // A missing attribute, or one of another type, makes the 'as' cast yield null and
                // skips the device handler.
                if (controllerDeviceId != null && subDevice != null)
                {
                    UniqueIdentifierKey deviceSubDeviceKey;
                    // Reversed the same way as in AddDeviceResponseGenerator so the key can match
                    // a registered entry.
                    deviceSubDeviceKey.DeviceId = controllerDeviceId.Value.ReverseBytes();
                    deviceSubDeviceKey.SubDevice = subDevice.Value.ReverseBytes();
                    ResponseGenerator perSubDevicePredefinedResponse;
                    if (perSubDevicePredefinedResponses.TryGetValue(deviceSubDeviceKey, out perSubDevicePredefinedResponse))
                    {
                        perSubDevicePredefinedResponse(request, ref response);
                        responded = true;
                    }
                }
            }

            // True when at least one handler ran; false tells the caller that no canned answer was
            // produced.
            return responded;
        }

        /// <summary>
        /// Value-type key: default struct equality compares both fields, so two keys match only
        /// when device id and sub-device are both equal.
        /// </summary>
        private struct UniqueIdentifierKey
        {
            public ushort DeviceId;

            public uint SubDevice;
        }
    }
}
