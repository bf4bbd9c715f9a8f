/*
 * Defines the one-dimensional color gradient effect: four design-time property descriptors, the
 * content class that lists them, and its object type. Static field initializers run before the
 * static constructor body. So the descriptors already exist when the constructor attaches
 * attributes to them and gathers them into the class as a 1D render effect.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using Torverex.Scripting.Compatibility;
    using Torverex.Content.Model;
    using Torverex.Content.Model.Attributes;
    using Torverex.OldRenderEngine.Resources;

    public static class ColorGradientEffect
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        /// <summary>
        /// Starts from ProPhotoGradient.RgbGradient and, unlike the other descriptors, uses the
        /// plain word gradient for both of its first two strings.
        /// </summary>
        public static readonly ProPhotoGradientPropertyDescriptor PropertyGradient =
            new ProPhotoGradientPropertyDescriptor(
                "gradient",
                "gradient",
                ContentObjectPropertyAccess.Design,
                ProPhotoGradient.RgbGradient,
                "Color gradient to be rendered.");

        /// <summary>
        /// The default of 1 lets one gradient period span all devices; at 0.5, one period would
        /// span half of them.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyGradientWidth = new DoublePropertyDescriptor(
            "{01BC85D4-4428-4405-ACCE-CA99E44128BE}",
            "{631DEE07-2C26-4FB4-9BD9-F881910CA6CE}",
            ContentObjectPropertyAccess.Design,
            1,
            "Percentage of all optical devices to be occupied by one period of gradient.");

        /// <summary>
        /// At the default of 0.25, one cycle over the gradient width takes 1 / 0.25 = 4 seconds.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyCyclesPerSecond = new DoublePropertyDescriptor(
            "{91201BAA-C23F-44A4-810C-F85CD2E47ADD}",
            "{0206C220-0FB6-41D0-BF29-FC26388C22BD}",
            ContentObjectPropertyAccess.Design,
            0.25,
            "Number of movement cycles over gradient width per second. If 0, gradient will not be moved at all.");

        public static readonly BoolPropertyDescriptor PropertyInvertDirection = new BoolPropertyDescriptor(
            "{91201BAA-C23F-44A4-810C-F85CD2E47ADD}",
            "{0676C0BB-CA9C-4C9E-BAC7-8C9583D0DB57}",
            ContentObjectPropertyAccess.Design,
            false,
            "Inverts movement direction along X axis. May be useful when cyclic flipping.");

        static ColorGradientEffect()
        {
            // Each descriptor is marked inspectable. Width is bounded to 0 to 1 and speed to 0 to
            // 60 cycles per second, while gradient and direction get no range.
            Class = new ContentClass(
                "{7DDE58DD-85B3-43FD-A045-B80B4D2AF2D1}",
                "Color Gradient Effect",
                ObjectBrowserGlyphs.ColorGradientEffect,
                ColorEffectContentClasses.RenderEffect1D,
                new ContentObjectPropertyDescriptor[]
                    {
                        PropertyGradient.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                        PropertyGradientWidth.AddAttributes(
                            new ContentObjectPropertyInspectableAttribute(),
                            new ContentObjectPropertyValueRangeAttribute(0d, 1d)),
                        PropertyCyclesPerSecond.AddAttributes(
                            new ContentObjectPropertyInspectableAttribute(),
                            new ContentObjectPropertyValueRangeAttribute(0d, 60d)),
                        PropertyInvertDirection.AddAttributes(
                            new ContentObjectPropertyInspectableAttribute())
                    });

            // The type reuses the class identifier and name.
            Type = new ContentObjectType(
                "{7DDE58DD-85B3-43FD-A045-B80B4D2AF2D1}",
                "Color Gradient Effect",
                Class);
        }
    }
}
