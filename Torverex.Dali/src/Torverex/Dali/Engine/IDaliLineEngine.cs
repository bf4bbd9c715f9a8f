using Torverex.Dali.Common;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Interface for DALI line engines.
	/// </summary>
	public interface IDaliLineEngine
	{
		/// <summary>
		/// Gets set the observer.
		/// </summary>
		IDaliLineEngineObserver Observer
		{
			// It can be set here or through RegisterObserver, and both refer to the same observer
			// slot of the engine.
			get;
			set;
		}

		/// <summary>
		/// The last line engine event type.
		/// </summary>
		DaliLineEngineEventArgs.DaliLineEngineEventType LastLineEngineEventType { get; }

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		Guid Id { get; set; }

		/// <summary>
		/// Gets the line number.
		/// </summary>
		byte LineNo { get; }

		/// <summary>
		/// Display text only. Id and LineNo identify the engine.
		/// </summary>
		string DisplayName { get; set; }

		/// <summary>
		/// Gets the thread state.
		/// </summary>
		DaliThreadState ThreadState { get; }

		/// <summary>
		/// Gets or sets the task manage type.
		/// </summary>
		TaskManageType TaskManageMode { get; set; }

		/// <summary>
		/// Register observer.
		/// </summary>
		/// <param name="observer"></param>
		void RegisterObserver(IDaliLineEngineObserver observer);

		/// <summary>
		/// Starts the engine thread.
		/// </summary>
		void StartEngineThread();

		/// <summary>
		/// Stops the engine thread.
		/// </summary>
		void StopEngineThread();

		/// <summary>
		/// Connects the engine to the specified line.
		/// </summary>
		void Connect(byte lineNo);

		/// <summary>
		/// Disconnects the engine.
		/// </summary>
		void Disconnect();

		/// <summary>
		/// Switch to another task.
		/// </summary>
		/// <param name="taskType"></param>
		/// <param name="startParams"></param>
		void SwitchToTask(EngineTaskType taskType, Dictionary<string, object> startParams);

		/// <summary>
		/// Set single device identifying.
		/// </summary>
		/// <param name="protocolType"></param>
		/// <param name="shortAddress"></param>
		/// <param name="isIdentifying"></param>
		/// <returns></returns>
		void SetSingleDeviceIdentifying(DaliProtocolType protocolType, byte shortAddress, bool isIdentifying);

		/// <summary>
		/// Updates the Members In Group of the Device.
		/// </summary>
		/// <param name="deviceId"></param>
		/// <param name="memberInGroups"></param>

		void UpdateMemberInGroupsDeviceConfig(Guid deviceId, uint memberInGroups);

		/// <summary>
		/// Assign list of DaliKeyValuePairs to the DaliDeviceAddress.
		/// </summary>
		/// <param name="shortAddress"></param>
		/// <param name="deviceId"></param>
		/// <param name="deviceType"></param>
		/// <param name="configParams"></param>
		void AssignDeviceConfig(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, List<DaliKeyValuePair> configParams);

		/// <summary>
		/// Removes device configuration of the DaliDeviceAddress
		/// </summary>
		/// <param name="protocolType"></param>
		/// <param name="shortAddress"></param>
		void RemoveDeviceConfig(DaliProtocolType protocolType, byte shortAddress);

		/// <summary>
		/// Clears all device configurations of the DaliDeviceAddresses specified by protocolType.
		/// </summary>
		/// <param name="protocolType"></param>
		void ClearDeviceConfigs(DaliProtocolType protocolType);

		/// <summary>
		/// Deletes the specified device by short address.
		/// </summary>
		/// <param name="protocolType"></param>
		/// <param name="shortAddress"></param>
		void DeleteRealDeviceShortAddress(DaliProtocolType protocolType, byte shortAddress);

		/// <summary>
		/// Modifies the real device DALI bus address.
		/// </summary>
		/// <param name="protocolType"></param>
		/// <param name="oldShortAddress"></param>
		/// <param name="newShortAddress"></param>
		void ModifyRealDeviceShortAddress(DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress);

		/// <summary>
		/// Re-scans the specified real device and remaps all it's relevant internal characteristics.
		/// </summary>
		/// <param name="protocolType"></param>
		/// <param name="shortAddress"></param>
		void RescanRealDevice(DaliProtocolType protocolType, byte shortAddress);

		/// <summary>
		/// Resets the specified real device into initial state again.
		/// </summary>
		/// <param name="protocolType"></param>
		/// <param name="shortAddress"></param>
		void ResetRealDevice(DaliProtocolType protocolType, byte shortAddress);
		/// <summary>
		/// Removes the device identified by protocol type and short address.
		/// </summary>
		void RemoveRealDevice(DaliProtocolType protocolType, byte shortAddress);

		/// <summary>
		/// Executes the given instant command at the specified device.
		/// </summary>
		/// <param name="command"></param>
		void ExecuteDeviceInstantCommand(DaliInstantDeviceCommand command);

		/// <summary>
		/// Has the standard event-handler signature so that it can be attached directly to a
		/// frame-received event.
		/// </summary>
		void OnDaliCommandFrameReceived(object sender, ValueEventArgs<IDaliCommandFrame> e);

		/// <summary>
		/// Has the standard event-handler signature so that it can be attached to an event that
		/// requests a device rescan.
		/// </summary>
		void OnNeedDeviceRescan(object sender, EventArgs eventArgs);
	}
}
