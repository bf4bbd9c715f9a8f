using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Content.Model
{
    /// <summary>
    /// A content object as designed and stored in a show: a typed set of
    /// <see cref="DesignTimeProperty"/> values, owned by a <see cref="DesignTimeContent"/>.
    /// </summary>
    /// <remarks>
    /// External references (AddReference/Release) keep the object alive across
    /// <see cref="DesignTimeContent.Cleanup"/>; references from properties of other objects are
    /// counted apart and only keep it alive while their owner is reachable.
    /// </remarks>
    public sealed class DesignTimeContentObject : IDisposable
    {
        #region Members

        private readonly DesignTimeContent owner;
        private readonly ContentObjectType type;
        private readonly Guid id;
        private readonly List<DesignTimeProperty> properties;
        private readonly Dictionary<ContentObjectPropertyDescriptor, DesignTimeProperty> propertyMap;
        private readonly ReadOnlyCollection<DesignTimeProperty> readOnlyProperties;
        private readonly List<DesignTimeProperty> internalReferences = new List<DesignTimeProperty>();
        private int externalReferenceCount;
        private bool removed;
        private bool disposed;
        private bool tracked;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an object of the given type with one property for each design-time property
        /// descriptor of the type's content class, each at its initial value.
        /// </summary>
        public DesignTimeContentObject(DesignTimeContent owner, ContentObjectType type, Guid id)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            this.owner = owner;
            this.type = type;
            this.id = id;
            properties = new List<DesignTimeProperty>();
            propertyMap = new Dictionary<ContentObjectPropertyDescriptor, DesignTimeProperty>();
            foreach (ContentObjectPropertyDescriptor descriptor in type.ContentClass.InheritedProperties)
            {
                if (!descriptor.IsDesignTimeProperty || propertyMap.ContainsKey(descriptor))
                {
                    continue;
                }

                DesignTimeProperty property = descriptor.Type.CreateDesignTimeInstance(this, descriptor);
                properties.Add(property);
                propertyMap.Add(descriptor, property);
            }

            readOnlyProperties = properties.AsReadOnly();

            tracked = true;
        }

        #endregion

        #region Properties

        /// <summary>Gets the content that owns this object.</summary>
        public DesignTimeContent Owner
        {
            get { return owner; }
        }

        /// <summary>Gets the type of this object.</summary>
        public ContentObjectType Type
        {
            get { return type; }
        }

        /// <summary>Gets the unique id of this object.</summary>
        public Guid ID
        {
            get { return id; }
        }

        /// <summary>Gets the unique id of this object.</summary>
        public Guid Id
        {
            get { return id; }
        }

        /// <summary>Gets the properties, in the order of the class's descriptors.</summary>
        public ReadOnlyCollection<DesignTimeProperty> Properties
        {
            get { return readOnlyProperties; }
        }

        /// <summary>Gets or sets the identifier property.</summary>
        public string Identifier
        {
            get { return GetPropertyValue(BaseContentClass.PropertyIdentifier); }
            set { SetPropertyValue(BaseContentClass.PropertyIdentifier, value); }
        }

        /// <summary>Gets or sets the display name property.</summary>
        public string DisplayName
        {
            get { return GetPropertyValue(BaseContentClass.PropertyDisplayName); }
            set { SetPropertyValue(BaseContentClass.PropertyDisplayName, value); }
        }

        /// <summary>Gets the number of references taken with <see cref="AddReference()"/>.</summary>
        public int ExternalReferenceCount
        {
            get { return externalReferenceCount; }
        }

        /// <summary>Gets the number of references from properties of other objects.</summary>
        public int InternalReferenceCount
        {
            get { return internalReferences.Count; }
        }

        /// <summary>Gets the total number of references.</summary>
        public int ReferenceCount
        {
            get { return externalReferenceCount + internalReferences.Count; }
        }

        /// <summary>Mark flag of <see cref="DesignTimeContent.Cleanup"/>.</summary>
        public bool Visited { get; set; }

        /// <summary>Gets whether the object was removed from its content.</summary>
        public bool IsRemoved
        {
            get { return removed; }
        }

        /// <summary>Gets whether the object is disposed.</summary>
        public bool IsDisposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// True once construction is done and until disposal: value changes are then reported to
        /// the owning content.
        /// </summary>
        internal bool IsTracked
        {
            get { return tracked && !disposed; }
        }

        #endregion

        #region Events

        /// <summary>Raised after a property of this object changed its value.</summary>
        public event EventHandler<DesignTimePropertyEventArgs> PropertyChanged;

        #endregion

        #region Properties access

        /// <summary>Gets the property for a descriptor, or null when the object has none.</summary>
        public DesignTimeProperty GetProperty(ContentObjectPropertyDescriptor descriptor)
        {
            DesignTimeProperty property;
            if (descriptor != null && propertyMap.TryGetValue(descriptor, out property))
            {
                return property;
            }

            return null;
        }

        /// <summary>Gets the typed property for a descriptor, or null when the object has none.</summary>
        public DesignTimeProperty<TDesignTimeValueType> GetProperty<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            return (DesignTimeProperty<TDesignTimeValueType>)GetProperty((ContentObjectPropertyDescriptor)descriptor);
        }

        /// <summary>
        /// Gets a property value; an object without the property gives the descriptor's initial
        /// value.
        /// </summary>
        public TDesignTimeValueType GetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            var property = GetProperty(descriptor);
            return property == null ? descriptor.InitialValue : property.Value;
        }

        /// <summary>Sets a property value.</summary>
        /// <exception cref="ArgumentException">The object has no such property.</exception>
        public void SetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, TDesignTimeValueType value)
        {
            var property = GetProperty(descriptor);
            if (property == null)
            {
                throw new ArgumentException("content object " + this + " has no property " + descriptor, nameof(descriptor));
            }

            property.Value = value;
        }

        /// <summary>Finds a property by the identifier of its descriptor.</summary>
        public DesignTimeProperty FindPropertyByIdentifier(string identifier)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].Description.Identifier == identifier)
                {
                    return properties[i];
                }
            }

            return null;
        }

        /// <summary>Finds a property by the display name of its descriptor.</summary>
        public DesignTimeProperty FindPropertyByDisplayName(string displayName)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].Description.DisplayName == displayName)
                {
                    return properties[i];
                }
            }

            return null;
        }

        /// <summary>Gets whether the object has a property for the descriptor.</summary>
        public bool HasProperty(ContentObjectPropertyDescriptor descriptor)
        {
            return descriptor != null && propertyMap.ContainsKey(descriptor);
        }

        internal void OnPropertyValueChanged(DesignTimeProperty property)
        {
            PropertyChanged?.Invoke(this, new DesignTimePropertyEventArgs(property));
        }

        #endregion

        #region References

        /// <summary>Adds an external reference.</summary>
        public void AddReference()
        {
            ++externalReferenceCount;
        }

        /// <summary>
        /// Adds a reference held by a property of another object. <paramref name="ignore"/> of
        /// them do not count as external references.
        /// </summary>
        public void AddReference(DesignTimeProperty property, int ignore)
        {
            internalReferences.Add(property);
            externalReferenceCount += 1 - ignore;
        }

        /// <summary>Removes a reference held by a property of another object.</summary>
        public void RemoveReference(DesignTimeProperty property, int ignore)
        {
            internalReferences.Remove(property);
            externalReferenceCount -= 1 - ignore;
        }

        /// <summary>
        /// Releases an external reference; at zero the content is told that the object may be
        /// released.
        /// </summary>
        public void Release()
        {
            if (externalReferenceCount > 0)
            {
                --externalReferenceCount;
            }

            if (externalReferenceCount == 0)
            {
                owner?.SuggestReleaseObject(this);
            }
        }

        /// <summary>Gets the properties of other objects that refer to this object.</summary>
        public IList<DesignTimeProperty> GetReferencingProperties()
        {
            return internalReferences.AsReadOnly();
        }

        /// <summary>
        /// Gets the chain of reference properties from a root object down to this object, first
        /// the property of the root; empty for an object that nothing refers to. Where several
        /// properties refer to an object, the first one found is followed.
        /// </summary>
        public LinkedList<DesignTimeProperty> GetPath()
        {
            var path = new LinkedList<DesignTimeProperty>();
            var visited = new HashSet<DesignTimeContentObject> { this };
            DesignTimeContentObject current = this;
            while (current.internalReferences.Count > 0)
            {
                DesignTimeProperty referrer = current.internalReferences[0];
                if (!visited.Add(referrer.OwnerObject))
                {
                    break;
                }

                path.AddFirst(referrer);
                current = referrer.OwnerObject;
            }

            return path;
        }

        #endregion

        #region Lifetime

        /// <summary>Marks the object as removed from its content.</summary>
        public void MarkRemoved()
        {
            removed = true;
        }

        /// <summary>
        /// Drops the references the object's properties hold on other objects.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            if (owner != null)
            {
                foreach (DesignTimeProperty property in properties)
                {
                    if (property is ObjectRefDesignTimeProperty refProperty)
                    {
                        var target = refProperty.Value;
                        if (target != null && target != this)
                        {
                            target.RemoveReference(property, 1);
                        }
                    }
                    else if (property is ObjectRefCollectionDesignTimeProperty collectionProperty && collectionProperty.Value != null)
                    {
                        foreach (var target in collectionProperty.Value.Elements)
                        {
                            if (target != null && target != this)
                            {
                                target.RemoveReference(property, 1);
                            }
                        }
                    }
                }
            }

            foreach (DesignTimeProperty property in properties)
            {
                property.Dispose();
            }

            disposed = true;
            PropertyChanged = null;
        }

        #endregion

        public override string ToString()
        {
            var identifier = GetPropertyValue(BaseContentClass.PropertyIdentifier);
            return string.IsNullOrEmpty(identifier) ? type.Name + " " + id : identifier;
        }
    }
}
