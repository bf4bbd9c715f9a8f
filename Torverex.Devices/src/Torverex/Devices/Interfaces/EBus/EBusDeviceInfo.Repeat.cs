using System;

using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Interfaces.EBus {

	/// <summary>
	/// The information of an EBus connected device.
	/// </summary>
	public sealed class EBusDeviceInfo {
		/// <summary>
		/// Timeslot and connection state are the only values that change after creation; the
		/// setters are internal so only this assembly updates them.
		/// </summary>
		private Byte timeslot;
		private EBusConnectionState connectionState;
		/// <summary>
		/// The uid, type and version bytes are fixed at construction and identify the device for
		/// its lifetime.
		/// </summary>
		private readonly UInt64 uid;
		private readonly Byte type;
		private readonly Byte version1;
		private readonly Byte version2;
		private readonly Byte version3;

		/// <summary>
		/// Creates a new EBusDeviceInfo instance.
		/// </summary>
		/// <param name="timeslot">The timeslot of the device</param>
		/// <param name="uid">The uid of the device.</param>
		/// <param name="type">The type of the device.</param>
		/// <param name="version1">The first version number of the device.</param>
		/// <param name="version2">The second version number of the device.</param>
		/// <param name="version3">The third version number of the device.</param>
		/// <param name="connectionState">The connection state of the device</param>
		public EBusDeviceInfo(Byte timeslot, UInt64 uid, Byte type, Byte version1, Byte version2, Byte version3, EBusConnectionState connectionState) {
			// Goes through the internal setters so construction and later updates use the same
			// path.
			Timeslot = timeslot;
			ConnectionState = connectionState;
			this.uid = uid;
			this.type = type;
			this.version1 = version1;
			this.version2 = version2;
			this.version3 = version3;
		}

		/// <summary>
		/// Gets the timeslot of the device.
		/// </summary>
		public Byte Timeslot {
			get => this.timeslot;
			internal set => this.timeslot = value;
		}

		/// <summary>
		/// Gets the current connection state of the device.
		/// </summary>
		public EBusConnectionState ConnectionState {
			get => this.connectionState;
			internal set => this.connectionState = value;
		}

		/// <summary>
		/// Gets the uid of the device.
		/// </summary>
		public UInt64 Uid { get { return this.uid; } }

		/// <summary>
		/// Gets the type of the device.
		/// </summary>
		public Byte Type { get { return this.type; } }

		/// <summary>
		/// Gets the software version number of the device.
		/// </summary>
		public Byte Version1 { get { return this.version1; } }

		/// <summary>
		/// Gets the software version number of the device.
		/// </summary>
		public Byte Version2 { get { return this.version2; } }

		/// <summary>
		/// Gets the software version number of the device.
		/// </summary>
		public Byte Version3 { get { return this.version3; } }
	}
}
