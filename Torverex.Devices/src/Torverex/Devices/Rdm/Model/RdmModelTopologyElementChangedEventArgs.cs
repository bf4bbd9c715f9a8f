/*
 * Event data for a change to a topology element, addressed by the element's own id rather than a
 * parent's.
 */
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Model
{
    public sealed class RdmModelTopologyElementChangedEventArgs : RdmModelEventArgs<RdmTopologyElement>
    {
        #region Class public

        #region Class internal

        internal RdmModelTopologyElementChangedEventArgs(RdmTopologyElement modelElement, RdmModelEventType eventType) : base(modelElement, eventType)
        {
        }

        #endregion

        #region Properties public

        public override RdmModelElementId ModelElementId
        {
            get { return ModelElement.Id; }
        }

        #endregion

        #region Methods public

        /// <summary>
        /// Delegates to the topology element's own IsTreeElement, with the given id as argument.
        /// </summary>
        public override bool IsChildOf(RdmModelElementId elementId)
        {
            return ModelElement.IsTreeElement(elementId);
        }

        public override bool IsChildOf(RdmModelElementBase parent)
        {
            // Only a different topology element can be a parent. The check then runs on the
            // candidate parent with this element's id, the reverse of the id overload above.
            if ((parent as RdmTopologyElement) == null || ModelElement == parent)
                return false;

            return (parent as RdmTopologyElement).IsTreeElement(ModelElementId);
        }

        #endregion

        #endregion
    }
}
