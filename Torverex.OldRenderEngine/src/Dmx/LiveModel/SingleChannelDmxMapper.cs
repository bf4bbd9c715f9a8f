using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Data;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
  /// <summary>
  /// Creates a mapping of single channels instead of device function output
  /// to DMX address.
  /// </summary>
  internal static class SingleChannelDmxMapper
  {
    /// <summary>
    /// Pairs the index within the colour profile output channels with the byte offset within the
    /// fixture's DMX footprint.
    /// </summary>
    private struct OffsetMapping
    {
      /// <summary>Offset byte offset into DMX data for a channel.</summary>
      public readonly int ChannelOffset;
      /// <summary>Offset into the value buffer index for a channel.</summary>
      public readonly int DmxOffset;

      /// <summary>Initializes a new instance of the <see cref="OffsetMapping" /> struct.</summary>
      /// <param name="channelOffset">A byte offset for a given channel.</param>
      /// <param name="dmxOffset">A byte index into the value buffer for a given channel.</param>
      public OffsetMapping(int channelOffset, int dmxOffset)
      {
        ChannelOffset = channelOffset;
        DmxOffset = dmxOffset;
      }
    }

    private class OffsetCache
    {
      private readonly List<OffsetCacheEntry> _cachedEntries = new List<OffsetCacheEntry>();

      public OffsetMapping[] GetOffsetMapping(DmxChannelMapping addressMapping, ColorProfile colorProfile)
      {
        // Lookup is by reference identity, so equal but distinct mapping or profile objects get
        // separate entries. The linear search suits the small number of distinct pairs expected
        // per call.
        var entry = _cachedEntries.Find(e => ReferenceEquals(e.AddressMapping, addressMapping) && ReferenceEquals(e.ColorProfile, colorProfile));

        if (entry == null)
        {
          entry = new OffsetCacheEntry(addressMapping, colorProfile);
          _cachedEntries.Add(entry);
        }

        return entry.Offsets;
      }
    }

    private class OffsetCacheEntry
    {
      public readonly DmxChannelMapping AddressMapping;
      public readonly ColorProfile ColorProfile;
      public readonly OffsetMapping[] Offsets;

      public OffsetCacheEntry(DmxChannelMapping addressMapping, ColorProfile colorProfile)
      {
        var functionOffsets = new List<int>(colorProfile.NumChannels);
        var dmxOffsets = new List<int>(addressMapping.Channels.Count);

        // Keeps only DMX channels whose type appears in the profile output channels; channels the
        // profile lacks are dropped. For example, a mapping with Red, Green, Blue and Strobe,
        // against an RGB profile, keeps three.
        for (int i = 0, c = addressMapping.Channels.Count; i < c; ++i)
        {
          var channelMapping = addressMapping.Channels[i];
          //--channel mapping can have more channels than the fixture
          var channelIndex = colorProfile.OutputChannels.IndexOf(channelMapping.ChannelType);
          if (channelIndex >= 0)
          {
            functionOffsets.Add(channelIndex);
            dmxOffsets.Add(channelMapping.Offset);
          }
        }

        // Offsets stay null when no channel matched, and callers treat that function as unmapped.
        OffsetMapping[] offsets = null;
        if (functionOffsets.Count > 0)
        {
          var functionChannels = functionOffsets.ToArray();
          var dmxData = dmxOffsets.ToArray();

          // Sorts by profile channel index and reorders the DMX offsets in step, so the entries
          // follow value buffer order. Mapping Blue@0 and Red@2 with profile order R,G,B gives
          // (0,2),(2,0).
          Array.Sort(functionChannels, dmxData);

          offsets = new OffsetMapping[functionOffsets.Count];
          for (var i = 0; i < offsets.Length; ++i)
          {
            offsets[i] = new OffsetMapping(functionChannels[i], dmxData[i]);
          }
        }

        AddressMapping = addressMapping;
        ColorProfile = colorProfile;
        Offsets = offsets;

      }
    }

    /// <summary>Tries to create the DMX mapping.</summary>
    /// <param name="funcs">The function channel configuration for mapped devices.</param>
    /// <param name="mappingFor">Indices of the functions to map.</param>
    /// <param name="channelStartAddresses">Channel base index mapped for a function.</param>
    /// <param name="dmxStartAddresses">DMX base offset for data mapping for a function.</param>
    /// <param name="channelIds">Indices into the channel value buffer.</param>
    /// <param name="dmxChannelIds">Indices into the DMX data.</param>
    /// <returns>True if all functions are actually mapped.</returns>
    public static bool CreateMapping(
        IDeviceFunction[] funcs,
        int[] mappingFor,
        int[] channelStartAddresses,
        int[] dmxStartAddresses,
        out int[] channelIds,
        out int[] dmxChannelIds)
    {
      // The cache lives for one call only, so functions sharing a mapping and profile reuse one
      // table here.
      var offsetCache = new OffsetCache();

      // Initial capacity of 512 matches one DMX universe's slot count; the lists grow beyond it if
      // needed.
      var channelIdList = new List<int>(512);
      var dmxChannelIdList = new List<int>(512);

      int numChannelsMapped = 0;

      for (int i = 0; i < mappingFor.Length; ++i)
      {
        var functionIndex = mappingFor[i];
        var offsets = GetDmxOffsets(funcs[functionIndex], offsetCache);

        if (offsets != null)
        {
          // The DMX start address is indexed by function index, but the channel start address is
          // indexed by position in mappingFor; the two arrays follow different layouts.
          var dmxStartAddress = dmxStartAddresses[functionIndex];
          var channelStartAddress = channelStartAddresses[i];

          for (int j = 0; j < offsets.Length; ++j)
          {
            var offset = offsets[j];

            // Each output pair links a value buffer index to an absolute DMX byte index. With a
            // channel start of 10, a DMX start of 100 and offset (2,0), this gives 12 and 100.
            channelIdList.Add(channelStartAddress + offset.ChannelOffset);
            dmxChannelIdList.Add(dmxStartAddress + offset.DmxOffset);
          }
          // Counts functions, not channels, for comparison with mappingFor.Length.
          numChannelsMapped++;
        }
      }

      channelIds = channelIdList.ToArray();
      dmxChannelIds = dmxChannelIdList.ToArray();
      // Partial results are still returned through the out arrays when some functions had no
      // mapping or profile.
      return numChannelsMapped == mappingFor.Length;
    }

    private static OffsetMapping[] GetDmxOffsets(IDeviceFunction deviceFunction, OffsetCache offsetCache)
    {
      var addressMapping = GetAddressMapping(deviceFunction);
      // ReferenceEquals avoids any overloaded equality on the mapping type.
      if (!ReferenceEquals(addressMapping, null))
      {
        var colorProfile = GetColorProfile(deviceFunction);
        if (colorProfile != null)
        {
          return offsetCache.GetOffsetMapping(addressMapping, colorProfile);
        }
      }
      return null;
    }

    private static ColorProfile GetColorProfile(IDeviceFunction deviceFunction)
    {
      // Only profiled descriptors carry a colour profile; any other kind returns null.
      return (deviceFunction.Descriptor.FunctionChannelDescriptor as ProfiledDeviceFunctionDescriptor)?.ColorProfile;
    }

    private static DmxChannelMapping GetAddressMapping(IDeviceFunction deviceFunction)
    {
      return deviceFunction.Descriptor.ValueDataAddressMapping as DmxChannelMapping;
    }
  }
}
