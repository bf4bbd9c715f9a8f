namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// One entry of the key-value store.
	/// </summary>
	public interface IKeyValueStoreEntry<TKey>
	{
		/// <summary>
		/// Gets the key.
		/// </summary>
		TKey Key { get; }

		/// <summary>
		/// Gets the value, read on first use.
		/// </summary>
		ILazyValue<TKey> Value { get; }
	}
}
