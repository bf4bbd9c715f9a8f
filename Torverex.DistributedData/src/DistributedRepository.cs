using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Torverex.DistributedData.Properties;

using MessagePack;

namespace Torverex.DistributedData
{
    /// <summary>
    /// A repository providing exclusively reading access to distributed objects. This allows for a lightweight monitoring of distributed objects without the risk to pollute the pool with entries.
    /// </summary>
    public abstract class DistributedRepository
    {
        #region Private class RepositoryPropertyStorageObject
        /// <summary>
        /// Hosts the repository's own properties and forwards their notifications to the
        /// repository's events. A reload of this object surfaces as OnPropertyReload, not OnReload.
        /// </summary>
        private sealed class RepositoryPropertyStorageObject : DistributedObject
        {
            public RepositoryPropertyStorageObject(DistributedRepository owner, string type) : base(owner, type, null)
            {
            }

            protected internal override void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
            {
                Owner.OnPropertyUpdate(property, oldValue, newValue);
            }

            protected internal override void OnPropertyListUpdate<TValueType>(IDistributedObjectListProperty<TValueType> property, IReadOnlyCollection<TValueType> oldList, IReadOnlyCollection<TValueType> newList)
            {
                Owner.OnPropertyListUpdate(property, oldList, newList);
            }

            protected override void OnReload()
            {
                Owner.OnPropertyReload();
            }
        }
        #endregion

        #region Fields
        private readonly RepositoryPropertyStorageObject _storageObject;
        private readonly Dictionary<string, MethodInfo> _namedMethods = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// Incremented only at the end of a bulk update from the pool, starting at 0.
        /// DistributedObjectReference compares it to decide when to look an object up again.
        /// </summary>
        internal long UpdateIndex;
        #endregion

        #region Internals
        internal abstract void CreateObjectFromPool(string objectType, string objectIdentifier, bool isLocalRequest);
        internal abstract void SynchronizeObjectListWithPool(bool removeExcessObjects, string[] objectTypes, string[] objectIdentifiers, int incomingVersion, byte[][] objectProperties);
        internal abstract void DeleteObjectFromPool(string objectIdentifier, bool isLocalRequest);
        internal abstract void ClearRepositoryFromPool(bool isLocalRequest);
        protected internal abstract void EnumerateObjects(out string[] objectTypes, out string[] objectIdentifiers, out byte[][] objectProperties);
        protected abstract DistributedObject GetObject(string identifier);
        protected abstract IEnumerable<DistributedObject> GetObjects();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new distributed repository
        /// </summary>
        /// <param name="instanceRepositoryPool">The pool this repository is linked to</param>
        /// <param name="name">The unique name of the repository pool in the pool</param>
        /// <param name="enforceLocalObjectLifetime">Are remote update notifications allowed to manipulate the lifetime of locally hosted objects?</param>
        /// <param name="version">The version to use</param>
        protected DistributedRepository(InstanceRepositoryPool instanceRepositoryPool, string name, bool enforceLocalObjectLifetime, int version)
        {
            Owner = instanceRepositoryPool ?? throw new ArgumentNullException(nameof(instanceRepositoryPool));
            Name = name ?? throw new ArgumentNullException(nameof(name));
            EnforceLocalObjectLifetime = enforceLocalObjectLifetime;
            Version = version;
            // Created before registration with the pool, so the storage object already exists when
            // the pool first receives this repository.
            _storageObject = new RepositoryPropertyStorageObject(this, "(Repository Storage)");

            // analyze methods with the RemoteInvocableAttribute to be executable via remote request
            foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                // GetType() yields the most derived type even inside this base constructor, so
                // subclass methods are found. Private methods declared in base classes are not
                // returned by GetMethods and are never registered.
                foreach (var remoteInvocableAttribute in method.GetCustomAttributes<RemoteInvocableAttribute>())
                {
                    // Keyed per attribute, so one method can be reachable under several names. A
                    // duplicate name keeps whichever method is enumerated last, and reflection
                    // guarantees no order.
                    _namedMethods[remoteInvocableAttribute.MethodName] = method;
                }
            }

