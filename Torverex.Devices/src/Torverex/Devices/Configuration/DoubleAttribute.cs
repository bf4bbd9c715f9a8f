namespace Torverex.Devices.Configuration
{
	/// <summary>
	/// The attribute accessor for <b>Double</b> attribute type.
	/// </summary>
	internal sealed class DoubleAttribute : Torverex.Devices.Configuration.AttributeAccessor<double>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DoubleAttribute"/> class.
		/// </summary>
		/// <param name="owner">The element this attribute belongs to.</param>
		/// <param name="descriptor">The descriptor.</param>
		public DoubleAttribute(Torverex.Devices.Configuration.AttributedElement owner, Torverex.Devices.Configuration.DoubleAttributeDescriptor descriptor)
			: base(owner, descriptor) { }
	}
}
