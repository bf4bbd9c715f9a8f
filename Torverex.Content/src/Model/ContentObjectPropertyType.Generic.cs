namespace Torverex.Content.Model
{
    /// <summary>
    ///     设计时和运行时属性值类型相同的属性类型基类。
    /// </summary>
    /// <typeparam name="TDesignTimeValueType"> 
    ///     设计时和运行时使用的属性值类型。
    /// </typeparam>
    /// <typeparam name="TRuntimeValueType">
    ///     运行时使用的属性值类型。
    /// </typeparam>
    public abstract class ContentObjectPropertyType<TDesignTimeValueType, TRuntimeValueType> :
        ContentObjectPropertyType, IDesignTimePropertyType<TDesignTimeValueType>, IRuntimePropertyType<TRuntimeValueType>
    {
        #region 抽象方法

        /// <summary>
        ///     获取指定属性值的文本表示，用于设计时。
        /// </summary>
        /// <param name="value">
        ///     需要获取和文本表示的属性值，如果为空的时候一定要返回<c>null</c>。
        /// </param>
        /// <returns>
        ///     要获取的属性值的文本表示。
        /// </returns>
        public abstract string GetTextValueForDesignTime(TDesignTimeValueType value);

        /// <summary>
        ///     当从文本表示解析设计时属性值时会调用本方法。
        /// </summary>
        /// <param name="textValue">
        ///     属性值的文本表示，用户传入的文本必须调用<see cref="TrimString(string)"/>过滤掉空白字符。
        /// </param>
        /// <param name="fallbackValue">
        ///     当<paramref name="textValue"/>为<c>null</c>时要使用的备用值。
        /// </param>
        /// <param name="value">
        ///     把<paramref name="textValue"/>转换为属性值的结果。
        /// </param>
        /// <returns>
        ///     如果转换成功返回<c>true</c>，否则返回<c>false</c>。
        /// </returns>
        /// <remarks>
        ///     子类可以重写本方法并根据需要修改<paramref name="textValue"/>的值，
        ///     或者在解析之前先检查<paramref name="textValue"/>表示的文本。
        /// </remarks>
        public abstract bool ParseTextValueForDesignTime(string textValue, TDesignTimeValueType fallbackValue,
            out TDesignTimeValueType value);

        /// <summary>
        ///     获取指定属性值的文本表示，用于运行时。
        /// </summary>
        /// <param name="value">
        ///     需要获取和文本表示的属性值，如果为空的时候一定要返回<c>null</c>。
        /// </param>
        /// <returns>
        ///     要获取的属性值的文本表示。
        /// </returns>
        public abstract string GetTextValueForRuntime(TRuntimeValueType value);

        /// <summary>
        ///     当从文本表示解析运行时属性值时会调用本方法。
        /// </summary>
        /// <param name="textValue">
        ///     属性值的文本表示，用户传入的文本必须调用<see cref="TrimString(string)"/>过滤掉空白字符。
        /// </param>
        /// <param name="value">
        ///     把<paramref name="textValue"/>转换为属性值的结果。
        /// </param>
        /// <param name="fallbackValue">
        ///     当<paramref name="textValue"/>为<c>null</c>时要使用的备用值。
        /// </param>
        /// <returns>
        ///     如果转换成功返回<c>true</c>，否则返回<c>false</c>。
        /// </returns>
        /// <remarks>
        ///     子类可以重写本方法并根据需要修改<paramref name="textValue"/>的值，
        ///     或者在解析之前先检查<paramref name="textValue"/>表示的文本。
        /// </remarks>
        public abstract bool ParseTextValueForRuntime(string textValue, TRuntimeValueType fallbackValue,
            out TRuntimeValueType value);

        /// <summary>
        ///     使用指定的属性描述实例化特定于子类的 <see cref="DesignTimeProperty{TValueType}"/> 的实例。
        /// </summary>
        /// <param name="owner">
        ///     要创建的属性属于的内容对象。不允许为<c>null</c>。
        /// </param>
        /// <param name="description"> 
        ///     要创建的属性的描述。不允许为<c>null</c>。
        /// </param>
        /// <returns>
        ///     使用指定的属性描述新创建的 <see cref="DesignTimeProperty{TValueType}"/> 的实例。
        /// </returns>
        protected abstract DesignTimeProperty<TDesignTimeValueType> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> description);

        /// <summary>
        ///     使用指定的属性描述实例化特定于子类的 <see cref="RuntimeProperty{TValueType}"/> 的实例。
        /// </summary>
        /// <param name="owner">
        ///     要创建的属性属于的内容对象，不允许为<c>null</c>。
        /// </param>
        /// <param name="description"> 
        ///     要创建的属性的描述，不允许为<c>null</c>。
        /// </param>
        /// <returns>
        ///     使用指定的属性描述新创建的 <see cref="RuntimeProperty{TValueType}"/> 的实例。
        /// </returns>
        protected abstract RuntimeProperty<TRuntimeValueType> CreateRuntimeInstance(
            RuntimeContentObject owner, ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> description);

        /// <summary>
        ///     将指定的设计时属性值以特定于子类的方式分配为指定的运行时的属性。 
        /// </summary>
        /// <param name="runtimeContent">
        ///     要运行的内容，以供自定义内容对象类型检索信息。
        /// </param>
        /// <param name="designTimeValue">
        ///     要从中分配属性值的源。
        /// </param>
        /// <param name="target">
        ///     要以特定于子类的方式分配属性值的目标。
        /// </param>
        /// <param name="securityToken">
        ///     标识分配此属性值的程序集或方法的安全<see cref="object">令牌</see>。
        /// </param>
        /// <remarks>
        ///     有关详细信息，请参阅<see cref="RuntimeProperty.AssignDesignTimePropertyValue"/>。
        /// </remarks>
        protected abstract void AssignDesignTimePropertyValueToRuntime(RuntimeContent runtimeContent,
            TDesignTimeValueType designTimeValue, RuntimeProperty<TRuntimeValueType> target, object securityToken);

        #endregion

        #region 构造方法

        /// <summary>
        ///     初始化类的新实例。
        /// </summary>
        /// <param name="name">
        ///     要创建的属性类型的名字，不允许为<c>null</c>，不能包含<see cref="ContentDescriptionEx.FullNamePartSeparator"/>。
        /// </param>
        protected ContentObjectPropertyType(string name)
            : base(name, typeof(TDesignTimeValueType), typeof(TRuntimeValueType))
        { }

        #endregion

        #region 重写属性和方法
		
        /// <summary>
        ///     使用指定的属性描述实例化特定于子类的 <see cref="DesignTimeProperty"/> 的实例。
        /// </summary>
        /// <param name="owner">
        ///     要创建的属性属于的内容对象。不允许为<c>null</c>。
        /// </param>
        /// <param name="description"> 
        ///     要创建的属性的描述。不允许为<c>null</c>。
        /// </param>
        /// <returns>
        ///     使用指定的属性描述新创建的 <see cref="DesignTimeProperty"/> 的实例。
        /// </returns>
        public sealed override DesignTimeProperty CreateDesignTimeInstance(DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor description)
        {
            // The non-generic base hands over a plain descriptor, so it is cast to the generic
            // form matching this type's two value types. A descriptor built for another property
            // type makes the cast throw InvalidCastException rather than yield a property of the
            // wrong value type. Sealing the override keeps every subclass on this one path, so
            // subclasses implement only the typed overload below.
            return CreateDesignTimeInstance(owner, (ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType>)description);
        }

        /// <summary>
        ///     使用指定的属性描述实例化特定于子类的 <see cref="RuntimeProperty"/> 的实例。
        /// </summary>
        /// <param name="owner">
        ///     要创建的属性属于的内容对象，不允许为<c>null</c>。
        /// </param>
        /// <param name="description"> 
        ///     要创建的属性的描述，不允许为<c>null</c>。
        /// </param>
        /// <returns>
        ///     使用指定的属性描述新创建的 <see cref="RuntimeProperty"/> 的实例。
        /// </returns>
        public sealed override RuntimeProperty CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor description)
        {
            // Same contract as the design-time path: the descriptor must carry exactly
            // TDesignTimeValueType and TRuntimeValueType, or the cast fails with
            // InvalidCastException before the typed factory is reached. A null descriptor passes
            // through the cast as null, so any null check is left to the subclass.
            return CreateRuntimeInstance(owner, (ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType>)description);
        }

        /// <summary>
        ///     将指定的设计时属性值以特定于子类的方式分配为指定的运行时的属性。 
        /// </summary>
        /// <param name="runtimeContent">
        ///     要运行的内容，以供自定义内容对象类型检索信息。
        /// </param>
        /// <param name="source">
        ///     要从中分配属性值的源。
        /// </param>
        /// <param name="target">
        ///     要以特定于子类的方式分配属性值的目标。
        /// </param>
        /// <param name="securityToken">
        ///     标识分配此属性值的程序集或方法的安全<see cref="object">令牌</see>。
        /// </param>
        /// <remarks>
        ///     有关详细信息，请参阅<see cref="RuntimeProperty.AssignDesignTimePropertyValue"/>。
        /// </remarks>
        public sealed override void AssignDesignTimePropertyValueToRuntime(RuntimeContent runtimeContent, DesignTimeProperty source,
            RuntimeProperty target, object securityToken)
        {
            // Both casts must succeed before the typed overload runs, so the source must be a
            // DesignTimeProperty of TDesignTimeValueType and the target a RuntimeProperty of
            // TRuntimeValueType. The source's Value is read here, which means subclasses receive
            // only the value and never the design-time property itself. A null source fails here
            // with NullReferenceException on the Value read.
            AssignDesignTimePropertyValueToRuntime(runtimeContent,
                ((DesignTimeProperty<TDesignTimeValueType>)source).Value,
                (RuntimeProperty<TRuntimeValueType>)target, securityToken);
        }
		
		#endregion
    }
}
