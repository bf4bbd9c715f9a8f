/*
 * Singleton property type for IntensityGradient values, together with its runtime property class.
 * The base receives null where the other types pass a serializer. The design-time property that
 * this type creates writes and reads the gradient itself through its key and value lists.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	/// <summary>
	/// Providing type information and operations for IntensityGradient properties.
	/// </summary>
	internal sealed class IntensityGradientPropertyType : ValueTypePropertyType<IntensityGradient>
	{
		#region IntensityGradientProperty-Static constructor
		public static readonly IntensityGradientPropertyType Instance = new IntensityGradientPropertyType();
		#endregion

		#region IntensityGradientPropertyType-Private constructors
		/// <summary>
		/// The private constructor keeps Instance as the only object, registered under the name
		/// "Intensity Gradient".
		/// </summary>
		private IntensityGradientPropertyType()
				: base("Intensity Gradient", null)
		{
		}
		#endregion

		#region IntensityGradientPropertyType-Protected methods
		protected override DesignTimeProperty<IntensityGradient> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description)
		{
			return new IntensityGradientDesignTimeProperty(owner, description);
		}
		#endregion

		#region IntensityGradientPropertyType-Protected methods
		protected override RuntimeProperty<IntensityGradient> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description)
		{
			return new IntensityGradientRuntimeProperty(owner, description);
		}
		#endregion
	}

	/// <summary>
	/// Runtime-Side container IntensityGradientProperty entity that holds an IntensityGradient value.
	/// </summary>
	internal sealed class IntensityGradientRuntimeProperty : RuntimeProperty<IntensityGradient>
	{
		#region IntensityGradientProperty-Public constructors
		public IntensityGradientRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description)
				: base(owner, description, description.InitialValue)
		{
		}
		#endregion

		#region IntensityGradientProperty-Public methods
		/// <summary>
		/// The runtime side has no text form for a gradient. GetTextValue returns null and TryParse
		/// below always returns false, so text can neither show nor set the value.
		/// </summary>
		public override string GetTextValue()
		{
			return null;
		}
		#endregion

		#region IntensityGradientProperty-Public methods
		public override bool TryParse(string textValue)
		{
			return false;
		}
		#endregion
	}
}
