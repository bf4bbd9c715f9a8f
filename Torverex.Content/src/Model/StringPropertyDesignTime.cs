namespace Torverex.Content.Model
{
	/// <summary>
	/// A design time string property.
	/// </summary>
	internal sealed class StringPropertyDesignTime : DesignTimeProperty<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal StringPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description): base(owner, description, description.InitialValue)
		{ }
	}
}
