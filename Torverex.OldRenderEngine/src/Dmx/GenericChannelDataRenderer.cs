namespace Torverex.OldRenderEngine.Dmx
{
	using System.Collections.Generic;

	using Torverex.Contracts.Internal.Engine;
	using Torverex.Devices.Configuration;
	using Torverex.OldRenderEngine.Engine.Channels;

	/// <summary>
	/// Reads the input of a unverse channel values and lets the converter convert the
	/// channel values to hsv.
	/// </summary>
	/// <typeparam name="TValuetype">The type of the valuetype.</typeparam>
	internal sealed class GenericChannelDataRenderer<TValuetype> : ChannelDataRenderer
	{
		/// <summary>
		/// Renders the channel values stored under this key in the stage state.
		/// </summary>
		public object ChannelValuesKey;

		/// <summary>
		/// Initializes an instance.
		/// </summary>
		/// <param name="universes">The associated universes.</param>
		/// <param name="channelValuesKey"></param>
		/// <param name="functionClass"></param>
		public GenericChannelDataRenderer(IList<DmxOutputUniverse> universes, object channelValuesKey,
		                                  DeviceFunctionClass functionClass)
			: base(functionClass, universes)
		{
			ChannelValuesKey = channelValuesKey;
		}

		/// <summary>
		/// Gets the channel values.
		/// </summary>
		/// <param name="state">The stage state.</param>
		/// <returns>The channel values.</returns>
		protected override object GetChannelValues(IStageState state)
		{
			// Null when the stage state holds no values of this type under the key.
			return (state.FindDetail(ChannelValuesKey) as ChannelsValues<TValuetype>)?.Values;
		}
	}
}
