using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// The model helper's operations in the form the discovery states call them: as extension
    /// methods of the model element id they apply to.
    /// </summary>
    public static partial class RdmModelHelper
    {
        /// <summary>
        /// Stores the "trigger full discovery" flag of a root or sub device (the device's
        /// internal-information element); the DMX/RDM interfaces call it under this name.
        /// </summary>
        internal static void SaveTriggerDiscoveryAttribute(RdmModelElementId id, IRdmRunTimeModel runTimeModel, bool value)
        {
            SetDeviceFlag(id, runTimeModel, value);
        }

        /// <summary>
        /// Stores the data of a GET response in the topology element of the id.
        /// </summary>
        internal static void SaveAttribute(this RdmModelElementId id, RdmResponse package, RdmModelManager rdmModelManager)
        {
            CheckRdmResponse(id, package, rdmModelManager);
        }

        /// <summary>
        /// Marks the attributes of a parameter as confirmed by the device.
        /// </summary>
        internal static bool ConfirmAttribute(this RdmModelElementId id, RdmResponse package, RdmMessage messageStruct, RdmModelManager rdmModelManager)
        {
            return ConfirmAttributeValues(id, package, messageStruct, rdmModelManager);
        }

        /// <summary>
        /// Restores the values the attributes of a parameter held before a SET that the device
        /// refused.
        /// </summary>
        internal static void ResetAttribute(this RdmModelElementId id, RdmParameterId pid, IRdmRunTimeModel runTimeModel)
        {
            var parameterElement = QuerryManufacturerElement(id, pid, runTimeModel);
            if (parameterElement == null)
            {
                return;
            }

            var attributeList = GetAttributeList(parameterElement, pid);
            if (attributeList == null)
            {
                return;
            }

            foreach (var attribute in attributeList)
            {
                attribute.RevertValue();
            }
        }

        /// <summary>
        /// Stores a status message of the device (the sub-device named in the message).
        /// </summary>
        internal static void SaveStatusMessage(this RdmModelElementId id, RdmUniqueId uniqueId, RdmPortDevice port, RdmStatusMessageWrapper statusMessage, RdmModelManager rdmModelManager)
        {
            SaveStatusMessage(uniqueId, port, statusMessage, rdmModelManager);
        }
    }
}
