namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// Interface for ability to identify a single engine in a lighting system.
	/// </summary>
	/// <remarks>
	/// There are several classes that implement this interface but all of them are internal
	/// to one of the Core libraries. Objects implementing this interface are the only way
	/// to identify an engine.
	/// </remarks>
	public interface IEngineInstanceId
	{
		/// <summary>
		/// Checks for equality of two engine instance ids.
		/// </summary>
		/// <returns>
		/// True if this object and the other one are equal according to the implementation's definition of equality, false otherwise.
		/// </returns>
		bool Equals( IEngineInstanceId other );

        /// <summary>
        /// Redeclared so that implementations provide a readable engine identification.
        /// </summary>
        string ToString();
    }
}
