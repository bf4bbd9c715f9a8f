using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;

namespace A
{
    using System.Reflection;
#pragma warning disable CS1591

    /// <summary>
    /// Log entries are immutable. Every value is fixed at construction, and the getters only return
    /// the stored fields.
    /// </summary>
    [YLK(LicenseOptions.LogEntry)]
    internal sealed class LogEntry : ILogEntry
    {
        private readonly LogSeverity severity;
        private readonly DateTime timeStamp;
        private readonly bool notify;
        private readonly string context;
        private readonly string message;

        /// <summary>
        /// The message and context strings are stored as given, so null or empty values are not
        /// rejected here.
        /// </summary>
        internal LogEntry(LogSeverity logSeverity, DateTime entryTime, bool notifyUser, string entryMessage, string entryContext)
        {
            severity = logSeverity;
            timeStamp = entryTime;
            notify = notifyUser;
            message = entryMessage;
            context = entryContext;
        }

        public LogSeverity Severity => severity;

        public DateTime TimeStamp => timeStamp;

        public bool Notify => notify;

        public string Context => context;

        public string Message => message;
    }

    /// <summary>
    /// A thin pass-through to IMutexGroup. Unlike the RDM wrappers, none of its members perform a
    /// licence check.
    /// </summary>
    [YLK(LicenseOptions.SourceGroup)]
    internal sealed class MutexGroupWrapper
    {
        private readonly IMutexGroup innerMutexGroup;

        internal MutexGroupWrapper(IMutexGroup mutexGroup)
        {
            // Rejecting null here means every later member can dereference innerMutexGroup without
            // a null check.
            if(mutexGroup == null)
            {
                throw new ArgumentNullException("mutexGroup");
            }
            
            innerMutexGroup = mutexGroup;
        }

        public void Play()    => innerMutexGroup.Play();

        public void Pause()     => innerMutexGroup.Pause();
        
        public void Continue()  => innerMutexGroup.Continue();

        public void Stop()       => innerMutexGroup.Stop();

        public void NextSequence() => innerMutexGroup.NextSequence();

        public void PreviousSequence() => innerMutexGroup.PreviousSequence();

        /// <summary>
        /// The sequence is forwarded unchanged. Null handling and membership checks are left to the
        /// inner group.
        /// </summary>
        public void GoToSequence(ISequence sequence) => innerMutexGroup.GoToSequence(sequence);

        /// <summary>
        /// Gets or sets value that determines if <see cref="IMutexGroup"/> loops through its <see cref="ISequence"/>s.
        /// </summary>
        public bool LoopGroup
        {
            get => innerMutexGroup.LoopGroup;
            set => innerMutexGroup.LoopGroup = value;
        }

        /// <summary>
        /// Gets a <see cref="int"/> value that identifies this <see cref="IMutexGroup"/>.
        /// </summary>
        public int MutexGroupId => innerMutexGroup.MutexGroupId;

        /// <summary>
        /// Gets an array of <see cref="ISequence"/>s containing this <see cref="IMutexGroup"/>'s
        /// <see cref="ISequence"/>s.
        /// </summary>
        public ISequence[] Sequences  => innerMutexGroup.Sequences.ToArray();

        /// <summary>
        /// Gets the number of <see cref="ISequence"/>s contained in this <see cref="IMutexGroup"/>.
        /// </summary>
        public int SequenceCount => innerMutexGroup.SequenceCount;

        /// <summary>
        /// Gets index of <see cref="ISequence"/> currently being played (if <see cref="IMutexGroup.State"/> is 
        /// <see cref="PlaybackState.Play"/> or <see cref="PlaybackState.Pause"/>) or going to be played 
        /// (if <see cref="IMutexGroup.State"/> is <see cref="PlaybackState.Stop"/>).
        /// </summary>
        public int CurrentSequenceIndex => innerMutexGroup.CurrentSequenceIndex;
    }

    /// <summary>
    /// Custom make implementation of RDM command.
    /// </summary>
    internal sealed class RdmCommand : IRdmCommand
    {
        private ushort pid;
        private bool getCommand;
        private byte[] payloadData;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmCommand"/> class with the specified command values.
        /// </summary>
        /// <param name="commandPid">Command pid.</param>
        /// <param name="isGet">Indicates if command is get or set command.</param>
        /// <param name="payload">Command payload data.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="payload"/> is null.
        /// </exception>
        public RdmCommand(ushort commandPid, bool isGet, byte[] payload)
        {
            // A null payload is rejected here, but the Payload setter accepts null afterwards. A
            // command can therefore reach BuildCommand with a null payload if a script sets it
            // later.
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }
            
