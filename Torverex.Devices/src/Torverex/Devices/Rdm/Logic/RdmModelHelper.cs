/*
 * Turns RDM GET responses into entries of the run-time model and answers queries over that model.
 * CheckRdmResponse is the entry point for incoming packages. It finds the topology element, sends
 * manufacturer-specific PIDs to SaveManSpecificAsync, and sends well-known PIDs through
 * ParseWellKnownParameter, which picks one Parse method per PID. Each parser checks the payload
 * length, reuses or creates a named child RdmElement under the topology element, fills it with
 * typed attributes stamped with DateTime.Now, and attaches it with AddElement. The design-time
 * LookupTable supplies scheduler priority, command class and min/max for well-known PIDs, while
 * manufacturer-specific PIDs depend on description elements already stored in the model. The
 * remaining helpers read those stored elements back for accessibility classes, supported parameter
 * lists, sensor range checks, status descriptions, requery scheduling and device flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using log4net;

namespace Torverex.Devices.Rdm.Logic
{
    public static partial class RdmModelHelper
    {
        /// <summary>
        /// Upper bound on attributes in one StatusMessages element. SaveStatusMessage evicts the
        /// entries with the oldest LastChange until the count is below this value before it adds a
        /// new one. With 20 stored, the 21st distinct message therefore replaces the oldest.
        /// </summary>
        private const int MaxStatusMessageCount = 20;

        /// <summary>
        /// Shared logger for all helpers here; most invalid-input paths log and return rather than
        /// throw.
        /// </summary>
        private static ILog _log = LogManager.GetLogger("RdmModelHelper");

        #region Dictionary Helper

        /// <summary>
        /// Returns an rdm access class
        /// </summary>
        /// <param name="attribute">Attribute</param>
        /// <returns>RdmAccessibilityClass, if exist</returns>
        public static RdmAccessibilityClass? GetRdmAccessibilityClassFromRdmAttribute(RdmAttributeBase attribute)
        {
            // The class is resolved on the parent element, because it is kept either as an
            // attribute of that element or as the command class of its PID. A null parent yields
            // null.
            return GetRdmAccessibilityClassFromRdmElement(attribute.Parent);
        }

        /// <summary>
        /// Get the RdmAccessibilityClass of an element, stored in the element or in the dictionary
        /// </summary>
        /// <param name="element">RdmElement</param>
        /// <returns>RdmAccessibilityClass of an element or null</returns>
        public static RdmAccessibilityClass? GetRdmAccessibilityClassFromRdmElement(RdmElement element)
        {
            if (element == null)
            {
                return null;
            }
            // An AccessibilityClass attribute stored on the element wins over the dictionary.
            // ParseLockState, ParseDmxPersonality, ParsePresetPlayback and others store one, and
            // manufacturer-specific description elements carry one too.
            var accessibilityClass = element.GetAttribute(RdmStaticDefs.AccessibilityClassKey) as RdmAccessibilityClassAttribute;
            if (accessibilityClass != null)
            {
                return accessibilityClass.Value;
            }

            // Fallback: map the element identifier to a well-known PID. Identifiers that do not
            // map, such as manufacturer-specific elements lacking the attribute, return null.
            var pid = RdmStaticDefs.GetRdmParameterIdByIdentifier(element.Identifier);
            if (pid == null)
            {
                return null;
            }
            // The command class of the design-time definition serves as the accessibility class; a
            // missing definition gives null.
            var parameterDefinition = element.RdmRunTimeModel.ModelManager.DesignTimeModel.LookupTable.GetEntry(pid.Value);
            return parameterDefinition == null ? null : parameterDefinition.CommandClass;
        }

        /// <summary>
        /// Returns the Range of an element from an element
        /// </summary>
        /// <param name="attribute">RdmAttribute</param>
        /// <returns>Range of the RdmAttribute or null</returns>
        public static RdmPropertyRangeAttribute GetRangeForAttribute(RdmAttributeBase attribute)
        {
            // Both bounds stay null unless one of the two branches below finds them, so the
            // returned range can be fully open.
            IComparable min = null;
            IComparable max = null;

            // Attributes whose identifier maps to a well-known PID take their bounds from that
            // PID's design-time definition.
            var pid = RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Identifier);
            if (pid != null)
            {
                //Check if the parametere is inside the DesignTimeModel (e.g. readonly parameter, which are stored inside the attribute)
                var wellKnownParameterDefinition = attribute.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(pid.Value);
                min = wellKnownParameterDefinition.Min;
                max = wellKnownParameterDefinition.Max;
            }
            else if (attribute.Identifier.Contains(RdmStaticDefs.CustomParameterValuePrefix))
            {
                // For a custom value attribute, the parameter name is the text after the first
                // space of the parent's identifier. For example, "Prefix 32769" gives "32769".
                // With no space, IndexOf returns -1 and Substring(0) keeps the whole identifier.
                var parameterName = attribute.Parent.Identifier.Substring(attribute.Parent.Identifier.IndexOf(' ') + 1);
                // The description element sits beside the parent under the grandparent. Its key is
                // the manufacturer-specific prefix plus that name, the same prefix-plus-number
                // form SaveManSpecificAsync builds from the decimal PID.
                var parentElement = attribute.Parent.Parent.GetElement(RdmStaticDefs.ManufacturerSpecificPrefix + parameterName);
                // A missing Min or Max attribute, or one of another type, leaves that bound null.
                var minAttribute = parentElement.GetAttribute(RdmStaticDefs.Min) as RdmComparableAttribute;
                var maxAttribute = parentElement.GetAttribute(RdmStaticDefs.Max) as RdmComparableAttribute;
                min = minAttribute == null ? null : minAttribute.Value;
                max = maxAttribute == null ? null : maxAttribute.Value;
            }
            return new RdmPropertyRangeAttribute(min, max);
        }

        /// <summary>
        /// Determine the list of supported parameters IDs of a RdmTopologyElement.
        /// The result can be filtered by readable or writable parameters. Default are readable parameters.
        /// If both flags are true then any parameter will be returned.
        /// Caution: If a parameter is readable and writable the parameter will only be returned once.
        /// </summary>
        /// <param name="element">The RdmTopologyElement for which the supported parameter list should be returned.</param>
        /// <param name="readableParameter">Flag if parameter should be readable (Default to readable parameters)</param>
        /// <param name="writeableParameter">Flag if parameter should be writeable (Default to readable parameters)</param>
        /// <returns>The list of supported parameter IDs.</returns>
        public static List<RdmParameterId> GetSupportedParameterList(RdmTopologyElement element, bool readableParameter = true, bool writeableParameter = false)
        {
            // A set is used so that a PID listed more than once is returned once. The list built
            // from it at the end has no guaranteed order.
            HashSet<RdmParameterId> parameterIdSet
            = new HashSet<RdmParameterId>();

            // A null element or a missing SupportedParameters child yields an empty list.
            var supportedParametersElement = element?.GetElement(RdmStaticDefs.SupportedParametersPrefix);
            if (supportedParametersElement != null)
            {
                foreach (var parameterIdAttribute in supportedParametersElement.AttributesReadOnly.Values)
                {
                    // Only UInt16 attributes are read as PIDs, which is how
                    // ParseSupportedParameterByPid stores them; attributes of other types are
                    // skipped.
                    if (parameterIdAttribute is RdmUInt16Attribute)
                    {
                        var parameterId = (RdmParameterId)((RdmUInt16Attribute)parameterIdAttribute).Value;
                        if (parameterId.IsWellKnownRdmParameterId())
                        {
                            // Well-known PIDs with no design-time definition are dropped from the
                            // result.
                            var parameterDefinition = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(parameterId);
                            if (parameterDefinition != null)
                            {
                                // The test is an OR of two equalities. With the defaults (true,
                                // false), a PID passes when it is readable or not writeable:
                                // read-only passes, while write-only (not readable, writeable)
                                // fails. With (true, true), a PID passes when it is readable or
                                // writeable.
                                if (parameterDefinition.CommandClass.IsReadable() == readableParameter
                                    || parameterDefinition.CommandClass.IsWriteable() == writeableParameter)//Parameter is supported in the desired mode
                                {
                                    parameterIdSet.Add(parameterId);
                                }
                            }
                        }
                        else if (parameterId.IsManufacturerSpecificParameterId())
                        {
                            // Manufacturer-specific PIDs are filtered by the AccessibilityClass
                            // attribute of their description element, keyed by the prefix plus the
                            // decimal PID. If the element or attribute is missing, the PID is
                            // dropped. The explicit cast throws if the attribute exists with
                            // another type.
                            var parameterIdAccessClass = (RdmAccessibilityClassAttribute)element.GetElement(RdmStaticDefs.ManufacturerSpecificPrefix + ((ushort)parameterId).ToString())?.GetAttribute(RdmStaticDefs.AccessibilityClassKey);
                            if (parameterIdAccessClass != null)
                            {
                                // Same OR rule as for well-known PIDs, applied to the class stored
                                // in the model.
                                if (parameterIdAccessClass.Value.IsReadable() == readableParameter
                                    || parameterIdAccessClass.Value.IsWriteable() == writeableParameter)//Parameter is supported in the desired mode
                                {
                                    parameterIdSet.Add(parameterId);
                                }
                            }
                        }
                    }
                }
            }
            return parameterIdSet.ToList();
        }

        /// <summary>
        /// Gets the accessibility class for a specific parameter of a topology element
        /// from the parameter dictionary
        /// </summary>
        /// <param name="pid">Parameter id</param>
        /// <param name="topologyElementId">Topology element id</param>
        /// <param name="rdmModelManager">Model manager</param>
        /// <returns>The accessibility class</returns>
        internal static RdmAccessibilityClass? GetAccessibilityClass(RdmParameterId pid, RdmModelElementId topologyElementId, RdmModelManager rdmModelManager)
        {
            // The result stays null when neither source yields a class.
            var accessClass = default(RdmAccessibilityClass?);
            // The design-time table is consulted first; only PIDs without a definition fall back
            // to the run-time model.
            var parameterDefinition = rdmModelManager.DesignTimeModel.LookupTable.GetEntry(pid);
            if (parameterDefinition == null)
            {
                // For such PIDs the identifier, if any, names a child of the topology element.
                // That child's own accessibility attribute, or its identifier mapping, supplies
                // the class. An unknown topology element or a missing child gives null.
                var parameterIdentifier = RdmStaticDefs.GetIdentifierByPid(pid);
                if (!string.IsNullOrEmpty(parameterIdentifier))
                {
                    accessClass = GetRdmAccessibilityClassFromRdmElement(rdmModelManager.RunTimeModel
                        .GetTopologyElement(topologyElementId)?.GetElement(parameterIdentifier));
                }
            }
            else
            {
                accessClass = parameterDefinition.CommandClass;
            }
            return accessClass;
        }

        #endregion

        #region Response Handler Implementation

        /// <summary>
        /// Stores the contents of a GET response into the topology element named by id. Ids with an
        /// empty controller GUID are dropped without logging. A null package or a command class
        /// other than GetResponse is logged. Manufacturer-specific PIDs go to SaveManSpecificAsync,
        /// which needs a description element already in the model; all other PIDs go to
        /// ParseWellKnownParameter.
        /// </summary>
        internal static void CheckRdmResponse(RdmModelElementId id, RdmResponse package, RdmModelManager rdmModelManager)
        {
            if (id.ControllerGuid != Guid.Empty)
            {
                if (package != null)
                {
                    // The message struct is unboxed from the package; its PID and command class
                    // drive all routing below.
                    var messageStruct = (RdmMessage)package.MessageStruct;

                    if (messageStruct.CommandClass == RdmCommandClass.GetResponse)
                    {
                        // The response can arrive after the element has left the model; it is then
                        // logged and discarded.
                        var element = rdmModelManager.RunTimeModel.GetTopologyElement(id);
                        if (element == null)
                        {
                            _log.ErrorFormat("Got rdm response for nonexisting topology element: based on a request of parameter {0} from topology element {1}", messageStruct.ParameterId, id.ToUniqueId());
                            return;
                        }

                        // Manufacturer PIDs take a separate path because their layout comes from
                        // description elements in the model, not from a fixed parser.
                        if (messageStruct.ParameterId.IsManufacturerSpecificParameterId())
                        {
                            SaveManSpecificAsync(element, package);
                        }
                        else
                        {
                            ParseWellKnownParameter(element, package, messageStruct);
                        }
                    }
                    else
                    {
                        _log.Error("CheckRdmResponse() called with wrong command");
                    }
                }
                else
                {
                    _log.Error("CheckRdmResponse() called with package == null");
                }
            }
        }

        /// <summary>
        /// Adds a LockStateDescription child holding the lock state id and the trimmed description
        /// text. A new RdmElement is built on every call. Its scheduler priority is read from the
        /// design-time definition of LockStateDescription.
        /// </summary>
        internal static void SaveLockStateDescription(RdmTopologyElement element, RdmRawLockStateDescription lockStateDescription)
        {
            if (element == null)
            {
                _log.Error("SaveLockStateDescription called with wrong element");
                return;
            }

            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.LockStateDescription);
            // The child's identifier embeds the lock state id, so each id gets its own description
            // element.
            var lockStateDescriptionElement = new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.LockStateDescription, lockStateDescription.LockStateId), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);
            lockStateDescriptionElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.LockStateIdKey, element.RdmRunTimeModel, lockStateDescriptionElement, lockStateDescription.LockStateId, DateTime.Now));
            // The raw description bytes become a string and are trimmed, so padding at either end
            // is dropped.
            lockStateDescriptionElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.Value, element.RdmRunTimeModel, lockStateDescriptionElement, ByteConversion.ByteArrayToString(lockStateDescription.Description).Trim(), DateTime.Now));
            element.AddElement(lockStateDescriptionElement);
        }

        /// <summary>
        /// Returns the device info struct only when the payload length equals the marshalled size
        /// of RdmRawDeviceInfo. Any other length, a null package or a null payload is logged and
        /// returns null. The element-based ParseDeviceInfo overload relies on this check.
        /// </summary>
        internal static RdmRawDeviceInfo? ParseDeviceInfo(RdmResponse package)
        {
            if (package?.PayloadBytes != null)
            {
                // Marshal.SizeOf gives the unmanaged size of the struct that ReadStructFromBytes
                // then fills from the payload.
                if (package.PdlSize == Marshal.SizeOf(typeof(RdmRawDeviceInfo)))
                {
                    return ByteConversion.ReadStructFromBytes<RdmRawDeviceInfo>(package.PayloadBytes);
                }
                _log.Error("ParseDeviceInfo(): Package payload size does not match the device info size");
            }
            else
            {
                _log.Error("ParseDeviceInfo(): Package or payload is null");
            }
            return null;
        }

        /// <summary>
        /// Extension on the element id that stores a manufacturer status id description. Only GET
        /// responses for a known topology element are handled, and payloads above 32 bytes are
        /// logged and ignored. The text becomes the attribute "&lt;StatusIdDescription&gt;
        /// &lt;statusMessageId&gt;" under the StatusIdDescription child, which is the key
        /// GetStatusMessageIdDescription reads back.
        /// </summary>
        internal static void SaveStatusIdDescription(this RdmModelElementId id, RdmResponse package, RdmStatusMessageId statusMessageId, RdmModelManager rdmModelManager)
        {
            if (package != null && ((RdmMessage)package.MessageStruct).CommandClass == RdmCommandClass.GetResponse)
            {
                var element = rdmModelManager.RunTimeModel.GetTopologyElement(id);
                if (element != null)
                {
                    if (package.PdlSize <= 32)
                    {
                        var statusIdDescriptionKey = RdmStaticDefs.StatusIdDescription;
                        var wellKnownParameter = rdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.StatusIdDescription);
                        // The child is reused when present, so descriptions for different status
                        // ids gather in one element. A newly created child takes the design-time
                        // priority of StatusIdDescription.
                        var statusIdDescriptionElement = element.GetElement(statusIdDescriptionKey)
                            ?? new RdmElement(DateTime.Now, statusIdDescriptionKey, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);
                        var description = ByteConversion.ByteArrayToString(package.PayloadBytes);
                        statusIdDescriptionElement.AddAttribute(new RdmStringAttribute(string.Format("{0} {1}", statusIdDescriptionKey, statusMessageId), element.RdmRunTimeModel, statusIdDescriptionElement, description, DateTime.Now));
                        element.AddElement(statusIdDescriptionElement);
                        return;
                    }
                    _log.Error("Invalid status id description with payload size " + package.PdlSize.ToString());
                }
            }
        }

        /// <summary>
        /// Resolves the element a status message belongs to: sub-device id 0 maps to the root
        /// device on that port, and any other value maps to that sub device. An unknown element is
        /// passed on as null and ignored there.
        /// </summary>
        internal static void SaveStatusMessage(RdmUniqueId uniqueId, RdmPortDevice port, RdmStatusMessageWrapper statusMessage, RdmModelManager rdmModelManager)
        {
            var id = statusMessage.StatusMessage.SubDeviceId == 0
                ? RdmModelExtensions.ToRootDeviceModelElementId(uniqueId, port)
                : RdmModelExtensions.ToSubDeviceModelElementId(uniqueId, port, statusMessage.StatusMessage.SubDeviceId);
            SaveStatusMessage(rdmModelManager.RunTimeModel.GetTopologyElement(id), port, statusMessage);
        }

        /// <summary>
        /// Records one status message under the StatusMessages child and updates the element's
        /// merged status. A null message is logged; a null element is ignored silently.
        /// </summary>
        internal static void SaveStatusMessage(RdmTopologyElement element, RdmPortDevice port, RdmStatusMessageWrapper statusMessage)
        {
            if (statusMessage == null)
            {
                _log.Error("SaveStatusMessage() called without status message");
                return;
            }

            if (element == null)
            {
                return;
            }

            var statusMessagesKey = RdmStaticDefs.StatusMessages;
            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.StatusMessages);
            // The existing StatusMessages child is reused so the history survives across calls;
            // only the first message creates it.
            var statusMessagesElement = element.GetElement(statusMessagesKey)
                ?? new RdmElement(DateTime.Now, statusMessagesKey, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

            // Finds the lowest free key "<StatusMessages> n", starting from 0. Example: with keys
            // 0, 1 and 3 present, the loop tries 0, 1 and 2 and stops at 2, since index is
            // incremented right after being formatted.
            var index = 0;
            string attributeKey;
            do
            {
                attributeKey = string.Format("{0} {1}", RdmStaticDefs.StatusMessages, index++);
            }
            while (statusMessagesElement.GetAttribute(attributeKey) != null);

            var statusMessageAttribute = new RdmStatusMessageAttribute(attributeKey, element.RdmRunTimeModel, statusMessagesElement, statusMessage, DateTime.Now);
            // A message equal to a stored one is not added again. IsDuplicateStatusMessage instead
            // bumps that entry's occurrence count and timestamp, so the free key found above goes
            // unused.
            if (!IsDuplicateStatusMessage(statusMessagesElement, statusMessageAttribute))
            {
                // Eviction runs before adding, so the element does not exceed
                // MaxStatusMessageCount after the add. A loop rather than a single removal brings
                // an element holding more than the cap back below it.
                while (statusMessagesElement.AttributeCount >= MaxStatusMessageCount)
                {
                    RemoveOldestStatusMsg(ref statusMessagesElement);
                }
                statusMessagesElement.AddAttribute(statusMessageAttribute);
            }
            // AddElement is called on both paths, so a newly created StatusMessages child is
            // attached to the topology element.
            element.AddElement(statusMessagesElement);

            // The merged status follows only the type of this latest message. A warning shows a
            // warning, an error shows an error, and any other type resets to OK, whatever older
            // stored messages were.
            switch (statusMessageAttribute.Value.StatusMessage.StatusType)
            {
                case RdmStatusMessageType.Warning:
                    element.MergeStatusFromDeviceError = RdmFilterStatusType.ShowWarning;
                    break;

                case RdmStatusMessageType.Error:
                    element.MergeStatusFromDeviceError = RdmFilterStatusType.ShowError;
                    break;

                default:
                    element.MergeStatusFromDeviceError = RdmFilterStatusType.ShowOk;
                    break;
            }
        }

        /// <summary>
        /// Handles a LockStateDescription response. The payload must be 1 to 33 bytes (one lock
        /// state id plus up to 32 description bytes), and the message PID must really be
        /// LockStateDescription.
        /// </summary>
        private static void ParseLockStateDescription(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize < 1 || messageStruct.PdlSize > 33)
            {
                _log.Error(string.Format("Package payload size is invalid from device Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                return;
            }

            if (messageStruct.ParameterId == RdmParameterId.LockStateDescription)
            {
                // The raw payload is mapped onto the struct, and SaveLockStateDescription then
                // builds the child element.
                var lockStateDescription = ByteConversion.ReadStructFromBytes<RdmRawLockStateDescription>(package.PayloadBytes);
                SaveLockStateDescription(element, lockStateDescription);
            }
        }

        /// <summary>
        /// Handles LOCK_STATE, which needs exactly 2 bytes: byte 0 is the current lock state and
        /// byte 1 the lock state count. Both go into the LockState child together with the
        /// design-time command class as its AccessibilityClass attribute.
        /// GetRdmAccessibilityClassFromRdmElement prefers that attribute over the dictionary.
        /// </summary>
        private static void ParseLockState(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                _log.Error("ParseLockstate called with wrong element");
                return;
            }

            if (package.PdlSize != 2)
            {
                _log.Error(string.Format("Pdl is invalid. Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                return;
            }

            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.LockState);
            var lockStateElement = element.GetElement(RdmStaticDefs.LockState)
                ?? new RdmElement(DateTime.Now, RdmStaticDefs.LockState, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

            var lockStateCount = package.PayloadBytes[1];
            // Only the state byte from the payload is used here; the second constructor argument
            // is passed as 0.
            var lockState = new RdmLockState(package.PayloadBytes[0], 0);
            lockStateElement.AddAttribute(new RdmLockStateEventAttribute(RdmStaticDefs.LockState, element.RdmRunTimeModel, lockStateElement, lockState, DateTime.Now));
            lockStateElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.CountKey, element.RdmRunTimeModel, lockStateElement, lockStateCount, DateTime.Now));
            lockStateElement.AddAttribute(new RdmAccessibilityClassAttribute(RdmStaticDefs.AccessibilityClassKey, element.RdmRunTimeModel, lockStateElement, wellKnownParameter.CommandClass, DateTime.Now));
            element.AddElement(lockStateElement);
        }

        /// <summary>
        /// Handles PERFORM_SELFTEST, which needs exactly one byte; the byte is cast to
        /// RdmSelfTestState and stored under the PerformSelftest child. A null element is ignored,
        /// and a wrong length is logged.
        /// </summary>
        private static void ParseSelfTest(RdmTopologyElement element, RdmResponse package)
        {
            if (element != null)
            {
                if (package.PdlSize == 1)
                {
                    var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.PerformSelftest);
                    var performSelftestElement = element.GetElement(RdmStaticDefs.PerformSelftest)
                        ?? new RdmElement(DateTime.Now, RdmStaticDefs.PerformSelftest, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                    // The cast accepts any byte, including values that are not named members of
                    // RdmSelfTestState.
                    var performSelftestState = (RdmSelfTestState)package.PayloadBytes[0];
                    performSelftestElement.AddAttribute(new RdmPerformSelfTestStateAttribute(RdmStaticDefs.PerformSelftest, element.RdmRunTimeModel, performSelftestElement, performSelftestState, DateTime.Now));
                    element.AddElement(performSelftestElement);
                }
                else
                {
                    _log.ErrorFormat("Pdl is invalid. Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0);
                }
            }
        }

        /// <summary>
        /// Splits the SUPPORTED_PARAMETERS payload into 16-bit words and hands them on as PIDs.
        /// </summary>
        private static void ParseSupportedParameters(RdmTopologyElement element, RdmResponse package)
        {
            var parameterList = RdmPropertyHandlerBase.ReadUnsignedWordList(package.PayloadBytes);
            ParseSupportedParameterByPid(element, parameterList.Cast<RdmParameterId>().ToList());
        }

        /// <summary>
        /// Adds each PID as a UInt16 attribute of the SupportedParameters child, keyed by
        /// GetSupportedParameterKey. It is called for SUPPORTED_PARAMETERS responses and from
        /// SaveDeviceInfo with the standard PIDs implied by DEVICE_INFO, so both sources merge into
        /// one child. A null element or an empty list changes nothing.
        /// </summary>
        private static void ParseSupportedParameterByPid(RdmTopologyElement element, ICollection<RdmParameterId> supportedParameters)
        {
            if (element == null)
            {
                return;
            }

            if (supportedParameters == null || !supportedParameters.Any())
            {
                return;
            }

            var supportedParametersElementName = RdmStaticDefs.SupportedParametersPrefix;
            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.SupportedParameters);
            var supportedParametersElement = element.GetElement(supportedParametersElementName)
                ?? new RdmElement(DateTime.Now, supportedParametersElementName, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

            foreach (var parameter in supportedParameters)
            {
                // PIDs that IsAttributeKnownInParentElement reports as known for this
                // manufacturer, model and software version are skipped and logged only at debug
                // level.
                if (IsAttributeKnownInParentElement(element, (ushort)parameter))
                {
                    _log.Debug(string.Format("Parameter {0} already known somewhere else from topology element {1}", parameter, element.Id.ToUniqueId()));
                    continue;
                }

                var attributeKey = RdmStaticDefs.GetSupportedParameterKey(parameter);
                supportedParametersElement.AddAttribute(new RdmUInt16Attribute(attributeKey, element.RdmRunTimeModel, supportedParametersElement, (ushort)parameter, DateTime.Now));
            }

            // The child is attached even when every PID was skipped, so a newly created
            // SupportedParameters element can end up with no attributes.
            element.AddElement(supportedParametersElement);
        }

        /// <summary>
        /// Element-based DEVICE_INFO handler. The size check lives in the package overload, and
        /// storing happens only when both the element and a parsed struct exist.
        /// </summary>
        private static void ParseDeviceInfo(RdmTopologyElement element, RdmResponse package)
        {
            var deviceInfo = ParseDeviceInfo(package);

            if (element != null && deviceInfo.HasValue)
            {
                SaveDeviceInfo(element, deviceInfo.Value);
            }
        }

        /// <summary>
        /// Handles LAMP_STATE, which needs exactly one byte. The raw byte is stored through
        /// SaveAttribute with the design-time bounds. DeviceReportedLampState is set only when the
        /// byte names a defined RdmLampState value, so an undefined byte leaves the previous state
        /// in place.
        /// </summary>
        private static void ParseLampState(RdmTopologyElement element, RdmResponse package)
        {
            if (((RdmMessage)package.MessageStruct).PdlSize != 1)
            {
                _log.Error("ParseLampState(): Package payload size is invalid");
                return;
            }

            byte lampState = package.PayloadBytes[0];
            var wellKnownParameterDefinition = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.LampState);
            RdmAttributeHelper.SaveAttribute(element, wellKnownParameterDefinition.CommandClass, lampState, DateTime.Now, RdmStaticDefs.LampState, wellKnownParameterDefinition.DefaultSchedulerPriority,
                          wellKnownParameterDefinition.Min, wellKnownParameterDefinition.Max);

            if (System.Enum.IsDefined(typeof(RdmLampState), lampState))
            {
                element.DeviceReportedLampState = (RdmLampState)lampState;
            }
        }

        /// <summary>
        /// Handles DMX_PERSONALITY, which needs exactly 2 bytes: byte 0 is the current personality
        /// and byte 1 the number of personalities. A mismatched PID returns silently.
        /// </summary>
        private static void ParseDmxPersonality(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize != 2)
            {
                _log.Error(string.Format("Package payload size is invalid from device: Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                return;
            }

            if (messageStruct.ParameterId != RdmParameterId.DmxPersonality)
            {
                return;
            }

            var currentPersonality = package.PayloadBytes[0];
            var maxPersonalities = package.PayloadBytes[1];

            ParseDmxPersonality(element, currentPersonality, maxPersonalities);
        }

        /// <summary>
        /// Stores the current personality and the personality count in the DmxPersonality child,
        /// together with the design-time command class. If the DeviceInfo child is present, its
        /// CurrentDmx512Personality and Dmx512PersonalitiesCount attributes are each passed in a
        /// one-item array to the matching new attribute.
        /// </summary>
        private static void ParseDmxPersonality(RdmTopologyElement element, byte currentPersonality, byte maxPersonalities)
        {
            if (element == null)
            {
                return;
            }

            var personalityElementIdentifaction = RdmStaticDefs.DmxPersonality;
            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.DmxPersonality);
            var personalityElement = element.GetElement(personalityElementIdentifaction)
                ?? new RdmElement(DateTime.Now, personalityElementIdentifaction, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

            // Both stay null when DeviceInfo or the attribute is missing, or when the attribute is
            // not a byte attribute; the arrays below then hold null.
            RdmByteAttribute dmxRangeMin = null;
            RdmByteAttribute dmxRangeMax = null;
            var infoElement = element.GetElement(RdmStaticDefs.DeviceInfo);
            if (infoElement != null)
            {
                dmxRangeMin = infoElement.GetAttribute(RdmStaticDefs.CurrentDmx512Personality) as RdmByteAttribute;
                dmxRangeMax = infoElement.GetAttribute(RdmStaticDefs.Dmx512PersonalitiesCount) as RdmByteAttribute;
            }

            personalityElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.CurrentDmx512Personality, element.RdmRunTimeModel, personalityElement, currentPersonality, DateTime.Now, false, new[] { dmxRangeMin }));
            personalityElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.CountKey, element.RdmRunTimeModel, personalityElement, maxPersonalities, DateTime.Now, false, new[] { dmxRangeMax }));
            personalityElement.AddAttribute(new RdmAccessibilityClassAttribute(RdmStaticDefs.AccessibilityClassKey, element.RdmRunTimeModel, personalityElement, wellKnownParameter.CommandClass, DateTime.Now));
            element.AddElement(personalityElement);
        }

        /// <summary>
        /// Handles DMX_PERSONALITY_DESCRIPTION, which takes 3 to 35 bytes: a personality index, a
        /// two-byte slot count and up to 32 description bytes. Each response builds a new child
        /// "&lt;PersonalityIndexKey&gt; &lt;index&gt;" holding the index, the slot count and the
        /// trimmed text, with the design-time priority of the message PID.
        /// </summary>
        private static void ParseDmxPersonalityDescription(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize < 3 || messageStruct.PdlSize > 35)//personality, DMX slot count + description length
            {
                _log.Error(string.Format("Package payload size is invalid from device Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                return;
            }

            if (messageStruct.ParameterId != RdmParameterId.DmxPersonalityDescription)
            {
                return;
            }

            var rawPersonalityDescription = ByteConversion.ReadStructFromBytes<RdmRawPersonalityDescription>(package.PayloadBytes);
            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(messageStruct.ParameterId);

            var personalityElement = new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.PersonalityIndexKey, rawPersonalityDescription.PersonalityIndex), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);
            personalityElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.PersonalityIdKey, element.RdmRunTimeModel, personalityElement, rawPersonalityDescription.PersonalityIndex, DateTime.Now));
            personalityElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.Dmx512SlotsRequired, element.RdmRunTimeModel, personalityElement, rawPersonalityDescription.DmxSlotCount, DateTime.Now));
            personalityElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.Value, element.RdmRunTimeModel, personalityElement, ByteConversion.ByteArrayToString(rawPersonalityDescription.PersonalityDescription).Trim(), DateTime.Now));
            element.AddElement(personalityElement);
        }

        /// <summary>
        /// Handles SLOT_INFO, whose payload is a run of 5-byte records, at least 5 and at most 230
        /// bytes long. Each record goes to a child "&lt;SlotInfo&gt; &lt;offset&gt;", reused if
        /// present, that holds the offset, slot type and label id.
        /// </summary>
        private static void ParseSlotInfo(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            if (package.PdlSize < 5 || package.PdlSize > 230)//slotInfoStruct is 5 byte long
            {
                _log.Error(string.Format("Package payload size is invalid from device: Manufacturer: {0}, Device: {1}", element.Id.ManufacturerId, element.Id.DeviceId));
                return;
            }

            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.SlotInfo);
            // The loop steps through whole records only. With PdlSize 12 it reads records at 0 and
            // 5 and stops because 10 > 7, so the 2 trailing bytes are ignored.
            for (var currentSlot = 0; currentSlot <= package.PdlSize - 5; currentSlot += 5)
            {
                var slotInfo = ByteConversion.ReadStructFromBytes<RdmRawSlotInfo>(ByteConversion.SubArray(package.PayloadBytes, currentSlot, 5));
                // Records with the same offset update the same child, so repeated responses
                // refresh it rather than add a second one.
                var personalityElement = element.GetElement(string.Format("{0} {1}", RdmStaticDefs.SlotInfo, slotInfo.slotOffset))
                    ?? new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.SlotInfo, slotInfo.slotOffset), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);
                personalityElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.SlotOffset, element.RdmRunTimeModel, personalityElement, slotInfo.slotOffset, DateTime.Now));
                personalityElement.AddAttribute(new RdmSlotTypeAttribute(RdmStaticDefs.SlotType, element.RdmRunTimeModel, personalityElement, slotInfo.slotType, DateTime.Now));
                personalityElement.AddAttribute(new RdmSlotLabelIdAttribute(RdmStaticDefs.SlotLabelId, element.RdmRunTimeModel, personalityElement, slotInfo.slotLabelID, DateTime.Now));
                element.AddElement(personalityElement);
            }
        }

        /// <summary>
        /// Handles SLOT_DESCRIPTION, which takes 2 to 34 bytes: a two-byte slot number followed by
        /// up to 32 description bytes. Both are stored in a child "&lt;SlotDescription&gt;
        /// &lt;slot&gt;".
        /// </summary>
        private static void ParseSlotDescription(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }


            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize < 2 || messageStruct.PdlSize > 34)//2 slot number, 32 description
            {
                _log.Error(string.Format("Package payload size is invalid from device Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                return;
            }

            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(messageStruct.ParameterId);
            // The slot number is built from the first two payload bytes through
            // ByteConversion.ToUInt16, the same conversion ParseProductDetailIdList uses for its
            // ids.
            var slotNumber = ByteConversion.ToUInt16(new byte[] { package.PayloadBytes[0], package.PayloadBytes[1] }, 0);
            // The description takes every byte after the slot number; with PdlSize 2 it is built
            // from an empty array. Unlike the other descriptions here, it is not trimmed.
            var description = ByteConversion.ByteArrayToString(ByteConversion.SubArray(package.PayloadBytes, 2, package.PdlSize - 2));
            var slotElement = element.GetElement(string.Format("{0} {1}", RdmStaticDefs.SlotDescription, slotNumber))
                ?? new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.SlotDescription, slotNumber), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);
            slotElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.SlotNumberKey, element.RdmRunTimeModel, slotElement, slotNumber, DateTime.Now));
            slotElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.Value, element.RdmRunTimeModel, slotElement, description, DateTime.Now));
            element.AddElement(slotElement);
        }

        /// <summary>
        /// Handles DEFAULT_SLOT_VALUE, a run of 3-byte records (a 16-bit offset and a one-byte
        /// value) between 3 and 231 bytes long. Each record updates the child
        /// "&lt;SlotDefaultValue&gt; &lt;offset&gt;".
        /// </summary>
        private static void ParseDefaultSlotValue(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            if (package.PdlSize < 3 || package.PdlSize > 231)//DmxSlotDefaultStruct is 3 byte long
            {
                _log.Error(string.Format("Package payload size is invalid from device Manufacturer: {0}, Device: {1}", element.Id.ManufacturerId, element.Id.DeviceId));
                return;
            }

            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.DefaultSlotValue);
            // Example: PdlSize 9 gives records at 0, 3 and 6. With PdlSize 10 the last byte is
            // ignored, because the next start, 9, exceeds 7.
            for (var currentSlot = 0; currentSlot <= package.PdlSize - 3; currentSlot += 3)
            {
                var slotDefaultValue = ByteConversion.ReadStructFromBytes<RdmRawDmxSlotValue>(ByteConversion.SubArray(package.PayloadBytes, currentSlot, 3));
                var slotElement = element.GetElement(string.Format("{0} {1}", RdmStaticDefs.SlotDefaultValue, slotDefaultValue.slotOffset))
                    ?? new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.SlotDefaultValue, slotDefaultValue.slotOffset), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);
                slotElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.SlotOffset, element.RdmRunTimeModel, slotElement, slotDefaultValue.slotOffset, DateTime.Now));
                slotElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.SlotDefaultValue, element.RdmRunTimeModel, slotElement, slotDefaultValue.defaultSlotValue, DateTime.Now));
                element.AddElement(slotElement);
            }
        }

        /// <summary>
        /// Handles SELF_TEST_DESCRIPTION: byte 0 is the self-test id, and bytes 1 onward, up to 32,
        /// are the description. A length of 1 gives an empty description. The child
        /// "&lt;SelfTestKey&gt; &lt;id&gt;" is reused for repeated responses about the same test.
        /// </summary>
        private static void ParseSelfTestElement(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            if (package.PdlSize < 1 || package.PdlSize > 33)//1 self-test-id, 0-32 description
            {
                _log.Error(string.Format("Package payload size is invalid from device Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                return;
            }

            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.SelfTestDescription);
            var selfTestElement = element.GetElement(string.Format("{0} {1}", RdmStaticDefs.SelfTestKey, package.PayloadBytes[0]))
                ?? new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.SelfTestKey, package.PayloadBytes[0]), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);
            var description = ByteConversion.ByteArrayToString(ByteConversion.SubArray(package.PayloadBytes, 1, package.PdlSize - 1)).Trim();
            selfTestElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.SelfTestIdKey, element.RdmRunTimeModel, selfTestElement, package.PayloadBytes[0], DateTime.Now));
            selfTestElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.Value, element.RdmRunTimeModel, selfTestElement, description, DateTime.Now));
            element.AddElement(selfTestElement);
        }

        /// <summary>
        /// Handles PRESET_PLAYBACK, which needs exactly 3 bytes mapped onto RdmPresetPlayback. The
        /// value is stored with the design-time command class as its AccessibilityClass attribute.
        /// </summary>
        private static void ParsePresetPlayback(RdmTopologyElement element, RdmResponse package)
        {
            if (package.PdlSize == 3)
            {
                if (element != null)
                {
                    var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.PresetPlayback);
                    var presetPlaybackElementIdentification = RdmStaticDefs.PresetPlayback;
                    var presetPlaybackElement = element.GetElement(presetPlaybackElementIdentification)
                        ?? new RdmElement(DateTime.Now, presetPlaybackElementIdentification, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                    var presetPlayback = ByteConversion.ReadStructFromBytes<RdmPresetPlayback>(package.PayloadBytes);
                    presetPlaybackElement.AddAttribute(new RdmPresetPlaybackEventAttribute(presetPlaybackElementIdentification, element.RdmRunTimeModel, presetPlaybackElement, presetPlayback, DateTime.Now));
                    presetPlaybackElement.AddAttribute(new RdmAccessibilityClassAttribute(RdmStaticDefs.AccessibilityClassKey, element.RdmRunTimeModel, presetPlaybackElement, wellKnownParameter.CommandClass, DateTime.Now));
                    element.AddElement(presetPlaybackElement);
                }
                else
                {
                    _log.Error("ParsePresetPlayback() - element is null");
                }
            }
            else
            {
                _log.Error(string.Format("Package payload size is invalid. Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
            }
        }

        /// <summary>
        /// Converts the device clock struct into a DateTime by clamping each field into a range
        /// DateTime accepts, so bad device values do not make the constructor throw. Year is held
        /// within DateTime's year range (year 0 becomes 1), month within 1 to 12, hour within 0 to
        /// 23, and minute and second within 0 to 59.
        /// </summary>
        private static DateTime GetDateTimeFromNativeStruct(RdmRawRdmRealTimeClock clock)
        {
            //validate date and time values prevent exception that may occour on invalid device return values
            clock.Year = (ushort)(Math.Max(clock.Year, DateTime.MinValue.Year)); //use MinValue as low cond.
            clock.Year = (ushort)(Math.Min(clock.Year, DateTime.MaxValue.Year)); //use MaxValue as hight cond.
            clock.Month = (byte)(Math.Max(clock.Month, DateTime.MinValue.Month));
            clock.Month = (byte)(Math.Min(clock.Month, DateTime.MaxValue.Month));
            clock.Day = (byte)(Math.Max(clock.Day, DateTime.MinValue.Day));
            clock.Day = (byte)(Math.Min(clock.Day, DateTime.MaxValue.Day));
            // Day is clamped a second time to the length of the already clamped month. Day 31 in
            // month 2 of a non-leap year becomes 28, and month 0 with day 0 becomes day 1 of month
            // 1.
            clock.Day = (byte)(Math.Min(clock.Day, DateTime.DaysInMonth(clock.Year, clock.Month)));
            clock.Hour = (byte)(Math.Max(clock.Hour, DateTime.MinValue.Hour));
            clock.Hour = (byte)(Math.Min(clock.Hour, DateTime.MaxValue.Hour));
            clock.Minute = (byte)(Math.Max(clock.Minute, DateTime.MinValue.Minute));
            clock.Minute = (byte)(Math.Min(clock.Minute, DateTime.MaxValue.Minute));
            clock.Second = (byte)(Math.Max(clock.Second, DateTime.MinValue.Second));
            clock.Second = (byte)(Math.Min(clock.Second, DateTime.MaxValue.Second));
            return new DateTime(clock.Year, clock.Month, clock.Day, clock.Hour, clock.Minute, clock.Second);
        }

        /// <summary>
        /// Handles REAL_TIME_CLOCK, which needs exactly 7 bytes. Out-of-range fields are logged,
        /// but storing continues with the clamped value from GetDateTimeFromNativeStruct, so a
        /// value is stored even then.
        /// </summary>
        private static void ParseRealTimeClock(RdmTopologyElement element, RdmResponse package)
        {
            if (package.PdlSize == 7)
            {
                if (element != null)
                {
                    var rawDatetime = ByteConversion.ReadStructFromBytes<RdmRawRdmRealTimeClock>(package.PayloadBytes);
                    if (rawDatetime.Month < 1 || rawDatetime.Month > 12
                        || rawDatetime.Day < 1 || rawDatetime.Day > 31
                        || rawDatetime.Hour > 23 || rawDatetime.Minute > 59 || rawDatetime.Second > 59)
                    {
                        _log.Error(string.Format("Datetime is invalid. Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                    }
                    var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.RealTimeClock);
                    var realTimeClockIdentification = RdmStaticDefs.RealTimeClock;
                    var realTimeClock = element.GetElement(realTimeClockIdentification)
                        ?? new RdmElement(DateTime.Now, realTimeClockIdentification, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                    var datetime = GetDateTimeFromNativeStruct(rawDatetime);
                    realTimeClock.AddAttribute(new RdmDateTimeAttribute(realTimeClockIdentification, element.RdmRunTimeModel, realTimeClock, datetime, DateTime.Now));
                    realTimeClock.AddAttribute(new RdmAccessibilityClassAttribute(RdmStaticDefs.AccessibilityClassKey, element.RdmRunTimeModel, realTimeClock, wellKnownParameter.CommandClass, DateTime.Now));
                    element.AddElement(realTimeClock);
                }
                else
                {
                    _log.Error("ParseRealTimeClock() - element is null");
                }
            }
            else
            {
                _log.Error("ParseRealTimeClock() - Package payload size is invalid.");
            }
        }

        /// <summary>
        /// Handles LANGUAGE, which needs exactly two bytes. They become a two-character string
        /// stored under CurrentLanguageKey, together with the AccessibilityClass attribute.
        /// </summary>
        private static void ParseLanguage(RdmTopologyElement element, RdmResponse package)
        {
            if (package.PdlSize == 2)
            {
                if (element != null)
                {
                    var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.Language);
                    var languageElementIdentification = RdmStaticDefs.Language;
                    var languageElement = element.GetElement(languageElementIdentification)
                        ?? new RdmElement(DateTime.Now, languageElementIdentification, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                    var language = ByteConversion.ByteArrayToString(new[] { package.PayloadBytes[0], package.PayloadBytes[1] });
                    languageElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.CurrentLanguageKey, element.RdmRunTimeModel, languageElement, language, DateTime.Now));
                    languageElement.AddAttribute(new RdmAccessibilityClassAttribute(RdmStaticDefs.AccessibilityClassKey, element.RdmRunTimeModel, languageElement, wellKnownParameter.CommandClass, DateTime.Now));
                    element.AddElement(languageElement);
                }
                else
                {
                    _log.Error("ParseLanguage() - element is null");
                }
            }
            else
            {
                _log.Error("ParseLanguage() - Package payload size is invalid.");
            }
        }

        /// <summary>
        /// Handles PRODUCT_DETAIL_ID_LIST, which takes 2 to 12 bytes, that is one to six 16-bit
        /// ids. Each id becomes an attribute "&lt;ProductDetailId&gt; &lt;id&gt;", keyed by its
        /// numeric value.
        /// </summary>
        private static void ParseProductDetailIdList(RdmTopologyElement element, RdmResponse package)
        {
            if (package.PdlSize >= 2 && package.PdlSize <= 12) //min 1 detail/max 6 details
            {
                var productCategoryKey = RdmStaticDefs.ProductDetailIdList;
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.ProductDetailIdList);
                var productCategoryElement = element.GetElement(productCategoryKey)
                    ?? new RdmElement(DateTime.Now, productCategoryKey, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                // Example: PdlSize 6 reads ids at offsets 0, 2 and 4. An odd length such as 7
                // ignores the last byte, because 6 > 5.
                for (int i = 0; i <= package.PdlSize - 2; i += 2)//step = 2 for 2 byte ID
                {
                    uint productDetailId = ByteConversion.ToUInt16(new[] { package.PayloadBytes[i], package.PayloadBytes[i + 1] }, 0);
                    // The value is narrowed to ushort and cast to the enum without checking that
                    // it names a defined member.
                    var productDetail = (RdmProductCategoryDetail)(ushort)productDetailId;
                    var productDetailIdAttribute = new RdmProductCategoryDetailAttribute(string.Format("{0} {1}", RdmStaticDefs.ProductDetailId, productDetailId), element.RdmRunTimeModel, productCategoryElement, productDetail, DateTime.Now);
                    productCategoryElement.AddAttribute(productDetailIdAttribute);
                }

                element.AddElement(productCategoryElement);
            }
            else
            {
                _log.Error(string.Format("Pdl is invalid. Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
            }
        }

        /// <summary>
        /// Handles LANGUAGE_CAPABILITIES, which takes 2 to 230 bytes of two-character codes. Each
        /// code becomes an attribute keyed Language plus the code with no space between; a code
        /// "xy" gives the key Language + "xy".
        /// </summary>
        private static void ParseLanguageCapabilitiesElement(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            if (package.PdlSize >= 2 && package.PdlSize <= 230)//pdl- Language is 2 byte long
            {
                var languageCapabilitiesElement = RdmStaticDefs.LanguageCapabilities;
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.LanguageCapabilities);
                var languages = element.GetElement(languageCapabilitiesElement)
                    ?? new RdmElement(DateTime.Now, languageCapabilitiesElement, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                // Example: PdlSize 4 yields two codes from offsets 0 and 2; a trailing odd byte is
                // ignored.
                for (int i = 0; i <= package.PdlSize - 2; i += 2)//step = 2 for 2 byte languages
                {
                    var language = ByteConversion.ByteArrayToString(new[] { package.PayloadBytes[i], package.PayloadBytes[i + 1] });
                    languages.AddAttribute(new RdmStringAttribute(RdmStaticDefs.Language + language, element.RdmRunTimeModel, languages, language, DateTime.Now));
                    element.AddElement(languages);
                }
            }
            else
            {
                _log.Error("ParseLanguageCapabilities() - Pdl is invalid.");
            }
        }

        /// <summary>
        /// Handles SENSOR_DEFINITION, which takes 13 to 45 bytes: fixed fields followed by up to 32
        /// description bytes. Each response builds a new child "&lt;SensorDefinitionPrefix&gt;
        /// &lt;sensor&gt;" with type, unit, prefix, range and normal bounds.
        /// IsSensorValueOutOfRange later reads the normal bounds from this child.
        /// </summary>
        private static void ParseSensorDefinition(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            if (package.PdlSize >= 13 && package.PdlSize <= 45)
            {
                var sensorDefinition = ByteConversion.ReadStructFromBytes<RdmRawSensorDefinition>(package.PayloadBytes);
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.SensorDefinition);
                var sensorDefinitionElement = new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.SensorDefinitionPrefix, sensorDefinition.SensorNumber), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                sensorDefinitionElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.SensorDefinitionNumberKey, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorNumber, DateTime.Now));

                sensorDefinitionElement.AddAttribute(new RdmSensorTypeAttribute(RdmStaticDefs.Type, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorType, DateTime.Now));
                sensorDefinitionElement.AddAttribute(new RdmSensorUnitAttribute(RdmStaticDefs.Unit, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorUnit, DateTime.Now));
                sensorDefinitionElement.AddAttribute(new RdmPrefixAttribute(RdmStaticDefs.Prefix, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorPrefix, DateTime.Now));
                // Range and normal bounds are signed 16-bit values, the same type as the present
                // value they are compared with.
                sensorDefinitionElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.RangeMinimumValue, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorRangeMin, DateTime.Now));
                sensorDefinitionElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.RangeMaximumValue, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorRangeMax, DateTime.Now));
                sensorDefinitionElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.NormalMinimumValue, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorNormalMin, DateTime.Now));
                sensorDefinitionElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.NormalMaximumValue, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorNormalMax, DateTime.Now));
                sensorDefinitionElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.RecordSensors, element.RdmRunTimeModel, sensorDefinitionElement, sensorDefinition.SensorSupported, DateTime.Now));
                sensorDefinitionElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.Value, element.RdmRunTimeModel, sensorDefinitionElement, ByteConversion.ByteArrayToString(sensorDefinition.Description), DateTime.Now));

                element.AddElement(sensorDefinitionElement);
            }
            else
            {
                _log.Error("ParseSensorDefinition() - Pdl is invalid.");
            }
        }

        /// <summary>
        /// Handles SENSOR_VALUE, which needs exactly 9 bytes: the sensor number and four signed
        /// 16-bit readings (present, lowest, highest, recorded). They are stored in the child
        /// "&lt;SensorValuePrefix&gt; &lt;sensor&gt;", and the element's merged status is then
        /// recomputed from the sensor ranges.
        /// </summary>
        private static void ParseSensorValue(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            if (package.PdlSize == 9)
            {
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.SensorValue);
                var rawSensorValue = ByteConversion.ReadStructFromBytes<RdmRawSensorValue>(package.PayloadBytes);
                var sensorValueElement = element.GetElement(string.Format("{0} {1}", RdmStaticDefs.SensorValuePrefix, rawSensorValue.SensorNumber))
                    ?? new RdmElement(DateTime.Now, string.Format("{0} {1}", RdmStaticDefs.SensorValuePrefix, rawSensorValue.SensorNumber), wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                sensorValueElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.SensorId, element.RdmRunTimeModel, sensorValueElement, rawSensorValue.SensorNumber, DateTime.Now, true));
                sensorValueElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.PresentValue, element.RdmRunTimeModel, sensorValueElement, rawSensorValue.SensorValuePresent, DateTime.Now));
                sensorValueElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.LowestDetectedValue, element.RdmRunTimeModel, sensorValueElement, rawSensorValue.SensorValueLowest, DateTime.Now));
                sensorValueElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.HighestDetectedValue, element.RdmRunTimeModel, sensorValueElement, rawSensorValue.SensorValueHighest, DateTime.Now));
                sensorValueElement.AddAttribute(new RdmInt16Attribute(RdmStaticDefs.RecordedValue, element.RdmRunTimeModel, sensorValueElement, rawSensorValue.SensorValueRecorded, DateTime.Now));

                // The child is attached before the range checks, so HasSensorWarning, which reads
                // stored present values, also sees this reading.
                element.AddElement(sensorValueElement);
                // A present value outside the stored normal range sets a warning at once.
                // Otherwise all sensors 0 to SensorCount - 1 are checked, so the warning clears
                // only when no stored present value is out of range. Example: with normal -10 to
                // 50, a present value of 60 gives a warning, while 50 does not, since the bounds
                // are inclusive.
                if (IsSensorValueOutOfRange(element, rawSensorValue.SensorNumber, rawSensorValue.SensorValuePresent))
                {
                    element.MergeStatusFromDeviceError = RdmFilterStatusType.ShowWarning;
                    return;
                }
                element.MergeStatusFromDeviceError = HasSensorWarning(element) ? RdmFilterStatusType.ShowWarning : RdmFilterStatusType.ShowOk;
            }
            else
            {
                _log.Error(string.Format("Pdl is invalid. Manufacturer: {0}, Device: {1}, SubDeviceIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
            }
        }

        /// <summary>
        /// Handles PROXIED_DEVICE_COUNT, which needs exactly 3 bytes mapped onto
        /// RdmRawProxiedDevices. Only its DeviceCount is stored, in the ProxiedDeviceCount child.
        /// </summary>
        private static void ParseProxiedDeviceCount(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            //PDL must be 3
            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize != 3)
            {
                _log.Error(string.Format("Package payload size is invalid from device Manufacturer: {0}, Device: {1}", element.Id.ManufacturerId, element.Id.DeviceId));
                return;
            }

            var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.ProxiedDeviceCount);
            var proxiedDeviceCountElement = element.GetElement(RdmStaticDefs.ProxiedDeviceCount)
                ?? new RdmElement(DateTime.Now, RdmStaticDefs.ProxiedDeviceCount, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

            //ParseData to device count struct:
            var proxiedDeviceCount = ByteConversion.ReadStructFromBytes<RdmRawProxiedDevices>(package.PayloadBytes);
            proxiedDeviceCountElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.ProxiedDeviceCount, element.RdmRunTimeModel, proxiedDeviceCountElement, proxiedDeviceCount.DeviceCount, DateTime.Now));
            element.AddElement(proxiedDeviceCountElement);
        }

        /// <summary>
        /// Handles PROXIED_DEVICES, whose payload is a list of 6-byte unique ids, at most 228 bytes
        /// (38 ids). Each id becomes the attribute "&lt;DeviceKey&gt; n", with n counting from 1.
        /// </summary>
        private static void ParseProxiedDevices(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            {
                var pdlSize = package.PdlSize;
                // The length must be a whole number of ids: 0 passes and adds no attributes, 12
                // gives two ids, and 13 is logged and rejected.
                if (pdlSize > 228 || pdlSize % 6 != 0)//0-228 slots per device info segment
                {
                    _log.Error("ParseProxiedDevices() - Package payload size is invalid.");
                    return;
                }

                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.ProxiedDevices);
                var proxiedDevicesElementIdentification = RdmStaticDefs.ProxiedDevices;
                var proxiedDevicesElement = element.GetElement(proxiedDevicesElementIdentification)
                    ?? new RdmElement(DateTime.Now, proxiedDevicesElementIdentification, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                for (int x = 0; x < pdlSize / 6; x++)
                {
                    var data = ByteConversion.SubArray(package.PayloadBytes, x * 6, 6);
                    var device = new RdmUniqueId(ByteConversion.ReadStructFromBytes<RdmRawUniqueId>(data));
                    proxiedDevicesElement.AddAttribute(new RdmUniqueIdAttribute(string.Format("{0} {1}", RdmStaticDefs.DeviceKey, x + 1), element.RdmRunTimeModel, proxiedDevicesElement, device, DateTime.Now));
                }

                element.AddElement(proxiedDevicesElement);
            }
        }

        /// <summary>
        /// Handles COMMS_STATUS, which needs exactly 6 bytes mapped onto RdmCommsStatus and stored
        /// as one attribute in the CommsStatus child.
        /// </summary>
        private static void ParseCommsStatus(RdmTopologyElement element, RdmResponse package)
        {
            if (element == null)
            {
                return;
            }

            if (package.PdlSize == 6)
            {
                var commsStatusIdentification = RdmStaticDefs.CommsStatus;
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.CommsStatus);
                var commsStatusElement = element.GetElement(commsStatusIdentification)
                    ?? new RdmElement(DateTime.Now, commsStatusIdentification, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                var commsStatus = ByteConversion.ReadStructFromBytes<RdmCommsStatus>(package.PayloadBytes);
                commsStatusElement.AddAttribute(new RdmCommsStatusAttribute(RdmStaticDefs.CommsStatus, element.RdmRunTimeModel, commsStatusElement, commsStatus, DateTime.Now));
                element.AddElement(commsStatusElement);
            }
            else
            {
                _log.Error("ParseCommsStatus() - Pdl is invalid.");
            }
        }

        /// <summary>
        /// Handles FACTORY_DEFAULTS, which needs one byte, stored as a boolean that is true for any
        /// non-zero value. The PID must be well known so that its identifier and design-time entry
        /// exist; otherwise the response is logged.
        /// </summary>
        private static void ParseFactoryDefaults(RdmTopologyElement element, RdmResponse package)
        {
            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize == 1 && messageStruct.ParameterId.IsWellKnownRdmParameterId())
            {
                var identifier = RdmStaticDefs.GetIdentifierByPid(messageStruct.ParameterId);
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(messageStruct.ParameterId);
                RdmAttributeHelper.SaveAttribute(element, wellKnownParameter.CommandClass, package.PayloadBytes[0] != 0, DateTime.Now, identifier, wellKnownParameter.DefaultSchedulerPriority);
            }
            else
            {
                _log.Error("Picked up a false response. Message PID does not match the requested PID");
            }
        }

        /// <summary>
        /// Generic handler for well-known PIDs whose value is one unsigned byte. The value is saved
        /// under the PID's identifier with the design-time priority and min/max; any other length
        /// is logged.
        /// </summary>
        private static void ParseUnsignedByte(RdmTopologyElement element, RdmResponse package)
        {
            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize == 1 && messageStruct.ParameterId.IsWellKnownRdmParameterId())
            {
                var identifier = RdmStaticDefs.GetIdentifierByPid(messageStruct.ParameterId);
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(messageStruct.ParameterId);
                RdmAttributeHelper.SaveAttribute(element, wellKnownParameter.CommandClass, package.PayloadBytes[0], DateTime.Now, identifier, wellKnownParameter.DefaultSchedulerPriority,
                              wellKnownParameter.Min, wellKnownParameter.Max);
                return;
            }
            _log.Error("ParseLampState(): Package payload size is invalid");
        }

        /// <summary>
        /// Generic handler for well-known 32-bit unsigned values such as hours, strikes, power
        /// cycles and the boot software version id; it needs exactly 4 bytes.
        /// </summary>
        private static void ParseUnsignedDword(RdmTopologyElement element, RdmResponse package)
        {
            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize == 4 && messageStruct.ParameterId.IsWellKnownRdmParameterId())
            {
                var identifier = RdmStaticDefs.GetIdentifierByPid(messageStruct.ParameterId);
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(messageStruct.ParameterId);
                RdmAttributeHelper.SaveAttribute(element, wellKnownParameter.CommandClass, ByteConversion.ToUInt32(package.PayloadBytes, 0), DateTime.Now, identifier, wellKnownParameter.DefaultSchedulerPriority,
                              wellKnownParameter.Min, wellKnownParameter.Max);
                return;
            }
            _log.Error("ParseUnsignedDword(): Package payload size is invalid");
        }

        /// <summary>
        /// Generic handler for well-known 16-bit unsigned values such as the DMX start address; it
        /// needs exactly 2 bytes.
        /// </summary>
        private static void ParseUnsignedWord(RdmTopologyElement element, RdmResponse package)
        {
            var messageStruct = (RdmMessage)package.MessageStruct;
            if (messageStruct.PdlSize == 2 && messageStruct.ParameterId.IsWellKnownRdmParameterId())
            {
                var identifier = RdmStaticDefs.GetIdentifierByPid(messageStruct.ParameterId);
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(messageStruct.ParameterId);
                RdmAttributeHelper.SaveAttribute(element, wellKnownParameter.CommandClass, ByteConversion.ToUInt16(package.PayloadBytes, 0), DateTime.Now, identifier, wellKnownParameter.DefaultSchedulerPriority,
                              wellKnownParameter.Min, wellKnownParameter.Max);
                return;
            }
            _log.Error("ParseUnsignedWord(): Package payload size is invalid");
        }

        /// <summary>
        /// Stores a text label of up to 32 bytes under the identifier of a well-known PID. Longer
        /// payloads, and PIDs that are not well known, fall through to the error log.
        /// </summary>
        private static void ParseLabel(RdmTopologyElement element, RdmResponse package)
        {
            if (package.PdlSize <= 32)
            {
                var messageStruct = (RdmMessage)package.MessageStruct;
                var label = ByteConversion.ByteArrayToString(package.PayloadBytes);
                if (RdmParameterIdExtenstions.IsWellKnownRdmParameterId(messageStruct.ParameterId))
                {
                    var key = RdmStaticDefs.GetIdentifierByPid(messageStruct.ParameterId);
                    var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(messageStruct.ParameterId);
                    RdmAttributeHelper.SaveAttribute(element, wellKnownParameter.CommandClass, label, DateTime.Now, key, wellKnownParameter.DefaultSchedulerPriority);
                    return;
                }
            }
            _log.Error("Invalid label with payload size " + package.PdlSize.ToString());
        }

        /// <summary>
        /// Builds a DeviceInfo child from the parsed struct and derives supported PIDs from it. A
        /// null element does nothing.
        /// </summary>
        internal static void SaveDeviceInfo(RdmTopologyElement element, RdmRawDeviceInfo deviceInfo)
        {
            if (element != null)
            {
                var wellKnownParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.DeviceInfo);

                // Unlike most parsers, there is no GetElement lookup first; each call builds a new
                // DeviceInfo element and passes it to AddElement at the end.
                var infoElement = new RdmElement(DateTime.Now, RdmStaticDefs.DeviceInfo, wellKnownParameter.DefaultSchedulerPriority, element.RdmRunTimeModel, element);

                // Created before the other attributes because the same object is also passed to
                // SaveAttribute below for the stand-alone DMX start address. It is added to
                // infoElement later, after the personality attributes.
                var dmxStartAddressAttribute = new RdmUInt16Attribute(RdmStaticDefs.DmxStartAddress, element.RdmRunTimeModel, infoElement, deviceInfo.DmxStartAddress, DateTime.Now);
                infoElement.AddAttribute(new RdmVersionAttribute(RdmStaticDefs.ProtocolVersion, element.RdmRunTimeModel, infoElement, deviceInfo.ProtocolVersion, DateTime.Now));
                infoElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.DeviceModelID, element.RdmRunTimeModel, infoElement, deviceInfo.DeviceModelId, DateTime.Now));
                // The category is cast to RdmProductCategory without a range check.
                infoElement.AddAttribute(new RdmProductCategoryAttribute(RdmStaticDefs.ProductCategory, element.RdmRunTimeModel, infoElement, (RdmProductCategory)deviceInfo.ProductCategory, DateTime.Now));
                infoElement.AddAttribute(new RdmUInt32Attribute(RdmStaticDefs.SoftwareVersionID, element.RdmRunTimeModel, infoElement, deviceInfo.SoftwareVersionId, DateTime.Now));
                infoElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.Dmx512Footprint, element.RdmRunTimeModel, infoElement, deviceInfo.DmxFootprint, DateTime.Now));
                infoElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.CurrentDmx512Personality, element.RdmRunTimeModel, infoElement, deviceInfo.CurrentPersonality, DateTime.Now));
                infoElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.Dmx512PersonalitiesCount, element.RdmRunTimeModel, infoElement, deviceInfo.PersonalityCount, DateTime.Now));
                infoElement.AddAttribute(dmxStartAddressAttribute);
                infoElement.AddAttribute(new RdmUInt16Attribute(RdmStaticDefs.SubDeviceCount, element.RdmRunTimeModel, infoElement, deviceInfo.SubDeviceCount, DateTime.Now));
                infoElement.AddAttribute(new RdmByteAttribute(RdmStaticDefs.SensorCount, element.RdmRunTimeModel, infoElement, deviceInfo.SensorCount, DateTime.Now));

                // Every device info implies these PIDs. They are merged into SupportedParameters
                // even when the device did not list them, unless they are filtered as known.
                var stdParams = new List<RdmParameterId> { RdmParameterId.SoftwareVersionLabel, RdmParameterId.IdentifyDevice };
                // A footprint of 0 means no DMX slots, so no DMX start address attribute is saved
                // and the PID is not added.
                if (deviceInfo.DmxFootprint > 0)//only devices using DMX will have this parameter
                {
                    var dmxParameter = element.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.DmxStartAddress);
                    // Saves the start address as its own attribute with the design-time bounds,
                    // passing the DeviceInfo start address attribute in a one-item array.
                    RdmAttributeHelper.SaveAttribute(element, dmxParameter.CommandClass, deviceInfo.DmxStartAddress, DateTime.Now, RdmStaticDefs.DmxStartAddress, dmxParameter.DefaultSchedulerPriority, dmxParameter.Min, dmxParameter.Max, RdmSensorPrefix.None, RdmSensorUnit.None, false, new[] { dmxStartAddressAttribute });
                    stdParams.Add(RdmParameterId.DmxStartAddress);
                }
                // Merges the implied PIDs through the same path as a SUPPORTED_PARAMETERS
                // response, including its known-parameter filter.
                ParseSupportedParameterByPid(element, stdParams);

                element.AddElement(infoElement);
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Returns the readable supported PIDs (the GetSupportedParameterList defaults) minus those
        /// in the case list below, for instance the sensor, slot, status, proxy and description
        /// PIDs. The result is a set, so order is not kept.
        /// </summary>
        internal static HashSet<RdmParameterId> GetSupportedParameterIdList(RdmModelElementId topologyElementId, RdmModelManager rdmModelManager)
        {
            var supportedParameterIds = GetSupportedParameterIds(topologyElementId, rdmModelManager);
            var parameterSet = new HashSet<RdmParameterId>();

            for (var x = 0; x < supportedParameterIds.Count; x++)
            {
                // Remove Parameter which have to be fetched manually.
                var parameterId = supportedParameterIds[x];
                // Any PID in this case list is left out; every other readable PID is kept.
                switch (parameterId)
                {
                    case RdmParameterId.SensorDefinition:
                    case RdmParameterId.SensorValue:
                    case RdmParameterId.ProxiedDevices:
                    case RdmParameterId.QueuedMesssage:
                    case RdmParameterId.SlotInfo://get them only once (master)
                    case RdmParameterId.SlotDescription://get them only once (master)
                    case RdmParameterId.DefaultSlotValue://get them only once (master)
                    case RdmParameterId.StatusMessages:
                    case RdmParameterId.LockStateDescription:
                    case RdmParameterId.SupportedParameters:
                    case RdmParameterId.ParameterDescription:
                    case RdmParameterId.DeviceInfo:
                    case RdmParameterId.ProductDetailIdList://sent only after a supportedParameter request.
                    case RdmParameterId.LanguageCapabilities://sent only after a supportedParameter request (master).
                    case RdmParameterId.DmxStartAddress://only IDs, descriptions and infos
                        continue;

                    default:
                        {
                            parameterSet.Add(supportedParameterIds[x]);
                        }
                        break;
                }
            }

            return parameterSet;
        }

        /// <summary>
        /// Returns only the readable supported PIDs that fall in a fixed subset: sensors, proxies,
        /// queued and status messages, slots, product details and language capabilities. The subset
        /// overlaps the exclusions in GetSupportedParameterIdList but is smaller. DeviceInfo,
        /// SupportedParameters, ParameterDescription, LockStateDescription and DmxStartAddress
        /// appear in neither result.
        /// </summary>
        internal static List<RdmParameterId> GetSupportedParameterIdListModelElement(RdmModelElementId topologyElementId, RdmModelManager rdmModelManager)
        {
            var supportedParameters = GetSupportedParameterIds(topologyElementId, rdmModelManager);

            var parameterList = new List<RdmParameterId>();

            for (var x = 0; x < supportedParameters.Count; x++)
            {
                var parameterId = supportedParameters[x];
                switch (parameterId)
                {
                    case RdmParameterId.SensorDefinition:
                    case RdmParameterId.SensorValue:
                    case RdmParameterId.ProxiedDevices:
                    case RdmParameterId.QueuedMesssage:
                    case RdmParameterId.SlotInfo://get them only once (master)
                    case RdmParameterId.SlotDescription://get them only once (master)
                    case RdmParameterId.DefaultSlotValue://get them only once (master)
                    case RdmParameterId.StatusMessages:
                    case RdmParameterId.ProductDetailIdList://sent only after a supportedParameter request.
                    case RdmParameterId.LanguageCapabilities://sent only after a supportedParameter request (master).
                        // Parameters used to compute filter flags of model element
                        parameterList.Add(supportedParameters[x]);
                        break;
                    default:
                        break;
                }
            }

            return parameterList;
        }

        /// <summary>
        /// Stores a manufacturer-specific GET response by decoding the payload with the data type
        /// recorded in the PID's description element. That element, keyed by the
        /// manufacturer-specific prefix plus the decimal PID, must already exist; otherwise the
        /// response is logged and dropped. Without an AccessibilityClass attribute on it, nothing
        /// is stored.
        /// </summary>
        private static void SaveManSpecificAsync(RdmTopologyElement element, RdmResponse package)
        {
            var messageStruct = (RdmMessage)package.MessageStruct;
            // The decimal form of this value builds the description key; PID 32769 gives prefix +
            // "32769".
            var parameterIdValue = (ushort)messageStruct.ParameterId;

            if (element == null)
            {
                return;
            }

            // A PID with no description element cannot be decoded, since its data type is unknown.
            var parameterElement = element.GetElement(RdmStaticDefs.ManufacturerSpecificPrefix + parameterIdValue.ToString());
            if (parameterElement == null)
            {
                _log.Error(string.Format("The Package with the parameter {3} is unknown from ManId: {0}, DevId:{1}, SubDevIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0, RdmParameterIdExtenstions.ToFriendlyString(messageStruct.ParameterId)));
                return;
            }

            var dataTypeAttribute = parameterElement.GetAttribute(RdmStaticDefs.DataType) as RdmDataTypeAttribute;
            var minAttribute = parameterElement.GetAttribute(RdmStaticDefs.Min) as RdmComparableAttribute;
            var maxAttribute = parameterElement.GetAttribute(RdmStaticDefs.Max) as RdmComparableAttribute;
            //Get the right access Class
            var accessClass = parameterElement.GetAttribute(RdmStaticDefs.AccessibilityClassKey) as RdmAccessibilityClassAttribute;
            // These attributes are optional. A missing data type means NotDefined, a missing Min
            // or Max gives an open bound, and a missing Prefix is passed as -1.
            var sensorPrefix = parameterElement.GetAttribute(RdmStaticDefs.Prefix) as RdmByteAttribute;

            //Check accessibility of the value
            if (accessClass != null)
            {
                var dataType = RdmDataType.NotDefined;
                if (dataTypeAttribute != null)
                {
                    dataType = dataTypeAttribute.Value;
                }

                var valueName = RdmStaticDefs.CustomParameterValuePrefix;
                var resultAttributesList = new List<RdmAttributeBase>();
                var min = minAttribute == null ? null : minAttribute.Value;
                var max = maxAttribute == null ? null : maxAttribute.Value;
                // SaveManufacturerSpecificAttribute returns the element the decoded values go
                // into. It is called before the data type is examined, so it runs even for types
                // that end up storing nothing. The priority passed is the enum default.
                var dataElement = RdmAttributeHelper.SaveManufacturerSpecificAttribute(element, accessClass.Value, DateTime.Now,
                                                                    RdmStaticDefs.GetManufacturerSpecificIdentifierByPid(messageStruct.ParameterId),
                                                                    default(RdmParameterPriority), min, max, sensorPrefix == null ? -1 : sensorPrefix.Value);

                // Each numeric branch splits the whole payload into attributes "<prefix> n". For
                // UnsignedWord, PdlSize 6 gives n = 0, 1, 2 from bytes 0-1, 2-3 and 4-5; PdlSize 5
                // gives two values and ignores the last byte. Ascii and BitField keep the payload
                // as one attribute named by the prefix alone.
                switch (dataType)
                {
                    case RdmDataType.Ascii:
                        resultAttributesList.Add(new RdmStringAttribute(valueName, element.RdmRunTimeModel, dataElement, ByteConversion.ByteArrayToString(package.PayloadBytes), DateTime.Now));
                        break;
                    case RdmDataType.BitField:
                        resultAttributesList.Add(new RdmBitFieldAttribute(valueName, element.RdmRunTimeModel, dataElement, package.PayloadBytes, DateTime.Now));
                        break;
                    // NotDefined only warns; the empty list is still passed to AddAttribute below.
                    case RdmDataType.NotDefined:
                        _log.Warn(string.Format("Data type is not defined for element from ManId: {0}, DevId:{1}, SubDevIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                        break;
                    // Each byte is reinterpreted as signed; unchecked turns 0xFF into -1 rather
                    // than failing.
                    case RdmDataType.SignedByte:
                        for (var currentSlot = 0; currentSlot < package.PdlSize; currentSlot++)
                        {
                            resultAttributesList.Add(new RdmSByteAttribute(string.Format("{0} {1}", valueName, currentSlot), element.RdmRunTimeModel, dataElement, unchecked((sbyte)package.PayloadBytes[currentSlot]), DateTime.Now));
                        }
                        break;
                    case RdmDataType.SignedDword:
                        for (var currentSlot = 0; currentSlot < package.PdlSize / 4; currentSlot++)
                        {
                            resultAttributesList.Add(new RdmInt32Attribute(string.Format("{0} {1}", valueName, currentSlot), element.RdmRunTimeModel, dataElement, ByteConversion.ToInt32(ByteConversion.SubArray(package.PayloadBytes, currentSlot * 4, 4), 0), DateTime.Now));
                        }
                        break;
                    case RdmDataType.SignedWord:
                        for (var currentSlot = 0; currentSlot < package.PdlSize / 2; currentSlot++)
                        {
                            resultAttributesList.Add(new RdmInt16Attribute(string.Format("{0} {1}", valueName, currentSlot), element.RdmRunTimeModel, dataElement, ByteConversion.ToInt16(ByteConversion.SubArray(package.PayloadBytes, currentSlot * 2, 2), 0), DateTime.Now));
                        }
                        break;
                    case RdmDataType.UnsignedByte:
                        for (var currentSlot = 0; currentSlot < package.PdlSize; currentSlot++)
                        {
                            resultAttributesList.Add(new RdmByteAttribute(string.Format("{0} {1}", valueName, currentSlot), element.RdmRunTimeModel, dataElement, package.PayloadBytes[currentSlot], DateTime.Now));
                        }
                        break;
                    case RdmDataType.UnsignedDword:
                        for (var currentSlot = 0; currentSlot < package.PdlSize / 4; currentSlot++)
                        {
                            resultAttributesList.Add(new RdmUInt32Attribute(string.Format("{0} {1}", valueName, currentSlot), element.RdmRunTimeModel, dataElement, ByteConversion.ToUInt32(ByteConversion.SubArray(package.PayloadBytes, currentSlot * 4, 4), 0), DateTime.Now));
                        }
                        break;
                    case RdmDataType.UnsignedWord:
                        for (var currentSlot = 0; currentSlot < package.PdlSize / 2; currentSlot++)
                        {
                            resultAttributesList.Add(new RdmUInt16Attribute(string.Format("{0} {1}", valueName, currentSlot), element.RdmRunTimeModel, dataElement, ByteConversion.ToUInt16(ByteConversion.SubArray(package.PayloadBytes, currentSlot * 2, 2), 0), DateTime.Now));
                        }
                        break;
                    // Unknown data types return before AddAttribute, so none of the payload is
                    // stored.
                    default:
                        _log.Warn(string.Format("Unknown datatype from ManId: {0}, DevId:{1}, SubDevIndex: {2}", element.Id.ManufacturerId, element.Id.DeviceId, element.Id.SubDeviceIndex ?? 0));
                        return;
                }
                // All decoded values are added to the data element together as one list.
                dataElement.AddAttribute(resultAttributesList);
            }
        }

        /// <summary>
        /// Marks the stored attributes of a well-known PID as confirmed after a response. The
        /// parameter element is the child keyed by the PID's identifier. Attributes whose keys
        /// start with that identifier are preferred; otherwise all of the element's attributes are
        /// used. Returns false when the element is missing or has no attributes, and true
        /// otherwise.
        /// </summary>
        internal static bool ConfirmAttributeValues(RdmModelElementId id, RdmResponse package, RdmMessage messageStruct, RdmModelManager rdmModelManager)
        {
            var pid = messageStruct.ParameterId;
            var parameterElement = QuerryManufacturerElement(id, pid, rdmModelManager.RunTimeModel);
            if (parameterElement == null)
            {
                return false;
            }

            var attributeList = GetAttributeList(parameterElement, pid);
            if (attributeList == null || attributeList.Count == 0)
            {
                return false;
            }

            foreach (var attribute in attributeList)
            {
                // Attributes whose value is Unknown keep that state, and only the others are
                // marked Confirmed.
                if (attribute.ValueState != RdmValueState.Unknown)
                {
                    attribute.ValueState = RdmValueState.Confirmed;
                }
            }

            return true;
        }

        /// <summary>
        /// Switches every attribute of the PID's parameter element into edit mode, finding them the
        /// same way as ConfirmAttributeValues. Returns true only when at least one attribute was
        /// switched; a missing element or no attributes gives false.
        /// </summary>
        internal static bool IsEditable(RdmModelElementId id, RdmParameterId pid, IRdmRunTimeModel runTimeModel)
        {
            var parameterElement = QuerryManufacturerElement(id, pid, runTimeModel);
            if (parameterElement == null)
            {
                return false;
            }

            var attributeList = GetAttributeList(parameterElement, pid);
            if (attributeList == null)
            {
                return false;
            }

            foreach (var attribute in attributeList)
            {
                attribute.EnableEditMode();
            }

            return attributeList.Count > 0;
        }

        /// <summary>
        /// Returns a description for a status message id. Predefined ids take precedence. Otherwise
        /// the text that SaveStatusIdDescription stored under "&lt;StatusIdDescription&gt;
        /// &lt;id&gt;" is used, and null is returned when neither exists.
        /// </summary>
        internal static RdmStatusMessageIdDescription GetStatusMessageIdDescription(this RdmModelElementId id, RdmStatusMessageId statusMessageId, IRdmRunTimeModel runTimeModel)
        {
            //Get predefined status message
            var statusId = RdmStatusMessageIdDescription.FindPredefinedStatusId(statusMessageId);
            if (statusId != null)
            {
                return statusId;
            }

            //Try to get manufacturer specific
            var topologyElement = runTimeModel.GetTopologyElement(id);
            // Manufacturer-specific descriptions are kept per topology element, so an unknown id
            // yields null.
            if (topologyElement != null)
            {
                var manElement = topologyElement.GetElement(RdmStaticDefs.StatusIdDescription);
                var statusIdDescription = manElement?.GetAttribute(string.Format("{0} {1}", RdmStaticDefs.StatusIdDescription, statusMessageId)) as RdmStringAttribute;
                if (statusIdDescription != null)
                {
                    return new RdmStatusMessageIdDescription(statusMessageId, statusIdDescription.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the root devices under the given port. The port element is looked up by controller
        /// GUID and port id, and only its direct children whose target is RootDevice are returned.
        /// A missing port yields an empty list.
        /// </summary>
        internal static IEnumerable<RdmTopologyElement> GetPortDevices(RdmPortDevice port, RdmRunTimeModel runTimeModel)
        {
            var portDevices = new List<RdmTopologyElement>();
            RdmTopologyElement portElement;

            var id = new RdmModelElementId(port.RdmControllerDevice.Guid, RdmModelElementTarget.Port);
            id.PortId = port.PortId;
            portElement = runTimeModel.GetTopologyElement(id);

            if (portElement != null)
            {
                foreach (var element in portElement.ReadOnlyChildrenCollection.Values)
                {
                    id = element.Id;
                    if (id.TargetModelElement == RdmModelElementTarget.RootDevice)
                    {
                        portDevices.Add(element);
                    }
                }
            }

            return portDevices;
        }

        /// <summary>
        /// Schedules a set command for a PID whose access class is exactly Set. Well-known PIDs
        /// take key, priority and class from the design-time table. Manufacturer-specific PIDs take
        /// key and class from their description element and keep priority Never. An unknown element
        /// is logged; any other class, a missing key or a missing class does nothing.
        /// </summary>
        internal static void RequeryProperty(RdmModelElementId id, RdmParameterId pid, RdmModelManager rdmModelManager)
        {
            var element = rdmModelManager.RunTimeModel.GetTopologyElement(id);
            if (element == null)
            {
                _log.Error(string.Format("RequeryProperty(): Trying to requery {1} from element {0}, which can not be found.", id, pid));
                return;
            }

            //Get to know the default priority for new elements (need to be saved into the element)
            //Get to know the right access class for schedule priority so unsupported parameters get scheduled without priority
            var schedulerPriority = RdmParameterPriority.Never;
            RdmAccessibilityClass? accessClass = null;
            string parameterKey = null;

            if (pid.IsWellKnownRdmParameterId())
            {
                parameterKey = RdmStaticDefs.GetIdentifierByPid(pid);
                var parameterDefinition = rdmModelManager.DesignTimeModel.LookupTable.GetEntry(pid);
                schedulerPriority = parameterDefinition.DefaultSchedulerPriority;
                accessClass = parameterDefinition.CommandClass;
            }
            else if (pid.IsManufacturerSpecificParameterId())
            {
                var parameterIdUintValue = (ushort)pid;
                // The manufacturer-specific key is taken only when the description element exists,
                // so PIDs without one leave parameterKey null and nothing is scheduled.
                if (element.GetElement(RdmStaticDefs.ManufacturerSpecificPrefix + parameterIdUintValue) != null)
                {
                    parameterKey = RdmStaticDefs.GetManufacturerSpecificIdentifierByPid(pid);
                    var accessAttribute = ((RdmAccessibilityClassAttribute)element.GetElement(RdmStaticDefs.ManufacturerSpecificPrefix + parameterIdUintValue)?.GetAttribute(RdmStaticDefs.AccessibilityClassKey));
                    if (accessAttribute != null)
                    {
                        accessClass = accessAttribute.Value;
                    }
                }
            }

            // Only the exact value Set matches; any other enum value schedules nothing.
            if (accessClass != null && !string.IsNullOrEmpty(parameterKey) && accessClass.Value == RdmAccessibilityClass.Set)
            {
                // Three PIDs have dedicated commands; all others go through SaveSetCommand with
                // the identifier key.
                switch (pid)
                {
                    case RdmParameterId.RecordSensors:
                        RdmAttributeHelper.SaveRecordSensorsCommand(element, DateTime.Now, schedulerPriority);
                        break;

                    case RdmParameterId.ResetDevice:
                        RdmAttributeHelper.SaveResetDeviceCommand(element, DateTime.Now, schedulerPriority);
                        break;

                    case RdmParameterId.CapturePreset:
                        RdmAttributeHelper.SaveCapturePresetCommand(element, DateTime.Now, schedulerPriority);
                        break;

                    default:
                        RdmAttributeHelper.SaveSetCommand(element, DateTime.Now, parameterKey, schedulerPriority);
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the stored present value of one sensor and checks it against the sensor's
        /// definition. Returns false when the element is disconnected or no present value is
        /// stored.
        /// </summary>
        internal static bool IsSensorValueOutOfRange(RdmTopologyElement element, byte sensorNumber)
        {
            var hasInvalidValue = false;
            if (element.IsConnected)
            {
                // The present value is the one ParseSensorValue stores under the sensor's
                // SensorValue child.
                var presentValue = (element.GetElement(string.Format("{0} {1}", RdmStaticDefs.SensorValuePrefix, sensorNumber))?.GetAttribute(RdmStaticDefs.PresentValue)) as RdmInt16Attribute;
                if (presentValue != null)
                {
                    hasInvalidValue = IsSensorValueOutOfRange(element, sensorNumber, presentValue.Value);
                }
            }
            return hasInvalidValue;
        }

        /// <summary>
        /// Compares a value with the normal bounds from the sensor's definition child, with the
        /// bounds inclusive. A missing definition, a missing bound or a disconnected element gives
        /// false.
        /// </summary>
        internal static bool IsSensorValueOutOfRange(RdmTopologyElement element, byte sensorNumber, short sensorValue)
        {
            var hasInvalidValue = false;
            if (element.IsConnected)
            {
                var sensorDefinitionElement = element.GetElement(string.Format("{0} {1}", RdmStaticDefs.SensorDefinitionPrefix, sensorNumber));
                if (sensorDefinitionElement != null)
                {
                    var normalMinValue = sensorDefinitionElement.GetAttribute(RdmStaticDefs.NormalMinimumValue) as RdmInt16Attribute;
                    var normalMaxValue = sensorDefinitionElement.GetAttribute(RdmStaticDefs.NormalMaximumValue) as RdmInt16Attribute;
                    if (normalMinValue != null && normalMaxValue != null)
                    {
                        // Example: with normal min -10 and max 50, 60 and -11 are out of range,
                        // while -10 and 50 are not.
                        hasInvalidValue = sensorValue < normalMinValue.Value || sensorValue > normalMaxValue.Value;
                    }
                }
            }
            return hasInvalidValue;
        }

        /// <summary>
        /// Checks every sensor numbered 0 to SensorCount - 1 from the DeviceInfo child and returns
        /// true at the first out-of-range present value. Without DeviceInfo, or with SensorCount 0,
        /// the result is false.
        /// </summary>
        internal static bool HasSensorWarning(RdmTopologyElement element)
        {
            var sensorCountAttribute = element.GetElement(RdmStaticDefs.DeviceInfo)?.GetAttribute(RdmStaticDefs.SensorCount) as RdmByteAttribute;
            if (sensorCountAttribute != null)
            {
                // A byte counter suffices because SensorCount is a byte; for a count of 255 the
                // loop ends when the counter reaches 255.
                for (byte sensorNumber = 0; sensorNumber < sensorCountAttribute.Value; sensorNumber++)
                {
                    if (IsSensorValueOutOfRange(element, sensorNumber))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the target element the source's SupportedParameters child, through AddElement, and
        /// every child whose identifier starts with the manufacturer-specific prefix, through
        /// AddElements. Returns false and changes nothing when either topology element or the
        /// source's SupportedParameters child is missing.
        /// </summary>
        internal static bool CopySupportedParameters(RdmModelElementId source, RdmModelElementId target, IRdmRunTimeModel runTimeModel)
        {
            var sourceElement = runTimeModel.GetTopologyElement(source);
            var targetElement = runTimeModel.GetTopologyElement(target);

            if (sourceElement == null || targetElement == null)
            {
                return false;
            }

            var supportedParameters = sourceElement.GetElement(RdmStaticDefs.SupportedParametersPrefix);
            if (supportedParameters == null)
            {
                return false;
            }

            // After this step the target reports the same supported PID list as the source.
            targetElement.AddElement(supportedParameters);
            var manufacturerAttributes = sourceElement.GetElementsByPrefix(RdmStaticDefs.ManufacturerSpecificPrefix);
            targetElement.AddElements(manufacturerAttributes);
            return true;
        }

        /// <summary>
        /// Null-tolerant setter for IsDiscoveredCompletely.
        /// </summary>
        internal static void SetDiscovery(RdmTopologyElement element, bool isDiscoveringCompletely)
        {
            if (element != null)
            {
                element.IsDiscoveredCompletely = isDiscoveringCompletely;
            }
        }

        /// <summary>
        /// Same setter, resolved by id; an unknown id is logged instead of thrown.
        /// </summary>
        internal static void SetDiscovery(RdmModelElementId id, IRdmRunTimeModel runTimeModel, bool isDiscoveringCompletely)
        {
            var element = runTimeModel.GetTopologyElement(id);
            if (element != null)
            {
                SetDiscovery(element, isDiscoveringCompletely);
                return;
            }

            _log.Error(string.Format("SetDiscovery(): Try to set discovering with wrong id {0}.", id));
        }

        /// <summary>
        /// Collects the manufacturer-specific PIDs from the SupportedParameters child as raw
        /// numbers. An unknown element or a missing child gives an empty list.
        /// </summary>
        internal static List<ushort> GetManufacturerSpecificParameterIds(RdmModelElementId id, IRdmRunTimeModel runTimeModel)
        {
            var parameterIdList = new List<ushort>();
            var supportedParametersElement = runTimeModel.GetTopologyElement(id)?.GetElement(RdmStaticDefs.SupportedParametersPrefix);

            if (supportedParametersElement != null)
            {
                foreach (var parameterIdAttribute in supportedParametersElement.AttributesReadOnly.Values)
                {
                    if (parameterIdAttribute is RdmUInt16Attribute)
                    {
                        // Only attributes of type RdmUInt16Attribute count as PIDs, and the
                        // others are skipped.
                        var parameterIdUint = ((RdmUInt16Attribute)parameterIdAttribute).Value;
                        var parameterId = (RdmParameterId)parameterIdUint;
                        if (parameterId.IsManufacturerSpecificParameterId())
                        {
                            parameterIdList.Add(parameterIdUint);
                        }
                    }
                }
            }
            return parameterIdList;
        }

        /// <summary>
        /// Stores the device flag on the root device of the id, mapping a sub-device id to its root
        /// device. Ids of any other target throw ArgumentException.
        /// </summary>
        internal static void SetDeviceFlag(RdmModelElementId id, IRdmRunTimeModel runTimeModel, bool value)
        {
            // The id's kind is checked on the id alone, before any model lookup.
            if (RdmModelExtensions.IsRootDevice(id) || RdmModelExtensions.IsSubDevice(id))
            {
                // If the root device is not in the model, the private overload receives null and
                // throws ArgumentNullException.
                SetDeviceFlag(runTimeModel.GetTopologyElement(RdmModelExtensions.ToRootDeviceId(id)), value);
                return;
            }

            throw new ArgumentException("The id must belong to a root device or a sub device.", nameof(id));
        }

        /// <summary>
        /// Asks PropertyParseHardcodedKnownManufacturersLogic whether the PID is already handled
        /// for this manufacturer id, device model id and software version id. All three must be
        /// present, the latter two from the DeviceInfo child; otherwise the result is false and the
        /// PID is not filtered.
        /// </summary>
        private static bool IsAttributeKnownInParentElement(RdmTopologyElement element, ushort pid)
        {
            if (element == null)
            {
                return false;
            }

            if (element.Id.ManufacturerId != null)
            {
                var manId = element.Id.ManufacturerId.Value;
                var infoElement = element.GetElement(RdmStaticDefs.DeviceInfo);
                var deviceModelID = infoElement?.GetAttribute(RdmStaticDefs.DeviceModelID) as RdmUInt16Attribute;
                if (deviceModelID != null)
                {
                    var deviceModelIdentifier = deviceModelID.Value;
                    var softwareVersion = infoElement.GetAttribute(RdmStaticDefs.SoftwareVersionID) as RdmUInt32Attribute;
                    if (softwareVersion != null)
                    {
                        var softwareVersionValue = softwareVersion.Value;
                        return PropertyParseHardcodedKnownManufacturersLogic.IsKnown(manId, deviceModelIdentifier, softwareVersionValue, pid);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches a well-known GET response to its parser by PID; PIDs without a case are
        /// ignored without logging. The label, word, dword and byte groups share generic parsers
        /// that only check the size and save under the PID's identifier.
        /// </summary>
        private static void ParseWellKnownParameter(RdmTopologyElement element, RdmResponse package, RdmMessage messageStruct)
        {
            switch (messageStruct.ParameterId)
            {
                case RdmParameterId.DeviceModelDescription:
                case RdmParameterId.ManufacturerLabel:
                case RdmParameterId.DeviceLabel:
                case RdmParameterId.SoftwareVersionLabel:
                case RdmParameterId.BootSoftwareVersionLabel:
                    ParseLabel(element, package);
                    break;

                case RdmParameterId.DeviceHours:
                case RdmParameterId.LampHours:
                case RdmParameterId.LampStrikes:
                case RdmParameterId.DevicePowerCycles:
                case RdmParameterId.BootSoftwareVersionId:
                    ParseUnsignedDword(element, package);
                    break;

                case RdmParameterId.LockPin:
                case RdmParameterId.MaximumLevel:
                case RdmParameterId.DmxStartAddress:
                    ParseUnsignedWord(element, package);
                    break;

                case RdmParameterId.FactoryDefaults:
                    ParseFactoryDefaults(element, package);
                    break;

                case RdmParameterId.PerformSelftest:
                    ParseSelfTest(element, package);
                    break;

                case RdmParameterId.LampState:
                    ParseLampState(element, package);
                    break;

                case RdmParameterId.DisplayInvert:
                case RdmParameterId.PanInvert:
                case RdmParameterId.IdentifyDevice:
                case RdmParameterId.DisplayLevel:
                case RdmParameterId.TiltInvert:
                case RdmParameterId.PanTiltSwap:
                case RdmParameterId.LampOnMode:
                case RdmParameterId.PowerState:
                case RdmParameterId.BurnIn:
                case RdmParameterId.IdentifyMode:
                case RdmParameterId.PresetMergeMode:
                case RdmParameterId.PowerOnSelfTest:
                    ParseUnsignedByte(element, package);
                    break;

                case RdmParameterId.DmxPersonality:
                    ParseDmxPersonality(element, package);
                    break;

                case RdmParameterId.DmxPersonalityDescription:
                    ParseDmxPersonalityDescription(element, package);
                    break;

                case RdmParameterId.Language:
                    ParseLanguage(element, package);
                    break;

                case RdmParameterId.RealTimeClock:
                    ParseRealTimeClock(element, package);
                    break;

                case RdmParameterId.PresetPlayback:
                    ParsePresetPlayback(element, package);
                    break;

                case RdmParameterId.DeviceInfo:
                    ParseDeviceInfo(element, package);
                    break;

                case RdmParameterId.ProductDetailIdList:
                    ParseProductDetailIdList(element, package);
                    break;

                case RdmParameterId.LanguageCapabilities:
                    ParseLanguageCapabilitiesElement(element, package);
                    break;

                case RdmParameterId.SlotInfo:
                    ParseSlotInfo(element, package);
                    break;

                case RdmParameterId.DefaultSlotValue:
                    ParseDefaultSlotValue(element, package);
                    break;

                case RdmParameterId.SlotDescription:
                    ParseSlotDescription(element, package);
                    break;

                case RdmParameterId.SelfTestDescription:
                    ParseSelfTestElement(element, package);
                    break;

                case RdmParameterId.SensorDefinition:
                    ParseSensorDefinition(element, package);
                    break;

                case RdmParameterId.SensorValue:
                    ParseSensorValue(element, package);
                    break;

                case RdmParameterId.SupportedParameters:
                    ParseSupportedParameters(element, package);
                    break;

                case RdmParameterId.ProxiedDeviceCount:
                    ParseProxiedDeviceCount(element, package);
                    break;

                case RdmParameterId.ProxiedDevices:
                    ParseProxiedDevices(element, package);
                    break;

                case RdmParameterId.CommsStatus:
                    ParseCommsStatus(element, package);
                    break;

                case RdmParameterId.LockState:
                    ParseLockState(element, package);
                    break;

                case RdmParameterId.LockStateDescription:
                    ParseLockStateDescription(element, package);
                    break;
            }
        }

        /// <summary>
        /// Looks for a stored message with an equal value. On a match, that entry's Occurrences
        /// grows by one, its LastChange takes the new message's time, and an attribute-changed
        /// event fires; the caller then does not store the new attribute. Only an element whose
        /// identifier is StatusMessages is searched; for any other element the result is false.
        /// </summary>
        private static bool IsDuplicateStatusMessage(RdmElement element, RdmStatusMessageAttribute message)
        {
            var attributeToDelete = default(RdmStatusMessageAttribute);
            if (element.Identifier == RdmStaticDefs.StatusMessages)
            {
                // The foreach casts every attribute to RdmStatusMessageAttribute, so the
                // StatusMessages element must hold only status message attributes.
                foreach (RdmStatusMessageAttribute statusAttribute in element.AttributesReadOnly.Values)
                {
                    if (statusAttribute.Value.Equals(message.Value))
                    {
                        attributeToDelete = statusAttribute;
                        statusAttribute.Value.Occurrences++;
                        statusAttribute.LastChange = message.LastChange;
                        // The search stops at the first equal message, so at most one entry is
                        // updated.
                        break;
                    }
                }

                if (attributeToDelete != null)
                {
                    ((RdmRunTimeModel)element.RdmRunTimeModel).FireAttributeChanged(attributeToDelete, true);
                }
            }

            return attributeToDelete != null;
        }

        /// <summary>
        /// Removes the attribute with the earliest LastChange. The search starts from
        /// DateTime.MaxValue and replaces the candidate only on a strictly earlier time, so among
        /// equally old entries the first one enumerated is removed. The caller invokes it only when
        /// the element holds at least MaxStatusMessageCount attributes.
        /// </summary>
        private static void RemoveOldestStatusMsg(ref RdmElement element)
        {
            var pair = new Tuple<string, DateTime>(string.Empty, DateTime.MaxValue);
            foreach (var attr in element.AttributesReadOnly)
            {
                if (attr.Value.LastChange < pair.Item2)
                {
                    pair = new Tuple<string, DateTime>(attr.Key, attr.Value.LastChange);
                }
            }
            element.RemoveAttribute(pair.Item1);
        }

        /// <summary>
        /// Finds the child named by the PID's identifier under the topology element. Logs and
        /// returns null when the topology element or the child is missing.
        /// </summary>
        private static RdmElement QuerryManufacturerElement(RdmModelElementId id, RdmParameterId pid, IRdmRunTimeModel runTimeModel)
        {
            var element = runTimeModel.GetTopologyElement(id);
            if (element == null)
            {
                _log.Error("The id is not available for the topology element");
                return null;
            }

            var key = RdmStaticDefs.GetIdentifierByPid(pid);

            var parameterElement = element.GetElement(key);
            if (parameterElement == null)
            {
                _log.Error(string.Format("The pid {0} is not available for the element", pid));
                return null;
            }
            return parameterElement;
        }

        /// <summary>
        /// Prefers attributes whose key starts with the PID's identifier and falls back to all of
        /// the element's attributes. Returns null rather than an empty list when neither yields
        /// any.
        /// </summary>
        private static List<RdmAttributeBase> GetAttributeList(RdmElement parameterElement, RdmParameterId parameterId)
        {
            var attributeKey = RdmStaticDefs.GetIdentifierByPid(parameterId);
            var attributeList = parameterElement.GetAttributesByPrefix(attributeKey);
            if (attributeList == null || attributeList.Count == 0)
            {
                attributeList = parameterElement.GetAttributes();
                if (attributeList == null || attributeList.Count == 0)
                {
                    return null;
                }
            }
            return attributeList;
        }

        /// <summary>
        /// Uses the readable filter (true, false) of GetSupportedParameterList; an unknown element
        /// gives an empty list.
        /// </summary>
        private static List<RdmParameterId> GetSupportedParameterIds(RdmModelElementId topologyElementId, RdmModelManager rdmModelManager)
        {
            return GetSupportedParameterList(rdmModelManager.RunTimeModel.GetTopologyElement(topologyElementId), true, false);
        }

        /// <summary>
        /// Writes the boolean device flag on a root device and throws when the element is null or
        /// not a root device. An existing bool attribute is updated in place; otherwise a new one
        /// is added.
        /// </summary>
        private static void SetDeviceFlag(RdmTopologyElement element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (!RdmModelExtensions.IsRootDevice(element.Id))
            {
                throw new ArithmeticException("The element must be a root device.");
            }

            // The DeviceFlags child is created on first use with priority Never and attached at
            // once, before its attribute is set.
            var flagElement = element.GetElement(RdmStaticDefs.DeviceFlags);
            if (flagElement == null)
            {
                flagElement = new RdmElement(DateTime.Now, RdmStaticDefs.DeviceFlags, RdmParameterPriority.Never, element.RdmRunTimeModel, element);
                element.AddElement(flagElement);
            }

            var flagAttribute = flagElement.GetAttribute(RdmStaticDefs.DeviceFlagKey) as RdmBoolAttribute;
            if (flagAttribute != null)
            {
                flagAttribute.Value = value;
                return;
            }

            flagElement.AddAttribute(new RdmBoolAttribute(RdmStaticDefs.DeviceFlagKey, element.RdmRunTimeModel, flagElement, value, DateTime.Now));
        }

        #endregion
    }
}
