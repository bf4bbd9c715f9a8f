using System.Collections.Generic;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
	/// <summary>Defines values channel data rendered.</summary>
	public abstract class TestChannelDataRenderer
	{
		#region Fields - Instance

		/// <summary>Key for <see cref="ChannelsValues{T}.Values"/>.</summary>
		public object ChannelValuesKey;
        private readonly IDeviceFunctionClass _functionClass;

		#endregion

		#region Methods - Instance

		/// <summary>Renders specified channels into specified state.</summary>
		/// <param name="state">Where to render channel data.</param>
		/// <param name="channelValues">Channel data.</param>
		public abstract void Render(IStageState state, IList<TestPatternChannelData> channelValues);

		/// <summary>
		/// Returns the value array behind ChannelValuesKey in the given state, or null when the
		/// state holds none of the expected type.
		/// </summary>
		protected abstract object GetChannelValues(IStageState state);

		protected TestChannelDataRenderer(IDeviceFunctionClass functionClass, object channelValuesKey)
		{
			ChannelValuesKey = channelValuesKey;
			_functionClass = functionClass;
		}

		#endregion

		#region Properties - Instance

		/// <summary>Identifies class of functions to update.</summary>
		public IDeviceFunctionClass FunctionClass => _functionClass;

		#endregion
	}
}
