/*
 * Keeps an in-memory cache of typed stored properties and staged sets for one repository, object
 * and namespace, and stages changes to them until a commit. Property and set instances are built
 * by the injected factories and held in two dictionaries keyed by identifier. Change notifications
 * either apply a value to a cached instance or create a new one, and they record the identifier as
 * changed. OnPropertyChangeCommit then calls Commit on each recorded property and set, clears
 * those records and finally drops the properties queued by OnPropertyDeleting, so staged changes
 * go through only when that method runs.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <summary>
    /// The three identifiers are fixed at construction and passed unchanged to every factory call
    /// and database delete, so one instance always addresses the same repository, object and
    /// namespace.
    /// </summary>
    internal class Namespace : IStoredPropertyNamespace
    {
        private readonly IStoredRepositoryAccessor database;
        private readonly IStoredPropertyFactory propertyFactory;
        private readonly IStoredPropertySetFactory propertySetFactory;
        private readonly string repositoryIdentifier;
        private readonly string objectIdentifier;
        private readonly string namespaceIdentifier;

        /// <summary>
        /// Identifiers of properties with staged values waiting for OnPropertyChangeCommit; because
        /// this is a hash set, a property changed several times before a commit is committed once.
        /// </summary>
        private readonly HashSet<string> changedProperties = new HashSet<string>(); 
        /// <summary>
        /// Identifiers of sets with staged element changes waiting for OnPropertyChangeCommit,
        /// deduplicated in the same way as changed properties.
        /// </summary>
        private readonly HashSet<string> changedPropertySets = new HashSet<string>(); 
        /// <summary>
        /// Identifiers queued by OnPropertyDeleting; this is a list, so duplicates are kept, which
        /// does no harm because removing an absent key from the dictionary does nothing.
        /// </summary>
        private readonly List<string> propertiesToRemove = new List<string>();
        /// <summary>
        /// Cache of property instances by identifier, holding every element type behind the
        /// non-generic interface; the typed accessors cast back and rely on the caller naming the
        /// right type.
        /// </summary>
        private readonly Dictionary<string, IStoredProperty> properties = new Dictionary<string, IStoredProperty>();
        /// <summary>
        /// Cache of staged sets by identifier, stored and cast back in the same way as the property
        /// cache.
        /// </summary>
        private readonly Dictionary<string, IStagedSet> propertySets = new Dictionary<string, IStagedSet>();

        public Namespace(
            IStoredRepositoryAccessor database,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory,
            string repositoryIdentifier, 
            string objectIdentifier, 
            string namespaceIdentifier)
        {
            // Each dependency and identifier is checked up front so later factory and database
            // calls never receive a null; empty identifiers are rejected as well.
            if (null == database)
                throw new ArgumentNullException("database");
            if (null == propertyFactory)
                throw new ArgumentNullException("propertyFactory");
            if (null == propertySetFactory)
                throw new ArgumentNullException("propertySetFactory");

            if (string.IsNullOrEmpty(repositoryIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "repositoryIdentifier");
            if (string.IsNullOrEmpty(objectIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "objectIdentifier");
            if (string.IsNullOrEmpty(namespaceIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "namespaceIdentifier");

            this.database = database;
            this.propertyFactory = propertyFactory;
            this.propertySetFactory = propertySetFactory;

            this.repositoryIdentifier = repositoryIdentifier;
            this.objectIdentifier = objectIdentifier;
            this.namespaceIdentifier = namespaceIdentifier;
        }

        public string RepositoryIdentifier
        {
            get { return repositoryIdentifier; }
        }

        public string ObjectIdentifier
        {
            get { return objectIdentifier; }
        }

        public string NamespaceIdentifier
        {
            get { return namespaceIdentifier; }
        }

        /// <summary>
        /// Registers a new property without staging a value, so it is not marked changed and a
        /// commit leaves it alone. Returns null, not the cached instance, when the identifier
        /// already exists. The result is cast to the concrete StoredProperty&lt;T&gt;, so a type
        /// string that disagrees with T throws InvalidCastException before anything is cached.
        /// </summary>
        public IStoredProperty<T> CreateProperty<T>(string type, string propertyIdentifier)
        {
            StoredProperty<T> property = null;

            if (!properties.ContainsKey(propertyIdentifier))
            {
                // The namespace identifier is passed before the object identifier to match the
                // factory's parameter order.
                property = (StoredProperty<T>)propertyFactory.Create(type, database, RepositoryIdentifier, NamespaceIdentifier, ObjectIdentifier, propertyIdentifier);
                this.properties.Add(propertyIdentifier, property);
            }

            return property;
        }

        /// <summary>
        /// Like the overload above, but it stages the initial value through SetStageValue and
        /// records the identifier, so the next OnPropertyChangeCommit commits it. Here the instance
        /// is cached before the cast, so a mismatched T leaves the instance in the dictionary and
        /// then throws.
        /// </summary>
        public IStoredProperty<T> CreateProperty<T>(string type, string propertyIdentifier, T value)
        {
            IStoredProperty<T> property = null;

            if (!properties.ContainsKey(propertyIdentifier))
            {
                var storedProperty = propertyFactory.Create(type, database, RepositoryIdentifier, NamespaceIdentifier, ObjectIdentifier, propertyIdentifier);
                this.properties.Add(propertyIdentifier, storedProperty);

                property = (IStoredProperty<T>)storedProperty;
                property.SetStageValue(value);
                this.changedProperties.Add(propertyIdentifier);
            }
            return property;
        }

        /// <summary>
        /// Fallback for OnPropertyChanging when the identifier is unknown. It creates the property,
        /// applies the value through Apply (the same path used for cached properties) and marks it
        /// changed. It does nothing if the identifier already exists.
        /// </summary>
        private void CreatePropertyChanging<T>(string type, string propertyIdentifier, T value)
        {
            if (!properties.ContainsKey(propertyIdentifier))
            {
                var property = (StoredProperty<T>)this.propertyFactory.Create(type, database, RepositoryIdentifier,NamespaceIdentifier, ObjectIdentifier, propertyIdentifier);
                this.properties.Add(propertyIdentifier, property);
                property.Apply(value);
                this.changedProperties.Add(propertyIdentifier);
            }
        }

        /// <summary>
        /// Set counterpart of the first CreateProperty: caches a new set with no staged change and
        /// returns null when the identifier is taken.
        /// </summary>
        public IStagedSet<T> CreatePropertySet<T>(string type, string propertySetIdentifier)
        {
            StagedSet<T> propertySet = null;

            if (!propertySets.ContainsKey(propertySetIdentifier))
            {
                propertySet = (StagedSet<T>)this.propertySetFactory.Create(type, database, RepositoryIdentifier, NamespaceIdentifier, ObjectIdentifier, propertySetIdentifier);
                this.propertySets.Add(propertySetIdentifier, propertySet);
            }

            return propertySet;
        }

        /// <summary>
        /// Creates the set, seeds it with one element through the public Add and marks it for
        /// commit. Returns null if the identifier already exists.
        /// </summary>
        public IStagedSet<T> CreatePropertySet<T>(string type, string propertySetIdentifier, T value)
        {
            StagedSet<T> propertySet = null;

            if (!propertySets.ContainsKey(propertySetIdentifier))
            {
                propertySet = (StagedSet<T>)this.propertySetFactory.Create(type, database, RepositoryIdentifier, NamespaceIdentifier, ObjectIdentifier, propertySetIdentifier);
                this.propertySets.Add(propertySetIdentifier, propertySet);
                propertySet.Add(value);
                this.changedPropertySets.Add(propertySetIdentifier);
            }

            return propertySet;
        }

        /// <summary>
        /// Makes one DeleteProperty call per cached property while holding the property dictionary
        /// lock, and returns true whatever those calls do. Identifiers go in repository, object,
        /// namespace order here, unlike the factory calls. Only properties are iterated; sets are
        /// not.
        /// </summary>
        public bool Clear()
        {
            lock (properties)
            {
                foreach (var property in properties)
                {
                    database.DeleteProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, property.Key);
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up by identifier and casts to the requested element type. For a missing identifier
        /// the out value is null, because casting null succeeds, and the method returns false. For
        /// an identifier holding another element type, the cast throws InvalidCastException. The
        /// other TryGetProperty overloads work the same way.
        /// </summary>
        public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<bool> property)
        {
            // Lookups reject null or empty identifiers with ArgumentException before the
            // dictionary is touched.
            if (string.IsNullOrEmpty(propertyIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");

            IStoredProperty tmpProperty;
            bool success = properties.TryGetValue(propertyIdentifier, out tmpProperty);
            property = (IStoredProperty<bool>)tmpProperty;

            return success;
        }

        public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<string> property)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");

            IStoredProperty tmpProperty;
            bool success = properties.TryGetValue(propertyIdentifier, out tmpProperty);
            property = (IStoredProperty<string>)tmpProperty;

            return success;
        }

        public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<long> property)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");

            IStoredProperty tmpProperty;
            bool success = properties.TryGetValue(propertyIdentifier, out tmpProperty);
            property = (IStoredProperty<long>)tmpProperty;

            return success;
        }

        public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<double> property)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");

            IStoredProperty tmpProperty;
            bool success = properties.TryGetValue(propertyIdentifier, out tmpProperty);
            property = (IStoredProperty<double>)tmpProperty;

            return success;
        }

        public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<byte[]> property)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");

            IStoredProperty tmpProperty;
            bool success = properties.TryGetValue(propertyIdentifier, out tmpProperty);
            property = (IStoredProperty<byte[]>)tmpProperty;

            return success;
        }

        /// <summary>
        /// Fallback for OnPropertySetValueAdded when the identifier is unknown. It creates the set,
        /// inserts the first element through AddInternal as the cached path does, and marks the set
        /// changed.
        /// </summary>
        private void CreatePropertySetChanging<T>(string type, string propertySetIdentifier, T value)
        {
            if (!propertySets.ContainsKey(propertySetIdentifier))
            {
                var propertySet = (StagedSet<T>)this.propertySetFactory.Create(type, database, RepositoryIdentifier, NamespaceIdentifier, ObjectIdentifier, propertySetIdentifier);
                this.propertySets.Add(propertySetIdentifier, propertySet);
                propertySet.AddInternal(value);
                this.changedPropertySets.Add(propertySetIdentifier);
            }
        }

        /// <summary>
        /// Follows the TryGetProperty pattern: null out value and false for an unknown identifier,
        /// and InvalidCastException for a set of another element type.
        /// </summary>
        public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<bool> propertySet)
        {
            if (string.IsNullOrEmpty(propertySetIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");

            IStagedSet tmpProperty;
            bool success = propertySets.TryGetValue(propertySetIdentifier, out tmpProperty);
            propertySet = (IStagedSet<bool>)tmpProperty;

            return success;
        }

        public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<string> propertySet)
        {
            if (string.IsNullOrEmpty(propertySetIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");

            IStagedSet tmpProperty;
            bool success = propertySets.TryGetValue(propertySetIdentifier, out tmpProperty);
            propertySet = (IStagedSet<string>)tmpProperty;

            return success;
        }

        public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<long> propertySet)
        {
            if (string.IsNullOrEmpty(propertySetIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");

            IStagedSet tmpProperty;
            bool success = propertySets.TryGetValue(propertySetIdentifier, out tmpProperty);
            propertySet = (IStagedSet<long>)tmpProperty;

            return success;
        }

        public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<double> propertySet)
        {
            if (string.IsNullOrEmpty(propertySetIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");

            IStagedSet tmpProperty;
            bool success = propertySets.TryGetValue(propertySetIdentifier, out tmpProperty);
            propertySet = (IStagedSet<double>)tmpProperty;

            return success;
        }

        public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<byte[]> propertySet)
        {
            if (string.IsNullOrEmpty(propertySetIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");

            IStagedSet tmpProperty;
            bool success = propertySets.TryGetValue(propertySetIdentifier, out tmpProperty);
            propertySet = (IStagedSet<byte[]>)tmpProperty;

            return success;
        }

        #region Stored Properties Change

        /// <summary>
        /// Applies a new value to a cached string property, or creates a property typed
        /// System.String when none exists; either way the identifier ends up marked changed. If the
        /// cached property has another element type, the cast throws before anything is recorded.
        /// The bool, long, double and byte[] overloads follow the same steps with their own type
        /// names.
        /// </summary>
        public void OnPropertyChanging(string propertyIdentifier, string value)
        {
            IStoredProperty property;
            if (properties.TryGetValue(propertyIdentifier, out property))
            {
                bool needsCommit = ((StoredProperty<string>) property).Apply(value);
                // Adding an identifier that is already present leaves the set unchanged, so
                // repeated changes before a commit lead to one Commit call.
                bool needsSync = this.changedProperties.Add(propertyIdentifier);
            }
            else
            {
                // This type string must match a factory case, because it chooses the concrete
                // class that the generic cast in CreatePropertyChanging expects.
                CreatePropertyChanging("System.String", propertyIdentifier, value);
            }
        }

        public void OnPropertyChanging(string propertyIdentifier, bool value)
        {
            IStoredProperty property;
            if (properties.TryGetValue(propertyIdentifier, out property))
            {
                bool needsCommit = ((StoredProperty<bool>) property).Apply(value);
                bool needsSync = this.changedProperties.Add(propertyIdentifier);
            }
            else
            {
                CreatePropertyChanging("System.Boolean", propertyIdentifier, value);
            }
        }

        public void OnPropertyChanging(string propertyIdentifier, long value)
        {
            IStoredProperty property;
            if (properties.TryGetValue(propertyIdentifier, out property))
            {
                bool needsCommit = ((StoredProperty<long>) property).Apply(value);
                bool needsSync = this.changedProperties.Add(propertyIdentifier);
            }
            else
            {
                CreatePropertyChanging("System.Int64", propertyIdentifier, value);
            }
        }

        public void OnPropertyChanging(string propertyIdentifier, double value)
        {
            IStoredProperty property;
            if (properties.TryGetValue(propertyIdentifier, out property))
            {
                bool needsCommit = ((StoredProperty<double>) property).Apply(value);
                bool needsSync = this.changedProperties.Add(propertyIdentifier);
            }
            else
            {
                CreatePropertyChanging("System.Double", propertyIdentifier, value);
            }
        }

        public void OnPropertyChanging(string propertyIdentifier, byte[] value)
        {
            IStoredProperty property;
            if (properties.TryGetValue(propertyIdentifier, out property))
            {
                bool needsCommit = ((StoredProperty<byte[]>) property).Apply(value);
                bool needsSync = this.changedProperties.Add(propertyIdentifier);
            }
            else
            {
                CreatePropertyChanging("System.Byte[]", propertyIdentifier, value);
            }
        }

        #endregion

        /// <summary>
        /// Only queues the identifier. The cached instance stays visible to lookups and change
        /// calls until OnPropertyChangeCommit removes it, after committing.
        /// </summary>
        public void OnPropertyDeleting(string propertyIdentifier)
        {
            this.propertiesToRemove.Add(propertyIdentifier);
        }

        #region Property Set Change

        /// <summary>
        /// Removes an element from a cached string set through RemoveInternal and marks the set
        /// changed. Unlike the add path, an unknown set is not created: InvalidOperationException
        /// is thrown instead. The other overloads do the same for their element types.
        /// </summary>
        public void OnPropertySetValueRemoved(string propertySetIdentifier, string strValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<string>)property).RemoveInternal(strValue);
                this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
            }
        }

        public void OnPropertySetValueRemoved(string propertySetIdentifier, bool boolValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<bool>)property).RemoveInternal(boolValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
            }
        }

        public void OnPropertySetValueRemoved(string propertySetIdentifier, long longValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<long>)property).RemoveInternal(longValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
            }
        }

        public void OnPropertySetValueRemoved(string propertySetIdentifier, double doubleValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<double>)property).RemoveInternal(doubleValue);
                this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
            }
        }

        public void OnPropertySetValueRemoved(string propertySetIdentifier, byte[] binaryValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<byte[]>)property).RemoveInternal(binaryValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
            }
        }

        /// <summary>
        /// Adds an element to a cached set, or creates the set with that element when the
        /// identifier is unknown; in both cases the set is marked for the next commit.
        /// </summary>
        public void OnPropertySetValueAdded(string propertySetIdentifier, string strValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<string>)property).AddInternal(strValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                CreatePropertySetChanging("System.String", propertySetIdentifier, strValue);
            }
        }

        public void OnPropertySetValueAdded(string propertySetIdentifier, bool boolValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<bool>)property).AddInternal(boolValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                CreatePropertySetChanging("System.Boolean", propertySetIdentifier, boolValue);
            }
        }

        public void OnPropertySetValueAdded(string propertySetIdentifier, long longValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<long>)property).AddInternal(longValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                CreatePropertySetChanging("System.Int64", propertySetIdentifier, longValue);
            }
        }

        public void OnPropertySetValueAdded(string propertySetIdentifier, double doubleValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<double>)property).AddInternal(doubleValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                CreatePropertySetChanging("System.Double", propertySetIdentifier, doubleValue);
            }
        }

        public void OnPropertySetValueAdded(string propertySetIdentifier, byte[] binaryValue)
        {
            IStagedSet property;
            if (propertySets.TryGetValue(propertySetIdentifier, out property))
            {
                ((StagedSet<byte[]>)property).AddInternal(binaryValue);
                bool needsSync = this.changedPropertySets.Add(propertySetIdentifier);
            }
            else
            {
                CreatePropertySetChanging("System.Byte[]", propertySetIdentifier, binaryValue);
            }
        }

        #endregion

        /// <summary>
        /// Pushes staged changes in three steps: commit each changed property, then each changed
        /// set, then drop queued properties from the cache. Because removal comes last, a property
        /// that was both changed and queued for deletion is committed before it leaves the
        /// dictionary. Identifiers recorded as changed but no longer cached are skipped.
        /// </summary>
        public void OnPropertyChangeCommit()
        {
            lock (this.properties)
            {
                foreach (var identifier in changedProperties)
                {
                    IStoredProperty property;
                    // Each cached instance must implement ICommittable; otherwise the cast throws
                    // in the middle of the loop and the changed records are not cleared.
                    if (properties.TryGetValue(identifier, out property))
                        ((ICommittable)property).Commit();
                }
                // Clearing after the loop, still inside the lock, keeps the records intact until
                // every commit in this pass has returned.
                changedProperties.Clear();
            }

            lock (this.propertySets)
            {
                foreach (var identifier in changedPropertySets)
                {
                    IStagedSet propertySet;
                    if (propertySets.TryGetValue(identifier, out propertySet))
                        ((ICommittable)propertySet).Commit();
                }
                changedPropertySets.Clear();
            }

            // Each removal takes the property lock separately; removing an identifier that is
            // absent or queued twice does nothing.
            foreach (var identifier in this.propertiesToRemove)
            {
                lock (this.properties)
                    this.properties.Remove(identifier);
            }
            this.propertiesToRemove.Clear();
        }
    }
}
