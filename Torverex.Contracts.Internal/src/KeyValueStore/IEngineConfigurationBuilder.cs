namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Builds the configuration of an engine instance with its default values.
	/// </summary>
	public interface IEngineConfigurationBuilder
	{
		IEngineConfiguration BuildConfiguration( IEngineInstanceId id );
	}
}
