using A;
using Torverex.Dali;
using Torverex.Dali.Engine;
using System;
using System.Runtime.CompilerServices;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Ermöglicht die Kommunikation mit einem Torverex.Dali.Controlling.DaliController.
	/// </summary>
	internal interface IDaliControllerConnector
	{
		/// <summary>
		/// Only entry point for sending to the controller through this connector.
		/// </summary>
		void Send(PN intent);
	}

	/// <summary>
	/// Ein DALI-Gerät mit bedienbaren Eigenschaften.
	/// </summary>
	internal interface IDaliDevice
	{
		/// <summary>
		/// Bus address of the device, used together with ProtocolType to identify it on a line.
		/// </summary>
		byte ShortAddress
		{
			get;
		}

		OW Properties
		{
			get;
		}

		DaliProtocolType ProtocolType
		{
			get;
		}

		Guid DeviceId
		{
			get;
			set;
		}

		void OnPropertyChanged(DaliDevicePropertyEventArgs e);

		void ReadProperty(HZ property);

		void WriteProperty(HZ property);
	}

	/// <summary>
	/// Ermöglicht die Kommunikation mit einem Torverex.Dali.Controlling.DaliController.
	/// </summary>
	internal interface IDaliControllerClient
	{
		void Send(PN intent);
	}

	internal interface IDaliTaskHandler
	{
		/// <summary>
		/// Called with the task context for each handled item.
		/// </summary>
		void Handle(EZ e, ECA context);
	}

	/// <summary>
	/// Location of a property value in a device memory bank, as a bank, a start cell and a number
	/// of cells.
	/// </summary>
	internal interface IDaliBallastMemoryBankProperty
	{
		byte BankIndex
		{
			get;
			set;
		}

		byte CellIndex
		{
			get;
			set;
		}

		byte CellCount
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Der Typ der Farbe.
	/// </summary>
	internal enum DaliColorKind : byte
	{
		/// <summary>
		/// Der HSL-Farbtyp.
		/// </summary>
		Hsl,
		/// <summary>
		/// Der monochrome Farbtyp.
		/// </summary>
		Monochrome,
		/// <summary>
		/// Der RGBW-Farbtyp.
		/// </summary>
		Rgbw,
		/// <summary>
		/// Der Kanalfarbtyp.
		/// </summary>
		Channel,
		/// <summary>
		/// Eine unbekannte Farbe.
		/// </summary>
		Unknown = byte.MaxValue
	}

	/// <summary>
	/// Ermöglicht es einer geerbten Instanz, Callback-Funktionen an einer ihr 
	/// übergeordneten Instanz auszuführen.
	/// </summary>
	internal interface IDaliDeviceCallback
	{
		void OnPropertyChanged(DaliDevicePropertyEventArgs e);

		/// <summary>
		/// The device is identified by protocolType and shortAddress. The remaining arguments
		/// describe its new state.
		/// </summary>
		void OnDeviceStateChanged(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState newState, bool isStateQueryable, bool isSearchQueryable, Guid deviceId, DaliDeviceType deviceType);

		void OnDeviceAdded(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, bool isQueryable);
	}
}
