namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine
{
	/// <summary>
	/// Success is the zero default, so an unassigned result reads as Success.
	/// </summary>
	internal enum FunctionalInterfacePrepareSendMessageResult
	{
		Success,
		NotConnected,
		WrongRunlevel,
		NoLicense,

		// Other names of Success, as the DMX, DALI and analog interfaces name it.
		Ok = Success,
		NoError = Success
	}
}
