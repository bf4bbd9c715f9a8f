namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// An engine configuration property: the instance value wins over the global value, which
	/// wins over the default value.
	/// </summary>
	public interface IStoredConfigProperty<T>
	{
		string PropertyIdentifier { get; }

		/// <summary>
		/// Gets the value in force.
		/// </summary>
		T CurrentValue { get; }
	}

	/// <summary>
	/// The settable side of <see cref="IStoredConfigProperty{T}"/>.
	/// </summary>
	public interface IStoredConfigPropertyInternal<T> : IStoredConfigProperty<T>
	{
		T DefaultValue { get; set; }

		T InstanceValue { get; set; }

		T GlobalValue { get; set; }

		void DeleteGlobalValue();

		void DeleteInstanceValue();
	}
}
