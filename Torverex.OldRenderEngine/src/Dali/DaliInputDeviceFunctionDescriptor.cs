using Torverex.OldRenderEngine.Internal;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dali.Faders;
using System;

namespace Torverex.OldRenderEngine.Dali
{
    /// <summary>
    /// Describes the dali input device function that can be subscribed to a channel to control the values
    /// of the dali input.
    /// </summary>
    internal sealed class DaliInputDeviceFunctionDescriptor : DeviceFunctionChannelDescriptor
    {
        #region Fields

        /// <summary>
        /// Defines the function type for the native dali input device function.
        /// </summary>
        public static readonly DeviceFunctionType Type;

        #endregion

        #region Construction

        /// <summary>
        /// Initialize the static instance of the <see cref="DaliInputDeviceFunctionDescriptor"/> class.
        /// </summary>
        static DaliInputDeviceFunctionDescriptor()
        {
            // Uses the same DALI line input bus interface as the ballast function but a separate
            // fader specification, so input devices are rendered through DaliOsmInputFuncSpec.
            Type = new DeviceFunctionType(StringTable.Get(4236), DaliOsmInputFuncSpec.Class, DaliLineInputBusInterface.Type);
        }

        #endregion
    }
}
