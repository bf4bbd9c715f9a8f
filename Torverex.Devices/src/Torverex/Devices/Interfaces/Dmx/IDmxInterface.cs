using System;
using System.Collections.ObjectModel;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Interfaces.Dmx
{
	/// <summary>
	/// Provides methods and properties for DMX interfaces.
	/// </summary>
	public interface IDmxInterface : IFunctionalInterface
	{
		/// <summary>
		/// Gets the total number of channels that this family of interfaces supports. 
		/// Note that individual interfaces may support fewer channels depending on model.
		/// </summary>
		int NumPorts { get; }

		/// <summary>
		/// Returns whether a certain DMX port has been specified (in hardware or in configuration) as an EPix port.
		/// </summary>
		bool IsEpixPort(int portIndex);

		/// <summary>
		/// Sets the default DMX data at startup.
		/// </summary>
		void SetDefaultDmxData(byte[][] dmxData);

		/// <summary>
		/// Gets a list of all RDM devices connected to a given DMX port.
		/// </summary>
		/// <param name="portId">The index of the port to query (0-based).</param>
		/// <returns></returns>
		ReadOnlyCollection<RdmDeviceInfo> GetConnectedDevices(int portId);

		/// <summary>
		/// Updates the DMX output.
		/// </summary>
		/// <param name="dmxData">2-dimensional byte array containing DMX frame data for each port</param>
		/// <param name="startBytes">Bytes to insert at the start of the send frame (after header bytes)</param>
		/// <param name="outputTime">Timestamp holding the time for when this update is scheduled to be sent</param>
		/// <param name="frameId">Unique ID for this update, shared by all interfaces updated by this frame</param>
		/// <param name="portMapping">Array in which each index represents the current port being processed, and each value represents a mapping to another port</param>
		bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, UInt32 frameId, int[] portMapping);

		/// <summary>
		/// The index parameter has no documented range; implementations decide whether it names a
		/// port or something else.
		/// </summary>
		void TakeScreenshot(int index);

		/// <summary>
		/// Finalizes updates for all the interfaces updated by a frame whose ID we pass as parameter
		/// </summary>
		/// <param name="outputTime">Timestamp holding the time for when this update is scheduled to be sent</param>
		/// <param name="frameId">Unique ID for this update, shared by all interfaces updated by this frame</param>
		void FinalizeUpdates(long outputTime, uint frameId);

		/// <summary>
		/// Updates the DMX interface attribute.
		/// </summary>
		/// <param name="attribute">The attribute</param>
		void UpdateFromBusInterface(AttributeAccessorBase attribute);

		/// <summary>
		/// Update the port configuration of this interface (after bus interfaces were changed)
		/// </summary>
		/// <param name="port">The bus interface</param>
		void UpdatePortTypeFromBusInterface(BusInterface port);
	}
}
