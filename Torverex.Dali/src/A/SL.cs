/*
 * Queues NOY addressed Single to group and, on completion, reports the lower nibble of the query
 * result.
 */
using System;

namespace A
{
	internal sealed class SL:BX
	{
		// Methods
		internal SL(LH deviceAccessor, int commandNo, byte group)
			: base(deviceAccessor, commandNo, null)
		{
			if (deviceAccessor == null)
			{
				throw new ArgumentNullException(QBY.K(8784));
			}
			base.AddCommand(new NOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, group));
		}

		/// <summary>
		/// Masking with 15 keeps bits 0 to 3, so a result of 0xA7 gives 7.
		/// </summary>
		protected override void CompleteQuery()
		{
			this.SetBrightValue((byte)(this.LastQueryResult & 15));
		}
	}
}