            Pid = commandPid;
            IsGetCommand = isGet;
            // The array reference is stored, not copied, so later changes the caller makes to the
            // array show up in this command.
            Payload = payload;
        }
        
        /// <summary>
        /// Gets and sets the pid of the RDM command.
        /// </summary>
        public ushort Pid
        {
            get { return pid; }
            set { pid = value; }
        }

        /// <summary>
        /// Gets and sets a value indicating if the RDM command is a GET or SET command.
        /// </summary>
        public bool IsGetCommand
        {
            get { return getCommand; }
            set { getCommand = value; }
        }

        /// <summary>
        /// Gets and sets the payload of the RDM command.
        /// </summary>
        public byte[] Payload
        {
            get { return payloadData; }
            set { payloadData = value; }
        }
    }

    /// <summary>
    /// RDM controller that uses sources of license that allow SL compositions to have RDM support.
    /// </summary>
    internal sealed class RdmControllerWrapper : IRdmController, IRdmCommandSender, IRdmRootDeviceProvider
    {
        private readonly IRdmController innerController;

        internal RdmControllerWrapper(IRdmController rdmController)
        {
            if(rdmController == null)
            {
                throw new ArgumentNullException(nameof(rdmController));
            }

            innerController = rdmController;
        }

        /// <summary>
        /// Gets the name of this RDM controller.
        /// </summary>
        public string Name
        {
            get
            {
                // Every RDM member begins with this check against LicenseApi.Rdm, and it is given
                // the calling member's MethodBase. Moving the call into a helper would change
                // which method is reported.
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerController.Name;
            }
        }

        /// <summary>
        /// Gets the ID of this RDM controller.
        /// </summary>
        public Guid Id
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerController.Id;
            }
        }

        /// <summary>
        /// Gets all ports available with this controller.
        /// </summary>
        public IRdmPort[] Ports
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                // Each inner port is wrapped in a fresh RdmPortWrapper on every read. Scripts
                // therefore reach ports only through licence-checked members, and the returned
                // array is never shared with the inner controller.
                var ports = innerController.Ports;
                var result = new IRdmPort[ports.Length];

                var i = 0;
                // The result array is sized from ports.Length and filled in order, so its indices
                // line up one-to-one with the inner array. If the inner controller returns a null
                // element, the wrapper constructor throws ArgumentNullException.
                foreach(var port in ports)
                {
                    result[i] = new RdmPortWrapper(port);
                    i++;
                }

                return result;
            }
        }
        
        /// <summary>
        /// Gets all root <see cref="IRdmDevice"/>s for a given controller.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                // Same pattern as Ports: each root device is wrapped anew on every read, and a
                // null element makes the RdmRootDeviceWrapper constructor throw.
                var rootDevices = innerController.RootDevices;
                var result = new IRdmRootDevice[rootDevices.Length];

                var i = 0;
                foreach(var rootDevice in rootDevices)
                {
                    result[i] = new RdmRootDeviceWrapper(rootDevice);
                    i++;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets <see cref="IRdmRootDevice"/> from its UID.
        /// </summary>
        /// <param name="manufacturerId">
        /// Manufacturer ID portion of the device.
        /// </param>
        /// <param name="deviceId">
        /// Device id within the manufacturer scope.
        /// </param>
        /// <returns>
        /// <see cref="IRdmRootDevice"/> with specified UID.
        /// </returns>
        /// <exception cref="RdmRootDeviceNotFoundException">
        /// RDM bus doesn't have a root device with specified UID.
        /// </exception>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            // The cast assumes the wrapped controller also implements IRdmRootDeviceProvider; if
            // it does not, an InvalidCastException is thrown here, after the licence check has
            // already passed.
            var rootDevice = ((IRdmRootDeviceProvider) innerController).GetRootDeviceByUid(manufacturerId, deviceId);

            // A null from the inner provider means no device has this UID on the bus. It is turned
            // into RdmRootDeviceNotFoundException so scripts never receive null from this method.
            if(rootDevice != null)
            {
                return new RdmRootDeviceWrapper(rootDevice);
            }

            throw new RdmRootDeviceNotFoundException(
                "RDM bus doesn't have a root device with specified UID.");
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> as a broadcast.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        public void SendBroadcast(IRdmCommand command)
        {
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());

            ((IRdmCommandSender)innerController).SendBroadcast(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> as a broadcast with a specific 
        /// manufacturer ID.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="manufacturerId">
        /// Manufacturer ID for the broadcast command to be sent to.
        /// </param>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());

            ((IRdmCommandSender)innerController).SendBroadcast(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                manufacturerId);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to <see cref="IRdmRootDevice"/>.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="manufacturerId">
        /// RDM Manufacturer ID of root device to send command to.
        /// </param>
        /// <param name="deviceId">
        /// RDM device ID of root device to send command to.
        /// </param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());

            ((IRdmCommandSender)innerController).Send(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                manufacturerId, deviceId);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to <see cref="IRdmRootDevice"/>.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="manufacturerId">
        /// RDM Manufacturer ID of root device to send command to.
        /// </param>
        /// <param name="deviceId">
        /// RDM device ID of root device to send command to.
        /// </param>
        /// <param name="subDeviceId">
        /// Device index to send command to.
        /// </param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());

            ((IRdmCommandSender)innerController).Send(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                manufacturerId, deviceId, subDeviceId);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to root device or sub-device.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="rdmDeviceId">
        /// Device index within the controller object.
        /// </param>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if(rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }
            
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());

            ((IRdmCommandSender)innerController).Send(command, rdmDeviceId);
        }
    }

    /// <summary>
    /// RDM device identifier that is used to send command to specific device.
    /// </summary>
    internal sealed class RdmDeviceId : IRdmDeviceId
    {
        private ushort manufacturerId;
        private uint deviceId;
        private ushort subDeviceIndex;
        /// <summary>
        /// These are the all-ones values of each field's type: ushort.MaxValue is 65535 and
        /// uint.MaxValue is 4294967295.
        /// </summary>
        public static readonly ushort AllManufacturers = 65535;
        public static readonly uint AllDevices = 4294967295;
        public static readonly ushort AllSubDevices = 65535;

        /// <summary>
        /// Gets and sets ManufacturerId of RDM device to send command to.
        /// </summary>
        public ushort ManufacturerId
        {
            get { return manufacturerId; }
            set { manufacturerId = value; }
        }

        /// <summary>
        /// Gets and sets DeviceId of RDM device to send command to.
        /// </summary>
        public uint DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        /// <summary>
        /// Gets and sets SubDeviceIndex of RDM device to send command to.
        /// </summary>
        public ushort SubDeviceIndex
        {
            get { return subDeviceIndex; }
            set { subDeviceIndex = value; }
        }
    }

    /// <summary>
    /// Gives access to controller ports that will let to modify state of RDM functionality for 
    /// controller ports and send RDM commands.
    /// </summary>
    internal sealed class RdmPortWrapper : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider
    {
        private readonly IRdmPort innerPort;

        internal RdmPortWrapper(IRdmPort rdmPort)
        {
            if(rdmPort == null)
            {
                throw new ArgumentNullException(nameof(rdmPort));
            }

            innerPort = rdmPort;
        }

        /// <summary>
        /// Gets a boolena value to determine whether RDM functionality is active for this port.
        /// </summary>
        public bool IsRdmActive
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerPort.IsRdmActive;
            }
        }

        /// <summary>
        /// Gets a unique port index for this controller.
        /// </summary>
        public byte Index
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                return innerPort.Index;
            }
        }

        /// <summary>
        /// Gets all root <see cref="IRdmDevice"/>s for this port.
        /// This can only be called if <see cref="IsRdmActive"/> is true.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                // Root devices are only listed while RDM is active on the port. Otherwise this
                // throws InvalidOperationException rather than returning an empty array.
                if(!IsRdmActive)
                {
                    throw new InvalidOperationException("RDM functionality is not active on this port.");
                }

                var rootDevices = innerPort.RootDevices;
                var result = new IRdmRootDevice[rootDevices.Length];

                var i = 0;
                foreach(var rootDevice in rootDevices)
                {
                    result[i] = new RdmRootDeviceWrapper(rootDevice);
                    i++;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets <see cref="IRdmController"/> this port belongs to.
        /// </summary>
        public IRdmController Controller
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                var controller = innerPort.Controller;
                
                // A port without a controller throws RdmControllerNotFoundException instead of
                // returning null. Each call returns a new wrapper, so two reads are not the same
                // reference.
                if(controller != null)
                {
                    return new RdmControllerWrapper(controller);
                }

                throw new RdmControllerNotFoundException("This port doesn't have a controller object assigned.");
            }
        }

        /// <summary>
        /// Activates RDM on this controller port.
        /// </summary>
        public void Activate()
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            innerPort.Activate();
        }

        /// <summary>
        /// Deactivates RDM on this controller port.
        /// </summary>
        public void Deactivate()
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            innerPort.Deactivate();
        }

        /// <summary>
        /// Gets <see cref="IRdmRootDevice"/> from its UID.
        /// This can only be called if <see cref="IsRdmActive"/> is true.
        /// </summary>
        /// <param name="manufacturerId">
        /// Manufacturer ID portion of the device.
        /// </param>
        /// <param name="deviceId">
        /// Device id within the manufacturer scope.
        /// </param>
        /// <returns>
        /// <see cref="IRdmRootDevice"/> with specified UID.
        /// </returns>
        /// <exception cref="RdmRootDeviceNotFoundException">
        /// This port doesn't have a root device with specified UID.
        /// </exception>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            // The inactive-port check comes before the cast and lookup, so an inactive port never
            // asks the inner port for a device.
            if(!IsRdmActive)
            {
                throw new InvalidOperationException("RDM functionality is not active on this port.");
            }

            // As on the controller, this cast requires the wrapped port to implement
            // IRdmRootDeviceProvider.
            var rootDevice = ((IRdmRootDeviceProvider) innerPort).GetRootDeviceByUid(manufacturerId, deviceId);

            if(rootDevice != null)
            {
                return new RdmRootDeviceWrapper(rootDevice);
            }

            throw new RdmRootDeviceNotFoundException(
                "This port doesn't have a root device with specified UID.");
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> as a broadcast.
        /// This can only be called if <see cref="IsRdmActive"/> is true.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        public void SendBroadcast(IRdmCommand command)
        {
            // On ports the licence check runs before the null check, whereas the controller and
            // root-device wrappers validate arguments first. So an unlicensed caller passing null
            // gets the licence failure, not ArgumentNullException.
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // The active state is read through the IsRdmActive property, so the licence check runs
            // a second time on this path. The same happens in every port method that tests
            // IsRdmActive.
            if(!IsRdmActive)
            {
                throw new InvalidOperationException("RDM functionality is not active on this port.");
            }

            ((IRdmCommandSender)innerPort).SendBroadcast(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> as a broadcast with a specific 
        /// manufacturer ID.
        /// This can only be called if <see cref="IsRdmActive"/> is true.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="manufacturerId">
        /// Manufacturer ID for the broadcast command to be sent to.
        /// </param>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if(!IsRdmActive)
            {
                throw new InvalidOperationException("RDM functionality is not active on this port.");
            }

            ((IRdmCommandSender)innerPort).SendBroadcast(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                manufacturerId);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to <see cref="IRdmRootDevice"/>.
        /// This can only be called if <see cref="IsRdmActive"/> is true.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="manufacturerId">
        /// RDM Manufacturer ID of root device to send command to.
        /// </param>
        /// <param name="deviceId">
        /// RDM device ID of root device to send command to.
        /// </param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if(!IsRdmActive)
            {
                throw new InvalidOperationException("RDM functionality is not active on this port.");
            }

            ((IRdmCommandSender)innerPort).Send(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                manufacturerId, deviceId);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to <see cref="IRdmRootDevice"/>.
        /// This can only be called if <see cref="IsRdmActive"/> is true.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="manufacturerId">
        /// RDM Manufacturer ID of root device to send command to.
        /// </param>
        /// <param name="deviceId">
        /// RDM device ID of root device to send command to.
        /// </param>
        /// <param name="subDeviceId">
        /// Device index to send command to.
        /// </param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if(!IsRdmActive)
            {
                throw new InvalidOperationException("RDM functionality is not active on this port.");
            }

            ((IRdmCommandSender)innerPort).Send(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                manufacturerId, deviceId, subDeviceId);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to root device or sub-device.
        /// This can only be called if <see cref="IsRdmActive"/> is true.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="rdmDeviceId">
        /// Device index within the controller object.
        /// </param>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if(rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }
            
            if(!IsRdmActive)
            {
                throw new InvalidOperationException("RDM functionality is not active on this port.");
            }

            ((IRdmCommandSender)innerPort).Send(command, rdmDeviceId);
        }
    } 
    
    /// <summary>
    /// Object that serves a container of RDM device UID and sub-device index.
    /// </summary>
    internal sealed class RdmRootDeviceWrapper : IRdmRootDevice
    {
        private readonly IRdmRootDevice innerRootDevice;

        internal RdmRootDeviceWrapper(IRdmRootDevice rdmRootDevice)
        {
            if(rdmRootDevice == null)
            {
                throw new ArgumentNullException(nameof(rdmRootDevice));
            }

            innerRootDevice = rdmRootDevice;
        }

        /// <summary>
        /// Gets defining RDM manufacturer identifier.
        /// </summary>
        public ushort ManufacturerId
        {
            get
            {
                // All root-device getters repeat the licence check, so even reading identifiers
                // needs the RDM licence.
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerRootDevice.ManufacturerId;
            }
        }

        /// <summary>
        /// Gets RDM UID within the scope of the manufacturer.
        /// </summary>
        public uint DeviceId
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerRootDevice.DeviceId;
            }
        }

        /// <summary>
        /// Gets RDM sub-device index within the scope of the RDM device.
        /// </summary>
        public ushort SubDeviceIndex
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerRootDevice.SubDeviceIndex;
            }
        }

        /// <summary>
        /// Gets unique ID of the RDM controller object that this device belongs to.
        /// </summary>
        public Guid ControllerId
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerRootDevice.ControllerId;
            }
        }

        /// <summary>
        /// Gets index of the port of the The RDM controller that this device belongs to.
        /// </summary>
        public byte PortIndex
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                return innerRootDevice.PortIndex;
            }
        }

        /// <summary>
        /// Gets sub-device indices or <see cref="SubDeviceIndex"/> if device is a sub-device.
        /// </summary>
        public ushort[] SubDeviceIndices
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                // ToArray hands scripts a new array, so changes to it do not reach the inner
                // device's indices.
                return innerRootDevice.SubDeviceIndices.ToArray();
            }
        }

        /// <summary>
        /// Gets list of properties of this RDM device.
        /// These properties can be read and written using Send methods.
        /// </summary>
        public IList<IRdmProperty> Properties
        {
            get
            {
                FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
                
                // Unlike SubDeviceIndices, this returns the inner list itself rather than a copy,
                // so the properties are not wrapped and not licence-checked individually.
                return innerRootDevice.Properties;
            }
        }

        /// <summary>
        /// Gets an <see cref="IRdmProperty"/> by its name or PID identifier.
        /// Using this method, <see cref="IRdmProperty"/>s can be accessed by name or UID.
        /// </summary>
        /// <param name="identifier">
        /// Property name or UID.
        /// </param>
        /// <returns>
        /// <see cref="IRdmProperty"/> of a given <paramref name="identifier"/>.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="identifier"/> is null or empty.
        /// </exception>
        public IRdmProperty GetProperty(string identifier)
        {
            // An empty or null identifier is rejected before the licence check, so that case
            // always fails with ArgumentException, licensed or not.
            if(string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("Invalid property identifier");
            }

            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());

            return innerRootDevice.GetProperty(identifier);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to device represented by this object.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        public void Send(IRdmCommand command)
        {
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());

            // The command is rebuilt through BuildCommand before it reaches the device, as in the
            // controller and port send paths.
            var cmd = FGK.P.BuildCommand(
                command.Pid, command.IsGetCommand, command.Payload);
            
            innerRootDevice.Send(cmd);
        }

        /// <summary>
        /// Sends RDM <see cref="IRdmCommand"/> to sub-device.
        /// </summary>
        /// <param name="command">
        /// <see cref="IRdmCommand"/> to send.
        /// </param>
        /// <param name="subDeviceId">
        /// Sub-device index to send command to.
        /// </param>
        public void Send(IRdmCommand command, ushort subDeviceId)
        {
            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            FGK.P.CheckMethodLicense(LicenseApi.Rdm, MethodBase.GetCurrentMethod());
            
            // The sub-device index is forwarded without any range check against SubDeviceIndices.
            innerRootDevice.Send(
                FGK.P.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                subDeviceId);
        }
    }
#pragma warning restore CS1591
}
