/*
 * Describes the Sequence content class: its enum property types, its property descriptors and its
 * script-callable method descriptors, plus the class and the single content type built from them.
 * Static field initializers create every descriptor first. The static constructor then attaches
 * attributes while assembling Class, and only after that builds Type from Class. The class is
 * built on PropertyAnimator.Class, and its identifier is that class's identifier with ".Sequence"
 * appended. Cue-related descriptors read members of SequenceCue, so SequenceCue's static
 * initialization runs as part of this one.
 */
using System;
using Torverex.Content.Model.Animation;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    public static class Sequence
    {
        #region Content Object Methods

        #region SequenceItem Methods

        public static string MethodStart;
        public static string MethodPause;
        public static string MethodContinue;
        public static string MethodStop;

        #endregion SequenceItem Methods

        #region Sequence Methods

        public static string MethodSetFinish;
        public static string MethodGotoPrevCue;
        public static string MethodGotoNextCue;
        public static string MethodGotoCue;
        public static string MethodStartCue;

        #endregion Sequence Methods

        #endregion

        /// <summary>
        /// Assigned in the static constructor after Class, because the type is created from the
        /// finished class. Outside code that reads it first causes that constructor to run.
        /// </summary>
        public static readonly ContentObjectType Type;

        /// <summary>
        /// Set in the static constructor from all 26 property descriptors below, with their
        /// attributes added, and all nine method descriptors.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// The enum property type is named "SequencePlaybackState" and wraps the scripting layer's
        /// PlaybackState enum. PropertyPlaybackState uses it.
        /// </summary>
        public static readonly EnumPropertyType<Torverex.Scripting.Compatibility.PlaybackState> PlaybackState = new EnumPropertyType<Torverex.Scripting.Compatibility.PlaybackState>("SequencePlaybackState");

        /// <summary>
        /// CueFadeMode, CueSkipFadeMode and SequenceFadeOutMode all use this enum type, so they
        /// share one set of values.
        /// </summary>
        public static readonly EnumPropertyType<SequenceFadeMode> Fademode = new EnumPropertyType<SequenceFadeMode>("SequenceFadeMode");

        /// <summary>
        /// PropertyBlendMode's enum type.
        /// </summary>
        public static readonly EnumPropertyType<SequenceBlendMode> Blendmode = new EnumPropertyType<SequenceBlendMode>("SequenceBlendMode");

        #region Content Object Properties

        /// <summary>
        /// Integer with default 0. Unlike ExcludeCollection and MutexPosition, the class attaches
        /// no range attribute to it, so no lower bound of 0 is declared.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyPriority = new IntPropertyDescriptor("Priority", "Priority", ContentObjectPropertyAccess.FullAccess, 0, Strings.PropertyDescriptionSequencePriority, null);

        /// <summary>
        /// The static constructor restricts it to 0 through Int32.MaxValue.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyExcludeCollection = new IntPropertyDescriptor("ExcludeCollection", "ExcludeCollection", ContentObjectPropertyAccess.FullAccess, 0, Strings.PropertyDescriptionSequenceExcludeCollection, null);

        /// <summary>
        /// Readable at runtime but set at design time. The static constructor gives it the same
        /// range as ExcludeCollection, 0 through Int32.MaxValue.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyMutexPosition = new IntPropertyDescriptor("MutexPosition", "MutexPosition", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, 0, Strings.PropertyDescriptionSequenceMutexPosition, null);

        /// <summary>
        /// A collection of object references whose element type comes from
        /// SequenceItemsProperty.Type. The default value is an empty collection, created once when
        /// this field is initialized.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyItems = new ObjectRefCollectionPropertyDescriptor("Items", "Items", ContentObjectPropertyAccess.FullAccess, SequenceItemsProperty.Type, new CollectionPropertyValue<DesignTimeContentObject>(), Strings.PropertyDescriptionSequenceItems, null);

        /// <summary>
        /// Reading SequenceCue.PropertySequenceCues.Instance here runs SequenceCue's static
        /// initialization if it has not run yet, so the cue class exists before this descriptor
        /// refers to it.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyCues = new ObjectRefCollectionPropertyDescriptor("SequenceCues", "SequenceCues", ContentObjectPropertyAccess.FullAccess, SequenceCue.PropertySequenceCues.Instance, new CollectionPropertyValue<DesignTimeContentObject>(), Strings.PropertyDescriptionSequenceCues, null);

        /// <summary>
        /// Same shape as Items, with its element type taken from
        /// SequenceTriggerPointsProperty.Type.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyTriggerPoints = new ObjectRefCollectionPropertyDescriptor("TriggerPoints", "TriggerPoints", ContentObjectPropertyAccess.FullAccess, SequenceTriggerPointsProperty.Type, new CollectionPropertyValue<DesignTimeContentObject>(), Strings.PropertyDescriptionSequenceTriggerPoints, null);

        /// <summary>
        /// Time with default 0. The static constructor limits it to 0 through Int64.MaxValue, so
        /// negative start times fall outside the declared range.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyStart = new TimePropertyDescriptor("Start", "Start", ContentObjectPropertyAccess.FullAccess, 0, Strings.PropertyDescriptionSequenceStart, null);

        /// <summary>
        /// Begin and End are design-time only, shown on the timeline and each bounded to 0 through
        /// Int64.MaxValue. Each range covers one value only; nothing here relates Begin to End.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLoopSegmentBegin = new TimePropertyDescriptor("LoopSegmentBegin", "LoopSegmentBegin", ContentObjectPropertyAccess.DesignTimeOnly, 0, Strings.PropertyDescriptionSequenceLoopSegmentBegin, null);

        public static readonly TimePropertyDescriptor PropertyLoopSegmentEnd = new TimePropertyDescriptor("LoopSegmentEnd", "LoopSegmentEnd", ContentObjectPropertyAccess.DesignTimeOnly, 0, Strings.PropertyDescriptionSequenceLoopSegmentEnd, null);

        /// <summary>
        /// The loop segment is off by default.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyLoopSegmentEnable = new BoolPropertyDescriptor("LoopSegmentEnable", "LoopSegmentEnable", ContentObjectPropertyAccess.DesignTimeOnly, false, Strings.PropertyDescriptionSequenceLoopSegmentEnable, null);

        /// <summary>
        /// Whole-sequence looping is on by default and is fully accessible, unlike the
        /// design-time-only loop segment properties above.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyLoop = new BoolPropertyDescriptor("Loop", "Loop", ContentObjectPropertyAccess.FullAccess, true, Strings.PropertyDescriptionSequenceLoop, null);

        /// <summary>
        /// Its name is "PlaybackState" but its identifier is "SequencePlaybackState". Lookups by
        /// identifier must use the second string. It defaults to Idle and is published, not
        /// inspectable.
        /// </summary>
        public static readonly EnumPropertyDescriptor<Torverex.Scripting.Compatibility.PlaybackState> PropertyPlaybackState = new EnumPropertyDescriptor<Torverex.Scripting.Compatibility.PlaybackState>("PlaybackState", "SequencePlaybackState", ContentObjectPropertyAccess.RuntimeOwnerWrite, PlaybackState, Torverex.Scripting.Compatibility.PlaybackState.Idle, Strings.PropertyDescriptionSequencePlaybackState, null);

        /// <summary>
        /// Runtime read/write flag, default false. It is published, not inspectable.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFinishing = new BoolPropertyDescriptor("IsFinishing", "IsFinishing", ContentObjectPropertyAccess.RuntimeReadWrite, false, Strings.PropertyDescriptionSequenceIsFinishing, null);

        /// <summary>
        /// Runtime read/write flag with no description string. The static constructor marks it
        /// published.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyStopping = new BoolPropertyDescriptor("IsStopping", "IsStopping", ContentObjectPropertyAccess.RuntimeReadWrite, false, null, null);

        /// <summary>
        /// Defaults to 100 and is limited to 0 through 100. It is the one descriptor in this class
        /// that is both inspectable and published.
        /// </summary>
        public static readonly FloatPropertyDescriptor PropertyOpacity = new FloatPropertyDescriptor("Opacity", "Opacity", ContentObjectPropertyAccess.FullAccess, 100.0F, Strings.PropertyDescriptionSequenceOpacity, null);

        /// <summary>
        /// Both cue fade modes are design-time only and default to DoNothing. SequenceFadeOutMode
        /// defaults to CrossFade instead.
        /// </summary>
        public static readonly EnumPropertyDescriptor<SequenceFadeMode> PropertyCueFadeMode = new EnumPropertyDescriptor<SequenceFadeMode>("CueFadeMode", "CueFadeMode", ContentObjectPropertyAccess.DesignTimeOnly, Fademode, SequenceFadeMode.DoNothing, Strings.PropertyDescriptionSequenceCueFadeMode, null);

        public static readonly EnumPropertyDescriptor<SequenceFadeMode> PropertyCueSkipFadeMode = new EnumPropertyDescriptor<SequenceFadeMode>("CueSkipFadeMode", "CueSkipFadeMode", ContentObjectPropertyAccess.DesignTimeOnly, Fademode, SequenceFadeMode.DoNothing, Strings.PropertyDescriptionSequenceCueSkipFadeMode, null);

        /// <summary>
        /// Both cue fade times default to 1000000, the same value as SequenceCue's FadeInTime and
        /// FadeOutTime defaults. The static constructor bounds them to 0 through Int64.MaxValue.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyCueFadeInTime = new TimePropertyDescriptor("CueFadeInTime", "CueFadeInTime", ContentObjectPropertyAccess.DesignTimeOnly, 1000000, Strings.PropertyDescriptionSequenceCueFadeInTime, null);

        public static readonly TimePropertyDescriptor PropertyCueFadeOutTime = new TimePropertyDescriptor("CueFadeOutTime", "CueFadeOutTime", ContentObjectPropertyAccess.DesignTimeOnly, 1000000, Strings.PropertyDescriptionSequenceCueFadeOutTime, null);

        /// <summary>
        /// Runtime read/write and published, with default 0.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyPlayerStartOffset = new TimePropertyDescriptor("PlayerStartOffset", "PlayerStartOffset", ContentObjectPropertyAccess.RuntimeReadWrite, 0, Strings.PropertyDescriptionSequencePlayerStartOffset, null);

        /// <summary>
        /// Published. Its access is RuntimeOwnerWrite, the same as PlaybackState.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyPlayerPosition = new TimePropertyDescriptor("PlayerPosition", "PlayerPosition", ContentObjectPropertyAccess.RuntimeOwnerWrite, 0, Strings.PropertyDescriptionSequencePlayerPosition, null);

        /// <summary>
        /// Runtime read/write. The class receives it with no attributes at all, so it is neither
        /// inspectable nor published.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertySequencePosition = new TimePropertyDescriptor("SequencePosition", "SequencePosition", ContentObjectPropertyAccess.RuntimeReadWrite, 0, Strings.PropertyDescriptionSequencePosition, null);

        /// <summary>
        /// Defaults to 2000000, twice the cue fade defaults. It is readable at runtime, and the
        /// static constructor marks it inspectable without a range attribute.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertySequenceFadeOutTime = new TimePropertyDescriptor("SequenceFadeOutTime", "SequenceFadeOutTime", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, 2000000, Strings.PropertyDescriptionSequenceSequenceFadeOutTime, null);

        /// <summary>
        /// Defaults to 0. The static constructor bounds it to 0 through Int64.MaxValue.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertySequenceFadeInTime = new TimePropertyDescriptor("SequenceFadeInTime", "SequenceFadeInTime", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, 0, Strings.PropertyDescriptionSequenceSequenceFadeInTime, null);

        /// <summary>
        /// Defaults to CrossFade, using the shared Fademode enum type.
        /// </summary>
        public static readonly EnumPropertyDescriptor<SequenceFadeMode> PropertySequenceFadeOutMode = new EnumPropertyDescriptor<SequenceFadeMode>("SequenceFadeOutMode", "SequenceFadeOutMode", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, Fademode, SequenceFadeMode.CrossFade, Strings.PropertyDescriptionSequenceSequenceFadeOutMode, null);

        /// <summary>
        /// Defaults to EffectBased. Its description is an empty string rather than a Strings entry.
        /// </summary>
        public static readonly EnumPropertyDescriptor<SequenceBlendMode> PropertyBlendMode = new EnumPropertyDescriptor<SequenceBlendMode>("SequenceBlendMode", "SequenceBlendMode", ContentObjectPropertyAccess.FullAccess, Blendmode, SequenceBlendMode.EffectBased, "", null);

        #endregion Content Object Properties

        #region Content Object Method Descriptors

        /// <summary>
        /// Start, Pause, Continue and Stop take no argument list (null) and are registered on Class
        /// in that order, ahead of the cue methods.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStart = new ContentObjectMethodDescriptor("Start", null, null, Strings.MethodDescriptionSequenceStart);

        public static readonly ContentObjectMethodDescriptor MethodDescriptorPause = new ContentObjectMethodDescriptor("Pause", null, null, Strings.MethodDescriptionSequencePause);

        public static readonly ContentObjectMethodDescriptor MethodDescriptorContinue = new ContentObjectMethodDescriptor("Continue", null, null, Strings.MethodDescriptionSequenceContinue);

        public static readonly ContentObjectMethodDescriptor MethodDescriptorStop = new ContentObjectMethodDescriptor("Stop", null, null, Strings.MethodDescriptionSequenceStop);

        /// <summary>
        /// Takes one input argument of BoolProperty.Type named "setFinish".
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorSetFinish = new ContentObjectMethodDescriptor("SetFinish", new[] 
                                                                                                                                            { 
                                                                                                                                                new ContentObjectMethodArgument(BoolProperty.Type, 
                                                                                                                                                                                "setFinish", 
                                                                                                                                                                                ContentObjectMethodArgumentDirection.In, 
                                                                                                                                                                                Strings.MethodArgumentDescriptionSequenceFinishing) 
                                                                                                                                            }, null, Strings.MethodDescriptionSequenceSetFinish);

        /// <summary>
        /// The registered method name is "GotoPreviousCue", not the field's "GotoPrevCue", so
        /// callers that look methods up by name must use the registered string.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoPrevCue = new ContentObjectMethodDescriptor("GotoPreviousCue", null, null, Strings.MethodDescriptionSequenceGotoPrevCue);

        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoNextCue = new ContentObjectMethodDescriptor("GotoNextCue", null, null, Strings.MethodDescriptionSequenceGotoNextCue);

        /// <summary>
        /// GotoCue and StartCue each take one input argument named "cue". Its type is
        /// SequenceCue.PropertyTypeRef.Instance, a reference to SequenceCue.Class, and reading it
        /// also triggers SequenceCue's static initialization.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoCue = new ContentObjectMethodDescriptor("GotoCue", new[] 
                                                                                                                                        { 
                                                                                                                                            new ContentObjectMethodArgument(SequenceCue.PropertyTypeRef.Instance,
                                                                                                                                                                            "cue", 
                                                                                                                                                                            ContentObjectMethodArgumentDirection.In, 
                                                                                                                                                                            Strings.MethodArgumentDescriptionSequenceCue) 
                                                                                                                                        }, null, Strings.MethodDescriptionSequenceGotoCue);

        public static readonly ContentObjectMethodDescriptor MethodDescriptorStartCue = new ContentObjectMethodDescriptor("StartCue", new[] 
                                                                                                                                            { 
                                                                                                                                                new ContentObjectMethodArgument(SequenceCue.PropertyTypeRef.Instance,
                                                                                                                                                                                "cue", 
                                                                                                                                                                                ContentObjectMethodArgumentDirection.In, 
                                                                                                                                                                                Strings.MethodArgumentDescriptionSequenceCue) 
                                                                                                                                            }, null, Strings.MethodDescriptionSequenceStartCue);

        #endregion

        #region Class Identifiers

        internal static class Identifiers
        {
            /// <summary>
            /// Built from PropertyAnimator.Class.Identifier, so reading it first initializes
            /// PropertyAnimator's class. If that identifier were "A", this would be "A.Sequence".
            /// </summary>
            public static readonly string Class = PropertyAnimator.Class.Identifier + ".Sequence";
        }

        #endregion Class Identifiers

        /// <summary>
        /// C# runs every static field initializer above before this body, so all descriptors exist
        /// when the arrays below are filled.
        /// </summary>
        static Sequence()
        {
            // The derived identifier serves as both name and identifier. The range attributes set
            // the allowed values: integers 0 through Int32.MaxValue, times 0 through
            // Int64.MaxValue, opacity 0 through 100. What the class holds is the value returned by
            // each AddAttributes call.
            Class = new ContentClass(Identifiers.Class,
                                     Identifiers.Class,
                                     Strings.ClassDescriptionSequence,
                                     PropertyAnimator.Class,
                                     new ContentObjectPropertyDescriptor[] 
                                     {
                                         PropertyPriority.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                                         
                                         PropertyExcludeCollection.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                                                                                  new ContentObjectPropertyValueRangeAttribute(0, Int32.MaxValue)),
                                         
                                         PropertyMutexPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                                                                             new ContentObjectPropertyValueRangeAttribute(0, Int32.MaxValue)),
                                         
                                         PropertyItems.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                                         
                                         PropertyCues.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                                         
                                         PropertyTriggerPoints.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                                         
                                         PropertyStart.AddAttributes(new ContentObjectPropertyInspectableAttribute(), 
                                                                     new ContentObjectPropertyValueRangeAttribute(0L, Int64.MaxValue)),

                                         PropertyLoopSegmentBegin.AddAttributes(new ContentObjectPropertyInspectableAttribute(), 
                                                                                new ContentObjectPropertyTimelineRepresentedAttribute(),
                                                                                new ContentObjectPropertyValueRangeAttribute(0L, Int64.MaxValue)),

                                         PropertyLoopSegmentEnd.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                                                                              new ContentObjectPropertyTimelineRepresentedAttribute(),
                                                                              new ContentObjectPropertyValueRangeAttribute(0L, Int64.MaxValue)),
                                         
                                         PropertyLoopSegmentEnable.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                                         PropertyLoop.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                                         PropertyPlaybackState.AddAttributes(new ContentObjectPropertyPublishedAttribute()),

                                         PropertyFinishing.AddAttributes(new ContentObjectPropertyPublishedAttribute()),

                                         PropertyOpacity.AddAttributes(new ContentObjectPropertyInspectableAttribute(), 
                                                                       new ContentObjectPropertyPublishedAttribute(),
                                                                       new ContentObjectPropertyValueRangeAttribute(0.0F, 100.0F)),
                                        
                                         PropertyCueFadeMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                                         PropertyCueSkipFadeMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                                                
                                         PropertyCueFadeInTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(), 
                                                                             new ContentObjectPropertyValueRangeAttribute(0L, Int64.MaxValue)),

                                         PropertyCueFadeOutTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(), 
                                                                              new ContentObjectPropertyValueRangeAttribute(0L, Int64.MaxValue)),

                                         PropertyPlayerStartOffset.AddAttributes(new ContentObjectPropertyPublishedAttribute()),

                                         PropertyPlayerPosition.AddAttributes(new ContentObjectPropertyPublishedAttribute()),

                                         PropertySequencePosition,

                                         PropertySequenceFadeOutTime.AddAttributes(new ContentObjectPropertyInspectableAttribute()), 

                                         PropertySequenceFadeInTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(), 
                                                                                  new ContentObjectPropertyValueRangeAttribute(0L, Int64.MaxValue)),

                                         PropertySequenceFadeOutMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                                         PropertyStopping.AddAttributes(new ContentObjectPropertyPublishedAttribute()),

                                         PropertyBlendMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                                     }, new ContentObjectMethodDescriptor[]
                                        {
                                            MethodDescriptorStart,
                                            MethodDescriptorPause,
                                            MethodDescriptorContinue,
                                            MethodDescriptorStop,
                                            MethodDescriptorSetFinish,
                                            MethodDescriptorGotoPrevCue,
                                            MethodDescriptorGotoNextCue,
                                            MethodDescriptorGotoCue,
                                            MethodDescriptorStartCue
                                        });

            #region Content Type

            // Must follow the Class assignment, because it passes the finished class. It is a
            // plain ContentObjectType, so sequences get the base short description.
            Type = new ContentObjectType(Identifiers.Class,
                                         Identifiers.Class,
                                         Class);

            #endregion Content Type
        }
    }
}
