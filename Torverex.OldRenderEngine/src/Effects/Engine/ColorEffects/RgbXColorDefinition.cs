using System;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
    /// <summary>
    /// A named set of fixture channels. Equality compares names only, so two definitions with the
    /// same name are treated as equal even if their channels differ.
    /// </summary>
    public class RgbXColorDefinition : IEquatable<RgbXColorDefinition>
    {
        /// <summary>
        /// Constructs a new <see cref="RgbXColorDefinition"/> with a given name.
        /// </summary>
        /// <param name="name">The name of the RgbXColor.</param>
        /// <param name="colors">The new colors array.</param>
        public RgbXColorDefinition(string name, RgbXColorChannelDefinition[] colors)
        {
            this.colors = colors;
                this.name = name;
        }
        /// <summary>
        /// Constructs a new <see cref="RgbXColorDefinition"/>.
        /// </summary>
        /// <param name="colors">The new colors array.</param>
        public RgbXColorDefinition(RgbXColorChannelDefinition[] colors)
        {
            // Without an explicit name, the name is built from the first letter of each channel
            // type's name, in channel order. For that reason Colors must not be null here.
            this.colors = colors;
            name = "";
            foreach (RgbXColorChannelDefinition ch in Colors)
                name = Name + ch.ChannelType.Name[0];
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public RgbXColorChannelDefinition[] Colors
        {
            get
            {
                return this.colors;
            }
        }

        /// <summary>
        /// IEquatable.Equals() implementation.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns><c>True</c>, if this RgbXColor has the same Name as the other one.</returns>
        public bool Equals(RgbXColorDefinition other)
        {
            // Name comparison is case-sensitive. A null Name throws here.
            return other != null && Name.Equals(other.Name);
        }

        private readonly string name;

        private readonly RgbXColorChannelDefinition[] colors;
    }
}
