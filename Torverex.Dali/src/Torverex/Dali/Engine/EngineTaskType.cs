using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Engine task types.
	/// </summary>
	public enum EngineTaskType
	{
		/// <summary>
		/// No task.
		/// </summary>
		Idle,
		/// <summary>
		/// Scan all devices (long address search).
		/// </summary>
		ScanDevices,
		/// <summary>
		/// Address devices.
		/// </summary>
		AddressDevices,
		/// <summary>
		/// Read update properties of a DALI device that already had been found.
		/// </summary>
		UpdateProperties,
	}
}
