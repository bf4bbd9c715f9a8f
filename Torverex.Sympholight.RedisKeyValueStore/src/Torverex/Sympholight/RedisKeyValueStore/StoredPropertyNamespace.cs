/*
 * Keeps a staged, in-memory view of one namespace of one object in one repository. Properties and
 * property sets are created through the injected factories, looked up by identifier and changed
 * through the On handlers, which stage a value and record the identifier as dirty.
 * OnPropertyChangeCommit then commits every dirty property, then every dirty set, and then drops
 * the properties queued by OnPropertyDeleting. The change and add handlers create a missing
 * property or set on first use, picking the factory type string from the value's type, while
 * removing from a missing set throws. Clear works apart from staging and deletes through the
 * repository accessor.
 */
namespace Torverex.Sympholight.RedisKeyValueStore
{
	using System;
	using A;
	using System.Collections.Generic;
	using Torverex.Contracts.Internal.KeyValueStore;
	using Torverex.Sympholight.RedisKeyValueStore.Contracts;
	using Torverex.Sympholight.RedisKeyValueStore.Properties;

	internal class StoredPropertyNamespace:IStoredPropertyNamespace
	{
		private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;
		private readonly IStoredPropertyFactory _propertyFactory;
		private readonly IStoredPropertySetFactory _propertySetFactory;
		/// <summary>
		/// Identifiers of properties whose staged value awaits OnPropertyChangeCommit; a HashSet,
		/// so repeated changes to one property commit it once.
		/// </summary>
		private readonly HashSet<string> _dirtyProperties = new HashSet<string>();
		private readonly HashSet<string> _dirtyPropertySets = new HashSet<string>();
		/// <summary>
		/// Identifiers queued by OnPropertyDeleting; a List, so a repeated deletion is stored
		/// twice, which is harmless because Dictionary.Remove on a missing key just returns false.
		/// </summary>
		private readonly List<string> _deletedProperties = new List<string>();
		/// <summary>
		/// Every property this namespace knows, keyed by identifier; it is also the lock object
		/// used by Clear and OnPropertyChangeCommit.
		/// </summary>
		private readonly Dictionary<string, IStoredProperty> _properties = new Dictionary<string, IStoredProperty>();
		/// <summary>
		/// Sets are stored through their non-generic IStagedSet view, and typed access casts back
		/// to IStagedSet&lt;T&gt; or IStagedSetInternal&lt;T&gt;.
		/// </summary>
		private readonly Dictionary<string, IStagedSet> _propertySets = new Dictionary<string, IStagedSet>();

        /// <summary>
        /// All three collaborators must be non-null and all three identifiers non-empty; they are
        /// fixed for the instance's lifetime and passed to the factories for every property or set
        /// created here.
        /// </summary>
        public StoredPropertyNamespace(IStoredRepositoryAccessor storedRepositoryAccessor, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier)
		{
			if (storedRepositoryAccessor == null)
			{
				throw new ArgumentNullException("storedRepositoryAccessor");
			}

			if (propertyFactory == null)
			{
				throw new ArgumentNullException("propertyFactory");
			}

			if (propertySetFactory == null)
			{
				throw new ArgumentNullException("propertySetFactory");
			}

			if (string.IsNullOrEmpty(repositoryIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "repositoryIdentifier");
			}

			if (string.IsNullOrEmpty(objectIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "objectIdentifier");
			}

			if (string.IsNullOrEmpty(namespaceIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "namespaceIdentifier");
			}

			this._storedRepositoryAccessor = storedRepositoryAccessor;
			this._propertyFactory = propertyFactory;
			this._propertySetFactory = propertySetFactory;

			this.RepositoryIdentifier = repositoryIdentifier;
			this.ObjectIdentifier = objectIdentifier;
			this.NamespaceIdentifier = namespaceIdentifier;
		}

		public string RepositoryIdentifier { get; }

		public string ObjectIdentifier { get; }

		public string NamespaceIdentifier { get; }

