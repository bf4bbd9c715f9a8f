/*
 * Sends one rendered DMX frame to a fixed set of output interfaces and processors. Dispatch first
 * zeroes the frame buffers when the license level is below full. It then schedules the frame on
 * every interface that has ports and on every processor, and finalizes them in the same order.
 * Only after that does it advance the frame counter that all these calls share. Interfaces get a
 * per-port universe index map built for this snapshot, while processors get the frame's universe
 * ids.
 */
using System;
using A;
using Torverex.Devices.Contracts.Internal.eDMX;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Base;
using Torverex.Base.Protection;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class DmxDispatchSnapshot
  {
    /// <summary>
    /// Parallel to _universeIndices: entry j of that array is the port-to-universe map for
    /// _interfaces[j].
    /// </summary>
    private readonly IDmxInterface[] _interfaces;
    private readonly IDmxProcessor[] _processors; // dmx processors
    private readonly int[][] _universeIndices; // for each interface: for each output: index of the universe that is mapped onto this output
    /// <summary>
    /// Both the schedule calls and the finalize calls of one Dispatch receive the same value, and
    /// it is incremented only afterwards; the first frame is numbered 0.
    /// </summary>
    private uint _frameCounter;
    /// <summary>
    /// Resolved through IoC when the snapshot is constructed; its LicenseLevel is read on every
    /// Dispatch.
    /// </summary>
    private readonly EY _licenseInfo = IoC.Get<EY>();

    internal DmxDispatchSnapshot(IDmxInterface[] interfaces, IDmxProcessor[] processors, int[][] universeIndices)
    {
      _universeIndices = universeIndices;
      _interfaces = interfaces;
      _processors = processors;
      _frameCounter = 0u;
    }

    private static readonly byte[] EmptyStartBytes = new byte[0];

    public void Dispatch(DmxRenderResult outputData, long outputTime)
    {
      byte[][] buffers = outputData.Buffers;
      // Below FullLicense, every non-null buffer in the render result is cleared in place.
      // Interfaces and processors still receive frames, but with all channel bytes at zero.
      if (buffers != null && _licenseInfo.LicenseLevel < LicenseLevel.FullLicense)
      {
        for (int i = 0; i < buffers.Length; i++)
        {
          if (buffers[i] != null)
          {
            Array.Clear(buffers[i], 0, buffers[i].Length);
          }
        }
      }

      for (int j = 0; j < _interfaces.Length; j++)
      {
        IDmxInterface dmxInterface = _interfaces[j];
        if (dmxInterface.NumPorts > 0)
        {
          // A missing StartBytes array is replaced with one shared empty array, so receivers never
          // get null there.
          dmxInterface.ScheduleUpdate(buffers, outputData.StartBytes ?? EmptyStartBytes, outputTime, _frameCounter, _universeIndices[j]);
        }
      }

      for (int k = 0; k < _processors.Length; k++)
      {
        // Processors get no index map; they receive the render result's universe ids alongside the
        // buffers.
        _processors[k].ScheduleUpdate(buffers, outputData.StartBytes ?? EmptyStartBytes, outputTime, _frameCounter, outputData.UniverseIds);
      }

      // Finalization starts only after every interface and processor has been scheduled for this
      // frame, and uses the same frame counter value.
      FinalizeUpdates(outputTime);
      _frameCounter++;
    }

    /// <summary>
    /// Only interfaces that implement ITorverexDmxRdmInterface take screenshots; all others are
    /// ignored.
    /// </summary>
    public void TakeScreenshot(int index)
    {
      IDmxInterface[] array = _interfaces;
      foreach (IDmxInterface dmxInterface in array)
      {
        if (dmxInterface is ITorverexDmxRdmInterface torverexDmxRdmInterface)
        {
          torverexDmxRdmInterface.TakeScreenshot(index);
        }
      }
    }

    private void FinalizeUpdates(long outputTime)
    {
      for (int i = 0; i < _interfaces.Length; i++)
      {
        IDmxInterface dmxInterface = _interfaces[i];
        if (dmxInterface.NumPorts > 0)
        {
          dmxInterface.FinalizeUpdates(outputTime, _frameCounter);
        }
      }

      for (int j = 0; j < _processors.Length; j++)
      {
        _processors[j].FinalizeUpdates(outputTime, _frameCounter);
      }
    }
  }
}
