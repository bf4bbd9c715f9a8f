namespace Torverex.Content.Model
{
	/// <summary>
	/// Description-Side container LongProperty entity that holds a long value.
	/// </summary>
	internal sealed class LongDesignTimeProperty : DesignTimeProperty<long>
	{
		#region LongDesignTimeProperty-Internal constructor
		/// <summary>
		/// The value starts from the descriptor's initial value.
		/// </summary>
		internal LongDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
				: base(owner, description, description.InitialValue)
		{
		}
		#endregion
	}
}
