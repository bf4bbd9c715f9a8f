/*
 * Defines the property kind for a single HdrIntensity value. It holds a design-time property class
 * and a runtime property class, each starting from the descriptor's InitialValue, and a singleton
 * type that creates them. The type hands HdrIntensitySerializer.Instance and the name "Intensity"
 * to its base. Its two factory overrides are the base's hooks for building the property object for
 * each side.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	/// <summary>
	/// Description-Side container HdrIntensityProperty entity that holds a hdr value.
	/// </summary>
	internal sealed class HdrIntensityDesignTimeProperty : DesignTimeProperty<HdrIntensity>
	{
		#region HdrIntensityDesignTimeProperty-Internal constructor
		/// <summary>
		/// The constructor is internal, so only code in this assembly can create the property, for
		/// example the factory in HdrIntensityPropertyType.
		/// </summary>
		internal HdrIntensityDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description)
				: base(owner, description, description.InitialValue)
		{
		}
		#endregion
	}

	internal sealed class HdrIntensityPropertyType : ValueTypePropertyType<HdrIntensity>
	{
		#region HdrIntensityPropertyType-Static constructor
		public static readonly HdrIntensityPropertyType Instance = new HdrIntensityPropertyType();
		#endregion

		#region HdrIntensityPropertyType-Private constructor
		/// <summary>
		/// The constructor is private, so Instance is the only object. It gives the base the
		/// display name together with the serializer for HdrIntensity values.
		/// </summary>
		private HdrIntensityPropertyType()
				: base("Intensity", HdrIntensitySerializer.Instance)
		{
		}
		#endregion

		#region HdrIntensityPropertyType-Protected methods
		protected override DesignTimeProperty<HdrIntensity> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description)
		{
			return new HdrIntensityDesignTimeProperty(owner, description);
		}
		#endregion

		#region HdrIntensityPropertyType-Protected methods
		protected override RuntimeProperty<HdrIntensity> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description)
		{
			return new HdrIntensityRuntimeProperty(owner, description);
		}
		#endregion
	}

	internal sealed class HdrIntensityRuntimeProperty : RuntimeProperty<HdrIntensity>
	{
		#region HdrIntensityRuntimeProperty-Public constructors
		public HdrIntensityRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<HdrIntensity, HdrIntensity> description)
				: base(owner, description, description.InitialValue)
		{
		}
		#endregion
	}
}
