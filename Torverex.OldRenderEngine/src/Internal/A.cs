/*
 * Holds small render-engine helpers: two renderers that read per-channel values from stage state,
 * two color-conversion details keyed by their own objects, a per-channel-type function descriptor
 * cache, a byte fader function type, and a mapper from color-profiled device functions to value
 * and output channel indices. Both renderers look up ChannelsValues by ValuesKey on each call and
 * return null when the detail is missing or holds another element type. The RGB renderer also
 * needs a ProPhotoColorConversion detail from the same state. ColorChannelMapper.TryMapChannels
 * walks functions in functionIndices order and reuses sorted channel pairs through a cache that
 * lives for one call.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Internal {
	internal sealed class RgbChannelDataRenderer : ChannelDataRenderer {
		public object ValuesKey;
		public RgbChannelDataRenderer(IList<DmxOutputUniverse> universes, object valuesKey) : base(RgbFaderFuncSpec.Class, universes) {
			this.ValuesKey = valuesKey;
		}
		protected override object GetChannelValues(IStageState state) {
			ChannelsValues<Torverex.Scripting.Compatibility.ProPhotoColor> channelsValues = state.FindDetail(this.ValuesKey) as ChannelsValues<Torverex.Scripting.Compatibility.ProPhotoColor>;
			if (channelsValues != null) {
				Torverex.Scripting.Compatibility.ProPhotoColor[] values = channelsValues.Values;
				ProPhotoColorConversion conversion = state.FindDetail(ProPhotoColorConversion.DetailKey) as ProPhotoColorConversion;
				// Returns the conversion's ChannelData rather than the raw values, so output is
				// always converted; a missing conversion detail or a failed TryConvert yields
				// null.
				if (values != null && conversion != null && conversion.TryConvert(values)) {
					return conversion.ChannelData;
				}
			}
			return null;
		}
	}
	internal sealed class IntensityChannelDataRenderer : ChannelDataRenderer {
		public object ValuesKey;
		public IntensityChannelDataRenderer(IList<DmxOutputUniverse> universes, object valuesKey) : base(IntensityFaderFuncSpec.Class, universes) {
			this.ValuesKey = valuesKey;
		}
		protected override object GetChannelValues(IStageState state) {
			// Intensity values are returned as stored, with no conversion step.
			ChannelsValues<Torverex.Scripting.Compatibility.HdrIntensity> channelsValues = state.FindDetail(this.ValuesKey) as ChannelsValues<Torverex.Scripting.Compatibility.HdrIntensity>;
			Torverex.Scripting.Compatibility.HdrIntensity[] result;
			if (channelsValues == null) {
				result = null;
			} else {
				result = channelsValues.Values;
			}
			return result;
		}
	}
	internal sealed class ProPhotoColorConversion : ColorConversionDetail<Torverex.Scripting.Compatibility.ProPhotoColor> {
		/// <summary>
		/// A fresh object serves as the key, so it matches only this detail type and never
		/// RgbwColorConversion.DetailKey.
		/// </summary>
		public static readonly object DetailKey = new object();
		public ProPhotoColorConversion(ColorConversionConfigUpdater<Torverex.Scripting.Compatibility.ProPhotoColor> updater) : base(updater, ProPhotoColorConversion.DetailKey) {
		}
	}
	internal sealed class RgbwColorConversion : ColorConversionDetail<Torverex.Scripting.Compatibility.RgbwColor> {
		public static readonly object DetailKey = new object();
		public RgbwColorConversion(ColorConversionConfigUpdater<Torverex.Scripting.Compatibility.RgbwColor> updater) : base(updater, RgbwColorConversion.DetailKey) {
		}
	}
	internal sealed class ChannelTypeFunctionDescriptor : DeviceFunctionChannelDescriptor {
		private readonly ChannelType channelType;
		/// <summary>
		/// Get stores one descriptor per channel type here, so repeated calls for the same type
		/// return the same instance and can be compared by reference.
		/// </summary>
		private static readonly Dictionary<ChannelType, ChannelTypeFunctionDescriptor> instances = new Dictionary<ChannelType, ChannelTypeFunctionDescriptor>();
		public ChannelType ChannelType {
			get {
				return this.channelType;
			}
		}
		private ChannelTypeFunctionDescriptor(ChannelType channelType) {
			this.channelType = channelType;
		}
		public static ChannelTypeFunctionDescriptor Get(ChannelType channelType) {
			ChannelTypeFunctionDescriptor result;
			if (!ChannelTypeFunctionDescriptor.instances.TryGetValue(channelType, out result)) {
				result = new ChannelTypeFunctionDescriptor(channelType);
				ChannelTypeFunctionDescriptor.instances.Add(channelType, result);
			}
			return result;
		}
	}
	internal static class ByteFaderFunctionType {
		public static readonly DeviceFunctionType Type = new DeviceFunctionType(StringTable.Get(10005), ByteFaderFuncSpec.Class, DmxSlaveBusInterface.Type, null, null);
	}
	internal static class ColorChannelMapper {
		private struct ChannelPair {
			public readonly int ProfileIndex;
			public readonly int Offset;
			public ChannelPair(int profileIndex, int offset) {
				this.ProfileIndex = profileIndex;
				this.Offset = offset;
			}
		}
		private sealed class MappingEntry {
			public readonly DmxChannelMapping Mapping;
			public readonly ColorProfile Profile;
			public readonly ChannelPair[] Pairs;
			public MappingEntry(DmxChannelMapping mapping, ColorProfile profile) {
				List<int> profileIndices = new List<int>(profile.NumChannels);
				List<int> offsets = new List<int>(mapping.Channels.Count);
				int index = 0;
				int count = mapping.Channels.Count;
				while (index < count) {
					DmxChannelMappingDescriptor channel = mapping.Channels[index];
					// Mapping channels whose type is not among the profile's output channels are
					// dropped.
					int profileIndex = profile.OutputChannels.IndexOf(channel.ChannelType);
					if (profileIndex >= 0) {
						profileIndices.Add(profileIndex);
						offsets.Add(channel.Offset);
					}
					index++;
				}
				// Pairs stays null when no channel matches, which the mapper treats the same as a
				// function with no mapping or profile.
				ChannelPair[] pairs = null;
				if (profileIndices.Count > 0) {
					int[] sortedIndices = profileIndices.ToArray();
					int[] sortedOffsets = offsets.ToArray();
					// Sorts offsets alongside profile indices so pairs stay aligned; e.g. outputs
					// [R,G,B] and mapping B@0, R@2 give indices [2,0], offsets [0,2], sorted to
					// pairs (0,2),(2,0).
					Array.Sort<int, int>(sortedIndices, sortedOffsets);
					pairs = new ChannelPair[profileIndices.Count];
					for (int i = 0; i < pairs.Length; i++) {
						pairs[i] = new ChannelPair(sortedIndices[i], sortedOffsets[i]);
					}
				}
				this.Mapping = mapping;
				this.Profile = profile;
				this.Pairs = pairs;
			}
		}
		private sealed class MappingCache {
			private readonly List<MappingEntry> entries = new List<MappingEntry>();
			public ChannelPair[] GetPairs(DmxChannelMapping mapping, ColorProfile profile) {
				// Matches on reference equality of both mapping and profile, with a linear search
				// over entries.
				MappingEntry entry = this.entries.Find(e => e.Mapping == mapping && e.Profile == profile);
				if (entry == null) {
					entry = new MappingEntry(mapping, profile);
					this.entries.Add(entry);
				}
				return entry.Pairs;
			}
		}
		/// <summary>
		/// functionIndices and valueOffsets are parallel arrays, while addresses is indexed by
		/// function index; the two output arrays are parallel, each pair adding one entry to both.
		/// </summary>
		public static bool TryMapChannels(IDeviceFunction[] functions, int[] functionIndices, int[] valueOffsets, int[] addresses, out int[] valueChannels, out int[] outputChannels) {
			MappingCache cache = new MappingCache();
			List<int> valueList = new List<int>(512);
			List<int> outputList = new List<int>(512);
			int mappedCount = 0;
			int i = 0;
			int count = functionIndices.Length;
			while (i < count) {
				int functionIndex = functionIndices[i];
				ChannelPair[] pairs = ColorChannelMapper.GetChannelPairs(functions[functionIndex], cache);
				if (pairs != null) {
					int address = addresses[functionIndex];
					int valueOffset = valueOffsets[i];
					int j = 0;
					int pairCount = pairs.Length;
					while (j < pairCount) {
						ChannelPair pair = pairs[j];
						// E.g. valueOffset 30, address 101 and pair (2,0) add value channel 32 and
						// output channel 101.
						valueList.Add(valueOffset + pair.ProfileIndex);
						outputList.Add(address + pair.Offset);
						j++;
					}
					mappedCount++;
				}
				i++;
			}
			valueChannels = valueList.ToArray();
			outputChannels = outputList.ToArray();
			// False if any function could not be mapped, though the arrays still hold every mapped
			// pair; an empty functionIndices returns true with empty arrays.
			return mappedCount == functionIndices.Length;
		}
		private static ChannelPair[] GetChannelPairs(IDeviceFunction function, MappingCache cache) {
			DmxChannelMapping dmxChannelMapping = ColorChannelMapper.GetChannelMapping(function);
			if (dmxChannelMapping != null) {
				ColorProfile colorProfile = ColorChannelMapper.GetColorProfile(function);
				if (colorProfile != null) {
					return cache.GetPairs(dmxChannelMapping, colorProfile);
				}
			}
			return null;
		}
		private static ColorProfile GetColorProfile(IDeviceFunction function) {
			// Null when the function channel descriptor is not a ProfiledDeviceFunctionDescriptor.
			return (function.Descriptor.FunctionChannelDescriptor as ProfiledDeviceFunctionDescriptor)?.ColorProfile;
		}
		private static DmxChannelMapping GetChannelMapping(IDeviceFunction function) {
			return function.Descriptor.ValueDataAddressMapping as DmxChannelMapping;
		}
	}
}
