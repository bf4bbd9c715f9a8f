/*
 * Defines a colour profile as a name plus a read-only list of output channel types, and plugs it
 * into the device configuration attribute system through a descriptor, an accessor and a
 * serializer. Profiles compare by their set of channels, ignoring the name and the channel order,
 * and the hash code is built to agree with that. ColorProfileAttributeDescriptor hands
 * ColorProfileSerializer.Instance to its base and creates a ColorProfileAttributeAccessor for each
 * owner that asks for one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Torverex.Contracts.Internal;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Rendering;

namespace Torverex.OldRenderEngine.Rendering.Data
{
    public class ColorProfile
    {
        private readonly string _name;
        private readonly ReadOnlyCollection<ChannelType> _outputChannels;

        /// <summary>
        /// An existing ReadOnlyCollection is kept as it is and a List is wrapped by AsReadOnly, so
        /// later changes to the caller's list show through OutputChannels; any other sequence is
        /// copied once into a new list. A null sequence makes the List constructor throw
        /// ArgumentNullException; name is stored without a check.
        /// </summary>
        public ColorProfile(string name, IEnumerable<ChannelType> outputChannels)
        {
            var readOnlyChannels = outputChannels as ReadOnlyCollection<ChannelType>;
            if (readOnlyChannels == null)
            {
                readOnlyChannels = (outputChannels as List<ChannelType> ?? new List<ChannelType>(outputChannels)).AsReadOnly();
            }

            _name = name;
            _outputChannels = readOnlyChannels;
        }

        public string Name
        {
            get { return _name; }
        }

        public ReadOnlyCollection<ChannelType> OutputChannels
        {
            get { return _outputChannels; }
        }

        public int NumChannels
        {
            get { return this.OutputChannels.Count; }
        }

        /// <summary>
        /// Reference-equal objects are equal at once; for another ColorProfile the call goes to the
        /// private Equals(ColorProfile) overload, which overload resolution picks as the closer
        /// match, and null or a different type gives false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }
            else
            {
                var other = obj as ColorProfile;

                return other != null && this.Equals(other);
            }
        }

        /// <summary>
        /// Uses the channel count and the distinct channels, so profiles that Equals calls equal
        /// get the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR over the distinct channels makes the hash ignore order and repeats, as Equals
            // does: profiles [R, R, G] and [R, G, G] both start from 3 and XOR the hashes of R and
            // G once each.
            var hash = this.NumChannels;
            foreach (var channel in new HashSet<ChannelType>(this.OutputChannels))
            {
                hash ^= channel.GetHashCode();
            }

            return hash;
        }

        internal string ToString(CultureInfo invariantCulture)
        {
            return String.Empty;
        }

        /// <summary>
        /// Needs the same channel count and every channel of each profile to be found in the other,
        /// so order and the name play no part; with repeats, [R, R, G] equals [R, G, G] because
        /// both have three channels and each contains R and G.
        /// </summary>
        private bool Equals(ColorProfile other)
        {
            if (other.NumChannels == NumChannels)
            {
                for (var i = 0; i < this.OutputChannels.Count; i++)
                {
                    var channel = this.OutputChannels[i];
                    if (!other.OutputChannels.Contains(channel))
                        return false;
                }

                for (var i = 0; i < other.OutputChannels.Count; i++)
                {
                    var channel = other.OutputChannels[i];
                    if (!this.OutputChannels.Contains(channel))
                        return false;
                }

                return true;
            }

            return false;
        }
    }

    internal sealed class ColorProfileAttributeAccessor
    : AttributeAccessor<ColorProfile>
    {
        public ColorProfileAttributeAccessor(IAttributedElement owner, ColorProfileAttributeDescriptor descriptor)
        : base(owner, descriptor)
        {
        }
    }

    /// <summary>
    /// An object that knows how construct <see cref="ColorProfileAttributeAccessor"/> objects.
    /// </summary>
    public sealed class ColorProfileAttributeDescriptor
    : AttributeDescriptor<ColorProfile>
    {
        public ColorProfileAttributeDescriptor(string name, string description, ColorProfile initialValue)
        : base(name, description, initialValue, ColorProfileSerializer.Instance)
        {
        }

        /// <summary>
        /// Returns a new accessor on each call, bound to the given owner and to this descriptor.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new ColorProfileAttributeAccessor(owner, this);
        }
    }
    
    /// <summary>
    /// The serializer for <see cref="ColorProfile"/>.
    /// </summary>
    public sealed class ColorProfileSerializer
    : IValueTypeSerializer<ColorProfile>
    {
        /// <summary>
        /// The private constructor leaves Instance as the only serializer object.
        /// </summary>
        private ColorProfileSerializer()
        {
        }

        public static readonly ColorProfileSerializer Instance = new ColorProfileSerializer();

        public string GetTextValue(ColorProfile value)
        {
            return value == null ? null : value.ToString(CultureInfo.InvariantCulture);
        }

        public bool ParseTextValue(string textValue, bool requiresValue, ColorProfile fallbackValue, out ColorProfile value)
        {
            if (textValue != null)
            {
                textValue = textValue.Trim();
                value = null;
                return false;
            }

            value = null;
            return true;
        }
    }
}
