namespace Torverex.Devices.Rdm.Enum
{
	/// <summary>
	/// Describes entities (RDM components), to which requests for model elements were sent
	/// </summary>
	public enum RdmModelElementTarget
	{
		/// <summary>
		/// Target: Controller (element is global, not bound to port or device)
		/// </summary>
		Controller,

		/// <summary>
		/// Target: Port (element is bound to a port, but not a device)
		/// </summary>
		Port,

		/// <summary>
		/// Target: Device (element is bound to a device, but not a sub-device)
		/// </summary>
		RootDevice,
		/// <summary>
		/// Target: Device (enement is bound to a sub-device)
		/// </summary>
		SubDevice
	}
}
