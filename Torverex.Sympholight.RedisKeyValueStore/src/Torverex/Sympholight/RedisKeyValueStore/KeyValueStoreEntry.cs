using System;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	/// <summary>
	///     Implementation of the <see cref="IKeyValueStoreEntry{TKey}" /> interface for Redis
	/// </summary>
	/// <typeparam name="TKey">The type of the Redis key.</typeparam>
	internal sealed class KeyValueStoreEntry<TKey> : IKeyValueStoreEntry<TKey>
	{
		/// <summary>
		/// The lazy value
		/// </summary>
		private readonly Lazy<ILazyValue<TKey>> lazyValue;

		/// <summary>
		/// The key
		/// </summary>
		private readonly TKey key;

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyValueStoreEntry{TKey}"/> class.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="lazyValue">The value.</param>
		public KeyValueStoreEntry(TKey key, Lazy<ILazyValue<TKey>> lazyValue)
		{
			// Neither argument is null-checked here, so a null Lazy only fails when Value is read.
			this.key = key;
			this.lazyValue = lazyValue;
		}

        #region Interface Implementation
        #region Properties

        /// <summary>
        ///     Gets the Redis key.
        /// </summary>
        public TKey Key
        {
            get { return key; }
        }

        /// <summary>
        /// Gets the value of the key value store entry.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public ILazyValue<TKey> Value
        {
            // The first read runs the Lazy factory, and later reads return the same ILazyValue
            // object, so the factory never runs again for this entry.
            get { return lazyValue.Value; }
        }

        #endregion
        #endregion
    }

    /// <summary>
    ///     Implementation of the lazy value for a given <see cref="IDataStore" />
    /// </summary>
    internal sealed class LazyDataStoreValueString : ILazyValue<string>
    {
		/// <summary>
		/// The data store
		/// </summary>
		private readonly IDataStore dataStore;

		/// <summary>
		/// The key
		/// </summary>
		private readonly string key;

		/// <summary>
		/// Initializes a new instance of the <see cref="LazyDataStoreValueString"/> class.
		/// </summary>
		/// <param name="dataStore">The data store.</param>
		/// <param name="key">The key.</param>
		public LazyDataStoreValueString(IDataStore dataStore, string key)
		{
			this.dataStore = dataStore;
			this.key = key;
		}

        #region Interface Implementation
        #region Properties

        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <value>
        ///     The value.
        /// </value>
        public string Value
        {
            // Nothing is cached here, so every read calls dataStore.Get again, and two reads can
            // differ if the store changed between them.
            get { return dataStore.Get(key); }
        }

        #endregion
        #endregion
	}
}
