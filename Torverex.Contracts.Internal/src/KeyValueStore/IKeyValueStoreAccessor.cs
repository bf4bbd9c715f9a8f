using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Dictionary-like access to the key-value store.
	/// </summary>
	public interface IKeyValueStoreAccessor<T> : IEnumerable<IKeyValueStoreEntry<T>>
	{
		void Add( KeyValuePair<T, T> item );

		void AddRange( KeyValuePair<T, T>[] pairs );

		void Add( T key, T value );

		void Clear();

		bool Contains( KeyValuePair<T, T> item );

		void CopyTo( KeyValuePair<T, T>[] array, int arrayIndex );

		void CopyTo( Array array, int index );

		bool Remove( KeyValuePair<T, T> item );

		bool Remove( T key );

		int Count { get; }

		bool ContainsKey( T key );

		bool TryGetValue( T key, out T value );

		byte[] GetFieldValueFromHashSet( string hashSet, string field );

		IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet( string hashSet );

		bool HashFieldExists( string hashSetIdentifier, string hashFieldIdentifier );

		bool SetContains( string setIdentifier, string value );

		/// <summary>
		/// Saves the store contents to disk.
		/// </summary>
		void Save();

		T this[ T key ] { get; set; }
	}
}
