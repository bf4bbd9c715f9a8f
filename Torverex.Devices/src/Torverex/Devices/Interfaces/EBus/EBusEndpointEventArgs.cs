using System;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;

namespace Torverex.Devices.Interfaces.EBus {

	/// <summary>
	/// Event Arguments where an End point device was added or disconnected from the EBus master module.
	/// </summary>
	public sealed class  EBusEndpointEventArgs : EventArgs { 
		/// <summary>
		/// Only the lower 32 bits of an endpoint uid fit here, while EBusDeviceInfo stores it as
		/// UInt64.
		/// </summary>
		private readonly UInt32 data;

		/// <summary>
		/// Constructor for the Endpoint Event Arguments.
		/// </summary>
		/// <param name="data">U-ID of the End Point.</param>
		public EBusEndpointEventArgs(UInt32 data) {
			this.data = data;
		}

		/// <summary>
		/// Gets the U-ID of the End point that triggered the event.
		/// </summary>
		public UInt32 Data { get { return this.data; } }
	}
}
