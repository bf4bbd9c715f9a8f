using System;
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Engine
{
    /// <summary>
    /// Factory for channel managers. 
    /// </summary>
    /// <remarks>
    /// This class tries to minimize the amount of data you have to type for the dependency injection in EngineMain.
    /// </remarks>
    public abstract class ChannelManagerFactory
    {
        private readonly ChannelSpecsManager _specsManager;

        /// <summary>
        /// Creates a new channel manager.
        /// Usually devices and other channels will be manually added to the channel manager.
        /// </summary>
        /// <returns>A blank channel manager with no associated devices or channels.</returns>
        public abstract ChannelsManager CreateChannelManager(string prefix);

        /// <summary>
        /// Creates the liveManager associated with the specific type of channel.
        /// </summary>
        /// <param name="channelManager">The channel manager that the liveManager will manage configuration of.</param>
        /// <returns>The liveManager associated with the specific type of channel.</returns>
        public abstract IEngineModuleConfigUpdater CreateLiveManager(EngineModule channelManager);

        /// <summary>
        /// Returns the channel specification manager associated with the channel spec type.
        /// </summary>
        /// <returns>The channel specification manager associated with the channel spec type.</returns>
        public ChannelSpecsManager SpecsManager
        {
            get { return _specsManager; }
        }

        /// <summary>
        /// Creates a new ChannelManagerFactory.
        /// </summary>
        /// <param name="specManager">The channel specification manager to use.</param>
        /// <param name="channelClass">The type of the channel spec and channel.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        protected ChannelManagerFactory(ChannelSpecsManager specManager, DeviceFunctionClass channelClass)
        {
            // Both arguments are checked before their function classes are compared, so a null
            // argument never reaches the member access.
            if (specManager == null)
            {
                throw new ArgumentNullException("specManager");
            }

            if (ReferenceEquals(channelClass, null))
            {
                throw new ArgumentNullException("channelClass");
            }

            // The function classes are compared by reference, so an equal but separate
            // DeviceFunctionClass instance is rejected.
            if (!ReferenceEquals(specManager.FunctionClass, channelClass))
                throw new ArgumentException("Channel spec should have the same device function class.");

            // Only the specs manager is stored; the channel class is used for this check alone and
            // is not kept.
            _specsManager = specManager;
        }
    }
}