		public IStoredProperty<T> CreateProperty<T>(string type, string propertyIdentifier)
		{
			IStoredProperty<T> newProperty = null;

			// An existing identifier is left untouched and the method returns null rather than the
			// existing property. A new property is registered but not marked dirty, since no value
			// is staged, and the cast throws InvalidCastException if the factory's object does not
			// implement IStoredProperty<T>.
			if (!this._properties.ContainsKey(propertyIdentifier))
			{
				newProperty = (IStoredProperty<T>)this._propertyFactory.Create(type, this._storedRepositoryAccessor, this.RepositoryIdentifier,this.NamespaceIdentifier,this.ObjectIdentifier,propertyIdentifier);
				this._properties.Add(propertyIdentifier, newProperty);
			}
			
			return newProperty;
		}

		public IStoredProperty<T> CreateProperty<T>(string type, string propertyIdentifier, T value)
		{
			IStoredProperty<T> newProperty = null;

			if (!this._properties.ContainsKey(propertyIdentifier))
			{
				// The untyped property is added to the dictionary before the cast, so it stays
				// registered under propertyIdentifier even if the cast to IStoredProperty<T>
				// throws.
				var tmpNewProperty = this._propertyFactory.Create(type, this._storedRepositoryAccessor, this.RepositoryIdentifier,this.NamespaceIdentifier,this.ObjectIdentifier,propertyIdentifier);
				this._properties.Add(propertyIdentifier, tmpNewProperty);
				newProperty = (IStoredProperty<T>)tmpNewProperty;
				// The value goes through the public SetStageValue, while the change handlers use
				// TrySetStageValue.
				newProperty.SetStageValue(value);
				// Marking it dirty makes the next OnPropertyChangeCommit commit the staged value.
				this._dirtyProperties.Add(propertyIdentifier);
			}

			return newProperty;
		}

		/// <summary>
		/// Shared by the OnPropertyChanging overloads for an unknown identifier: it creates and
		/// registers the property, stages the value through TrySetStageValue and marks it dirty. It
		/// does nothing if the identifier already exists.
		/// </summary>
		private void CreatePropertyInternal<T>(string type, string propertyIdentifier, T value)
		{
			if (!this._properties.ContainsKey(propertyIdentifier))
			{
				IStoredProperty newProperty = this._propertyFactory.Create(type, this._storedRepositoryAccessor, this.RepositoryIdentifier, this.NamespaceIdentifier, this.ObjectIdentifier, propertyIdentifier);
				this._properties.Add(propertyIdentifier, newProperty);
				((IStageable<T>)newProperty).TrySetStageValue(value);
				this._dirtyProperties.Add(propertyIdentifier);
			}
		}

		/// <summary>
		/// Same contract as the first CreateProperty: null when the identifier already exists, and
		/// a new set is neither filled nor marked dirty.
		/// </summary>
		public IStagedSet<T> CreatePropertySet<T>(string type, string propertySetIdentifier)
		{
			IStagedSetInternal<T> newPropertySet = null;

			if (!this._propertySets.ContainsKey(propertySetIdentifier))
			{
				newPropertySet = (IStagedSetInternal<T>)this._propertySetFactory.Create(type, this._storedRepositoryAccessor, this.RepositoryIdentifier,this.NamespaceIdentifier,this.ObjectIdentifier,propertySetIdentifier);
				this._propertySets.Add(propertySetIdentifier, newPropertySet);
			}

			return newPropertySet;
		}

		public IStagedSet<T> CreatePropertySet<T>(string type, string propertySetIdentifier, T value)
		{
			IStagedSetInternal<T> newPropertySet = null;

			if (!this._propertySets.ContainsKey(propertySetIdentifier))
			{
				newPropertySet = (IStagedSetInternal<T>)this._propertySetFactory.Create(type, this._storedRepositoryAccessor, this.RepositoryIdentifier,this.NamespaceIdentifier,this.ObjectIdentifier,propertySetIdentifier);
				this._propertySets.Add(propertySetIdentifier, newPropertySet);
				// The initial value goes through the public Add, while the handler path in
				// CreatePropertySetInternal uses AddInternal.
				newPropertySet.Add(value);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}

			return newPropertySet;
		}

