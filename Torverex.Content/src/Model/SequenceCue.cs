/*
 * Builds the cue content class and type, which Sequence uses for its cue collection and cue method
 * arguments. Field initializers create the enum property types and eight property descriptors. The
 * static constructor attaches attributes, builds Class from them, and then builds Type from Class.
 * The two nested holders create property types that refer to cues, and they read Class only once
 * it exists.
 */
using System;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    public static class SequenceCue
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        /// <summary>
        /// Play mode
        /// </summary>
        public static readonly EnumPropertyType<CueMode> CueModeType = new EnumPropertyType<CueMode>("PlayModeType");
        /// <summary>
        /// PropertySkipFadeOutMode uses this enum type, named "SkipFadeMode".
        /// </summary>
        public static readonly EnumPropertyType<SkipFadeMode> SkipFadeoverMode = new EnumPropertyType<Torverex.Content.Model.SkipFadeMode>("SkipFadeMode");
        
        /// <summary>
        /// PropertyRegularFadeOutMode uses this enum type.
        /// </summary>
        public static readonly EnumPropertyType<RegularFadeMode> RegularFadeoverMode = new EnumPropertyType<Torverex.Content.Model.RegularFadeMode>("SequenceFadeMode");

        
        /// <summary>
        /// Default 0 and fully accessible. The static constructor gives it a cue-specific range
        /// attribute rather than the general one.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLength = new TimePropertyDescriptor("Length", "Length", ContentObjectPropertyAccess.FullAccess, 0, Strings.PropertyDescriptionSequenceCueLength, null);
        /// <summary>
        /// Design-time only, defaulting to Continue.
        /// </summary>
        public static readonly EnumPropertyDescriptor<CueMode> PropertyPlaymode = new EnumPropertyDescriptor<CueMode>("Playmode", "Playmode", ContentObjectPropertyAccess.DesignTimeOnly, CueModeType, CueMode.Continue, Strings.PropertyDescriptionSequenceCuePlaymode, null);
        
        /// <summary>
        /// The static constructor bounds these in microseconds, so their default of 1000000 is one
        /// second on that scale.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyFadeInTime = new TimePropertyDescriptor("FadeInTime", "FadeInTime", ContentObjectPropertyAccess.DesignTimeOnly, 1000000, Strings.PropertyDescriptionSequenceCueFadeInTime, null);
        public static readonly TimePropertyDescriptor PropertyFadeOutTime = new TimePropertyDescriptor("FadeOutTime", "FadeOutTime", ContentObjectPropertyAccess.DesignTimeOnly, 1000000, Strings.PropertyDescriptionSequenceCueFadeOutTime, null);
        
        /// <summary>
        /// On by default. Both fade-out modes below also default to MatchSequence.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyUseSequenceFadeTimes = new BoolPropertyDescriptor("UseSequenceFadeTimes", "UseSequenceFadeTimes", ContentObjectPropertyAccess.DesignTimeOnly, true, Strings.PropertyDescriptionSequenceCueUseSequenceFadeTimes, null);
        public static readonly EnumPropertyDescriptor<SkipFadeMode> PropertySkipFadeOutMode = new EnumPropertyDescriptor<SkipFadeMode>("SkipFadeOutMode", "SkipFadeOutMode", ContentObjectPropertyAccess.DesignTimeOnly, SkipFadeoverMode, SkipFadeMode.MatchSequence, Strings.PropertyDescriptionSequenceCueSkipFadeOutMode, null);
        public static readonly EnumPropertyDescriptor<RegularFadeMode> PropertyRegularFadeOutMode = new EnumPropertyDescriptor<RegularFadeMode>("RegularFadeOutMode", "RegularFadeOutMode", ContentObjectPropertyAccess.DesignTimeOnly, RegularFadeoverMode, RegularFadeMode.MatchSequence, Strings.PropertyDescriptionSequenceCueRegularFadeOutMode, null);
        
        /// <summary>
        /// On by default, fully accessible, and shown on the timeline.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsSkipStopPosition = new BoolPropertyDescriptor("IsSkipStopPosition", "IsSkipStopPosition", ContentObjectPropertyAccess.FullAccess, true, Strings.PropertyDescriptionSequenceCueIsSkipStopPosition, null);

        static SequenceCue()
        {

            // The shared upper bound works out as follows: TimeSpan(31,0,0,0).Ticks is
            // 26,784,000,000,000 ticks of 100 ns, and dividing by 10 gives 2,678,400,000,000,
            // which is 31 days in microseconds.
            ContentObjectPropertyDescriptor[] descriptor = new ContentObjectPropertyDescriptor[] 
            { 
                PropertyLength.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(),new ContentObjectPropertySequenceCueValueRangeAttribute(0L, new TimeSpan(31, 0, 0, 0).Ticks / 10)),
                PropertyPlaymode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                
                PropertyFadeInTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, new TimeSpan(31, 0, 0, 0).Ticks / 10)),
                PropertyFadeOutTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, new TimeSpan(31, 0, 0, 0).Ticks / 10)),
                
                PropertyUseSequenceFadeTimes.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertySkipFadeOutMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyRegularFadeOutMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyIsSkipStopPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()),
                
            };

            // The name "cue" and the identifier differ. PropertyTypeRef reuses this identifier
            // string as its type name.
            Class = new ContentClass("cue",
                                     "Torverex.RuntimeContent.Model.SequenceCue",
                                     Strings.PropertyDescriptionSequenceCue,
                                     descriptor,
                                     null);

            // Comes after Class because it is built from it.
            Type = new ContentObjectType("cue",
                                         "cue",
                                         Class);
        }

        internal static class PropertySequenceCues
        {
            /// <summary>
            /// Reading SequenceCue.Class runs SequenceCue's static constructor first if needed, so
            /// the class exists when it is wrapped here. Sequence.PropertyCues uses this type.
            /// </summary>
            public static readonly ObjectRefCollectionPropertyType Instance = new ObjectRefCollectionPropertyType("SequenceCues", SequenceCue.Class);
        }

        internal static class PropertyTypeRef
        {
            /// <summary>
            /// Sequence's GotoCue and StartCue method descriptors use this type as their argument
            /// type.
            /// </summary>
            public static readonly ObjectRefPropertyType Instance = new ObjectRefPropertyType("Torverex.RuntimeContent.Model.SequenceCue", SequenceCue.Class);
        }
    }
}
