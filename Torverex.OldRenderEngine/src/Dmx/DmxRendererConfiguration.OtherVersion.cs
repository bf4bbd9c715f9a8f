namespace Torverex.OldRenderEngine.Dmx
{
	using System;

	using Torverex.Contracts.Internal.Engine;
	using Torverex.OldRenderEngine.Engine.Core;

	/// <summary>
	/// Stage state detail, which contains all informations about dmx renderers,
	/// who have to render to certain universes.
	/// </summary>
	internal sealed class DmxRendererConfiguration : StageStateDetail
	{
		/// <summary>
		/// Calls each renderer in turn into one result. The key identifies this detail in the stage
		/// state.
		/// </summary>
		public static readonly object TheKey = new object();

		private readonly ChannelDataRenderer[] _renderers;

		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="renderers">The list of all objects which renders in this configuration.</param>
		/// <param name="universes">All universes corresponding to this configuration.</param>
		public DmxRendererConfiguration(
			ChannelDataRenderer[] renderers,
			DmxOutputUniverse[] universes)
			: base(TheKey)
		{
			_renderers = renderers;
			Universes = universes;
			UniverseIds = new Guid[universes.Length];
			for (var i = 0; i < universes.Length; i++)
			{
				// The ids line up with the universes by index, and the processors rely on that
				// order.
				UniverseIds[i] = universes[i].Id;
			}
		}

		/// <summary>
		/// Gets the universes.
		/// </summary>
		/// <value>The universes.</value>
		public DmxOutputUniverse[] Universes { get; }

		/// <summary>
		/// / Gets the universes identifer.
		/// </summary>
		/// <value>The universes identifer.</value>
		public Guid[] UniverseIds { get; }

		/// <summary>
		/// / renders this get into the render result.
		/// </summary>
		/// <param name="result">The result.</param>
		/// <param name="state">The state.</param>
		public void Render(DmxRenderResult result, IStageState state)
		{
			var rendererCount = _renderers.Length;
			// Renderers run in array order, so a later renderer writing the same bytes overwrites
			// an earlier one.
			for (var i = 0; i < rendererCount; ++i)
			{
				_renderers[i].Render(state, result);
			}
		}
	}
}
