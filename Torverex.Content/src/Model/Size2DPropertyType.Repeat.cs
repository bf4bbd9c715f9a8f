/*
 * Defines the single property type for Size2D values, named "Size 2D", and hands Size2DSerializer
 * to its base. It builds Size2DDesignTimeProperty holders for design-time objects and
 * Size2DRuntimeProperty holders for runtime objects, each seeded from the same descriptor.
 */
using Torverex.Scripting.Compatibility;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	internal sealed class Size2DPropertyType : ValueTypePropertyType<global::Torverex.Scripting.Compatibility.Size2D>
	{
		private Size2DPropertyType() : base("Size 2D", Size2DSerializer.Instance)
		{
		}

		/// <summary>
		/// This is the only instance, because the constructor is private.
		/// </summary>
		public static readonly Size2DPropertyType Instance = new Size2DPropertyType();

		protected override DesignTimeProperty<global::Torverex.Scripting.Compatibility.Size2D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<global::Torverex.Scripting.Compatibility.Size2D, global::Torverex.Scripting.Compatibility.Size2D> description)
		{
			return new Size2DDesignTimeProperty(owner, description);
		}

		protected override RuntimeProperty<global::Torverex.Scripting.Compatibility.Size2D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<global::Torverex.Scripting.Compatibility.Size2D, global::Torverex.Scripting.Compatibility.Size2D> description)
		{
			return new Size2DRuntimeProperty(owner, description);
		}
	}
}
