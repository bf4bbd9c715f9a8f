/*
 * Registers a property kind for collections of HdrIntensity values. It is made of one shared type
 * object, a descriptor that binds new properties to that type, and the type itself, which builds
 * design-time properties. HdrIntensityCollectionProperty.Type holds the same reference as
 * HdrIntensityCollectionPropertyType.Instance. Both descriptor constructors pass that object to
 * their base, so every descriptor declared here shares one type instance.
 */
using System;
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	internal static class HdrIntensityCollectionProperty
	{
		#region HdrIntensityCollectionProperty-Static constructor
		/// <summary>
		/// This field is a second name for the singleton, so comparing a descriptor's type against
		/// Type or against Instance gives the same result.
		/// </summary>
		public static readonly CollectionPropertyType<HdrIntensity> Type = HdrIntensityCollectionPropertyType.Instance;
		#endregion
	}

	internal sealed class HdrIntensityCollectionPropertyDescriptor : ValueTypePropertyDescriptor<CollectionPropertyValue<HdrIntensity>>
	{
		/// <summary>
		/// The two constructors differ only in whether a separate identifier and display name are
		/// given or a single name is used; each one passes the same shared type to the base.
		/// </summary>
		public HdrIntensityCollectionPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, CollectionPropertyValue<HdrIntensity> initialValue = null, string description = null, string category = null)
			: base(identifier, displayName, (ValueTypePropertyType<CollectionPropertyValue<HdrIntensity>>)HdrIntensityCollectionProperty.Type, initialValue, access, description, category)
		{
		}

		public HdrIntensityCollectionPropertyDescriptor(string name, ContentObjectPropertyAccess access, CollectionPropertyValue<HdrIntensity> initialValue = null, string description = null, string category = null)
			: base(name, (ValueTypePropertyType<CollectionPropertyValue<HdrIntensity>>)HdrIntensityCollectionProperty.Type, initialValue, access, description, category)
		{
		}
	}

	internal sealed class HdrIntensityCollectionPropertyType : CollectionPropertyType<HdrIntensity>
	{
		#region HdrIntensityCollectionPropertyType-Static constructor
		/// <summary>
		/// This object is created once, when the class is first used. The constructor is private,
		/// so this is the only instance, and it is named by the string given here.
		/// </summary>
		public static readonly HdrIntensityCollectionPropertyType Instance = new HdrIntensityCollectionPropertyType("HDRIntensity Collection");
		#endregion

		#region HdrIntensityCollectionPropertyType-Private constructor
		private HdrIntensityCollectionPropertyType(string name)
				: base(name)
		{
		}
		#endregion

		#region HdrIntensityCollectionPropertyType-Protected methods
		/// <summary>
		/// Only the design-time factory is overridden here, so runtime creation is left to the base
		/// CollectionPropertyType.
		/// </summary>
		protected override DesignTimeProperty<CollectionPropertyValue<HdrIntensity>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<HdrIntensity>, CollectionPropertyValue<HdrIntensity>> description)
		{
			return new HdrIntensityCollectionDesignTimeProperty(owner, description);
		}
		#endregion
	}
}
