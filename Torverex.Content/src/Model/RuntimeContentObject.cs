using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Content.Model
{
    /// <summary>
    /// A content object as the engine runs it: created by a <see cref="ContentObjectFactory"/>,
    /// registered in a <see cref="RuntimeContent"/> and initialized from its
    /// <see cref="DesignTimeContentObject"/>.
    /// </summary>
    /// <remarks>
    /// Reference-counted: every AddReference needs a matching Release. When the last reference
    /// goes, the object is released: <see cref="OnReleasing"/> runs, properties of other objects
    /// that refer to it are cleared and it leaves its content.
    /// </remarks>
    public abstract class RuntimeContentObject : IRuntimeContentObject, IDisposable
    {
        #region Members

        /// <summary>
        /// When true, reading an object-reference property adds a reference that the reader must
        /// release.
        /// </summary>
        public static bool ManageReferenceCounterOnValueAccess;

        private readonly RuntimeContent owner;
        private readonly ContentObjectType type;
        private readonly Guid id;
        private readonly object designTimeObjectIdentificator;
        private readonly List<RuntimeProperty> properties = new List<RuntimeProperty>();
        private readonly Dictionary<ContentObjectPropertyDescriptor, RuntimeProperty> propertyMap = new Dictionary<ContentObjectPropertyDescriptor, RuntimeProperty>();
        private readonly List<RuntimeProperty> internalReferences = new List<RuntimeProperty>();
        private ReadOnlyCollection<RuntimeProperty> readOnlyProperties;
        private int referenceCount;
        private bool initialized;
        private bool released;
        private bool disposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the object with one property for each runtime property descriptor of the type's
        /// content class, each at its initial value.
        /// </summary>
        protected RuntimeContentObject(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
        {
            this.owner = owner;
            this.type = type;
            this.id = id;
            this.designTimeObjectIdentificator = designTimeObjectIdentificator;
            if (type != null)
            {
                foreach (ContentObjectPropertyDescriptor descriptor in type.ContentClass.InheritedProperties)
                {
                    if (!descriptor.IsRuntimeProperty || propertyMap.ContainsKey(descriptor))
                    {
                        continue;
                    }

                    RuntimeProperty property = descriptor.Type.CreateRuntimeInstance(this, descriptor);
                    properties.Add(property);
                    propertyMap.Add(descriptor, property);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>Gets the runtime content this object is registered in.</summary>
        public RuntimeContent Owner
        {
            get { return owner; }
        }

        /// <summary>Gets the type of this object.</summary>
        public ContentObjectType Type
        {
            get { return type; }
        }

        /// <summary>Gets the id of this object (the id of its design-time object).</summary>
        public Guid ID
        {
            get { return id; }
        }

        /// <summary>Gets the id of this object.</summary>
        public Guid Id
        {
            get { return id; }
        }

        /// <summary>Gets the identification of the design-time object this object was made from.</summary>
        public object DesignTimeObjectIdentificator
        {
            get { return designTimeObjectIdentificator; }
        }

        /// <summary>Gets the identifier property.</summary>
        public string Identifier
        {
            get { return GetPropertyValue(BaseContentClass.PropertyIdentifier); }
        }

        /// <summary>Gets the display name property.</summary>
        public string DisplayName
        {
            get { return GetPropertyValue(BaseContentClass.PropertyDisplayName); }
        }

        /// <summary>Gets the runtime properties.</summary>
        public ReadOnlyCollection<RuntimeProperty> Properties
        {
            get { return readOnlyProperties ?? (readOnlyProperties = properties.AsReadOnly()); }
        }

        /// <summary>Gets the current reference count.</summary>
        public int ReferenceCount
        {
            get { return Volatile.Read(ref referenceCount); }
        }

        /// <summary>Gets whether <see cref="Initialize"/> has run.</summary>
        public bool IsInitialized
        {
            get { return initialized; }
        }

        /// <summary>Gets whether the object has been released.</summary>
        public bool IsReleased
        {
            get { return released; }
        }

        #endregion

        #region Events

        /// <summary>Raised after a runtime property of this object changed its value.</summary>
        public event EventHandler<ValueEventArgs<RuntimeProperty>> PropertyChanged;

        #endregion

        #region Initialization

        /// <summary>
        /// Takes the values of the design-time object: every runtime property that also exists at
        /// design time receives the design-time value.
        /// </summary>
        public void Initialize(DesignTimeContentObject specification)
        {
            OnInitializing(specification);
            initialized = true;
            OnInitialized(specification);
        }

        /// <summary>
        /// Copies the design-time values; overrides read further values from the specification
        /// and must call the base.
        /// </summary>
        protected virtual void OnInitializing(DesignTimeContentObject spec)
        {
            if (spec == null)
            {
                return;
            }

            for (int i = 0; i < properties.Count; i++)
            {
                RuntimeProperty property = properties[i];
                if (!property.Description.IsDesignTimeProperty)
                {
                    continue;
                }

                DesignTimeProperty source = spec.GetProperty(property.Description);
                if (source != null)
                {
                    property.AssignDesignTimePropertyValue(owner, source, this);
                }
            }
        }

        /// <summary>Called once the design-time values are taken.</summary>
        protected virtual void OnInitialized(DesignTimeContentObject specification)
        {
        }

        #endregion

        #region Properties access

        /// <summary>Gets the runtime property for a descriptor, or null.</summary>
        public RuntimeProperty GetProperty(ContentObjectPropertyDescriptor descriptor)
        {
            RuntimeProperty property;
            if (descriptor != null && propertyMap.TryGetValue(descriptor, out property))
            {
                return property;
            }

            return null;
        }

        /// <summary>Gets the typed runtime property for a descriptor, or null.</summary>
        public RuntimeProperty<TRuntimeValueType> GetProperty<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            return (RuntimeProperty<TRuntimeValueType>)GetProperty((ContentObjectPropertyDescriptor)descriptor);
        }

        /// <summary>
        /// Gets a runtime value; an object without the property gives the default value of the
        /// runtime type.
        /// </summary>
        public TRuntimeValueType GetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor)
        {
            var property = GetProperty(descriptor);
            return property == null ? default(TRuntimeValueType) : property.Value;
        }

        /// <summary>Sets a runtime value.</summary>
        /// <exception cref="ArgumentException">The object has no such property.</exception>
        public void SetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, TRuntimeValueType value)
        {
            var property = GetProperty(descriptor);
            if (property == null)
            {
                throw new ArgumentException("content object " + this + " has no runtime property " + descriptor, nameof(descriptor));
            }

            property.Value = value;
        }

        /// <summary>
        /// Sets a runtime value on behalf of the object itself, also for properties that only the
        /// owner may write.
        /// </summary>
        protected void SetPropertyValueInternal<TDesignTimeValueType, TRuntimeValueType>(ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, TRuntimeValueType value)
        {
            var property = GetProperty(descriptor);
            if (property != null)
            {
                property.SetValueFromOwner(this, value);
            }
        }

        /// <summary>Finds a runtime property by the identifier of its descriptor.</summary>
        public RuntimeProperty FindPropertyByIdentifier(string identifier)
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

        /// <summary>
        /// Takes the value of one design-time property into the runtime property of the same
        /// descriptor, as <see cref="Initialize"/> does for all of them; an object without that
        /// runtime property is left as it is.
        /// </summary>
        public void UpdatePropertyValueFromDesignTime(DesignTimeProperty designTimeProperty)
        {
            RuntimeProperty property = GetProperty(designTimeProperty.Description);
            if (property != null)
            {
                property.AssignDesignTimePropertyValue(owner, designTimeProperty, this);
            }
        }

        /// <summary>Called after a runtime property changed its value.</summary>
        protected virtual void OnPropertyChanged(RuntimeProperty property)
        {
        }

        internal void NotifyPropertyChanged(RuntimeProperty property)
        {
            OnPropertyChanged(property);
            PropertyChanged?.Invoke(this, new ValueEventArgs<RuntimeProperty>(property));
            owner?.RaisePropertyChanged(property);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Finds a method that the content class of this object declares (own or inherited), by
        /// its name; null if the class declares none of that name.
        /// </summary>
        public RuntimeContentObjectMethod FindMethodByIdentifier(string identifier)
        {
            if (type == null)
            {
                return null;
            }

            foreach (ContentObjectMethodDescriptor descriptor in type.ContentClass.InheritedMethods)
            {
                if (descriptor.Name == identifier)
                {
                    return new RuntimeContentObjectMethod(this, descriptor);
                }
            }

            return null;
        }

        /// <summary>
        /// Calls a content method by its name; the values of Out and InOut arguments are written
        /// back into <paramref name="args"/>.
        /// </summary>
        /// <returns>The return value, or null for a method without one.</returns>
        /// <exception cref="MissingMethodException">The content class declares no such method.</exception>
        public object CallContentMethodInOut(string name, object[] args)
        {
            RuntimeContentObjectMethod method = FindMethodByIdentifier(name);
            if (method == null)
            {
                throw new MissingMethodException("content object " + this + " has no method " + name);
            }

            return method.Invoke(args);
        }

        #endregion

        #region References

        /// <summary>Adds a reference.</summary>
        public void AddReference()
        {
            Interlocked.Increment(ref referenceCount);
        }

        /// <summary>Releases a reference; the last one releases the object.</summary>
        public void Release()
        {
            if (Interlocked.Decrement(ref referenceCount) == 0 && InternalReferenceCount == 0)
            {
                ReleaseInstance();
            }
        }

        /// <summary>Gets the number of references held by properties of other objects.</summary>
        public int InternalReferenceCount
        {
            get
            {
                lock (internalReferences)
                {
                    return internalReferences.Count;
                }
            }
        }

        /// <summary>Releases the object when it is not null.</summary>
        public static void SafeRelease(RuntimeContentObject o)
        {
            o?.Release();
        }

        /// <summary>Releases the object when it is not null.</summary>
        public static void SafeRelease(IRuntimeContentObject o)
        {
            o?.Release();
        }

        /// <summary>Records that a property of another object refers to this object.</summary>
        internal void AddInternalReference(RuntimeProperty property)
        {
            lock (internalReferences)
            {
                internalReferences.Add(property);
            }
        }

        /// <summary>Removes one record of a property referring to this object.</summary>
        internal void RemoveOneInternalReferenceTo(RuntimeProperty property)
        {
            bool unused;
            lock (internalReferences)
            {
                internalReferences.Remove(property);
                unused = internalReferences.Count == 0;
            }

            // An object that only properties kept alive goes when the last of them lets it go.
            if (unused && ReferenceCount == 0 && initialized)
            {
                ReleaseInstance();
            }
        }

        /// <summary>Records that a property of another object refers to this object.</summary>
        internal void AddManagedProperty(RuntimeProperty property)
        {
            AddInternalReference(property);
        }

        /// <summary>Removes one record of a property referring to this object.</summary>
        internal void RemoveManagedProperty(RuntimeProperty property)
        {
            RemoveOneInternalReferenceTo(property);
        }

        /// <summary>
        /// Gets whether a property of an object that is still registered in <paramref name="registered"/>
        /// refers to this object.
        /// </summary>
        internal bool IsReferencedFrom(Dictionary<Guid, RuntimeContentObject> registered)
        {
            lock (internalReferences)
            {
                return internalReferences.Exists(p => p.OwnerObject != null && registered.TryGetValue(p.OwnerObject.ID, out var holder) && ReferenceEquals(holder, p.OwnerObject));
            }
        }

        private void ReleaseInstance()
        {
            if (released)
            {
                return;
            }

            released = true;
            OnReleasing();

            RuntimeProperty[] referencing;
            lock (internalReferences)
            {
                referencing = internalReferences.ToArray();
                internalReferences.Clear();
            }

            foreach (RuntimeProperty property in referencing)
            {
                property.ReleaseRuntimeObjectInstance(this);
            }

            OnDestroy();
            owner?.RemoveReleased(this);
            Dispose();
        }

        /// <summary>Called when the last reference is released.</summary>
        protected virtual void OnReleasing()
        {
        }

        /// <summary>Called after the references held by other objects were dropped, before the object is disposed.</summary>
        protected virtual void OnDestroy()
        {
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        public override string ToString()
        {
            return "[" + (type != null ? type.Name : GetType().Name) + " " + id + "]";
        }
    }
}
