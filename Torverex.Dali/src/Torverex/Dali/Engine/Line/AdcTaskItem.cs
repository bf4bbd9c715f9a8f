using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.OsmInput;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// The device check: every known control gear is asked for its status and actual level; a gear
    /// that stops answering goes offline, one that answers again comes back online. A gear whose
    /// configured group membership differs from its own is added to and removed from the groups
    /// (ADD TO GROUP / REMOVE FROM GROUP) and read back. In cyclic mode the check runs again after
    /// <see cref="CheckIntervalMs"/>. The OSM inputs are read on every run; a changed value is raised
    /// as an input signal.
    /// </summary>
    internal sealed class AdcTaskItem : EngineTaskItemBase
    {
        #region Constants

        public const string ParamCheckMode = "CheckMode";

        public const int CheckIntervalMs = 2000;

        #endregion

        #region Fields

        private long _nextCyclicCheckMicros;

        #endregion

        #region Constructors

        public AdcTaskItem(DaliLineEngine lineEngine)
            : base(lineEngine)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The next cyclic check runs right away.
        /// </summary>
        public void ResetCheck()
        {
            _nextCyclicCheckMicros = 0;
        }

        #endregion

        #region Protected methods

        protected override IEnumerable<DaliTransaction> CreateSteps(TaskParameters parameters)
        {
            foreach (var transaction in PollInputs())
            {
                yield return transaction;
            }

            var mode = GetParameter(ParamCheckMode, PropertyMapper.CheckMode.Full);
            if (mode == PropertyMapper.CheckMode.Cyclic && HighResolutionCounter.Microseconds < _nextCyclicCheckMicros)
                yield break;

            var devices = LineEngine.Devices.DeviceList
                .Where(d => d != null && d.ProtocolType == DaliProtocolType.DaliStandard && d.HasShortAddress)
                .ToList();

            foreach (var device in devices)
            {
                var check = CreateTransaction(new Std1QueryStatus(DaliAddressType.Single, device.ShortAddress),
                    new Std1QueryActualLevel(DaliAddressType.Single, device.ShortAddress));
                check.MaximumRetries = 1;
                yield return check;

                bool online = check.IsAnswered(0);
                var state = online ? DaliDeviceState.Online : DaliDeviceState.Offline;
                if (device.OperationCurrentState != state)
                {
                    device.OperationCurrentState = state;
                    LineEngine.Devices.FireDevicesChanged(online ? DaliDevicesEventArgs.DevicesEventType.Found : DaliDevicesEventArgs.DevicesEventType.Lost, device);
                }

                if (check.TryGetAnswer(1, out byte actualLevel))
                    LineEngine.Devices.SetDeviceValue(device, device.ActualLevel, actualLevel);

                if (!online) continue;

                var configuration = LineEngine.Configs.GetLocalLineDeviceConfiguration(DaliProtocolType.DaliStandard, device.ShortAddress) as LocalDeviceConfiguration;
                if (configuration == null) continue;

                uint configured = configuration.MemberInGroups.Value & 0xFFFF;
                uint current = device.PropObjMemberOfGroups.Value & 0xFFFF;
                if (configured == current)
                {
                    ReportValuesInitialized(device, configuration.DeviceId);
                    continue;
                }

                var groups = CreateTransaction();
                for (byte group = 0; group < 16; group++)
                {
                    uint bit = 1u << group;
                    if ((configured & bit) == (current & bit)) continue;

                    if ((configured & bit) != 0)
                        groups.AddCommand(new Std1AddToGroup(DaliAddressType.Single, device.ShortAddress, group));
                    else
                        groups.AddCommand(new Std1RemoveFromGroup(DaliAddressType.Single, device.ShortAddress, group));
                }

                int queryIndex = groups.Commands.Count;
                groups.AddCommand(new Std1QueryGroups0To7(DaliAddressType.Single, device.ShortAddress));
                groups.AddCommand(new Std1QueryGroups8To15(DaliAddressType.Single, device.ShortAddress));
                yield return groups;

                if (groups.TryGetAnswer(queryIndex, out byte groupsLow) && groups.TryGetAnswer(queryIndex + 1, out byte groupsHigh))
                    device.PropObjMemberOfGroups.Value = (uint)((groupsHigh << 8) | groupsLow);
            }

            _nextCyclicCheckMicros = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, CheckIntervalMs);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads the input value of every online OSM input; a new value is raised as the device's
        /// input signal.
        /// </summary>
        private IEnumerable<DaliTransaction> PollInputs()
        {
            var inputs = LineEngine.Devices.DeviceList
                .Where(d => d != null && d.ProtocolType == DaliProtocolType.SyrovioInput && d.HasShortAddress && d.OperationCurrentState == DaliDeviceState.Online)
                .ToList();

            foreach (var input in inputs)
            {
                var read = CreateTransaction(new OsmQueryChannelInputValueHigh(DaliAddressType.Single, input.ShortAddress, 0),
                    new OsmQueryChannelInputValueLow(DaliAddressType.Single, input.ShortAddress, 0));
                read.MaximumRetries = 1;
                yield return read;

                if (!read.TryGetAnswer(0, out byte high) || !read.TryGetAnswer(1, out byte low)) continue;

                uint value = (uint)((high << 8) | low);
                if (input.InputValue == value) continue;

                input.InputValue = value;
                LineEngine.TriggerDeviceInputSignalEvent(new DaliOsmInputSignalEventArgs(GetSignalType(input.DeviceType), LineEngine.Id, input.DeviceId,
                    input.ShortAddress, (ushort)value, value, 0, 0xFFFF, 16));
            }
        }

        /// <summary>
        /// The gear answers with its configured group membership: its values are initialized, which
        /// is told once (the DALI manager then releases the commands of the gear's groups).
        /// </summary>
        private void ReportValuesInitialized(DaliDevice device, System.Guid deviceId)
        {
            if (device.IsValuesInitialized) return;

            device.IsValuesInitialized = true;
            LineEngine.TriggerDevicePropertyChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.ValueConfirmed,
                LineEngine.Id, LineEngine.LineNo, deviceId, DaliProtocolType.DaliStandard, device.ShortAddress, 255, DaliDevicePropertyIds.PropIdValuesInitialized,
                DaliDevicePropertyIds.PropIdValuesInitialized, DaliDevicePropertyEventArgs.PropertyValueType.Byte, (byte)1, true));
        }

        private static DaliOsmInputSignalEventArgs.InputSignalType GetSignalType(DaliDeviceType deviceType)
        {
            switch (deviceType)
            {
                case DaliDeviceType.OsmButtonSwitchInput:
                    return DaliOsmInputSignalEventArgs.InputSignalType.Button;
                case DaliDeviceType.OsmMotionDetectorInput:
                    return DaliOsmInputSignalEventArgs.InputSignalType.MotionDetector;
                case DaliDeviceType.OsmLightSensorInput:
                    return DaliOsmInputSignalEventArgs.InputSignalType.LightSensor;
                default:
                    return DaliOsmInputSignalEventArgs.InputSignalType.None;
            }
        }

        #endregion
    }
}
