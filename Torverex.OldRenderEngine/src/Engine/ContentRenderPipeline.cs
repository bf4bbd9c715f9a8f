/*
 * Builds a named rendering pipeline from a process-wide list of channel manager factories, so
 * factories must be registered before a pipeline is constructed. The constructor creates one
 * channels manager per factory and a sequencer over all of them, registers these with the engine,
 * then creates one live manager per factory. Each live manager sits at the same array position as
 * its channels manager. GetLiveModelChannelsManager later finds a live manager by value type and
 * function class. Because the factory list is static, clearing or registering factories changes
 * only pipelines built afterwards.
 */
using System;
using System.Collections.Generic;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Engine
{
	public class ContentRenderPipeline
	{
		#region Fields - Instance

		/// <summary>
		/// Shared by all pipelines; registration order fixes the order of channels managers and
		/// live managers in every pipeline built later.
		/// </summary>
		private static readonly List<ChannelManagerFactory> _factories = new List<ChannelManagerFactory>();

		private readonly string _name;
		private readonly Torverex.OldRenderEngine.Sequencer.Engine.Sequencer _sequencer;
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<ChannelsManager> _channelsManagers;
		//what gets updated
		private readonly IEngineModuleConfigUpdater[] _liveManagers;

		#endregion
		#region Constructors - Instance

		/// <summary>
		/// Example: with two registered factories, two channels managers and two live managers are
		/// created, and the engine gets three modules: the two channels managers, then the
		/// sequencer.
		/// </summary>
		public ContentRenderPipeline(string name, EngineCore engine)
		{
			var channelsManagers = new ChannelsManager[_factories.Count];
			for(var i = 0; i < channelsManagers.Length; i++)
			{
				var channelsManager = _factories[i].CreateChannelManager(name);
				channelsManagers[i] = channelsManager;
			}
			var sequencer = new Torverex.OldRenderEngine.Sequencer.Engine.Sequencer(name + ".Sequencer", channelsManagers);
			for(var i2 = 0; i2 < channelsManagers.Length; i2++)
			{
				engine.RegisterEngineModule(channelsManagers[i2]);
			}
			engine.RegisterEngineModule(sequencer);
			var liveManagers = new IEngineModuleConfigUpdater[_factories.Count];
			for(var i3 = 0; i3 < liveManagers.Length; i3++)
			{
				// Index i3 pairs each live manager with the channels manager made by the same
				// factory, so both arrays line up by factory position.
				var manager = _factories[i3].CreateLiveManager(channelsManagers[i3]);
				engine.ModuleUpdateCoordinator.Register(manager);
				liveManagers[i3] = manager;
			}
			_name = name;
			_sequencer = sequencer;
			_liveManagers = liveManagers;
			_channelsManagers = Array.AsReadOnly(channelsManagers);
		}

		#endregion
		#region Properties - Instance

		/// <summary>Sequencer</summary>
		public Torverex.OldRenderEngine.Sequencer.Engine.Sequencer Sequencer => _sequencer;
		/// <summary>Channel managers of this pipeline.</summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<ChannelsManager> ChannelsManagers => _channelsManagers;
		public string Name => _name;

		#endregion
		#region Methods - Instance

		/// <summary>
		/// Linear scan that returns the first live manager whose runtime type matches the value
		/// type and whose function class equals channelClass by reference; returns null when none
		/// matches, as when no factory for that class was registered before this pipeline was
		/// built.
		/// </summary>
		public LiveModelChannelsManager<TValueType> GetLiveModelChannelsManager<TValueType>(IDeviceFunctionClass channelClass)
		{
			for(var i = 0; i < _liveManagers.Length; i++)
			{
				if((_liveManagers[i] is LiveModelChannelsManager<TValueType> lmcm) && (channelClass == lmcm.SpecsManager.FunctionClass))
					return lmcm;
			}
			return null;
		}
			
		#endregion
		#region Methods - Static

		public static void ClearChannelManagerFactories()
		{
			_factories.Clear();
		}

		public static void RegisterChannelManagerFactory(ChannelManagerFactory factory)
		{
			if(factory == null)
				throw new ArgumentNullException("factory");
			var functionClass = factory.SpecsManager.FunctionClass;
			// Throws InvalidOperationException for the same instance and ArgumentException for
			// another factory with an equal function class, so each function class has at most one
			// factory.
			for(int i = 0, count = _factories.Count; i < count; i++)
			{
				ChannelManagerFactory item = _factories[i];
				if(factory == item)
					throw new InvalidOperationException("Specified already registered.");
				if(item.SpecsManager.FunctionClass == functionClass)
					throw new ArgumentException("Specified class already registered: " + functionClass.Name, "factory");
			}
			_factories.Add(factory);
		}

		#endregion
	}
}
