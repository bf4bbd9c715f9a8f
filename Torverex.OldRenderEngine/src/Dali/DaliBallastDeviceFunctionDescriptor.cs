using Torverex.OldRenderEngine.Internal;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Contracts.Internal.Rendering;
using System;

namespace Torverex.OldRenderEngine.Dali
{
    /// <summary>
    /// Describes the dali ballast device function that can be subscribed to a channel to control the values
    /// of a dali ballast or input device.
    /// </summary>
    public sealed class DaliBallastDeviceFunctionDescriptor : DeviceFunctionChannelDescriptor
    {
        #region Readonly Data Types

        /// <summary>
        /// Defines the function type for the native dali ballast device function.
        /// </summary>
        public readonly DeviceFunctionType Type;

        /// <summary>
        /// Gets the intensity channel type used along with the color temperature channel.
        /// </summary>
        public readonly ChannelType IntensityChannel;

        #endregion

        #region Construction

        /// <summary>
        /// Initialize a new instance of the <see cref="DaliBallastDeviceFunctionDescriptor"/> class.
        /// </summary>
        public DaliBallastDeviceFunctionDescriptor()
        {
            // The bus interface ties this function to DALI line input hardware, and the single
            // value channel is the intensity channel used alongside colour temperature.
            Type = new DeviceFunctionType(StringTable.Get(4211), DaliBallastFuncSpec.Class, DaliLineInputBusInterface.Type);
            IntensityChannel = DaliTypes.SingleValueChannel;
        }

        #endregion
    }
}
