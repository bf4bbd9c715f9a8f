using System.Collections.Generic;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Writes and reads engine configuration properties in the store; a null engine id addresses
	/// the global scope.
	/// </summary>
	public interface IStoredConfigurationAccessor
	{
		void SetConfigProperty( string propertyIdentifier, bool value, IEngineInstanceId id = null );

		void SetConfigProperty( string propertyIdentifier, string value, IEngineInstanceId id = null );

		void SetConfigProperty( string propertyIdentifier, long longValue, IEngineInstanceId id = null );

		void SetConfigProperty( string propertyIdentifier, double value, IEngineInstanceId id = null );

		void SetConfigProperty( string propertyIdentifier, byte[] value, IEngineInstanceId id = null );

		void DeleteConfigProperty( string propertyIdentifier, IEngineInstanceId id = null );

		IEnumerable<KeyValuePair<string, byte[]>> GetGlobalProperties();

		IEnumerable<KeyValuePair<string, byte[]>> GetInstanceProperties( IEngineInstanceId id );
	}
}
