using System;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
namespace Torverex.Devices.Interfaces.EBus {

	/// <summary>
	/// Event arguments where a Power/Voltage/Current log was received from one of the sensors.
	/// </summary>
	public sealed class EBusDataReceivedEventArgs : EventArgs {
		/// <summary>
		/// The data object is stored as given and shared with every handler that reads the event.
		/// </summary>
		private readonly EBusPnvData data;

		/// <summary>
		/// Constructor for the PNV arguments.
		/// </summary>
		/// <param name="data">Power/Voltage/Current Data.</param>
		public EBusDataReceivedEventArgs(EBusPnvData data) {
			this.data = data;
		}

		/// <summary>
		/// Gets the PNV property.
		/// </summary>
		public EBusPnvData Data { get { return this.data; } }
	}
}
