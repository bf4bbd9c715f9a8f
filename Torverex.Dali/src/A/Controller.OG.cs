/*
 * Push-button variant of the KG controller that passes its id, input count, engine and device type
 * straight to the base constructor and adds nothing else.
 */
using Torverex.Dali.Annotations;
using Torverex.Devices.Contracts.Internal.Dali.Engine;


namespace A
{
	internal sealed class OG : KG
		
	{
		
		
		public OG(byte id, byte numberOfIP, [NotNull] WI engine, DaliDeviceType deviceType)
			: base(id, numberOfIP, engine, deviceType)
		{
			
		}
	}
}
