namespace Torverex.Content.Model
{
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// A runtime <see cref="Thickness2D"/> property.
	/// </summary>
	internal sealed class Thickness2DPropertyRuntime : RuntimeProperty<Thickness2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Thickness2DPropertyRuntime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this runtime property.</param>
		internal Thickness2DPropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
