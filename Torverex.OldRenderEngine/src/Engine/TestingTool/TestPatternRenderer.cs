/*
 * Turns a selection of DMX universes and devices into groups of channel data keyed by function
 * class, then drives a time-based test pattern over them. InitPatternRenderer resolves each
 * selected item to DMX slave functions, groups them by function class, and lets
 * PreparePatternRenderer set the starting colors, which are black by default. Each RenderPattern
 * call passes the time elapsed since the first rendered frame to the subclass's PrepareFrame,
 * which sets the colors. It then hands each group to the channel renderer for that class. Until
 * InitPatternRenderer has produced a group, RenderPattern does nothing.
 */
namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Devices.Contracts.Internal.Configuration;
    using Devices.Contracts.Internal.Configuration.Attributes;
    using Devices.Interfaces.Dmx.Topology;
    using Contracts.Internal.Engine;
    using Scripting.Compatibility;

    public abstract class TestPatternRenderer : ITestPatternRenderer
    {
        /// <summary>
        /// Rebuilt by each InitPatternRenderer call. A function reached twice through the
        /// selection, such as a fixture selected both directly and through its universe, gets two
        /// entries in its group.
        /// </summary>
        private readonly Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> _channelsDictionary = new Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>>();
        private readonly List<TestChannelDataRenderer> _testingToolChannelRenderer = new List<TestChannelDataRenderer>();
        /// <summary>
        /// Output time of the first frame after initialization; zero means it is not yet captured.
        /// </summary>
        private long _startTime;

        protected TestPatternRenderer() { }

        /// <summary>
        /// Each call returns a new read-only wrapper over the live list, so later
        /// InitPatternRenderer calls show through it.
        /// </summary>
        public ReadOnlyCollection<TestChannelDataRenderer> ChannelRenderers => new ReadOnlyCollection<TestChannelDataRenderer>(_testingToolChannelRenderer);

        public virtual bool IsSupported(IAttributedElement item)
        {
            if (item == null) return false;

            // A device qualifies with either a DMX slave or a DMX master interface, and a bus only
            // if it is a DMX bus. The as-casts yield null for other types, and each check rejects
            // null.
            return IsFixture(item as ISystemDevice) || IsUniverse(item as IBus) || IsBrisaBexler(item as ISystemDevice);
        }

        public void RenderPattern(IStageState stageState)
        {
            try
            {
                if (_channelsDictionary.Count > 0)
                {
                    long currentTime = stageState.OutputTime;

                    // The first frame after InitPatternRenderer fixes the start, so PrepareFrame
                    // sees 0 on that frame and 40 on a later frame whose output time is 40 higher.
                    if (_startTime == 0)
                        _startTime = currentTime;

                    PrepareFrame(currentTime - _startTime, _channelsDictionary);

                    foreach (IDeviceFunctionClass deviceClass in _channelsDictionary.Keys)
                    {
                        // Renderers are matched to a group by reference on the function class. The
                        // first match renders and the search stops, and a group with no matching
                        // renderer is not rendered.
                        for (int i = 0; i < _testingToolChannelRenderer.Count; i++)
                        {
                            TestChannelDataRenderer testingToolChannelRenderer = _testingToolChannelRenderer[i];

                            if (ReferenceEquals(testingToolChannelRenderer.FunctionClass, deviceClass))
                            {
                                testingToolChannelRenderer.Render(stageState, _channelsDictionary[deviceClass]);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public virtual void InitPatternRenderer(ICollection<IAttributedElement> selectedItems, ICollection<TestChannelDataRenderer> renderers)
        {
            // Clearing first makes each call replace all groups, renderers and the start time
            // rather than add to them.
            _channelsDictionary.Clear();
            _testingToolChannelRenderer.Clear();
            _testingToolChannelRenderer.AddRange(renderers);
            _startTime = 0;
            

            Dictionary<IAttributedElement, List<IDeviceFunction>> channelFunctionMap = new Dictionary<IAttributedElement, List<IDeviceFunction>>();

            foreach (IAttributedElement selectedItem in selectedItems)
            {
                List<IDeviceFunction> channelList = new List<IDeviceFunction>();

                // A bus is expanded to the fixtures on it. A device is expanded to its own
                // functions or, if it has a DMX master interface, to the fixtures on the buses it
                // drives. Other element types produce an empty list and are dropped below.
                if (selectedItem is IBus)
                    CheckAndAddFixtures(selectedItem as IBus, channelList);
                else if (selectedItem is ISystemDevice)
                    CheckAndAddFixtures(selectedItem as ISystemDevice, channelList);

                if (channelList.Count > 0)
                    channelFunctionMap.Add(selectedItem, channelList);
            }

            // Flattens the per-item lists into the class groups. Each function is wrapped in a new
            // TestPatternChannelData whose color stays unset until PreparePatternRenderer runs.
            foreach (IAttributedElement pair in channelFunctionMap.Keys)
                foreach (IDeviceFunction deviceFunction in channelFunctionMap[pair])
                {
                    IDeviceFunctionClass functionClass = deviceFunction.Descriptor.Type.FunctionClass;
                    if (!_channelsDictionary.TryGetValue(functionClass, out List<TestPatternChannelData> channels))
                    {
                        channels = new List<TestPatternChannelData>();
                        _channelsDictionary.Add(functionClass, channels);
                    }

                    channels.Add(new TestPatternChannelData(deviceFunction));
                }

            PreparePatternRenderer(_channelsDictionary);
        }

        protected virtual void PreparePatternRenderer(Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
        {
            foreach (IDeviceFunctionClass key in channelsDictionary.Keys)
                FillChannels(channelsDictionary[key], ProPhotoColors.Black);
        }

        public abstract void PrepareFrame(long outputTime, Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary);

        /// <summary>
        /// True when any bus interface of the device is a DMX slave interface, with the type
        /// compared by reference.
        /// </summary>
        protected bool IsFixture(ISystemDevice device)
        {
            if (device == null)
            {
                return false;
            }
            IList<IBusInterface> busInterfaces = device.BusInterfaces;
            for (int i = 0, count = busInterfaces.Count; i < count; i++)
                if (ReferenceEquals(busInterfaces[i].Type, DmxSlaveBusInterface.Type))
                    return true;
            return false;
        }

        /// <summary>
        /// Only the first DMX slave interface counts: three functions on it give true and a single
        /// function gives false, whatever later slave interfaces hold.
        /// </summary>
        protected bool IsTile(ISystemDevice device)
        {
            if (!IsFixture(device))
            {
                return false;
            }
            IList<IBusInterface> busInterfaces = device.BusInterfaces;
            for (int i = 0, count = busInterfaces.Count; i < count; i++)
            {
                IBusInterface busInterface = busInterfaces[i];
                if (ReferenceEquals(busInterface.Type, DmxSlaveBusInterface.Type))
                {
                    return busInterface.Functions.Count > 1;
                }
            }

            return false;
        }

        protected bool IsBrisaBexler(ISystemDevice device)
        {
            if (device == null)
            {
                return false;
            }
            IList<IBusInterface> busInterfaces = device.BusInterfaces;
            for (int i = 0, count = busInterfaces.Count; i < count; i++)
            {
                if (ReferenceEquals(busInterfaces[i].Type, DmxMasterBusInterface.Type))
                {
                    return true;
                }
            }

            return false;
        }

        protected bool IsUniverse(IBus bus)
        {
            if (bus == null)
            {
                return false;
            }
            return ReferenceEquals(bus.Type, DmxBus.Type);
        }

        protected void FillChannels(ICollection<TestPatternChannelData> channels, ProPhotoColor color)
        {
            if (channels != null)
            {
                foreach (TestPatternChannelData channel in channels)
                    channel.Color = color;
            }
        }

        /// <summary>
        /// A device with a DMX master interface contributes the fixtures on every DMX bus its
        /// master interfaces connect to, not its own slave functions. Unconnected master interfaces
        /// and non-DMX buses are skipped. Any other device contributes its own slave functions.
        /// </summary>
        protected void CheckAndAddFixtures(ISystemDevice device, ICollection<IDeviceFunction> deviceFunctions)
        {
            if (device != null)
            {


                if (IsBrisaBexler(device))
                {
                    IList<IBusInterface> busInterfaces = device.BusInterfaces;
                    for (int i = 0, count = busInterfaces.Count; i < count; i++)
                    {
                        IBusInterface busInterface = busInterfaces[i];
                        if (ReferenceEquals(busInterface.Type, DmxMasterBusInterface.Type))
                        {
                            IBus bus = busInterface.BusConnection?.Bus;
                            if (bus != null && ReferenceEquals(bus.Type, DmxBus.Type))
                            {
                                CheckAndAddFixtures(bus, deviceFunctions);
                            }
                        }
                    }
                }
                else
                    AddFixture(device, deviceFunctions);
            }
        }

        // Iterate universe to find all fixtures
        protected void CheckAndAddFixtures(IBus bus, ICollection<IDeviceFunction> deviceFunctions)
        {
            if (bus != null && IsUniverse(bus))
            {
                // Fixtures are the devices holding the DMX bus's slave role. A bus without that
                // role, or a role entry with no device, adds nothing.
                IBusRole fixturesRole = bus.GetRole(DmxBus.SlaveRole);

                if (fixturesRole != null)
                    foreach (var device in fixturesRole.Devices)
                    {
                        var systemDevice = device.Device;

                        if (systemDevice != null)
                            AddFixture(systemDevice, deviceFunctions);
                    }
            }
        }

        /// <summary>
        /// Appends the functions of every DMX slave interface on the fixture, in interface order,
        /// without checking for entries already in the collection.
        /// </summary>
        protected void AddFixture(ISystemDevice fixture, ICollection<IDeviceFunction> deviceFunctions)
        {
            if (fixture == null)
                return;

            IList<IBusInterface> busInterfaces = fixture.BusInterfaces;
            for (int i = 0, count = busInterfaces.Count; i < count; i++)
            {
                IBusInterface busInterface = busInterfaces[i];
                if (ReferenceEquals(busInterface.Type, DmxSlaveBusInterface.Type))
                    foreach (IDeviceFunction deviceFunction in busInterface.Functions)
                        deviceFunctions.Add(deviceFunction);
            }
        }

        /// <summary>
        /// For each function-class group, collects every channel of the universes its channels sit
        /// on. The subtraction after all groups removes every selected channel. Each
        /// channel triggers a full universe scan, and the HashSet collapses the repeats.
        /// </summary>
        protected void GetUnselectedChannelsInUniverse(Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary, out HashSet<IDeviceFunction> unselectedChannels)
        {
            unselectedChannels = new HashSet<IDeviceFunction>();

            foreach (List<TestPatternChannelData> value in channelsDictionary.Values)
            {
                foreach (TestPatternChannelData testPatternChannelData in value)
                {
                    // A channel whose bus interface has no bus connection contributes no universe.
                    IBusRole parentRole = testPatternChannelData.Channel.BusInterface.BusConnection;

                    if (parentRole != null)
                        CheckAndAddFixtures(parentRole.Bus, unselectedChannels);
                }

            }

            // The subtraction runs after all universes are collected, so a selected channel in one
            // group is removed even when another group's universe scan added it.
            foreach (List<TestPatternChannelData> value in channelsDictionary.Values)
                unselectedChannels.ExceptWith(value.Select(channel => channel.Channel));
        }
    }
}
