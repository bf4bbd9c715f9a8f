/*
 * Sends each rendered DMX frame to every configured interface and processor, then finalizes all of
 * them under the same frame number. Dispatch schedules updates on interfaces that have ports,
 * giving each its own row of render universe indices. It schedules all processors with the
 * result's universe ids. FinalizeUpdates then closes the frame, and only after that does the frame
 * counter advance. A missing start-byte array is replaced by one shared empty array.
 */
namespace Torverex.OldRenderEngine.Dmx
{
	using System;

	using Torverex.Base.Protection;
	using Torverex.Devices.Contracts.Internal.eDMX;
	using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

	/// <summary>
	/// The configuration of the dispatcher.
	/// </summary>
	internal sealed class DmxDispatcherConfiguration
	{
		private readonly IDmxProcessor[] _processors;
		private readonly IDmxInterface[] _interfaces;
		/// <summary>
		/// Indexed in step with _interfaces: row i holds the render universe indices passed to
		/// interface i.
		/// </summary>
		private readonly int[][] _renderUniverseIndices;
		private readonly IProtectionService _protectionService = Torverex.Base.IoC.Get<IProtectionService>();
		/// <summary>
		/// Frame number shared by the schedule and finalize calls of one Dispatch. As a uint, it
		/// wraps to 0 after its maximum in the default unchecked context.
		/// </summary>
		private uint _nextDmxFrameNo;

		private static readonly byte[] _emptyStartBytes = new byte[0];

		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="interfaces">The interfaces.</param>
		/// <param name="processors">The processors.</param>
		/// <param name="renderUniverseIndices">The render universe indices.</param>
		internal DmxDispatcherConfiguration(
			IDmxInterface[] interfaces, IDmxProcessor[] processors, int[][] renderUniverseIndices)
		{
			_renderUniverseIndices = renderUniverseIndices;
			_interfaces = interfaces;
			_processors = processors;
			_nextDmxFrameNo = 0;
		}

		/// <summary>
		/// Dispatches the render result.
		/// </summary>
		/// <param name="renderResult">The render result</param>
		/// <param name="outputTime"></param>
		public void Dispatch(DmxRenderResult renderResult, long outputTime)
		{
			var buffers = renderResult.Buffers;
			// When the protection service's license level is below the value compared here, every
			// non-null buffer is zeroed in place before it is handed out, so outputs receive
			// zeros.
			if (buffers != null && (int)_protectionService.LicenseLevel < 0x11)
			{
				for (var i = 0; i < buffers.Length; ++i)
				{
					if (buffers[i] != null)
					{
						System.Array.Clear(buffers[i], 0, buffers[i].Length);
					}
				}
			}
			var interfaceCount = _interfaces.Length;
			for (var i = 0; i < interfaceCount; i++)
			{
				var intface = _interfaces[i];
				// Interfaces without ports are skipped here and again in FinalizeUpdates.
				if (intface.NumPorts > 0)
				{
					intface.ScheduleUpdate(buffers, renderResult.StartBytes ?? _emptyStartBytes, outputTime, _nextDmxFrameNo, _renderUniverseIndices[i]);
				}
			}
			var processorCount = _processors.Length;
			for (var i = 0; i < processorCount; i++)
			{
				_processors[i].ScheduleUpdate(buffers, renderResult.StartBytes ?? _emptyStartBytes, outputTime, _nextDmxFrameNo, renderResult.UniverseIds);
			}
			// Finalization must see the same frame number as the scheduled updates, so the counter
			// is incremented only afterwards.
			FinalizeUpdates(outputTime);
			++_nextDmxFrameNo;
		}

		public void TakeScreenshot(int index)
		{
			var interfaceCount = _interfaces.Length;
			for (var i = 0; i < interfaceCount; i++)
			{
				// Only interfaces that implement ITorverexDmxRdmInterface take the screenshot; the
				// others are passed over.
				var rdmInterface = _interfaces[i] as ITorverexDmxRdmInterface;
				rdmInterface?.TakeScreenshot(index);
			}
		}

		private void FinalizeUpdates(long outputTime)
		{
			var interfaceCount = _interfaces.Length;
			for (var i = 0; i < interfaceCount; i++)
			{
				var intface = _interfaces[i];
				if (intface.NumPorts > 0)
				{
					intface.FinalizeUpdates(outputTime, _nextDmxFrameNo);
				}
			}
			var processorCount = _processors.Length;
			for (var i = 0; i < processorCount; i++)
			{
				_processors[i].FinalizeUpdates(outputTime, _nextDmxFrameNo);
			}
		}
	}
}
