/*
 * Singleton property type for int values. It passes the name "Integer" and IntSerializer.Instance
 * to its base. Its factories build IntDesignTimeProperty and IntRuntimeProperty objects for a
 * given owner and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	/// <summary>
	/// Provides type information and operations for int properties.
	/// </summary>
	internal sealed class IntPropertyType : ValueTypePropertyType<int>
	{
		#region IntPropertyType-Static constructor
		/// <summary>
		/// This is the only instance, because the constructor is private.
		/// </summary>
		public static readonly IntPropertyType Instance = new IntPropertyType();
		#endregion

		#region IntPropertyType-Private constructor
		private IntPropertyType()
				: base("Integer", IntSerializer.Instance)
		{
		}
		#endregion

		#region IntPropertyType-Protected methods
		protected override DesignTimeProperty<int> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
		{
			return new IntDesignTimeProperty(owner, description);
		}
		#endregion

		protected override RuntimeProperty<int> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
		{
			return new IntRuntimeProperty(owner, description);
		}
	}
}
