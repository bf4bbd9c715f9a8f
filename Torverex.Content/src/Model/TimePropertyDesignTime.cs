namespace Torverex.Content.Model
{
	using System;

	/// <summary>
	/// A design time <see cref="Int64"/> property.
	/// </summary>
	internal sealed class TimePropertyDesignTime : DesignTimeProperty<Int64>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TimePropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal TimePropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Int64, Int64> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
