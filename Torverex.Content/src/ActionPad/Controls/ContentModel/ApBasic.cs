/*
 * Declares a base content class that carries identity and runtime-state properties. Parent id, id
 * and tag are design-time readable strings with empty defaults, alongside a runtime read-write
 * settings string and an integer last-updated value that defaults to 0. The static constructor
 * publishes only the settings and last-updated descriptors, then builds the class and its object
 * type. ApControl passes this class as one of its two parents.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApBasic
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly StringPropertyDescriptor PropertyParentId =
           new StringPropertyDescriptor(
               "ParentId",
               "ParentId",
               ContentObjectPropertyAccess.DesignTimeRuntimeReadable, "");

        public static readonly StringPropertyDescriptor PropertyId =
           new StringPropertyDescriptor(
               "Id",
               "Id",
               ContentObjectPropertyAccess.DesignTimeRuntimeReadable, "");

        public static readonly StringPropertyDescriptor PropertyTag =
            new StringPropertyDescriptor(
                "Tag",
                "Tag",
                ContentObjectPropertyAccess.DesignTimeRuntimeReadable, "");

        public static readonly StringPropertyDescriptor PropertySettings =
            new StringPropertyDescriptor(
                "Settings",
                "Settings",
                ContentObjectPropertyAccess.RuntimeReadWrite, "");

        public static readonly IntPropertyDescriptor PropertyLastUpdated =
            new IntPropertyDescriptor(
                "LastUpdated", "LastUpdated".Localize(), ContentObjectPropertyAccess.RuntimeReadWrite, 0);


        static ApBasic()
        {
            // The descriptors reach ContentClass in this order, and ParentId, Id and Tag are
            // passed without any added attribute.
            var properties =
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyParentId,
                    PropertyId,
                    PropertyTag,
                    PropertySettings.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                    PropertyLastUpdated.AddAttributes(new ContentObjectPropertyPublishedAttribute())
                };

            // Unlike ApButton and ApControl, no parent class is passed here, only the property
            // array.
            Class = new ContentClass(nameof(ApBasic), nameof(ApBasic)?.Localize(), A.ME.D, properties);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
