namespace A
{
    using Torverex.Devices.Configuration.Accessors;
    using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
    using Torverex.Devices.Rdm.Model;

    /// <summary>
    /// Defines the <b>RdmFixtureIdentifierAttribute</b> class.
    /// </summary>
    internal sealed class YUY : AttributeAccessor<RdmIdentifier>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="YUY" /> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="descriptor">The descriptor.</param>
        public YUY(IAttributedElement owner, RdmFixtureIdentifierAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
