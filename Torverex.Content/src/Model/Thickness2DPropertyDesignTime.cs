namespace Torverex.Content.Model
{
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// A design time <see cref="Thickness2D"/> property.
	/// </summary>
	internal sealed class Thickness2DPropertyDesignTime : DesignTimeProperty<Thickness2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Thickness2DPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal Thickness2DPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
