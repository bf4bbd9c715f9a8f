using System;

namespace Torverex.Content.Model
{
    /// <summary> 
    ///     表示<see cref="DateTime"/>类型的属性的描述。
    /// </summary>
    public sealed class DateTimePropertyDescriptor : ValueTypePropertyDescriptor<DateTime>
    {
        #region 公共构造方法

        /// <summary>
        ///     使用指定的信息初始化类的新实例。
        /// </summary>
        /// <param name="identifier">
        ///     属性的名字，不允许为<c>null</c>，不能包含<see cref="ContentDescriptionEx.AccessorSeparator"/>，
        ///     也不能以<see cref="ContentDescriptionEx.XmlAttributePrefix"/>开始。
        /// </param>
        /// <param name="displayName">
        ///     显示在设计器中的属性的名字。如果为<c>null</c>，会使用属性的实际名字。
        /// </param>
        /// <param name="initialValue">
        ///     通过<see cref="ContentObject.New()"/>方法新创建对象时，设置的该属性的初始值。
        /// </param>
        /// <param name="access">
        ///     属性的访问权限。
        /// </param>
        /// <param name="description">
        ///     描述属性功能、用法的字符串。
        /// </param>
        /// <param name="category">
        ///     属性的类别。
        /// </param>
        public DateTimePropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access,
            DateTime initialValue, string description = null, string category = null)
            : base(identifier, displayName, DateTimePropertyTypeProvider.Instance, initialValue, access, description, category)
        { }

        /// <summary>
        ///     使用指定的信息初始化类的新实例。
        /// </summary>
        /// <param name="name">
        ///     属性的名字，不允许为<c>null</c>，不能包含<see cref="ContentDescriptionEx.AccessorSeparator"/>。
        ///     也不能以<see cref="ContentDescriptionEx.XmlAttributePrefix"/>开始。
        /// </param>
        /// <param name="initialValue">
        ///     通过<see cref="ContentObject.New()"/>方法新创建对象时，设置的该属性的初始值。
        /// </param>
        /// <param name="access">
        ///     属性的访问权限。
        /// </param>
        /// <param name="description">
        ///     描述属性功能、用法的字符串。
        /// </param>
        /// <param name="category">
        ///     属性的类别。
        /// </param>
        public DateTimePropertyDescriptor(string name, ContentObjectPropertyAccess access,
            DateTime initialValue, string description = null, string category = null)
            : base(name, DateTimePropertyTypeProvider.Instance, initialValue, access, description, category)
        {
        }
        #endregion
    }
}
