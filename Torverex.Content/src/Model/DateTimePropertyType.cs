/*
 * Supplies the DateTime property type as a singleton. DateTimePropertyType is built once with the
 * name "DateTime" and DateTimeSerializer, and DateTimePropertyTypeProvider exposes it as a
 * ValueTypePropertyType<DateTime>. Its factory overrides create the design-time and runtime
 * properties, and both start from the descriptor's InitialValue.
 */
using System;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
	internal sealed class DateTimePropertyType : ValueTypePropertyType<DateTime>
	{
        /// <summary>
        ///     <see cref="DateTimePropertyType"/>类的惟一的实例。
        /// </summary>
        public static readonly DateTimePropertyType Instance = new DateTimePropertyType();

        /// <summary>
        /// The private constructor keeps Instance as the only object. The base class receives the
        /// type name and the serializer used for values.
        /// </summary>
        private DateTimePropertyType()
			: base("DateTime", DateTimeSerializer.Instance)
        { }

		/// <summary>
		/// This is reached through the sealed base overrides, which cast the untyped descriptor
		/// first, so description already uses DateTime for both value types.
		/// </summary>
		protected override DesignTimeProperty<DateTime> CreateDesignTimeInstance(DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<DateTime, DateTime> description)
		{
			return new DateTimeDesignTimeProperty(owner, description);
		}

		protected override RuntimeProperty<DateTime> CreateRuntimeInstance(RuntimeContentObject owner,
            ContentObjectPropertyDescriptor<DateTime, DateTime> description)
		{
			return new DateTimeRuntimeProperty(owner, description);
		}
	}

    /// <summary>
    ///     提供<see cref="DateTime"/>类型的属性使用的属性类型。
    /// </summary>
    internal static class DateTimePropertyTypeProvider
    {
        /// <summary>
        ///     <see cref="DateTime"/>类型的属性使用的属性类型。
        /// </summary>
        public static readonly ValueTypePropertyType<DateTime> Instance = DateTimePropertyType.Instance;
    }

	internal sealed class DateTimeDesignTimeProperty : DesignTimeProperty<DateTime>
	{
		internal DateTimeDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
			: base(owner, description, description.InitialValue)
		{ }

		/// <summary>
		/// The display text depends on the format string in CommonResources and on the current
		/// culture.
		/// </summary>
		public override string ToString()
		{
			return Value.ToString(CommonResources.Torverex_Content_Model_DateTimePropertyType_ToString_Formatter);
		}
	}

    internal sealed class DateTimeRuntimeProperty : RuntimeProperty<DateTime>
    {
		/// <summary>
		/// Only the design-time class overrides ToString; this class keeps the inherited one.
		/// </summary>
		public DateTimeRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
            : base(owner, description, description.InitialValue)
		{ }
    }
}
