namespace Torverex.Contracts.Internal.Engine
{
	/// <summary>
	/// One part of a stage state, found in it by its key.
	/// </summary>
	public interface IStageStateDetail
	{
		/// <summary>
		/// Gets the key under which the detail is kept in the stage state.
		/// </summary>
		object Key { get; }
	}
}