		/// <summary>
		/// Deletes each known property from the repository through the accessor while holding the
		/// _properties lock. It leaves _properties, the dirty and deleted collections and all
		/// property sets as they are, and always returns true, even when there are no properties.
		/// </summary>
		public bool Clear()
		{
			lock (this._properties)
			{
				foreach (KeyValuePair<string, IStoredProperty> property in this._properties)
				{
					this._storedRepositoryAccessor.DeleteProperty(this.RepositoryIdentifier, this.ObjectIdentifier, this.NamespaceIdentifier, property.Key);
				}
			}
			return true;
		}

		/// <summary>
		/// Each TryGetProperty overload looks the identifier up in the shared _properties
		/// dictionary and casts to the requested type. When absent, the out value is null and false
		/// is returned; when present under another value type, the cast throws
		/// InvalidCastException. A null or empty identifier throws ArgumentException before any
		/// lookup.
		/// </summary>
		public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<bool> property)
		{
			if (string.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
			}

			IStoredProperty foundProperty;
			bool found = this._properties.TryGetValue(propertyIdentifier, out foundProperty);
			property = (IStoredProperty<bool>)foundProperty;
			return found;
		}

		public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<string> property)
		{
			if (string.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
			}

			IStoredProperty foundProperty;
			bool found = this._properties.TryGetValue(propertyIdentifier, out foundProperty);
			property = (IStoredProperty<string>)foundProperty;
			return found;
		}

		public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<long> property)
		{
			if (string.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
			}

			IStoredProperty foundProperty;
			bool found = this._properties.TryGetValue(propertyIdentifier, out foundProperty);
			property = (IStoredProperty<long>)foundProperty;
			return found;
		}

		public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<double> property)
		{
			if (string.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
			}

			IStoredProperty foundProperty;
			bool found = this._properties.TryGetValue(propertyIdentifier, out foundProperty);
			property = (IStoredProperty<double>)foundProperty;
			return found;
		}

		public bool TryGetProperty(string propertyIdentifier, out IStoredProperty<byte[]> property)
		{
			if (string.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
			}

			IStoredProperty foundProperty;
			bool found = this._properties.TryGetValue(propertyIdentifier, out foundProperty);
			property = (IStoredProperty<byte[]>)foundProperty;
			return found;
		}

		/// <summary>
		/// Set counterpart of CreatePropertyInternal, used by OnPropertySetValueAdded for an
		/// unknown identifier: the first value goes in through AddInternal and the set is marked
		/// dirty.
		/// </summary>
		private void CreatePropertySetInternal<T>(string type, string propertySetIdentifier, T value)
		{
			if (!this._propertySets.ContainsKey(propertySetIdentifier))
			{
				IStagedSetInternal<T> newPropertySet = (IStagedSetInternal<T>)this._propertySetFactory.Create(type, this._storedRepositoryAccessor, this.RepositoryIdentifier, this.NamespaceIdentifier, this.ObjectIdentifier, propertySetIdentifier);
				this._propertySets.Add(propertySetIdentifier, newPropertySet);
				newPropertySet.AddInternal(value);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
		}

		/// <summary>
		/// Same pattern as TryGetProperty over _propertySets: false with a null out value when
		/// absent, and InvalidCastException when the set holds another element type.
		/// </summary>
		public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<bool> propertySet)
		{
			if (string.IsNullOrEmpty(propertySetIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");
			}

			IStagedSet foundProperty;
			bool found = this._propertySets.TryGetValue(propertySetIdentifier, out foundProperty);
			propertySet = (IStagedSet<bool>)foundProperty;
			return found;
		}

		public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<string> propertySet)
		{
			if (string.IsNullOrEmpty(propertySetIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");
			}

			IStagedSet foundProperty;
			bool found = this._propertySets.TryGetValue(propertySetIdentifier, out foundProperty);
			propertySet = (IStagedSet<string>)foundProperty;
			return found;
		}

		public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<long> propertySet)
		{
			if (string.IsNullOrEmpty(propertySetIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");
			}

			IStagedSet foundProperty;
			bool found = this._propertySets.TryGetValue(propertySetIdentifier, out foundProperty);
			propertySet = (IStagedSet<long>)foundProperty;
			return found;
		}

		public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<double> propertySet)
		{
			if (string.IsNullOrEmpty(propertySetIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");
			}

			IStagedSet foundProperty;
			bool found = this._propertySets.TryGetValue(propertySetIdentifier, out foundProperty);
			propertySet = (IStagedSet<double>)foundProperty;
			return found;
		}

		public bool TryGetPropertySet(string propertySetIdentifier, out IStagedSet<byte[]> propertySet)
		{
			if (string.IsNullOrEmpty(propertySetIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertySetIdentifier");
			}

			IStagedSet foundProperty;
			bool found = this._propertySets.TryGetValue(propertySetIdentifier, out foundProperty);
			propertySet = (IStagedSet<byte[]>)foundProperty;
			return found;
		}

		/// <summary>
		/// Each OnPropertyChanging overload stages a value on an existing property or creates one
		/// on first sight. Example: OnPropertyChanging("count", 5L) on an empty namespace calls
		/// CreatePropertyInternal("LongProperty", ...), which stages 5 and marks "count" dirty. A
		/// later OnPropertyChanging("count", 7L) stages 7 over it, and the dirty HashSet still
		/// holds "count" once, so the next commit commits it once.
		/// </summary>
		public void OnPropertyChanging(string propertyIdentifier, string value)
		{
			IStoredProperty property;

			// An existing property must match the overload's value type, or the cast to IStageable
			// throws InvalidCastException before anything is marked dirty.
			if (this._properties.TryGetValue(propertyIdentifier, out property))
			{
				((IStageable<string>)property).TrySetStageValue(value);
				this._dirtyProperties.Add(propertyIdentifier);
			}
			else
			{
				this.CreatePropertyInternal("StringProperty", propertyIdentifier, value);
			}
		}

		public void OnPropertyChanging(string propertyIdentifier, bool value)
		{
			IStoredProperty property;

			if (this._properties.TryGetValue(propertyIdentifier, out property))
			{
				((IStageable<bool>)property).TrySetStageValue(value);
				this._dirtyProperties.Add(propertyIdentifier);
			}
			else
			{
				this.CreatePropertyInternal("BoolProperty",propertyIdentifier, value);
			}
		}

		public void OnPropertyChanging(string propertyIdentifier, long value)
		{
			IStoredProperty property;

			if (this._properties.TryGetValue(propertyIdentifier, out property))
			{
				((IStageable<long>)property).TrySetStageValue(value);
				this._dirtyProperties.Add(propertyIdentifier);
			}
			else
			{
				this.CreatePropertyInternal("LongProperty", propertyIdentifier, value);
			}
		}

		public void OnPropertyChanging(string propertyIdentifier, double value)
		{
			IStoredProperty property;

			if (this._properties.TryGetValue(propertyIdentifier, out property))
			{
				((IStageable<double>)property).TrySetStageValue(value);
				this._dirtyProperties.Add(propertyIdentifier);
			}
			else
			{
				this.CreatePropertyInternal("DoubleProperty", propertyIdentifier, value);
			}
		}

		public void OnPropertyChanging(string propertyIdentifier, byte[] value)
		{
			IStoredProperty property;

			if (this._properties.TryGetValue(propertyIdentifier, out property))
			{
				((IStageable<byte[]>)property).TrySetStageValue(value);
				this._dirtyProperties.Add(propertyIdentifier);
			}
			else
			{
				// Binary values use the factory key "StoredBinaryProperty", the one binary case
				// StoredPropertyFactory matches.
				this.CreatePropertyInternal("StoredBinaryProperty",propertyIdentifier, value);
			}
		}

		/// <summary>
		/// Only queues the identifier. The property stays in _properties, and stays visible to
		/// TryGetProperty, until OnPropertyChangeCommit removes it from the dictionary.
		/// </summary>
		public void OnPropertyDeleting(string propertyIdentifier)
		{
			this._deletedProperties.Add(propertyIdentifier);
		}

		/// <summary>
		/// A known set has the value removed through RemoveInternal and is marked dirty. Removing
		/// from an unknown set throws InvalidOperationException, unlike OnPropertySetValueAdded,
		/// which creates the set.
		/// </summary>
		public void OnPropertySetValueRemoved(string propertySetIdentifier, string strValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<string>)propertySet).RemoveInternal(strValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist,propertySetIdentifier));
			}
		}

		public void OnPropertySetValueRemoved(string propertySetIdentifier, bool boolValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<bool>)propertySet).RemoveInternal(boolValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
			}
		}

		public void OnPropertySetValueRemoved(string propertySetIdentifier, long longValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<long>)propertySet).RemoveInternal(longValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
			}
		}

		public void OnPropertySetValueRemoved(string propertySetIdentifier, double doubleValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<double>)propertySet).RemoveInternal(doubleValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
			}
		}

		public void OnPropertySetValueRemoved(string propertySetIdentifier, byte[] binaryValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<byte[]>)propertySet).RemoveInternal(binaryValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionPropertySetIdentifierDoesNotExist, propertySetIdentifier));
			}
		}

		/// <summary>
		/// Adds to a known set and marks it dirty, or creates a set of the matching "StageSet"
		/// factory type holding just this value. Example: adding "a" and then "b" to "tags" first
		/// creates a StringStageSet with "a", then adds "b", and "tags" sits once in
		/// _dirtyPropertySets.
		/// </summary>
		public void OnPropertySetValueAdded(string propertySetIdentifier, string strValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<string>)propertySet).AddInternal(strValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				this.CreatePropertySetInternal("StringStageSet", propertySetIdentifier, strValue);
			}
		}

		public void OnPropertySetValueAdded(string propertySetIdentifier, bool boolValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<bool>)propertySet).AddInternal(boolValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				this.CreatePropertySetInternal("BoolStageSet", propertySetIdentifier, boolValue);
			}
		}

		public void OnPropertySetValueAdded(string propertySetIdentifier, long longValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<long>)propertySet).AddInternal(longValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				this.CreatePropertySetInternal("LongStageSet", propertySetIdentifier, longValue);
			}
		}

		public void OnPropertySetValueAdded(string propertySetIdentifier, double doubleValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<double>)propertySet).AddInternal(doubleValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				this.CreatePropertySetInternal("DoubleStageSet", propertySetIdentifier, doubleValue);
			}
		}

		public void OnPropertySetValueAdded(string propertySetIdentifier, byte[] binaryValue)
		{
			IStagedSet propertySet;
			if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
			{
				((IStagedSetInternal<byte[]>)propertySet).AddInternal(binaryValue);
				this._dirtyPropertySets.Add(propertySetIdentifier);
			}
			else
			{
				this.CreatePropertySetInternal("BinaryStageSet",propertySetIdentifier, binaryValue);
			}
		}

	    /// <summary>
	    /// Commits in a fixed order: staged property values first, then staged sets, then removal
	    /// of queued deletions from the dictionary. A property that is both changed and deleted
	    /// before one commit is therefore committed first and only then dropped from _properties.
	    /// </summary>
	    public void OnPropertyChangeCommit()
	    {
		    lock (this._properties)
		    {
				foreach (var propertyIdentifier in this._dirtyProperties)
				{
					IStoredProperty property;
					if (this._properties.TryGetValue(propertyIdentifier, out property))
					{
						((ICommittable)property).Commit();
					}
				}
				// Clearing only after the loop avoids changing the HashSet while it is being
				// enumerated, which would throw.
				this._dirtyProperties.Clear();
			}

            lock (this._propertySets)
            {
				foreach (var propertySetIdentifier in this._dirtyPropertySets)
				{
					IStagedSet propertySet;
					if (this._propertySets.TryGetValue(propertySetIdentifier, out propertySet))
					{
						((IStageable)propertySet).Commit();
					}
				}
				this._dirtyPropertySets.Clear();
            }

			// Deletions are applied last so the commits above still find the deleted identifiers.
			// Each Remove takes the _properties lock, and Dictionary.Remove ignores an identifier
			// that is already gone.
			foreach (var deletedSet in this._deletedProperties)
			{
				lock (this._properties)
				{
					this._properties.Remove(deletedSet);
				}
			}
			// Emptying the queue keeps a later commit from processing these identifiers again.
			this._deletedProperties.Clear();
	    }
	}
}
