/*
 * Exposes an IRdmPort to scripts and runs a Basic license check at the start of every member
 * before using the wrapped port. Device queries and sends also read IsRdmActive and throw
 * InvalidOperationException when it is false. Activate and Deactivate call the wrapped port after
 * only the license check. Root devices and the owning controller are returned in their script-side
 * wrapper classes, and missing results raise RdmRootDeviceNotFoundException or
 * RdmControllerNotFoundException instead of returning null. Outgoing commands are rebuilt from the
 * script's Pid, IsGetCommand and Payload through ScriptServiceLocator.RdmCommandBuilder, except in
 * the overload that takes an IRdmDeviceId.
 */
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Management;
using System;
using System.Linq;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Api {
    internal sealed class RdmPort : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider {

		private readonly IRdmPort _rdmPort;

		internal RdmPort(IRdmPort rdmPort) {
			if (rdmPort == null) {
				throw new ArgumentNullException("rdmPort");
			}
			_rdmPort = rdmPort;
		}

		#region Properties

		/// <summary>
		/// The query and send methods use this property as their guard, and because it runs its own
		/// license check, each of those calls checks the license twice.
		/// </summary>
		public bool IsRdmActive {
			get {
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

				return _rdmPort.IsRdmActive;
			}
		}

		public byte Index {
			get {
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

				return _rdmPort.Index;
			}
		}

		/// <summary>
		/// Gets a copy of all RDM root devices that have been found on this port or that are within the same DMX universe(s) since this project has been started. That means the set might be incomplete immediately after the project has been started.
		/// </summary>
		public IRdmRootDevice[] RootDevices {
			get {
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

				// Going through the property rather than the wrapped port means the guard reads
				// the live state on each call and repeats the license check.
				if (IsRdmActive == false) {
					throw new InvalidOperationException("Requesting Root-Devices via RDM is not possible for a port which has not enabled RDM.");
				}

				var rootDevices = _rdmPort.RootDevices;
				// This follows the same copy pattern as RdmController: a fresh array of new
				// RdmRootDevice wrappers in source order, empty when nothing has been found.
				var result = new IRdmRootDevice[rootDevices.Length];

				var i = 0;
				foreach (var rootDevice in rootDevices) {
					result[i] = new RdmRootDevice(rootDevice);
					i++;
				}
				return result;
			}
		}

		public IRdmController Controller {
			get {
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

				var controller = _rdmPort.Controller;
				// A port whose controller is gone raises RdmControllerNotFoundException; otherwise
				// each read returns a new RdmController wrapper.
				if (controller != null) {
					return new RdmController(controller);
				}
				else {
					throw new RdmControllerNotFoundException("No RDM controller could be found for this port. Maybe the controller has been removed from the project since this port has been requested?");
				}
			}
		}

		#endregion

		#region manipulate port

		public void Activate() {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			// There is no RDM-active check here, so a script can enable RDM on an inactive port
			// before it calls the query or send methods.
			_rdmPort.Activate();
		}

		public void Deactivate() {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			_rdmPort.Deactivate();
		}

		#endregion

		public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId) {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			// The checks run in order, license first and then RDM state, and the wrapped port is
			// queried only once RDM is active.
			if (IsRdmActive == false) {
				throw new InvalidOperationException("Requesting Root-Devices via RDM is not possible for a port which has not enabled RDM.");
			}

			// A null result becomes RdmRootDeviceNotFoundException.
			var rootDevice = _rdmPort.GetRootDeviceByUid(manufacturerId, deviceId);
			if (rootDevice != null) {
				return new RdmRootDevice(rootDevice);
			}
			else {
				throw new RdmRootDeviceNotFoundException("Could not find a RDM root-device for the specified manufacturer- and device-id.");
			}
		}

		#region Send RDM commands

		public void SendBroadcast(IRdmCommand command) {

			// The order here is license, then null, then RDM state; in RdmController the null
			// check comes before the license check.
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			if (command == null) {
				throw new ArgumentNullException("command");
			}

			if (IsRdmActive == false) {
				throw new InvalidOperationException("Sending commands via RDM is not possible for a port which has not enabled RDM.");
			}

			// The port broadcasts the built command, not the script's own command object.
			_rdmPort.SendBroadcast(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
		}

		public void SendBroadcast(IRdmCommand command, ushort manufacturerId) {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			if (command == null) {
				throw new ArgumentNullException("command");
			}

			if (IsRdmActive == false) {
				throw new InvalidOperationException("Sending commands via RDM is not possible for a port which has not enabled RDM.");
			}

			_rdmPort.SendBroadcast(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
		}

		public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId) {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			if (command == null) {
				throw new ArgumentNullException("command");
			}

			if (IsRdmActive == false) {
				throw new InvalidOperationException("Sending commands via RDM is not possible for a port which has not enabled RDM.");
			}

			_rdmPort.Send(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
		}

		public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId) {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			if (command == null) {
				throw new ArgumentNullException("command");
			}

			if (IsRdmActive == false) {
				throw new InvalidOperationException("Sending commands via RDM is not possible for a port which has not enabled RDM.");
			}

			// The sub-device id goes through as given; the builder receives only the command
			// fields.
			_rdmPort.Send(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
		}

		public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId) {

			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Basic, MethodInfo.GetCurrentMethod());

			if (command == null) {
				throw new ArgumentNullException("command");
			}
			else if (rdmDeviceId == null) {
				throw new ArgumentNullException("rdmDeviceId");
			}

			// Both arguments are checked before the RDM state, so a null argument is reported even
			// on an inactive port.
			if (IsRdmActive == false) {
				throw new InvalidOperationException("Sending commands via RDM is not possible for a port which has not enabled RDM.");
			}

			// As in RdmController, this overload passes the script's command through as it is,
			// without going through the builder.
			_rdmPort.Send(command, rdmDeviceId);

		}
		#endregion
	}
}
