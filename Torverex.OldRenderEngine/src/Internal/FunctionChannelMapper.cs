/*
 * Turns a set of device functions into two parallel flat arrays: positions in a value buffer and
 * the DMX addresses those values go to. Each requested function must supply, through its
 * descriptor, both a DMX channel mapping and a color profile. The channel types they share give
 * (value index, DMX offset) pairs. A cache that lives for one call builds these pairs once per
 * mapping and profile, and the pairs are then shifted by per-function offsets.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Data;

namespace Torverex.OldRenderEngine.Internal
{
  internal static class FunctionChannelMapper
  {
    /// <summary>
    /// Returns true only when every requested function produced pairs. A function lacking a
    /// mapping, a profile or any shared channel type is skipped, and the output arrays still hold
    /// the mapped ones, aligned entry by entry. An empty functionIndices gives empty arrays and
    /// true.
    /// </summary>
    public static bool TryMapChannels(
      DeviceFunction[] functions,
      int[] functionIndices,
      int[] valueOffsets,
      int[] dmxOffsets,
      out int[] valueIndices,
      out int[] dmxAddresses)
    {
      FunctionChannelMapper.MappingCache cache = new FunctionChannelMapper.MappingCache();
      List<int> valueList = new List<int>(512);
      List<int> dmxList = new List<int>(512);
      int mappedCount = 0;
      for (int index = 0; index < functionIndices.Length; ++index)
      {
        int functionIndex = functionIndices[index];
        FunctionChannelMapper.ChannelPair[] pairs = FunctionChannelMapper.GetPairs(functions[functionIndex], cache);
        if (pairs != null)
        {
          // valueOffsets is indexed by position in functionIndices, while dmxOffsets is indexed by
          // the function index itself.
          int dmxOffset = dmxOffsets[functionIndex];
          int valueOffset = valueOffsets[index];
          for (int pairIndex = 0; pairIndex < pairs.Length; ++pairIndex)
          {
            FunctionChannelMapper.ChannelPair pair = pairs[pairIndex];
            // Example: pairs (0,1) and (2,0) with valueOffset 10 and dmxOffset 100 add values 10
            // and 12 and addresses 101 and 100.
            valueList.Add(valueOffset + pair.ValueIndex);
            dmxList.Add(dmxOffset + pair.DmxOffset);
          }
          ++mappedCount;
        }
      }
      valueIndices = valueList.ToArray();
      dmxAddresses = dmxList.ToArray();
      return mappedCount == functionIndices.Length;
    }

    /// <summary>
    /// Returns null when the descriptor lacks either object, or when the cached entry found no
    /// shared channel types.
    /// </summary>
    private static FunctionChannelMapper.ChannelPair[] GetPairs(DeviceFunction function, FunctionChannelMapper.MappingCache cache)
    {
      DmxChannelMapping mapping = FunctionChannelMapper.GetChannelMapping(function);
      if (mapping != null)
      {
        ColorProfile profile = FunctionChannelMapper.GetColorProfile(function);
        if (profile != null)
          return cache.GetPairs(mapping, profile);
      }
      return null;
    }

    private static ColorProfile GetColorProfile(DeviceFunction function)
    {
      // Null when the channel descriptor is not a ProfiledDeviceFunctionDescriptor.
      return ((object) function.Descriptor.FunctionChannelDescriptor as ProfiledDeviceFunctionDescriptor)?.ColorProfile;
    }

    private static DmxChannelMapping GetChannelMapping(DeviceFunction function)
    {
      return (object) function.Descriptor.ValueDataAddressMapping as DmxChannelMapping;
    }

    /// <summary>
    /// Links one position in the profile's output channels to an offset that is added to the
    /// function's DMX offset.
    /// </summary>
    private struct ChannelPair
    {
      public readonly int ValueIndex;
      public readonly int DmxOffset;

      public ChannelPair(int b, int g)
      {
        this.ValueIndex = b;
        this.DmxOffset = g;
      }
    }

    private sealed class MappingCache
    {
      private readonly List<FunctionChannelMapper.MappingEntry> entries = new List<FunctionChannelMapper.MappingEntry>();

      /// <summary>
      /// Searches linearly for an entry whose mapping and profile both compare equal with ==. On a
      /// miss it builds and stores the pairs, so later functions sharing both objects reuse them.
      /// </summary>
      public FunctionChannelMapper.ChannelPair[] GetPairs(DmxChannelMapping b, ColorProfile g)
      {
        FunctionChannelMapper.MappingCache.EntryMatcher r = new FunctionChannelMapper.MappingCache.EntryMatcher();
        r.Mapping = b;
        r.Profile = g;
        FunctionChannelMapper.MappingEntry x = this.entries.Find(new System.Predicate<FunctionChannelMapper.MappingEntry>(r.Matches));
        if (x == null)
        {
          x = new FunctionChannelMapper.MappingEntry(r.Mapping, r.Profile);
          this.entries.Add(x);
        }
        return x.Pairs;
      }

      private sealed class EntryMatcher
      {
        public DmxChannelMapping Mapping;
        public ColorProfile Profile;

        internal bool Matches(FunctionChannelMapper.MappingEntry b)
        {
          return b.Mapping == Mapping && b.Profile == Profile;
        }
      }
    }

    private sealed class MappingEntry
    {
      public readonly DmxChannelMapping Mapping;
      public readonly ColorProfile Profile;
      public readonly FunctionChannelMapper.ChannelPair[] Pairs;

      /// <summary>
      /// Each mapping channel whose type appears in the profile's OutputChannels gives a pair, and
      /// channels of other types are dropped. IndexOf takes the first matching position. Pairs
      /// stays null when nothing matched.
      /// </summary>
      public MappingEntry(DmxChannelMapping b, ColorProfile g)
      {
        List<int> r = new List<int>(g.NumChannels);
        List<int> x = new List<int>(b.Channels.Count);
        int index1 = 0;
        for (int count = b.Channels.Count; index1 < count; ++index1)
        {
          DmxChannelMappingDescriptor channel = b.Channels[index1];
          int index2 = g.OutputChannels.IndexOf(channel.ChannelType);
          if (index2 >= 0)
          {
            r.Add(index2);
            x.Add(channel.Offset);
          }
        }
        FunctionChannelMapper.ChannelPair[] pairArray = null;
        if (r.Count > 0)
        {
          int[] array1 = r.ToArray();
          int[] array2 = x.ToArray();
          // Sorts the value indices ascending and moves each DMX offset with its index. Example:
          // outputs Red, Green, Blue and mapping Blue at 0, Red at 1 give r [2,0] and x [0,1],
          // sorted to pairs (0,1) and (2,0).
          System.Array.Sort<int, int>(array1, array2);
          pairArray = new FunctionChannelMapper.ChannelPair[r.Count];
          for (int index = 0; index < pairArray.Length; ++index)
            pairArray[index] = new FunctionChannelMapper.ChannelPair(array1[index], array2[index]);
        }
        this.Mapping = b;
        this.Profile = g;
        this.Pairs = pairArray;
      }
    }
  }
}
