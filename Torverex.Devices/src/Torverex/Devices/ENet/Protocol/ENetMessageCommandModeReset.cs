namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Restarts the controller. Carries no payload.
	/// </summary>
	internal sealed class ENetMessageCommandModeReset : ENetECube<MessageLayer3ECubeCommand>
	{
		public ENetMessageCommandModeReset()
			: base(MessageLayer2ECube.Command, MessageLayer3ECubeCommand.Reset)
		{
		}
	}
}
