/*
 * Wraps the scripting host's workflow blocks, configuration, system information, RDM ports and
 * root devices, and mutex groups behind the contract interfaces. It also supplies plain data
 * holders for RDM device ids, RDM commands, encoding parameters and log entries. Most wrapper
 * members call ScriptingServices.Instance.CheckMethodLicense with LicenseApi.Scripting and the
 * current method, then read from the shared ScriptingServices.Instance singleton or from a
 * concrete object kept in a readonly field. Workflow blocks, RDM root devices and the RDM
 * controller are handed back as new Licensed* wrappers rather than as the concrete objects. Most
 * RDM sends rebuild the script's command through ScriptingServices.Instance.BuildCommand before it
 * reaches the concrete port or device, while LogEntry and LicensedMutexGroup carry a ScriptLicense
 * attribute and make no per-call check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Workflow;
using License;
using License.Attributes;

namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Exposes the blocks held in ScriptingServices.Instance.Blocks. Each public member runs the
    /// license check and then reads Blocks again, so results reflect the blocks present at that
    /// moment and nothing is cached here. Returned blocks are new LicensedWorkflowBlock or
    /// LicensedValueWorkflowBlock objects built from a block's Id only, so two calls for the same
    /// block give two distinct objects with equal ids.
    /// </summary>
    internal sealed class LicensedWorkflowBlocks : IWorkflowBlocks
    {
        internal LicensedWorkflowBlocks()
        {
        }

        /// <inheritdoc />
        public int Count
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Enumerable.Count walks the whole sequence unless the source is a collection with
                // a known count, so each read of this property can cost a full pass over Blocks.
                return ScriptingServices.Instance.Blocks.Count();
            }
        }

        /// <inheritdoc />
        public IWorkflowBlock[] GetWorkflowBlocks()
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Taking an array snapshot first fixes the length used to size result, so the loop
            // below indexes both arrays with the same bound even if Blocks changes meanwhile.
            var blocks = ScriptingServices.Instance.Blocks.ToArray();
            var result = new IWorkflowBlock[blocks.Length];
            for (var i = 0; i < blocks.Length; i++)
            {
                // Only the Id is carried into the wrapper; the concrete block object from the
                // snapshot is not kept.
                result[i] = new LicensedWorkflowBlock(blocks[i].Id);
            }

            return result;
        }

        /// <inheritdoc />
        public IValueWorkflowBlock[] GetValueWorkflowBlocks()
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Only blocks of WorkflowBlockType.Value are collected, so this array can be shorter
            // than Count, and with no value blocks it is empty rather than null.
            var blocks = ScriptingServices.Instance.GetBlocksByType(WorkflowBlockType.Value);
            var list = new List<IValueWorkflowBlock>();
            foreach (var block in blocks)
            {
                list.Add(new LicensedValueWorkflowBlock(block.Id));
            }

            return list.ToArray();
        }

        /// <inheritdoc />
        public IWorkflowBlock GetWorkflowBlockAt(int index)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var blocks = ScriptingServices.Instance.Blocks.ToArray();
            // Valid indices run from 0 to Length - 1: with three blocks, index 2 passes and 3
            // throws. On an empty list Length - 1 is -1, so every index, including 0, throws. The
            // index refers to the snapshot taken on the line above, not to any array a caller got
            // earlier.
            if (index < 0 || index > blocks.Length - 1)
            {
                throw new IndexOutOfRangeException(StringTable.Get(4210));
            }

            // The wrapper is again built from the Id alone, matching what GetWorkflowBlocks
            // returns at the same position.
            return new LicensedWorkflowBlock(blocks[index].Id);
        }

        /// <inheritdoc />
        public IWorkflowBlock GetWorkflowBlockById(Guid id)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var blocks = ScriptingServices.Instance.Blocks.ToArray();
            // Linear search over the snapshot. The first block with a matching Id ends the loop,
            // and because the wrapper is built from the requested id rather than the found block,
            // duplicate ids would give the same result.
            foreach (var block in blocks)
            {
                if (block.Id == id)
                {
                    return new LicensedWorkflowBlock(id);
                }
            }

            // Reached when no block matches, including when Blocks is empty, so callers get an
            // exception rather than null.
            throw new WorkflowBlockNotFoundException(StringTable.Get(4295));
        }

        /// <inheritdoc />
        public IValueWorkflowBlock GetValueWorkflowBlockById(Guid id)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Only value blocks are searched, so an id that belongs to a block of another type
            // throws not-found here even though GetWorkflowBlockById would return it.
            foreach (var block in ScriptingServices.Instance.GetBlocksByType(WorkflowBlockType.Value))
            {
                if (block.Id == id)
                {
                    return new LicensedValueWorkflowBlock(id);
                }
            }

            throw new WorkflowBlockNotFoundException(StringTable.Get(4295));
        }
    }

    /// <summary>
    /// Read-only view of the host configuration. Each getter runs the license check and then
    /// returns the matching ScriptingServices.Instance value; Name is the only one that rewrites
    /// what it reads. The two address arrays are returned as the service supplies them.
    /// </summary>
    internal sealed class LicensedSympholightConfiguration : ISympholightConfiguration
    {
        internal LicensedSympholightConfiguration()
        {
        }

        /// <inheritdoc />
        public string[] DisabledEnetIpAddresses
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.DisabledEnetIpAddresses;
            }
        }

        /// <inheritdoc />
        public string[] EnabledEnetIpAddresses
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.EnabledEnetIpAddresses;
            }
        }

        /// <inheritdoc />
        public string Name
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // The stored name is passed through two Replace calls in order. Every occurrence
                // of the first StringTable string becomes the user name of the running process,
                // then every occurrence of the second becomes Environment.MachineName. A name
                // containing neither string comes back as stored.
                return ScriptingServices.Instance.Name.Replace(StringTable.Get(4412), Environment.UserName).Replace(StringTable.Get(4417), Environment.MachineName);
            }
        }

        /// <inheritdoc />
        public Guid InstanceId
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.InstanceId;
            }
        }

        /// <inheritdoc />
        public byte EngineFps
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Returned as a byte here. LicensedSystemInformation.EngineFps reads the same
                // service property and returns it as a float.
                return ScriptingServices.Instance.EngineFps;
            }
        }

        /// <inheritdoc />
        public bool IsWebserverEnabled
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.IsWebserverEnabled;
            }
        }

        /// <inheritdoc />
        public string WebserverIpAddress
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.WebserverIpAddress;
            }
        }

        /// <inheritdoc />
        public int WebserverPort
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.WebserverPort;
            }
        }

        /// <inheritdoc />
        public bool IsAutoRestoreProjectEnabled
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.IsAutoRestoreProjectEnabled;
            }
        }

        /// <inheritdoc />
        public int MaximumLogFileAge
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.MaximumLogFileAge;
            }
        }

        /// <inheritdoc />
        public string NtpServer
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Returned as stored; this getter does not check the format of the server string.
                return ScriptingServices.Instance.NtpServer;
            }
        }

        /// <inheritdoc />
        public int NtpSynchronizationInterval
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.NtpSynchronizationInterval;
            }
        }

        /// <inheritdoc />
        public bool IsBackupEnabled
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.IsBackupEnabled;
            }
        }

        /// <inheritdoc />
        public bool IsBackupMaster
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.IsBackupMaster;
            }
        }

        /// <inheritdoc />
        public int BackupPort
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.BackupPort;
            }
        }

        /// <inheritdoc />
        public string BackupProjectFilePath
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.BackupProjectFilePath;
            }
        }

        /// <inheritdoc />
        public string BackupPartnerAddress
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.BackupPartnerAddress;
            }
        }

        /// <inheritdoc />
        public string UserStorageDirectory
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.UserStorageDirectory;
            }
        }

        /// <inheritdoc />
        public bool IsAutomaticNodeReplacementEnabled
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.IsAutomaticNodeReplacementEnabled;
            }
        }

        /// <inheritdoc />
        public bool IsEbusDebuggingEnabled
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.IsEbusDebuggingEnabled;
            }
        }
    }

    /// <summary>
    /// Status readouts. Every getter runs the license check and then reads
    /// ScriptingServices.Instance on each access, so values such as CpuLoad or SystemUpTime can
    /// differ between two reads in one script.
    /// </summary>
    internal sealed class LicensedSystemInformation : ISystemInformation
    {
        internal LicensedSystemInformation()
        {
        }

        #region ISystemInformation

        /// <inheritdoc />
        public string Name
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Unlike LicensedSympholightConfiguration.Name, this returns the stored name with
                // no placeholder substitution.
                return ScriptingServices.Instance.Name;
            }
        }

        /// <inheritdoc />
        public string HardwareDescription
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.HardwareDescription;
            }
        }

        /// <inheritdoc />
        public string SystemVersion
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.SystemVersion;
            }
        }

        /// <inheritdoc />
        public float EngineFps
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.EngineFps;
            }
        }

        /// <inheritdoc />
        public long LatePacketsCount
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.LatePacketsCount;
            }
        }

        /// <inheritdoc />
        public double? CpuLoad
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // The double? is passed on as it comes, so a null from the service reaches the
                // script, which must check HasValue before using it; MemoryUsage and MemoryTotal
                // below behave the same way.
                return ScriptingServices.Instance.CpuLoad;
            }
        }

        /// <inheritdoc />
        public double? MemoryUsage
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.MemoryUsage;
            }
        }

        /// <inheritdoc />
        public double? MemoryTotal
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.MemoryTotal;
            }
        }

        /// <inheritdoc />
        public TimeSpan SystemUpTime
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.SystemUpTime;
            }
        }

        /// <inheritdoc />
        public int UsedDiskSpace
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.UsedDiskSpace;
            }
        }

        /// <inheritdoc />
        public string AvailableDiskSpaceDescription
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingServices.Instance.AvailableDiskSpaceDescription;
            }
        }
        #endregion
    }

    /// <summary>
    /// Mutable holder for an RDM device address with no license checks;
    /// LicensedRdmPort.Send(IRdmCommand, IRdmDeviceId) takes this interface. A new instance starts
    /// with all three properties at zero, because no constructor copies the Default* fields into
    /// them, so callers who want those values must assign them.
    /// </summary>
    internal sealed class RdmDeviceId : IRdmDeviceId
    {
        /// <summary>
        ///     The default manufacturer ID.
        /// </summary>
        public static readonly ushort DefaultManufacturerId = 0xFFFF;

        /// <summary>
        ///     The default device ID.
        /// </summary>
        public static readonly uint DefaultDeviceId = 0xFFFFFFFF;

        /// <summary>
        ///     The default subdevice index.
        /// </summary>
        public static readonly ushort DefaultSubDeviceIndex = 0xFFFF;

        /// <inheritdoc />
        public ushort ManufacturerId { get; set; }

        /// <inheritdoc />
        public uint DeviceId { get; set; }

        /// <inheritdoc />
        public ushort SubDeviceIndex { get; set; }
    }

    /// <summary>
    /// Holds video frame size and bit rate with no validation, so zero or negative values pass
    /// through as given.
    /// </summary>
    internal sealed class EncodingParameters : IEncodingParameters
    {
        public EncodingParameters()
        {
            // The parameterless constructor gives a 1280 by 720 frame and a bit rate of 8000, in
            // whatever unit consumers of IEncodingParameters read it.
            Width = 1280;
            Height = 720;
            BitRate = 8000;
        }

        /// <summary>
        /// The three arguments are stored as given, with no range checks.
        /// </summary>
        public EncodingParameters(int width, int height, int bitRate)
        {
            Width = width;
            Height = height;
            BitRate = bitRate;
        }

        #region IEncodingParameter

        /// <inheritdoc />
        public int Width { get; set; }

        /// <inheritdoc />
        public int Height { get; set; }

        /// <inheritdoc />
        public int BitRate { get; set; }

        #endregion
    }

    /// <summary>
    /// Script-built RDM command. The license wrappers mostly read its Pid, IsGetCommand and Payload
    /// and pass them to ScriptingServices.Instance.BuildCommand rather than forwarding this object;
    /// LicensedRdmPort.Send with an IRdmDeviceId forwards it as is.
    /// </summary>
    internal sealed class RdmCommand : IRdmCommand
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RdmCommand"/> class.
        /// </summary>
        /// <param name="pid">
        ///     The parameter ID of the command.
        /// </param>
        /// <param name="isGetCommand">
        ///     The "is get" flag of the command.
        /// </param>
        /// <param name="payload">
        ///     The instruction set of the command.
        /// </param>
        public RdmCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            // Only the constructor rejects a null payload, and an empty array is accepted. The
            // array is stored by reference, so later changes to the caller's array show through
            // Payload.
            if (payload == null)
            {
                throw new ArgumentNullException(StringTable.Get(4422));
            }

            Pid = pid;
            IsGetCommand = isGetCommand;
            Payload = payload;
        }

        /// <inheritdoc cref="IRdmCommand.Pid"/>
        public ushort Pid { get; set; }

        /// <inheritdoc cref="IRdmCommand.IsGetCommand"/>
        public bool IsGetCommand { get; set; }

        /// <inheritdoc cref="IRdmCommand.Payload"/>
        public byte[] Payload { get; set; }
    }

    /// <summary>
    ///     Represents an RDM port license wrapper implementation.
    /// </summary>
    internal sealed class LicensedRdmPort : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider
    {
        /// <summary>
        ///     The concrete port.
        /// </summary>
        private readonly IRdmPort _concreteRdmPort;

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicensedRdmPort"/> class.
        /// </summary>
        /// <param name="concreteRdmPort">
        ///     The concrete RDM port.
        /// </param>
        internal LicensedRdmPort(IRdmPort concreteRdmPort)
        {
            // Null is rejected here so every member can use _concreteRdmPort without checking it
            // again.
            if (concreteRdmPort == null)
            {
                throw new ArgumentNullException(StringTable.Get(5205));
            }

            _concreteRdmPort = concreteRdmPort;
        }

        #region IRdmPort Members

        /// <inheritdoc />
        public bool IsRdmActive
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return _concreteRdmPort.IsRdmActive;
            }
        }

        /// <inheritdoc />
        public uint Index
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return _concreteRdmPort.Index;
            }
        }

        /// <inheritdoc />
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // IsRdmActive goes through this wrapper's own property, so the license check runs
                // a second time, under that getter's method, before the concrete port is queried.
                if (!IsRdmActive)
                {
                    throw new InvalidOperationException(StringTable.Get(4437));
                }

                var concreteDevices = _concreteRdmPort.RootDevices;
                // The result is sized from the concrete array and filled in the same order, so
                // indices match. A null entry in the concrete array would make the
                // LicensedRdmRootDevice constructor throw ArgumentNullException.
                var result = new IRdmRootDevice[concreteDevices.Length];
                var i = 0;

                foreach (var concreteDevice in concreteDevices)
                {
                    result[i] = new LicensedRdmRootDevice(concreteDevice);
                    i++;
                }

                return result;
            }
        }

        /// <inheritdoc />
        public IRdmController Controller
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

                // A null from the concrete port is turned into RdmControllerNotFoundException, so
                // scripts get an exception from this property and never a null.
                var concreteController = _concreteRdmPort.Controller;
                if (concreteController == null)
                {
                    throw new RdmControllerNotFoundException(StringTable.Get(4609));
                }

                // Each read builds a new LicensedRdmController around the same concrete
                // controller.
                return new LicensedRdmController(concreteController);
            }
        }

        /// <inheritdoc />
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            if (!IsRdmActive)
            {
                throw new InvalidOperationException(StringTable.Get(4437));
            }

            // The lookup uses manufacturer and device id only. A null result becomes
            // RdmRootDeviceNotFoundException below instead of a null return.
            var concreteRootDevice = _concreteRdmPort.GetRootDeviceByUid(manufacturerId, deviceId);
            if (concreteRootDevice != null)
            {
                return new LicensedRdmRootDevice(concreteRootDevice);
            }

            throw new RdmRootDeviceNotFoundException(StringTable.Get(4887));
        }

        /// <inheritdoc />
        public void SendBroadcast(IRdmCommand command)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Checks run in a fixed order: license, then a null command, then RDM activity. An
            // unlicensed caller gets the license failure even with a null command, and an inactive
            // port is reported only once the argument is valid.
            if (command == null)
            {
                throw new ArgumentNullException(StringTable.Get(2267));
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException(StringTable.Get(5047));
            }

            // BuildCommand makes a command from the script object's Pid, IsGetCommand and Payload,
            // so the concrete port receives a command produced by the scripting service rather
            // than the script's own IRdmCommand implementation.
            _concreteRdmPort.SendBroadcast(ScriptingServices.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <inheritdoc />
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            if (command == null)
            {
                throw new ArgumentNullException(StringTable.Get(2267));
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException(StringTable.Get(5047));
            }

            // Same checks as the plain broadcast; manufacturerId goes to the concrete port
            // unchanged.
            _concreteRdmPort.SendBroadcast(ScriptingServices.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
        }

        /// <inheritdoc />
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            if (command == null)
            {
                throw new ArgumentNullException(StringTable.Get(2267));
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException(StringTable.Get(5047));
            }

            // Same checks and rebuild; the target manufacturer and device ids are passed through
            // unchanged.
            _concreteRdmPort.Send(ScriptingServices.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
        }

        /// <inheritdoc />
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            if (command == null)
            {
                throw new ArgumentNullException(StringTable.Get(2267));
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException(StringTable.Get(5047));
            }

            // Adds the sub-device id, also passed through unchanged after the same three checks.
            _concreteRdmPort.Send(ScriptingServices.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
        }

        /// <inheritdoc />
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            if (command == null)
            {
                throw new ArgumentNullException(StringTable.Get(2267));
            }

            // Both arguments are null-checked, command first and then rdmDeviceId, before the
            // activity check.
            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(StringTable.Get(2282));
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException(StringTable.Get(5047));
            }

            // The command and device id reach the concrete port exactly as the script passed them,
            // with no BuildCommand step in between.
            _concreteRdmPort.Send(command, rdmDeviceId);
        }
        #endregion
    }

    /// <summary>
    ///     Represents an RDM root device license wrapper implementation.
    /// </summary>
    internal sealed class LicensedRdmRootDevice : IRdmRootDevice
    {
        /// <summary>
        ///     The concrete root device.
        /// </summary>
        private readonly IRdmRootDevice _concreteRootDevice;

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicensedRdmRootDevice"/> class.
        /// </summary>
        /// <param name="concreteRootDevice">
        ///     The concrete RDM root device.
        /// </param>
        internal LicensedRdmRootDevice(IRdmRootDevice concreteRootDevice)
        {
            // Null is rejected so members can forward without checks; LicensedRdmPort depends on
            // this when it wraps each device it returns.
            if (concreteRootDevice == null)
            {
                throw new ArgumentNullException(StringTable.Get(5303));
            }

            _concreteRootDevice = concreteRootDevice;
        }

        #region IRdmRootDevice Members

        /// <inheritdoc />
        public ushort ManufacturerId
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return _concreteRootDevice.ManufacturerId;
            }
        }

        /// <inheritdoc />
        public uint DeviceId
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return _concreteRootDevice.DeviceId;
            }
        }

        /// <inheritdoc />
        public ushort SubDeviceIndex
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return _concreteRootDevice.SubDeviceIndex;
            }
        }

        /// <inheritdoc />
        public Guid ControllerId
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return _concreteRootDevice.ControllerId;
            }
        }

        /// <inheritdoc />
        public uint PortIndex
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return _concreteRootDevice.PortIndex;
            }
        }

        /// <inheritdoc />
        public ushort[] SubDeviceIndices
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // ToArray hands the caller a new array on each read, so changing it does not alter
                // the device's own indices.
                return _concreteRootDevice.SubDeviceIndices.ToArray();
            }
        }

        /// <inheritdoc />
        public IList<IRdmProperty> Properties
        {
            get
            {
                ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // The list comes straight from the concrete device; neither the list nor its
                // IRdmProperty items are wrapped.
                return _concreteRootDevice.Properties;
            }
        }

        /// <inheritdoc />
        public IRdmProperty GetProperty(string identifier)
        {
            // Argument checks run before the license check here, the reverse of LicensedRdmPort,
            // so a null or empty identifier throws ArgumentException even for an unlicensed
            // caller.
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException(StringTable.Get(5220));
            }

            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The property from the concrete device is returned as is, without a wrapper.
            return _concreteRootDevice.GetProperty(identifier);
        }

        /// <inheritdoc />
        public void Send(IRdmCommand command)
        {
            // Null is checked before licensing, as in GetProperty; there is no IsRdmActive check
            // at this level.
            if (command == null)
            {
                throw new ArgumentNullException(StringTable.Get(2267));
            }

            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // As on the port, the command is rebuilt through BuildCommand from its three
            // properties before the concrete device sends it.
            _concreteRootDevice.Send(ScriptingServices.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <inheritdoc />
        public void Send(IRdmCommand command, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(StringTable.Get(2267));
            }

            ScriptingServices.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The sub-device id is passed through unchanged after the same rebuild.
            _concreteRootDevice.Send(ScriptingServices.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), subDeviceId);
        }
        #endregion
    }

    /// <summary>
    ///     Represents a log entry license interface.
    /// </summary>
    [ScriptLicense(LicenseOptions.LogEntry)]
    internal sealed class LogEntry : ILogEntry
    {
        /// <summary>
        ///     The severity.
        /// </summary>
        private readonly LogSeverity _severity;

        /// <summary>
        ///     The time stamp.
        /// </summary>
        private readonly DateTime _timeStamp;

        /// <summary>
        ///     The notification flag.
        /// </summary>
        private readonly bool _isUserNotification;

        /// <summary>
        ///     The context.
        /// </summary>
        private readonly string _context;

        /// <summary>
        ///     The message.
        /// </summary>
        private readonly string _message;

        /// <summary>
        ///     Initializes a new instance of the <see cref="LogEntry"/> class.
        /// </summary>
        /// <param name="severity">
        ///     The log severity.
        /// </param>
        /// <param name="timeStamp">
        ///     The time stamp.
        /// </param>
        /// <param name="isUserNotification">
        ///     Flag indiciating whether a user notification should be sent upon arrival of this log entry.
        /// </param>
        /// <param name="message">
        ///     The log message.
        /// </param>
        /// <param name="context">
        ///     The log context.
        /// </param>
        internal LogEntry(LogSeverity severity, DateTime timeStamp, bool isUserNotification, string message, string context)
        {
            // Values are stored without validation, so a null message or context stays null. Note
            // that message comes before context in the parameter list.
            _severity = severity;
            _timeStamp = timeStamp;
            _isUserNotification = isUserNotification;
            _message = message;
            _context = context;
        }

        /// <inheritdoc />
        public LogSeverity Severity
        {
            // The entry is immutable: every field is readonly and each getter only returns one of
            // them.
            get { return _severity; }
        }

        /// <inheritdoc />
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        /// <inheritdoc />
        public bool Notify
        {
            // Notify exposes the isUserNotification constructor argument under a different name.
            get { return _isUserNotification; }
        }

        /// <inheritdoc />
        public string Context
        {
            get { return _context; }
        }

        /// <inheritdoc />
        public string Message
        {
            get { return _message; }
        }
    }

    /// <summary>
    ///     Represents a mutex group license interface.
    /// </summary>
    [ScriptLicense(LicenseOptions.MutexGroup)]
    internal sealed class LicensedMutexGroup
    {
        /// <summary>
        ///     The mutex group.
        /// </summary>
        private readonly IMutexGroup _concreteMutexGroup;

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicensedMutexGroup"/> class.
        /// </summary>
        /// <param name="mutexGroup">
        ///     The concrete mutex group.
        /// </param>
        internal LicensedMutexGroup(IMutexGroup mutexGroup)
        {
            // Null is rejected so every forwarding member below can call _concreteMutexGroup
            // directly.
            if (mutexGroup == null)
            {
                throw new ArgumentNullException(StringTable.Get(6010));
            }

            _concreteMutexGroup = mutexGroup;
        }

        /// <summary>
        ///     Starts playback of the mutex group.
        /// </summary>
        public void Play()
        {
            // Unlike the other wrappers, these members forward with no CheckMethodLicense call;
            // the class carries a ScriptLicense attribute instead.
            _concreteMutexGroup.Play();
        }

        /// <summary>
        ///     Pauses playback of the mutex group.
        /// </summary>
        public void Pause()
        {
            _concreteMutexGroup.Pause();
        }

        /// <summary>
        ///     Resumes playback of the mutex group after playback was suspended.
        /// </summary>
        public void Continue()
        {
            _concreteMutexGroup.Continue();
        }

        /// <summary>
        ///     Stops playback of the mutex group.
        /// </summary>
        public void Stop()
        {
            _concreteMutexGroup.Stop();
        }

        /// <summary>
        ///     Skips to the next sequence.
        /// </summary>
        public void NextSequence()
        {
            _concreteMutexGroup.NextSequence();
        }

        /// <summary>
        ///     Goes back to the previous sequence.
        /// </summary>
        public void PreviousSequence()
        {
            _concreteMutexGroup.PreviousSequence();
        }

        /// <summary>
        ///     Goes to a specific sequence.
        /// </summary>
        public void GoToSequence(ISequence sequence)
        {
            // The sequence is handed to the concrete group unchanged, with no null or membership
            // check at this level.
            _concreteMutexGroup.GoToSequence(sequence);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the mutex group loops.
        /// </summary>
        public bool LoopGroup
        {
            get { return _concreteMutexGroup.LoopGroup; }
            // The setter writes straight through to the concrete group; this wrapper keeps no copy
            // of the flag.
            set { _concreteMutexGroup.LoopGroup = value; }
        }

        /// <summary>
        ///     Gets the mutex group ID.
        /// </summary>
        public int MutexGroupId
        {
            get { return _concreteMutexGroup.MutexGroupId; }
        }

        /// <summary>
        ///     Gets the sequences of the mutex group.
        /// </summary>
        public ISequence[] Sequences
        {
            // ToArray builds a new array on each read. SequenceCount and CurrentSequenceIndex are
            // read separately, so they need not match an earlier Sequences snapshot if the group
            // changes between reads.
            get { return _concreteMutexGroup.Sequences.ToArray(); }
        }

        /// <summary>
        ///     Gets the number of sequences.
        /// </summary>
        public int SequenceCount
        {
            get { return _concreteMutexGroup.SequenceCount; }
        }

        /// <summary>
        ///     Gets the index of the current sequence.
        /// </summary>
        public int CurrentSequenceIndex
        {
            get { return _concreteMutexGroup.CurrentSequenceIndex; }
        }
    }
}
