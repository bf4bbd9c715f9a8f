namespace Torverex.Contracts.Internal.Engine
{
	/// <summary>
	/// Registers the fixture device types of the render engine (built-in DALI types and the fixture
	/// graphic setup definitions) with the system model.
	/// </summary>
	public interface IFixtureDeviceTypeRegistration
	{
		/// <summary>
		/// Registers the fixture device types.
		/// </summary>
		/// <param name="loadNotMerged">whether or not to load and register the not merged no graphics fixture</param>
		void RegisterFixtureDeviceTypes(bool loadNotMerged);
	}
}
