namespace Torverex.OldRenderEngine.Dmx
{
	using System;

	using Torverex.OldRenderEngine.Engine.Core;

	/// <summary>
	/// Stage state detail for dmx output.
	/// </summary>
	internal sealed class DmxRenderResult : StageStateDetail
	{
		public static readonly object TheKey = new object();

		/// <summary>
		/// Creates and initializes the DMX buffers.
		/// </summary>
		/// <param name="renderConfig">The render configuration, which is read only - can be used by nested renders.</param>
		public DmxRenderResult(DmxRendererConfiguration renderConfig)
			: base(TheKey)
		{
			UniverseIds = renderConfig.UniverseIds;
			var universes = renderConfig.Universes;
			var universeCount = universes.Length;
			// With no universes both Buffers and StartBytes stay null, and readers must allow for
			// that.
			if (universeCount > 0)
			{
				Buffers = new byte[universeCount][];
				StartBytes = new byte[universeCount];
				for (var i = 0; i < universeCount; i++)
				{
					// Each buffer is sized to its own universe's length.
					Buffers[i] = new byte[universes[i].Length];
					StartBytes[i] = 0;
				}
			}
		}

		/// <summary>
		/// DMX data of all output universes.
		/// </summary>
		public byte[][] Buffers { get; }

		/// <summary>
		/// Start bytes of corresponding dmx buffers.
		/// </summary>
		public byte[] StartBytes { get; }

		/// <summary>
		/// / DMX data of all output universes.
		/// </summary>
		public Guid[] UniverseIds { get; }

		/// <summary>
		/// Resets all the DMX buffers.
		/// </summary>
		public void Init()
		{
			if (Buffers != null)
			{
				for (var i = 0; i < Buffers.Length; i++)
				{
					var buffer = Buffers[i];
					// Reset before each render so stale values are cleared; start bytes return to
					// 0.
					System.Array.Clear(buffer, 0, buffer.Length);
					StartBytes[i] = 0;
				}
			}
		}
	}
}
