/*
 * Builds a static test pattern that shows each tile's orientation. Every channel already in the
 * dictionary gets the background colour, then on each tile device a seed function at 2D position
 * (0, 0) is added in white, and the functions that GetUnselectedChannelsInUniverse reports are
 * added in the outline colour. All the work happens once in PreparePatternRenderer, and
 * PrepareFrame leaves the channel data unchanged per frame. GetOrAdd files every added entry under
 * its function's class.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Scripting.Compatibility;
using Torverex.Devices.Interfaces.Dmx.Topology;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    public sealed class TileOrientationPatternRenderer : TestPatternRenderer
    {
        private static readonly ProPhotoColor TileOutline = new ProPhotoColor(24, 24, 96);
        private static readonly ProPhotoColor Background = new ProPhotoColor(32, 32, 32);
        private static readonly ProPhotoColor Highlight = ProPhotoColors.White;

        public static readonly TileOrientationPatternRenderer Instance = new TileOrientationPatternRenderer();

        public TileOrientationPatternRenderer() { }

        public override void PrepareFrame(long outputTime, Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
        { }


        protected override void PreparePatternRenderer(Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
        {
            foreach (var deviceFunctionClass in channelsDictionary.Keys)
            {
                FillChannels(channelsDictionary[deviceFunctionClass], Background);
            }

            HashSet<ISystemDevice> systemDevices = new HashSet<ISystemDevice>();

            foreach (List<TestPatternChannelData> testPatternChannels in channelsDictionary.Values)
            {
                foreach (TestPatternChannelData testPatternChannelData in testPatternChannels)
                {
                    ISystemDevice device = testPatternChannelData.Channel.BusInterface.Device;
                    if (IsTile(device))
                    {
                        // The HashSet keeps each tile device once even when many of its channels
                        // are present.
                        systemDevices.Add(device);
                    }
                }
            }

            foreach (IDeviceFunction functionSeed in GetFixtureSeeds(systemDevices))
            {
                TestPatternChannelData testPatternChannel = GetOrAdd(channelsDictionary, functionSeed);
                testPatternChannel.Color = Highlight;
            }

            HashSet<IDeviceFunction> unselectedChannels;
            GetUnselectedChannelsInUniverse(channelsDictionary, out unselectedChannels);

            List<TestPatternChannelData> outlineChannels = new List<TestPatternChannelData>();
            foreach (IDeviceFunction functionSeed in unselectedChannels)
            {
                TestPatternChannelData testPatternChannel = GetOrAdd(channelsDictionary, functionSeed);
                outlineChannels.Add(testPatternChannel);
            }

            FillChannels(outlineChannels, TileOutline);
        }

        private static TestPatternChannelData GetOrAdd(Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary, IDeviceFunction functionSeed)
        {
            IDeviceFunctionClass deviceFunctionClass = functionSeed.Descriptor.Type.FunctionClass;

            List<TestPatternChannelData> testPatternChannels;

            // The list for the function class is created when missing, but a new entry is always
            // appended; an existing entry for the same function is not looked up.
            if (!channelsDictionary.TryGetValue(deviceFunctionClass, out testPatternChannels))
            {
                testPatternChannels = new List<TestPatternChannelData>();
                channelsDictionary.Add(deviceFunctionClass, testPatternChannels);
            }

            TestPatternChannelData testPatternChannel = new TestPatternChannelData(functionSeed);
            testPatternChannels.Add(testPatternChannel);
            return testPatternChannel;
        }

        private static ICollection<IDeviceFunction> GetFixtureSeeds(IEnumerable<ISystemDevice> systemDevices)
        {
            List<IDeviceFunction> functions = new List<IDeviceFunction>();
            foreach (ISystemDevice systemDevice in systemDevices)
            {
                foreach (IBusInterface busInterface in systemDevice.BusInterfaces)
                {
                    // Only DMX slave bus interfaces are searched for seeds.
                    if (busInterface.Type == DmxSlaveBusInterface.Type)
                    {
                        foreach (IDeviceFunction function in busInterface.Functions)
                        {
                            IDeviceFunction2DMapping mapping = function.Descriptor.Mapping2D;
                            // double.Epsilon is the smallest positive double, so this accepts only
                            // coordinates that are exactly zero.
                            if (System.Math.Abs(mapping.PosX) < double.Epsilon &&
                                System.Math.Abs(mapping.PosY) < double.Epsilon)
                            {
                                functions.Add(function);
                                // At most one seed per bus interface: the first function mapped at
                                // the origin.
                                break;
                            }
                        }
                    }
                }
            }

            return functions;
        }
    }
}
