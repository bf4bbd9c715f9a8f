using System;

using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    /// <summary> 
    ///     支持日的日期属性的属性类型。
    /// </summary>
    internal sealed class DayTimePropertyType : ValueTypePropertyType<DateTime>
	{
		/// <summary>
		///     <see cref="DayTimePropertyType"/>类的惟一的实例。
		/// </summary>
		public static readonly DayTimePropertyType Instance = new DayTimePropertyType();

		/// <summary>
		/// The property name "DayTime" and DayTimeSerializer are what separate this type from the
		/// DateTime type, which uses the same CLR type. Changing either name affects how stored
		/// values are matched to their type.
		/// </summary>
		private DayTimePropertyType()
            : base("DayTime", DayTimeSerializer.Instance)
		{ }

		/// <summary> 
		///     使用指定的属性描述实例化 <see cref="DayTimePropertyDesignTimeProperty"/> 类的新实例。
		/// </summary>
		/// <param name="owner"> 
		///     创建在设计时使用的新属性要归属的内容对象。
		/// </param>
		/// <param name="description"> 
		///     使用该属性描述来实例化设计时使用的新属性。 
		/// </param>
		/// <returns> 
		///     使用指定的属性描述实例化的 <see cref="DayTimePropertyDesignTimeProperty"/> 的新实例。
		/// </returns>
		protected override DesignTimeProperty<DateTime> CreateDesignTimeInstance(DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<DateTime, DateTime> description)
		{
			// The design-time property is created from the descriptor's InitialValue, like the
			// DateTime variant.
			return new DayTimePropertyDesignTimeProperty(owner, description);
		}

		/// <summary> 
		///     使用指定的属性描述实例化 <see cref="DayTimePropertyRuntimeProperty"/> 类的新实例。
		/// </summary>
		/// <param name="owner"> 
		///     创建在运行时使用的新属性要归属的内容对象。
		/// </param>
		/// <param name="description"> 
		///     使用该属性描述来实例化运行时使用的新属性。 
		/// </param>
		/// <returns> 
		///     使用指定的属性描述实例化的 <see cref="DayTimePropertyRuntimeProperty"/> 的新实例。
		/// </returns>
		protected override RuntimeProperty<DateTime> CreateRuntimeInstance(RuntimeContentObject owner,
            ContentObjectPropertyDescriptor<DateTime, DateTime> description)
		{
			// The runtime property has no display override, so only the design-time side formats
			// its value as day-only text.
			return new DayTimePropertyRuntimeProperty(owner, description);
		}
	}

    /// <summary>
    ///     提供支持日的日期属性使用的属性类型。
    /// </summary>
    internal static class DayTimePropertyTypeProvider
    {
        /// <summary>
        ///     支持日的日期属性使用的属性类型。
        /// </summary>
        public static readonly ValueTypePropertyType<DateTime> Instance = DayTimePropertyType.Instance;
    }

	/// <summary> 
	///     支持日的设计时日期属性的属性。
	/// </summary>
	internal sealed class DayTimePropertyDesignTimeProperty : DesignTimeProperty<DateTime>
	{
		/// <summary>
		///     使用指定的属性描述初始化 <see cref="DayTimePropertyDesignTimeProperty"/> 类的新实例。
		/// </summary>
		/// <param name="owner">
		///     正在创建的属性要归属的内容对象。不允许为<c>null</c>。
		/// </param> 
		/// <param name="description"> 
		///     属性的描述。不允许为<c>null</c>。
		/// </param> 
		internal DayTimePropertyDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
			: base(owner, description, description.InitialValue)
		{ }

		/// <summary> 
		///     返回属性值文本表示。
		/// </summary>
		/// <returns> 
		///     表示属性值文本表示的一个 <see cref="String"/>。
		/// </returns>
		public override string ToString()
		{
			// Value is still a full DateTime. The day-only appearance comes only from this
			// resource format, so any time part stays stored and is merely not shown.
			return Value.ToString(CommonResources.Torverex_Content_Model_DayTimePropertyType_ToString_Formatter);
		}
	}

	/// <summary> 
	///     支持日的运行时日期属性的属性。
	/// </summary>
	internal sealed class DayTimePropertyRuntimeProperty : RuntimeProperty<DateTime>
    {
		/// <summary>
		///     使用指定的属性描述初始化 <see cref="DayTimePropertyRuntimeProperty"/> 类的新实例。
		/// </summary>
		/// <param name="owner">
		///     正在创建的属性要归属的内容对象。不允许为<c>null</c>。
		/// </param> 
		/// <param name="description"> 
		///     属性的描述。不允许为<c>null</c>。
		/// </param> 
		public DayTimePropertyRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
            : base(owner, description, description.InitialValue)
		{ }
    }
}
