/*
 * Holds DALI-wide shared objects: a ballast device function descriptor, a single-value channel
 * type, and TypeCollection, the ballast type plus the light sensor, button and PIR input types,
 * all built once in the static constructor.
 */
#region using

using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Rendering.Data;

#endregion

namespace Torverex.OldRenderEngine.Dali
{
    /// <summary>
    /// Class for managing DALI device types
    /// </summary>
    public static class DaliTypes 
    {
        public static readonly List<ISystemDeviceType> TypeCollection;
        public static readonly ChannelType SingleValueChannel;
        public static DaliBallastDeviceFunctionDescriptor DaliBallastDescriptor;

        static DaliTypes()
        {
            DaliBallastDescriptor = new DaliBallastDeviceFunctionDescriptor();

            SingleValueChannel = new ChannelType("Single Channel");
            // Reading the DaliInputTypes fields triggers that class's static initialization first;
            // DaliInvalidInput is not in this list.
            TypeCollection = new List<ISystemDeviceType>
                                 {
                                     DaliBallastType.DaliBallast,
                                     DaliInputTypes.DaliLightSensor,
                                     DaliInputTypes.DaliButton,
                                     DaliInputTypes.DaliPir
                                 };
        }
    }
}
