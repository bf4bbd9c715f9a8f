/*
 * Keeps the virtual DALI groups and devices, maps them onto real DALI group or short addresses on
 * each line, and turns instant group commands into device commands for the line engines.
 * Configuration calls such as AddGroup, AddDevice and the membership updates change the virtual
 * model and may set IsModified. CreateDaliGroupSettings then rebuilds, under a write lock, the
 * address plan for each line, each device's group bitmask and the GroupMapper. A background thread
 * wakes on a signal or a timeout, takes the read lock and drains two queues: incoming instant
 * group commands, which update group target values and fan out to the mapped addresses, and the
 * composite group commands those produce. The same thread steps fading, ramping and identify
 * blinking for tracked groups by queueing further instant commands to itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using log4net;

using SympholightCore.Dali.Groups;

namespace Torverex.Dali.Groups
{
    /// <summary>
    /// Virtual DALI group handling class
    /// <para>
    ///     Manages the DALI groups and converts virtual group commands to DALI line and DALI device commands
    /// </para>
    /// <para>
    ///     Singleton class for DaliManager
    /// </para>
    /// </summary>
    internal sealed class DaliGroupManager : IDisposable
    {
        // ReSharper disable once InconsistentNaming
        private static readonly ILog _logbook = LogManager.GetLogger ("Log", "DALI");

        /// <summary>
        /// Join timeout used by StopGroupThread: the manager thread gets at most 50 ms to leave its
        /// loop before the reference to it is dropped.
        /// </summary>
        private const int LatencySteppingTimeInMs = 50;

        #region Subclasses
        /// <summary>
        /// One line's count of member devices for a single subgroup type of a virtual group.
        /// CreateAddressGroups sorts these counters by DeviceCount to decide which subgroups get
        /// one of the limited DALI group addresses on that line.
        /// </summary>
        internal class SubGroupDevicesCounter
        {
            public SubGroupDevicesCounter (DaliVirtualGroup group, DaliSubGroupType subGroupType, int deviceCount)
            {
                Group = group;
                SubGroupType = subGroupType;
                DeviceCount = deviceCount;
            }

            public DaliVirtualGroup Group { get; }
            public DaliSubGroupType SubGroupType { get; }
            public Guid GroupId => Group.GroupId;
            public int DeviceCount { get; set; }
            public string DisplayName => Group.DisplayName;
        }

        /// <summary>
        /// Snapshot of a device placed under a subgroup during AnalyzeGroupAndDeviceMappings. In
        /// this class its fields are read back by PrintMappedLines; the short address used for real
        /// commands is taken from the virtual device in UpdateGroupMapper.
        /// </summary>
        internal class MappedDevice
        {
            public MappedDevice (DaliSubGroupType subGroupType, Guid deviceId, string displayName,
                DaliProtocolType protocolType, byte shortAddress)
            {
                SubGroupType = subGroupType;
                DeviceId = deviceId;
                DisplayName = displayName;
                ProtocolType = protocolType;
                ShortAddress = shortAddress;
            }

            public DaliSubGroupType SubGroupType { get; }
            public Guid DeviceId { get; }
            public string DisplayName { get; }
            public DaliProtocolType ProtocolType { get; }
            public byte ShortAddress { get; }
        }

        /// <summary>
        /// Devices of one group on one line that share a SubGroupType, keyed by device id. The same
        /// type also serves as an addressed or unaddressed entry in MappedLine, where Devices stays
        /// empty and only SubGroupType and GroupId are used.
        /// </summary>
        internal class MappedSubGroup
        {
            public Dictionary<Guid, MappedDevice> Devices = new Dictionary<Guid, MappedDevice> ();
            public readonly Guid GroupId;

            public MappedSubGroup (DaliSubGroupType subGroupType, Guid groupId)
            {
                GroupId = groupId;
                SubGroupType = subGroupType;
            }

            public DaliSubGroupType SubGroupType { get; }
        }

        /// <summary>
        /// A virtual group as seen on one line: its member devices on that line, split by
        /// SubGroupType so that plain luminance and each emulated colour channel can be addressed
        /// separately.
        /// </summary>
        internal class MappedGroup
        {
            public Dictionary<DaliSubGroupType, MappedSubGroup> SubGroups = new Dictionary<DaliSubGroupType, MappedSubGroup> ();

            public MappedGroup (Guid groupId, string displayName)
            {
                GroupId = groupId;
                DisplayName = displayName;
            }

            public Guid GroupId { get; }
            public string DisplayName { get; }

            /// <summary>
            /// Creates the subgroup for the device's type on first use and ignores a device id that
            /// is already listed, so adding the same device twice leaves the device count
            /// unchanged.
            /// </summary>
            public void AddDevice (DaliSubGroupType subGroupType, Guid deviceId, string displayName, DaliProtocolType protocolType,
                byte shortAddress)
            {
                if (!SubGroups.TryGetValue (subGroupType, out MappedSubGroup mappedSubGroup))
                {
                    mappedSubGroup = new MappedSubGroup (subGroupType, GroupId);
                    SubGroups.Add (subGroupType, mappedSubGroup);
                }
                if (!mappedSubGroup.Devices.ContainsKey (deviceId))
                    mappedSubGroup.Devices.Add (deviceId, new MappedDevice (subGroupType, deviceId, displayName, protocolType, shortAddress));
            }
        }

        /// <summary>
        /// Working state of one line for a single rebuild: the groups with members on this line,
        /// their subgroup counters, the split into addressed and unaddressed subgroups, and each
        /// device's group bitmask.
        /// </summary>
        internal class MappedLine
        {
            /// <summary>
            /// Filled by AnalyzeGroupAndDeviceMappings with one entry per group and subgroup type
            /// present on the line; this is the input of CreateAddressGroups.
            /// </summary>
            public readonly List<SubGroupDevicesCounter> InvolvedGroups = new List<SubGroupDevicesCounter> ();
            public readonly Dictionary<Guid, MappedGroup> Groups = new Dictionary<Guid, MappedGroup> ();

            /// <summary>
            /// DALI group address, from 0 up to maxGroups - 1, mapped to the subgroup that owns it
            /// on this line.
            /// </summary>
            public readonly Dictionary<uint, MappedSubGroup> AddressedGroups = new Dictionary<uint, MappedSubGroup> ();
            /// <summary>
            /// Subgroups that did not get a group address; UpdateGroupMapper sends their commands
            /// to the short address of each member instead.
            /// </summary>
            public readonly List<MappedSubGroup> UnaddressedGroups = new List<MappedSubGroup> ();

            /// <summary>
            /// Device id to a bitmask of the group addresses the device belongs to on this line;
            /// bit n is set for group address n.
            /// </summary>
            public readonly Dictionary<Guid, uint> DevicesGroupMembership = new Dictionary<Guid, uint> ();

            public MappedLine (Guid lineId, string displayName)
            {
                LineId = lineId;
                DisplayName = displayName;
            }

            public Guid LineId { get; }
            public string DisplayName { get; }

            /// <summary>
            /// Hands out group addresses greedily. Subgroups are sorted by device count, largest
            /// first, with ties ordered by group id so the result is stable between rebuilds. Each
            /// subgroup with more than one device takes the next address while addresses remain;
            /// the rest, including every single-device subgroup, stay unaddressed. Example with
            /// maxGroups 16 and counts 5, 3 and 1: the first two get addresses 0 and 1, the third
            /// stays unaddressed although slots remain.
            /// </summary>
            public void CreateAddressGroups (DaliGroupManager groupManager, int maxGroups)
            {
                // Clearing first lets the method run again on the same line without leftovers from
                // an earlier plan.
                AddressedGroups.Clear ();
                UnaddressedGroups.Clear ();
                DevicesGroupMembership.Clear ();

                if (InvolvedGroups.Count > 0)
                {
                    List<SubGroupDevicesCounter> sortedList = InvolvedGroups.OrderByDescending (x => x.DeviceCount).ThenBy (x => x.GroupId).ToList ();

                    uint nextSubGroupId = 0;
                    foreach (SubGroupDevicesCounter subGroupDevices in sortedList)
                    {
                        // A group address for a single device saves nothing over its short
                        // address, so DeviceCount must exceed 1 to use one of the limited slots.
                        if (nextSubGroupId < maxGroups && subGroupDevices.DeviceCount > 1)
                        {
                            AddressedGroups.Add (nextSubGroupId, new MappedSubGroup (subGroupDevices.SubGroupType, subGroupDevices.Group.GroupId));
                            nextSubGroupId++;
                        }
                        else
                        {
                            UnaddressedGroups.Add (new MappedSubGroup (subGroupDevices.SubGroupType, subGroupDevices.Group.GroupId));
                        }
                    }
                }
                // Runs even when no groups are involved, so every device on the line still gets an
                // entry, with mask 0.
                CreateDevicesGroupConfig (groupManager);
            }

            /// <summary>
            /// Builds the bitmask of each virtual device on this line: for every addressed subgroup
            /// whose type matches the device's SubGroupType and whose group lists the device as
            /// member, the bit of that address is set. Example: a device whose groups got addresses
            /// 0 and 3 on this line gets 1 + 8 = 9.
            /// </summary>
            private void CreateDevicesGroupConfig (DaliGroupManager groupManager)
            {
                foreach (KeyValuePair<Guid, DaliVirtualDevice> deviceKvp in groupManager.VirtualDevices)
                {
                    DaliVirtualDevice virtualDevice = deviceKvp.Value;

                    // Devices on other lines get no entry here; their masks come from their own
                    // MappedLine.
                    if (virtualDevice.LineId != LineId)
                    {
                        continue;
                    }

                    int groupBits = 0;
                    foreach (KeyValuePair<uint, MappedSubGroup> kvp in AddressedGroups)
                    {
                        // The type check matters because one virtual group can hold several
                        // subgroups on a line, each with its own address, and a device belongs
                        // only to the one matching its SubGroupType.
                        if (deviceKvp.Value.SubGroupType == kvp.Value.SubGroupType &&
                            virtualDevice.MemberInGroups.ContainsKey (kvp.Value.GroupId))
                        {
                            groupBits |= 1 << (int)kvp.Key;
                        }
                    }
                    DevicesGroupMembership.Add (virtualDevice.DeviceId, (uint)groupBits);
                }
            }
        }

        /// <summary>
        /// Result of one rebuild, keyed by line id; created fresh in CreateDaliGroupSettings and
        /// not kept afterwards.
        /// </summary>
        internal class MappedLines
        {
            public Dictionary<Guid, MappedLine> Lines = new Dictionary<Guid, MappedLine> ();
        }

        /// <summary>
        /// Selects which RGB component CalcRgbBasedLuminance returns for an emulated colour
        /// subgroup.
        /// </summary>
        public enum RgbChannelCalculationType
        {
            Red,
            Green,
            Blue
        }

        /// <summary>
        /// Selects whether CalcTemperatureBasedLuminance computes the warm or the cold share of an
        /// emulated colour temperature.
        /// </summary>
        public enum TemperatureChannelCalculationType
        {
            WarmWhite,
            ColdWhite
        }

        #endregion

        /// <summary>
        /// Composite group commands created by the Exec helpers while instant commands are handled;
        /// drained by ExecuteGroupManagerCommands on the manager thread. Both queues are created
        /// with a limit of 200 entries.
        /// </summary>
        private readonly LimitedConcurrentQueue<DaliGroupManagerCommand> _internalCommandQueue;
        /// <summary>
        /// Instant group commands from callers of ExecuteInstantGroupCommand, including those the
        /// manager thread queues for itself during fading, ramping and identify blinking.
        /// </summary>
        private readonly LimitedConcurrentQueue<DaliInstantGroupCommand> _externalInstantCommands;

        /// <summary>
        /// Wakes the manager thread before its ThreadSleepTime timeout; it is set both for new
        /// commands and for the exit request.
        /// </summary>
        private readonly ManualResetEvent _manualResetEvent = new ManualResetEvent (false);

        private bool _isDisposed;

        /// <summary>
        /// Group whose devices blink for identification, Guid.Empty when none. Change it through
        /// IdentifyGroupId so that the toggle state and timer are reset together with it.
        /// </summary>
        private Guid _identifyGroupId;
        /// <summary>
        /// Microsecond timestamp of the next identify toggle; 0 means no toggle is scheduled.
        /// </summary>
        private long _nextIdentifyToggleTicks;
        private bool _currentIdentifyToggleState;

        /// <summary>
        /// Configured groups keyed by group id. Membership itself is stored on the devices in
        /// MemberInGroups, and GetGroupDeviceIds derives it by scanning VirtualDevices.
        /// </summary>
        public readonly Dictionary<Guid, DaliVirtualGroup> VirtualGroups;
        /// <summary>
        /// AddDevice only adds devices with protocol DaliTwo here; a device without a line is
        /// stored with short address 255.
        /// </summary>
        public readonly Dictionary<Guid, DaliVirtualDevice> VirtualDevices;
        public readonly DaliVirtualGroupMapper GroupMapper;

        // Used intern by group manager thread only
        internal readonly Dictionary<Guid, DaliRealDevice> ProcessingReferenceDevices;

        /// <summary>
        /// Current manager thread, null after StopGroupThread; StartGroupThread creates a new one.
        /// </summary>
        private Thread _managerThread;

        /// <summary>
        /// Volatile so the loop sees an exit request written by another thread instead of a cached
        /// value.
        /// </summary>
        private volatile bool _cancelManagerThread;

        #region Interface
        /// <summary>
        /// Starts the manager thread at once, so the thread is already polling before any group or
        /// device exists; with empty dictionaries and queues each pass returns early.
        /// MaxGroupsPerLine starts at 16, matching the 16 group addresses a DALI line offers.
        /// </summary>
        public DaliGroupManager (DaliManager daliManager)
        {
            MaxGroupsPerLine = 16;

            DaliManager = daliManager;
            IsModified = false;

            CacheLock = new ReaderWriterLockSlim ();

            GroupMapper = new DaliVirtualGroupMapper (this);
            VirtualGroups = new Dictionary<Guid, DaliVirtualGroup> ();
            VirtualDevices = new Dictionary<Guid, DaliVirtualDevice> ();
            ProcessingReferenceDevices = new Dictionary<Guid, DaliRealDevice> ();

            _internalCommandQueue = new LimitedConcurrentQueue<DaliGroupManagerCommand> (200, true);
            _externalInstantCommands = new LimitedConcurrentQueue<DaliInstantGroupCommand> (200, true);

            StartGroupThread ();
        }

        /// <summary>
        /// Guarded by _isDisposed so a second call returns without touching the already disposed
        /// event. The thread is stopped before the event is disposed because StopGroupThread still
        /// sets and resets that event.
        /// </summary>
        public void Dispose ()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            StopGroupThread ();
            _manualResetEvent.Dispose ();
        }

        public DaliManager DaliManager { get; }


        public int MaxGroupsPerLine { get; set; }

        public bool IsModified { get; private set; }

        /// <summary>
        /// Wait timeout of the manager loop in ms: 1000 while no group is being tracked, 10 while
        /// ProcessingReferenceDevices has entries, so fading and ramping steps are timed closely.
        /// </summary>
        public int ThreadSleepTime
        {
            get
            {
                return ProcessingReferenceDevices.Count == 0 ? 1000 : 10;
            }
        }

        /// <summary>
        /// True only when both queues are empty; timed jobs in ProcessingReferenceDevices are not
        /// counted.
        /// </summary>
        internal bool IsCommandQueueEmpty
        {
            get
            {
                return _internalCommandQueue.IsEmpty && _externalInstantCommands.IsEmpty;
            }
        }


        /// <summary>
        /// The setter starts or stops identify blinking. A non-empty id sets the next toggle time
        /// to now so the first toggle happens on the next loop pass, and the state starts at false
        /// so that first toggle recalls the minimum level. Guid.Empty sets the timer to 0, which
        /// UpdateIdentifyGroupDevices treats as off.
        /// </summary>
        internal Guid IdentifyGroupId
        {
            get
            {
                return _identifyGroupId;
            }
            set
            {
                _identifyGroupId = value;
                _currentIdentifyToggleState = false;
                _nextIdentifyToggleTicks = (_identifyGroupId == Guid.Empty) ? 0 : HighResolutionCounter.Microseconds;
            }
        }



        /// <summary>
        /// Write lock in CreateDaliGroupSettings and read lock around each pass of the manager
        /// thread, so a rebuild never overlaps the processing of queued commands.
        /// </summary>
        private ReaderWriterLockSlim CacheLock { get; }


        // Called by DaliManager and  DaliGroupManager thread
        public void SignalIncomingCommandEvent ()
        {
            // Wakes the manager thread from its wait so queued commands are handled without
            // waiting for the full ThreadSleepTime.
            _manualResetEvent.Set ();
        }

        public void SignalExitTaskEvent ()
        {
            // The flag is set before the event because the thread checks _cancelManagerThread
            // right after waking, so it must already be true when the wait returns.
            _cancelManagerThread = true;
            _manualResetEvent.Set ();
        }

        /// <summary>
        /// Drains the internal command queue and empties the model dictionaries and the mapper; the
        /// external instant command queue is left as it is and the thread keeps running.
        /// </summary>
        public void Clear ()
        {
            while (_internalCommandQueue.TryDequeue (out DaliGroupManagerCommand _))
            {
            }

            GroupMapper.Clear ();
            VirtualGroups.Clear ();
            VirtualDevices.Clear ();
            ProcessingReferenceDevices.Clear ();
        }

        /// <summary>
        /// Stops any running thread first, then clears the cancel flag that StopGroupThread left
        /// set, so the new loop does not exit at once. Failures are only logged.
        /// </summary>
        public void StartGroupThread ()
        {
            try
            {
                StopGroupThread ();

                _cancelManagerThread = false;

                _managerThread = new Thread (ScheduleGroupThread) { Name = "DaliGroupManager" };
                _managerThread.Start ();
            }
            catch (Exception e)
            {
                _logbook.Debug ("Error in Start DaliGroupManager Thread: " + e.Message);
            }
        }

        /// <summary>
        /// Requests the exit and waits up to LatencySteppingTimeInMs for the thread. The finally
        /// block resets the event and drops the thread reference whether the join succeeded or not,
        /// so a later StartGroupThread begins with an unsignalled event and no thread reference.
        /// </summary>
        public void StopGroupThread ()
        {
            try
            {
                if (_managerThread != null)
                {
                    SignalExitTaskEvent ();
                    _cancelManagerThread = true;
                    _managerThread.Join (LatencySteppingTimeInMs);
                }
            }
            catch (Exception e)
            {
                _logbook.Debug ("Error in Stop DaliGroupManager Thread: " + e.Message);
                _managerThread?.Abort ();
            }
            finally
            {
                _manualResetEvent.Reset ();
                _managerThread = null;
            }
        }

        /// <summary>
        /// Adds a group or, for an existing id, only renames it; membership is untouched and
        /// IsModified is not set.
        /// </summary>
        public void AddGroup (Guid groupId, string displayName = "")
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);

            if (virtualGroup == null)
            {
                VirtualGroups.Add (groupId, new DaliVirtualGroup (groupId, displayName));
                return;
            }

            virtualGroup.DisplayName = displayName;
        }

        /// <summary>
        /// Drops the luminance callback, removes the group from every device's membership and then
        /// deletes it. UnassignGroupFromDevice sets IsModified for each known device, so removing a
        /// group while any device exists marks the settings for a rebuild.
        /// </summary>
        public bool RemoveGroup (Guid groupId)
        {
            UnregisterGroupTargetLuminanceChangedAction (groupId);

            foreach (KeyValuePair<Guid, DaliVirtualDevice> deviceKvp in VirtualDevices)
            {
                UnassignGroupFromDevice (groupId, deviceKvp.Key);
            }
            return VirtualGroups.Remove (groupId);
        }

        /// <summary>
        /// Like the other register and unregister methods, this silently does nothing for an
        /// unknown group id, so it must be called after AddGroup.
        /// </summary>
        public void RegisterGroupTargetLuminanceChangedAction (Guid groupId,
            Action<Guid, double> actionOnTargetLuminanceChanged)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.RegisterOnVirtualGroupTargetLuminanceChangedAction (actionOnTargetLuminanceChanged);
        }

        public void UnregisterGroupTargetLuminanceChangedAction (Guid groupId)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.UnregisterOnVirtualGroupTargetLuminanceChangedAction ();
        }

        public void RegisterGroupTargetHueChangedAction (Guid groupId,
            Action<Guid, double> actionOnTargetHueChanged)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.RegisterOnVirtualGroupTargetHueChangedAction (actionOnTargetHueChanged);
        }

        public void UnregisterGroupTargetHueChangedAction (Guid groupId)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.UnregisterOnVirtualGroupTargetHueChangedAction ();
        }

        public void RegisterGroupTargetSaturationChangedAction (Guid groupId,
            Action<Guid, double> actionOnTargetSaturationChanged)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.RegisterOnVirtualGroupTargetSaturationChangedAction (actionOnTargetSaturationChanged);
        }

        public void UnregisterGroupTargetSaturationChangedAction (Guid groupId)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.UnregisterOnVirtualGroupTargetSaturationChangedAction ();
        }

        public void RegisterGroupTargetTemperatureKelvinChangedAction (Guid groupId,
            Action<Guid, ushort> actionOnTargetTemperatureKelvinChanged)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.RegisterOnVirtualGroupTargetTemperatureKelvinChangedAction (actionOnTargetTemperatureKelvinChanged);
        }

        public void UnregisterGroupTargetTemperatureKelvinChangedAction (Guid groupId)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            virtualGroup?.UnregisterOnVirtualGroupTargetColorTemperatureChangedAction ();
        }


        /// <summary>
        /// Devices of any protocol other than DaliTwo are ignored. A Guid.Empty line forces short
        /// address 255 before storing; SetVirtualDeviceValuesInitialized skips such devices. An
        /// existing device is updated through UpdateDeviceShortAddress, which sets IsModified only
        /// when something changed, and is then renamed.
        /// </summary>
        public void AddDevice (Guid deviceId, Guid lineId, DaliBallastColorType deviceColorType,
            DaliProtocolType protocolType, byte shortAddress, string displayName = "")
        {
            if (protocolType != DaliProtocolType.DaliTwo)
                return;

            if (lineId == Guid.Empty)
                shortAddress = 255;

            DaliVirtualDevice virtualDevice = GetDeviceById (deviceId);

            if (virtualDevice == null)
            {
                VirtualDevices.Add (deviceId,
                    new DaliVirtualDevice (deviceId, lineId, deviceColorType, protocolType, shortAddress, this, displayName));
                return;
            }

            UpdateDeviceShortAddress (deviceId, lineId, protocolType, shortAddress);

            virtualDevice.DisplayName = displayName;
        }

        /// <summary>
        /// Returns false for an unknown device. The 255 rule for Guid.Empty lines is applied before
        /// comparing, so re-sending a lineless device with another short address does not count as
        /// a change.
        /// </summary>
        public bool UpdateDeviceShortAddress (Guid deviceId, Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            DaliVirtualDevice virtualDevice = GetDeviceById (deviceId);
            if (virtualDevice == null)
                return false;

            if (lineId == Guid.Empty)
                shortAddress = 255;

            if (virtualDevice.LineId != lineId ||
                virtualDevice.ProtocolType != protocolType ||
                virtualDevice.ShortAddress != shortAddress)
            {
                IsModified = true;
            }
            virtualDevice.LineId = lineId;
            virtualDevice.ProtocolType = protocolType;
            virtualDevice.ShortAddress = shortAddress;

            return true;
        }

        public void UpdateDeviceDisplayName (Guid deviceId, string displayName)
        {
            DaliVirtualDevice virtualDevice = GetDeviceById (deviceId);
            if (virtualDevice == null)
                return;

            virtualDevice.DisplayName = displayName;
        }

        /// <summary>
        /// The colour type feeds the DT8 flags computed in UpdateGroupsByDeviceSettings, so a
        /// change sets IsModified; an equal value returns before anything is marked.
        /// </summary>
        public void UpdateDeviceColorType (Guid deviceId, DaliBallastColorType deviceColorType)
        {
            DaliVirtualDevice virtualDevice = GetDeviceById (deviceId);
            if (virtualDevice == null)
                return;

            if (virtualDevice.BallastColorType == deviceColorType)
                return;

            virtualDevice.BallastColorType = deviceColorType;

            IsModified = true;
        }

        /// <summary>
        /// IsModified is set only when the removed device had group memberships, since a device
        /// without groups adds nothing to the group plans built in AnalyzeGroupAndDeviceMappings.
        /// </summary>
        public bool RemoveDevice (Guid deviceId)
        {
            DaliVirtualDevice virtualDevice = GetDeviceById (deviceId);

            if ((virtualDevice != null) && (virtualDevice.MemberInGroups.Count > 0))
                IsModified = true;

            return VirtualDevices.Remove (deviceId);
        }

        public DaliVirtualDevice GetDeviceById (Guid deviceId)
        {
            VirtualDevices.TryGetValue (deviceId, out DaliVirtualDevice virtualDevice);
            return virtualDevice;
        }

        public DaliVirtualGroup GetGroupById (Guid id)
        {
            VirtualGroups.TryGetValue (id, out DaliVirtualGroup virtualGroup);
            return virtualGroup;
        }

        /// <summary>
        /// Re-adding an existing membership returns true without setting IsModified; otherwise
        /// IsModified is set and the result of AddMemberGroup is returned.
        /// </summary>
        public bool AssignGroupToDevice (Guid groupId, Guid deviceId)
        {
            DaliVirtualDevice device = GetDeviceById (deviceId);

            if (device == null)
                return false;

            // Return on re-add
            if (device.MemberInGroups.ContainsKey (groupId))
                return true;

            IsModified = true;
            return device.AddMemberGroup (groupId);
        }

        /// <summary>
        /// Unlike assigning, this sets IsModified for any known device, whether or not it was a
        /// member of the group.
        /// </summary>
        public bool UnassignGroupFromDevice (Guid groupId, Guid deviceId)
        {
            DaliVirtualDevice device = GetDeviceById (deviceId);

            if (device == null)
                return false;

            IsModified = true;
            return device.RemoveMemberGroup (groupId);
        }

        /// <summary>
        /// Replaces a group's membership by a diff: devices only in the new set are added, devices
        /// only in the old set are removed. Example: old {A, B} and new {B, C} give add {C} and
        /// remove {A}, while B is not touched. Unknown device ids are skipped.
        /// </summary>
        public void UpdateGroupMembers (Guid groupId, HashSet<Guid> allMemberDevices)
        {
            HashSet<Guid> oldMembers = GetGroupDeviceIds (groupId);

            HashSet<Guid> addMembers = new HashSet<Guid> (allMemberDevices);
            addMembers.ExceptWith (oldMembers);

            // Reuses the set just built by GetGroupDeviceIds, which is held nowhere else, so it
            // can be reduced in place.
            HashSet<Guid> removeMembers = oldMembers;
            removeMembers.ExceptWith (allMemberDevices);

            foreach (Guid deviceId in removeMembers)
            {
                GetDeviceById (deviceId)?.RemoveMemberGroup (groupId);
            }

            foreach (Guid deviceId in addMembers)
            {
                GetDeviceById (deviceId)?.AddMemberGroup (groupId);
            }

            // This only ever raises IsModified; a change still pending from an earlier call is
            // never cleared here.
            if (!IsModified)
                IsModified = (removeMembers.Count > 0) || (addMembers.Count > 0);
        }

        public void UpdateGroupDisplayName (Guid groupId, string displayName)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);

            if (virtualGroup == null)
                return;

            virtualGroup.DisplayName = displayName;
        }

        /// <summary>
        /// Membership is stored on the devices, so this scans every virtual device. It returns a
        /// new set, empty for an unknown group id.
        /// </summary>
        public HashSet<Guid> GetGroupDeviceIds (Guid groupId)
        {
            HashSet<Guid> groupMembers = new HashSet<Guid> ();

            foreach (KeyValuePair<Guid, DaliVirtualDevice> deviceKvp in VirtualDevices)
            {
                if (deviceKvp.Value.MemberInGroups.ContainsKey (groupId))
                {
                    groupMembers.Add (deviceKvp.Key);
                }
            }
            return groupMembers;
        }

        /// <summary>
        /// Maps the group command types that have a direct device equivalent. Every other type,
        /// such as toggles, ramps, direct arc, identify and initialisation, yields None, which
        /// makes ExecuteSingleInstantGroupCommand stop after any composite command has been queued.
        /// </summary>
        public static DaliInstantDeviceCommand.InstantCommandType ConvertGroupCommandTypeToDeviceInstantCommandType (
            DaliInstantGroupCommand.GroupCommandType groupCommandType)
        {
            DaliInstantDeviceCommand.InstantCommandType deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.None;

            switch (groupCommandType)
            {
                case DaliInstantGroupCommand.GroupCommandType.StdSetArcValue:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeTime:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdSetFadeTime;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeRate:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdSetFadeRate;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOn:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdOn;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOff:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdOff;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdUp:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdUp;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDown:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdDown;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdStepUp:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdStepUp;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdStepDown:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdStepDown;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdStepDownAndOff:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOnAndStepUp:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdRecallMaxLevel:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdRecallMinLevel:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdGoToScene:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdGoToScene;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorTemperature:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorHsl:
                    deviceInstantCommandType = DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl;
                    break;
            }
            return deviceInstantCommandType;
        }

        /// <summary>
        /// Debug dump of a rebuild result as line, group, subgroup and device, each level indented
        /// by one more space.
        /// </summary>
        public static string PrintMappedLines (MappedLines mappedLines)
        {
            int indent = 0;

            string m = "Mapped Lines\n";

            foreach (KeyValuePair<Guid, MappedLine> lineKvp in mappedLines.Lines)
            {
                m += "LINE: " + lineKvp.Value.DisplayName + " " + lineKvp.Value.LineId + "\n";
                indent++;

                foreach (KeyValuePair<Guid, MappedGroup> groupKvp in lineKvp.Value.Groups)
                {
                    m += new string (' ', indent) + "GROUP: " + groupKvp.Value.DisplayName + " " +
                    groupKvp.Value.GroupId + "\n";
                    indent++;

                    foreach (KeyValuePair<DaliSubGroupType, MappedSubGroup> subGroupKvp in groupKvp.Value.SubGroups)
                    {
                        m += new string (' ', indent) + "SUBGROUP: " + subGroupKvp.Value.SubGroupType + "\n";
                        indent++;

                        foreach (KeyValuePair<Guid, MappedDevice> deviceKvp in subGroupKvp.Value.Devices)
                        {
                            m += new string (' ', indent) + "DEVICE: " + deviceKvp.Value.DisplayName + " " +
                            deviceKvp.Value.ProtocolType + " " +
                            deviceKvp.Value.ShortAddress + " " +
                            deviceKvp.Value.DeviceId + "\n";
                        }
                        indent--;
                    }
                    indent--;
                }
                indent--;
            }
            return m;
        }

        /// <summary>
        /// One output line per group with its name and id.
        /// </summary>
        public static string PrintVirtualGroups (Dictionary<Guid, DaliVirtualGroup> virtualGroups)
        {
            string m = "\nVirtual Groups\n";

            foreach (KeyValuePair<Guid, DaliVirtualGroup> kvp in virtualGroups)
            {
                m += "Group: " + kvp.Value.DisplayName + " id:" + kvp.Value.GroupId + "\n";
            }
            return m;
        }

        /// <summary>
        /// Lists each device with its member groups, indented by one space below it.
        /// </summary>
        public static string PrintVirtualDevices (Dictionary<Guid, DaliVirtualDevice> virtualDevices)
        {
            int indent = 0;
            string m = "Virtual Devices\n";

            foreach (KeyValuePair<Guid, DaliVirtualDevice> kvp in virtualDevices)
            {
                m += "Device: " + kvp.Value.DisplayName + " id:" + kvp.Value.DeviceId + "\n";

                indent++;
                foreach (KeyValuePair<Guid, DaliVirtualGroup> subKvp in kvp.Value.MemberInGroups)
                {
                    m += new string (' ', indent) + "Group: " + subKvp.Value.DisplayName + " id:" +
                    subKvp.Value.GroupId + "\n";
                }
                indent--;
            }
            return m;
        }

        /// <summary>
        /// Setting a device's flag may complete its groups. For each member group not yet marked,
        /// all member devices are checked, skipping unknown ids and devices with short address 255;
        /// when none is left uninitialised, the group is marked and DaliManager is told. A group
        /// already marked is skipped later, so each group fires at most once until its flag is
        /// reset. An unchanged device flag returns early.
        /// </summary>
        public void SetVirtualDeviceValuesInitialized (Guid deviceId, bool valuesInitialized)
        {
            DaliVirtualDevice virtualDevice = GetDeviceById (deviceId);

            if (virtualDevice == null)
                return;

            if (virtualDevice.AreValuesInitialized == valuesInitialized)
                return;

            virtualDevice.AreValuesInitialized = valuesInitialized;

            // Copied into lists so the loops work on snapshots of MemberInGroups and
            // MemberDevicesSet.
            List<DaliVirtualGroup> memberGroups = virtualDevice.MemberInGroups.Values.ToList ();
            foreach (DaliVirtualGroup group in memberGroups)
            {
                if (group.AllGroupDevicesInitialized)
                    continue;

                List<Guid> memberDevices = group.MemberDevicesSet.ToList ();
                bool allDevicesChecked = true;

                foreach (Guid memberDeviceId in memberDevices)
                {
                    DaliVirtualDevice d = GetDeviceById (memberDeviceId);
                    // With d null, d?.ShortAddress is null and so differs from 255, which is why
                    // the separate null test follows.
                    if ((d?.ShortAddress != 255) && (d != null) && !d.AreValuesInitialized)
                    {
                        allDevicesChecked = false;
                        break;
                    }
                }

                if (!allDevicesChecked)
                    continue;

                _logbook.Info ("All devices of group '" + group.DisplayName + "' are checked by initial scan.");
                group.AllGroupDevicesInitialized = true;
                DaliManager.FireOnVirtualGroupIsInitialized (group.GroupId);
            }
        }

        /// <summary>
        /// For each member whose flag is still false, refreshes it from the real ballast's
        /// PropObjValuesInitialized; a member without a real ballast counts as not initialised. A
        /// group without members returns true. Unlike SetVirtualDeviceValuesInitialized, this
        /// neither marks the group nor raises an event.
        /// </summary>
        public bool CheckGroupRealBallastValuesAreInitialized (Guid groupId)
        {
            HashSet<Guid> members = GetGroupDeviceIds (groupId);

            bool allDevicesAreChecked = true;
            foreach (Guid deviceId in members)
            {
                DaliVirtualDevice virtualDevice = GetDeviceById (deviceId);
                if (virtualDevice == null)
                    continue;

                if (virtualDevice.AreValuesInitialized)
                    continue;

                DaliRealBallast realBallast = GetRealBallastByDeviceId (deviceId);
                if (realBallast != null)
                {
                    virtualDevice.AreValuesInitialized = realBallast.PropObjValuesInitialized.Value != 0;
                }
                else
                {
                    virtualDevice.AreValuesInitialized = false;
                }

                if (!virtualDevice.AreValuesInitialized)
                    allDevicesAreChecked = false;
            }
            return allDevicesAreChecked;
        }

        /// <summary>
        /// Rebuilds all mapping state in dependency order: DT8 flags first, then the address plan
        /// of every line, which also clears each device's current bitmask; then the bitmasks are
        /// copied from the plans, GroupMapper is rebuilt, changed bitmasks are pushed to
        /// DaliManager and group overlaps are recomputed. The write lock keeps the manager thread
        /// out for the whole rebuild, and IsModified is cleared after the lock is released.
        /// </summary>
        internal void CreateDaliGroupSettings ()
        {
            CacheLock.EnterWriteLock ();

            // Lives only for this rebuild; nothing keeps it after the method returns.
            MappedLines mappedLines = new MappedLines ();
            try
            {
                UpdateGroupsByDeviceSettings ();
                AnalyzeGroupAndDeviceMappings (mappedLines);
                UpdateDaliManagerLineEngines (mappedLines);
                UpdateGroupMapper (mappedLines);
                UpdateChangedMemberInGroupsInDeviceConfigs ();
                UpdateGroupIntersectionWithOtherGroups ();
            }
            finally
            {
                CacheLock.ExitWriteLock ();
            }
            IsModified = false;
        }


        /// <summary>
        /// Queues the command for the manager thread and wakes it; the command runs later on that
        /// thread, not within this call.
        /// </summary>
        internal void ExecuteInstantGroupCommand (DaliInstantGroupCommand groupCommand)
        {
            _externalInstantCommands.Enqueue (groupCommand);
            SignalIncomingCommandEvent ();
        }

        /// <summary>
        /// Finds the device's line engine through its LineId and asks that engine for the real
        /// device; returns null when the virtual device or the engine is unknown.
        /// </summary>
        internal DaliRealBallast GetRealBallastByDeviceId (Guid referenceBallastId)
        {
            DaliVirtualDevice virtualDevice = GetDeviceById (referenceBallastId);
            if (virtualDevice == null)
                return null;

            DaliLineEngine lineEngine = (DaliLineEngine)DaliManager.GetDaliLineEngine (virtualDevice.LineId);
            return (DaliRealBallast)lineEngine?.Devices.GetByDeviceId (referenceBallastId);
        }
        #endregion


        #region Core functions

        /// <summary>
        /// Recomputes HasDt8ColorRgbDevices and HasDt8ColorTemperatureDevices from scratch: both
        /// are cleared, then set from each member device's colour type. Temperature sets the
        /// temperature flag, RgbW and RgbWwCw set the RGB flag, and other types set neither.
        /// ExecStandardIntensitySubGroupTypeCommand uses these flags to drop colour commands for
        /// groups without matching devices.
        /// </summary>
        private void UpdateGroupsByDeviceSettings ()
        {
            foreach (KeyValuePair<Guid, DaliVirtualGroup> groupKvp in VirtualGroups)
            {
                groupKvp.Value.HasDt8ColorRgbDevices = false;
                groupKvp.Value.HasDt8ColorTemperatureDevices = false;
            }

            foreach (KeyValuePair<Guid, DaliVirtualDevice> deviceKvp in VirtualDevices)
            {
                foreach (KeyValuePair<Guid, DaliVirtualGroup> groupKvp in deviceKvp.Value.MemberInGroups)
                {
                    switch (deviceKvp.Value.BallastColorType)
                    {
                        case DaliBallastColorType.Temperature:
                            groupKvp.Value.HasDt8ColorTemperatureDevices = true;
                            break;
                        case DaliBallastColorType.RgbW:
                        case DaliBallastColorType.RgbWwCw:
                            groupKvp.Value.HasDt8ColorRgbDevices = true;
                            break;
                        default:
                            // This continue moves on to the next group of the same device.
                            continue;
                    }

                }
            }
        }


        /// <summary>
        /// Each command is executed and then disposed; the loop runs until the queue is empty, so
        /// commands queued during execution are also run in this pass.
        /// </summary>
        private void ExecuteGroupManagerCommands ()
        {
            while (_internalCommandQueue.TryDequeue (out DaliGroupManagerCommand command))
            {
                command?.Execute ();
                command?.Dispose ();
            }
        }

        /// <summary>
        /// Processes instant commands in arrival order until the queue is empty.
        /// </summary>
        private void ExecuteInstantGroupCommands ()
        {
            while (_externalInstantCommands.TryDequeue (out DaliInstantGroupCommand groupCommand))
            {
                // Processing command
                ExecuteSingleInstantGroupCommand (groupCommand);
            }
        }

        /// <summary>
        /// -1 marks a cached channel value as unknown. Any real value of 0 or more differs from -1
        /// by at least 1, so the next emulated channel calculation sends every channel again.
        /// </summary>
        private static void ResetSubgroupChannelValues (DaliVirtualGroup group)
        {
            group.CurrentSubGroupChannelWarmWhite = -1;
            group.CurrentSubGroupChannelColdWhite = -1;

            group.CurrentSubGroupChannelRed = -1;
            group.CurrentSubGroupChannelGreen = -1;
            group.CurrentSubGroupChannelBlue = -1;
        }

        /// <summary>
        /// Core of instant command handling, run on the manager thread. It updates the group's
        /// target values, queues a composite command for types that need timed or stateful
        /// handling, converts the type to a device command and, if there is one, sends it to every
        /// mapped address of every subgroup and line. Channel values actually sent are cached on
        /// the group afterwards.
        /// </summary>
        private void ExecuteSingleInstantGroupCommand (DaliInstantGroupCommand groupCommand)
        {
            if (groupCommand == null)
                return;

            // With Guid.Empty as group id ExecIdentifyDevices sets IdentifyGroupId to Guid.Empty
            // whatever the value, so this ends any blinking; the lookup below then finds no group
            // unless one was added under Guid.Empty.
            if ((groupCommand.CommandType == DaliInstantGroupCommand.GroupCommandType.StdIdentifyDevices) &&
                (groupCommand.GroupId == Guid.Empty))
            {
                ExecIdentifyDevices (groupCommand.GroupId, (groupCommand.ValueAsByte != 0));
            }

            DaliVirtualGroup virtualGroup = GetGroupById (groupCommand.GroupId);

            if (virtualGroup == null)
                return;

            // Stopping a job also sets DaylightHarvestingId to 0 on every group sharing devices
            // with this one, which makes UpdateReferencedDevices drop those groups from
            // ProcessingReferenceDevices on its next pass.
            if (groupCommand.StopCurrentGroupJob)
            {
                if (virtualGroup.CurrentGroupJob != DaliVirtualGroup.GroupJob.None)
                    virtualGroup.CurrentGroupJob = DaliVirtualGroup.GroupJob.None;

                foreach (KeyValuePair<Guid, DaliVirtualGroup> intersectingGroupKvp in virtualGroup.DeviceIntersectsGroupsSet)
                {
                    if (intersectingGroupKvp.Value != null)
                        intersectingGroupKvp.Value.DaylightHarvestingId = 0;
                }
            }

            // A group without an entry in GroupMapper had no member on any line engine at the last
            // CreateDaliGroupSettings, so nothing can be sent; the command ends here, including
            // any target updates below.
            if (!GroupMapper.Groups.TryGetValue (groupCommand.GroupId, out DaliGroupMapping groupMapping))
            {
                _logbook.Error ("Group Command " + DaliInstantGroupCommand.GroupCommandTypeToString (groupCommand.CommandType) + " of '" +
                                virtualGroup.DisplayName + "' has no valid connected DALI ballasts as group member!");
                return;
            }

            switch (groupCommand.CommandType)
            {
                // Loads the group's starting values. Kelvin limits are clamped to 1..65534 and
                // swapped if given in reverse, then the target kelvin is clamped into them.
                // Example: min 6500 and max 2700 become min 2700 and max 6500, and a target of
                // 2000 becomes 2700.
                case DaliInstantGroupCommand.GroupCommandType.StdInitializeGroupValues:
                {
                    if (groupCommand.InitialGroupValues != null)
                    {
                        virtualGroup.DimmingCurveType = groupCommand.InitialGroupValues.DimmingCurve;
                        virtualGroup.TargetLuminance = groupCommand.InitialGroupValues.Luminance;
                        virtualGroup.TargetHue = groupCommand.InitialGroupValues.Hue;
                        virtualGroup.TargetSaturation = groupCommand.InitialGroupValues.Saturation;

                        ushort minKelvin = DaliBaseProperty.CorrectValueByMinMax<ushort> (
                            groupCommand.InitialGroupValues.ColorTemperatureMinKelvin,
                            1,
                            65534);

                        ushort maxKelvin = DaliBaseProperty.CorrectValueByMinMax<ushort> (
                            groupCommand.InitialGroupValues.ColorTemperatureMaxKelvin,
                            1,
                            65534);

                        if (minKelvin <= maxKelvin)
                        {
                            virtualGroup.TargetTemperatureMinKelvin = minKelvin;
                            virtualGroup.TargetTemperatureMaxKelvin = maxKelvin;
                        }
                        else
                        {
                            virtualGroup.TargetTemperatureMinKelvin = maxKelvin;
                            virtualGroup.TargetTemperatureMaxKelvin = minKelvin;
                        }

                        virtualGroup.TargetTemperatureKelvin = DaliBaseProperty.CorrectValueByMinMax (
                            groupCommand.InitialGroupValues.ColorTemperatureKelvin,
                            virtualGroup.TargetTemperatureMinKelvin,
                            virtualGroup.TargetTemperatureMaxKelvin);
                    }
                    break;
                }
                // StdOn is queued as a composite command and, because it also maps to a device
                // type, is sent directly to the lines further down as well.
                case DaliInstantGroupCommand.GroupCommandType.StdOn:
                {
                    ExecBallastOn (groupCommand.GroupId, groupCommand.ReferenceBallastId);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdToggleOnOff:
                {
                    ExecToggleBallastOnOff (groupCommand.GroupId, groupCommand.ReferenceBallastId);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStartByDirection:
                {
                    ExecToggleStepUpDownStart (groupCommand.GroupId, groupCommand.ReferenceBallastId,
                        DaliToggleFadeUpDownStartGroupCommand.FadeDirectionInitType.ByLastFadeDirection);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStartByLimit:
                {
                    ExecToggleStepUpDownStart (groupCommand.GroupId, groupCommand.ReferenceBallastId,
                        DaliToggleFadeUpDownStartGroupCommand.FadeDirectionInitType.ByReachingLimit);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStop:
                {
                    ExecToggleStepUpDownStop (groupCommand.GroupId, groupCommand.ReferenceBallastId);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdRecallLastActiveLevel:
                {
                    ExecRecallLastActiveLevel (groupCommand.GroupId, groupCommand.ReferenceBallastId);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdRampArcValue:
                {
                    // ValueAsByte is the target arc level of the ramp; RampGradient and
                    // DaylightHarvestingId are passed on unchanged to the composite command.
                    ExecRampToTargetLevel (groupCommand.GroupId, groupCommand.ReferenceBallastId, groupCommand.ValueAsByte, groupCommand.RampGradient,
                        groupCommand.DaylightHarvestingId);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue:
                {
                    ExecDirectArcLevel (groupCommand.GroupId, groupCommand.ReferenceBallastId, groupCommand.ValueAsByte,
                        groupCommand.DaylightHarvestingId);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdSetDaylightHarvestingId:
                {
                    ExecSetDaylightHarvestingId (groupCommand.GroupId, groupCommand.DaylightHarvestingId);
                    break;
                }
                case DaliInstantGroupCommand.GroupCommandType.StdIdentifyDevices:
                {
                    ExecIdentifyDevices (groupCommand.GroupId, (groupCommand.ValueAsByte != 0));
                    break;
                }
                // The scene's values are read from the reference ballast into the group targets
                // before StdGoToScene itself is sent to the lines below.
                case DaliInstantGroupCommand.GroupCommandType.StdGoToScene:
                {
                    ExecEvaluateReferencedBallastSceneValue (groupCommand.GroupId, groupCommand.ReferenceBallastId, groupCommand.ValueAsByte);
                    break;
                }
            }

            // Remembered so that later Up, Down, Step and Recall commands without a reference
            // ballast of their own still use the last one given.
            if (groupCommand.ReferenceBallastId != Guid.Empty)
                virtualGroup.ReferenceBallastId = groupCommand.ReferenceBallastId;

            DaliInstantDeviceCommand.InstantCommandType deviceCommandType = ConvertGroupCommandTypeToDeviceInstantCommandType (groupCommand.CommandType);

            switch (deviceCommandType)
            {
                case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                    // Stores the arc byte as a percentage through the group's dimming curve.
                    virtualGroup.TargetLuminance = DaliGeneric.ConvertArcByteToPercent (virtualGroup.DimmingCurveType, groupCommand.ValueAsByte);
                    break;

                case DaliInstantDeviceCommand.InstantCommandType.StdOff:
                    virtualGroup.TargetLuminance = 0.0;
                    // Off clears the cached channel values so the next level command resends every
                    // emulated channel even when its computed value matches the old one.
                    ResetSubgroupChannelValues (virtualGroup);
                    break;

                case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature:
                    // ValueAsUint carries mirek and is converted to kelvin for the group target;
                    // the kelvin limits are taken from the reference ballast when one is found.
                    virtualGroup.TargetTemperatureKelvin = (ushort)DaliGeneric.MirekToKelvin (groupCommand.ValueAsUint);
                    DaliRealBallast realDevice = GetRealBallastByDeviceId (groupCommand.ReferenceBallastId);
                    if (realDevice != null)
                    {
                        virtualGroup.TargetTemperatureMinKelvin = (ushort)realDevice.PropObjTemperatureKelvinMin.Value;
                        virtualGroup.TargetTemperatureMaxKelvin = (ushort)realDevice.PropObjTemperatureKelvinMax.Value;
                    }
                    // With SceneNo 255 only the group targets are updated and the method ends
                    // before any device command is sent.
                    if (groupCommand.SceneNo == 255)
                        return;
                    break;

                case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl:
                {
                    // Unpacks the 32-bit value into alpha (ignored), hue, saturation and level
                    // bytes; dividing by 2.55 maps 0..255 onto 0..100 percent, so 128 gives about
                    // 50.2.
                    DaliGeneric.UIntToAhsl (groupCommand.ValueAsUint, out byte _, out byte hue, out byte saturation, out byte level);
                    virtualGroup.TargetLuminance = level / 2.55;
                    virtualGroup.TargetHue = hue / 2.55;
                    virtualGroup.TargetSaturation = saturation / 2.55;
                    break;
                }

                // Up, Down, Step and Recall change the level on the ballasts themselves; the
                // Update helpers estimate the resulting level from the reference ballast so
                // emulated channels can be recomputed. They do nothing when the reference device
                // supports luminance.
                case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeUpDowLevel (virtualGroup, virtualBallast, DaliVirtualGroup.FadeDirection.FadeUp, false);
                    break;
                }
                case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeUpDowLevel (virtualGroup, virtualBallast, DaliVirtualGroup.FadeDirection.FadeDown, false);
                    break;
                }
                case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeStepUpDowLevel (virtualGroup, virtualBallast, DaliVirtualGroup.FadeDirection.FadeUp, false);
                    break;
                }
                case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeStepUpDowLevel (virtualGroup, virtualBallast, DaliVirtualGroup.FadeDirection.FadeDown, false);
                    break;
                }
                // StepDownAndOff may reach level 0, while plain StepDown stops at 1; see
                // supportOnOff in CalcStepUpDownRampLevel.
                case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeStepUpDowLevel (virtualGroup, virtualBallast, DaliVirtualGroup.FadeDirection.FadeDown, true);
                    break;
                }
                case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeStepUpDowLevel (virtualGroup, virtualBallast, DaliVirtualGroup.FadeDirection.FadeUp, true);
                    break;
                }
                case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeMaxLevel (virtualGroup, virtualBallast);
                    break;
                }
                case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                {
                    DaliVirtualDevice virtualBallast = GetDeviceById (virtualGroup.ReferenceBallastId);
                    UpdateVirtualGroupFakeMinLevel (virtualGroup, virtualBallast);
                    break;
                }
            }

            // Group-only commands end here; their effect comes from the composite command queued
            // above.
            if (deviceCommandType == DaliInstantDeviceCommand.InstantCommandType.None)
                return;

            // Collects the channel values sent during the fan-out; only entries of 0 or more are
            // copied to the group's cache afterwards.
            DaliChangedGroupChannelValues changedGroupChannels = new DaliChangedGroupChannelValues ();

            // Each subgroup may span several lines and each line several addresses: one group
            // address where the subgroup got one, otherwise the short address of every member.
            foreach (KeyValuePair<DaliSubGroupType, DaliSubGroupMapping> subGroupKvp in groupMapping.SubGroups)
            {
                foreach (KeyValuePair<Guid, DaliLineMapping> lineKvp in subGroupKvp.Value.Lines)
                {
                    DaliLineEngine lineEngine = (DaliLineEngine)DaliManager.GetDaliLineEngine (lineKvp.Value.LineId);

                    // Lines whose engine is no longer known are skipped.
                    if (lineEngine == null)
                        continue;

                    foreach (DaliMappedAddress address in lineKvp.Value.DeviceAddresses)
                    {
                        ExecuteLineEngineCommand (virtualGroup, subGroupKvp.Value.SubGroupType, lineEngine, deviceCommandType, address,
                            groupCommand.ValueAsUint, changedGroupChannels);
                    }
                }
            }

            if (changedGroupChannels.ChannelWarmWhite >= 0)
                virtualGroup.CurrentSubGroupChannelWarmWhite = changedGroupChannels.ChannelWarmWhite;

            if (changedGroupChannels.ChannelColdWhite >= 0)
                virtualGroup.CurrentSubGroupChannelColdWhite = changedGroupChannels.ChannelColdWhite;

            if (changedGroupChannels.ChannelRed >= 0)
                virtualGroup.CurrentSubGroupChannelRed = changedGroupChannels.ChannelRed;

            if (changedGroupChannels.ChannelGreen >= 0)
                virtualGroup.CurrentSubGroupChannelGreen = changedGroupChannels.ChannelGreen;

            if (changedGroupChannels.ChannelBlue >= 0)
                virtualGroup.CurrentSubGroupChannelBlue = changedGroupChannels.ChannelBlue;
        }

        /// <summary>
        /// The four Fake helpers update TargetLuminance only for groups whose reference device
        /// lacks luminance support, using the reference ballast's min level, max level, fade rate
        /// or a single step. A missing device or ballast leaves the target unchanged.
        /// </summary>
        private void UpdateVirtualGroupFakeMinLevel (DaliVirtualGroup virtualGroup, DaliVirtualDevice virtualDevice)
        {
            if (virtualDevice == null)
                return;

            if (virtualDevice.IsSupportLuminance ())
                return;

            DaliRealBallast referenceBallast = GetRealBallastByDeviceId (virtualGroup.ReferenceBallastId);

            if (referenceBallast == null)
                return;

            // A recalled minimum puts the target at the reference ballast's minimum arc level,
            // expressed in percent.
            virtualGroup.TargetLuminance =
                DaliGeneric.ConvertArcByteToPercent (referenceBallast.CurrentDimmingCurve, referenceBallast.PropObjMinLevel.Value);
        }
        /// <summary>
        /// Same as the minimum variant, using PropObjMaxLevel.
        /// </summary>
        private void UpdateVirtualGroupFakeMaxLevel (DaliVirtualGroup virtualGroup, DaliVirtualDevice virtualDevice)
        {
            if (virtualDevice == null)
                return;

            if (virtualDevice.IsSupportLuminance ())
                return;

            DaliRealBallast referenceBallast = GetRealBallastByDeviceId (virtualGroup.ReferenceBallastId);

            if (referenceBallast == null)
                return;

            virtualGroup.TargetLuminance =
                DaliGeneric.ConvertArcByteToPercent (referenceBallast.CurrentDimmingCurve, referenceBallast.PropObjMaxLevel.Value);
        }

        /// <summary>
        /// Estimates one fade-rate step from the reference ballast's current settings, starting
        /// from the current group target.
        /// </summary>
        private void UpdateVirtualGroupFakeUpDowLevel (DaliVirtualGroup virtualGroup, DaliVirtualDevice virtualDevice,
            DaliVirtualGroup.FadeDirection fadeDirection, bool supportOnOff)
        {
            if (virtualDevice == null)
                return;

            if (virtualDevice.IsSupportLuminance ())
                return;

            DaliRealBallast referenceBallast = GetRealBallastByDeviceId (virtualGroup.ReferenceBallastId);

            if (referenceBallast == null)
                return;

            virtualGroup.TargetLuminance =
                CalcFadeRateUpDownRampLevelByReferencedBallast (referenceBallast, virtualGroup.TargetLuminance, fadeDirection, supportOnOff);
        }

        /// <summary>
        /// Estimates one single arc-level step from the reference ballast, starting from the
        /// current group target.
        /// </summary>
        private void UpdateVirtualGroupFakeStepUpDowLevel (DaliVirtualGroup virtualGroup, DaliVirtualDevice virtualDevice,
            DaliVirtualGroup.FadeDirection fadeDirection, bool supportOnOff)
        {
            if (virtualDevice == null)
                return;

            if (virtualDevice.IsSupportLuminance ())
                return;

            DaliRealBallast referenceBallast = GetRealBallastByDeviceId (virtualGroup.ReferenceBallastId);

            if (referenceBallast == null)
                return;

            virtualGroup.TargetLuminance = CalcStepUpDownRampLevelByReferencedBallast (referenceBallast, virtualGroup.TargetLuminance, fadeDirection,
                supportOnOff);
        }


        /// <summary>
        /// Sends one device command with a flag value built from the group: for StdGoToScene, 1
        /// when the group has temperature devices and 2 when it has RGB devices, so 3 for both; for
        /// HSL, 1 when the reference device is RgbWwCw and 4 for a logarithmic curve. DT8 commands
        /// are dropped for groups without matching devices. With a null group the command goes out
        /// with flags 0.
        /// </summary>
        private void ExecStandardIntensitySubGroupTypeCommand (DaliVirtualGroup group, DaliLineEngine lineEngine,
            DaliInstantDeviceCommand.InstantCommandType deviceCommandType, DaliMappedAddress mappedAddress, uint value)
        {
            int hueSaturationProps = 0;

            if (group != null)
            {
                if (((deviceCommandType == DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature) &&
                     (!group.HasDt8ColorTemperatureDevices)) ||
                    ((deviceCommandType == DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl) &&
                     (!group.HasDt8ColorRgbDevices)))
                {
                    return;
                }

                switch (deviceCommandType)
                {
                    case DaliInstantDeviceCommand.InstantCommandType.StdGoToScene:
                    {
                        if (group.HasDt8ColorTemperatureDevices)
                            ++hueSaturationProps;

                        if (group.HasDt8ColorRgbDevices)
                            hueSaturationProps += 2;
                        break;
                    }

                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl:
                    {
                        DaliVirtualDevice virtualBallast = GetDeviceById (group.ReferenceBallastId);
                        if (virtualBallast?.BallastColorType == DaliBallastColorType.RgbWwCw)
                            hueSaturationProps += 1;

                        if (group.DimmingCurveType == DaliBallastDimmingCurveType.Logarithmic)
                            hueSaturationProps += 4;
                        break;
                    }
                }
            }

            lineEngine.ExecuteDeviceInstantCommand (new DaliInstantDeviceCommand (mappedAddress.ProtocolType, mappedAddress.AddressType,
                mappedAddress.Address, deviceCommandType, value, hueSaturationProps));
        }

        /// <summary>
        /// Commands that carry settings or fixed scene levels rather than a computed channel level;
        /// emulated subgroups pass these through unchanged instead of recalculating them per
        /// channel.
        /// </summary>
        private static bool CanExecStandardIntensitySubGroupTypeCommand (DaliInstantDeviceCommand.InstantCommandType deviceCommandType)
        {
            switch (deviceCommandType)
            {
                case DaliInstantDeviceCommand.InstantCommandType.StdSetPowerOnLevel:
                case DaliInstantDeviceCommand.InstantCommandType.StdSetMinLevel:
                case DaliInstantDeviceCommand.InstantCommandType.StdSetMaxLevel:
                case DaliInstantDeviceCommand.InstantCommandType.StdSetFadeTime:
                case DaliInstantDeviceCommand.InstantCommandType.StdSetFadeRate:
                case DaliInstantDeviceCommand.InstantCommandType.StdOff:
                case DaliInstantDeviceCommand.InstantCommandType.StdGoToScene:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false without sending when the command needs a per-channel calculation, leaving
        /// it to the caller.
        /// </summary>
        private bool DoExecStandardIntensitySubGroupTypeCommandBy (DaliVirtualGroup group, DaliLineEngine lineEngine,
            DaliInstantDeviceCommand.InstantCommandType deviceCommandType, DaliMappedAddress mappedAddress, uint value)
        {
            if (!CanExecStandardIntensitySubGroupTypeCommand (deviceCommandType))
                return false;

            ExecStandardIntensitySubGroupTypeCommand (group, lineEngine, deviceCommandType, mappedAddress, value);
            return true;
        }

        /// <summary>
        /// Computes this channel's share of the group's luminance and colour temperature and sends
        /// it as an arc value, unless it lies within 0.001 percent of the cached value; only values
        /// sent are recorded in changedGroupChannels.
        /// </summary>
        private static void ExecuteLineEngineCommandChannelWarmColdWhite (DaliVirtualGroup group, DaliLineEngine lineEngine,
            DaliMappedAddress mappedAddress, TemperatureChannelCalculationType channelCalcType, bool intensityCanBeZero,
            DaliChangedGroupChannelValues changedGroupChannels)
        {
            double luminance = CalcTemperatureBasedLuminance (group.TargetLuminance,
                group.TargetTemperatureKelvin,
                group.TargetTemperatureMinKelvin,
                group.TargetTemperatureMaxKelvin,
                channelCalcType,
                group.DimmingCurveType,
                intensityCanBeZero);
            switch (channelCalcType)
            {
                case TemperatureChannelCalculationType.WarmWhite:
                    // Compared with the value cached after the previous command, so repeating a
                    // command with the same result sends nothing on this channel.
                    if (Math.Abs (luminance - group.CurrentSubGroupChannelWarmWhite) < 0.001)
                        return;
                    changedGroupChannels.ChannelWarmWhite = luminance;
                    break;
                case TemperatureChannelCalculationType.ColdWhite:
                    if (Math.Abs (luminance - group.CurrentSubGroupChannelColdWhite) < 0.001)
                        return;
                    changedGroupChannels.ChannelColdWhite = luminance;
                    break;
            }
            lineEngine.ExecuteDeviceInstantCommand (new DaliInstantDeviceCommand (mappedAddress.ProtocolType, mappedAddress.AddressType,
                mappedAddress.Address, DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue,
                DaliGeneric.ConvertArcPercentToByte (group.DimmingCurveType, luminance)));
        }

        /// <summary>
        /// RGB counterpart: converts the group's hue, saturation and luminance into one RGB
        /// component and sends it as an arc value, with the same 0.001 change test.
        /// </summary>
        private static void ExecuteLineEngineCommandChannelRgb (DaliVirtualGroup group, DaliLineEngine lineEngine,
            DaliMappedAddress mappedAddress, RgbChannelCalculationType channelCalcType, bool intensityCanBeZero,
            DaliChangedGroupChannelValues changedGroupChannels)
        {
            double luminance = CalcRgbBasedLuminance (group.TargetHue, group.TargetSaturation, group.TargetLuminance,
                channelCalcType, group.DimmingCurveType, intensityCanBeZero);

            switch (channelCalcType)
            {
                case RgbChannelCalculationType.Red:
                    if (Math.Abs (luminance - group.CurrentSubGroupChannelRed) < 0.001)
                        return;
                    changedGroupChannels.ChannelRed = luminance;
                    break;
                case RgbChannelCalculationType.Green:
                    if (Math.Abs (luminance - group.CurrentSubGroupChannelGreen) < 0.001)
                        return;
                    changedGroupChannels.ChannelGreen = luminance;
                    break;
                case RgbChannelCalculationType.Blue:
                    if (Math.Abs (luminance - group.CurrentSubGroupChannelBlue) < 0.001)
                        return;
                    changedGroupChannels.ChannelBlue = luminance;
                    break;
            }

            lineEngine.ExecuteDeviceInstantCommand (new DaliInstantDeviceCommand (mappedAddress.ProtocolType, mappedAddress.AddressType,
                mappedAddress.Address, DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue,
                DaliGeneric.ConvertArcPercentToByte (group.DimmingCurveType, luminance)));
        }


        /// <summary>
        /// Routes by subgroup type. Plain luminance subgroups get the command as it is. Emulated
        /// subgroups pass the standard commands through; level and colour commands are recomputed
        /// for this channel and sent as an arc value. Set arc, step-down-and-off, on-and-step-up
        /// and the matching colour command may drive the channel to 0, while up, down, step and
        /// recall hold it at arc level 1 or above where the channel keeps a share. Other command
        /// types are not sent to emulated subgroups.
        /// </summary>
        private void ExecuteLineEngineCommand (DaliVirtualGroup group, DaliSubGroupType subGroupType, DaliLineEngine lineEngine,
            DaliInstantDeviceCommand.InstantCommandType deviceCommandType, DaliMappedAddress mappedAddress, uint value,
            DaliChangedGroupChannelValues changedGroupChannels)
        {
            switch (subGroupType)
            {
                case DaliSubGroupType.Luminance:
                {
                    ExecStandardIntensitySubGroupTypeCommand (group, lineEngine, deviceCommandType, mappedAddress, value);
                    break;
                }
                case DaliSubGroupType.EmulateTemperatureWarm:
                {
                    // The emulated cases read target values from the group, so a null group sends
                    // nothing.
                    if (group == null)
                        return;

                    if (DoExecStandardIntensitySubGroupTypeCommandBy (group, lineEngine, deviceCommandType, mappedAddress, value))
                        return;

                    switch (deviceCommandType)
                    {
                        case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                        case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature:
                        {
                            ExecuteLineEngineCommandChannelWarmColdWhite (group, lineEngine, mappedAddress, TemperatureChannelCalculationType.WarmWhite, true, changedGroupChannels);
                            break;
                        }
                        case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                        {
                            ExecuteLineEngineCommandChannelWarmColdWhite (group, lineEngine, mappedAddress, TemperatureChannelCalculationType.WarmWhite, false, changedGroupChannels);
                            break;
                        }
                    }
                    break;
                }
                case DaliSubGroupType.EmulateTemperatureCold:
                {
                    if (group == null)
                        return;

                    if (DoExecStandardIntensitySubGroupTypeCommandBy (group, lineEngine, deviceCommandType, mappedAddress, value))
                        return;

                    switch (deviceCommandType)
                    {
                        case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                        case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature:
                        {
                            ExecuteLineEngineCommandChannelWarmColdWhite (group, lineEngine, mappedAddress, TemperatureChannelCalculationType.ColdWhite, true, changedGroupChannels);
                            break;
                        }
                        case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                        {
                            ExecuteLineEngineCommandChannelWarmColdWhite (group, lineEngine, mappedAddress, TemperatureChannelCalculationType.ColdWhite, false, changedGroupChannels);
                            break;
                        }
                    }
                    break;
                }
                case DaliSubGroupType.EmulateColorRed:
                {
                    if (group == null)
                        return;

                    if (DoExecStandardIntensitySubGroupTypeCommandBy (group, lineEngine, deviceCommandType, mappedAddress, value))
                        return;

                    switch (deviceCommandType)
                    {
                        case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                        case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl:
                        {
                            ExecuteLineEngineCommandChannelRgb (group, lineEngine, mappedAddress, RgbChannelCalculationType.Red, true, changedGroupChannels);
                            break;
                        }
                        case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                        {
                            ExecuteLineEngineCommandChannelRgb (group, lineEngine, mappedAddress, RgbChannelCalculationType.Red, false, changedGroupChannels);
                            break;
                        }
                    }
                    break;
                }
                case DaliSubGroupType.EmulateColorGreen:
                {
                    if (group == null)
                        return;

                    if (DoExecStandardIntensitySubGroupTypeCommandBy (group, lineEngine, deviceCommandType, mappedAddress, value))
                        return;

                    switch (deviceCommandType)
                    {
                        case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                        case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl:
                        {
                            ExecuteLineEngineCommandChannelRgb (group, lineEngine, mappedAddress, RgbChannelCalculationType.Green, true, changedGroupChannels);
                            break;
                        }
                        case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                        {
                            ExecuteLineEngineCommandChannelRgb (group, lineEngine, mappedAddress, RgbChannelCalculationType.Green, false, changedGroupChannels);
                            break;
                        }
                    }
                    break;
                }
                case DaliSubGroupType.EmulateColorBlue:
                {
                    if (group == null)
                        return;

                    if (DoExecStandardIntensitySubGroupTypeCommandBy (group, lineEngine, deviceCommandType, mappedAddress, value))
                        return;

                    switch (deviceCommandType)
                    {
                        case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                        case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl:
                        {
                            ExecuteLineEngineCommandChannelRgb (group, lineEngine, mappedAddress, RgbChannelCalculationType.Blue, true, changedGroupChannels);
                            break;
                        }
                        case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                        case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                        case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                        {
                            ExecuteLineEngineCommandChannelRgb (group, lineEngine, mappedAddress, RgbChannelCalculationType.Blue, false, changedGroupChannels);
                            break;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Linear mix between warm and cold across the kelvin range, scaled by luminance in
        /// percent: cold rises from 0 to 100 across the range and warm falls from 100 to 0.
        /// Example: min 2700, max 6500, target 4600 and luminance 80 give an offset of 1900 out of
        /// 3800, so each channel gets 50 * 0.8 = 40.
        /// </summary>
        private static double CalcTemperatureBasedLuminance (double luminance, int temperatureKelvin,
            int temperatureKelvinMin, int temperatureKelvinMax, TemperatureChannelCalculationType channelCalcType,
            DaliBallastDimmingCurveType dimmingCurve, bool intensityCanBeZero)
        {
            double kelvinRange = (double)temperatureKelvinMax - (double)temperatureKelvinMin;
            double linearFactor = (channelCalcType == TemperatureChannelCalculationType.ColdWhite ? 100.0 : -100.0) / kelvinRange;
            double linearOffset = (channelCalcType == TemperatureChannelCalculationType.ColdWhite ? 0.0 : 100.0);

            // Targets outside the range are clamped to its ends, so a channel never gets less than
            // 0 or more than the full luminance.
            if (temperatureKelvin < temperatureKelvinMin)
            {
                temperatureKelvin = temperatureKelvinMin;
            }
            else
            {
                if (temperatureKelvin > temperatureKelvinMax)
                {
                    temperatureKelvin = temperatureKelvinMax;
                }
            }
            // From here temperatureKelvin is the offset from the minimum, which the 0.75 and 0.25
            // checks below also use.
            temperatureKelvin -= temperatureKelvinMin;
            double mixedIntensity = ((linearFactor * (double)temperatureKelvin) + linearOffset) * (luminance / 100);

            // Keeps a channel at the lowest non-zero arc level when it would round to 0 while
            // still carrying a share: warm while the offset is below 75 percent of the range, cold
            // while it is above 25 percent. With the example range of 3800, warm is held up below
            // an offset of 2850 and cold above 950.
            if (!intensityCanBeZero)
            {
                bool checkPercentValue = false;
                switch (channelCalcType)
                {
                    case TemperatureChannelCalculationType.WarmWhite:
                        if (temperatureKelvin < kelvinRange * 0.75)
                            checkPercentValue = true;
                        break;
                    case TemperatureChannelCalculationType.ColdWhite:
                        if (temperatureKelvin > kelvinRange * 0.25)
                            checkPercentValue = true;
                        break;
                }

                if (checkPercentValue &&
                    (DaliGeneric.ConvertArcPercentToByte (dimmingCurve, mixedIntensity) < 1))
                {
                    mixedIntensity = DaliGeneric.ConvertArcByteToPercent (dimmingCurve, 1);
                }
            }
            return mixedIntensity;
        }

        /// <summary>
        /// Converts hue, saturation and luminance from percent to 0..1, runs HSL to RGB and returns
        /// the chosen component in percent. With intensityCanBeZero false, a component that would
        /// round to arc 0 is raised to the percentage of arc level 1.
        /// </summary>
        private static double CalcRgbBasedLuminance (double hue, double saturation, double luminance,
            RgbChannelCalculationType channelCalcType, DaliBallastDimmingCurveType dimmingCurve, bool intensityCanBeZero)
        {
            DaliGeneric.HslToRgb (hue / 100, saturation / 100, luminance / 100, out double r, out double g, out double b);

            double mixedIntensity = 0.0;

            switch (channelCalcType)
            {
                case RgbChannelCalculationType.Red:
                    mixedIntensity = r * 100;
                    break;
                case RgbChannelCalculationType.Green:
                    mixedIntensity = g * 100;
                    break;
                case RgbChannelCalculationType.Blue:
                    mixedIntensity = b * 100;
                    break;
            }

            if (!intensityCanBeZero &&
                (DaliGeneric.ConvertArcPercentToByte (dimmingCurve, mixedIntensity) < 1))
            {
                mixedIntensity = DaliGeneric.ConvertArcByteToPercent (dimmingCurve, 1);
            }
            return mixedIntensity;
        }

        /// <summary>
        /// Manager loop: waits for a signal or ThreadSleepTime, then under the read lock handles
        /// instant commands, the composite commands they produced, timed reference jobs and
        /// identify blinking. Exceptions are logged and the loop continues, so one failing command
        /// does not end the thread.
        /// </summary>
        private void ScheduleGroupThread ()
        {
            // Working until exit command is given
            while (!_cancelManagerThread)
            {
                try
                {
                    // Reset before waiting, so each pass blocks until a new signal or the timeout.
                    _manualResetEvent.Reset ();
                    _manualResetEvent.WaitOne (ThreadSleepTime);

                    // Checked right after waking so an exit request does not start another pass.
                    if (_cancelManagerThread)
                        break;

                    CacheLock.EnterReadLock ();
                    try
                    {
                        // Instant commands come first because handling them queues the composite
                        // commands that run next in the same pass.
                        ExecuteInstantGroupCommands ();
                        ExecuteGroupManagerCommands ();
                        UpdateReferencedDevices ();
                        UpdateIdentifyGroupDevices ();
                    }
                    finally
                    {
                        CacheLock.ExitReadLock ();
                    }
                }
                catch (Exception e)
                {
                    _logbook.Debug ("Exception in executing DaliGroupManager Thread :" + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Alternates the identify group between min and max level every half IdentifyIntervalMs by
        /// queueing instant commands; the first toggle after IdentifyGroupId is set goes to min.
        /// </summary>
        private void UpdateIdentifyGroupDevices ()
        {
            if (IdentifyGroupId == Guid.Empty)
                return;

            // Nothing to do while the timer is off or the next toggle still lies in the future.
            if (_nextIdentifyToggleTicks == 0 || _nextIdentifyToggleTicks > HighResolutionCounter.Microseconds)
                return;

            _nextIdentifyToggleTicks = TimeUtils.AddMilliSecondsToMicros (HighResolutionCounter.Microseconds,
                DaliRealBallast.IdentifyIntervalMs / 2);
            _currentIdentifyToggleState = !_currentIdentifyToggleState;

            if (_currentIdentifyToggleState)
            {
                ExecuteInstantGroupCommand (new DaliInstantGroupCommand (IdentifyGroupId,
                    DaliInstantGroupCommand.GroupCommandType.StdRecallMinLevel));
            }
            else
            {
                ExecuteInstantGroupCommand (new DaliInstantGroupCommand (IdentifyGroupId,
                    DaliInstantGroupCommand.GroupCommandType.StdRecallMaxLevel));
            }
        }

        /// <summary>
        /// First rotates each device's bitmask, the current value becoming the last one and the
        /// current one cleared, so changes can be detected once the rebuild is done. Then, for each
        /// line engine and group, member devices on that line are collected into subgroups by type,
        /// groups with members get a counter per subgroup, and the line assigns group addresses and
        /// bitmasks.
        /// </summary>
        private void AnalyzeGroupAndDeviceMappings (MappedLines mappedLines)
        {
            foreach (KeyValuePair<Guid, DaliVirtualDevice> device in VirtualDevices)
            {
                device.Value.LastMemberInGroupsConfig = device.Value.CurrentMemberInGroupsConfig;
                device.Value.CurrentMemberInGroupsConfig = 0;
            }

            foreach (KeyValuePair<Guid, IDaliLineEngine> lineKvp in DaliManager.LineEngines)
            {
                // Line preparation
                MappedLine mappedLine = new MappedLine (lineKvp.Value.Id, "Line No:" + lineKvp.Value.LineNo);
                mappedLines.Lines.Add (mappedLine.LineId, mappedLine);

                foreach (KeyValuePair<Guid, DaliVirtualGroup> virtualGroupKvp in VirtualGroups)
                {
                    Guid groupId = virtualGroupKvp.Value.GroupId;
                    MappedGroup mappedGroup = new MappedGroup (groupId, virtualGroupKvp.Value.DisplayName);

                    foreach (KeyValuePair<Guid, DaliVirtualDevice> deviceKvp in VirtualDevices)
                    {
                        if (deviceKvp.Value.LineId != mappedLine.LineId)
                            continue;

                        if (deviceKvp.Value.MemberInGroups.ContainsKey (groupId))
                        {
                            mappedGroup.AddDevice (deviceKvp.Value.SubGroupType, deviceKvp.Value.DeviceId, deviceKvp.Value.DisplayName,
                                deviceKvp.Value.ProtocolType, deviceKvp.Value.ShortAddress);
                        }
                    }

                    // Groups without any member on this line are left out of the line's plan
                    // entirely.
                    if (mappedGroup.SubGroups.Count > 0)
                    {
                        mappedLine.Groups.Add (mappedGroup.GroupId, mappedGroup);
                        VirtualGroups.TryGetValue (mappedGroup.GroupId, out DaliVirtualGroup virtualGroup);

                        if (virtualGroup != null)
                        {
                            foreach (KeyValuePair<DaliSubGroupType, MappedSubGroup> subGroupKvp in mappedGroup.SubGroups)
                            {
                                mappedLine.InvolvedGroups.Add (new SubGroupDevicesCounter (virtualGroup, subGroupKvp.Value.SubGroupType,
                                    subGroupKvp.Value.Devices.Count));
                            }
                        }
                    }
                }

                mappedLine.CreateAddressGroups (this, MaxGroupsPerLine);
            }
        }

        /// <summary>
        /// Rebuilds GroupMapper from the line plans. An addressed subgroup adds one group address
        /// per line; an unaddressed subgroup adds the short address of each member of that type on
        /// the line. Example: a group with three luminance devices on line A, addressed as group 0,
        /// and one on line B gives group address 0 on A and one single address on B.
        /// </summary>
        private void UpdateGroupMapper (MappedLines mappedLines)
        {
            GroupMapper.Clear ();

            foreach (KeyValuePair<Guid, MappedLine> mappedLine in mappedLines.Lines)
            {
                foreach (KeyValuePair<uint, MappedSubGroup> mappedAddressGroupKvp in mappedLine.Value.AddressedGroups)
                {
                    // The group entry is created before the MappedGroup lookup below, so every
                    // addressed group gets a mapping even if that lookup fails.
                    if (!GroupMapper.Groups.TryGetValue (mappedAddressGroupKvp.Value.GroupId,
                        out DaliGroupMapping groupMapping))
                    {
                        groupMapping = new DaliGroupMapping (mappedAddressGroupKvp.Value.GroupId);
                        GroupMapper.Groups.Add (mappedAddressGroupKvp.Value.GroupId, groupMapping);
                    }

                    if (!mappedLine.Value.Groups.TryGetValue (mappedAddressGroupKvp.Value.GroupId,
                        out MappedGroup mappedGroup))
                        continue;

                    foreach (KeyValuePair<DaliSubGroupType,
                        MappedSubGroup> mappedSubGroupKvp in mappedGroup.SubGroups)
                    {
                        // Only the subgroup that owns this address is mapped to it; other
                        // subgroups of the same group on the line have their own entries.
                        if ((mappedSubGroupKvp.Value.SubGroupType != mappedAddressGroupKvp.Value.SubGroupType) ||
                            (mappedSubGroupKvp.Value.GroupId != mappedAddressGroupKvp.Value.GroupId))
                            continue;

                        if (!groupMapping.SubGroups.TryGetValue (mappedSubGroupKvp.Value.SubGroupType,
                            out DaliSubGroupMapping subGroupMapping))
                        {
                            subGroupMapping =
                                new DaliSubGroupMapping (mappedSubGroupKvp.Value.SubGroupType);
                            groupMapping.SubGroups.Add (mappedSubGroupKvp.Value.SubGroupType, subGroupMapping);
                        }

                        if (!subGroupMapping.Lines.TryGetValue (mappedLine.Value.LineId, out DaliLineMapping lineMapping))
                        {
                            lineMapping = new DaliLineMapping (mappedLine.Value.LineId);
                            subGroupMapping.Lines.Add (mappedLine.Value.LineId, lineMapping);
                        }

                        if (subGroupMapping.Lines.TryGetValue (mappedLine.Value.LineId, out lineMapping))
                        {
                            // Group address type, with the address number taken from the
                            // AddressedGroups key.
                            lineMapping.DeviceAddresses.Add (new DaliMappedAddress (mappedLine.Value.LineId, DaliProtocolType.DaliTwo,
                                DaliAddressType.Group, (byte)mappedAddressGroupKvp.Key));
                        }
                    }
                }

                foreach (MappedSubGroup mappedUnaddressedGroup in mappedLine.Value.UnaddressedGroups)
                {
                    if (!GroupMapper.Groups.TryGetValue (mappedUnaddressedGroup.GroupId, out DaliGroupMapping groupMapping))
                    {
                        groupMapping = new DaliGroupMapping (mappedUnaddressedGroup.GroupId);
                        GroupMapper.Groups.Add (mappedUnaddressedGroup.GroupId, groupMapping);
                    }

                    // Unaddressed subgroups are resolved device by device by matching subgroup
                    // type, line and membership.
                    foreach (KeyValuePair<Guid, DaliVirtualDevice> deviceKvp in VirtualDevices)
                    {
                        if ((deviceKvp.Value.SubGroupType != mappedUnaddressedGroup.SubGroupType) ||
                            (deviceKvp.Value.LineId != mappedLine.Value.LineId))
                            continue;

                        if (!deviceKvp.Value.MemberInGroups.ContainsKey (groupMapping.GroupId))
                            continue;

                        if (!groupMapping.SubGroups.TryGetValue (deviceKvp.Value.SubGroupType, out DaliSubGroupMapping subGroupMapping))
                        {
                            subGroupMapping =
                                new DaliSubGroupMapping (deviceKvp.Value.SubGroupType);
                            groupMapping.SubGroups.Add (deviceKvp.Value.SubGroupType, subGroupMapping);
                        }

                        if (!subGroupMapping.Lines.TryGetValue (mappedLine.Value.LineId, out DaliLineMapping lineMapping))
                        {
                            lineMapping = new DaliLineMapping (mappedLine.Value.LineId);
                            subGroupMapping.Lines.Add (mappedLine.Value.LineId, lineMapping);
                        }
                        lineMapping.DeviceAddresses.Add (new DaliMappedAddress (mappedLine.Value.LineId, DaliProtocolType.DaliTwo,
                            DaliAddressType.Single, deviceKvp.Value.ShortAddress));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the member device sets, then records for each group every other group sharing
        /// at least one device. ExecuteSingleInstantGroupCommand uses these sets to clear daylight
        /// harvesting on overlapping groups when a job is stopped.
        /// </summary>
        private void UpdateGroupIntersectionWithOtherGroups ()
        {
            UpdateVirtualGroupsMemberDevicesSets ();

            foreach (KeyValuePair<Guid, DaliVirtualGroup> virtualGroupKvp in VirtualGroups)
            {
                virtualGroupKvp.Value.DeviceIntersectsGroupsSet.Clear ();

                foreach (KeyValuePair<Guid, DaliVirtualGroup> otherGroupKvp in VirtualGroups)
                {
                    if (virtualGroupKvp.Key == otherGroupKvp.Key)
                        continue;

                    if (!virtualGroupKvp.Value.MemberDevicesSet.Overlaps (otherGroupKvp.Value.MemberDevicesSet))
                        continue;

                    try
                    {
                        virtualGroupKvp.Value.DeviceIntersectsGroupsSet.Add (otherGroupKvp.Key, otherGroupKvp.Value);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each group's MemberDevicesSet with a new set of the devices that list the group
        /// in MemberInGroups.
        /// </summary>
        private void UpdateVirtualGroupsMemberDevicesSets ()
        {
            foreach (KeyValuePair<Guid, DaliVirtualGroup> virtualGroupKvp in VirtualGroups)
            {
                HashSet<Guid> memberDevices = new HashSet<Guid> ();

                foreach (KeyValuePair<Guid, DaliVirtualDevice> virtualDeviceKvp in VirtualDevices)
                {
                    if (!virtualDeviceKvp.Value.MemberInGroups.ContainsKey (virtualGroupKvp.Key))
                        continue;

                    try
                    {
                        memberDevices.Add (virtualDeviceKvp.Key);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                virtualGroupKvp.Value.MemberDevicesSet = memberDevices;
            }
        }

        /// <summary>
        /// Pushes the new bitmask to DaliManager for each device whose HasMemberInGroupsChanged
        /// reports true; it must run after UpdateDaliManagerLineEngines has filled
        /// CurrentMemberInGroupsConfig.
        /// </summary>
        private void UpdateChangedMemberInGroupsInDeviceConfigs ()
        {
            foreach (KeyValuePair<Guid, DaliVirtualDevice> kvp in VirtualDevices)
            {
                if (!kvp.Value.HasMemberInGroupsChanged ())
                    continue;

                DaliManager.UpdateAvailableBallastConfigMemberInGroups (kvp.Value.LineId, kvp.Value.DeviceId,
                    kvp.Value.CurrentMemberInGroupsConfig);
            }
        }

        /// <summary>
        /// Copies each device's bitmask from the line plan into CurrentMemberInGroupsConfig, only
        /// for lines whose engine is a DaliLineEngine; devices on other lines keep the 0 set during
        /// the analysis.
        /// </summary>
        private void UpdateDaliManagerLineEngines (MappedLines mappedLines)
        {
            foreach (KeyValuePair<Guid, MappedLine> mappedLine in mappedLines.Lines)
            {
                if (DaliManager.GetDaliLineEngine (mappedLine.Key) is DaliLineEngine lineEngine)
                {
                    foreach (KeyValuePair<Guid, uint> mappedDeviceMembership in mappedLine.Value.DevicesGroupMembership)
                    {
                        if (VirtualDevices.ContainsKey (mappedDeviceMembership.Key))
                        {
                            VirtualDevices[mappedDeviceMembership.Key].CurrentMemberInGroupsConfig = mappedDeviceMembership.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps timed group jobs; ProcessingReferenceDevices maps group id to reference ballast.
        /// Fading sends another Up or Down every 150 ms until the ballast's min or max is reached,
        /// and ramping sends interpolated arc values every 500 ms until the target or the end time.
        /// Entries are removed when the group is gone, daylight harvesting is off or the job has
        /// finished; removal waits until the end because the dictionary is being enumerated.
        /// </summary>
        private void UpdateReferencedDevices ()
        {
            List<Guid> doneList = new List<Guid> ();
            List<DaliRealBallast> targetReferenceDevices = new List<DaliRealBallast> ();

            foreach (KeyValuePair<Guid, DaliRealDevice> processingDevicesKvp in ProcessingReferenceDevices)
            {
                DaliRealBallast ballast = (DaliRealBallast)processingDevicesKvp.Value;
                DaliVirtualGroup virtualGroup = GetGroupById (processingDevicesKvp.Key);

                if (virtualGroup == null)
                {
                    doneList.Add (processingDevicesKvp.Key);
                    continue;
                }

                // A DaylightHarvestingId of 0 ends tracking for the group; StopCurrentGroupJob
                // uses this to cancel jobs on overlapping groups.
                if (virtualGroup.DaylightHarvestingId == 0)
                {
                    doneList.Add (processingDevicesKvp.Key);
                    continue;
                }

                // A NextGroupJobInMicros of 0 or less means no step is scheduled, and a future
                // value means the step is not yet due; in both cases the entry is kept.
                if (virtualGroup.NextGroupJobInMicros <= 0 ||
                    virtualGroup.NextGroupJobInMicros >= HighResolutionCounter.Microseconds)
                    continue;

                // time to start a new action
                virtualGroup.NextGroupJobInMicros = 0;

                // The schedule was cleared above, so a null or simulator ballast is not stepped
                // again until something schedules the group anew.
                if (ballast == null)
                    continue;

                if (ballast.IsSimulatorDevice)
                    continue;

                byte currentArcValue;
                DaliVirtualDevice virtualDevice = GetDeviceById (ballast.DeviceId);

                // For devices without luminance support the current arc value is derived from the
                // group target; otherwise the ballast's current level property is used.
                if ((virtualDevice != null) && !virtualDevice.IsSupportLuminance ())
                {
                    currentArcValue = DaliGeneric.ConvertArcPercentToByte (ballast.CurrentDimmingCurve, virtualGroup.TargetLuminance);
                }
                else
                {
                    currentArcValue = ballast.PropObjCurrentLevel.Value;
                }

                byte minArcValue = ballast.PropObjMinLevel.Value;
                byte maxArcValue = ballast.PropObjMaxLevel.Value;

                switch (virtualGroup.CurrentGroupJob)
                {
                    // Without a job the ballast's real level is refreshed below, and the entry is
                    // kept for later passes.
                    case DaliVirtualGroup.GroupJob.None:
                        targetReferenceDevices.Add (ballast);
                        break;

                    case DaliVirtualGroup.GroupJob.Fading:
                    {
                        switch (virtualGroup.CurrentFadeDirection)
                        {
                            case DaliVirtualGroup.FadeDirection.None:
                                doneList.Add (processingDevicesKvp.Key);
                                targetReferenceDevices.Add (ballast);
                                break;

                            // Fading down: at or below min the fade ends and the level is read
                            // back; otherwise another StdDown is queued and the next step
                            // scheduled 150 ms ahead. Fading up mirrors this with max and StdUp.
                            case DaliVirtualGroup.FadeDirection.FadeDown:
                            {
                                if (currentArcValue <= minArcValue)
                                {
                                    doneList.Add (processingDevicesKvp.Key);
                                    targetReferenceDevices.Add (ballast);
                                    virtualGroup.CurrentFadeDirection = DaliVirtualGroup.FadeDirection.None;
                                }
                                else
                                {
                                    virtualGroup.NextGroupJobInMicros = TimeUtils.AddMilliSecondsToMicros (HighResolutionCounter.Microseconds,
                                        150);
                                    ExecuteInstantGroupCommand (new DaliInstantGroupCommand (virtualGroup.GroupId,
                                        DaliInstantGroupCommand.GroupCommandType.StdDown));
                                }

                                break;
                            }

                            case DaliVirtualGroup.FadeDirection.FadeUp:
                            {
                                if (currentArcValue >= maxArcValue)
                                {
                                    doneList.Add (processingDevicesKvp.Key);
                                    targetReferenceDevices.Add (ballast);
                                    virtualGroup.CurrentFadeDirection = DaliVirtualGroup.FadeDirection.None;
                                }
                                else
                                {
                                    virtualGroup.NextGroupJobInMicros = TimeUtils.AddMilliSecondsToMicros (HighResolutionCounter.Microseconds,
                                        150);
                                    ExecuteInstantGroupCommand (new DaliInstantGroupCommand (virtualGroup.GroupId,
                                        DaliInstantGroupCommand.GroupCommandType.StdUp));
                                }

                                break;
                            }
                        }
                        // After any fading step the group target follows the ballast's
                        // VarCurrentLevel, clamped into its min..max range.
                        byte currentLevel = ballast.VarCurrentLevel;
                        if (currentLevel < ballast.PropObjMinLevel.Value)
                            currentLevel = ballast.PropObjMinLevel.Value;
                        else
                        {
                            if (currentLevel > ballast.PropObjMaxLevel.Value)
                                currentLevel = ballast.PropObjMaxLevel.Value;
                        }
                        virtualGroup.TargetLuminance = DaliGeneric.ConvertArcByteToPercent (ballast.CurrentDimmingCurve, currentLevel);
                    }
                        break;

                    case DaliVirtualGroup.GroupJob.Ramping:
                    {
                        // Past the end time the job ends with one final StdSetArcValue carrying
                        // the exact target.
                        if (virtualGroup.RampTargetTimeInMicros <= HighResolutionCounter.Microseconds)
                        {
                            virtualGroup.CurrentGroupJob = DaliVirtualGroup.GroupJob.None;
                            doneList.Add (processingDevicesKvp.Key);
                            ExecuteInstantGroupCommand (new DaliInstantGroupCommand (virtualGroup.GroupId,
                                DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, virtualGroup.RampingTargetLightLevel));
                            break;
                        }

                        // Interpolated level for the present moment; see the example at
                        // CalcLinearRampLevel.
                        byte calcArcIntensity = CalcLinearRampLevel (virtualGroup.DimmingCurveType,
                            virtualGroup.RampStartTimeInMicros,
                            virtualGroup.RampTargetTimeInMicros,
                            virtualGroup.StartLightLevel,
                            virtualGroup.RampingTargetLightLevel,
                            virtualGroup.RampGradient);
                        // While the target is not yet reached the next step comes in 500 ms;
                        // reaching it ends the job.
                        if (virtualGroup.RampingTargetLightLevel != calcArcIntensity)
                        {
                            virtualGroup.NextGroupJobInMicros = TimeUtils.AddMilliSecondsToMicros (HighResolutionCounter.Microseconds,
                                500);
                        }
                        else
                        {
                            virtualGroup.CurrentGroupJob = DaliVirtualGroup.GroupJob.None;
                            doneList.Add (processingDevicesKvp.Key);
                        }
                        // Sends only when the level differs from the last one sent, so a slow ramp
                        // does not repeat the same arc value.
                        if (virtualGroup.CurrentRampValue == calcArcIntensity)
                            break;
                        virtualGroup.CurrentRampValue = calcArcIntensity;
                        ExecuteInstantGroupCommand (new DaliInstantGroupCommand (virtualGroup.GroupId,
                            DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, calcArcIntensity));
                        break;
                    }
                }
            }

            // Finished or idle reference ballasts stop fading and refresh their actual level:
            // offline ones take VarCurrentLevel as the confirmed value, online ones queue a read
            // of the actual level property.
            foreach (DaliRealBallast nextReferenceDevice in targetReferenceDevices)
            {
                nextReferenceDevice.StopFading ();

                switch (nextReferenceDevice.State)
                {
                    case DaliDeviceState.Offline:
                        nextReferenceDevice.PropObjActualLevel.SetValue (nextReferenceDevice.VarCurrentLevel, DaliBaseProperty.ValueState.Confirmed, true,
                            default (Guid));
                        break;

                    case DaliDeviceState.Online:
                        nextReferenceDevice.UpdateJobQueue.Enqueue (new DaliDeviceUpdateJob (DaliDeviceUpdateJob.JobType.ReadProperty,
                            DaliDevicePropertyIds.PropIdActualLevel));
                        break;
                }
            }

            // Remove notifier for next processing
            foreach (Guid deviceGuid in doneList)
            {
                ProcessingReferenceDevices.Remove (deviceGuid);
            }
        }

        /// <summary>
        /// Linear ramp in percent: the start level in percent plus elapsed time times the gradient,
        /// converted back through the curve; the elapsed time comes from MicrosToSecondsAsDouble.
        /// Example: start at 50 percent, gradient 10 and 2 units elapsed give 70 percent. After the
        /// end time the target is returned directly.
        /// </summary>
        private static byte CalcLinearRampLevel (DaliBallastDimmingCurveType curveType, long startTimeInMicros,
            long endTimeInMicros,
            byte startValue, byte targetValue, double rampGradient)
        {
            if (HighResolutionCounter.Microseconds > endTimeInMicros)
                return targetValue;

            double elapsedTimeInMs =
                TimeUtils.MicrosToSecondsAsDouble (HighResolutionCounter.Microseconds - startTimeInMicros);
            return DaliGeneric.ConvertArcPercentToByte (curveType,
                DaliGeneric.ConvertArcByteToPercent (curveType, startValue) + elapsedTimeInMs * rampGradient);
        }

        /// <summary>
        /// Returns 0 when no ballast is given.
        /// </summary>
        private static double CalcFadeRateUpDownRampLevelByReferencedBallast (DaliRealBallast realBallast, double currentLevel,
            DaliVirtualGroup.FadeDirection fadeDirection, bool supportOnOff)
        {
            if (realBallast != null)
            {
                return CalcFadeRateUpDownRampLevel (currentLevel, realBallast.PropObjFadeRate.Value, fadeDirection, realBallast.CurrentDimmingCurve,
                    supportOnOff, realBallast.PropObjMinLevel.Value, realBallast.PropObjMaxLevel.Value);
            }
            return 0.0;
        }

        private static double CalcStepUpDownRampLevelByReferencedBallast (DaliRealBallast realBallast, double currentLevel,
            DaliVirtualGroup.FadeDirection fadeDirection, bool supportOnOff)
        {
            if (realBallast != null)
            {
                return CalcStepUpDownRampLevel (currentLevel, fadeDirection,
                    realBallast.CurrentDimmingCurve, supportOnOff, realBallast.PropObjMinLevel.Value,
                    realBallast.PropObjMaxLevel.Value);
            }
            return 0.0;
        }

        /// <summary>
        /// One fade step: the change is the fade rate for the index times 200 ms, in arc levels,
        /// applied up or down and clamped to 0..254. Without supportOnOff a light that is off stays
        /// off and one that is on stops at 1. Non-zero results are finally clamped into the
        /// ballast's min..max. Example: a rate of 45 per second gives 9 levels, so 100 fading down
        /// becomes 91.
        /// </summary>
        private static double CalcFadeRateUpDownRampLevel (double currentLevel, int fadeRateIndex, DaliVirtualGroup.FadeDirection fadeDirection,
            DaliBallastDimmingCurveType curveType, bool supportOnOff, byte minLevel, byte maxLevel)
        {
            if (fadeDirection == DaliVirtualGroup.FadeDirection.None)
                return currentLevel;

            const double fadeTimeInMs = 200;
            int levelChange = (int)(DaliGeneric.GetFadeRateByIndex (fadeRateIndex) * fadeTimeInMs / 1000.0);

            int prevLevel = DaliGeneric.ConvertArcPercentToByte (curveType, currentLevel);
            int nextLevel = prevLevel;
            switch (fadeDirection)
            {
                case DaliVirtualGroup.FadeDirection.FadeDown:
                    nextLevel -= levelChange;
                    break;
                case DaliVirtualGroup.FadeDirection.FadeUp:
                    nextLevel += levelChange;
                    break;
            }

            if (nextLevel < 0)
                nextLevel = 0;

            // Arc level 255 is excluded, so the result is capped at 254.
            if (nextLevel >= 255)
                nextLevel = 254;

            // Example: from 0 going up, the level stays 0 without supportOnOff; with it, it
            // becomes 9 in the example above and is then raised to the min level if that is
            // higher.
            if (!supportOnOff)
            {
                if ((prevLevel == 0) && (nextLevel > 0))
                    nextLevel = 0;

                if ((prevLevel > 0) && (nextLevel == 0))
                    nextLevel = 1;
            }

            // Level 0, meaning off, is exempt from the min clamp, so off stays off instead of
            // being raised to min.
            if (nextLevel > 0)
            {
                if (nextLevel < minLevel)
                    nextLevel = minLevel;

                if (nextLevel > maxLevel)
                    nextLevel = maxLevel;
            }

            return DaliGeneric.ConvertArcByteToPercent (curveType, (byte)nextLevel);
        }

        /// <summary>
        /// Same rules as the fade version with a step of exactly one arc level. Example with min
        /// level 1: from 1 going down, the result 0 is raised back to 1 without supportOnOff, and
        /// stays 0 with it.
        /// </summary>
        private static double CalcStepUpDownRampLevel (double currentLevel, DaliVirtualGroup.FadeDirection fadeDirection,
            DaliBallastDimmingCurveType curveType, bool supportOnOff, byte minLevel, byte maxLevel)
        {
            if (fadeDirection == DaliVirtualGroup.FadeDirection.None)
                return currentLevel;

            int prevLevel = DaliGeneric.ConvertArcPercentToByte (curveType, currentLevel);
            int nextLevel = prevLevel;

            switch (fadeDirection)
            {
                case DaliVirtualGroup.FadeDirection.FadeDown:
                    nextLevel--;
                    break;
                case DaliVirtualGroup.FadeDirection.FadeUp:
                    nextLevel++;
                    break;
            }

            if (nextLevel < 0)
                nextLevel = 0;

            if (nextLevel >= 255)
                nextLevel = 254;

            if (!supportOnOff)
            {
                if ((prevLevel == 0) && (nextLevel > 0))
                    nextLevel = 0;

                if ((prevLevel > 0) && (nextLevel == 0))
                    nextLevel = 1;
            }

            if (nextLevel > 0)
            {
                if (nextLevel < minLevel)
                    nextLevel = minLevel;

                if (nextLevel > maxLevel)
                    nextLevel = maxLevel;
            }
            return DaliGeneric.ConvertArcByteToPercent (curveType, (byte)nextLevel);
        }

        private void ExecToggleBallastOnOff (Guid groupId, Guid referenceBallastId)
        {
            // The Exec helpers hand stateful group operations to composite command classes through
            // the internal queue; the manager thread runs them right after the instant command
            // that created them.
            _internalCommandQueue.Enqueue (new DaliToggleOnOffGroupCommand (this, groupId, referenceBallastId));
            SignalIncomingCommandEvent ();
        }

        private void ExecToggleStepUpDownStart (Guid groupId, Guid referenceBallastId,
            DaliToggleFadeUpDownStartGroupCommand.FadeDirectionInitType directionInitType)
        {
            _internalCommandQueue.Enqueue (new DaliToggleFadeUpDownStartGroupCommand (this, groupId, referenceBallastId,
                directionInitType));
            SignalIncomingCommandEvent ();
        }

        private void ExecToggleStepUpDownStop (Guid groupId, Guid referenceBallastId)
        {
            _internalCommandQueue.Enqueue (new DaliToggleFadeUpDownStopGroupCommand (this, groupId, referenceBallastId));
            SignalIncomingCommandEvent ();
        }

        private void ExecRecallLastActiveLevel (Guid groupId, Guid referenceBallastId)
        {
            _internalCommandQueue.Enqueue (new DaliRecallLastActiveLevelGroupCommand (this, groupId, referenceBallastId));
            SignalIncomingCommandEvent ();
        }

        private void ExecDirectArcLevel (Guid groupId, Guid referenceBallastId, byte value, uint daylightHarvestingId)
        {
            _internalCommandQueue.Enqueue (new DaliDirectArcLevelGroupCommand (this, groupId, referenceBallastId, value, daylightHarvestingId));
            SignalIncomingCommandEvent ();
        }

        private void ExecBallastOn (Guid groupId, Guid referenceBallastId)
        {
            _internalCommandQueue.Enqueue (new DaliOnGroupCommand (this, groupId, referenceBallastId));
            SignalIncomingCommandEvent ();
        }

        private void ExecRampToTargetLevel (Guid groupId, Guid referenceBallastId, byte value, double rampGradient, uint daylightHarvestingId)
        {
            _internalCommandQueue.Enqueue (new DaliRampToTargetLevelGroupCommand (this, groupId, referenceBallastId, value, rampGradient,
                daylightHarvestingId));
            SignalIncomingCommandEvent ();
        }

        private void ExecSetDaylightHarvestingId (Guid groupId, uint daylightHarvestingId)
        {
            _internalCommandQueue.Enqueue (new DaliSetDaylightHarvestingIdGroupCommand (this, groupId, daylightHarvestingId));
            SignalIncomingCommandEvent ();
        }

        private void ExecIdentifyDevices (Guid groupId, bool doIdentify)
        {
            // Only sets IdentifyGroupId; the blinking itself is driven by
            // UpdateIdentifyGroupDevices.
            IdentifyGroupId = doIdentify ? groupId : Guid.Empty;
        }

        /// <summary>
        /// Loads a scene's stored values from the reference ballast into the group targets, so
        /// emulated channels are recomputed from them when the scene command is sent. Channel
        /// caches are reset first so every channel is resent. Scene numbers beyond the ballast's
        /// scene list are ignored, and only parts reported valid are copied.
        /// </summary>
        private void ExecEvaluateReferencedBallastSceneValue(Guid groupId, Guid referenceBallastId, byte sceneNo)
        {
            DaliVirtualGroup virtualGroup = GetGroupById (groupId);
            if (virtualGroup == null)
                return;

            ResetSubgroupChannelValues (virtualGroup);

            DaliRealBallast realBallast = GetRealBallastByDeviceId (referenceBallastId);
            if (realBallast == null)
                return;

            if (sceneNo >= realBallast.PropObjScenes.Count)
                return;

            realBallast.GetCurrentSceneValue (sceneNo, out double hue, out double saturation, out double level, out uint temperatureKelvin,
                out bool isHueValueValid, out bool isSaturationValueValid,
                out bool isLevelValueValid, out bool isTemperatureKelvinValueValid);

            if (isHueValueValid)
                virtualGroup.TargetHue = hue;

            if (isSaturationValueValid)
                virtualGroup.TargetSaturation = saturation;

            if (isLevelValueValid)
                virtualGroup.TargetLuminance = level;

            if (isTemperatureKelvinValueValid)
                virtualGroup.TargetTemperatureKelvin = (ushort)temperatureKelvin;
        }


        #endregion

    }
}
