/*
 * Exposes an IRdmController to scripts and runs a Basic license check in every member before using
 * the wrapped controller. Ports and root devices handed back are wrapped in RdmPort and
 * RdmRootDevice, and RdmPort checks the license again on its own members. The send methods take
 * the Pid, IsGetCommand and Payload of a script's IRdmCommand, build a command from them through
 * ScriptServiceLocator.RdmCommandBuilder, and pass it to the controller with the chosen target.
 */
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Management;
using System;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Api {
    internal sealed class RdmController : IRdmController, IRdmCommandSender, IRdmRootDeviceProvider {

		private readonly IRdmController _rdmController;

		internal RdmController(IRdmController rdmController) {
			if (rdmController == null) {
				throw new ArgumentNullException("rdmController");
			}
			_rdmController = rdmController;
		}

		#region Properties

		public string Name {
			get {
				// GetCurrentMethod called inside a getter yields the get_Name accessor, so the
				// license is checked against that accessor.
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());
				return _rdmController.Name;
			}
		}

		public Guid Id {
			get {
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());
				return _rdmController.Id;
			}
		}

		public IRdmPort[] Ports {
			get {
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

				var ports = _rdmController.Ports;
				// The result array takes its size from the source array and is filled by a
				// counter, one new RdmPort per port in the same order; an empty source gives an
				// empty array.
				var result = new IRdmPort[ports.Length];

				var i = 0;
				foreach (var port in ports) {
					result[i] = new RdmPort(port);
					i++;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets a copy of all RDM devices that have been found in the network since this project has been started. That means the set might be incomplete immediately after the project has been started.
		/// </summary>
		public IRdmRootDevice[] RootDevices {
			get {
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

				// Each read takes the controller's current list and wraps every entry anew, so two
				// reads give distinct arrays and distinct wrapper objects.
				var rootDevices = _rdmController.RootDevices;
				var result = new IRdmRootDevice[rootDevices.Length];

				var i = 0;
				foreach (var rootDevice in rootDevices) {
					result[i] = new RdmRootDevice(rootDevice);
					i++;
				}
				return result;
			}
		}
		#endregion

		public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId) {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			var rootDevice = _rdmController.GetRootDeviceByUid(manufacturerId, deviceId);
			// A missing device is reported by RdmRootDeviceNotFoundException, not by a null
			// return, so callers need a try block rather than a null check.
			if (rootDevice != null) {
				return new RdmRootDevice(rootDevice);
			}
			else {
				throw new RdmRootDeviceNotFoundException("Could not find any RDM root-device for the specified manufacturer- and device-id.");
			}
		}

		#region Send RDM Commands

		public void SendBroadcast(IRdmCommand command) {

			// In this class the null check runs before the license check, so a null command throws
			// ArgumentNullException before any license check takes place.
			if (command == null) {
				throw new ArgumentNullException("command");
			}

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			// Only Pid, IsGetCommand and Payload are read from the script's command, and the
			// builder produces the object the controller actually sends.
			var rdmCommand = ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload);
			_rdmController.SendBroadcast(rdmCommand);

		}

		public void SendBroadcast(IRdmCommand command, ushort manufacturerId) {

			if (command == null) {
				throw new ArgumentNullException("command");
			}

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			var rdmCommand = ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload);
			_rdmController.SendBroadcast(rdmCommand, manufacturerId);
		}

		public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId) {

			if (command == null) {
				throw new ArgumentNullException("command");
			}

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			var rdmCommand = ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload);
			_rdmController.Send(rdmCommand, manufacturerId, deviceId);
		}

		public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId) {

			if (command == null) {
				throw new ArgumentNullException("command");
			}

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			var rdmCommand = ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload);
			// subDeviceId is passed through as given; this class does not check its range.
			_rdmController.Send(rdmCommand, manufacturerId, deviceId, subDeviceId);
		}

		public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId) {

			if (command == null) {
				throw new ArgumentNullException("command");
			}
			else if (rdmDeviceId == null) {
				throw new ArgumentNullException("rdmDeviceId");
			}

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());
			// Unlike the other overloads, this one forwards the script's command object itself
			// rather than one rebuilt by RdmCommandBuilder, and passes the device id unchanged.
			_rdmController.Send(command, rdmDeviceId);

		}
		#endregion
	}
}
