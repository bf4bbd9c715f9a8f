namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// A value that is read from the store only when it is asked for.
	/// </summary>
	public interface ILazyValue<out T>
	{
		/// <summary>
		/// Gets the value.
		/// </summary>
		T Value { get; }
	}
}
