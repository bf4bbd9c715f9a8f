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
		NoLicense
	}
}
