/*
 * Searches a design-time content object tree depth-first for the first object whose content class
 * IsKindOf RenderEffect.Class. The object itself is checked before its property values, which are
 * visited in the order Properties enumerates them.
 */
namespace Torverex.Content.Model
{
    /// <summary>
    ///     为<c>ContentObjectSpec</c>类型提供扩展方法。
    /// </summary>
    public static class ContentObjectSpecExtensions
    {
        /// <summary>
        /// 递归内容对象的属性，如果包含<see cref="RenderEffect"/>类型，或者包含<see cref="RenderEffect"/>类型的子类型，则返回该属性的值。
        /// </summary>
        /// <param name="spec">
        /// 用来查找<see cref="RenderEffect"/>类型的内容对象。
        /// </param>
        /// <returns>
        /// 找到的第一个<see cref="RenderEffect"/>的类型。
        /// </returns>
        public static DesignTimeContentObject GetNestedRenderEffect(this DesignTimeContentObject spec)
        {
            // A null root returns null rather than throwing.
            if (spec == null)
                return null;

            // 如果自身为<see cref="RenderEffect"/>，返回自己
            if (spec.Type.ContentClass.IsKindOf(RenderEffect.Class))
                return spec;

            // 否则递归子属性
            DesignTimeContentObject renderEffect = null;
            foreach (var property in spec.Properties)
            {
                // Plain values and nulls fail this cast and are skipped, so only nested content
                // objects are searched.
                var contentObjectProperty = property.Value as DesignTimeContentObject;
                if (contentObjectProperty == null)
                    continue;

                // The first match found inside an earlier property wins over any match in a later
                // property.
                renderEffect = contentObjectProperty.GetNestedRenderEffect();
                if (renderEffect == null)
                    continue;

                break;
            }

            // This is null when no property yields a match, including when spec has no properties.
            return renderEffect;
        }
    }
}
