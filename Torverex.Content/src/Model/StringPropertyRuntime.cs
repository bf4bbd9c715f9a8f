namespace Torverex.Content.Model
{
	/// <summary>
	/// A runtime string property.
	/// </summary>
	internal sealed class StringPropertyRuntime : RuntimeProperty<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringPropertyRuntime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this runtime property.</param>
		internal StringPropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description) : base(owner, description, description.InitialValue) { }
	}
}
