using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using A;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    /// <summary>
    /// Defines the base class for an RDM attribute. It adds the locking object for value synchronization and the state of this attribute.
    /// </summary>
    public abstract class RdmAttributeBase : RdmModelElementBase, IRdmAttribute
    {
        /// <summary>
        /// The HashSet keeps each link only once.
        /// </summary>
        private readonly HashSet<RdmAttributeBase> _linkedAttributes = new HashSet<RdmAttributeBase>();
        protected readonly object _linkedAttributesLock = new object();
        protected readonly object _valueLock = new object();

        private RdmValueState _valueState;
        private readonly RdmElement _parent;
        private readonly IRdmAttributeId _id;

        #region Constructors, Destructors

        /// <summary>
        /// Creates a new rdm attribute instancce.
        /// </summary>
        /// <param name="identifier">Distinctive identifier which uniquely identifies an attribute inside the model.</param>
        /// <param name="model">Instance of <see cref="IRdmRunTimeModel"/> in which this element lies.</param>
        /// <param name="parent">Parent instance which is being part of the containing model.</param>
        /// <param name="lastChange">Timestamp the element got changed the last time.</param>
        /// <param name="hiddenElement">Indicates whether this model element should be hidden from visualization or not.</param>
        /// <param name="linkedAttributes">List of attributes this attribute is linked to. This is used to store writable RDM parameters and read-only parameters together.</param>
        protected RdmAttributeBase(string identifier, IRdmRunTimeModel model, RdmElement parent, DateTime lastChange, bool hiddenElement = false, IEnumerable<RdmAttributeBase> linkedAttributes = null)
            : base(lastChange, model, hiddenElement)
        {
            _parent = parent;
            // The parent and the parent's parent must be non-null, because the id is built from
            // them.
            _id = new RdmAttributeId(identifier, Parent.Identifier, Parent.Parent.Id);
            // A new attribute starts out Confirmed.
            _valueState = RdmValueState.Confirmed;
            LinkAttributes(linkedAttributes);
        }

        #endregion Constructors, Destructors

        #region Public Properties

        /// <summary>
        /// Returns a read only collection of all RDM attributes this RDM attribute is linked to.
        /// </summary>
        public ReadOnlyCollection<RdmAttributeBase> LinkedAttributes
        {
            get
            {
                var attributeList = new List<RdmAttributeBase>();
                lock (_linkedAttributesLock)
                {
                    attributeList.AddRange( _linkedAttributes);
                }
                return new ReadOnlyCollection<RdmAttributeBase>(attributeList);
            }
        }

        /// <summary>
        /// Gets the parameter identifier of this RDM attribute.
        /// </summary>
        public string Identifier { get { return Id.AttributeIdentifier; } }

        /// <summary>
        /// Gets the parent element of this RDM attribute.
        /// </summary>
        public RdmElement Parent { get { return _parent; } }

        /// <summary>
        /// Used to indicate whether the current value is state (confirmed from an RDM) device or not.
        /// </summary>
        public RdmValueState ValueState
        {
            get { lock (_valueLock) { return _valueState; } }
            set
            {
                bool hasChanged = false;
                lock (_valueLock)
                {
                    if (_valueState != value)
                    {
                        _valueState = value;
                        // Only a change into Confirmed counts as a change worth reporting. Changes
                        // to other states are stored silently.
                        hasChanged = value == RdmValueState.Confirmed;
                    }
                }

                if (hasChanged)
                {
                    // The handler and the model notification run outside the lock.
                    OnAttributeConfirmed();
                    ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeConfirmed(this);
                }
            }
        }

        /// <summary>
        /// Gets the value of <see cref="IRdmAttributeId"></see> attribute.
        /// </summary>
        public IRdmAttributeId Id { get { return _id; } }

        #endregion Public Properties

        #region Public methods

        /// <summary>
        /// Returns the type of the attributes values.
        /// </summary>
        public abstract Type GetValueType();

        /// <summary>
        /// Return the current value of this attribute as a string.
        /// </summary>
        public abstract string GetBase64TextValue();

        /// <summary>
        /// Return the current value of this attribute as a string.
        /// </summary>
        public abstract string GetTextValue();

        /// <summary>
        /// Returns the current value of the attribute.
        /// </summary>
        public abstract object GetCurrentValue();

        /// <summary>
        /// Adds a new attribute to the internal list of linked attributes.
        /// </summary>
        /// <param name="attributeToLink">Attribute to link to this attribute</param>
        public void LinkAttribute(RdmAttributeBase attributeToLink)
        {
            if (attributeToLink != null)
            {
                // Only attributes with the same value type can be linked; a mismatch throws
                // ArgumentException.
                if (attributeToLink.GetValueType() != GetValueType())
                {
                    throw new ArgumentException(LFD.K(8828));
                }

                bool added = false;
                lock (_linkedAttributesLock)
                {
                    // Linking is mutual. The Contains check ends the recursion: A adds B and calls
                    // B.LinkAttribute(A); B adds A and calls A.LinkAttribute(B), which finds B
                    // already present and stops.
                    if (!_linkedAttributes.Contains(attributeToLink))
                    {
                        _linkedAttributes.Add(attributeToLink);
                        added = true;
                    }
                }

                if (added)
                {
                    attributeToLink.LinkAttribute(this);
                }
            }
        }

        /// <summary>
        /// Removes a previously linked attribute from the internal list of linked attributes.
        /// </summary>
        /// <param name="attributeToUnlink">Attribute to unlink from this attribute.</param>
        public void UnlinkAttribute(RdmAttributeBase attributeToUnlink)
        {
            if (attributeToUnlink != null)
            {
                lock (_linkedAttributesLock)
                {
                    // Only this side's link is removed; the other attribute's list is left as it
                    // was.
                    _linkedAttributes.Remove(attributeToUnlink);
                }
            }
        }

        /// <summary>
        /// Adds a list of attributes to the internal list of linked attributes.
        /// </summary>
        /// <param name="attributes">Attributes to link to this attribute.</param>
        public void LinkAttributes(IEnumerable<RdmAttributeBase> attributes)
        {
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    LinkAttribute(attribute);
                }
            }
        }

        /// <summary>
        /// Clones an attribute filling it with the given parent instance.
        /// </summary>
        /// <param name="newParent">Instance to use as the parent of the new attribute instance.</param>
        public abstract RdmAttributeBase Clone(RdmElement newParent);

        #endregion Public methods

        /// <summary>
        /// Should return false if the source cannot supply a value of this attribute's type.
        /// </summary>
        internal abstract bool UpdateFromAttribute(RdmAttributeBase srcAttribute);

        protected virtual void OnAttributeConfirmed()
        {
        }

        /// <summary>
        /// Restores the value held before the last change.
        /// </summary>
        internal abstract void RevertValue();

        /// <summary>
        /// Opens the value for editing: until the device confirms a value again it no longer
        /// counts as confirmed.
        /// </summary>
        internal void EnableEditMode()
        {
            ValueState = RdmValueState.Unconfirmed;
        }
    }
}