            // late binding of the storage property to get the owning repository linked
            instanceRepositoryPool.RegisterRepository(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the instance repository pool being the parent pool of this repository
        /// </summary>
        public InstanceRepositoryPool Owner { get; }

        /// <summary>
        /// Gets the name of the pool as stored in the PES
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the objects of this repository
        /// </summary>
        public DistributedObject this[string objectIdentifier] => GetObject(objectIdentifier);

        /// <summary>
        /// Gets an enumeration of all distributed objects in this repository
        /// </summary>
        public IEnumerable<DistributedObject> Objects => GetObjects();

        /// <summary>
        /// Gets whether a bulk update is currently in progress
        /// </summary>
        public bool IsBulkUpdating { get; private set; }

        /// <summary>
        /// Are remote update notifications allowed to manipulate the lifetime of locally hosted objects?
        /// </summary>
        public bool EnforceLocalObjectLifetime { get; }

        /// <summary>
        /// Gets the version of this repository
        /// </summary>
        public int Version { get; protected set; }

        /// <summary>
        /// Gets or sets the number of property changes in an interval of <see cref="ReloadMergeIntervalMs"/> for objects in this repository that results in repository properties to be reloaded instead
        /// of each individual property. If the repository contains many sensors with values that might be updated at the same time, this mechanism can reduce the number of notifications received
        /// heavily. By default, the <see cref="DistributedRepository.OnPropertyReload"/> event is invoked when more than one property value changed in an interval of <see cref="ReloadMergeIntervalMs"/>.
        /// </summary>
        protected internal int ReloadOnManyObjectPropertyChangesThreshold { get; set; } = 1;
        #endregion

        #region Methods
        /// <summary>
        /// Starts a bulk update on the repository, nothing will happen until <see cref="EndBulkUpdate"/> is called.
        /// </summary>
        public void StartBulkUpdate()
        {
            // Only publishes the request. IsBulkUpdating changes when the pool calls
            // StartBulkUpdateFromPool.
            Owner.PublishStartBulkUpdate(this);
        }

        /// <summary>
        /// Commits the previously issued bulk update.
        /// </summary>
        public void EndBulkUpdate()
        {
            // Likewise only publishes. The reload happens in EndBulkUpdateFromPool.
            Owner.PublishEndBulkUpdate(this);
        }

        /// <summary>
        /// Gets an object that gives access to to the property storage object instance available for every repository in a DPES.
        /// </summary>
        /// <returns>The object instance to access the property storage for the repository</returns>
        public DistributedObject GetRepositoryStorageObject() => _storageObject;

        /// <summary>
        /// Gets the specified property of the repository if it has been registered upfront
        /// </summary>
        /// <typeparam name="TValueType">The type of the property value to get</typeparam>
        /// <param name="propertyName">The name of the registered property</param>
        /// <returns>An instance to interact with the property</returns>
        public IDistributedObjectProperty<TValueType> GetProperty<TValueType>(string propertyName) => _storageObject.GetProperty<TValueType>(propertyName);

        /// <summary>
        /// Gets the specified list property of the repository if it has been registered upfront
        /// </summary>
        /// <typeparam name="TValueType">The type of the property value to get</typeparam>
        /// <param name="propertyName">The name of the registered property</param>
        /// <returns>An instance to interact with the property</returns>
        public IDistributedObjectListProperty<TValueType> GetListProperty<TValueType>(string propertyName) => _storageObject.GetListProperty<TValueType>(propertyName);

        /// <summary>
        /// Commits local changes made to repository properties
        /// </summary>
        public void Commit() => _storageObject.Commit();

        internal void CommitObject(string objectIdentifier, string changedProperty, byte[] newValue) => Owner.PublishChangeObjectProperty(this, objectIdentifier, changedProperty, newValue);

        internal void CommitObject(string objectIdentifier, byte[] changedProperties) => Owner.PublishChangeObjectProperties(this, objectIdentifier, changedProperties);

        internal void InvokeObjectMethod(Guid targetInstance, string objectIdentifier, string methodName, byte[] parameters) => Owner.PublishInvokeObjectMethod(targetInstance, this, objectIdentifier, methodName, parameters);

        internal void StartBulkUpdateFromPool()
        {
            // No nesting count: a second start acts like one, and a single end finishes it.
            IsBulkUpdating = true;
        }

        /// <summary>
        /// By default only an exact version match is accepted. Derived repositories can widen this.
        /// </summary>
        internal virtual bool AcceptRepositoryVersion(int version) => Version == version;

        /// <summary>
        /// Version changes are rejected unless a derived repository overrides this.
        /// </summary>
        internal virtual bool AcceptRepositoryUpdate(int oldVersion, int newVersion) => false;

        internal void ChangeObjectPropertyFromPool(string objectIdentifier, string changedProperty, byte[] newValue, bool isLocalRequest)
        {
            // With local lifetime enforced, remote property changes are dropped for every object,
            // including the repository's own properties.
            if (EnforceLocalObjectLifetime && !isLocalRequest)
            {
                return;
            }

            // A null identifier addresses the repository's own properties. Unknown identifiers are
            // ignored without notice.
            DistributedObject theObject = objectIdentifier != null ? GetObject(objectIdentifier) : _storageObject;
            if (theObject == null)
            {
                return;
            }

            theObject.ChangePropertyFromPool(changedProperty, newValue);
        }

        internal void ChangeObjectPropertiesFromPool(string objectIdentifier, byte[] changedProperties, bool isLocalRequest)
        {
            // Same filtering and object resolution as ChangeObjectPropertyFromPool.
            if (EnforceLocalObjectLifetime && !isLocalRequest)
            {
                return;
            }

            DistributedObject theObject = objectIdentifier != null ? GetObject(objectIdentifier) : _storageObject;
            if (theObject == null)
            {
                return;
            }

            theObject.ChangePropertiesFromPool(changedProperties);
        }

        /// <summary>
        /// Unlike property changes, method calls are not filtered by EnforceLocalObjectLifetime. An
        /// unknown object makes this a no-op.
        /// </summary>
        internal void InvokeObjectMethodFromPool(string objectIdentifier, string methodName, byte[] parameters) => GetObject(objectIdentifier)?.InvokeMethodFromPool(methodName, parameters);

        internal void InvokeRepositoryMethodFromPool(string methodName, byte[] parameters)
        {
            // Unknown method names are ignored.
            if (_namedMethods.TryGetValue(methodName, out var method))
            {
                try
                {
                    // Parameters arrive typeless-serialized from InvokeAt. The declared parameter
                    // types are passed so that values are restored as the method expects them.
                    // Deserialization errors and exceptions thrown by the method are reported as
                    // an inconsistency instead of propagating.
                    method.Invoke(this, (object[])MessagePackSerializer.Typeless.Deserialize(parameters, new DistributedObject.ParameterTypeOptions(method.GetParameters())));
                }
                catch (Exception ex)
                {
                    Owner.NotifyRepositoryInconsistency(string.Format(Resources.RepositoryInconsistency_MethodInvokeError, Name, Name, methodName, ex));
                }
            }
        }

        internal void EndBulkUpdateFromPool()
        {
            // An end without a matching start is ignored.
            if (IsBulkUpdating)
            {
                IsBulkUpdating = false;
                // Incremented before OnReload so that references read inside the handler look
                // their objects up again.
                Interlocked.Increment(ref UpdateIndex);
                OnReload();
            }
        }

        #endregion

        /// <summary>
        /// Remotely invokes a method of this repository at all instances having this repository, including the own instance.
        /// Only when being executed at the target instance, the respective method receives any parameter values provided as dynamic type.
        /// Therefore, any non-primitive type further along the object hierarchy must also be equipped with mechanisms for dynamic type serialization.
        /// </summary>
        /// <param name="methodName">The name of the method to be executed encoded in the <see cref="PoolInterface.IEventInstancePoolEvent"/> data field.</param>
        /// <param name="parameters">Additional parameters being provided to the specified method encoded in the <see cref="PoolInterface.IEventInstancePoolEvent"/> data field as dynamic type.</param>
        protected void InvokeEverywhere(string methodName, params object[] parameters)
        {
            // Guid.Empty addresses every instance, including this one.
            InvokeAt(Guid.Empty, methodName, parameters);
        }

        /// <summary>
        /// Remotely invokes a method of this repository at a specific target instance.
        /// Only when being executed at the target instance, the respective method receives any parameter values provided as dynamic type.
        /// Therefore, any non-primitive type further along the object hierarchy must also be equipped with mechanisms for dynamic type serialization.
        /// </summary>
        /// <param name="targetInstance">The DPES instance identified, where the method is to be executed in the <see cref="PoolInterface.IEventInstancePoolEvent"/> target field.</param>
        /// <param name="methodName">The name of the method to be executed encoded in the <see cref="PoolInterface.IEventInstancePoolEvent"/> data field.</param>
        /// <param name="parameters">Additional parameters being provided to the specified method encoded in the <see cref="PoolInterface.IEventInstancePoolEvent"/> data field as dynamic type.</param>
        protected void InvokeAt(Guid targetInstance, string methodName, params object[] parameters)
        {
            // Typeless serialization embeds type information, which InvokeRepositoryMethodFromPool
            // needs to restore the parameter types.
            Owner.PublishInvokeRepositoryMethod(targetInstance, this, methodName, MessagePackSerializer.Typeless.Serialize(parameters));
        }

        #region Events
        /// <summary>
        /// Can be handled to be informed about property updates of objects managed within the repository.
        /// </summary>
        protected virtual void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
        {
        }

        /// <summary>
        /// Can be handled to be informed about property updates of object list properties managed within the repository.
        /// </summary>
        protected virtual void OnPropertyListUpdate<TValueType>(IDistributedObjectListProperty<TValueType> property, IReadOnlyCollection<TValueType> oldList, IReadOnlyCollection<TValueType> newList)
        {
        }

        /// <summary>
        /// Can be handled to be informed about updates of values of the repository's properties.
        /// </summary>
        protected virtual void OnPropertyReload()
        {
        }

        /// <summary>
        /// Can be handled to be informed about reloads of the repository.
        /// </summary>
        protected virtual void OnReload()
        {
        }
        #endregion


        #region Extension to instance repository pool
        /// <summary>
        /// Registers a new shared property at this repository which is available to all instance having a repository with the same name. The property value is synchronized between all instances.
        /// </summary>
        /// <typeparam name="TValueType">The type of the property value</typeparam>
        /// <param name="propertyName">The name of the property to register</param>
        /// <param name="initialValue">The initial value of the property to apply until the first commit is made</param>
        protected IDistributedObjectProperty<TValueType> RegisterProperty<TValueType>(string propertyName, TValueType initialValue = default) => _storageObject.RegisterProperty(propertyName, initialValue);

        /// <summary>
        /// Registers a new shared list property at this repository which is available to all instance having a repository with the same name. The property value is synchronized between all instances.
        /// </summary>
        /// <typeparam name="TValueType">The type of the property value</typeparam>
        /// <param name="propertyName">The name of the property to register</param>
        protected IDistributedObjectListProperty<TValueType> RegisterListProperty<TValueType>(string propertyName) => _storageObject.RegisterListProperty<TValueType>(propertyName);
        #endregion
    }
}
