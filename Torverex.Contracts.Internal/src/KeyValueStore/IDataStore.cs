using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Low level access to the key-value data store.
	/// </summary>
	public interface IDataStore
	{
		bool ContainsKey( string key );

		Task<bool> SetAsync( string key, string value );

		void SetRange( KeyValuePair<string, string>[] keyValuePairs );

		int GetNumberOfKeys();

		string Get( string key );

		string GetSet( string key, string value );

		/// <summary>
		/// Reads one page of entries starting at <paramref name="cursor"/>.
		/// </summary>
		/// <returns>The cursor of the next page, 0 when the last page was read.</returns>
		ulong GetRange( ulong cursor, int count, out IEnumerable<IKeyValueStoreEntry<string>> results );

		void Clear();

		/// <summary>
		/// Runs a script; the members of <paramref name="parameters"/> are its named arguments.
		/// </summary>
		void ExecuteScript( string script, object parameters );

		byte[] GetFieldValueFromHashSet( string hashSet, string field );

		IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet( string hashSet );

		bool HashFieldExists( string hashSetIdentifier, string hashFieldIdentifier );

		bool SetContains( string setIdentifier, string value );

		void Save();

		bool Delete( string key );
	}
}
