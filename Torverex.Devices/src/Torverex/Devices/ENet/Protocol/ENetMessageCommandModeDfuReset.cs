namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Restarts the controller into its firmware update (DFU) mode. Carries no payload.
	/// </summary>
	internal sealed class ENetMessageCommandModeDfuReset : ENetECube<MessageLayer3ECubeCommand>
	{
		public ENetMessageCommandModeDfuReset()
			: base(MessageLayer2ECube.Command, MessageLayer3ECubeCommand.Dfu)
		{
		}
	}
}
