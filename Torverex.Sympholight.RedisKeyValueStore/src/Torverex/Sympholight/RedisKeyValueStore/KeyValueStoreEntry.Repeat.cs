namespace Torverex.Sympholight.RedisKeyValueStore
{
	using System;
	using Torverex.Contracts.Internal.KeyValueStore;

	/// <summary>
	/// Provides a value entry for a Redis database.
	/// </summary>
	/// <typeparam name="TKey">The primitive type of the stored value.</typeparam>
	internal class KeyValueStoreEntry<TKey> : IKeyValueStoreEntry<TKey>
	{
		/// <summary>
		/// The Lazy wrapper defers creating the ILazyValue until Value is first read, and then
		/// reuses it for every later read.
		/// </summary>
		private readonly Lazy<ILazyValue<TKey>> _value;

		/// <summary>
		/// Initializes a new instance of the 
		/// 	<see cref="KeyValueStoreEntry{TKey}" /> class.
		/// </summary>
		/// <param name="key">The value key.</param>
		/// <param name="value">A lazy value tha provides the entry's value.</param>
		public KeyValueStoreEntry(TKey key, Lazy<ILazyValue<TKey>> value)
		{
			// Key and value are not checked for null, so a null value makes reading Value throw.
			this.Key = key;
			this._value = value;
		}

		/// <summary>
		/// Gets the entry key.
		/// </summary>
		public TKey Key { get; }

		/// <summary>
		/// Gets the entry value.
		/// </summary>
		public ILazyValue<TKey> Value => this._value.Value;
	}
}
