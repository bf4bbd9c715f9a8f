/*
 * Describes the running text effect as a 2D render effect with nine inspectable properties: speed,
 * chain padding, text, font, resolution, render mode, size, height and alignment. The two private
 * enum property types are initialized first, then the descriptors, then the static constructor
 * runs, because C# executes static field initializers in textual order before the constructor
 * body. The constructor attaches an inspectable attribute to each descriptor, builds Class under
 * RenderEffect2D, and then makes Type from it.
 */
using System;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class RunningTextEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        //--------------enum

        private static readonly EnumPropertyType<RunningTextRenderModes> s_runningTextRenderModessPropertyType =
            new EnumPropertyType<RunningTextRenderModes>("RunningTextRenderMode");
        /// <summary>
        /// Both enum property types must stay above the descriptors that use them as their type
        /// argument, or those descriptors would be built with null types.
        /// </summary>
        private static readonly EnumPropertyType<RunningTextAlignment> s_runningTextAlignmentPropertyType = 
            new EnumPropertyType<RunningTextAlignment>("RunningTextAlignment");

        /// <summary>
        /// Velocity and the other double descriptors default to 1.0. Some descriptors in this class
        /// pass an identifier and a display name, while others pass only a name.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyVelocity = new DoublePropertyDescriptor(
            identifier: "Velocity",
            displayName: Strings.PropertyVelocity,
            access: ContentObjectPropertyAccess.FullAccess,
            initialValue: 1.0,
            description: PropertyDescriptions.Velocity);

        public static readonly DoublePropertyDescriptor PropertyChainPaddingFactor = new DoublePropertyDescriptor(
            name: "ChainPaddingFactor",
            access: ContentObjectPropertyAccess.FullAccess,
            initialValue: 1.0,
            description: PropertyDescriptions.ChainPaddingFactor);

        /// <summary>
        /// The default text and the default font name come from the Strings resources rather than
        /// from literals.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyText = new StringPropertyDescriptor(
            name: "Text",
            access: ContentObjectPropertyAccess.FullAccess,
            initialValue: Strings.TextDefaultValue,
            description: PropertyDescriptions.Text);

        public static readonly FontFamilyStringPropertyDescriptor PropertyFont = new FontFamilyStringPropertyDescriptor(
            name: "Font",
            access: ContentObjectPropertyAccess.FullAccess,
            initialValue: Strings.FontDefaultValue,
            description: PropertyDescriptions.Font);

        /// <summary>
        /// Resolution is an integer that defaults to 72.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyResolution = new IntPropertyDescriptor (
            name: "Resolution", 
            access: ContentObjectPropertyAccess.FullAccess,
            initialValue: 72,
            description: PropertyDescriptions.Resolution);

        /// <summary>
        /// Render mode starts as RunningTextRenderModes.Single and is typed by the private
        /// render-mode enum type above.
        /// </summary>
        public static readonly EnumPropertyDescriptor<RunningTextRenderModes> PropertyRenderMode = new EnumPropertyDescriptor<RunningTextRenderModes>(
            name: "RenderMode",
			access: ContentObjectPropertyAccess.FullAccess,
            type: s_runningTextRenderModessPropertyType,
			initialValue: RunningTextRenderModes.Single, 
            description: PropertyDescriptions.RenderMode);
		
		/// <summary>
		/// Size and Height take their display names from Strings, and both default to 1.0.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertySize = new DoublePropertyDescriptor (
            identifier: "Size", 
			displayName: Strings.Size,
			access: ContentObjectPropertyAccess.FullAccess,
			initialValue: 1.0,
			description: PropertyDescriptions.Size);

        public static readonly DoublePropertyDescriptor PropertyHeight = new DoublePropertyDescriptor(
			identifier: "Height", 
			displayName: Strings.Height,
           access: ContentObjectPropertyAccess.FullAccess,
            initialValue: 1.0,
			description: PropertyDescriptions.Height);
		
		
        /// <summary>
        /// Alignment starts at RunningTextAlignment.Center and is typed by the private alignment
        /// enum type.
        /// </summary>
        public static readonly EnumPropertyDescriptor<RunningTextAlignment> PropertyAlignment =
            new EnumPropertyDescriptor<RunningTextAlignment>(
                name: "Alignment",
                access: ContentObjectPropertyAccess.FullAccess,
                type: s_runningTextAlignmentPropertyType,
                initialValue: RunningTextAlignment.Center,
                description: PropertyDescriptions.Alignment);

        static RunningTextEffect()
        {
            // The display name comes from Strings.NameRunningTextEffect and is reused as the type
            // name below, while the identifier stays the literal RunningTextEffect. None of the
            // nine properties receives a value range attribute, so no bounds are declared for
            // velocity, resolution, size or height.
            Class = new ContentClass(
                displayName: Strings.NameRunningTextEffect,
                identifier: "RunningTextEffect",
                description: ContentClassDescriptions.RunningTextEffect,
                parent: IntensityEffectContentClasses.RenderEffect2D,
                properties: new ContentObjectPropertyDescriptor[] 
                {
                    PropertyVelocity.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertyChainPaddingFactor.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertyText.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertyFont.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertyResolution.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertyRenderMode.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertySize.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertyHeight.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
			        PropertyAlignment.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    )
                }
            );

            // Type is made after Class because it takes the finished class.
            Type = new ContentObjectType(
                name: Strings.NameRunningTextEffect,
                identifier: "RunningTextEffect",
                contentClass: Class
            );
        }
	}
}
