/*
 * Keeps an in-memory model of DALI groups and the sub-groups linked to them, maps that model onto
 * per-line DALI group addresses, and drives group commands on a dedicated engine thread. Callers
 * edit Groups and SubGroups through the add, assign and remove methods, and most link, address or
 * colour-type changes raise IsModified. RebuildCache then recomputes colour capabilities, per-line
 * address assignments, member-in-groups bitmasks and overlapping groups while it holds the write
 * lock. Instant group commands are queued. On each engine cycle, under the read lock, they update
 * the group's cached values and go out to the line engines as device commands, followed by queued
 * group-manager jobs, ramp and dimming jobs, level polling and identify blinking.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Dali.Groups;
using log4net;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali
{
    /// <summary>
    /// The constructor starts the engine thread, so an instance is already live when construction
    /// returns; Dispose stops that thread and releases the wake-up event.
    /// </summary>
    internal sealed class DaliGroupSubGroupManager : IDisposable
    {
        /// <summary>
        /// Wakes the engine thread before its cycle timeout. It is manual-reset, so it stays set
        /// until RunEngine resets it at the top of the next loop pass; a Set that arrives while a
        /// cycle is running is cleared by that reset.
        /// </summary>
        private readonly ManualResetEvent workSignal = new ManualResetEvent(false);

        private static readonly ILog Logger = LogManager.GetLogger(DaliLogRepositories.Ensure("Dali"), "DaliGroupManager");

        private static int instanceCounter;

        /// <summary>
        /// Makes Dispose run its teardown only once; every later call returns at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Group that is currently blinked for identification; Guid.Empty means identification is
        /// off.
        /// </summary>
        private Guid identifyGroup;

        /// <summary>
        /// HighResolutionCounter time, in microseconds, at which the next identify toggle is due; 0
        /// disables toggling even when a group is set.
        /// </summary>
        private long identifyDueMicroseconds;

        /// <summary>
        /// Flips on each identify tick to choose between recalling the minimum and the maximum
        /// level.
        /// </summary>
        private bool identifyToggle;

        /// <summary>
        /// The thread that RunEngine accepts as the current engine; replacing or clearing it makes
        /// an older engine thread leave its loop at its next check.
        /// </summary>
        private Thread engineThread;

        private readonly DaliManager daliManager;

        /// <summary>
        /// Number of DALI group addresses handed out per line, 16 by default to match the group
        /// addresses 0 to 15 of the DALI standard; it is read only while RebuildCache runs.
        /// </summary>
        private int maxGroupsPerLine;

        /// <summary>
        /// Read by the engine thread on every loop pass; volatile so that a write from the stopping
        /// thread is seen without a lock.
        /// </summary>
        private volatile bool stopRequested;

        /// <summary>
        /// Raised by link, address and colour-type edits and cleared only at the end of a completed
        /// RebuildCache.
        /// </summary>
        private bool isModified;

        /// <summary>
        /// Engine cycles hold the read lock and RebuildCache holds the write lock, so a rebuild
        /// never overlaps a cycle.
        /// </summary>
        private readonly ReaderWriterLockSlim cacheLock;

        /// <summary>
        /// Groups keyed by group id; the public edit methods change this dictionary directly
        /// without taking cacheLock.
        /// </summary>
        public readonly Dictionary<Guid, DaliGroupCache> Groups;

        /// <summary>
        /// Sub-groups keyed by sub-group id; GetDevice also uses this id as the device id on the
        /// sub-group's line.
        /// </summary>
        public readonly Dictionary<Guid, DaliSubGroupCache> SubGroups;

        /// <summary>
        /// Per-group device addresses built by BuildGroupDeviceAssignments; OnInstantGroupCommand
        /// looks up every command's targets here.
        /// </summary>
        public readonly DaliGroupManagerCache Cache;

        /// <summary>
        /// Devices being ramped or polled, keyed by group id. While it is non-empty the engine
        /// cycles every 10 ms instead of every 1000 ms, and entries are removed once their group's
        /// job ends.
        /// </summary>
        internal readonly Dictionary<Guid, DaliAddressableDeviceBase> ActiveGroupDevices;

        /// <summary>
        /// Jobs executed on the engine thread by ProcessGroupManagerCommands; most of them are
        /// queued from OnInstantGroupCommand.
        /// </summary>
        private readonly LimitedConcurrentQueue<DaliGroupManagerCommand> groupManagerCommands;

        /// <summary>
        /// Commands from RunInstantGroupCommand; they are drained first in every engine cycle.
        /// </summary>
        private readonly LimitedConcurrentQueue<DaliInstantGroupCommand> instantGroupCommands;

        /// <summary>
        /// Creates the empty caches and two command queues bounded by 200, then starts the engine
        /// thread, which idles on its 1000 ms timeout until work arrives.
        /// </summary>
        public DaliGroupSubGroupManager(DaliManager manager)
        {
            this.daliManager = manager;
            this.maxGroupsPerLine = 16;
            this.isModified = false;
            this.cacheLock = new ReaderWriterLockSlim();
            this.Cache = new DaliGroupManagerCache(this);
            this.Groups = new Dictionary<Guid, DaliGroupCache>();
            this.SubGroups = new Dictionary<Guid, DaliSubGroupCache>();
            this.ActiveGroupDevices = new Dictionary<Guid, DaliAddressableDeviceBase>();
            this.groupManagerCommands = new LimitedConcurrentQueue<DaliGroupManagerCommand>(200, true);
            this.instantGroupCommands = new LimitedConcurrentQueue<DaliInstantGroupCommand>(200, true);
            // Must stay last: the engine thread reads the collections created above as soon as it
            // starts.
            this.RestartEngine();
        }

        /// <summary>
        /// Stops the engine before disposing workSignal, so ShutdownEngine can still set the event.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            this.StopEngine();
            this.workSignal.Dispose();
        }

        public DaliManager DaliManager
        {
            get
            {
                return this.daliManager;
            }
        }

        /// <summary>
        /// Takes effect only at the next RebuildCache, when each line hands out its group addresses
        /// again.
        /// </summary>
        public int MaxGroupsPerLine
        {
            get
            {
                return this.maxGroupsPerLine;
            }
            set
            {
                this.maxGroupsPerLine = value;
            }
        }

        /// <summary>
        /// Callers can only read this flag; the setter is used by the edit methods and by
        /// RebuildCache.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this.isModified;
            }
            private set
            {
                this.isModified = value;
            }
        }

        /// <summary>
        /// Gets the group manager cycle time for actual level polling and ramp processing.
        /// A shorter interval is required while ramping.
        /// </summary>
        public int EngineRunCycleTime
        {
            // Example: with one group ramping, the engine waits at most 10 ms, so ramp steps
            // scheduled 150 ms apart are checked within about 10 ms of being due.
            get
            {
                if (this.ActiveGroupDevices.Count != 0)
                {
                    return 10;
                }
                return 1000;
            }
        }

        internal bool RunCommandQueuesAreEmpty
        {
            get
            {
                // True only when both the instant queue and the group-manager queue are empty; a
                // command already dequeued but still executing is not counted.
                return ((ConcurrentQueue<DaliGroupManagerCommand>)this.groupManagerCommands).IsEmpty && ((ConcurrentQueue<DaliInstantGroupCommand>)this.instantGroupCommands).IsEmpty;
            }
        }

        internal Guid IdentifyGroup
        {
            get
            {
                return this.identifyGroup;
            }
            // Setting a group makes the first toggle due at once, starting with the minimum level;
            // setting Guid.Empty stores 0 as the due time, which ProcessIdentification treats as
            // off.
            set
            {
                this.identifyGroup = value;
                this.identifyToggle = false;
                this.identifyDueMicroseconds = this.identifyGroup == Guid.Empty ? 0L : HighResolutionCounter.Microseconds;
            }
        }

        private ReaderWriterLockSlim CacheLock
        {
            get
            {
                return this.cacheLock;
            }
        }

        /// <summary>
        /// Lets the engine start its next pass without waiting for the cycle timeout.
        /// </summary>
        public void SignalEngineWork()
        {
            this.workSignal.Set();
        }

        /// <summary>
        /// Asks the loop to end and wakes it, but does not wait for the thread; StopEngine adds the
        /// wait.
        /// </summary>
        public void ShutdownEngine()
        {
            this.stopRequested = true;
            this.workSignal.Set();
        }

        /// <summary>
        /// Discards queued group-manager commands without executing or disposing them, then empties
        /// the address cache, both model dictionaries and the active-device map.
        /// </summary>
        public void EnsureAllQueuesAreEmpty()
        {
            DaliGroupManagerCommand daliGroupManagerCommand;
            while (((ConcurrentQueue<DaliGroupManagerCommand>)this.groupManagerCommands).TryDequeue(out daliGroupManagerCommand))
            {
            }
            this.Cache.Clear();
            this.Groups.Clear();
            this.SubGroups.Clear();
            this.ActiveGroupDevices.Clear();
        }

        /// <summary>
        /// Stops any running engine, clears the stop flag and starts a fresh thread named
        /// DaliGroup2Engine. A failure is logged only at debug level and leaves no engine running.
        /// </summary>
        public void RestartEngine()
        {
            try
            {
                this.StopEngine();
                // Cleared after StopEngine so that the new thread does not see the stop request
                // meant for the old one.
                this.stopRequested = false;
                this.engineThread = new Thread(this.RunEngine)
                {
                    Name = "DaliGroup2Engine"
                };
                this.engineThread.Start();
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception while starting group2 engine: " + ex.Message);
            }
        }

        /// <summary>
        /// Signals the engine to stop and waits at most 50 ms for it. A thread still running after
        /// that ends by itself at its next check, because the finally block sets engineThread to
        /// null.
        /// </summary>
        public void StopEngine()
        {
            try
            {
                if (this.engineThread != null)
                {
                    this.ShutdownEngine();
                    this.stopRequested = true;
                    this.engineThread.Join(50);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception while stopping group2 engine: " + ex.Message);
                if (this.engineThread != null)
                {
                    this.engineThread.Abort();
                }
            }
            finally
            {
                // Runs after success or failure alike: clears the event and forgets the thread so
                // that RestartEngine starts from a clean state.
                this.workSignal.Reset();
                this.engineThread = null;
            }
        }

        /// <summary>
        /// Adds a new group or, for an existing id, only replaces its display name; an omitted name
        /// becomes the empty string. IsModified is not touched.
        /// </summary>
        public void AddOrUpdateDaliGroup2(Guid guidId, string displayName = "")
        {
            DaliGroupCache daliGroupCache = this.GetGroup(guidId);
            if (daliGroupCache == null)
            {
                this.Groups.Add(guidId, new DaliGroupCache(guidId, displayName));
                return;
            }
            daliGroupCache.DisplayName = displayName;
        }

        /// <summary>
        /// Unregisters the group's luminance handler and unlinks it from every sub-group, each
        /// unlink raising IsModified, then removes it. Returns false when the id was not a group;
        /// cached addresses keep the group until the next RebuildCache.
        /// </summary>
        public bool RemoveDaliGroup2(Guid guidId)
        {
            this.UnregisterLuminanceChanged(guidId);
            foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair in this.SubGroups)
            {
                this.ExcludeDaliSubGroup2FromDaliGroup2(guidId, keyValuePair.Key);
            }
            return this.Groups.Remove(guidId);
        }

        /// <summary>
        /// This and the following Register/Unregister pairs forward to the group's cache and do
        /// nothing for an unknown group id.
        /// </summary>
        public void RegisterLuminanceChanged(Guid groupId, Action<Guid, double> handler)
        {
            this.GetGroup(groupId)?.RegisterLuminanceChanged(handler);
        }

        public void UnregisterLuminanceChanged(Guid groupId)
        {
            this.GetGroup(groupId)?.UnregisterLuminanceChanged();
        }

        public void RegisterHueChanged(Guid groupId, Action<Guid, double> handler)
        {
            this.GetGroup(groupId)?.RegisterHueChanged(handler);
        }

        public void UnregisterHueChanged(Guid groupId)
        {
            this.GetGroup(groupId)?.UnregisterHueChanged();
        }

        public void RegisterSaturationChanged(Guid groupId, Action<Guid, double> handler)
        {
            this.GetGroup(groupId)?.RegisterSaturationChanged(handler);
        }

        public void UnregisterSaturationChanged(Guid groupId)
        {
            this.GetGroup(groupId)?.UnregisterSaturationChanged();
        }

        public void RegisterColorTemperatureChanged(Guid groupId, Action<Guid, ushort> handler)
        {
            this.GetGroup(groupId)?.RegisterColorTemperatureChanged(handler);
        }

        public void UnregisterColorTemperatureChanged(Guid groupId)
        {
            this.GetGroup(groupId)?.UnregisterColorTemperatureChanged();
        }

        /// <summary>
        /// Only IEC 62386-102 sub-groups are kept; any other protocol type is ignored. The colour
        /// type given here is used only when the sub-group is created. Creating a sub-group does
        /// not raise IsModified; updating one goes through UpdateDaliSubGroupIdAddress.
        /// </summary>
        public void AddOrUpdateDaliSubGroup2(Guid subGroupId, Guid lineId, DaliBallastColorType colorType, DaliProtocolType protocolType, byte shortAddress, string displayName = "")
        {
            if (protocolType != DaliProtocolType.Iec62386_102)
            {
                return;
            }
            if (lineId == Guid.Empty)
            {
                // A sub-group without a line is stored with short address 255, which
                // SetDaliSubGroup2Initialized treats as not holding up group initialisation.
                shortAddress = byte.MaxValue;
            }
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(subGroupId);
            if (daliSubGroupCache == null)
            {
                this.SubGroups.Add(subGroupId, new DaliSubGroupCache(subGroupId, lineId, colorType, protocolType, shortAddress, this, displayName));
                return;
            }
            // For an existing sub-group this raises IsModified only if its line, protocol or
            // address really changes.
            this.UpdateDaliSubGroupIdAddress(subGroupId, lineId, protocolType, shortAddress);
            daliSubGroupCache.DisplayName = displayName;
        }

        /// <summary>
        /// Moves a sub-group to another line, protocol or short address and raises IsModified only
        /// when one of them changes; returns false for an unknown id. Example: on the same line,
        /// address 5 changed to 7 marks the cache modified, and a repeated call with 7 does not.
        /// </summary>
        public bool UpdateDaliSubGroupIdAddress(Guid subGroupId, Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(subGroupId);
            if (daliSubGroupCache == null)
            {
                return false;
            }
            // An empty line id forces address 255 here too, so both entry points store the same
            // value for sub-groups without a line.
            if (lineId == Guid.Empty)
            {
                shortAddress = byte.MaxValue;
            }
            if (daliSubGroupCache.LineId != lineId || daliSubGroupCache.ProtocolType != protocolType || daliSubGroupCache.ShortAddress != shortAddress)
            {
                this.IsModified = true;
            }
            daliSubGroupCache.LineId = lineId;
            daliSubGroupCache.ProtocolType = protocolType;
            daliSubGroupCache.ShortAddress = shortAddress;
            return true;
        }

        /// <summary>
        /// Changes the name only and never marks the cache modified; an unknown id is ignored.
        /// </summary>
        public void UpdateDaliSubGroup2DisplayName(Guid groupId, string displayName)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(groupId);
            if (daliSubGroupCache == null)
            {
                return;
            }
            daliSubGroupCache.DisplayName = displayName;
        }

        /// <summary>
        /// The colour type decides the group colour capabilities at the next rebuild, so a real
        /// change raises IsModified; setting the same type does nothing.
        /// </summary>
        public void UpdateDaliSubGroupType(Guid groupId, DaliBallastColorType colorType)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(groupId);
            if (daliSubGroupCache == null)
            {
                return;
            }
            if (daliSubGroupCache.ColorType == colorType)
            {
                return;
            }
            daliSubGroupCache.ColorType = colorType;
            this.IsModified = true;
        }

        /// <summary>
        /// Removing a sub-group needs a rebuild only when it was linked to some group, so
        /// IsModified is raised only then; returns false for an unknown id.
        /// </summary>
        public bool RemoveDaliSubGroup2(Guid groupId)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(groupId);
            if (daliSubGroupCache != null && daliSubGroupCache.Links.Count > 0)
            {
                this.IsModified = true;
            }
            return this.SubGroups.Remove(groupId);
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown id; callers throughout this class check
        /// for null.
        /// </summary>
        public DaliSubGroupCache GetSubGroup(Guid subGroupId)
        {
            DaliSubGroupCache daliSubGroupCache;
            this.SubGroups.TryGetValue(subGroupId, out daliSubGroupCache);
            return daliSubGroupCache;
        }

        /// <summary>
        /// Returns null for an unknown group id, which the callers treat as nothing to do.
        /// </summary>
        public DaliGroupCache GetGroup(Guid groupId)
        {
            DaliGroupCache daliGroupCache;
            this.Groups.TryGetValue(groupId, out daliGroupCache);
            return daliGroupCache;
        }

        /// <summary>
        /// Links a sub-group to a group. An existing link returns true without marking the cache
        /// modified, and a missing sub-group returns false. The group id is not checked against
        /// Groups here.
        /// </summary>
        public bool AssignDaliSubGroup2ToDaliGroup2(Guid groupId, Guid subGroupId)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(subGroupId);
            if (daliSubGroupCache == null)
            {
                return false;
            }
            if (daliSubGroupCache.Links.ContainsKey(groupId))
            {
                return true;
            }
            this.IsModified = true;
            return daliSubGroupCache.AddDaliGroup2(groupId);
        }

        /// <summary>
        /// Raises IsModified whenever the sub-group exists, even when no link was present; the
        /// result comes from the sub-group's RemoveDaliGroup2.
        /// </summary>
        public bool ExcludeDaliSubGroup2FromDaliGroup2(Guid groupId, Guid subGroupId)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(subGroupId);
            if (daliSubGroupCache == null)
            {
                return false;
            }
            this.IsModified = true;
            return daliSubGroupCache.RemoveDaliGroup2(groupId);
        }

        /// <summary>
        /// Makes the set of sub-groups linked to a group equal to subGroupIds by working on the
        /// difference with the current links. Example: linked {A, B} and requested {B, C} unlinks
        /// A, links C, leaves B untouched and raises IsModified. Ids without a sub-group are
        /// skipped.
        /// </summary>
        public void AssignGroupToDaliSubGroup2(Guid rawGroupId, HashSet<Guid> subGroupIds)
        {
            HashSet<Guid> hashSet = this.GetSubGroupIdsOfGroup(rawGroupId);
            HashSet<Guid> hashSet2 = new HashSet<Guid>(subGroupIds);
            // toAdd is computed from the current links before the same set is reduced below, so
            // the order of the two ExceptWith calls matters.
            hashSet2.ExceptWith(hashSet);
            // hashSet3 is the same set object as hashSet and becomes the set of links to remove.
            HashSet<Guid> hashSet3 = hashSet;
            hashSet3.ExceptWith(subGroupIds);
            foreach (Guid key in hashSet3)
            {
                this.GetSubGroup(key)?.RemoveDaliGroup2(rawGroupId);
            }
            foreach (Guid key2 in hashSet2)
            {
                this.GetSubGroup(key2)?.AddDaliGroup2(rawGroupId);
            }
            // Only ever raises the flag: a modification that is still pending stays flagged even
            // when this call changes nothing.
            if (!this.IsModified)
            {
                this.IsModified = (hashSet3.Count > 0 || hashSet2.Count > 0);
            }
        }

        public void UpdateDaliGroup2DisplayName(Guid groupId, string displayName)
        {
            DaliGroupCache daliGroupCache = this.GetGroup(groupId);
            if (daliGroupCache == null)
            {
                return;
            }
            daliGroupCache.DisplayName = displayName;
        }

        /// <summary>
        /// Scans the links of every sub-group, so its cost grows with the number of sub-groups; an
        /// unknown group id yields an empty set. Unlike a group's SubGroupIds, it reflects the
        /// links as they are now, not as of the last rebuild.
        /// </summary>
        public HashSet<Guid> GetSubGroupIdsOfGroup(Guid rawGroupId)
        {
            HashSet<Guid> hashSet = new HashSet<Guid>();
            foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair in this.SubGroups)
            {
                if (keyValuePair.Value.Links.ContainsKey(rawGroupId))
                {
                    hashSet.Add(keyValuePair.Key);
                }
            }
            return hashSet;
        }

        /// <summary>
        /// Maps the group command types that have a device-level counterpart. Every other type,
        /// such as toggle, ramp, direct arc or identify, gives None, which makes
        /// OnInstantGroupCommand stop before sending any device command.
        /// </summary>
        public static DaliInstantDeviceCommand.InstantCommandType GroupToDevice2(DaliInstantGroupCommand.GroupCommandType instantCommandType)
        {
            DaliInstantDeviceCommand.InstantCommandType result = DaliInstantDeviceCommand.InstantCommandType.None;
            switch (instantCommandType)
            {
                case DaliInstantGroupCommand.GroupCommandType.StdSetArcValue:
                    result = DaliInstantDeviceCommand.InstantCommandType.SetArcValue;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeTime:
                    result = DaliInstantDeviceCommand.InstantCommandType.SetFadeTime;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeRate:
                    result = DaliInstantDeviceCommand.InstantCommandType.SetFadeRate;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOn:
                    result = DaliInstantDeviceCommand.InstantCommandType.On;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOff:
                    result = DaliInstantDeviceCommand.InstantCommandType.Off;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdUp:
                    result = DaliInstantDeviceCommand.InstantCommandType.Up;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDown:
                    result = DaliInstantDeviceCommand.InstantCommandType.Down;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdStepUp:
                    result = DaliInstantDeviceCommand.InstantCommandType.StepUp;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdStepDown:
                    result = DaliInstantDeviceCommand.InstantCommandType.StepDown;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdStepDownAndOff:
                    result = DaliInstantDeviceCommand.InstantCommandType.StepDownAndOff;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOnAndStepUp:
                    result = DaliInstantDeviceCommand.InstantCommandType.OnAndStepUp;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdRecallMaxLevel:
                    result = DaliInstantDeviceCommand.InstantCommandType.RecallMaxLevel;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdRecallMinLevel:
                    result = DaliInstantDeviceCommand.InstantCommandType.RecallMinLevel;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdGoToScene:
                    result = DaliInstantDeviceCommand.InstantCommandType.GoToScene;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorTemperature:
                    result = DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorTemperature;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorHsl:
                    result = DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorHsl;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Renders an assignment set as indented text for logging; each nesting level (line, group,
        /// sub-group type, device) adds one leading space. Example: a device line is three spaces
        /// followed by "Device: name [protocol:address:id]".
        /// </summary>
        public static string DumpCache(DaliGroupSubGroupManager.AssignmentInfoSet e)
        {
            int num = 0;
            string text = "\r\n";
            foreach (KeyValuePair<Guid, DaliGroupSubGroupManager.AssignmentInfoPerLine> keyValuePair in e.Lines)
            {
                text = string.Concat(new string[]
                {
                    text,
                    "Line: ",
                    keyValuePair.Value.DisplayName,
                    " (",
                    keyValuePair.Value.LineId.ToString(),
                    ")\r\n"
                });
                // The counter goes up before a line's children and back down after them, so
                // siblings share one indentation.
                num++;
                foreach (KeyValuePair<Guid, DaliGroupSubGroupManager.AssignmentInfo> keyValuePair2 in keyValuePair.Value.Groups)
                {
                    text = string.Concat(new string[]
                    {
                        text,
                        new string(' ', num),
                        "Group: ",
                        keyValuePair2.Value.DisplayName,
                        " (",
                        keyValuePair2.Value.GroupId.ToString(),
                        ")\r\n"
                    });
                    num++;
                    foreach (KeyValuePair<DaliSubGroupType, DaliGroupSubGroupManager.SubGroupHashByType> keyValuePair3 in keyValuePair2.Value.SubGroups)
                    {
                        text = text + new string(' ', num) + "SubGroupType: " + keyValuePair3.Value.SubGroupType.ToString() + "\r\n";
                        num++;
                        foreach (KeyValuePair<Guid, DaliGroupSubGroupManager.DeviceInfo> keyValuePair4 in keyValuePair3.Value.Devices)
                        {
                            text = string.Concat(new string[]
                            {
                                text,
                                new string(' ', num),
                                "Device: ",
                                keyValuePair4.Value.DisplayName,
                                " [",
                                keyValuePair4.Value.ProtocolType.ToString(),
                                ":",
                                keyValuePair4.Value.ShortAddress.ToString(),
                                ":",
                                keyValuePair4.Value.DeviceId.ToString(),
                                "]\r\n"
                            });
                        }
                        num--;
                    }
                    num--;
                }
                num--;
            }
            return text;
        }

        /// <summary>
        /// Lists each group's name and id, one per text line, without indentation.
        /// </summary>
        public static string DumpCache(Dictionary<Guid, DaliGroupCache> e)
        {
            string text = "\r\n";
            foreach (KeyValuePair<Guid, DaliGroupCache> keyValuePair in e)
            {
                text = string.Concat(new string[]
                {
                    text,
                    "Group: ",
                    keyValuePair.Value.DisplayName,
                    " (",
                    keyValuePair.Value.GroupId.ToString(),
                    ")\r\n"
                });
            }
            return text;
        }

        /// <summary>
        /// Lists each sub-group by name and device id, followed by its linked groups indented by
        /// one space.
        /// </summary>
        public static string DumpCache(Dictionary<Guid, DaliSubGroupCache> e)
        {
            int num = 0;
            string text = "\r\n";
            foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair in e)
            {
                text = string.Concat(new string[]
                {
                    text,
                    "SubGroup: ",
                    keyValuePair.Value.DisplayName,
                    " (",
                    keyValuePair.Value.DeviceId.ToString(),
                    ")\r\n"
                });
                num++;
                foreach (KeyValuePair<Guid, DaliGroupCache> keyValuePair2 in keyValuePair.Value.Links)
                {
                    text = string.Concat(new string[]
                    {
                        text,
                        new string(' ', num),
                        "Group: ",
                        keyValuePair2.Value.DisplayName,
                        " (",
                        keyValuePair2.Value.GroupId.ToString(),
                        ")\r\n"
                    });
                }
                num--;
            }
            return text;
        }

        /// <summary>
        /// Records whether a sub-group's values are initialised and, only when that flag changes,
        /// checks every linked group that is not yet initialised. A group becomes initialised, is
        /// logged and is reported through DaliManager.OnGroupInitialized once none of its
        /// sub-groups holds it up. Clearing the flag never un-initialises a group.
        /// </summary>
        public void SetDaliSubGroup2Initialized(Guid subGroupId, bool valuesInitialized)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(subGroupId);
            if (daliSubGroupCache == null)
            {
                return;
            }
            if (daliSubGroupCache.ValuesInitialized == valuesInitialized)
            {
                return;
            }
            daliSubGroupCache.ValuesInitialized = valuesInitialized;
            // Works on a list copy of the sub-group's linked groups.
            foreach (DaliGroupCache daliGroupCache in daliSubGroupCache.Links.Values.ToList<DaliGroupCache>())
            {
                if (!daliGroupCache.IsInitialized)
                {
                    // Uses SubGroupIds as built by the last RebuildCache, so links added since
                    // then are not considered.
                    List<Guid> list = daliGroupCache.SubGroupIds.ToList<Guid>();
                    bool flag = true;
                    foreach (Guid guid in list)
                    {
                        DaliSubGroupCache daliSubGroupCache2 = this.GetSubGroup(guid);
                        int? num = (daliSubGroupCache2 != null) ? new int?((int)daliSubGroupCache2.ShortAddress) : null;
                        const int num2 = 255;
                        // A sub-group holds the group up only if it exists, its short address is
                        // not 255 (the value stored for a sub-group without a line) and it is not
                        // initialised. Example: X initialised, Y at address 255 not initialised
                        // and Z initialised lets the group initialise; an uninitialised Z would
                        // block it.
                        if (!(num.GetValueOrDefault() == num2 & num != null) && daliSubGroupCache2 != null && !daliSubGroupCache2.ValuesInitialized)
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (flag)
                    {
                        DaliGroupSubGroupManager.Logger.Info("Changed DisplayType of dali group '" + daliGroupCache.DisplayName + "' to Level");
                        daliGroupCache.IsInitialized = true;
                        this.DaliManager.OnGroupInitialized(daliGroupCache.GroupId);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every not-yet-initialised sub-group of the group from its device's
        /// PropObjValuesInitialized, where non-zero means initialised and a missing device means
        /// not. Returns true only when all of them end up initialised, and a group without
        /// sub-groups returns true. Unlike SetDaliSubGroup2Initialized, this neither exempts
        /// address 255 nor notifies the manager.
        /// </summary>
        public bool CheckSubGroupsInitialized(Guid groupId)
        {
            HashSet<Guid> hashSet = this.GetSubGroupIdsOfGroup(groupId);
            bool flag = true;
            foreach (Guid guid in hashSet)
            {
                DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(guid);
                if (daliSubGroupCache != null && !daliSubGroupCache.ValuesInitialized)
                {
                    DaliBallastDevice device = this.GetDevice(guid);
                    if (device != null)
                    {
                        daliSubGroupCache.ValuesInitialized = (device.PropObjValuesInitialized.Value != 0);
                    }
                    else
                    {
                        daliSubGroupCache.ValuesInitialized = false;
                    }
                    if (!daliSubGroupCache.ValuesInitialized)
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Recomputes all derived state from Groups and SubGroups. The order matters: the line
        /// assignments must exist before their member-in-groups bitmasks are applied and persisted,
        /// and overlapping groups need the refreshed sub-group sets. IsModified is cleared only
        /// when every step has completed.
        /// </summary>
        internal void RebuildCache()
        {
            // Taken before the steps so that no engine cycle reads the address cache while it is
            // half rebuilt.
            this.CacheLock.EnterWriteLock();
            DaliGroupSubGroupManager.AssignmentInfoSet assignmentInfoSet = new DaliGroupSubGroupManager.AssignmentInfoSet();
            try
            {
                // Colour capabilities are refreshed first; ExecuteLuminanceCommand later uses them
                // to drop DT8 commands.
                this.UpdateGroupColorCapabilities();
                this.CollectLineAssignmentInfo(assignmentInfoSet);
                this.ApplyMemberInGroupsConfigs(assignmentInfoSet);
                this.BuildGroupDeviceAssignments(assignmentInfoSet);
                this.PersistChangedMemberBallastsConfig();
                this.BuildOverlappingGroups();
            }
            finally
            {
                this.CacheLock.ExitWriteLock();
            }
            this.IsModified = false;
        }

        /// <summary>
        /// Queues an instant command and wakes the engine, which handles it at the start of a
        /// cycle.
        /// </summary>
        internal void RunInstantGroupCommand(DaliInstantGroupCommand c)
        {
            this.instantGroupCommands.Enqueue(c);
            this.SignalEngineWork();
        }

        /// <summary>
        /// Finds the ballast with the sub-group's id on the line engine of the sub-group's line.
        /// Returns null when the sub-group or its line engine is unknown.
        /// </summary>
        internal DaliBallastDevice GetDevice(Guid subGroupId)
        {
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(subGroupId);
            if (daliSubGroupCache == null)
            {
                return null;
            }
            return (DaliBallastDevice)((DaliLineEngine)this.DaliManager.GetDaliLineEngine(daliSubGroupCache.LineId))?.Devices.Find(subGroupId);
        }

        /// <summary>
        /// Recomputes colour support from scratch. Every group starts with neither capability, then
        /// gains colour temperature from any linked ColorTemperature sub-group and HSL from any
        /// linked Rgb or Rgbw sub-group. Example: a group with one Rgbw and one ColorTemperature
        /// ballast supports both.
        /// </summary>
        private void UpdateGroupColorCapabilities()
        {
            foreach (KeyValuePair<Guid, DaliGroupCache> keyValuePair in this.Groups)
            {
                keyValuePair.Value.SupportsColorHsl = false;
                keyValuePair.Value.SupportsColorTemperature = false;
            }
            foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair2 in this.SubGroups)
            {
                foreach (KeyValuePair<Guid, DaliGroupCache> link in keyValuePair2.Value.Links)
                {
                    DaliBallastColorType colorType = keyValuePair2.Value.ColorType;
                    if (colorType == DaliBallastColorType.ColorTemperature)
                    {
                        link.Value.SupportsColorTemperature = true;
                    }
                    else if (colorType == DaliBallastColorType.Rgb || colorType == DaliBallastColorType.Rgbw)
                    {
                        link.Value.SupportsColorHsl = true;
                    }
                }
            }
        }

        /// <summary>
        /// Drains the group-manager queue, executing and then disposing each command. An exception
        /// from Execute ends this cycle's draining; RunEngine logs it and the remaining commands
        /// stay queued for a later cycle.
        /// </summary>
        private void ProcessGroupManagerCommands()
        {
            DaliGroupManagerCommand c;
            while (((ConcurrentQueue<DaliGroupManagerCommand>)this.groupManagerCommands).TryDequeue(out c))
            {
                if (c != null)
                {
                    c.Execute();
                }
                ((IDisposable)c)?.Dispose();
            }
        }

        /// <summary>
        /// Keeps dequeuing until the queue is empty, so instant commands added while it drains are
        /// also handled in this pass.
        /// </summary>
        private void ProcessInstantGroupCommands()
        {
            DaliInstantGroupCommand c;
            while (((ConcurrentQueue<DaliInstantGroupCommand>)this.instantGroupCommands).TryDequeue(out c))
            {
                this.OnInstantGroupCommand(c);
            }
        }

        /// <summary>
        /// Sets every wanted emulation level to -1, which differs from any channel level in the 0
        /// to 100 range by more than the 0.001 tolerance, so the next emulated command writes every
        /// channel again.
        /// </summary>
        private static void ResetWantedLevels(DaliGroupCache groupCache)
        {
            groupCache.WantedEmulateTemperatureWarmLevel = -1d;
            groupCache.WantedEmulateTemperatureColdLevel = -1d;
            groupCache.WantedEmulateColorRedLevel = -1d;
            groupCache.WantedEmulateColorGreenLevel = -1d;
            groupCache.WantedEmulateColorBlueLevel = -1d;
        }

        /// <summary>
        /// Handles one instant command on the engine thread in stages: optional job stop,
        /// group-level side effects, update of the group's cached values, then the mapped device
        /// command to every address of the group on every line. The cache is updated before that
        /// fan-out because emulated channels compute their arc values from it.
        /// </summary>
        private void OnInstantGroupCommand(DaliInstantGroupCommand c)
        {
            if (c == null)
            {
                return;
            }
            // An identify request for the empty group id clears identification, since
            // SetIdentifyGroup yields Guid.Empty for both values of the flag.
            if (c.CommandType == DaliInstantGroupCommand.GroupCommandType.StdIdentifyDevices && c.GroupId == Guid.Empty)
            {
                this.SetIdentifyGroup(c.GroupId, c.ValueAsByte != 0);
            }
            DaliGroupCache daliGroupCache = this.GetGroup(c.GroupId);
            if (daliGroupCache == null)
            {
                return;
            }
            // Clears this group's CurrentGroupJob and sets ActiveJobId to 0 on every overlapping
            // group, which makes ProcessRampingAndActualLevelPolling drop those groups' active
            // devices on its next pass.
            if (c.StopCurrentGroupJob)
            {
                if (daliGroupCache.CurrentGroupJob != DaliGroupCache.GroupJob.None)
                {
                    daliGroupCache.CurrentGroupJob = DaliGroupCache.GroupJob.None;
                }
                foreach (KeyValuePair<Guid, DaliGroupCache> keyValuePair in daliGroupCache.OverlappingGroups)
                {
                    if (keyValuePair.Value != null)
                    {
                        keyValuePair.Value.ActiveJobId = 0U;
                    }
                }
            }
            GroupDeviceAssignment assignment;
            // A group that had no linked sub-group on any line engine at the last rebuild has no
            // assignment; the command is logged and dropped before any state changes, value
            // initialisation included.
            if (!this.Cache.GroupAssignments.TryGetValue(c.GroupId, out assignment))
            {
                DaliGroupSubGroupManager.Logger.Error("Group " + DaliInstantGroupCommand.GroupCommandTypeToString(c.CommandType) + " for [" + daliGroupCache.DisplayName + "]: No line for group");
                return;
            }
            switch (c.CommandType)
            {
                // Copies the initial values. Both Kelvin limits are clamped to 1 to 65534 and
                // swapped if given in reverse, then the current temperature is clamped into them.
                // Example: min 6500, max 2700 and current 8000 give min 2700, max 6500 and current
                // 6500.
                case DaliInstantGroupCommand.GroupCommandType.StdInitializeGroupValues:
                    if (c.InitialGroupValues != null)
                    {
                        daliGroupCache.DimmingCurve = c.InitialGroupValues.DimmingCurve;
                        daliGroupCache.Luminance = c.InitialGroupValues.Luminance;
                        daliGroupCache.Hue = c.InitialGroupValues.Hue;
                        daliGroupCache.Saturation = c.InitialGroupValues.Saturation;
                        ushort minKelvin = DaliHelper.Clamp<ushort>(c.InitialGroupValues.ColorTemperatureMinKelvin, (ushort)1, (ushort)65534, null);
                        ushort maxKelvin = DaliHelper.Clamp<ushort>(c.InitialGroupValues.ColorTemperatureMaxKelvin, (ushort)1, (ushort)65534, null);
                        if (minKelvin <= maxKelvin)
                        {
                            daliGroupCache.ColorTemperatureMinKelvin = minKelvin;
                            daliGroupCache.ColorTemperatureMaxKelvin = maxKelvin;
                        }
                        else
                        {
                            daliGroupCache.ColorTemperatureMinKelvin = maxKelvin;
                            daliGroupCache.ColorTemperatureMaxKelvin = minKelvin;
                        }
                        daliGroupCache.ColorTemperatureKelvin = DaliHelper.Clamp<ushort>(c.InitialGroupValues.ColorTemperatureKelvin, daliGroupCache.ColorTemperatureMinKelvin, daliGroupCache.ColorTemperatureMaxKelvin, null);
                    }
                    break;
                // Most of the following cases queue a group-manager command, which runs later in
                // this same engine cycle because ProcessGroupManagerCommands follows
                // ProcessInstantGroupCommands. StdOn and StdGoToScene also have device mappings
                // and continue to the fan-out.
                case DaliInstantGroupCommand.GroupCommandType.StdOn:
                    this.RunOnGroupCommand(c.GroupId, c.ReferenceBallastId);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdToggleOnOff:
                    this.RunToggleOnOffCommand(c.GroupId, c.ReferenceBallastId);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStartByDirection:
                    this.RunFadeUpDownStartCommand(c.GroupId, c.ReferenceBallastId, DaliFadeUpDownStartGroupCommand.StartMode.ByDirection);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStartByLimit:
                    this.RunFadeUpDownStartCommand(c.GroupId, c.ReferenceBallastId, DaliFadeUpDownStartGroupCommand.StartMode.ByLimit);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStop:
                    this.RunFadeUpDownStopCommand(c.GroupId, c.ReferenceBallastId);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdRecallLastActiveLevel:
                    this.RunRecallLastActiveLevelCommand(c.GroupId, c.ReferenceBallastId);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdRampArcValue:
                    this.RunRampArcLevelCommand(c.GroupId, c.ReferenceBallastId, c.ValueAsByte, c.RampGradient, c.DaylightHarvestingId);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue:
                    this.RunDirectArcLevelCommand(c.GroupId, c.ReferenceBallastId, c.ValueAsByte, c.DaylightHarvestingId);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdSetDaylightHarvestingId:
                    this.RunSetDaylightHarvestingIdCommand(c.GroupId, c.DaylightHarvestingId);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdIdentifyDevices:
                    this.SetIdentifyGroup(c.GroupId, c.ValueAsByte != 0);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdGoToScene:
                    // Scene values are copied into the cache here, before the GoToScene device
                    // command goes out below.
                    this.OnGroupGotoScene(c.GroupId, c.ReferenceBallastId, c.ValueAsByte);
                    break;
            }
            // A non-empty reference ballast replaces the stored one; later commands without a
            // reference keep using it.
            if (c.ReferenceBallastId != Guid.Empty)
            {
                daliGroupCache.ReferenceBallastId = c.ReferenceBallastId;
            }
            DaliInstantDeviceCommand.InstantCommandType commandType = DaliGroupSubGroupManager.GroupToDevice2(c.CommandType);
            // The reference sub-group may be null; the level helpers then leave Luminance
            // unchanged.
            DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(daliGroupCache.ReferenceBallastId);
            switch (commandType)
            {
                // No device counterpart: the command is complete.
                case DaliInstantDeviceCommand.InstantCommandType.None:
                    return;
                case DaliInstantDeviceCommand.InstantCommandType.SetArcValue:
                    // Converts the arc byte through the group's dimming curve into the percentage
                    // kept as cached luminance.
                    daliGroupCache.Luminance = DaliGeneric.ConvertArcByteToPercent(daliGroupCache.DimmingCurve, c.ValueAsByte, false);
                    break;
                // Off zeroes luminance and discards the wanted emulation levels, so the next
                // colour or temperature command rewrites every emulated channel.
                case DaliInstantDeviceCommand.InstantCommandType.Off:
                    daliGroupCache.Luminance = 0d;
                    DaliGroupSubGroupManager.ResetWantedLevels(daliGroupCache);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorTemperature:
                    // ValueAsUint carries mirek for this command. The Kelvin limits come from the
                    // command's own reference ballast, not from the one stored on the group.
                    daliGroupCache.ColorTemperatureKelvin = (ushort)DaliGeneric.MirekToKelvin(c.ValueAsUint);
                    DaliBallastDevice device = this.GetDevice(c.ReferenceBallastId);
                    if (device != null)
                    {
                        daliGroupCache.ColorTemperatureMinKelvin = (ushort)device.MinColorTemperatureKelvin.Value;
                        daliGroupCache.ColorTemperatureMaxKelvin = (ushort)device.MaxColorTemperatureKelvin.Value;
                    }
                    // With SceneNo equal to byte.MaxValue only the cache is updated and nothing is
                    // sent to the devices.
                    if (c.SceneNo == byte.MaxValue)
                    {
                        return;
                    }
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorHsl:
                {
                    byte alpha;
                    byte hue;
                    byte saturation;
                    byte luminance;
                    // Each channel byte from 0 to 255 is scaled to percent by dividing by 2.55:
                    // 255 gives 100 and 51 gives 20. The alpha byte is not used.
                    DaliGeneric.UIntToAhsl(c.ValueAsUint, out alpha, out hue, out saturation, out luminance);
                    daliGroupCache.Luminance = luminance / 2.55;
                    daliGroupCache.Hue = hue / 2.55;
                    daliGroupCache.Saturation = saturation / 2.55;
                    break;
                }
                // Up and Down estimate the new luminance from one timed fade step of the reference
                // ballast. The step cases move by one arc step, and the recall cases use the
                // ballast's limits.
                case DaliInstantDeviceCommand.InstantCommandType.Up:
                    this.UpdateLightLevel(daliGroupCache, daliSubGroupCache, DaliGroupCache.DimmingDirection.Up, false);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.Down:
                    this.UpdateLightLevel(daliGroupCache, daliSubGroupCache, DaliGroupCache.DimmingDirection.Down, false);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.StepUp:
                    this.StepUpDown(daliGroupCache, daliSubGroupCache, DaliGroupCache.DimmingDirection.Up, false);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.StepDown:
                    this.StepUpDown(daliGroupCache, daliSubGroupCache, DaliGroupCache.DimmingDirection.Down, false);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.StepDownAndOff:
                    this.StepUpDown(daliGroupCache, daliSubGroupCache, DaliGroupCache.DimmingDirection.Down, true);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.OnAndStepUp:
                    this.StepUpDown(daliGroupCache, daliSubGroupCache, DaliGroupCache.DimmingDirection.Up, true);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.RecallMaxLevel:
                    this.DimToMaxLevel(daliGroupCache, daliSubGroupCache);
                    break;
                case DaliInstantDeviceCommand.InstantCommandType.RecallMinLevel:
                    this.DimToMinLevel(daliGroupCache, daliSubGroupCache);
                    break;
            }
            // Gathers the emulated channel levels written during the fan-out so that the wanted
            // levels below match what was sent.
            GroupFeedbackRecord feedbackRecord = new GroupFeedbackRecord();
            // Each assignment lists, per sub-group type and line, either a DALI group address or
            // the short addresses of single members; lines without a line engine are skipped.
            foreach (KeyValuePair<DaliSubGroupType, SubGroupDeviceAssignment> keyValuePair2 in assignment.SubGroups)
            {
                foreach (KeyValuePair<Guid, LineDeviceAddresses> keyValuePair3 in keyValuePair2.Value.Lines)
                {
                    DaliLineEngine daliLineEngine = (DaliLineEngine)this.DaliManager.GetDaliLineEngine(keyValuePair3.Value.LineId);
                    if (daliLineEngine != null)
                    {
                        foreach (DaliDeviceAddress address in keyValuePair3.Value.Addresses)
                        {
                            this.ExecuteSubGroupCommand(daliGroupCache, keyValuePair2.Value.SubGroupType, daliLineEngine, commandType, address, c.ValueAsUint, feedbackRecord);
                        }
                    }
                }
            }
            // Only non-negative record values are copied to the wanted levels, which then suppress
            // identical channel writes on later commands.
            if (feedbackRecord.TemperatureWarm >= 0d)
            {
                daliGroupCache.WantedEmulateTemperatureWarmLevel = feedbackRecord.TemperatureWarm;
            }
            if (feedbackRecord.TemperatureCold >= 0d)
            {
                daliGroupCache.WantedEmulateTemperatureColdLevel = feedbackRecord.TemperatureCold;
            }
            if (feedbackRecord.ColorRed >= 0d)
            {
                daliGroupCache.WantedEmulateColorRedLevel = feedbackRecord.ColorRed;
            }
            if (feedbackRecord.ColorGreen >= 0d)
            {
                daliGroupCache.WantedEmulateColorGreenLevel = feedbackRecord.ColorGreen;
            }
            if (feedbackRecord.ColorBlue >= 0d)
            {
                daliGroupCache.WantedEmulateColorBlueLevel = feedbackRecord.ColorBlue;
            }
        }

        /// <summary>
        /// Sets the cached luminance to the reference ballast's minimum level through the ballast's
        /// own dimming curve. Does nothing for a missing or emulated reference sub-group or a
        /// missing device.
        /// </summary>
        private void DimToMinLevel(DaliGroupCache groupCache, DaliSubGroupCache subGroupCache)
        {
            if (subGroupCache == null)
            {
                return;
            }
            if (!subGroupCache.IsEmulated())
            {
                DaliBallastDevice device = this.GetDevice(groupCache.ReferenceBallastId);
                if (device != null)
                {
                    groupCache.Luminance = DaliGeneric.ConvertArcByteToPercent(device.CurrentDimmingCurve, device.MinLevel.Value, false);
                }
            }
        }

        /// <summary>
        /// Same as DimToMinLevel but with the ballast's maximum level.
        /// </summary>
        private void DimToMaxLevel(DaliGroupCache groupCache, DaliSubGroupCache subGroupCache)
        {
            if (subGroupCache == null)
            {
                return;
            }
            if (!subGroupCache.IsEmulated())
            {
                DaliBallastDevice device = this.GetDevice(groupCache.ReferenceBallastId);
                if (device != null)
                {
                    groupCache.Luminance = DaliGeneric.ConvertArcByteToPercent(device.CurrentDimmingCurve, device.MaxLevel.Value, false);
                }
            }
        }

        /// <summary>
        /// Replaces the cached luminance with the result of one timed fade step from the reference
        /// ballast; see the static CalculateLightLevel for the arithmetic.
        /// </summary>
        private void UpdateLightLevel(DaliGroupCache groupCache, DaliSubGroupCache subGroupCache, DaliGroupCache.DimmingDirection direction, bool allowImmediateZeroCrossing)
        {
            if (subGroupCache == null)
            {
                return;
            }
            if (!subGroupCache.IsEmulated())
            {
                DaliBallastDevice device = this.GetDevice(groupCache.ReferenceBallastId);
                if (device != null)
                {
                    groupCache.Luminance = DaliGroupSubGroupManager.CalculateLightLevel(device, groupCache.Luminance, direction, allowImmediateZeroCrossing);
                }
            }
        }

        /// <summary>
        /// Like UpdateLightLevel, but moves by a single arc step using CalculateStepLevel.
        /// </summary>
        private void StepUpDown(DaliGroupCache groupCache, DaliSubGroupCache subGroupCache, DaliGroupCache.DimmingDirection direction, bool allowImmediateZeroCrossing)
        {
            if (subGroupCache == null)
            {
                return;
            }
            if (!subGroupCache.IsEmulated())
            {
                DaliBallastDevice device = this.GetDevice(groupCache.ReferenceBallastId);
                if (device != null)
                {
                    groupCache.Luminance = DaliGroupSubGroupManager.CalculateStepLevel(device, groupCache.Luminance, direction, allowImmediateZeroCrossing);
                }
            }
        }

        /// <summary>
        /// Sends one device command to one address. DT8 commands are dropped for groups that lack
        /// that colour capability, and a null group cache sends with flags 0.
        /// </summary>
        private void ExecuteLuminanceCommand(DaliGroupCache groupCache, DaliLineEngine lineEngine, DaliInstantDeviceCommand.InstantCommandType commandType, DaliDeviceAddress address, uint value)
        {
            int flags = 0;
            if (groupCache != null)
            {
                if ((commandType == DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorTemperature && !groupCache.SupportsColorTemperature) ||
                    (commandType == DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorHsl && !groupCache.SupportsColorHsl))
                {
                    return;
                }
                switch (commandType)
                {
                    case DaliInstantDeviceCommand.InstantCommandType.GoToScene:
                        // GoToScene flags: +1 for colour temperature support and +2 for HSL
                        // support, so a group with both sends 3.
                        if (groupCache.SupportsColorTemperature)
                        {
                            flags++;
                        }
                        if (groupCache.SupportsColorHsl)
                        {
                            flags += 2;
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorHsl:
                        // Dt8SetColorHsl flags: +1 when the group's reference sub-group is Rgbw
                        // and +4 for a linear dimming curve, so Rgbw with a linear curve sends 5.
                        DaliSubGroupCache daliSubGroupCache = this.GetSubGroup(groupCache.ReferenceBallastId);
                        if (daliSubGroupCache != null && daliSubGroupCache.ColorType == DaliBallastColorType.Rgbw)
                        {
                            flags++;
                        }
                        if (groupCache.DimmingCurve == DaliBallastDimmingCurveType.Linear)
                        {
                            flags += 4;
                        }
                        break;
                }
            }
            lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(address.ProtocolType, address.AddressType, address.Address, commandType, value, flags));
        }

        /// <summary>
        /// Commands that are sent unchanged even to emulated channel addresses instead of being
        /// turned into per-channel arc values.
        /// </summary>
        private static bool IsDirectCommand(DaliInstantDeviceCommand.InstantCommandType commandType)
        {
            switch (commandType)
            {
                case DaliInstantDeviceCommand.InstantCommandType.Reset:
                case DaliInstantDeviceCommand.InstantCommandType.SetPowerOnLevel:
                case DaliInstantDeviceCommand.InstantCommandType.SetSystemFailureLevel:
                case DaliInstantDeviceCommand.InstantCommandType.SetFadeTime:
                case DaliInstantDeviceCommand.InstantCommandType.SetFadeRate:
                case DaliInstantDeviceCommand.InstantCommandType.Off:
                case DaliInstantDeviceCommand.InstantCommandType.GoToScene:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true when the command was sent as it is, so the caller skips channel emulation.
        /// </summary>
        private bool TryExecuteDirectCommand(DaliGroupCache groupCache, DaliLineEngine lineEngine, DaliInstantDeviceCommand.InstantCommandType commandType, DaliDeviceAddress address, uint value)
        {
            if (DaliGroupSubGroupManager.IsDirectCommand(commandType))
            {
                this.ExecuteLuminanceCommand(groupCache, lineEngine, commandType, address, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drives one emulated warm or cold channel with SetArcValue. The write is skipped when the
        /// new level is within 0.001 of the wanted level; otherwise the level is stored in the
        /// feedback record for OnInstantGroupCommand.
        /// </summary>
        private static void ExecuteEmulatedTemperatureCommand(DaliGroupCache groupCache, DaliLineEngine lineEngine, DaliDeviceAddress address, DaliGroupSubGroupManager.TemperatureChannel channel, bool allowImmediateZeroCrossing, GroupFeedbackRecord feedbackRecord)
        {
            double level = DaliGroupSubGroupManager.CalculateTemperatureLevel(groupCache.Luminance, (int)groupCache.ColorTemperatureKelvin, (int)groupCache.ColorTemperatureMinKelvin, (int)groupCache.ColorTemperatureMaxKelvin, channel, groupCache.DimmingCurve, allowImmediateZeroCrossing);
            switch (channel)
            {
                case DaliGroupSubGroupManager.TemperatureChannel.Warm:
                    if (Math.Abs(level - groupCache.WantedEmulateTemperatureWarmLevel) < 0.001)
                    {
                        return;
                    }
                    feedbackRecord.TemperatureWarm = level;
                    break;
                case DaliGroupSubGroupManager.TemperatureChannel.Cold:
                    if (Math.Abs(level - groupCache.WantedEmulateTemperatureColdLevel) < 0.001)
                    {
                        return;
                    }
                    feedbackRecord.TemperatureCold = level;
                    break;
            }
            // The percentage is turned into an arc byte through the group's dimming curve and sent
            // with flags 0.
            lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(address.ProtocolType, address.AddressType, address.Address, DaliInstantDeviceCommand.InstantCommandType.SetArcValue, (uint)DaliGeneric.ConvertArcPercentToByte(groupCache.DimmingCurve, level, false), 0));
        }

        /// <summary>
        /// Same pattern as the temperature case for one emulated red, green or blue channel:
        /// compute, skip if unchanged within 0.001, record, then send SetArcValue.
        /// </summary>
        private static void ExecuteEmulatedColorCommand(DaliGroupCache groupCache, DaliLineEngine lineEngine, DaliDeviceAddress address, DaliGroupSubGroupManager.ColorChannel channel, bool allowImmediateZeroCrossing, GroupFeedbackRecord feedbackRecord)
        {
            double level = DaliGroupSubGroupManager.CalculateColorLevel(groupCache.Hue, groupCache.Saturation, groupCache.Luminance, channel, groupCache.DimmingCurve, allowImmediateZeroCrossing);
            switch (channel)
            {
                case DaliGroupSubGroupManager.ColorChannel.Red:
                    if (Math.Abs(level - groupCache.WantedEmulateColorRedLevel) < 0.001)
                    {
                        return;
                    }
                    feedbackRecord.ColorRed = level;
                    break;
                case DaliGroupSubGroupManager.ColorChannel.Green:
                    if (Math.Abs(level - groupCache.WantedEmulateColorGreenLevel) < 0.001)
                    {
                        return;
                    }
                    feedbackRecord.ColorGreen = level;
                    break;
                case DaliGroupSubGroupManager.ColorChannel.Blue:
                    if (Math.Abs(level - groupCache.WantedEmulateColorBlueLevel) < 0.001)
                    {
                        return;
                    }
                    feedbackRecord.ColorBlue = level;
                    break;
            }
            lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(address.ProtocolType, address.AddressType, address.Address, DaliInstantDeviceCommand.InstantCommandType.SetArcValue, (uint)DaliGeneric.ConvertArcPercentToByte(groupCache.DimmingCurve, level, false), 0));
        }

        /// <summary>
        /// Decides whether an emulated channel follows the command and whether it may drop to zero immediately.
        /// Returns null when the command is not emulated on the channel.
        /// </summary>
        private static bool? GetEmulatedAllowImmediateZeroCrossing(DaliInstantDeviceCommand.InstantCommandType commandType, DaliInstantDeviceCommand.InstantCommandType channelSetCommandType)
        {
            // Example: Down on a warm channel gives false, Dt8SetColorTemperature on it gives
            // true, and Dt8SetColorHsl on it gives null, so it is not sent. On appears in neither
            // list and is not emulated.
            switch (commandType)
            {
                case DaliInstantDeviceCommand.InstantCommandType.SetArcValue:
                case DaliInstantDeviceCommand.InstantCommandType.StepDownAndOff:
                case DaliInstantDeviceCommand.InstantCommandType.OnAndStepUp:
                    return true;
                case DaliInstantDeviceCommand.InstantCommandType.Up:
                case DaliInstantDeviceCommand.InstantCommandType.Down:
                case DaliInstantDeviceCommand.InstantCommandType.StepUp:
                case DaliInstantDeviceCommand.InstantCommandType.StepDown:
                case DaliInstantDeviceCommand.InstantCommandType.RecallMaxLevel:
                case DaliInstantDeviceCommand.InstantCommandType.RecallMinLevel:
                    return false;
            }
            if (commandType == channelSetCommandType)
            {
                return true;
            }
            return null;
        }

        /// <summary>
        /// Routes by sub-group type. Luminance sub-groups receive every command. Emulated types
        /// need a group cache, receive direct commands unchanged and otherwise compute their own
        /// channel level. Other types receive nothing.
        /// </summary>
        private void ExecuteSubGroupCommand(DaliGroupCache groupCache, DaliSubGroupType subGroupType, DaliLineEngine lineEngine, DaliInstantDeviceCommand.InstantCommandType commandType, DaliDeviceAddress address, uint value, GroupFeedbackRecord feedbackRecord)
        {
            bool? allowImmediateZeroCrossing;
            switch (subGroupType)
            {
                case DaliSubGroupType.Luminance:
                    this.ExecuteLuminanceCommand(groupCache, lineEngine, commandType, address, value);
                    return;
                case DaliSubGroupType.EmulateTemperatureWarm:
                case DaliSubGroupType.EmulateTemperatureCold:
                    // A null cache gives nothing to compute from, so emulated channels are left
                    // alone.
                    if (groupCache == null || this.TryExecuteDirectCommand(groupCache, lineEngine, commandType, address, value))
                    {
                        return;
                    }
                    allowImmediateZeroCrossing = DaliGroupSubGroupManager.GetEmulatedAllowImmediateZeroCrossing(commandType, DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorTemperature);
                    if (allowImmediateZeroCrossing.HasValue)
                    {
                        DaliGroupSubGroupManager.TemperatureChannel channel = subGroupType == DaliSubGroupType.EmulateTemperatureWarm ? DaliGroupSubGroupManager.TemperatureChannel.Warm : DaliGroupSubGroupManager.TemperatureChannel.Cold;
                        DaliGroupSubGroupManager.ExecuteEmulatedTemperatureCommand(groupCache, lineEngine, address, channel, allowImmediateZeroCrossing.Value, feedbackRecord);
                    }
                    return;
                case DaliSubGroupType.EmulateColorRed:
                case DaliSubGroupType.EmulateColorGreen:
                case DaliSubGroupType.EmulateColorBlue:
                    if (groupCache == null || this.TryExecuteDirectCommand(groupCache, lineEngine, commandType, address, value))
                    {
                        return;
                    }
                    allowImmediateZeroCrossing = DaliGroupSubGroupManager.GetEmulatedAllowImmediateZeroCrossing(commandType, DaliInstantDeviceCommand.InstantCommandType.Dt8SetColorHsl);
                    if (allowImmediateZeroCrossing.HasValue)
                    {
                        DaliGroupSubGroupManager.ColorChannel channel;
                        if (subGroupType == DaliSubGroupType.EmulateColorRed)
                        {
                            channel = DaliGroupSubGroupManager.ColorChannel.Red;
                        }
                        else if (subGroupType == DaliSubGroupType.EmulateColorGreen)
                        {
                            channel = DaliGroupSubGroupManager.ColorChannel.Green;
                        }
                        else
                        {
                            channel = DaliGroupSubGroupManager.ColorChannel.Blue;
                        }
                        DaliGroupSubGroupManager.ExecuteEmulatedColorCommand(groupCache, lineEngine, address, channel, allowImmediateZeroCrossing.Value, feedbackRecord);
                    }
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Splits luminance between the warm and cold channels linearly across the Kelvin range.
        /// Example: 2700 to 6500 K, 4600 K and luminance 80 give both channels 50 % of 80, which is
        /// 40; at 2700 K warm gets 80 and cold 0.
        /// </summary>
        private static double CalculateTemperatureLevel(double luminance, int kelvin, int minKelvin, int maxKelvin, DaliGroupSubGroupManager.TemperatureChannel channel, DaliBallastDimmingCurveType dimmingCurve, bool allowImmediateZeroCrossing)
        {
            double range = maxKelvin - minKelvin;
            double slope = (channel == DaliGroupSubGroupManager.TemperatureChannel.Cold ? 100d : -100d) / range;
            double offset = channel == DaliGroupSubGroupManager.TemperatureChannel.Cold ? 0d : 100d;
            // The temperature is clamped into the range before it is made relative to the minimum.
            if (kelvin < minKelvin)
            {
                kelvin = minKelvin;
            }
            else if (kelvin > maxKelvin)
            {
                kelvin = maxKelvin;
            }
            kelvin -= minKelvin;
            double level = (slope * kelvin + offset) * (luminance / 100d);
            // Without zero crossing, a channel that carries a real share keeps at least arc 1:
            // warm while below 75 % of the range, cold while above 25 %. In the example range that
            // means below 5550 K and above 3650 K.
            if (!allowImmediateZeroCrossing)
            {
                bool keepOn = false;
                switch (channel)
                {
                    case DaliGroupSubGroupManager.TemperatureChannel.Warm:
                        if (kelvin < range * 0.75)
                        {
                            keepOn = true;
                        }
                        break;
                    case DaliGroupSubGroupManager.TemperatureChannel.Cold:
                        if (kelvin > range * 0.25)
                        {
                            keepOn = true;
                        }
                        break;
                }
                if (keepOn && DaliGeneric.ConvertArcPercentToByte(dimmingCurve, level, false) < 1)
                {
                    level = DaliGeneric.ConvertArcByteToPercent(dimmingCurve, 1, false);
                }
            }
            return level;
        }

        /// <summary>
        /// Converts the group's HSL percentages to fractions, runs HslToRgb and returns the chosen
        /// component as a percentage.
        /// </summary>
        private static double CalculateColorLevel(double hue, double saturation, double luminance, DaliGroupSubGroupManager.ColorChannel channel, DaliBallastDimmingCurveType dimmingCurve, bool allowImmediateZeroCrossing)
        {
            double red;
            double green;
            double blue;
            DaliGeneric.HslToRgb(hue / 100d, saturation / 100d, luminance / 100d, out red, out green, out blue);
            double level = 0d;
            switch (channel)
            {
                case DaliGroupSubGroupManager.ColorChannel.Red:
                    level = red * 100d;
                    break;
                case DaliGroupSubGroupManager.ColorChannel.Green:
                    level = green * 100d;
                    break;
                case DaliGroupSubGroupManager.ColorChannel.Blue:
                    level = blue * 100d;
                    break;
            }
            // Without zero crossing, a channel that would round to arc 0 is raised to the
            // percentage of arc 1 so that it stays lit.
            if (!allowImmediateZeroCrossing && DaliGeneric.ConvertArcPercentToByte(dimmingCurve, level, false) < 1)
            {
                level = DaliGeneric.ConvertArcByteToPercent(dimmingCurve, 1, false);
            }
            return level;
        }

        /// <summary>
        /// Engine loop. It waits for EngineRunCycleTime or a signal, then under the read lock
        /// handles instant commands, group-manager commands (including those just queued by the
        /// instant step), ramping and polling, and identification. Exceptions are logged and the
        /// loop continues.
        /// </summary>
        private void RunEngine()
        {
            // The thread check ends an old thread once RestartEngine or StopEngine has replaced or
            // cleared engineThread.
            while (!this.stopRequested && this.engineThread == Thread.CurrentThread)
            {
                try
                {
                    // Reset before waiting, so only signals raised after this point shorten the
                    // wait.
                    this.workSignal.Reset();
                    this.workSignal.WaitOne(this.EngineRunCycleTime);
                    // Checked again after the wait, because StopEngine or RestartEngine may have
                    // acted in the meantime.
                    if (!this.stopRequested && this.engineThread == Thread.CurrentThread)
                    {
                        this.CacheLock.EnterReadLock();
                        try
                        {
                            this.ProcessInstantGroupCommands();
                            this.ProcessGroupManagerCommands();
                            this.ProcessRampingAndActualLevelPolling();
                            this.ProcessIdentification();
                        }
                        finally
                        {
                            this.CacheLock.ExitReadLock();
                        }
                    }
                }
                catch (Exception ex)
                {
                    DaliGroupSubGroupManager.Logger.Debug("Exception during running group manager: " + ex.Message + "\r\n" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Toggles identification every half DefaultRampTimeInMilliseconds: the first tick recalls
        /// the minimum level, the next the maximum, and so on. Ticks are checked only when the
        /// engine wakes, so with no active devices their spacing can stretch to the 1000 ms cycle.
        /// </summary>
        private void ProcessIdentification()
        {
            if (this.IdentifyGroup == Guid.Empty)
            {
                return;
            }
            // A due time of 0 means off; a time still in the future means not yet due.
            if (this.identifyDueMicroseconds == 0L || this.identifyDueMicroseconds > HighResolutionCounter.Microseconds)
            {
                return;
            }
            this.identifyDueMicroseconds = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, (long)(DaliBallastDevice.DefaultRampTimeInMilliseconds / 2));
            this.identifyToggle = !this.identifyToggle;
            if (this.identifyToggle)
            {
                // The recall is queued as an instant command and runs in a later cycle, because
                // this cycle has already drained the instant queue.
                this.RunInstantGroupCommand(new DaliInstantGroupCommand(this.IdentifyGroup, DaliInstantGroupCommand.GroupCommandType.StdRecallMinLevel, 0U, Guid.Empty, false));
                return;
            }
            this.RunInstantGroupCommand(new DaliInstantGroupCommand(this.IdentifyGroup, DaliInstantGroupCommand.GroupCommandType.StdRecallMaxLevel, 0U, Guid.Empty, false));
        }

        /// <summary>
        /// First pass of a rebuild. Each sub-group's current member-in-groups config is saved as
        /// its last one and set to 0. Then, for every line engine, the linked sub-groups on that
        /// line are collected per group by type, one ramping entry with its device count is
        /// recorded per group and type, and the line assigns its group addresses.
        /// </summary>
        private void CollectLineAssignmentInfo(DaliGroupSubGroupManager.AssignmentInfoSet e)
        {
            foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair in this.SubGroups)
            {
                keyValuePair.Value.LastMemberInGroupsConfig = keyValuePair.Value.CurrentMemberInGroupsConfig;
                keyValuePair.Value.CurrentMemberInGroupsConfig = 0U;
            }
            foreach (KeyValuePair<Guid, IDaliLineEngine> line in this.DaliManager.LineEngines)
            {
                // Lines are keyed by engine id; the display name "Line N" is used only by
                // DumpCache.
                DaliGroupSubGroupManager.AssignmentInfoPerLine assignment = new DaliGroupSubGroupManager.AssignmentInfoPerLine(line.Value.Id, "Line " + line.Value.LineNo.ToString());
                e.Lines.Add(assignment.LineId, assignment);
                foreach (KeyValuePair<Guid, DaliGroupCache> group in this.Groups)
                {
                    Guid groupId = group.Value.GroupId;
                    DaliGroupSubGroupManager.AssignmentInfo assigned = new DaliGroupSubGroupManager.AssignmentInfo(groupId, group.Value.DisplayName);
                    foreach (KeyValuePair<Guid, DaliSubGroupCache> sg in this.SubGroups)
                    {
                        if (sg.Value.LineId == assignment.LineId && sg.Value.Links.ContainsKey(groupId))
                        {
                            assigned.AddDevice(sg.Value.SubGroupType, sg.Value.DeviceId, sg.Value.DisplayName, sg.Value.ProtocolType, sg.Value.ShortAddress);
                        }
                    }
                    // Groups with no sub-group on this line get no entry for the line and no
                    // ramping entry.
                    if (assigned.SubGroups.Count > 0)
                    {
                        assignment.Groups.Add(assigned.GroupId, assigned);
                        DaliGroupCache existingGroup;
                        this.Groups.TryGetValue(assigned.GroupId, out existingGroup);
                        if (existingGroup != null)
                        {
                            foreach (KeyValuePair<DaliSubGroupType, DaliGroupSubGroupManager.SubGroupHashByType> j in assigned.SubGroups)
                            {
                                assignment.RampingGroups.Add(new DaliGroupSubGroupManager.RampingGroupInfo(existingGroup, j.Value.SubGroupType, j.Value.Devices.Count));
                            }
                        }
                    }
                }
                // Runs per line after all its groups are collected, because addresses are handed
                // out by comparing device counts across groups.
                assignment.AssignGroupAddresses(this, this.MaxGroupsPerLine);
            }
        }

        /// <summary>
        /// Rebuilds Cache.GroupAssignments from the line assignments. An addressed group and type
        /// pair gets one group address per line; an unaddressed pair gets the short address of each
        /// matching sub-group. Example: three warm-emulation ballasts given group address 2 on a
        /// line are reached by Group 2, and a single ballast at short address 17 by Single 17.
        /// </summary>
        private void BuildGroupDeviceAssignments(DaliGroupSubGroupManager.AssignmentInfoSet e)
        {
            // Clearing first means groups that lost all their sub-groups vanish from the cache and
            // their later commands are dropped.
            this.Cache.Clear();
            foreach (KeyValuePair<Guid, DaliGroupSubGroupManager.AssignmentInfoPerLine> line in e.Lines)
            {
                foreach (KeyValuePair<uint, DaliGroupSubGroupManager.SubGroupHashByType> groupAddress in line.Value.GroupAddresses)
                {
                    GroupDeviceAssignment assignment;
                    if (!this.Cache.GroupAssignments.TryGetValue(groupAddress.Value.GroupId, out assignment))
                    {
                        assignment = new GroupDeviceAssignment(groupAddress.Value.GroupId);
                        this.Cache.GroupAssignments.Add(groupAddress.Value.GroupId, assignment);
                    }
                    DaliGroupSubGroupManager.AssignmentInfo groupInfo;
                    if (line.Value.Groups.TryGetValue(groupAddress.Value.GroupId, out groupInfo))
                    {
                        foreach (KeyValuePair<DaliSubGroupType, DaliGroupSubGroupManager.SubGroupHashByType> subGroup in groupInfo.SubGroups)
                        {
                            // At most one entry matches, because AssignmentInfo keys its
                            // sub-groups by type.
                            if (subGroup.Value.SubGroupType == groupAddress.Value.SubGroupType && subGroup.Value.GroupId == groupAddress.Value.GroupId)
                            {
                                SubGroupDeviceAssignment subGroupAssignment;
                                if (!assignment.SubGroups.TryGetValue(subGroup.Value.SubGroupType, out subGroupAssignment))
                                {
                                    subGroupAssignment = new SubGroupDeviceAssignment(subGroup.Value.SubGroupType);
                                    assignment.SubGroups.Add(subGroup.Value.SubGroupType, subGroupAssignment);
                                }
                                LineDeviceAddresses lineAddresses;
                                if (!subGroupAssignment.Lines.TryGetValue(line.Value.LineId, out lineAddresses))
                                {
                                    lineAddresses = new LineDeviceAddresses(line.Value.LineId);
                                    subGroupAssignment.Lines.Add(line.Value.LineId, lineAddresses);
                                }
                                if (subGroupAssignment.Lines.TryGetValue(line.Value.LineId, out lineAddresses))
                                {
                                    // Every address uses IEC 62386-102, the only protocol
                                    // AddOrUpdateDaliSubGroup2 accepts.
                                    lineAddresses.Addresses.Add(new DaliDeviceAddress(line.Value.LineId, DaliProtocolType.Iec62386_102, DaliAddressType.Group, (byte)groupAddress.Key));
                                }
                            }
                        }
                    }
                }
                // Unaddressed pairs: each member on this line is addressed by its own short
                // address.
                foreach (DaliGroupSubGroupManager.SubGroupHashByType unaddressed in line.Value.UnaddressedSubGroups)
                {
                    GroupDeviceAssignment assignment;
                    if (!this.Cache.GroupAssignments.TryGetValue(unaddressed.GroupId, out assignment))
                    {
                        assignment = new GroupDeviceAssignment(unaddressed.GroupId);
                        this.Cache.GroupAssignments.Add(unaddressed.GroupId, assignment);
                    }
                    foreach (KeyValuePair<Guid, DaliSubGroupCache> subGroup in this.SubGroups)
                    {
                        if (subGroup.Value.SubGroupType == unaddressed.SubGroupType && subGroup.Value.LineId == line.Value.LineId && subGroup.Value.Links.ContainsKey(assignment.GroupId))
                        {
                            SubGroupDeviceAssignment subGroupAssignment;
                            if (!assignment.SubGroups.TryGetValue(subGroup.Value.SubGroupType, out subGroupAssignment))
                            {
                                subGroupAssignment = new SubGroupDeviceAssignment(subGroup.Value.SubGroupType);
                                assignment.SubGroups.Add(subGroup.Value.SubGroupType, subGroupAssignment);
                            }
                            LineDeviceAddresses lineAddresses;
                            if (!subGroupAssignment.Lines.TryGetValue(line.Value.LineId, out lineAddresses))
                            {
                                lineAddresses = new LineDeviceAddresses(line.Value.LineId);
                                subGroupAssignment.Lines.Add(line.Value.LineId, lineAddresses);
                            }
                            lineAddresses.Addresses.Add(new DaliDeviceAddress(line.Value.LineId, DaliProtocolType.Iec62386_102, DaliAddressType.Single, subGroup.Value.ShortAddress));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two distinct groups overlap when they share at least one sub-group; each stores the
        /// other, so the relation is symmetric. Every pair is compared after BuildGroupSubGroupIds
        /// has refreshed the sets.
        /// </summary>
        private void BuildOverlappingGroups()
        {
            this.BuildGroupSubGroupIds();
            foreach (KeyValuePair<Guid, DaliGroupCache> keyValuePair in this.Groups)
            {
                keyValuePair.Value.OverlappingGroups.Clear();
                foreach (KeyValuePair<Guid, DaliGroupCache> keyValuePair2 in this.Groups)
                {
                    if (keyValuePair.Key != keyValuePair2.Key && keyValuePair.Value.SubGroupIds.Overlaps(keyValuePair2.Value.SubGroupIds))
                    {
                        try
                        {
                            keyValuePair.Value.OverlappingGroups.Add(keyValuePair2.Key, keyValuePair2.Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores, for each group, the ids of the sub-groups currently linked to it;
        /// SetDaliSubGroup2Initialized and the overlap check read this snapshot until the next
        /// rebuild.
        /// </summary>
        private void BuildGroupSubGroupIds()
        {
            foreach (KeyValuePair<Guid, DaliGroupCache> keyValuePair in this.Groups)
            {
                HashSet<Guid> hashSet = new HashSet<Guid>();
                foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair2 in this.SubGroups)
                {
                    if (keyValuePair2.Value.Links.ContainsKey(keyValuePair.Key))
                    {
                        try
                        {
                            hashSet.Add(keyValuePair2.Key);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                keyValuePair.Value.SubGroupIds = hashSet;
            }
        }

        /// <summary>
        /// For every sub-group whose HasMemberInGroupsConfigChanged reports a change during this
        /// rebuild, passes the new bitmask for its device and line to DaliManager.
        /// </summary>
        private void PersistChangedMemberBallastsConfig()
        {
            foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair in this.SubGroups)
            {
                if (keyValuePair.Value.HasMemberInGroupsConfigChanged())
                {
                    this.DaliManager.UpdateAvailableBallastConfigMemberInGroups(keyValuePair.Value.LineId, keyValuePair.Value.DeviceId, keyValuePair.Value.CurrentMemberInGroupsConfig);
                }
            }
        }

        /// <summary>
        /// Copies each line's computed bitmasks onto the sub-groups, only for lines that currently
        /// have a line engine; other sub-groups keep the 0 set by CollectLineAssignmentInfo.
        /// </summary>
        private void ApplyMemberInGroupsConfigs(DaliGroupSubGroupManager.AssignmentInfoSet e)
        {
            foreach (KeyValuePair<Guid, DaliGroupSubGroupManager.AssignmentInfoPerLine> keyValuePair in e.Lines)
            {
                if ((DaliLineEngine)this.DaliManager.GetDaliLineEngine(keyValuePair.Key) != null)
                {
                    foreach (KeyValuePair<Guid, uint> keyValuePair2 in keyValuePair.Value.MemberInGroupsConfigs)
                    {
                        if (this.SubGroups.ContainsKey(keyValuePair2.Key))
                        {
                            this.SubGroups[keyValuePair2.Key].CurrentMemberInGroupsConfig = keyValuePair2.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances ramp and simplified-dimming jobs and schedules level polling for the devices in
        /// ActiveGroupDevices. It collects finished groups and devices to refresh, and handles both
        /// lists after the loop.
        /// </summary>
        private void ProcessRampingAndActualLevelPolling()
        {
            List<Guid> finishedGroupIds = new List<Guid>();
            List<DaliBallastDevice> updatedDevices = new List<DaliBallastDevice>();
            foreach (KeyValuePair<Guid, DaliAddressableDeviceBase> keyValuePair in this.ActiveGroupDevices)
            {
                DaliBallastDevice device = (DaliBallastDevice)keyValuePair.Value;
                DaliGroupCache group = this.GetGroup(keyValuePair.Key);
                if (group == null)
                {
                    // A group that no longer exists, or whose job id was set to 0, is dropped.
                    finishedGroupIds.Add(keyValuePair.Key);
                }
                else if (group.ActiveJobId == 0U)
                {
                    finishedGroupIds.Add(keyValuePair.Key);
                }
                else if (group.RampJobDueMicroseconds > 0L && group.RampJobDueMicroseconds < HighResolutionCounter.Microseconds)
                {
                    group.RampJobDueMicroseconds = 0L;
                    // Simulator devices and missing devices are neither ramped nor polled.
                    if (device != null && !device.IsSimulatorDevice)
                    {
                        byte actualLevel;
                        DaliSubGroupCache subGroup = this.GetSubGroup(device.DeviceId);
                        // For a non-emulated reference sub-group the level comes from the cached
                        // luminance; otherwise it is the device's reported actual level.
                        if (subGroup != null && !subGroup.IsEmulated())
                        {
                            actualLevel = DaliGeneric.ConvertArcPercentToByte(device.CurrentDimmingCurve, group.Luminance, false);
                        }
                        else
                        {
                            actualLevel = device.ActualLevel.Value;
                        }
                        byte minLevel = device.MinLevel.Value;
                        byte maxLevel = device.MaxLevel.Value;
                        switch (group.CurrentGroupJob)
                        {
                            // No job: the device only gets a level refresh below.
                            case DaliGroupCache.GroupJob.None:
                                updatedDevices.Add(device);
                                break;
                            case DaliGroupCache.GroupJob.Ramping:
                                switch (group.BrightnessDirection)
                                {
                                    case DaliGroupCache.DimmingDirection.None:
                                        finishedGroupIds.Add(keyValuePair.Key);
                                        updatedDevices.Add(device);
                                        break;
                                    case DaliGroupCache.DimmingDirection.Down:
                                        // Ramping down stops once the level reaches the ballast
                                        // minimum; otherwise another Down is queued and checked
                                        // again in 150 ms. Example: minimum 85 and level 100 give
                                        // another Down, level 85 finishes.
                                        if (actualLevel <= minLevel)
                                        {
                                            finishedGroupIds.Add(keyValuePair.Key);
                                            updatedDevices.Add(device);
                                            group.BrightnessDirection = DaliGroupCache.DimmingDirection.None;
                                        }
                                        else
                                        {
                                            group.RampJobDueMicroseconds = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 150L);
                                            this.RunInstantGroupCommand(new DaliInstantGroupCommand(group.GroupId, DaliInstantGroupCommand.GroupCommandType.StdDown, 0U, Guid.Empty, false));
                                        }
                                        break;
                                    case DaliGroupCache.DimmingDirection.Up:
                                        // Ramping up mirrors the down case against the ballast
                                        // maximum.
                                        if (actualLevel >= maxLevel)
                                        {
                                            finishedGroupIds.Add(keyValuePair.Key);
                                            updatedDevices.Add(device);
                                            group.BrightnessDirection = DaliGroupCache.DimmingDirection.None;
                                        }
                                        else
                                        {
                                            group.RampJobDueMicroseconds = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 150L);
                                            this.RunInstantGroupCommand(new DaliInstantGroupCommand(group.GroupId, DaliInstantGroupCommand.GroupCommandType.StdUp, 0U, Guid.Empty, false));
                                        }
                                        break;
                                }
                                // After the direction step, the cached luminance follows the
                                // device's arc level clamped into its minimum and maximum.
                                byte arcLevel = device.ArcLevel;
                                if (arcLevel < device.MinLevel.Value)
                                {
                                    arcLevel = device.MinLevel.Value;
                                }
                                else if (arcLevel > device.MaxLevel.Value)
                                {
                                    arcLevel = device.MaxLevel.Value;
                                }
                                group.Luminance = DaliGeneric.ConvertArcByteToPercent(device.CurrentDimmingCurve, arcLevel, false);
                                break;
                            case DaliGroupCache.GroupJob.SimplifiedDimming:
                                // Simplified dimming ends at its target time with a final
                                // SetArcValue to the target. Before that it interpolates and
                                // checks again every 500 ms until the target level is reached.
                                if (group.SimplifiedDimmingTargetInMicrosecond <= HighResolutionCounter.Microseconds)
                                {
                                    group.CurrentGroupJob = DaliGroupCache.GroupJob.None;
                                    finishedGroupIds.Add(keyValuePair.Key);
                                    this.RunInstantGroupCommand(new DaliInstantGroupCommand(group.GroupId, DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, (uint)group.RampingTargetLightLevel, Guid.Empty, false));
                                }
                                else
                                {
                                    byte level = DaliGroupSubGroupManager.LocalSimplifiedDimming(group.DimmingCurve, group.SimplifiedDimmingStartInMicrosecond, group.SimplifiedDimmingTargetInMicrosecond, group.SimplifiedDimmingSourceValue, group.RampingTargetLightLevel, group.SimplifiedDimmingSpeed);
                                    if (group.RampingTargetLightLevel != level)
                                    {
                                        group.RampJobDueMicroseconds = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 500L);
                                    }
                                    else
                                    {
                                        group.CurrentGroupJob = DaliGroupCache.GroupJob.None;
                                        finishedGroupIds.Add(keyValuePair.Key);
                                    }
                                    // Only changed levels are sent, so repeated identical
                                    // interpolations cause no bus traffic.
                                    if (group.LastOutputtedSimplifiedDimmingValue != level)
                                    {
                                        group.LastOutputtedSimplifiedDimmingValue = level;
                                        this.RunInstantGroupCommand(new DaliInstantGroupCommand(group.GroupId, DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, (uint)level, Guid.Empty, false));
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // Devices whose job finished or is idle are refreshed: offline devices have their
            // cached arc level enforced, online ones get a lowest-priority read of the actual
            // level.
            foreach (DaliBallastDevice d in updatedDevices)
            {
                d.UpdateWorkerDeviceQueuedCount();
                switch (((DaliAddressableDeviceBase)d).DeviceState)
                {
                    case DaliDeviceState.Offline:
                        d.OnlineIoPort.EnforceCachedValue(d.ArcLevel, DaliHelper.CacheTiming.Extended, true, default(Guid));
                        break;
                    case DaliDeviceState.Online:
                        d.UpdateJobQueue.Enqueue(new DaliDeviceJob(DaliDeviceJob.JobType.Get, DaliDevicePropertyIds.PropIdActualLevel, null, DaliHelper.JobPriority.Lowest, false));
                        break;
                }
            }
            // Removal waits until here because ActiveGroupDevices is being enumerated above.
            foreach (Guid key in finishedGroupIds)
            {
                this.ActiveGroupDevices.Remove(key);
            }
        }

        /// <summary>
        /// Linear interpolation in percent: the start level plus elapsed seconds times the speed,
        /// turned back into an arc byte. Example: a start of 20 % at 10 %/s after 1.5 s gives 35 %.
        /// After the end time the target is returned exactly.
        /// </summary>
        private static byte LocalSimplifiedDimming(DaliBallastDimmingCurveType dimmingCurve, long startTimeInMicroseconds, long endTimeInMicroseconds, byte startValue, byte targetValue, double percentPerSecond)
        {
            if (HighResolutionCounter.Microseconds > endTimeInMicroseconds)
            {
                return targetValue;
            }
            double num = TimeUtils.MicrosToSecondsAsDouble(HighResolutionCounter.Microseconds - startTimeInMicroseconds);
            return DaliGeneric.ConvertArcPercentToByte(dimmingCurve, DaliGeneric.ConvertArcByteToPercent(dimmingCurve, startValue, false) + num * percentPerSecond, false);
        }

        /// <summary>
        /// Passes the ballast's fade rate, dimming curve and limits to the arithmetic below;
        /// without a device the result is 0 %.
        /// </summary>
        private static double CalculateLightLevel(DaliBallastDevice device, double luminance, DaliGroupCache.DimmingDirection direction, bool allowImmediateZeroCrossing)
        {
            if (device != null)
            {
                return DaliGroupSubGroupManager.CalculateLightLevel(luminance, (int)device.FadeRate.Value, direction, device.CurrentDimmingCurve, allowImmediateZeroCrossing, device.MinLevel.Value, device.MaxLevel.Value);
            }
            return 0d;
        }

        /// <summary>
        /// Passes the ballast's dimming curve and limits to the step arithmetic below; without a
        /// device the result is 0 %.
        /// </summary>
        private static double CalculateStepLevel(DaliBallastDevice device, double luminance, DaliGroupCache.DimmingDirection direction, bool allowImmediateZeroCrossing)
        {
            if (device != null)
            {
                return DaliGroupSubGroupManager.CalculateStepLevel(luminance, direction, device.CurrentDimmingCurve, allowImmediateZeroCrossing, device.MinLevel.Value, device.MaxLevel.Value);
            }
            return 0d;
        }

        /// <summary>
        /// Estimates where a 200 ms fade leaves the level. Example: a fade rate worth 45 steps per
        /// second moves 9 arc steps, so arc 100 going down becomes 91. The result is limited to 0
        /// to 254, then the zero-crossing rule applies, then non-zero results are clamped to the
        /// minimum and maximum.
        /// </summary>
        private static double CalculateLightLevel(double luminance, int fadeRate, DaliGroupCache.DimmingDirection direction, DaliBallastDimmingCurveType dimmingCurve, bool allowImmediateZeroCrossing, byte minLevel, byte maxLevel)
        {
            if (direction == DaliGroupCache.DimmingDirection.None)
            {
                return luminance;
            }
            // Integer truncation: rates below 5 steps per second move by 0 steps.
            int num = (int)(DaliGeneric.FadeRateToStepsPerSecond(fadeRate) * 200d / 1000d);
            int num2 = DaliGeneric.ConvertArcPercentToByte(dimmingCurve, luminance, false);
            int num3 = num2;
            switch (direction)
            {
                case DaliGroupCache.DimmingDirection.Down:
                    num3 -= num;
                    break;
                case DaliGroupCache.DimmingDirection.Up:
                    num3 += num;
                    break;
            }
            if (num3 < 0)
            {
                num3 = 0;
            }
            if (num3 >= 255)
            {
                num3 = 254;
            }
            // Without zero crossing, a light that is off stays off and a light that is on stops at
            // arc 1, which is then raised to the minimum. Example: arc 3 going down by 9 with
            // minimum 1 ends at 1.
            if (!allowImmediateZeroCrossing)
            {
                if (num2 == 0 && num3 > 0)
                {
                    num3 = 0;
                }
                if (num2 > 0 && num3 == 0)
                {
                    num3 = 1;
                }
            }
            if (num3 > 0)
            {
                if (num3 < minLevel)
                {
                    num3 = minLevel;
                }
                if (num3 > maxLevel)
                {
                    num3 = maxLevel;
                }
            }
            return DaliGeneric.ConvertArcByteToPercent(dimmingCurve, (byte)num3, false);
        }

        /// <summary>
        /// One arc step instead of a timed fade. Example: from arc 0, OnAndStepUp (zero crossing
        /// allowed) gives 1, raised to the ballast minimum such as 85, whereas StepUp leaves it at
        /// 0.
        /// </summary>
        private static double CalculateStepLevel(double luminance, DaliGroupCache.DimmingDirection direction, DaliBallastDimmingCurveType dimmingCurve, bool allowImmediateZeroCrossing, byte minLevel, byte maxLevel)
        {
            if (direction == DaliGroupCache.DimmingDirection.None)
            {
                return luminance;
            }
            int num = DaliGeneric.ConvertArcPercentToByte(dimmingCurve, luminance, false);
            int num2 = num;
            switch (direction)
            {
                case DaliGroupCache.DimmingDirection.Down:
                    num2--;
                    break;
                case DaliGroupCache.DimmingDirection.Up:
                    num2++;
                    break;
            }
            if (num2 < 0)
            {
                num2 = 0;
            }
            if (num2 >= 255)
            {
                num2 = 254;
            }
            if (!allowImmediateZeroCrossing)
            {
                if (num == 0 && num2 > 0)
                {
                    num2 = 0;
                }
                if (num > 0 && num2 == 0)
                {
                    num2 = 1;
                }
            }
            if (num2 > 0)
            {
                if (num2 < minLevel)
                {
                    num2 = minLevel;
                }
                if (num2 > maxLevel)
                {
                    num2 = maxLevel;
                }
            }
            return DaliGeneric.ConvertArcByteToPercent(dimmingCurve, (byte)num2, false);
        }

        /// <summary>
        /// This and the following Run helpers queue a group-manager command and wake the engine;
        /// called from OnInstantGroupCommand, the command runs later in the same engine cycle.
        /// </summary>
        private void RunToggleOnOffCommand(Guid groupId, Guid referenceBallastId)
        {
            this.groupManagerCommands.Enqueue(new DaliToggleOnOffGroupCommand(this, groupId, referenceBallastId));
            this.SignalEngineWork();
        }

        private void RunFadeUpDownStartCommand(Guid groupId, Guid referenceBallastId, DaliFadeUpDownStartGroupCommand.StartMode startMode)
        {
            this.groupManagerCommands.Enqueue(new DaliFadeUpDownStartGroupCommand(this, groupId, referenceBallastId, startMode));
            this.SignalEngineWork();
        }

        private void RunFadeUpDownStopCommand(Guid groupId, Guid referenceBallastId)
        {
            this.groupManagerCommands.Enqueue(new DaliFadeUpDownStopGroupCommand(this, groupId, referenceBallastId));
            this.SignalEngineWork();
        }

        private void RunRecallLastActiveLevelCommand(Guid groupId, Guid referenceBallastId)
        {
            this.groupManagerCommands.Enqueue(new DaliRecallLastActiveLevelGroupCommand(this, groupId, referenceBallastId));
            this.SignalEngineWork();
        }

        private void RunDirectArcLevelCommand(Guid groupId, Guid referenceBallastId, byte arcLevel, uint daylightHarvestingId)
        {
            this.groupManagerCommands.Enqueue(new DaliDirectArcLevelGroupCommand(this, groupId, referenceBallastId, arcLevel, daylightHarvestingId));
            this.SignalEngineWork();
        }

        private void RunOnGroupCommand(Guid groupId, Guid referenceBallastId)
        {
            this.groupManagerCommands.Enqueue(new DaliOnGroupCommand(this, groupId, referenceBallastId));
            this.SignalEngineWork();
        }

        private void RunRampArcLevelCommand(Guid groupId, Guid referenceBallastId, byte arcLevel, double rampGradient, uint daylightHarvestingId)
        {
            this.groupManagerCommands.Enqueue(new DaliRampArcLevelGroupCommand(this, groupId, referenceBallastId, arcLevel, rampGradient, daylightHarvestingId));
            this.SignalEngineWork();
        }

        private void RunSetDaylightHarvestingIdCommand(Guid groupId, uint daylightHarvestingId)
        {
            this.groupManagerCommands.Enqueue(new DaliSetDaylightHarvestingIdGroupCommand(this, groupId, daylightHarvestingId));
            this.SignalEngineWork();
        }

        /// <summary>
        /// Identification is on only for the given group; false clears it whichever group asked.
        /// </summary>
        private void SetIdentifyGroup(Guid groupId, bool identify)
        {
            this.IdentifyGroup = identify ? groupId : Guid.Empty;
        }

        /// <summary>
        /// Resets the wanted emulation levels, then copies the hue, saturation, luminance and
        /// colour temperature stored in the reference ballast's scene into the group cache, each
        /// only if the scene defines it. An unknown device or a scene number past the ballast's
        /// scene list leaves the values unchanged after the reset.
        /// </summary>
        private void OnGroupGotoScene(Guid groupId, Guid referenceBallastId, byte sceneNo)
        {
            DaliGroupCache daliGroupCache = this.GetGroup(groupId);
            if (daliGroupCache == null)
            {
                return;
            }
            DaliGroupSubGroupManager.ResetWantedLevels(daliGroupCache);
            DaliBallastDevice device = this.GetDevice(referenceBallastId);
            if (device == null)
            {
                return;
            }
            if (sceneNo >= device.Scenes.Count)
            {
                return;
            }
            double hue;
            double saturation;
            double luminance;
            uint kelvin;
            bool hasHue;
            bool hasSaturation;
            bool hasLuminance;
            bool hasKelvin;
            device.GetSceneValues(sceneNo, out hue, out saturation, out luminance, out kelvin, out hasHue, out hasSaturation, out hasLuminance, out hasKelvin);
            if (hasHue)
            {
                daliGroupCache.Hue = hue;
            }
            if (hasSaturation)
            {
                daliGroupCache.Saturation = saturation;
            }
            if (hasLuminance)
            {
                daliGroupCache.Luminance = luminance;
            }
            if (hasKelvin)
            {
                daliGroupCache.ColorTemperatureKelvin = (ushort)kelvin;
            }
        }

        /// <summary>
        /// One group and sub-group type pair on one line, with the number of its devices; the
        /// device count decides which pairs get DALI group addresses.
        /// </summary>
        internal sealed class RampingGroupInfo
        {
            private readonly DaliGroupCache group;
            private readonly DaliSubGroupType subGroupType;
            private int deviceCount;

            public RampingGroupInfo(DaliGroupCache group, DaliSubGroupType subGroupType, int deviceCount)
            {
                this.group = group;
                this.subGroupType = subGroupType;
                this.DeviceCount = deviceCount;
            }

            public DaliGroupCache Group
            {
                get
                {
                    return this.group;
                }
            }

            public DaliSubGroupType SubGroupType
            {
                get
                {
                    return this.subGroupType;
                }
            }

            public Guid GroupId
            {
                get
                {
                    return this.Group.GroupId;
                }
            }

            public int DeviceCount
            {
                get
                {
                    return this.deviceCount;
                }
                set
                {
                    this.deviceCount = value;
                }
            }

            public string DisplayName
            {
                get
                {
                    return this.Group.DisplayName;
                }
            }
        }

        /// <summary>
        /// Copy of a sub-group's addressing data taken while the assignments are collected; used
        /// for dumps.
        /// </summary>
        internal sealed class DeviceInfo
        {
            private readonly DaliSubGroupType subGroupType;
            private readonly Guid deviceId;
            private readonly string displayName;
            private readonly DaliProtocolType protocolType;
            private readonly byte shortAddress;

            public DeviceInfo(DaliSubGroupType subGroupType, Guid deviceId, string displayName, DaliProtocolType protocolType, byte shortAddress)
            {
                this.subGroupType = subGroupType;
                this.deviceId = deviceId;
                this.displayName = displayName;
                this.protocolType = protocolType;
                this.shortAddress = shortAddress;
            }

            public DaliSubGroupType SubGroupType
            {
                get
                {
                    return this.subGroupType;
                }
            }

            public Guid DeviceId
            {
                get
                {
                    return this.deviceId;
                }
            }

            public string DisplayName
            {
                get
                {
                    return this.displayName;
                }
            }

            public DaliProtocolType ProtocolType
            {
                get
                {
                    return this.protocolType;
                }
            }

            public byte ShortAddress
            {
                get
                {
                    return this.shortAddress;
                }
            }
        }

        /// <summary>
        /// Devices of one sub-group type within one group. It is also used with an empty Devices
        /// map as the value of a handed-out group address or an unaddressed entry.
        /// </summary>
        internal sealed class SubGroupHashByType
        {
            public readonly Guid GroupId;
            private readonly DaliSubGroupType subGroupType;
            public Dictionary<Guid, DaliGroupSubGroupManager.DeviceInfo> Devices = new Dictionary<Guid, DaliGroupSubGroupManager.DeviceInfo>();

            public SubGroupHashByType(DaliSubGroupType subGroupType, Guid groupId)
            {
                this.GroupId = groupId;
                this.subGroupType = subGroupType;
            }

            public DaliSubGroupType SubGroupType
            {
                get
                {
                    return this.subGroupType;
                }
            }
        }

        /// <summary>
        /// The sub-groups of one group on one line, split by sub-group type.
        /// </summary>
        internal sealed class AssignmentInfo
        {
            private readonly Guid groupId;
            private readonly string displayName;
            public Dictionary<DaliSubGroupType, DaliGroupSubGroupManager.SubGroupHashByType> SubGroups = new Dictionary<DaliSubGroupType, DaliGroupSubGroupManager.SubGroupHashByType>();

            public AssignmentInfo(Guid groupId, string displayName)
            {
                this.groupId = groupId;
                this.displayName = displayName;
            }

            public Guid GroupId
            {
                get
                {
                    return this.groupId;
                }
            }

            public string DisplayName
            {
                get
                {
                    return this.displayName;
                }
            }

            /// <summary>
            /// Creates the bucket for a type on first use; a device id already present in that
            /// bucket is ignored.
            /// </summary>
            public void AddDevice(DaliSubGroupType subGroupType, Guid deviceId, string displayName, DaliProtocolType protocolType, byte shortAddress)
            {
                DaliGroupSubGroupManager.SubGroupHashByType subGroup;
                if (!this.SubGroups.TryGetValue(subGroupType, out subGroup))
                {
                    subGroup = new DaliGroupSubGroupManager.SubGroupHashByType(subGroupType, this.GroupId);
                    this.SubGroups.Add(subGroupType, subGroup);
                }
                if (!subGroup.Devices.ContainsKey(deviceId))
                {
                    subGroup.Devices.Add(deviceId, new DaliGroupSubGroupManager.DeviceInfo(subGroupType, deviceId, displayName, protocolType, shortAddress));
                }
            }
        }

        /// <summary>
        /// All assignment data for one line: groups, ramping entries, the group addresses handed
        /// out, pairs left unaddressed and each device's member-in-groups bitmask.
        /// </summary>
        internal sealed class AssignmentInfoPerLine
        {
            private readonly Guid lineId;
            private readonly string displayName;
            public readonly Dictionary<Guid, DaliGroupSubGroupManager.AssignmentInfo> Groups = new Dictionary<Guid, DaliGroupSubGroupManager.AssignmentInfo>();
            public readonly List<DaliGroupSubGroupManager.RampingGroupInfo> RampingGroups = new List<DaliGroupSubGroupManager.RampingGroupInfo>();
            public readonly Dictionary<uint, DaliGroupSubGroupManager.SubGroupHashByType> GroupAddresses = new Dictionary<uint, DaliGroupSubGroupManager.SubGroupHashByType>();
            public readonly List<DaliGroupSubGroupManager.SubGroupHashByType> UnaddressedSubGroups = new List<DaliGroupSubGroupManager.SubGroupHashByType>();
            public readonly Dictionary<Guid, uint> MemberInGroupsConfigs = new Dictionary<Guid, uint>();

            public AssignmentInfoPerLine(Guid lineId, string displayName)
            {
                this.lineId = lineId;
                this.displayName = displayName;
            }

            public Guid LineId
            {
                get
                {
                    return this.lineId;
                }
            }

            public string DisplayName
            {
                get
                {
                    return this.displayName;
                }
            }

            /// <summary>
            /// Hands out group addresses from 0 upward, by descending device count with ties broken
            /// by group id, to pairs with more than one device until maxGroups are used. Example:
            /// with maxGroups 16 and 20 pairs of two or more devices, the largest 16 get 0 to 15.
            /// The other four, plus every single-device pair, are addressed one by one.
            /// </summary>
            public void AssignGroupAddresses(DaliGroupSubGroupManager manager, int maxGroups)
            {
                // Cleared first so that a second call on the same line starts from empty lists.
                this.GroupAddresses.Clear();
                this.UnaddressedSubGroups.Clear();
                this.MemberInGroupsConfigs.Clear();
                if (this.RampingGroups.Count > 0)
                {
                    List<DaliGroupSubGroupManager.RampingGroupInfo> sorted = this.RampingGroups.OrderByDescending(r => r.DeviceCount).ThenBy(r => r.GroupId).ToList();
                    uint groupAddress = 0U;
                    foreach (DaliGroupSubGroupManager.RampingGroupInfo info in sorted)
                    {
                        if (groupAddress < maxGroups && info.DeviceCount > 1)
                        {
                            this.GroupAddresses.Add(groupAddress, new DaliGroupSubGroupManager.SubGroupHashByType(info.SubGroupType, info.Group.GroupId));
                            groupAddress++;
                        }
                        else
                        {
                            this.UnaddressedSubGroups.Add(new DaliGroupSubGroupManager.SubGroupHashByType(info.SubGroupType, info.Group.GroupId));
                        }
                    }
                }
                // Runs even when no addresses were handed out, so every sub-group on the line gets
                // an entry, possibly 0.
                this.CollectMemberInGroupsConfigs(manager);
            }

            /// <summary>
            /// Builds each device's bitmask for this line: bit n is set when the device's sub-group
            /// type matches the pair at group address n and the device is linked to that group.
            /// Example: matches at addresses 0 and 3 give 1 + 8 = 9.
            /// </summary>
            private void CollectMemberInGroupsConfigs(DaliGroupSubGroupManager manager)
            {
                foreach (KeyValuePair<Guid, DaliSubGroupCache> keyValuePair in manager.SubGroups)
                {
                    DaliSubGroupCache subGroup = keyValuePair.Value;
                    if (subGroup.LineId == this.LineId)
                    {
                        int config = 0;
                        foreach (KeyValuePair<uint, DaliGroupSubGroupManager.SubGroupHashByType> groupAddress in this.GroupAddresses)
                        {
                            if (keyValuePair.Value.SubGroupType == groupAddress.Value.SubGroupType && subGroup.Links.ContainsKey(groupAddress.Value.GroupId))
                            {
                                config |= 1 << (int)groupAddress.Key;
                            }
                        }
                        this.MemberInGroupsConfigs.Add(subGroup.DeviceId, (uint)config);
                    }
                }
            }
        }

        /// <summary>
        /// Line id mapped to that line's assignment data for one rebuild; it is discarded when
        /// RebuildCache returns.
        /// </summary>
        internal sealed class AssignmentInfoSet
        {
            public Dictionary<Guid, DaliGroupSubGroupManager.AssignmentInfoPerLine> Lines = new Dictionary<Guid, DaliGroupSubGroupManager.AssignmentInfoPerLine>();
        }

        /// <summary>
        /// Selects which RGB component CalculateColorLevel returns for an emulated colour channel.
        /// </summary>
        public enum ColorChannel
        {
            Red = 0,
            Green = 1,
            Blue = 2,
        }

        /// <summary>
        /// The warm channel falls from full at the minimum Kelvin to zero at the maximum; the cold
        /// channel does the opposite.
        /// </summary>
        public enum TemperatureChannel
        {
            Warm = 0,
            Cold = 1,
        }
    }
}
