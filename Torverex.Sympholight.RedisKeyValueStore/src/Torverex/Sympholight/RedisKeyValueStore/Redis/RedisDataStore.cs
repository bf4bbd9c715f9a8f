using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torverex.Contracts.Internal.KeyValueStore;
using StackExchange.Redis;
using Torverex.Sympholight.RedisKeyValueStore.Properties;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
	/// <summary>
	/// Provides access to a Redis database.
	/// </summary>
	internal class RedisDataStore : IDataStore, IDisposable
	{
		private readonly IDataStoreConnector _dataStoreConnector;

		private IDatabase _database;

		/// <summary>
		/// Initializes a new instance of <see cref="RedisDataStore"/> around a given <see cref="IDataStoreConnector"/>.
		/// </summary>
		/// <param name="dataStoreConnector">Controls how this store gains access to the underlying data store.</param>
		public RedisDataStore( IDataStoreConnector dataStoreConnector )
		{
			if ( null == dataStoreConnector )
			{
				throw new ArgumentNullException( "dataStoreConnector" );
			}

			_dataStoreConnector = dataStoreConnector;

			// The database handle is picked up only when the connector raises DataStoreConnected.
			// Until then _database is null and every command below throws a
			// NullReferenceException.
			_dataStoreConnector.DataStoreConnected += OnDataStoreConnected;
		}

		private void OnDataStoreConnected( object sender, ConnectionEventArgs e )
		{
			// A handle whose multiplexer is still connected is kept; one from a closed multiplexer is replaced.
			if ( null != _database && _database.Multiplexer.IsConnected )
			{
				return;
			}

			// Only a RedisConnector exposes a database handle. Any other connector leaves this
			// store without one.
			if ( !( _dataStoreConnector is RedisConnector redisConnector ) )
			{
				return;
			}

			if ( !redisConnector.IsDataStoreClientConnected )
			{
				return;
			}

			_database = redisConnector.Database;
		}

		#region Redis Commands
		/// <inheritdoc />
		public bool ContainsKey( string key )
		{
			// An empty key is reported as absent rather than rejected.
			if ( string.IsNullOrEmpty( key ) )
			{
				return false;
			}

			return _database.KeyExists( key );
		}

		/// <inheritdoc />
		public Task<bool> SetAsync( string key, string value )
		{
			if ( string.IsNullOrEmpty( key ) )
			{
				return Task.FromResult( false );
			}

			if ( null == value )
			{
				value = string.Empty;
			}

			// With FireAndForget the returned task completes at once with a default result and
			// does not reflect whether the write happened.
			Task<bool> wasSet = _database.StringSetAsync( key, value, flags: CommandFlags.FireAndForget );

			return wasSet;
		}

		/// <inheritdoc />
		public void SetRange( KeyValuePair<string, string>[] keyValuePairs )
		{
			// The pairs are converted and then sent in batches of at most 500000. For example,
			// 1200000 pairs become three commands of 500000, 500000 and 200000. AsParallel may not
			// preserve the input order.
			foreach ( KeyValuePair<RedisKey, RedisValue>[] pairsPage in keyValuePairs
				.AsParallel()
				.Select( x => new KeyValuePair<RedisKey, RedisValue>( x.Key, x.Value ) )
				.ToArray()
				.Split( 500000 ) )
			{
				_database.StringSet( pairsPage, flags: CommandFlags.FireAndForget );
			}
		}

		/// <inheritdoc />
		public int GetNumberOfKeys()
		{
			RedisResult result = _database.Execute( "DBSIZE" );

			// integer type indicates successful operation
			if ( null != result && !result.IsNull && result.Type == ResultType.Integer )
			{
				// DBSIZE counts the keys in the selected database only, and the cast to int
				// overflows above int.MaxValue.
				return (int) result;
			}

			// A return of -1 signals that the reply was not an integer.
			return -1;
		}

		/// <inheritdoc />
		public string Get( string key )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			if ( string.Empty == key )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "key" );
			}

			// issue command to Redis
			return _database.StringGet( key );
		}

		/// <inheritdoc />
		public string GetSet( string key, string value )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			if ( string.Empty == key )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "key" );
			}

			if ( null == value )
			{
				value = string.Empty;
			}

			// issue command to Redis
			return _database.StringGetSet( key, value );
		}

		/// <inheritdoc />
		public ulong GetRange( ulong cursor, int count, out IEnumerable<IKeyValueStoreEntry<string>> results )
		{
			results = null;

			if ( 0 >= count )
			{
				throw new ArgumentException("The count must be greater than zero.");
			}

			// import the raw page of the 'hash set'
			RedisResult[] rawPage = (RedisResult[]) _database.Execute( "SCAN", cursor.ToString(), "COUNT", count.ToString() );

			// form the subset we needed
			results = ( (RedisResult[]) rawPage[1] ).Select( key => new KeyValueStoreEntry<string>( (string) key, new Lazy<ILazyValue<string>>( () => new LazyValue( this, (string) key ) ) ) );

			// A returned cursor of 0 means the scan has completed.
			return (ulong) (double) rawPage[0];
		}

		/// <inheritdoc />
		public void Clear()
		{
			// FLUSHDB empties only the selected database.
			_database.Execute( "FLUSHDB" );
		}

		/// <inheritdoc />
		public void ExecuteScript( string script, object parameters )
		{
			// LuaScript turns @name placeholders into parameters, which are read from the members
			// of the parameters object.
			LuaScript luaScript = LuaScript.Prepare( script );

			// The call is not awaited, so a script error thrown in the continuation never reaches
			// the caller.
			_database
				.ScriptEvaluateAsync( luaScript, parameters )
				.ContinueWith( x =>
				{
					if ( x.Result.Type == ResultType.Error )
					{
						throw new RedisCommandException( (string) x.Result );
					}
				} );
		}

		/// <inheritdoc />
		public byte[] GetFieldValueFromHashSet( string hashSet, string field )
		{
			return (byte[]) _database.HashGet( hashSet, field );
		}

		/// <inheritdoc />
		public IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet( string hashSet )
		{
			HashEntry[] hashEntries = _database.HashGetAll( hashSet );

			IDictionary<string, byte[]> results = new Dictionary<string, byte[]>();

			foreach ( HashEntry item in hashEntries )
			{
				// Add throws on duplicate names. A hash cannot hold duplicate fields, so this does
				// not happen.
				results.Add( item.Name, item.Value );
			}

			return results;
		}

		/// <inheritdoc />
		public bool HashFieldExists( string hashSetIdentifier, string hashFieldIdentifier )
		{
			return _database.HashExists( hashSetIdentifier, hashFieldIdentifier );
		}

		/// <inheritdoc />
		public bool SetContains( string setIdentifier, string value )
		{
			return _database.SetContains( setIdentifier, value );
		}

		/// <inheritdoc />
		public void Save()
		{
			// SAVE blocks the server until the snapshot has been written.
			_database.Execute( "SAVE" );
		}

		/// <inheritdoc />
		public bool Delete( string key )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			if ( string.Empty == key )
			{
				throw new ArgumentException( Resources.ArgumentExceptionEmptyKey, "key" );
			}

			return _database.KeyDelete( key );
		}
		#endregion

		#region Disposing
		private bool _disposedValue;

		/// <summary>
		/// Disposes of this object by performing appropriate tidying up.
		/// </summary>
		/// <param name="disposing">True if explicitly disposing, false if automatically.</param>
		protected virtual void Dispose( bool disposing )
		{
			if ( !_disposedValue )
			{
				if ( disposing )
				{
					_dataStoreConnector.DataStoreConnected -= OnDataStoreConnected;
				}

				_disposedValue = true;
			}
		}

		/// <summary>
		/// Performs a full <see cref="Dispose()">disposal</see>.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
		}
		#endregion
	}
}
