namespace Torverex.Devices.Contracts.Internal.Rendering
{
    /// <summary>
    /// Represents a type of channel.
    /// </summary>
    public sealed class ChannelType
    {
        /// <summary>
        /// The name is kept exactly as passed; null or empty is not rejected, so Name may return
        /// either.
        /// </summary>
        readonly string name;

        /// <summary>
        /// Constructs a new ChannelType instance with the specified display name.
        /// </summary>
        /// <param name="name">The name of this type.</param>
        public ChannelType(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets the user-friendly name of this type.
        /// </summary>
        public string Name { get { return this.name; } }
    }
}
