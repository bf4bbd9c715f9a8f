using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Torverex.Base.Cooperation;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Registry of factories and live runtime objects, built from design-time specifications.
    /// </summary>
    public class RuntimeContent : IRuntimeContent
    {
        #region Members

        private readonly object globalLock = new object();
        private readonly object internalReferencesLock = new object();
        private readonly Dictionary<ContentObjectType, ContentObjectFactory> factories = new Dictionary<ContentObjectType, ContentObjectFactory>();
        private readonly Dictionary<Guid, RuntimeContentObject> instances = new Dictionary<Guid, RuntimeContentObject>();
        private readonly ICooperationServer cooperationServer;

        #endregion

        #region Constructors

        public RuntimeContent()
        {
        }

        public RuntimeContent(ICooperationServer cooperationServer)
        {
            this.cooperationServer = cooperationServer;
        }

        #endregion

        #region Events

        public event EventHandler<ValueEventArgs<RuntimeProperty>> PropertyChanged;

        public event NotifyCollectionChangedEventHandler ContentChanged;

        public event EventHandler<ItemCollectionEventArgs<RuntimeContentObject>> CleanupFinished;

        #endregion

        #region Properties

        public IEnumerable<ContentObjectFactory> Factories
        {
            get
            {
                lock (globalLock)
                {
                    return factories.Values.ToList();
                }
            }
        }

        public ICooperationServer CooperationServer
        {
            get { return cooperationServer; }
        }

        public IEnumerable<ContentObjectType> RegisteredTypes
        {
            get
            {
                lock (globalLock)
                {
                    return factories.Keys.ToList();
                }
            }
        }

        /// <summary>Lock taken while objects and their registrations change.</summary>
        public object GlobalLock
        {
            get { return globalLock; }
        }

        /// <summary>Lock taken while reference properties change their targets.</summary>
        public object InternalReferencesLock
        {
            get { return internalReferencesLock; }
        }

        #endregion

        #region Factories

        /// <summary>Registers a factory; a later factory for the same type replaces the earlier one.</summary>
        public void Register(ContentObjectFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            lock (globalLock)
            {
                factories[factory.ManufacturedType] = factory;
            }
        }

        public ContentObjectFactory FindFactory(ContentObjectType type)
        {
            if (type == null)
            {
                return null;
            }

            lock (globalLock)
            {
                ContentObjectFactory factory;
                if (factories.TryGetValue(type, out factory))
                {
                    return factory;
                }

                // A type instance built again with the same identifier still finds its factory.
                return factories.Values.FirstOrDefault(f => f.ManufacturedType.Identifier == type.Identifier);
            }
        }

        public IList<ContentObjectFactory> FindAll(ContentClass contentClass)
        {
            lock (globalLock)
            {
                return factories.Values.Where(f => f.ManufacturedType.ContentClass.IsKindOf(contentClass)).ToList();
            }
        }

        public ContentObjectType FindContentObjectTypeByName(string typeName)
        {
            lock (globalLock)
            {
                return factories.Keys.FirstOrDefault(t => t.Name == typeName);
            }
        }

        public ContentObjectType FindContentObjectTypeByIdentifier(string typeIdentifier)
        {
            lock (globalLock)
            {
                return factories.Keys.FirstOrDefault(t => t.Identifier == typeIdentifier);
            }
        }

        #endregion

        #region Objects

        /// <summary>
        /// Creates an object from a factory under the given id and registers it; the caller holds
        /// one reference.
        /// </summary>
        public RuntimeContentObject Create(ContentObjectFactory factory, Guid id)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            RuntimeContentObject instance = factory.CreateInstance(this, id, id);
            instance.AddReference();
            lock (globalLock)
            {
                instances[id] = instance;
            }

            ContentChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, instance));
            return instance;
        }

        /// <summary>
        /// Creates the runtime object of a design-time object, under the same id, and initializes
        /// it from it; the caller holds one reference.
        /// </summary>
        /// <exception cref="InvalidOperationException">No factory is registered for the type.</exception>
        public RuntimeContentObject Create(DesignTimeContentObject spec, ContentObjectFactory factory = null)
        {
            if (spec == null)
            {
                throw new ArgumentNullException(nameof(spec));
            }

            factory = factory ?? FindFactory(spec.Type);
            if (factory == null)
            {
                throw new InvalidOperationException("no factory registered for " + spec.Type);
            }

            RuntimeContentObject instance = factory.CreateInstance(this, spec.ID, spec.ID);
            instance.AddReference();
            lock (globalLock)
            {
                instances[spec.ID] = instance;
            }

            instance.Initialize(spec);
            ContentChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, instance));
            return instance;
        }

        /// <summary>
        /// Returns the object for the specification with one more reference, creating it only if
        /// it does not already exist.
        /// </summary>
        public RuntimeContentObject EnforceInstance(DesignTimeContentObject spec)
        {
            if (spec == null)
            {
                return null;
            }

            RuntimeContentObject instance = GetInstance(spec.ID);
            return instance ?? Create(spec);
        }

        public RuntimeContentObject GetInstance(Guid id, bool addReference = true)
        {
            RuntimeContentObject instance;
            lock (globalLock)
            {
                if (!instances.TryGetValue(id, out instance) || instance.IsReleased)
                {
                    return null;
                }
            }

            if (addReference)
            {
                instance.AddReference();
            }

            return instance;
        }

        /// <summary>Gets all live objects, of the given class and its subclasses when one is given; adds no reference.</summary>
        public List<RuntimeContentObject> GetAllInstances(ContentClass classFilter = null)
        {
            lock (globalLock)
            {
                return instances.Values
                    .Where(o => !o.IsReleased && (classFilter == null || o.Type.ContentClass.IsKindOf(classFilter)))
                    .ToList();
            }
        }

        /// <summary>
        /// Gets the object with the given identifier property, with one more reference; null when
        /// there is none.
        /// </summary>
        public RuntimeContentObject GetObjectByIdentifier(string identifier)
        {
            if (identifier == null)
            {
                return null;
            }

            RuntimeContentObject found;
            lock (globalLock)
            {
                found = instances.Values.FirstOrDefault(o => !o.IsReleased && identifier.Equals(o.Identifier));
            }

            found?.AddReference();
            return found;
        }

        /// <summary>Removes the object from the registry.</summary>
        public void Remove(RuntimeContentObject runtimeContentObject)
        {
            if (runtimeContentObject == null)
            {
                return;
            }

            bool removed;
            lock (globalLock)
            {
                RuntimeContentObject registered;
                removed = instances.TryGetValue(runtimeContentObject.ID, out registered)
                    && ReferenceEquals(registered, runtimeContentObject)
                    && instances.Remove(runtimeContentObject.ID);
            }

            if (removed)
            {
                ContentChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, runtimeContentObject.ID));
            }
        }

        internal void RemoveReleased(RuntimeContentObject runtimeContentObject)
        {
            Remove(runtimeContentObject);
        }

        /// <summary>
        /// Drops every object that neither a holder nor a property of a registered object refers
        /// to and reports them through CleanupFinished when there were any.
        /// </summary>
        public void Cleanup()
        {
            List<RuntimeContentObject> unused;
            lock (globalLock)
            {
                unused = instances.Values.Where(o => (o.ReferenceCount <= 0 && !o.IsReferencedFrom(instances)) || o.IsReleased).ToList();
                foreach (RuntimeContentObject o in unused)
                {
                    instances.Remove(o.ID);
                }
            }

            if (unused.Count > 0)
            {
                ContentChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, unused.Select(o => o.ID).ToList()));
                foreach (RuntimeContentObject o in unused)
                {
                    o.Dispose();
                }

                CleanupFinished?.Invoke(this, new ItemCollectionEventArgs<RuntimeContentObject>(unused));
            }
        }

        /// <summary>Removes and disposes every object; factories stay registered.</summary>
        public void Clear()
        {
            List<RuntimeContentObject> all;
            lock (globalLock)
            {
                all = instances.Values.ToList();
                instances.Clear();
            }

            ContentChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            foreach (RuntimeContentObject o in all)
            {
                o.Dispose();
            }
        }

        /// <summary>Removes every object and every factory.</summary>
        public void Reset()
        {
            Clear();
            lock (globalLock)
            {
                factories.Clear();
            }
        }

        internal void RaisePropertyChanged(RuntimeProperty property)
        {
            PropertyChanged?.Invoke(this, new ValueEventArgs<RuntimeProperty>(property));
        }

        #endregion
    }
}
