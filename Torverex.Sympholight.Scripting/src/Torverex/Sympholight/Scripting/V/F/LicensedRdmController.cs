/*
 * Wraps an existing RDM controller so that every read and command passes through
 * JTE.H.CheckMethodLicense before it reaches the inner controller. Ports and root devices from the
 * inner controller are returned in OQE and VQE wrappers, never as the raw objects. Outgoing
 * commands are rebuilt by JTE.H.BuildCommand from their Pid, IsGetCommand and Payload before they
 * are forwarded, except in the overload that takes an IRdmDeviceId. The inner controller is the
 * only state, and it is fixed at construction.
 */
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using System;
using System.Reflection;
using System.Security;

namespace Torverex.Sympholight.Scripting.V.F
{
    internal sealed class LicensedRdmController : IRdmController, IRdmCommandSender, IRdmRootDeviceProvider
    {
        /// <summary>
        /// The inner controller that every member forwards to. The constructor rejects null, so no
        /// member needs its own null check on it.
        /// </summary>
        private readonly IRdmController controller;

        internal LicensedRdmController(IRdmController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            this.controller = controller;
        }

        public string Name
        {
            get
            {
                // Each member passes the same license API value together with its own MethodBase,
                // so the check also learns which member was called.
                JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
                return this.controller.Name;
            }
        }

        public Guid Id
        {
            get
            {
                JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
                return this.controller.Id;
            }
        }

        public IRdmPort[] Ports
        {
            get
            {
                JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
                var originalCollection = this.controller.Ports;
                // The result keeps the inner array's length and order. For example, three inner
                // ports give a new three-element array whose index 0 wraps inner port 0.
                var convertedCollection = new IRdmPort[originalCollection.Length];
                var i = 0;
                foreach (var port in originalCollection)
                {
                    convertedCollection[i] = new OQE(port);
                    i++;
                }
                return convertedCollection;
            }
        }

        public IRdmRootDevice[] RootDevices
        {
            get
            {
                JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
                var originalCollection = this.controller.RootDevices;
                // Same wrapping as Ports. A fresh array is built on each read, so changing the
                // returned array does not affect the inner controller.
                var convertedCollection = new IRdmRootDevice[originalCollection.Length];
                var i = 0;
                foreach (var rootDevice in originalCollection)
                {
                    convertedCollection[i] = new VQE(rootDevice);
                    i++;
                }

                return convertedCollection;
            }
        }

        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
            // The inner controller must also implement IRdmRootDeviceProvider, or this cast throws
            // InvalidCastException. The same holds for IRdmCommandSender in the send methods.
            var device = ((IRdmRootDeviceProvider)this.controller).GetRootDeviceByUid(manufacturerId, deviceId);
            if (device != null)
            {
                return new VQE(device);
            }

            // A missing device never comes back as null. Callers get
            // RdmRootDeviceNotFoundException instead.
            throw new RdmRootDeviceNotFoundException("Root device not found.");
        }

        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // In the send methods the null argument check runs before the license check, unlike
            // the property getters, which check the license first.
            JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)this.controller).SendBroadcast(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // Same as the plain broadcast, but manufacturerId is passed through to limit the
            // broadcast's target.
            JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)this.controller).SendBroadcast(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)this.controller).Send(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)this.controller).Send(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
        }

        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException("rdmDeviceId");
            }

            // Unlike the other overloads, the command object is forwarded as given rather than
            // rebuilt through JTE.H.BuildCommand.
            JTE.H.CheckMethodLicense(License.LicenseApi.IRdmControllerMembersAsReadonly, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)this.controller).Send(command, rdmDeviceId);
        }
    }
}
