/*
 * Applies device-specific patches to RDM responses before they are processed further. Patches live
 * in two static tables keyed first by manufacturer ID: one is keyed by parameter ID and holds an
 * optional predicate, the other is keyed by device model and software version. The static
 * constructor fills both through RegisterHandler. PrepareResponse takes the manufacturer from the
 * request's destination UID, runs a matching parameter-ID patch first, then a model/version patch
 * found through the DeviceInfo attributes of the root device in the run-time model. Either patch
 * may replace the response through its ref parameter.
 */
namespace Torverex.Devices.Rdm.Logic
{
    using System;
    using System.Collections.Generic;

    using Torverex.Base.Utils;
    using Torverex.Contracts.Internal.Rdm.Enum;
    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using Torverex.Devices.Rdm.Structs;

    internal static class RdmResponsePreProcessor
    {
        #region delegates

        /// <summary>
        /// A patch may replace the response object, which is why it is passed by ref.
        /// </summary>
        public delegate void RdmPatchFunc(RdmRequest request, ref RdmResponse response);

        /// <summary>
        /// Decides whether a parameter-ID patch runs; it sees the same response by ref before the
        /// patch does.
        /// </summary>
        public delegate bool RdmPatchPredicate(RdmPortDevice port, RdmRequest request, ref RdmResponse response);

        #endregion

        #region private types

        /// <summary>
        /// Key for model/version patches; as a struct it compares by both fields, and both fields
        /// are byte-reversed at registration and at lookup alike.
        /// </summary>
        private struct RdmModelVersionId
        {
            public ushort DeviceModelId;
            public uint SoftwareVersionId;
        }

        #endregion

        #region private fields / constructors

        private static readonly Dictionary<ushort, Dictionary<RdmModelVersionId, RdmPatchFunc>> _responsePatchDictionaryByDeviceModel;
        private static readonly Dictionary<ushort, Dictionary<RdmParameterId, Tuple<RdmPatchFunc, RdmPatchPredicate>>> _responsePatchDictionaryByParameterId;

        static RdmResponsePreProcessor()
        {
            _responsePatchDictionaryByDeviceModel = new Dictionary<ushort, Dictionary<RdmModelVersionId, RdmPatchFunc>>();
            _responsePatchDictionaryByParameterId = new Dictionary<ushort, Dictionary<RdmParameterId, Tuple<RdmPatchFunc, RdmPatchPredicate>>>();

            // Register specific response handlers
            RegisterHandler(0x174E, 0x6464, 0x201, RdmResponsePatcherMethods.PatchSpaceCannonFixtureResponse);
            // These predicates let the patch run only when the response's destination UID equals
            // the port's own UID.
            RegisterHandler(0x174E, RdmParameterId.RdmCryptTimestamp, RdmResponsePatcherMethods.PatchSpaceCannonFixtureResponse, (RdmPortDevice port, RdmRequest request, ref RdmResponse response) => (response.MessageStruct is RdmMessage message && port.UniqueId.Equals(message.Destination)));
            RegisterHandler(0x174E, RdmParameterId.RdmSetCryptKeyFragment, RdmResponsePatcherMethods.PatchSpaceCannonFixtureResponse, (RdmPortDevice port, RdmRequest request, ref RdmResponse response) => (response.MessageStruct is RdmMessage message && port.UniqueId.Equals(message.Destination)));
            RegisterHandler(0x174E, RdmParameterId.RdmGetCryptKeyFragment, RdmResponsePatcherMethods.PatchSpaceCannonFixtureResponse, (RdmPortDevice port, RdmRequest request, ref RdmResponse response) => (response.MessageStruct is RdmMessage message && port.UniqueId.Equals(message.Destination)));
        }

        #endregion

        #region public methods

        /// <summary>
        /// Both IDs are byte-reversed before storage to match the reversed values PrepareResponse
        /// builds from DeviceInfo; registering the same manufacturer, model and version twice
        /// throws from Dictionary.Add.
        /// </summary>
        public static void RegisterHandler(ushort manufacturerId, ushort deviceModelId, uint softwareVersionId, RdmPatchFunc prepareResponseAction)
        {
            if (!_responsePatchDictionaryByDeviceModel.ContainsKey(manufacturerId))
            {
                _responsePatchDictionaryByDeviceModel.Add(manufacturerId, new Dictionary<RdmModelVersionId, RdmPatchFunc>());
            }

            _responsePatchDictionaryByDeviceModel[manufacturerId].Add(
                new RdmModelVersionId { DeviceModelId = deviceModelId.ReverseBytes(), SoftwareVersionId = softwareVersionId.ReverseBytes() }, 
                prepareResponseAction);
        }

