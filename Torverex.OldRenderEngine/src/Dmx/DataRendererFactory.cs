using Torverex.Devices.Configuration;
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
    /// <summary>
    /// Base class for factories generating implementations of <see cref="ChannelDataRenderer"/>-derived types
    /// </summary>
    public abstract class DataRendererFactory
    {
        private readonly DeviceFunctionClass functionClass;

        protected DataRendererFactory(DeviceFunctionClass funcClass) { this.functionClass = funcClass; }

        /// <summary>
        /// Creates an instance of <see cref="ChannelDataRenderer"/> to use to handle the specified
        /// output mapping information.
        /// </summary>
        /// <param name="universes">The set of outputs and their rendering information to handle,
        /// for a single class of device functions.</param>
        /// <param name="key">The cache key to share this renderer among multiple consumers/owners.</param>
        /// <returns>An instance of <see cref="ChannelDataRenderer"/>-derived type handling the
        /// specified output mapping information.</returns>
        public abstract ChannelDataRenderer Create(List<DmxOutputUniverse> universes, Object key);

        /// <summary>
        /// Gets the <see cref="Torverex.Devices.Configuration.DeviceFunctionClass"/> this factory
        /// generates implementations for.
        /// </summary>
        public DeviceFunctionClass FunctionClass { get { return functionClass; } }
    }
}
