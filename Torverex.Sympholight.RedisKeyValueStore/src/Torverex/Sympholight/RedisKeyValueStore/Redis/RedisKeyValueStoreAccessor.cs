/*
 * Exposes an IDataStore as a dictionary-like collection of string keys and string values. Most
 * members reject a null key with ArgumentNullException and an empty key with ArgumentException
 * before passing the call to the store, so the store itself is not asked to handle those cases.
 * Enumeration and CopyTo go through RedisKeyValueStoreEnumerator, which pages through the key
 * space. Count is queried from the store on each read, and writes go through SetAsync without
 * waiting for its task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.Properties;
using StackExchange.Redis;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
	/// <inheritdoc />
	internal class RedisKeyValueStoreAccessor : IKeyValueStoreAccessor<string>
	{
		private readonly IDataStore _dataStore;

		/// <inheritdoc />
		public RedisKeyValueStoreAccessor( IDataStore dataStore )
		{
			if ( null == dataStore )
			{
				throw new ArgumentNullException( "dataStore" );
			}

			_dataStore = dataStore;
		}

		/// <summary>
		/// Each call builds a new enumerator, so separate loops never share a scan cursor or a set
		/// of already-seen keys.
		/// </summary>
		IEnumerator<IKeyValueStoreEntry<string>> IEnumerable<IKeyValueStoreEntry<string>>.GetEnumerator()
		{
			return new RedisKeyValueStoreEnumerator( _dataStore );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new RedisKeyValueStoreEnumerator( _dataStore );
		}

		/// <inheritdoc />
		public void Add( KeyValuePair<string, string> item )
		{
			Add( item.Key, item.Value );
		}

		/// <inheritdoc />
		public void AddRange( KeyValuePair<string, string>[] pairs )
		{
			_dataStore.SetRange( pairs );
		}

		/// <inheritdoc />
		public void Clear()
		{
			_dataStore.Clear();
		}

		/// <inheritdoc />
		public bool Contains( KeyValuePair<string, string> item )
		{
			if ( null == item.Key )
			{
				throw new ArgumentNullException( "Key" );
			}

			if ( item.Key == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "Key" );
			}

			// A null value is compared as an empty string, because SetAsync stores null as empty;
			// Add("a", null) followed by Contains(("a", null)) yields true.
			string otherValue = item.Value ?? string.Empty;

			// For a key that is not in the store, Get yields null, which is how a missing key is
			// told apart from one stored with an empty value.
			string ourValue = _dataStore.Get( item.Key );

			// if un-required key-value pair in store
			if ( null == ourValue )
			{
				return false;
			}

			// if the key-value pair we have in store matches hte requiired one ...
			if ( ourValue.Equals( otherValue ) )
			{
				return true;
			}

			// if not
			return false;
		}

		/// <inheritdoc />
		public void CopyTo( KeyValuePair<string, string>[] array, int arrayIndex )
		{
			// Casting to Array selects the non-generic overload, which fills the target with pairs
			// whose values are read from the store entry by entry.
			CopyTo( (Array) array, arrayIndex );
		}

		/// <inheritdoc />
		public bool Remove( KeyValuePair<string, string> item )
		{
			// Because && stops at the first false, the key is deleted only when the stored value
			// equals the item's value; on a mismatch nothing is removed and false is returned.
			return Contains( item ) && _dataStore.Delete( item.Key );
		}

		/// <inheritdoc />
		public void CopyTo( Array array, int index )
		{
			if ( null == array )
			{
				throw new ArgumentNullException( "array" );
			}

			if ( 0 > index )
			{
				throw new ArgumentOutOfRangeException( "index", Resources.ArgumentOutOfRangeExceptionIndexLessThanZero );
			}

			if ( index >= array.Length )
			{
				throw new ArgumentOutOfRangeException( "index",
					Resources.ArgumentOutOfRangeExceptionIndexGreaterOrEqualArrayLength );
			}

			if ( array.Length < Count - 1 - index )
			{
				throw new ArgumentException( Resources.ArgumentExceptionDestArrayLengthTooShort, "array" );
			}

			// Iterating this object scans the store in pages and skips keys already returned, so
			// each key is written once, starting at the given index and moving one slot per entry.
			foreach ( IKeyValueStoreEntry<string> kvPair in this )
			{
				// A KeyValuePair array gets each entry as a pair with its value read from the store;
				// any other array must be able to hold IKeyValueStoreEntry objects or SetValue throws.
				array.SetValue( array is KeyValuePair<string, string>[] ? (object) new KeyValuePair<string, string>( kvPair.Key, kvPair.Value.Value ) : kvPair, index );

				++index;
			}
		}

		/// <inheritdoc />
		public int Count => _dataStore.GetNumberOfKeys();

		/// <inheritdoc />
		public void Add( string key, string value )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			if ( key == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "key" );
			}

			// The task is dropped, so Add returns before the server has applied the write, and a
			// failed write is not reported to the caller.
			Task<bool> result = _dataStore.SetAsync( key, value );
		}

		/// <inheritdoc />
		public bool ContainsKey( string key )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			if ( key == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "key" );
			}

			return _dataStore.ContainsKey( key );
		}

		/// <inheritdoc />
		public bool TryGetValue( string key, out string value )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			if ( key == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "key" );
			}

			// On a miss, the out value is an empty string rather than null.
			value = string.Empty;

			// Checking existence first keeps a miss from being reported as a found key whose value
			// is null.
			if ( _dataStore.ContainsKey( key ) )
			{
				value = _dataStore.Get( key );

				return true;
			}

			return false;
		}

		/// <inheritdoc />
		public byte[] GetFieldValueFromHashSet( string hashSet, string field )
		{
			if ( null == hashSet )
			{
				throw new ArgumentNullException( "hashSet" );
			}

			if ( hashSet == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "hashSet" );
			}

			if ( null == field )
			{
				throw new ArgumentNullException( "field" );
			}

			if ( field == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "field" );
			}

			return _dataStore.GetFieldValueFromHashSet( hashSet, field );
		}

		/// <inheritdoc />
		public IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet( string hashSet )
		{
			if ( null == hashSet )
			{
				throw new ArgumentNullException( "hashSet" );
			}

			if ( hashSet == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "hashSet" );
			}

			return _dataStore.GetAllFromHashSet( hashSet );
		}

		/// <inheritdoc />
		public bool HashFieldExists( string hashSetIdentifier, string hashFieldIdentifier )
		{
			if ( null == hashSetIdentifier )
			{
				throw new ArgumentNullException( "hashSetIdentifier" );
			}

			if ( hashSetIdentifier == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "hashSetIdentifier" );
			}

			if ( null == hashFieldIdentifier )
			{
				throw new ArgumentNullException( "hashFieldIdentifier" );
			}

			if ( hashFieldIdentifier == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "hashFieldIdentifier" );
			}

			return _dataStore.HashFieldExists( hashSetIdentifier, hashFieldIdentifier );
		}

		/// <inheritdoc />
		public bool SetContains( string setIdentifier, string value )
		{
			if ( null == setIdentifier )
			{
				throw new ArgumentNullException( "setIdentifier" );
			}

			if ( setIdentifier == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "setIdentifier" );
			}

			if ( null == value )
			{
				throw new ArgumentNullException( "value" );
			}

			// An empty member is refused with the same empty-key message used for keys.
			if ( value == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "value" );
			}

			return _dataStore.SetContains( setIdentifier, value );
		}

		/// <inheritdoc />
		public void Save()
		{
			_dataStore.Save();
		}

		/// <inheritdoc />
		public bool Remove( string key )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			if ( key == string.Empty )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "key" );
			}

			return _dataStore.Delete( key );
		}

		/// <inheritdoc />
		public string this[ string key ]
		{
			// There is no validation here: Get itself throws for a null or empty key and yields
			// null for a missing one.
			get { return _dataStore.Get( key ); }

			// For an empty key SetAsync does nothing and yields false, and because its task is
			// discarded, that outcome never reaches the caller.
			set { _dataStore.SetAsync( key, value ); }
		}
	}
}
