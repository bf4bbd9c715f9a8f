namespace Torverex.Content.Model
{
	/// <summary>
	/// Description-Side container IntProperty entity that holds a int value.
	/// </summary>
	internal sealed class IntDesignTimeProperty : DesignTimeProperty<int>
	{
		#region IntDesignTimeProperty-Internal constructor
		/// <summary>
		/// The value starts from the descriptor's initial value.
		/// </summary>
		internal IntDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
				: base(owner, description, description.InitialValue)
		{
		}
		#endregion
	}
}
