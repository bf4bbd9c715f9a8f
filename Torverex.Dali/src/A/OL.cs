/*
 * Queues XSY with the device ID and LZY with sceneIndex and SceneNo, only when UX.K returns true
 * for the accessor's Id.
 */
using System;

namespace A
{
	internal sealed class OL:BX
	{
		// Fields
		private readonly byte sceneNo;
		// Methods
		internal OL(LH deviceAccessor, int commandNo, byte sceneIndex)
			: base(deviceAccessor, commandNo, null)
		{
			if (deviceAccessor == null)
			{
				throw new ArgumentNullException(QBY.K(8784));
			}
			// SceneNo starts at 255 and is passed to UX.K by ref; it is reassigned before LZY
			// reads it, and stays 255 with nothing queued when the call returns false.
			this.sceneNo = byte.MaxValue;
			int value = this.SceneNo;
			if (UX.K(deviceAccessor.Id, ref value))
			{
				this.sceneNo = (byte)value;
				base.AddCommand(new XSY((byte)deviceAccessor.DeviceID));
				base.AddCommand(new LZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, sceneIndex, this.SceneNo));
			}
		}
		// Properties
		public byte SceneNo
		{
			get
			{
				return this.sceneNo;
			}
		}
	}
}
