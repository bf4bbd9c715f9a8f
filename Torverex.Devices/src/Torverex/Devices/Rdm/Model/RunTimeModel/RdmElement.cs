using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using A;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    /// <summary>
    /// Represents a self-contained bundle of attributes. It allows thread-safe storage, access and manipulation of those attributes.
    /// </summary>
    public sealed class RdmElement : RdmModelElementPriorityBase, IRdmElement
    {
        private readonly Dictionary<string, RdmAttributeBase> _attributes;

        private bool _isDisposed;
        private RdmParameterPriority _elementPriority;
        private readonly RdmTopologyElement _parent;
        private readonly IRdmElementId _elementId;

        #region Constructors, Destructors

        /// <summary>
        /// Creates a new rdm element.
        /// </summary>
        /// <param name="lastChange">Timestamp the element got changed the last time.</param>
        /// <param name="identifier">Element distinctive identifier which uniquely identifies the element within the current context.</param>
        /// <param name="priority">Priority to assign to all attributes inside this element which are not configured separately.</param>
        /// <param name="model">Instance of <see cref="IRdmRunTimeModel"/> in which this element lies.</param>
        /// <param name="parent">Parent instance which is being part of the containing model.</param>
        public RdmElement(DateTime lastChange, string identifier, RdmParameterPriority priority, IRdmRunTimeModel model, RdmTopologyElement parent)
            : base(lastChange, model, false)
        {
            // Only the empty string is rejected here.
            if (identifier == String.Empty)
            {
                throw new ArgumentException(LFD.K(8955), LFD.K(9062));
            }

            // The parent must be non-null, because its Id forms part of the element id.
            _elementId = new RdmElementId(parent.Id, identifier);
            _parent = parent;
            _elementPriority = priority;
            _attributes = new Dictionary<string, RdmAttributeBase>();
        }

        /// <summary>
        /// Frees resources associated with this object.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public override void Dispose()
        {
            if (!_isDisposed)
            {
                // Disposing the element also disposes every attribute it holds and empties the
                // dictionary.
                lock (_attributes)
                {
                    foreach (var attribute in _attributes.Values)
                    {
                        attribute.Dispose();
                    }
                    _attributes.Clear();
                }

                _isDisposed = true;
            }
        }

        #endregion Constructors, Destructors

        #region Public Properties

        /// <summary>
        /// Gets the distinctive identifier which uniquely identifies this element within the current context.
        /// </summary>
        public string Identifier { get { return ElementId.ElementIdentifier; } }

        /// <summary>
        /// Gets a dictionary of key value pairs. Where the key identifies the attribute and the value is the associated attribute.
        /// </summary>
        public ReadOnlyDictionary<string, RdmAttributeBase> AttributesReadOnly
        {
            get
            {
                lock (_attributes)
                {
                    // Returns a snapshot copy, so later changes to the element do not show through
                    // the returned dictionary.
                    return new ReadOnlyDictionary<string, RdmAttributeBase>(new Dictionary<string, RdmAttributeBase>(_attributes));
                }
            }
        }

        /// <summary>
        /// Gets the number of attributes inside the dictionary.
        /// </summary>
        public int AttributeCount
        {
            get
            {
                lock (_attributes)
                {
                    return _attributes.Count;
                }
            }
        }

        /// <summary>
        /// Gets the parent of this instance.
        /// </summary>
        public RdmTopologyElement Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Contains the priority of this element from within the priority model.
        /// </summary>
        public RdmParameterPriority Priority
        {
            get { return _elementPriority; }
            set
            {
                // The scheduler is notified only when the priority actually changes; the event
                // goes to the parent topology element.
                if (!Equals(_elementPriority, value))
                {
                    RdmParameterPriority oldValue = _elementPriority;
                    _elementPriority = value;
                    RaiseRdmSchedulerPriorityChanged(new RdmSchedulerPriorityChangedEventArgs(oldValue, _elementPriority, this));
                }
            }
        }

        /// <summary>
        /// Gets the value of <see cref="IRdmElementId"/> attribute.
        /// </summary>
        public IRdmElementId ElementId { get { return _elementId; } }

        #endregion Public Properties

        #region Public methods

        /// <summary>
        /// Adds a new attribute to this element.
        /// </summary>
        /// <param name="rdmAttribute">Attribute to add to this element.</param>
        public void AddAttribute(RdmAttributeBase rdmAttribute)
        {
            if (_attributes != null && rdmAttribute != null)
            {
                // An identifier that already exists is routed to the update path, because
                // Dictionary.Add would throw on a duplicate key.
                if (ContainsAttribute(rdmAttribute.Identifier) == false)
                {
                    lock (_attributes)
                    {
                        _attributes.Add(rdmAttribute.Identifier, rdmAttribute);
                    }
                    ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeAdded(rdmAttribute);
                }
                else
                {
                    AddAttributeByUpdate(rdmAttribute);
                }
            }
        }

        /// <summary>
        /// Checks the dictionary of <see cref="RdmAttributeBase"/> for a value entered with the provided key
        /// </summary>
        /// <param name="identifier">Unique identifier of the requested attribute.</param>
        public bool ContainsAttribute(string identifier)
        {
            // A null or empty identifier is never contained.
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            lock (_attributes)
            {
                return _attributes != null && _attributes.ContainsKey(identifier);
            }
        }

        /// <summary>
        /// Adds a list of attributes to this element.
        /// </summary>
        /// <param name="attributes">Attribute to add to this element.</param>
        public void AddAttribute(List<RdmAttributeBase> attributes)
        {
            if (attributes != null)
            {
                foreach (RdmAttributeBase attribute in attributes)
                {
                    AddAttribute(attribute);
                }
            }
        }

        /// <summary>
        /// Searches an attribute inside the internal list of attributes.
        /// </summary>
        /// <param name="identifier">Unique identifier of the requested attribute.</param>
        public RdmAttributeBase GetAttribute(string identifier)
        {
            if (_attributes != null && String.IsNullOrEmpty(identifier) == false)
            {
                RdmAttributeBase result;
                lock (_attributes)
                {
                    _attributes.TryGetValue(identifier, out result);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns all attributes having a given prefix within their identifier.
        /// </summary>
        /// <param name="prefix">String to look for within all identifiers present within this attribute.</param>
        public List<RdmAttributeBase> GetAttributesByPrefix(String prefix)
        {
            // A null or empty prefix returns null rather than an empty list. Matching uses
            // Contains, so the prefix can appear anywhere in the identifier.
            if (_attributes != null && String.IsNullOrEmpty(prefix) == false)
            {
                var result = new List<RdmAttributeBase>();
                lock (_attributes)
                {
                    foreach (var attribute in _attributes.Values )
                    {
                        if (attribute.Identifier.Contains(prefix))
                        {
                            result.Add(attribute);
                        }
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns all attributes.
        /// </summary>
        public List<RdmAttributeBase> GetAttributes()
        {
            if (_attributes != null)
            {
                var result = new List<RdmAttributeBase>();
                lock (_attributes)
                {
                    result.AddRange(_attributes.Values);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Removes an attribute from the internal list of attributes.
        /// </summary>
        /// <param name="identifier">Unique identifier of the attribute to remove.</param>
        public void RemoveAttribute(string identifier)
        {
            if (ContainsAttribute(identifier))
            {
                RdmAttributeBase removeAttribute = GetAttribute(identifier);
                if (removeAttribute != null)
                {
                    lock (_attributes)
                    {
                        _attributes.Remove(identifier);
                    }
                    ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeRemoved(removeAttribute);
                    removeAttribute.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates the internal list of attributes from the provided RDM element.
        /// </summary>
        /// <param name="srcElement">Reference to the RDM element to use as the source</param>
        /// <returns>True on success, false if srcAttribute was null or the identifiers of both attributes do not match.</returns>
        public bool UpdateFromElement(RdmElement srcElement)
        {
            if (srcElement == null || Identifier != srcElement.Identifier)
            {
                return false;
            }

            // The change timestamp is taken from the source element even before any attributes are
            // merged.
            LastChange = srcElement.LastChange;

            lock (srcElement._attributes)
            {
                foreach (RdmAttributeBase attribute in srcElement.AttributesReadOnly.Values)
                {
                    // Each source attribute either updates the matching attribute or is added as a
                    // new one; attributes missing from the source are kept.
                    AddAttributeByUpdate(attribute);
                }
            }

            return true;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="newRuntimeModel">Runtime model used as a parameter within the constructor of the new instance.</param>
        /// <param name="newParent">New parent</param>
        /// <returns></returns>
        public RdmElement Clone(IRdmRunTimeModel newRuntimeModel, RdmTopologyElement newParent)
        {
            if (newRuntimeModel == null)
            {
                throw new ArgumentNullException(LFD.K(8905));
            }
            if (newParent == null)
            {
                throw new ArgumentNullException(LFD.K(8936));
            }

            // The clone keeps this element's timestamp, identifier and priority, but gets the new
            // model and parent.
            var newInstance = new RdmElement(LastChange, Identifier, Priority, newRuntimeModel, newParent);

            lock (_attributes)
            {
                foreach (RdmAttributeBase attribute in _attributes.Values)
                {
                    // Each attribute is cloned with the new element as its parent.
                    newInstance.AddAttribute(attribute.Clone(newInstance));
                }
            }

            return newInstance;
        }

        #endregion Public methods

        #region RdmSchedulerPriorityChangedEventArgs

        private void RaiseRdmSchedulerPriorityChanged(RdmSchedulerPriorityChangedEventArgs e)
        {
            Parent.ReportRdmSchedulerPriorityEvent(e);
        }

        #endregion RdmSchedulerPriorityChangedEventArgs

        private void AddAttributeByUpdate(RdmAttributeBase attribute)
        {
            var existingAttribute = GetAttribute(attribute.Identifier);

            if (existingAttribute != null)
            {
                // When both attributes have the same value type, links from the source are merged
                // before the value is updated, so the confirmed value reaches the new links as well.
                if (existingAttribute.GetValueType() == attribute.GetValueType())
                {
                    existingAttribute.LinkAttributes(attribute.LinkedAttributes);
                }
                // When the types do not match, the new attribute replaces the old one. The model
                // sees a removal and then an addition, and the old attribute is disposed
                // afterwards.
                if (!existingAttribute.UpdateFromAttribute(attribute))
                {
                    lock (_attributes)
                    {
                        _attributes[attribute.Identifier] = attribute;
                    }
                    ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeRemoved(existingAttribute);
                    ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeAdded(attribute);
                    existingAttribute.Dispose();
                }
            }
            else
            {
                // If no attribute has this identifier, AddAttribute stores it and raises the added
                // notification.
                AddAttribute(attribute);
            }
        }

        IRdmAttribute IRdmElement.GetAttribute(string identifier)
        {
            return GetAttribute(identifier);
        }
    }
}
