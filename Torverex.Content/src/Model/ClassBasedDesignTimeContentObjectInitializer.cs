/*
 * Picks design-time objects by content class: it claims any object whose type's content class is a
 * kind of the class given at construction.
 */
using System;

namespace Torverex.Content.Model
{
    public sealed class ClassBasedDesignTimeContentObjectInitializer : DesignTimeContentObjectInitializer
    {
        public ClassBasedDesignTimeContentObjectInitializer(ContentClass contentClass)
        {
            this.ContentClass = contentClass;
        }

        public override bool IsInitializerFor(DesignTimeContentObject designTimeContentObject)
        {
            return designTimeContentObject.Type.ContentClass.IsKindOf(this.ContentClass);
        }

        readonly ContentClass ContentClass;
    }
}
