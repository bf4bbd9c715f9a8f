/*
 * Registers a DALI line input function on a system device type. A static function type ties the
 * DaliOsmInputFuncSpec class to the DALI line input bus interface. AddDaliInputFunction creates
 * that bus interface with the device-address attribute and adds a function built from a new
 * DaliAddressDescriptor, the given channel descriptor and a fixed 2D mapping. It then replaces the
 * device type's layout descriptor.
 */
using System;
using Torverex.Contracts.Internal;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Dali;
using Torverex.OldRenderEngine.Dali;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine
{
    internal sealed class DaliInputChannelDescriptor : DeviceFunctionChannelDescriptor
    {
        public static readonly DeviceFunctionType FunctionType;

        #region Construction/Destruction
        /// <summary>
        /// Built once before the class is first used, so every descriptor instance shares the same
        /// FunctionType.
        /// </summary>
        static DaliInputChannelDescriptor()
        {
            FunctionType = new DeviceFunctionType(
                OYE.H(365),
                DaliOsmInputFuncSpec.Class,
                DaliLineInputBusInterface.Type,
                null,
                null);
        }

        public DaliInputChannelDescriptor()
        {
        }
        #endregion
    }

    internal static class DaliInputDeviceSetup
    {
        public static void AddDaliInputFunction(SystemDeviceType deviceType, DeviceFunctionType functionType, DeviceFunctionChannelDescriptor channelDescriptor)
        {
            deviceType.CreateBusInterface(
                DaliLineInputBusInterface.Type,
                OYE.H(9399),
                new[] {functionType.FunctionClass},
                new[] {DaliLineInputBusInterface.AttributeDeviceAddress},
                OYE.H(9408))
                .CreateFunction(
                    OYE.H(9501),
                    functionType,
                    new DaliAddressDescriptor(),
                    null,
                    channelDescriptor,
                    new DeviceFunction2DMapping(
                        0,
                        0,
                        250d,
                        250d,
                        0,
                        0));
            SystemDeviceType systemDeviceType = deviceType;
            Boolean flag;

            // The flag is true when either the manufacturer or the name contains the OYE.H(6426)
            // text, and it becomes the tenth LayoutDescriptor argument.
            if (!deviceType.Manufacturer.Contains(OYE.H(6426)) && !systemDeviceType.Name.Contains(OYE.H(6426)))
            {
                flag = false;
            }
            else
            {
                flag = true;
            }

            // Assigned on the same object as deviceType, replacing any layout descriptor set
            // earlier.
            systemDeviceType.LayoutDescriptor
                = new LayoutDescriptor(
                    1,
                    1,
                    1,
                    250d,
                    250d,
                    100d,
                    250d,
                    250d,
                    100d,
                    flag,
                    false);
        }
    }
}
