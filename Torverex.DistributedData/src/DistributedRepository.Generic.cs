using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.DistributedData.Properties;

namespace Torverex.DistributedData
{
    /// <summary>
    /// A repository of distributed objects of one kind. Objects are created and deleted through the pool, so every instance sharing the repository
    /// holds the same objects.
    /// </summary>
    /// <typeparam name="TObjectType">The type of the objects</typeparam>
    public abstract class DistributedRepository<TObjectType> : DistributedRepository where TObjectType : DistributedObject
    {
        #region Fields
        private readonly object _objectLock = new object();
        private readonly Dictionary<string, TObjectType> _objectsByIdentifier = new Dictionary<string, TObjectType>();
        private readonly List<TObjectType> _objectList = new List<TObjectType>();
        private readonly FunctionRepository[] _functionRepositories;
        private TObjectType[] _objectSnapshot = Array.Empty<TObjectType>();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new distributed repository
        /// </summary>
        /// <param name="instanceRepositoryPool">The pool this repository is linked to</param>
        /// <param name="name">The unique name of the repository in the pool</param>
        /// <param name="functionRepositories">The function repositories that receive the objects providing their function</param>
        /// <param name="enforceLocalObjectLifetime">Are remote update notifications allowed to manipulate the lifetime of locally hosted objects?</param>
        /// <param name="version">The version to use</param>
        protected DistributedRepository(InstanceRepositoryPool instanceRepositoryPool, string name, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime, int version)
            : base(instanceRepositoryPool, name, enforceLocalObjectLifetime, version)
        {
            _functionRepositories = functionRepositories?.ToArray() ?? Array.Empty<FunctionRepository>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the object with the given identifier, or null.
        /// </summary>
        public new TObjectType this[string objectIdentifier] => objectIdentifier != null && TryGet(objectIdentifier, out var theObject) ? theObject : null;

        /// <summary>
        /// Gets the objects of this repository in the order they were created.
        /// </summary>
        public new IReadOnlyCollection<TObjectType> Objects
        {
            get
            {
                lock (_objectLock)
                {
                    return _objectSnapshot;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates an object in all instances sharing this repository.
        /// </summary>
        /// <param name="type">The type of the object</param>
        /// <param name="identifier">The identifier of the object</param>
        /// <returns>The object (an existing one with the same identifier) or null if the pool did not create it</returns>
        public TObjectType CreateObject(string type, string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            if (!TryGet(identifier, out _))
            {
                Owner.PublishCreateObject(this, type, identifier);
            }
            return this[identifier];
        }

        /// <summary>
        /// Deletes an object in all instances sharing this repository.
        /// </summary>
        /// <param name="identifier">The identifier of the object</param>
        public void DeleteObject(string identifier)
        {
            Owner.PublishDeleteObject(this, identifier);
        }

        /// <summary>
        /// Deletes all objects in all instances sharing this repository.
        /// </summary>
        public void Clear()
        {
            Owner.PublishClearRepository(this);
        }

        /// <summary>
        /// Creates the local object of the given type.
        /// </summary>
        /// <param name="type">The type of the object</param>
        /// <param name="identifier">The identifier of the object</param>
        /// <returns>The new object or null if the type is not supported</returns>
        protected abstract TObjectType Construct(string type, string identifier);

        /// <summary>
        /// Called after an object was added.
        /// </summary>
        protected virtual void OnObjectCreated(TObjectType newObject)
        {
        }

        /// <summary>
        /// Called after an object was removed.
        /// </summary>
        protected virtual void OnObjectDeleted(TObjectType oldObject)
        {
        }

        protected override DistributedObject GetObject(string identifier) => this[identifier];

        protected override IEnumerable<DistributedObject> GetObjects() => Objects;

        private bool TryGet(string identifier, out TObjectType theObject)
        {
            lock (_objectLock)
            {
                return _objectsByIdentifier.TryGetValue(identifier, out theObject);
            }
        }

        private TObjectType AddConstructed(string objectType, string objectIdentifier)
        {
            var newObject = Construct(objectType, objectIdentifier);
            if (newObject == null)
            {
                Owner.NotifyRepositoryInconsistency(string.Format(Resources.RepositoryInconsistency_UnknownObjectType, Name, objectType, objectIdentifier));
                return null;
            }

            lock (_objectLock)
            {
                if (_objectsByIdentifier.TryGetValue(objectIdentifier, out var existing))
                {
                    return existing;
                }
                _objectsByIdentifier[objectIdentifier] = newObject;
                _objectList.Add(newObject);
                _objectSnapshot = _objectList.ToArray();
            }

            foreach (var functionRepository in _functionRepositories)
            {
                functionRepository.AddObject(newObject);
            }
            Interlocked.Increment(ref UpdateIndex);
            OnObjectCreated(newObject);
            return newObject;
        }

        private void RemoveObject(TObjectType oldObject)
        {
            lock (_objectLock)
            {
                if (!_objectsByIdentifier.Remove(oldObject.Identifier))
                {
                    return;
                }
                _objectList.Remove(oldObject);
                _objectSnapshot = _objectList.ToArray();
            }

            foreach (var functionRepository in _functionRepositories)
            {
                functionRepository.RemoveObject(oldObject);
            }
            Interlocked.Increment(ref UpdateIndex);
            OnObjectDeleted(oldObject);
        }
        #endregion

        #region Pool handling
        internal override void CreateObjectFromPool(string objectType, string objectIdentifier, bool isLocalRequest)
        {
            if (EnforceLocalObjectLifetime && !isLocalRequest)
            {
                return;
            }

            if (objectIdentifier != null && !TryGet(objectIdentifier, out _))
            {
                AddConstructed(objectType, objectIdentifier);
            }
        }

        internal override void SynchronizeObjectListWithPool(bool removeExcessObjects, string[] objectTypes, string[] objectIdentifiers, int incomingVersion, byte[][] objectProperties)
        {
            if (!AcceptRepositoryVersion(incomingVersion))
            {
                Owner.NotifyRepositoryInconsistency(string.Format(Resources.RepositoryInconsistency_VersionMismatch, Name, incomingVersion, Version));
                return;
            }

            var received = new HashSet<string>();
            for (var i = 0; i < objectIdentifiers.Length; i++)
            {
                var identifier = objectIdentifiers[i];
                var properties = objectProperties != null && i < objectProperties.Length ? objectProperties[i] : null;
                if (identifier == null)
                {
                    // the property storage object of the repository itself
                    if (properties != null)
                    {
                        GetRepositoryStorageObject().SetPropertiesFromPool(removeExcessObjects, properties);
                    }
                    continue;
                }

                received.Add(identifier);
                if (!TryGet(identifier, out var theObject))
                {
                    theObject = AddConstructed(objectTypes[i], identifier);
                }
                if (theObject != null && properties != null)
                {
                    theObject.SetPropertiesFromPool(removeExcessObjects, properties);
                }
            }

            if (removeExcessObjects)
            {
                foreach (var theObject in Objects)
                {
                    if (!received.Contains(theObject.Identifier))
                    {
                        RemoveObject(theObject);
                    }
                }
            }

            Interlocked.Increment(ref UpdateIndex);
            OnReload();
        }

        internal override void DeleteObjectFromPool(string objectIdentifier, bool isLocalRequest)
        {
            if (EnforceLocalObjectLifetime && !isLocalRequest)
            {
                return;
            }

            if (objectIdentifier != null && TryGet(objectIdentifier, out var oldObject))
            {
                RemoveObject(oldObject);
            }
        }

        internal override void ClearRepositoryFromPool(bool isLocalRequest)
        {
            if (EnforceLocalObjectLifetime && !isLocalRequest)
            {
                return;
            }

            foreach (var oldObject in Objects)
            {
                RemoveObject(oldObject);
            }
        }

        protected internal override void EnumerateObjects(out string[] objectTypes, out string[] objectIdentifiers, out byte[][] objectProperties)
        {
            var objects = Objects.ToArray();
            var storageObject = GetRepositoryStorageObject();

            // the first entry carries the properties of the repository itself
            objectTypes = new string[objects.Length + 1];
            objectIdentifiers = new string[objects.Length + 1];
            objectProperties = new byte[objects.Length + 1][];
            objectTypes[0] = storageObject.Type;
            objectIdentifiers[0] = null;
            objectProperties[0] = storageObject.SerializeAllProperties();
            for (var i = 0; i < objects.Length; i++)
            {
                objectTypes[i + 1] = objects[i].Type;
                objectIdentifiers[i + 1] = objects[i].Identifier;
                objectProperties[i + 1] = objects[i].SerializeAllProperties();
            }
        }
        #endregion
    }
}
