using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Interfaces.Rdm
{
    /// <summary>
    /// A live device that stands for an element of the RDM run-time model. The RDM manager marks
    /// that element connected or not as the live device comes and goes.
    /// </summary>
    public interface IRdmLiveDevice
    {
        /// <summary>
        /// Id of the RDM model element this live device stands for, or null when it has none.
        /// </summary>
        RdmModelElementId? GetRdmElementGuid();
    }
}
