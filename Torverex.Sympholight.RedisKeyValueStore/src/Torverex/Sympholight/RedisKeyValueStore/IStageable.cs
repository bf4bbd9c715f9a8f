namespace Torverex.Sympholight.RedisKeyValueStore
{
	/// <summary>
	/// A stored value that takes a new value into its stage without writing it to the store; the
	/// staged value becomes current on commit.
	/// </summary>
	internal interface IStageable<T>
	{
		/// <summary>
		/// Stages <paramref name="value"/>.
		/// </summary>
		/// <returns>False if the value equals the staged one and nothing changed.</returns>
		bool TrySetStageValue(T value);
	}
}
