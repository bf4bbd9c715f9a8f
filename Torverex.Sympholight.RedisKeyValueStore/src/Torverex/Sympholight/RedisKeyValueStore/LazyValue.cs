namespace Torverex.Sympholight.RedisKeyValueStore
{
	using Torverex.Contracts.Internal.KeyValueStore;

	/// <summary>
	/// Provides a lazy value for a <see cref="string" />.
	/// </summary>
	internal class LazyValue : ILazyValue<string>
	{
		/// <summary>
		/// Holds no cached copy, so every read of Value goes back to the data store.
		/// </summary>
		private readonly IDataStore _dataStore;
		private readonly string _key;

		/// <summary>
		/// Initializes a new instance of the <see cref="LazyValue" /> class.
		/// </summary>
		public LazyValue(IDataStore dataStore, string key)
		{
			this._dataStore = dataStore;
			this._key = key;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		public string Value => this._dataStore.Get(this._key);
	}
}