        /// <summary>
        /// A null predicate means the patch runs for every matching response; registering the same
        /// manufacturer and parameter ID a second time throws.
        /// </summary>
        public static void RegisterHandler(ushort manufacturerId, RdmParameterId pid, RdmPatchFunc prepareResponseAction, RdmPatchPredicate predicate = null)
        {
            if (!_responsePatchDictionaryByParameterId.ContainsKey(manufacturerId))
            {
                _responsePatchDictionaryByParameterId.Add(manufacturerId, new Dictionary<RdmParameterId, Tuple<RdmPatchFunc, RdmPatchPredicate>>());
            }

            _responsePatchDictionaryByParameterId[manufacturerId].Add(pid, new Tuple<RdmPatchFunc, RdmPatchPredicate>(prepareResponseAction, predicate));
        }

        public static bool PrepareResponse(RdmPortDevice portDevice, RdmRequest request, ref RdmResponse response)
        {            
            // The manufacturer ID is built from the first two destination UID bytes, most
            // significant first, so 0x17 and 0x4E give 0x174E. The all-manufacturers broadcast
            // value 0xFFFF gets no patch.
            ushort manufacturerId = (ushort)(request.RequestStruct.Destination.ManufacturerID[0] << 8 | request.RequestStruct.Destination.ManufacturerID[1]);
            if (manufacturerId == UInt16.MaxValue)
            {
                return false;
            }

            bool foundPatch = false;
            // Used only to address the topology element below.
            uint deviceId = request.RequestStruct.Destination.DeviceID.ToUInt32(0);

            // try to find patch that depends on a parameter id
            if (_responsePatchDictionaryByParameterId.TryGetValue(manufacturerId, out Dictionary<RdmParameterId, Tuple<RdmPatchFunc, RdmPatchPredicate>> l1Dict))
            {
                // Parameter-ID patches run before model patches, and both can apply to the same
                // response, with the second one seeing the first one's result.
                if (l1Dict.TryGetValue(request.RequestStruct.ParameterId, out Tuple<RdmPatchFunc, RdmPatchPredicate> patch))
                {
                    var predicate = patch.Item2;
                    if (predicate == null || predicate(portDevice, request, ref response))
                    {
                        patch.Item1(request, ref response);
                        foundPatch = true;
                    }
                }
            }

            // try to find a patch that depends on software version
            if (_responsePatchDictionaryByDeviceModel.TryGetValue(manufacturerId, out Dictionary<RdmModelVersionId, RdmPatchFunc> l2Dict))
            {
                // Identifies the destination's root device on this controller and port so that its
                // DeviceInfo can be read.
                RdmModelElementId modelElementId = new RdmModelElementId
                {
                    ControllerGuid = portDevice.RdmControllerDevice.Guid,
                    PortId = portDevice.PortId,
                    DeviceId = deviceId,
                    ManufacturerId = manufacturerId,
                    TargetModelElement = RdmModelElementTarget.RootDevice
                };

                var topoElement = portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel.GetTopologyElement(modelElementId);

                // align with the handled devices
                var deviceInfo = topoElement?.GetElement("DeviceInfo");

                Model.AttributeDefinitions.RdmUInt16Attribute modelIdAttribute = deviceInfo?.GetAttribute("DeviceModelID") as Model.AttributeDefinitions.RdmUInt16Attribute;
                Model.AttributeDefinitions.RdmUInt32Attribute swVersionAttribute = deviceInfo?.GetAttribute("SoftwareVersionID") as Model.AttributeDefinitions.RdmUInt32Attribute;

                // If the topology element is missing, or either DeviceInfo attribute is missing or
                // of another type, no model/version patch is tried.
                if (modelIdAttribute != null && swVersionAttribute != null)
                {
                    RdmModelVersionId modelVersion = new RdmModelVersionId
                    {
                        DeviceModelId = modelIdAttribute.Value.ReverseBytes(),
                        SoftwareVersionId = swVersionAttribute.Value.ReverseBytes()
                    };

                    if (l2Dict.TryGetValue(modelVersion, out RdmPatchFunc patch))
                    {
                        patch(request, ref response);
                        foundPatch = true;
                    }
                }
            }

            // True if at least one patch ran.
            return foundPatch;
        }

        #endregion
    }
}
