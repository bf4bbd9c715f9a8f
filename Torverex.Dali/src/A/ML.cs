/*
 * Queues NOY addressed Single to group and, on completion, reports the upper nibble of the query
 * result.
 */
using System;

namespace A
{
	internal sealed class ML:BX
	{
		// Methods
		internal ML(LH deviceAccessor, int commandNo, byte group)
			: base(deviceAccessor, commandNo, null)
		{
			if (deviceAccessor == null)
			{
				throw new ArgumentNullException(QBY.K(8784));
			}
			base.AddCommand(new NOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, group));
		}

		/// <summary>
		/// Masks with 240 and shifts right by 4, so a result of 0xA7 gives 10.
		/// </summary>
		protected override void CompleteQuery()
		{
			this.SetBrightValue((byte)((this.LastQueryResult & 240) >> 4));
		}
	}
}
