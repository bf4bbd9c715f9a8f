namespace Torverex.Content
{
    /// <summary>
    /// Texts of the content model. The original resources are not available, so each value is
    /// worded plainly from its key; the hidden-string table gives placeholders.
    /// </summary>
    internal static partial class Resources
    {
        public static string TransformEffectClassIdentifier => "TORVEREX.TransformEffect";

        public static string TransformEffectClassDisplayName => "Transform effect";

        public static string TransformEffectClassDescription => "Transform effect";

        public static string GeneralCategory => "General";

        public static string MapToRgbDescription => "Map to RGB";

        public static string BorderColorDescription => "Border color";

        public static string RingWidthDescription => "Ring width";

        public static string ShowPreviewDescription => "Show preview";

        public static string Torverex_LayeredEffect_Description => "Layered effect";

        public static string Torverex_LayeredEffect_BackgroundVisible_Description => "Background visible";

        public static string Torverex_LayeredEffect_BackgroundEffect_Description => "Background effect";

        public static string Vector3DCollectionPropertyTypeIdentifier => "Vector3DCollection";

        public static string Vector2DSinglePropertyTypeIdentifier => "Vector2DSingle";

        public static string Vector2DPropertyTypeIdentifier => "Vector2D";

        public static string UShortPropertyTypeIdentifier => "UShort";

        public static string ULongPropertyTypeIdentifier => "ULong";

        public static string UIntPropertyTypeIdentifier => "UInt";

        public static string TimePropertyTypeIdentifier => "Time";

        public static string Thickness2DPropertyTypeIdentifier => "Thickness2D";

        public static string StringPropertyTypeIdentifier => "String";

        /// <summary>
        /// Stand-in for the assembly's hidden-string table: the original text is not available, so
        /// each key gives a placeholder made from the key itself (the same key always gives the same
        /// placeholder).
        /// </summary>
        internal static class StringTable
        {
            /// <summary>Returns the placeholder for a hidden string.</summary>
            public static string Get(int key)
            {
                return "str_" + key;
            }
        }

        /// <summary>
        /// Texts of the content model (ContentModelResources); each value is worded plainly from its key.
        /// </summary>
        internal static class ContentModelResources
        {
            public static string CMD0001 => "ContentModelResources.CMD0001";

            public static string CMD0002 => "ContentModelResources.CMD0002";

            public static string CMD0003 => "ContentModelResources.CMD0003";

            public static string CMD0004 => "ContentModelResources.CMD0004";

            public static string CMD0005 => "ContentModelResources.CMD0005";

            public static string CMD0006 => "ContentModelResources.CMD0006";

            public static string CMD0007 => "ContentModelResources.CMD0007";

            public static string CMD0008 => "ContentModelResources.CMD0008";

            public static string CMD0009 => "ContentModelResources.CMD0009";

            public static string CMD0010 => "ContentModelResources.CMD0010";

            public static string CMD0011 => "ContentModelResources.CMD0011";

            public static string CMD0012 => "ContentModelResources.CMD0012";

            public static string CMD0013 => "ContentModelResources.CMD0013";

            public static string CMD0014 => "ContentModelResources.CMD0014";

            public static string CMD0015 => "ContentModelResources.CMD0015";

            public static string CMD0016 => "ContentModelResources.CMD0016";

            public static string CMD0017 => "ContentModelResources.CMD0017";

            public static string CMD0018 => "ContentModelResources.CMD0018";

            public static string CMD0019 => "ContentModelResources.CMD0019";

            public static string CMD0020 => "ContentModelResources.CMD0020";

            public static string CMD0021 => "ContentModelResources.CMD0021";

            public static string CMD0022 => "ContentModelResources.CMD0022";

            public static string CMD0023 => "ContentModelResources.CMD0023";
        }

        /// <summary>
        /// Texts of the content model (Exceptions); each value is worded plainly from its key.
        /// </summary>
        internal static class Exceptions
        {
            public static string E_ContentClassNotDerivedFromRequiredClass => "Exceptions.ContentClassNotDerivedFromRequiredClass";
        }

        /// <summary>
        /// Texts of the content model (KS); each value is worded plainly from its key.
        /// </summary>
        internal static class KS
        {
            public static string InvalidOperationUnableToImportVideo => "KS.InvalidOperationUnableToImportVideo";

            public static string MediaEncodeErrorEmptyVideo => "KS.MediaEncodeErrorEmptyVideo";

            public static string MediaEncodeErrorInvalidChars => "KS.MediaEncodeErrorInvalidChars";

            public static string MediaEncodeErrorInvalidInputFile => "KS.MediaEncodeErrorInvalidInputFile";

            public static string MediaEncodeErrorInvalidThumbnail => "KS.MediaEncodeErrorInvalidThumbnail";
        }

        /// <summary>
        /// Texts of the content model (SequenceItem); each value is worded plainly from its key.
        /// </summary>
        internal static class SequenceItem
        {
            public static string ClassDescription => "SequenceItem.ClassDescription";

            public static string ClassIdentifier => "SequenceItem.ClassIdentifier";

            public static string ClassName => "SequenceItem.ClassName";

            public static string PropertyDescriptionFadeInConfiguration => "SequenceItem.PropertyDescriptionFadeInConfiguration";

            public static string PropertyDescriptionFadeOutConfiguration => "SequenceItem.PropertyDescriptionFadeOutConfiguration";

            public static string PropertyDescriptionIsEnabled => "SequenceItem.PropertyDescriptionIsEnabled";

            public static string PropertyDescriptionLength => "SequenceItem.PropertyDescriptionLength";

            public static string PropertyDescriptionOffset => "SequenceItem.PropertyDescriptionOffset";

            public static string PropertyDescriptionStart => "SequenceItem.PropertyDescriptionStart";

            public static string PropertyDisplayNameFadeInConfiguration => "SequenceItem.PropertyDisplayNameFadeInConfiguration";

            public static string PropertyDisplayNameFadeOutConfiguration => "SequenceItem.PropertyDisplayNameFadeOutConfiguration";

            public static string PropertyDisplayNameIsEnabled => "SequenceItem.PropertyDisplayNameIsEnabled";

            public static string PropertyDisplayNameLength => "SequenceItem.PropertyDisplayNameLength";

            public static string PropertyDisplayNameOffset => "SequenceItem.PropertyDisplayNameOffset";

            public static string PropertyDisplayNameStart => "SequenceItem.PropertyDisplayNameStart";

            public static string PropertyNameFadeInConfiguration => "SequenceItem.PropertyNameFadeInConfiguration";

            public static string PropertyNameFadeOutConfiguration => "SequenceItem.PropertyNameFadeOutConfiguration";

            public static string PropertyNameIsEnabled => "SequenceItem.PropertyNameIsEnabled";

            public static string PropertyNameLength => "SequenceItem.PropertyNameLength";

            public static string PropertyNameOffset => "SequenceItem.PropertyNameOffset";

            public static string PropertyNameStart => "SequenceItem.PropertyNameStart";
        }

        /// <summary>
        /// Texts of the content model (SequenceTriggerPoint); each value is worded plainly from its key.
        /// </summary>
        internal static class SequenceTriggerPoint
        {
            public static string ClassDescription => "SequenceTriggerPoint.ClassDescription";

            public static string ClassIdentifier => "SequenceTriggerPoint.ClassIdentifier";

            public static string ClassName => "SequenceTriggerPoint.ClassName";

            public static string ContentObjectTypeName => "SequenceTriggerPoint.ContentObjectTypeName";

            public static string PropertyDisplayNamePosition => "SequenceTriggerPoint.PropertyDisplayNamePosition";

            public static string PropertyNamePosition => "SequenceTriggerPoint.PropertyNamePosition";
        }

        /// <summary>
        /// Texts of the content model (SolidChannelValueEffect); each value is worded plainly from its key.
        /// </summary>
        internal static class SolidChannelValueEffect
        {
            public static string ClassDescription => "SolidChannelValueEffect.ClassDescription";

            public static string ClassIdentifier => "SolidChannelValueEffect.ClassIdentifier";

            public static string ClassName => "SolidChannelValueEffect.ClassName";

            public static string ClassNameMustInheritFromClass => "SolidChannelValueEffect.ClassNameMustInheritFromClass";

            public static string VValuePropertyDisplayName => "SolidChannelValueEffect.VValuePropertyDisplayName";

            public static string VValuePropertyName => "Value";
        }

        /// <summary>
        /// Texts of the content model (Texts); each value is worded plainly from its key.
        /// </summary>
        internal static class Texts
        {
            public static string T_EffectTypeNameRGBW_ShortDescriptionPrefix => "Texts.EffectTypeNameRGBW_ShortDescriptionPrefix";
        }

        /// <summary>
        /// Texts of the content model (Titles); each value is worded plainly from its key.
        /// </summary>
        internal static class Titles
        {
            public static string T_ColorToRgbwEffectClass => "ColorToRgbwEffectClass";

            public static string T_ContentClassBlendMode => "ContentClassBlendMode";

            public static string T_ContentClassIdentifier_BlendedRgbwEffect => "ContentClassIdentifier_BlendedRgbwEffect";

            public static string T_ContentClassIdentifier_ColorAndIntensityAsRgbwEffect => "ContentClassIdentifier_ColorAndIntensityAsRgbwEffect";

            public static string T_ContentClassIdentifier_IntensityAsRgbwEffect => "ContentClassIdentifier_IntensityAsRgbwEffect";

            public static string T_ContentClassIdentifier_RenderEffect1D => "ContentClassIdentifier_RenderEffect1D";

            public static string T_ContentClassIdentifier_RenderEffect2D => "ContentClassIdentifier_RenderEffect2D";

            public static string T_ContentClassIdentifier_RenderEffect3D => "ContentClassIdentifier_RenderEffect3D";

            public static string T_ContentClassIdentifier_RgbwEffect1D => "ContentClassIdentifier_RgbwEffect1D";

            public static string T_ContentClassIdentifier_RgbwEffect2D => "ContentClassIdentifier_RgbwEffect2D";

            public static string T_ContentClassIdentifier_RgbwEffect3D => "ContentClassIdentifier_RgbwEffect3D";

            public static string T_ContentClassIdentifier_Span1DTo2DRgbwEffect => "ContentClassIdentifier_Span1DTo2DRgbwEffect";

            public static string T_ContentClassIdentifier_Span2DTo3DRgbwEffect => "ContentClassIdentifier_Span2DTo3DRgbwEffect";

            public static string T_ContentClassIdentifier_TransformEffect1D => "ContentClassIdentifier_TransformEffect1D";

            public static string T_ContentClassIdentifier_TransformEffect2D => "ContentClassIdentifier_TransformEffect2D";

            public static string T_ContentClassIdentifier_TransformEffect3D => "ContentClassIdentifier_TransformEffect3D";

            public static string T_ContentObjectTypeIdentifier_BlendedRgbw1DEffect => "BlendedRgbw1DEffect";

            public static string T_ContentObjectTypeIdentifier_BlendedRgbw2DEffect => "BlendedRgbw2DEffect";

            public static string T_ContentObjectTypeIdentifier_BlendedRgbw3DEffect => "BlendedRgbw3DEffect";

            public static string T_ContentObjectTypeIdentifier_BurnBlendMethod => "BurnBlendMethod";

            public static string T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw1DEffect => "ColorAndIntensityAsRgbw1DEffect";

            public static string T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw2DEffect => "ColorAndIntensityAsRgbw2DEffect";

            public static string T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw3DEffect => "ColorAndIntensityAsRgbw3DEffect";

            public static string T_ContentObjectTypeIdentifier_ColorOnlyBlendMethod => "ColorOnlyBlendMethod";

            public static string T_ContentObjectTypeIdentifier_DarkenBlendMethod => "DarkenBlendMethod";

            public static string T_ContentObjectTypeIdentifier_DifferenceBlendMethod => "DifferenceBlendMethod";

            public static string T_ContentObjectTypeIdentifier_DivideBlendMethod => "DivideBlendMethod";

            public static string T_ContentObjectTypeIdentifier_DodgeBlendMethod => "DodgeBlendMethod";

            public static string T_ContentObjectTypeIdentifier_ExclusionBlendMethod => "ExclusionBlendMethod";

            public static string T_ContentObjectTypeIdentifier_HardLightBlendMethod => "HardLightBlendMethod";

            public static string T_ContentObjectTypeIdentifier_IntensityAsRgbw1DEffect => "IntensityAsRgbw1DEffect";

            public static string T_ContentObjectTypeIdentifier_IntensityAsRgbw2DEffect => "IntensityAsRgbw2DEffect";

            public static string T_ContentObjectTypeIdentifier_IntensityAsRgbw3DEffect => "IntensityAsRgbw3DEffect";

            public static string T_ContentObjectTypeIdentifier_LayeredRgbw1DEffect => "LayeredRgbw1DEffect";

            public static string T_ContentObjectTypeIdentifier_LayeredRgbw2DEffect => "LayeredRgbw2DEffect";

            public static string T_ContentObjectTypeIdentifier_LayeredRgbw3DEffect => "LayeredRgbw3DEffect";

            public static string T_ContentObjectTypeIdentifier_LightenBlendMethod => "LightenBlendMethod";

            public static string T_ContentObjectTypeIdentifier_MultiplyBlendMethod => "MultiplyBlendMethod";

            public static string T_ContentObjectTypeIdentifier_NormalBlendMethod => "NormalBlendMethod";

            public static string T_ContentObjectTypeIdentifier_OverlayBlendMethod => "OverlayBlendMethod";

            public static string T_ContentObjectTypeIdentifier_Rgbw1DEffectLayer => "Rgbw1DEffectLayer";

            public static string T_ContentObjectTypeIdentifier_Rgbw2DEffectLayer => "Rgbw2DEffectLayer";

            public static string T_ContentObjectTypeIdentifier_Rgbw3DEffectLayer => "Rgbw3DEffectLayer";

            public static string T_ContentObjectTypeIdentifier_ScreenBlendMethod => "ScreenBlendMethod";

            public static string T_ContentObjectTypeIdentifier_SoftLightBlendMethod => "SoftLightBlendMethod";

            public static string T_ContentObjectTypeIdentifier_SolidRgbw1DEffect => "SolidRgbw1DEffect";

            public static string T_ContentObjectTypeIdentifier_SolidRgbw2DEffect => "SolidRgbw2DEffect";

            public static string T_ContentObjectTypeIdentifier_SolidRgbw3DEffect => "SolidRgbw3DEffect";

            public static string T_ContentObjectTypeIdentifier_Span1DTo2DRgbwEffect => "Span1DTo2DRgbwEffect";

            public static string T_ContentObjectTypeIdentifier_Span2DTo3DRgbwEffect => "Span2DTo3DRgbwEffect";

            public static string T_ContentObjectTypeIdentifier_WhiteOnlyBlendMethod => "WhiteOnlyBlendMethod";

            public static string T_RgbwColorMappingEffect1D => "RgbwColorMappingEffect1D";

            public static string T_RgbwColorMappingEffect2D => "RgbwColorMappingEffect2D";

            public static string T_RgbwColorMappingEffect3D => "RgbwColorMappingEffect3D";
        }

        /// <summary>
        /// Texts of the content model (SkipFadeModeExtensions); each value is worded plainly from its key.
        /// </summary>
        internal static class SkipFadeModeExtensions
        {
            public static string ExceptionMessageFormatInvalidCueSkipBehavior => "Invalid cue skip behavior {0}";

            public static string ExceptionMessageFormatInvalidSkipFadeModeValue => "Invalid skip fade mode value {0}";
        }
        /// <summary>
        /// Name of the SequenceItem property type, worded plainly from its key.
        /// </summary>
        internal static class SequenceItemPropertyType
        {
            public static string SequenceName => "SequenceItem";
        }

        /// <summary>
        /// Name of the Sequence property type, worded plainly from its key.
        /// </summary>
        internal static class SequencePropertyType
        {
            public static string SequenceName => "Sequence";
        }

        /// <summary>
        /// Name of the SequenceTriggerPointCollection property type, worded plainly from its key.
        /// </summary>
        internal static class SequenceTriggerPointCollectionPropertyType
        {
            public static string SequenceTriggerPointCollectionName => "SequenceTriggerPointCollection";
        }

        /// <summary>
        /// Name of the Short property type, worded plainly from its key.
        /// </summary>
        internal static class ShortPropertyType
        {
            public static string Name => "Short";
        }

        /// <summary>
        /// Name of the Size2DCollection property type, worded plainly from its key.
        /// </summary>
        internal static class Size2DCollectionPropertyType
        {
            public static string Name => "Size2DCollection";
        }

        /// <summary>
        /// Name of the Size2D property type, worded plainly from its key.
        /// </summary>
        internal static class Size2DPropertyType
        {
            public static string Name => "Size2D";
        }

        /// <summary>
        /// Name of the Size3DCollection property type, worded plainly from its key.
        /// </summary>
        internal static class Size3DCollectionPropertyType
        {
            public static string Name => "Size3DCollection";
        }

        /// <summary>
        /// Name of the Size3D property type, worded plainly from its key.
        /// </summary>
        internal static class Size3DPropertyType
        {
            public static string Name => "Size3D";
        }

        /// <summary>
        /// Name of the StringEncoding property type, worded plainly from its key.
        /// </summary>
        internal static class StringEncodingPropertyType
        {
            public static string Name => "StringEncoding";
        }
    }
}
