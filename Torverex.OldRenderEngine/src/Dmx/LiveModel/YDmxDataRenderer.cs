/*
 * Merges a list of function indices with each function's DMX channel layout and colour profile
 * into flat destination ID and offset arrays. For each function, a column of (profile index, DMX
 * offset) pairs is built from the channels whose type is a profile output channel, sorted by
 * profile index. Columns are cached per pair of mapping and profile objects within one merge call.
 * A function with no DMX mapping, no colour profile or no matching channel adds nothing and makes
 * the result false.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Rendering.Data;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
  static class YDmxDataRenderer
  {
    /// <summary>
    /// The arrays defines mapping from source (prescriptor keys) to destination (dmx channel IDs)
    /// </summary>
    /// <param name="final_dstChannelIDs">The (dst channel id), 1st level index</param>
    /// <param name="final_dstChannelOffsets">The (dst channel offset) 2st level index</param>
    /// <returns>True if every function could be mapped, otherwise false</returns>
    public static bool MergeChannelMapping(
      IDeviceFunction[] funcs,
      int[] managerChannelIDs,
      int[]dstChannelIDs,
      int[] dstChannelOffsets,
      out int[] final_dstChannelIDs,
      out int[] final_dstChannelOffsets)
    {
      // A fresh cache per call, so tables are shared only between functions in this call that have
      // the same mapping and profile objects.
      ChannelIDRow row = new ChannelIDRow();
      var tmpDstChannelIDs = new List<int>(512);
      var tmpDstChannelOffsets = new List<int>(512);
      int sucesses = 0;

      for (int mngrChannelIdx = 0; mngrChannelIdx < managerChannelIDs.Length; ++mngrChannelIdx)
      {
        ColorChannelIDColumn[] column;

        // Entries index funcs. dstChannelIDs is read at the loop position but dstChannelOffsets at
        // the function index, so the two arrays are laid out differently.
        int funcId = managerChannelIDs[mngrChannelIdx];

        // try iterate column
        if ((column = GetDmxColumn(funcs[funcId], row)) != null)
        {
          int dstId = dstChannelOffsets[funcId];
          // Example: for funcId 2 with column [(0, 1), (2, 0)], dstChannelIDs[k] = 10 and
          // dstChannelOffsets[2] = 100, this adds IDs 10 and 12 with offsets 101 and 100.
          int srcId = dstChannelIDs[mngrChannelIdx];

          for (int row_i = 0; row_i < column.Length; ++row_i)
          {
            var pair = column[row_i];

            tmpDstChannelIDs.Add(srcId + pair.ColorValueIID);
            tmpDstChannelOffsets.Add(dstId + pair.DmxChannelOffset);
          }

          ++sucesses;
        }
      }

      final_dstChannelIDs = tmpDstChannelIDs.ToArray();
      final_dstChannelOffsets = tmpDstChannelOffsets.ToArray();

      // True only when every entry produced a column; entries that did are added even when the
      // result is false.
      return sucesses == managerChannelIDs.Length;
    }

    /// <summary>
    /// One pair: the index of a colour channel in the profile and the DMX offset of the channel
    /// carrying it.
    /// </summary>
    private struct ColorChannelIDColumn
    {
      public readonly int ColorValueIID;
      public readonly int DmxChannelOffset;

      public ColorChannelIDColumn(int colorValueIID, int dmxChannelOffset)
      {
        ColorValueIID = colorValueIID;
        DmxChannelOffset = dmxChannelOffset;
      }
    }

    /// <summary>
    /// Tables are matched by reference identity of both the mapping and the profile, using a linear
    /// search.
    /// </summary>
    private sealed class ChannelIDRow
    {
      private readonly List<Table> m_Defaults = new List<Table>();

      #region Public Members
      public ColorChannelIDColumn[] GetColumn(DmxChannelMapping dmxMapping, ColorProfile colorProfile)
      {
        var matchdef = new { mapping = dmxMapping, colorprofile = colorProfile };
        var existingdef = m_Defaults.Find(a => ReferenceEquals(a.Mapping, matchdef.mapping) && ReferenceEquals(a.ColorProfile, matchdef.colorprofile));

        if (existingdef == null)
        {
          existingdef = new Table(dmxMapping, colorProfile);
          m_Defaults.Add(existingdef);
        }

        // Null when the mapping has no channel of any profile output type, and the caller treats
        // that as no column.
        return existingdef.DefaultsTable;
      }
      #endregion
    }

    private sealed class Table
    {
      public readonly DmxChannelMapping Mapping;
      public readonly ColorProfile ColorProfile;
      public readonly ColorChannelIDColumn[] DefaultsTable;

      public Table(DmxChannelMapping dmxMapping, ColorProfile colorProfile)
      {
        // The list of [channelType, offset] of all dmxMapping channel definitions matched the color processing requirements
        var selectionVals = new List<int>(colorProfile.NumChannels);
        var selectionOfs = new List<int>(dmxMapping.Channels.Count);

        for (int dmx_chanIdx = 0, chanCount = dmxMapping.Channels.Count; dmx_chanIdx < chanCount; ++dmx_chanIdx)
        {
          var mappingEntry = dmxMapping.Channels[dmx_chanIdx];
          int colorChannelIdx = colorProfile.OutputChannels.IndexOf(mappingEntry.ChannelType);

          if (colorChannelIdx >= 0)
          {
            selectionVals.Add(colorChannelIdx);
            selectionOfs.Add(mappingEntry.Offset);
          }
        }

        ColorChannelIDColumn[] iidsTable = null;

        if (selectionVals.Count > 0)
        {
          // sort the selections by color channel ID: we need to fill them as they would be in the color profile (by their IID's)
          int[] k0 = selectionVals.ToArray();
          int[] k1 = selectionOfs.ToArray();

          // Sorts the offsets together with their profile indices. Example: output channels [a, b,
          // c] and mapping channels c at 0, a at 1 and d at 2 select (2, 0) and (0, 1), which sort
          // to [(0, 1), (2, 0)]; d is dropped.
          System.Array.Sort(k0, k1);

          // setup output
          iidsTable = new ColorChannelIDColumn[selectionVals.Count];
          for (int i = 0; i < iidsTable.Length; ++i)
          {
            iidsTable[i] = new ColorChannelIDColumn(k0[i], k1[i]);
          }
        }

        Mapping = dmxMapping;
        ColorProfile = colorProfile;
        DefaultsTable = iidsTable;
      }
    }

    private static ColorProfile GetColorProfile(IDeviceFunction func)
    {
      var desc = func.Descriptor.FunctionChannelDescriptor;

      // Null when the descriptor's channel descriptor is not a ProfiledDeviceFunctionDescriptor.
      return (desc as ProfiledDeviceFunctionDescriptor)?.ColorProfile;
    }

    private static DmxChannelMapping GetDmxChannels(IDeviceFunction func)
    {
      return func.Descriptor.ValueDataAddressMapping as DmxChannelMapping;
    }

    /// <summary>
    /// Needs both a DmxChannelMapping and a colour profile; returns null otherwise.
    /// </summary>
    private static ColorChannelIDColumn[] GetDmxColumn(IDeviceFunction func, ChannelIDRow row)
    {
      var dmx = GetDmxChannels(func);

      if (dmx != null)
      {
        ColorProfile profile = GetColorProfile(func);

        if (profile != null)
        {
          return row.GetColumn(dmx, profile);
        }
      }
      return null;
    }

  }
}
