using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Base of the repositories over the key-value store: holds the stored objects of one repository
	/// identifier by object identifier, writes creations and deletions to the store, and follows the
	/// changes the store publishes for that repository.
	/// </summary>
	/// <typeparam name="T">The stored object type of the repository.</typeparam>
	public abstract class Repository<T> : IStoredRepository, IRepositorySubscriptionObserver, IDisposable
		where T : class, IStoredObject
	{
		#region Private Members

		private readonly IStoredRepositoryAccessor _database;
		private readonly IStoredPropertyFactory _propertyFactory;
		private readonly IStoredPropertySetFactory _propertySetFactory;
		private readonly string _repositoryIdentifier;
		private readonly bool _isDatabaseManaged;
		private readonly Dictionary<string, T> _objects = new Dictionary<string, T>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes the repository and registers it for the store's messages of its repository
		/// identifier.
		/// </summary>
		/// <param name="storedRepositoryAccessor">The store the objects are written to.</param>
		/// <param name="propertyFactory">The factory of the objects' properties.</param>
		/// <param name="propertySetFactory">The factory of the objects' property sets.</param>
		/// <param name="subscriptionObserver">The observer that hands on the store's messages.</param>
		/// <param name="repositoryIdentifier">The repository identifier.</param>
		/// <param name="isDatabaseManaged">Whether objects created or deleted in the store are followed.</param>
		protected Repository( IStoredRepositoryAccessor storedRepositoryAccessor, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, ISubscriptionObserver subscriptionObserver, string repositoryIdentifier, bool isDatabaseManaged )
		{
			if( storedRepositoryAccessor == null )
				throw new ArgumentNullException( "storedRepositoryAccessor" );
			if( string.IsNullOrEmpty( repositoryIdentifier ) )
				throw new ArgumentNullException( "repositoryIdentifier" );

			_database = storedRepositoryAccessor;
			_propertyFactory = propertyFactory;
			_propertySetFactory = propertySetFactory;
			_repositoryIdentifier = repositoryIdentifier;
			_isDatabaseManaged = isDatabaseManaged;

			if( subscriptionObserver != null )
				subscriptionObserver.RegisterRepositoryObserver( this );
		}

		#endregion

		#region Protected Members

		/// <summary>
		/// The factory the objects of this repository are built with.
		/// </summary>
		protected abstract IStoredObjectFactory<T> ObjectFactory { get; }

		/// <summary>
		/// Builds the object of the given type and identifier, or returns null for an unknown type.
		/// </summary>
		protected abstract T Construct( string type, string identifier );

		/// <summary>
		/// The store the objects are written to.
		/// </summary>
		protected IStoredRepositoryAccessor Database
		{
			get { return _database; }
		}

		/// <summary>
		/// The factory of the objects' properties.
		/// </summary>
		protected IStoredPropertyFactory PropertyFactory
		{
			get { return _propertyFactory; }
		}

		/// <summary>
		/// The factory of the objects' property sets.
		/// </summary>
		protected IStoredPropertySetFactory PropertySetFactory
		{
			get { return _propertySetFactory; }
		}

		#endregion

		#region Public Members

		/// <summary>
		/// The repository identifier.
		/// </summary>
		public string RepositoryIdentifier
		{
			get { return _repositoryIdentifier; }
		}

		/// <summary>
		/// Whether objects created or deleted in the store are followed.
		/// </summary>
		public bool IsDatabaseManaged
		{
			get { return _isDatabaseManaged; }
		}

		/// <summary>
		/// Returns the object of the identifier; builds it and writes it to the store when there is
		/// none yet. Returns null when the type is unknown to the factory.
		/// </summary>
		public T Create( string type, string identifier, out bool created )
		{
			created = false;
			lock( _objects )
			{
				T existing;
				if( _objects.TryGetValue( identifier, out existing ) )
					return existing;

				T storedObject = Construct( type, identifier );
				if( storedObject == null )
					return null;

				_objects.Add( identifier, storedObject );
				_database.CreateObject( _repositoryIdentifier, type, identifier );
				storedObject.Initialize();
				created = true;
				return storedObject;
			}
		}

		/// <summary>
		/// Gets the object of the identifier.
		/// </summary>
		public bool TryGet( string identifier, out T storedObject )
		{
			lock( _objects )
			{
				return _objects.TryGetValue( identifier, out storedObject );
			}
		}

		/// <summary>
		/// Returns all objects of the repository.
		/// </summary>
		public IEnumerable<T> GetAll()
		{
			lock( _objects )
			{
				return _objects.Values.ToList();
			}
		}

		/// <summary>
		/// Removes the object of the identifier and deletes it from the store.
		/// </summary>
		/// <returns>false when there is no such object.</returns>
		public bool Delete( string identifier )
		{
			T storedObject;
			lock( _objects )
			{
				if( !_objects.TryGetValue( identifier, out storedObject ) )
					return false;
				_objects.Remove( identifier );
			}

			_database.DeleteObject( _repositoryIdentifier, identifier );
			storedObject.Dispose();
			return true;
		}

		/// <summary>
		/// Removes all objects and deletes them from the store.
		/// </summary>
		public void Clear()
		{
			List<T> removed;
			lock( _objects )
			{
				removed = _objects.Values.ToList();
				_objects.Clear();
			}

			_database.DeleteAllObjects( _repositoryIdentifier );
			foreach( T storedObject in removed )
				storedObject.Dispose();
		}

		/// <summary>
		/// Writes the staged changes of the repository to the store.
		/// </summary>
		public void CommitPendingChanges()
		{
			_database.Commit( _repositoryIdentifier );
		}

		#endregion

		#region IStoredRepository

		/// <summary>
		/// Reports every object of the repository to the given store.
		/// </summary>
		public void ReportAll( IStoredRepositoryAccessor storedRepositoryAccessor )
		{
			foreach( T storedObject in GetAll() )
				storedRepositoryAccessor.CreateObject( _repositoryIdentifier, storedObject.Type, storedObject.ObjectIdentifier );
			storedRepositoryAccessor.Commit( _repositoryIdentifier );
		}

		#endregion

		#region IRepositorySubscriptionObserver

		public void OnClear()
		{
			List<T> removed;
			lock( _objects )
			{
				removed = _objects.Values.ToList();
				_objects.Clear();
			}
			foreach( T storedObject in removed )
				storedObject.Dispose();
		}

		public void OnPropertyChangeCommit()
		{
			foreach( T storedObject in GetAll() )
				storedObject.OnPropertyChangeCommit();
		}

		public void OnObjectCreated( string type, string objectIdentifier )
		{
			T storedObject;
			lock( _objects )
			{
				if( _objects.ContainsKey( objectIdentifier ) )
					return;
				storedObject = Construct( type, objectIdentifier );
				if( storedObject == null )
					return;
				_objects.Add( objectIdentifier, storedObject );
			}
			storedObject.Initialize();
		}

		public void OnObjectDeleted( string objectIdentifier )
		{
			T storedObject;
			lock( _objects )
			{
				if( !_objects.TryGetValue( objectIdentifier, out storedObject ) )
					return;
				_objects.Remove( objectIdentifier );
			}
			storedObject.Dispose();
		}

		public void OnObjectCommand( string objectIdentifier, string command )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnObjectCommand( command );
		}

		public void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, string value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertyChanging( namespaceIdentifier, propertyIdentifier, value );
		}

		public void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, bool value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertyChanging( namespaceIdentifier, propertyIdentifier, value );
		}

		public void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, long value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertyChanging( namespaceIdentifier, propertyIdentifier, value );
		}

		public void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, double value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertyChanging( namespaceIdentifier, propertyIdentifier, value );
		}

		public void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, byte[] value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertyChanging( namespaceIdentifier, propertyIdentifier, value );
		}

		public void OnPropertyDeleting( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertyDeleting( namespaceIdentifier, propertyIdentifier );
		}

		public void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, string value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueAdded( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, bool value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueAdded( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, long value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueAdded( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, double value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueAdded( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, byte[] value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueAdded( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, string value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueRemoved( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, bool value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueRemoved( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, long value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueRemoved( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, double value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueRemoved( namespaceIdentifier, propertySetIdentifier, value );
		}

		public void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, byte[] value )
		{
			T storedObject;
			if( TryGet( objectIdentifier, out storedObject ) )
				storedObject.OnPropertySetValueRemoved( namespaceIdentifier, propertySetIdentifier, value );
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Disposes the objects held; the store keeps them.
		/// </summary>
		public void Dispose()
		{
			OnClear();
		}

		#endregion
	}
}
