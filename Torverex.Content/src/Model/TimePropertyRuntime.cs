namespace Torverex.Content.Model
{
	using System;

	/// <summary>
	/// A runtime <see cref="Int64"/> property.
	/// </summary>
	internal sealed class TimePropertyRuntime : RuntimeProperty<Int64>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TimePropertyRuntime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this runtime property.</param>
		internal TimePropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Int64, Int64> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
