namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Command priority levels.
	/// </summary>
	public enum CommandPriority : byte
	{
		/// <summary>
		/// Priority 0.
		/// </summary>
		Priority0 = 0,

		/// <summary>
		/// Priority 1.
		/// </summary>
		Priority1 = 1,

		/// <summary>
		/// Priority 2.
		/// </summary>
		Priority2 = 2,

		/// <summary>
		/// Priority 3.
		/// </summary>
		Priority3 = 3,

		/// <summary>
		/// Priority 4.
		/// </summary>
		Priority4 = 4,

		/// <summary>
		/// Priority 5.
		/// </summary>
		Priority5 = 5
	}
}
