namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// A property of a stored object.
	/// </summary>
	public interface IStoredProperty
	{
		string RepositoryIdentifier { get; }

		string ObjectIdentifier { get; }

		string NamespaceIdentifier { get; }

		string PropertyIdentifier { get; }
	}

	/// <summary>
	/// A typed property of a stored object: a staged value is written to the store and becomes
	/// <see cref="Value"/> when committed.
	/// </summary>
	public interface IStoredProperty<T> : IStoredProperty
	{
		/// <summary>
		/// Gets the committed value.
		/// </summary>
		T Value { get; }

		/// <summary>
		/// Stages a new value.
		/// </summary>
		void SetStageValue( T value );
	}
}
