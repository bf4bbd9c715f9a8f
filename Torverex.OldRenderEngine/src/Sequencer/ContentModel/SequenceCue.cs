/*
 * Defines the sequence cue content class, its type, and the descriptors for cue length, play mode,
 * fade times and fade modes. Everything is built once in the static constructor, which runs before
 * first use of any member, so callers read the fields as ready singletons. The class has no parent
 * and lists all eight descriptors. Type wraps the class so cue objects can be created from it.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using System;

namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// 	This class contains the constants and utility methods to access the elements of the 
    /// 	class "Cue".
    /// </summary>
    public static class SequenceCue
    {
        /// <summary>
        /// 	Contains the static singleton instance that represents the class "Cue" within the
        /// 	type management of the content model.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// 	Contains the singleton instance that represents the class "Cue" within the type space
        /// 	of the content model. Can be used to instantiate content objects of this type.
        /// </summary>
        public static readonly ContentObjectType Type;

        /// <summary>
        /// The enum descriptors below take these enum property types as arguments, so the static
        /// constructor must set them first.
        /// </summary>
        public static readonly EnumPropertyType<CueMode> CueModeType;
        public static readonly EnumPropertyType<SkipFadeMode> SkipFadeoverMode;
        public static readonly EnumPropertyType<RegularFadeMode> RegularFadeoverMode;

        // Property descriptors
        public static readonly TimePropertyDescriptor PropertyLength;
        /// <summary>
        /// The play mode, skip fade and regular fade descriptors pair with CueModeType,
        /// SkipFadeoverMode and RegularFadeoverMode respectively.
        /// </summary>
        public static readonly EnumPropertyDescriptor<CueMode> PropertyPlaymode;
        public static readonly TimePropertyDescriptor PropertyFadeInTime;
        public static readonly TimePropertyDescriptor PropertyFadeOutTime;
        public static readonly BoolPropertyDescriptor PropertyUseSequenceFadeTimes;
        public static readonly EnumPropertyDescriptor<SkipFadeMode> PropertySkipFadeOutMode;
        public static readonly EnumPropertyDescriptor<RegularFadeMode> PropertyRegularFadeOutMode;
        /// <summary>
        /// The only cue descriptor with runtime access; every other one uses PersistentReadWrite.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsSkipStopPosition;

        /// <summary>
        /// The order matters. The enum types come first because the enum descriptors take them, and
        /// Class comes after every descriptor because it lists them. Swapping these steps would
        /// pass null to a constructor, since unassigned static fields are still null. Type comes
        /// last because it wraps Class.
        /// </summary>
        static SequenceCue()
        {
            CueModeType = new EnumPropertyType<CueMode>(ContentObjectPropertyTypes.SeqCue_Playmode);

            SkipFadeoverMode = new EnumPropertyType<SkipFadeMode>(ContentObjectPropertyTypes.SeqCue_SkipFadeOut);

            RegularFadeoverMode = new EnumPropertyType<RegularFadeMode>(ContentObjectPropertyTypes.SeqCue_RegularFadeoverMode);
            
            // Length defaults to 0 and is limited to 0 through long.MaxValue. It is one of only
            // two cue properties marked for the timeline.
            PropertyLength =
                new TimePropertyDescriptor(ContentObjectPropertyNames.Length, ContentObjectPropertyNames.Length,
                    ContentObjectPropertyAccess.PersistentReadWrite, 0, ContentObjectPropertyDescriptions.SeqCue_Length);

            // New cues default to CueMode.Continue, and the descriptor is marked inspectable only.
            PropertyPlaymode = new EnumPropertyDescriptor<CueMode>(ContentObjectPropertyNames.SeqCue_Playmode, ContentObjectPropertyNames.SeqCue_Playmode, ContentObjectPropertyAccess.PersistentReadWrite, CueModeType, CueMode.Continue, ContentObjectPropertyDescriptions.SeqCue_Playmode,null);
            
            // Fade in and fade out both default to 1000000 and are limited to 0 through
            // long.MaxValue. Neither is marked for the timeline.
            PropertyFadeInTime =
                new TimePropertyDescriptor(ContentObjectPropertyNames.SeqCue_FadeInTime,
                    ContentObjectPropertyNames.SeqCue_FadeInTime, ContentObjectPropertyAccess.PersistentReadWrite,
                    1000000L, ContentObjectPropertyDescriptions.SeqCue_FadeInTime);
            
            PropertyFadeOutTime =
                new TimePropertyDescriptor(ContentObjectPropertyNames.SeqCue_FadeOutTime,
                    ContentObjectPropertyNames.SeqCue_FadeOutTime, ContentObjectPropertyAccess.PersistentReadWrite,
                    1000000L, ContentObjectPropertyDescriptions.SeqCue_FadeOutTime);
            
            // Defaults to true and, like the fade and play mode settings, is marked inspectable
            // only.
            PropertyUseSequenceFadeTimes =
                new BoolPropertyDescriptor(ContentObjectPropertyNames.SeqCue_UseSequenceFadeTimes,
                    ContentObjectPropertyNames.SeqCue_UseSequenceFadeTimes, ContentObjectPropertyAccess.PersistentReadWrite,
                    true, ContentObjectPropertyDescriptions.SeqCue_UseSequenceFadeTimes);

            // The skip and regular fade mode descriptors each default to MatchSequence of their
            // own enum.
            PropertySkipFadeOutMode =
                 new EnumPropertyDescriptor<SkipFadeMode>(ContentObjectPropertyNames.SeqCue_SkipFadeOutMode,
                    ContentObjectPropertyNames.SeqCue_SkipFadeOutMode, ContentObjectPropertyAccess.PersistentReadWrite, SkipFadeoverMode,
                    SkipFadeMode.MatchSequence, ContentObjectPropertyDescriptions.SeqCue_SkipFadeoverMode,
                    null);

            PropertyRegularFadeOutMode =
                 new EnumPropertyDescriptor<RegularFadeMode>(ContentObjectPropertyNames.SeqCue_RegularFadeOutMode,
                    ContentObjectPropertyNames.SeqCue_RegularFadeOutMode, ContentObjectPropertyAccess.PersistentReadWrite, RegularFadeoverMode,
                    RegularFadeMode.MatchSequence, ContentObjectPropertyDescriptions.SeqCue_RegularFadeoverMode,
                     null);

            // Defaults to true. Together with Length, it is the only cue property also marked for
            // the timeline.
            PropertyIsSkipStopPosition =
                new BoolPropertyDescriptor(ContentObjectPropertyNames.SeqCue_IsSkipStopPosition,
                    ContentObjectPropertyNames.SeqCue_IsSkipStopPosition, ContentObjectPropertyAccess.RuntimePersistentReadWrite,
                    true, ContentObjectPropertyDescriptions.SeqCue_IsSkipStopPosition);

            // Define the content class singleton
            Class = 
                new ContentClass(ContentObjectClassNames.SequenceCue,
                    ContentObjectClassIdentifiers.SequenceCue, ContentObjectClassDescriptions.SequenceCue,
                    new ContentObjectPropertyDescriptor[]
                    {
                        PropertyLength.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                            new ContentObjectPropertyTimelineRepresentedAttribute(),
                            new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),

                        PropertyPlaymode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                        PropertyFadeInTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                            new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),

                        PropertyFadeOutTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                            new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),

                        PropertyUseSequenceFadeTimes.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                        PropertySkipFadeOutMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                        PropertyRegularFadeOutMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                        PropertyIsSkipStopPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                            new ContentObjectPropertyTimelineRepresentedAttribute())
                    }, null);

            // Both the name and the identifier come from the class name constant, while Class
            // takes its identifier from ContentObjectClassIdentifiers.
            Type = new ContentObjectType(ContentObjectClassNames.SequenceCue, ContentObjectClassNames.SequenceCue, Class);
        }
        
    }
}
