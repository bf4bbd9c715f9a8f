namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Resets the controller to its factory settings. Carries no payload.
	/// </summary>
	internal sealed class ENetMessageCommandModeFactoryReset : ENetECube<MessageLayer3ECubeCommand>
	{
		public ENetMessageCommandModeFactoryReset()
			: base(MessageLayer2ECube.Command, MessageLayer3ECubeCommand.Factoryreset)
		{
		}
	}
}
