/*
 * Event data for a change to an attribute. It exposes the element that owns the attribute and that
 * element's topology element, and answers whether the change lies beneath a given id or model
 * element. The internal constructor builds events without a value; the protected one lets the
 * generic subclass mark events that carry values. FromInternal records whether the creator flagged
 * the change as internal.
 */
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model
{
    public class RdmModelAttributeChangedEventArgs : RdmModelEventArgs<RdmAttributeBase>
    {
        #region members

        private readonly bool _hasValue;
        private readonly bool _fromInternal;

        #endregion

        #region Class public

        #region Class internal

        /// <summary>
        /// Events built here carry no value, so HasValue stays false.
        /// </summary>
        internal RdmModelAttributeChangedEventArgs(RdmAttributeBase modelElement, RdmModelEventType eventType, bool internalChange)
            : this(modelElement, eventType, internalChange, false)
        { }

        protected RdmModelAttributeChangedEventArgs(RdmAttributeBase modelElement, RdmModelEventType eventType, bool internalChange, bool hasValue)
            : base(modelElement, eventType)
        {
            _hasValue = hasValue;
            _fromInternal = internalChange;
        }

        #endregion

        #region Properties public

        /// <summary>
        /// Reports the id of the topology element two levels up (attribute, then element, then
        /// topology element), not an id of the attribute itself.
        /// </summary>
        public override RdmModelElementId ModelElementId
        {
            get { return ModelElement.Parent.Parent.Id; }
        }

        public RdmElement Parent
        {
            get { return ModelElement.Parent; }
        }

        public RdmTopologyElement Root
        {
            get { return Parent.Parent; }
        }

        public bool HasValue
        {
            get { return _hasValue; }
        }

        public bool FromInternal
        {
            get { return _fromInternal; }
        }

        #endregion

        #region Methods public

        public override bool IsChildOf(RdmModelElementId elementId)
        {
            return Root.IsTreeElement(elementId);
        }

        /// <summary>
        /// Only the attribute's direct element or that element's topology element count as parents.
        /// The attribute itself, null and any other kind of model element give false.
        /// </summary>
        public override bool IsChildOf(RdmModelElementBase parent)
        {
            if (parent == null || ModelElement == parent)
                return false;

            if (parent as RdmElement != null)
                return Parent == parent;

            if (parent as RdmTopologyElement != null)
                return Root == parent;

            return false;
        }

        #endregion

        #endregion
    }
}
