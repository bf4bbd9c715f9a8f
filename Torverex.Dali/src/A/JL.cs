/*
 * Throws on a null accessor, then queues XSY with level cast to a byte, ASY with the fixed value
 * 8, then RRY addressed Single to sceneIndex.
 */
using System;

namespace A
{
	internal sealed class JL:BX
	{
		// Methods
		internal JL(LH deviceAccessor, int commandNo, byte sceneIndex, DaliCommandBase.FG level)
			: base(deviceAccessor, commandNo, null)
		{
			if (deviceAccessor == null)
			{
				throw new ArgumentNullException(QBY.K(8784));
			}
			base.AddCommand(new XSY((byte)level));
			base.AddCommand(new ASY(8));
			base.AddCommand(new RRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, sceneIndex));
		}
	}
}
