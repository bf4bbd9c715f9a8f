/*
 * Base class for stored objects. It holds an object's identity (repository, type, identifier), its
 * repository accessor and its property factory, and keeps a registry of property namespaces keyed
 * by namespace identifier. Property change, delete and set notifications find the namespace by
 * identifier, record it in a separate changed set, then forward the call. OnPropertyChangeCommit
 * tells each recorded namespace once that the batch has ended, then empties the set. Notifications
 * for a namespace that CreateNamespace has not registered are silently dropped, so a namespace
 * must be created before changes can reach it. Both dictionaries share the lock on _namespaces.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	public abstract class StoredObject : IStoredObject
	{
		#region Public Static Members

		/// <summary>
		/// The base of the property namespace names that stored objects build from it (joined to
		/// their own designator with the namespace separator), in the "sympl" prefix that the
		/// stored fixtures use for theirs ("symplfixture").
		/// </summary>
		public static string NamespaceBase = "sympl";

		#endregion

		#region Private Members

		private readonly string _type;
		private readonly string _objectIdentifier;
		private readonly string _repositoryIdentifier;

		/// <summary>
		/// Registry of namespaces by identifier. It also serves as the lock object for
		/// _changedNamespaces, so every read or write of either dictionary must lock on this one.
		/// </summary>
		private readonly IDictionary<string, IStoredPropertyNamespace> _namespaces = new Dictionary<string, IStoredPropertyNamespace>();
		/// <summary>
		/// Namespaces that received at least one notification since the last commit. Each one is
		/// stored once however many changes it got, so the commit notifies it only once.
		/// </summary>
		private readonly IDictionary<string, IStoredPropertyNamespace> _changedNamespaces = new Dictionary<string, IStoredPropertyNamespace>();

		private readonly IStoredRepositoryAccessor _database;
		private readonly IStoredPropertyFactory _propertyFactory;

		#endregion

		#region Constructors

		/// <summary>
		/// Throws ArgumentNullException for a null database or factory, and ArgumentException for a
		/// null or empty repository, type or identifier. It starts with no namespaces, so
		/// subclasses must create them, for example in Initialize.
		/// </summary>
		protected StoredObject(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory,
			string repositoryIdentifier, string type, string identifier)
		{
			if (null == database)
			{
				throw new ArgumentNullException("database", Resources.ArgumentExceptionTypeNullOrEmpty);
			}
			if (null == propertyFactory)
			{
				throw new ArgumentNullException("propertyFactory", Resources.ArgumentExceptionTypeNullOrEmpty);
			}
			if (string.IsNullOrEmpty(repositoryIdentifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionTypeNullOrEmpty, "repositoryIdentifier");
			}
			if (string.IsNullOrEmpty(type))
			{
				throw new ArgumentException(Resources.ArgumentExceptionTypeNullOrEmpty, "type");
			}
			if (string.IsNullOrEmpty(identifier))
			{
				throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "identifier");
			}

			this._database = database;
			this._propertyFactory = propertyFactory;
			this._repositoryIdentifier = repositoryIdentifier;
			this._type = type;
			this._objectIdentifier = identifier;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only drops the registry's references. The namespaces' own Clear is not called here,
		/// unlike in RemoveNamespace.
		/// </summary>
		public virtual void Dispose()
		{
			lock (_namespaces)
			{
				_namespaces.Clear();
				_changedNamespaces.Clear();
			}
		}

		#endregion

		#region IStoredObject Members

		public abstract void Initialize();
		public abstract void OnObjectCommand(string command);

		#endregion

		#region Public Properties

		public string Type
		{
			get { return _type; }
		}

		public string ObjectIdentifier
		{
			get { return _objectIdentifier; }
		}

		public string RepositoryIdentifier
		{
			get { return _repositoryIdentifier; }
		}

		public IStoredRepositoryAccessor Database
		{
			get { return _database; }
		}

		public IStoredPropertyFactory PropertyFactory
		{
			get { return _propertyFactory; }
		}

		#endregion

		#region Collections

		#region Raw Namespace Collection

		/// <summary>
		/// Builds the namespace from the accessor, factories and identifiers passed in, not from
		/// this object's own Database and PropertyFactory. Returns false with a null out value when
		/// the identifier is already registered; use TryGetNamespace to reach that existing
		/// namespace. Keys use the default case-sensitive string comparison.
		/// </summary>
		public bool CreateNamespace(IStoredRepositoryAccessor storedRepositoryAccessor, IStoredPropertyFactory propertyFactory,
			IStoredPropertySetFactory propertySetFactory,
			string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, out IStoredPropertyNamespace propertyNamespace)
		{
			// The out parameter must be set before any throw or early return, so callers see null
			// on every failure path.
			propertyNamespace = null;

			lock (_namespaces)
			{
				if (null == storedRepositoryAccessor)
				{
					throw new ArgumentNullException("storedRepositoryAccessor");
				}
				if (null == propertyFactory)
				{
					throw new ArgumentNullException("propertyFactory");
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

				if (_namespaces.ContainsKey(namespaceIdentifier))
				{
					return false;
				}

				// The namespace is constructed and added inside the same lock as the duplicate
				// check. Two threads creating the same identifier therefore get one true and one
				// false, never two entries.
				propertyNamespace = new StoredPropertyNamespace(storedRepositoryAccessor, propertyFactory, propertySetFactory,
					repositoryIdentifier, objectIdentifier, namespaceIdentifier);

				_namespaces.Add(namespaceIdentifier, propertyNamespace);
			}

			return true;
		}

		public bool TryGetNamespace(string namespaceIdentifier, out IStoredPropertyNamespace propertyNamespace)
		{
			propertyNamespace = null;
			// Answered before taking the lock, because a null key would make the dictionary throw
			// ArgumentNullException.
			if (string.IsNullOrEmpty(namespaceIdentifier))
			{
				return false;
			}

			lock (_namespaces)
			{
				return _namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace);
			}
		}

		/// <summary>
		/// Returns false for an unknown, null or empty identifier. Otherwise it clears the
		/// namespace's contents before removing it from the registry.
		/// </summary>
		public bool RemoveNamespace(string namespaceIdentifier)
		{
			IStoredPropertyNamespace propertyNamespace;

			if (TryGetNamespace(namespaceIdentifier, out propertyNamespace))
			{
				// Runs outside the lock, so the namespace's own clearing does not block other
				// threads using this object.
				propertyNamespace.Clear();
				lock (_namespaces)
				{
					_namespaces.Remove(namespaceIdentifier);
				}

				return true;
			}

			return false;
		}

		#endregion

		#region Property Events

		/// <summary>
		/// Every notification overload follows the same pattern. It looks up the namespace under
		/// the lock, ignores unknown namespaces, records the namespace as changed, then forwards
		/// outside the lock. Example: two changes in "a" and one in "b" leave {a, b} recorded, and
		/// the commit calls each once.
		/// </summary>
		public void OnPropertyChanging(string namespaceIdentifier, string propertyIdentifier, string value)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				// A null namespaceIdentifier makes TryGetValue throw ArgumentNullException instead
				// of returning. These methods do not pre-check it the way TryGetNamespace does.
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			// Forwarded after the lock is released, so the namespace's handling never runs while
			// this object's lock is held.
			propertyNamespace.OnPropertyChanging(propertyIdentifier, value);
		}

		/// <summary>
		/// Same routing as the string overload, for a bool value.
		/// </summary>
		public void OnPropertyChanging(string namespaceIdentifier, string propertyIdentifier, bool value)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertyChanging(propertyIdentifier, value);
		}

		/// <summary>
		/// Same routing, for a long value.
		/// </summary>
		public void OnPropertyChanging(string namespaceIdentifier, string propertyIdentifier, long value)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertyChanging(propertyIdentifier, value);
		}

		/// <summary>
		/// Same routing, for a double value.
		/// </summary>
		public void OnPropertyChanging(string namespaceIdentifier, string propertyIdentifier, double value)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertyChanging(propertyIdentifier, value);
		}

		/// <summary>
		/// Same routing, for a binary value; the array reference is passed through as given.
		/// </summary>
		public void OnPropertyChanging(string namespaceIdentifier, string propertyIdentifier, byte[] value)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertyChanging(propertyIdentifier, value);
		}

		/// <summary>
		/// A deletion also marks the namespace as changed, so the next commit reaches it even if
		/// nothing else changed there.
		/// </summary>
		public void OnPropertyDeleting(string namespaceIdentifier, string propertyIdentifier)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertyDeleting(propertyIdentifier);
		}

		/// <summary>
		/// Removals from a property set follow the same routing. The set is named by
		/// propertySetIdentifier and the removed value is forwarded as a string.
		/// </summary>
		public void OnPropertySetValueRemoved(string namespaceIdentifier, string propertySetIdentifier, string strValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueRemoved(propertySetIdentifier, strValue);
		}

		/// <summary>
		/// Set removal for a bool value.
		/// </summary>
		public void OnPropertySetValueRemoved(string namespaceIdentifier, string propertySetIdentifier, bool boolValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueRemoved(propertySetIdentifier, boolValue);
		}

		/// <summary>
		/// Set removal for a long value.
		/// </summary>
		public void OnPropertySetValueRemoved(string namespaceIdentifier, string propertySetIdentifier, long longValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueRemoved(propertySetIdentifier, longValue);
		}

		/// <summary>
		/// Set removal for a double value.
		/// </summary>
		public void OnPropertySetValueRemoved(string namespaceIdentifier, string propertySetIdentifier, double doubleValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueRemoved(propertySetIdentifier, doubleValue);
		}

		/// <summary>
		/// Set removal for a binary value.
		/// </summary>
		public void OnPropertySetValueRemoved(string namespaceIdentifier, string propertySetIdentifier, byte[] binaryValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueRemoved(propertySetIdentifier, binaryValue);
		}

		/// <summary>
		/// Additions to a property set mark the namespace as changed just as removals do, here for
		/// a bool value.
		/// </summary>
		public void OnPropertySetValueAdded(string namespaceIdentifier, string propertySetIdentifier, bool boolValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueAdded(propertySetIdentifier, boolValue);
		}

		/// <summary>
		/// Set addition for a double value.
		/// </summary>
		public void OnPropertySetValueAdded(string namespaceIdentifier, string propertySetIdentifier, double doubleValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueAdded(propertySetIdentifier, doubleValue);
		}

		/// <summary>
		/// Set addition for a string value.
		/// </summary>
		public void OnPropertySetValueAdded(string namespaceIdentifier, string propertySetIdentifier, string strValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueAdded(propertySetIdentifier, strValue);
		}

		/// <summary>
		/// Set addition for a long value.
		/// </summary>
		public void OnPropertySetValueAdded(string namespaceIdentifier, string propertySetIdentifier, long longValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueAdded(propertySetIdentifier, longValue);
		}

		/// <summary>
		/// Set addition for a binary value.
		/// </summary>
		public void OnPropertySetValueAdded(string namespaceIdentifier, string propertySetIdentifier, byte[] binaryValue)
		{
			IStoredPropertyNamespace propertyNamespace;
			lock (_namespaces)
			{
				if (!_namespaces.TryGetValue(namespaceIdentifier, out propertyNamespace))
				{
					return;
				}
				if (!_changedNamespaces.ContainsKey(namespaceIdentifier))
				{
					_changedNamespaces.Add(namespaceIdentifier, propertyNamespace);
				}
			}

			propertyNamespace.OnPropertySetValueAdded(propertySetIdentifier, binaryValue);
		}

		/// <summary>
		/// Ends a batch of notifications. Each namespace's commit runs while the lock is held, so
		/// other threads calling into this object wait until the loop ends. A notification made
		/// from inside a commit for a namespace not yet recorded would modify the dictionary during
		/// enumeration and throw InvalidOperationException.
		/// </summary>
		public void OnPropertyChangeCommit()
		{
			lock (_namespaces)
			{
				//Notify the changed stored property namespaces that the property changes have completed:
				foreach (var storedPropertyNamespace in _changedNamespaces.Values)
				{
					storedPropertyNamespace.OnPropertyChangeCommit();
				}
				// Cleared only after every namespace has been notified, so the next batch starts
				// empty. If one namespace's commit throws, this line is skipped and the whole set
				// is kept for the next commit.
				_changedNamespaces.Clear();
			}
		}

		#endregion

		#endregion
	}
}
