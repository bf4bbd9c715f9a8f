using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	/// <summary>
	/// Runtime-Side container IntProperty entity that holds a int value.
	/// </summary>
	internal sealed class IntRuntimeProperty : RuntimeProperty<int>
	{
		#region IntRuntimeProperty-Public constructors
		/// <summary>
		/// The value starts from the descriptor's initial value, the same as the design-time side.
		/// </summary>
		public IntRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
				: base(owner, description, description.InitialValue)
		{
		}
		#endregion
	}
}
