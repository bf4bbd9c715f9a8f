/*
 * Builds the editor content model for a button. The static field initializers create each property
 * descriptor first, then the static constructor runs. It adds editor attributes to each descriptor
 * and gathers four parent classes. It builds Class from the parents and properties, then builds
 * Type from Class. The runtime runs the static constructor before any static member is first used,
 * so callers that read Class or Type get both already set.
 */
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Editor settings for a button. They inherit from ApControl, ApTextSettings, ApBackgroundImage
    /// and ApImageAlignment, and every property here is inspectable.
    /// </summary>
    public static class ApButtonSettings
    {
        /// <summary>
        /// Assigned once, in the static constructor, from the parent list together with the
        /// property array.
        /// </summary>
        public static readonly ContentClass Class;
        /// <summary>
        /// Takes its display name and identifier straight from Class, so the two always agree.
        /// </summary>
        public static readonly ContentObjectType Type;

        /// <summary>
        /// Text and ActiveText default to null, not an empty string, so code that reads them must
        /// handle null.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyText =
            new StringPropertyDescriptor("Text", A.HC.K(56781),
                ContentObjectPropertyAccess.FullAccess, null, description: A.SE.NY);

        /// <summary>
        /// Gets the same inspectable and multi-line attributes as Text. Unlike Text, its display
        /// name comes from Localize rather than from A.HC.K.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyActiveText =
            new StringPropertyDescriptor("ActiveText", "ActiveText"?.Localize(),
                ContentObjectPropertyAccess.FullAccess, null, description: A.SE.NY);

        /// <summary>
        /// The only descriptor here built without a default value argument. Its identifier comes
        /// from A.HC.K rather than a string literal.
        /// </summary>
        public static readonly StateActionObjectPropertyDescriptor PropertyState =
            new StateActionObjectPropertyDescriptor(A.HC.K(70802), "State".Localize(),
                ContentObjectPropertyAccess.FullAccess, description: A.SE.VY);

        /// <summary>
        /// The display name is the plain string "Font", not localized, and the default font family
        /// comes from A.HC.K.
        /// </summary>
        public static readonly ApFontFamilyStringPropertyDescriptor PropertyFont =
            new ApFontFamilyStringPropertyDescriptor("Font",
                "Font",
                ContentObjectPropertyAccess.FullAccess, A.HC.K(56822),
                description: A.SE.BY);

        /// <summary>
        /// FontSize defaults to 18, and the range attribute added below limits it to 1 through 200.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyFontSize =
            new IntPropertyDescriptor("FontSize",
                "FontSize".Localize(),
                ContentObjectPropertyAccess.FullAccess, 18, description: A.SE.EY);

        /// <summary>
        /// Uses ApShapeMode, not the ApColorPickerShapeMode enum used by the color pickers. Its
        /// identifier comes from A.HC.K, and it defaults to RoundRectangle.
        /// </summary>
        public static readonly EnumPropertyDescriptor<ApShapeMode> PropertyShape = new EnumPropertyDescriptor<ApShapeMode>(
            A.HC.K(72410),
            "Shape",
            ContentObjectPropertyAccess.FullAccess,
            ApShapeModePropertyType.Type,
            ApShapeMode.RoundRectangle,
            description: A.SE.CY);

        /// <summary>
        /// Both background gradients default to the gray gradient, so a new button looks the same
        /// in either state until one of them is changed.
        /// </summary>
        public static readonly ProPhotoGradientPropertyDescriptor PropertyActiveBackground =
            new ProPhotoGradientPropertyDescriptor("ActiveBackground",
                "ActiveBackground".Localize(),
                ContentObjectPropertyAccess.FullAccess,
                Scripting.Compatibility.ProPhotoGradient.GrayGradient,
                description: A.SE.UY);

        /// <summary>
        /// The inactive counterpart of ActiveBackground, with the same default.
        /// </summary>
        public static readonly ProPhotoGradientPropertyDescriptor PropertyInactiveBackground =
            new ProPhotoGradientPropertyDescriptor(
                "InactiveBackground",
                "InactiveBackground".Localize(),
                ContentObjectPropertyAccess.FullAccess,
                Scripting.Compatibility.ProPhotoGradient.GrayGradient,
                description: A.SE.HY);

        /// <summary>
        /// New buttons get a black border.
        /// </summary>
        public static readonly ProPhotoColorPropertyDescriptor PropertyBorderColor =
            new ProPhotoColorPropertyDescriptor(
                "BorderColor",
                "BorderColor".Localize(),
                ContentObjectPropertyAccess.FullAccess,
                Scripting.Compatibility.ProPhotoColors.Black,
                description: A.SE.XY);


        /// <summary>
        /// Preview defaults to Inactive, which sets which of the paired active and inactive values
        /// the editor shows.
        /// </summary>
        public static readonly EnumPropertyDescriptor<ApPreviewMode> PropertyPreview =
            new EnumPropertyDescriptor<ApPreviewMode>(
                "Preview",
                "Preview",
                ContentObjectPropertyAccess.FullAccess,
                ApPreviewModePropertyType.Type,
                ApPreviewMode.Inactive,
                description: A.SE.QY);

        /// <summary>
        /// New buttons start enabled.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyEnable =
            new BoolPropertyDescriptor("Enable",
                "Enable",
                ContentObjectPropertyAccess.FullAccess,
                true,
                A.SE.S);

        /// <summary>
        /// Field initializers run before this body, so every descriptor already exists when
        /// AddAttributes is called on it.
        /// </summary>
        static ApButtonSettings()
        {
            // These parent classes are read during static initialization, so each of them must
            // already be fully built; a cycle back to ApButtonSettings would make it see a null
            // Class.
            IEnumerable<ContentClass> parents = new List<ContentClass>
            {
                ApControl.Class,
                ApTextSettings.Class,
                ApBackgroundImage.Class,
                ApImageAlignment.Class
            };

            // FontSize gets the range attribute that limits it to 1 through 200, and its default
            // of 18 lies inside that range. Text and ActiveText also get the multi-line attribute.
            // Each of the others gets only the inspectable attribute.
            var properties =
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyText.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyMultiLineAttribute()),
                    PropertyActiveText.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyMultiLineAttribute()),

                    PropertyState.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyFont.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyFontSize.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(1, 200)),
                    PropertyShape.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyActiveBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyInactiveBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyBorderColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyPreview.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyEnable.AddAttributes(new ContentObjectPropertyInspectableAttribute())
                };

            // Uses the constructor overload that takes a parent list, unlike the classes that pass
            // properties alone.
            Class = new ContentClass(nameof(ApButtonSettings), nameof(ApButtonSettings).Localize(),
                A.ME.KY, parents, properties);

            // Reads Class, which the statement above has just set.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
