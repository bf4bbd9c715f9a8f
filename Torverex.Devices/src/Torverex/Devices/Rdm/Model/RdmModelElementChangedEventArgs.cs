/*
 * Event data for an RdmElement being added or changed. The element is named by its Identifier and
 * located by the id of the topology element that owns it.
 */
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Model
{
    public sealed class RdmModelElementChangedEventArgs : RdmModelEventArgs<RdmElement>
    {
        #region Class public

        #region Class internal

        internal RdmModelElementChangedEventArgs(RdmElement modelElement, RdmModelEventType eventType) : base(modelElement, eventType)
        {
        }

        #endregion

        #region Properties public

        public string Identifier
        {
            get { return ModelElement.Identifier; }
        }

        /// <summary>
        /// Returns the id of the owning topology element, not an id of the element itself.
        /// </summary>
        public override RdmModelElementId ModelElementId
        {
            get { return ModelElement.Parent.Id; }
        }

        public RdmTopologyElement Parent
        {
            get { return ModelElement.Parent; }
        }

        #endregion

        #region Methods public

        public override bool IsChildOf(RdmModelElementId elementId)
        {
            return Parent.IsTreeElement(elementId);
        }

        /// <summary>
        /// Only the direct owning topology element matches, so any element further up the tree
        /// gives false.
        /// </summary>
        public override bool IsChildOf(RdmModelElementBase parent)
        {
            return Parent == parent;
        }

        #endregion

        #endregion
    }
}
