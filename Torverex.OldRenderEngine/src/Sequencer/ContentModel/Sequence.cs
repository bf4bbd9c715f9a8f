using System;
using Torverex.Common;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Defines the content model for sequences.
    /// </summary>
    public static class Sequence
    {
        #region Property type definitions

        /// <summary>
        /// Defines the playback state of a sequence.
        /// </summary>
        public static readonly EnumPropertyType<PlaybackState> PlaybackState = new EnumPropertyType<PlaybackState>("PlaybackState");

        /// <summary>
        /// Defines a fade operation (e.g. on cue change).
        /// </summary>
        public static readonly EnumPropertyType<SequenceFadeMode> Fademode = new EnumPropertyType<SequenceFadeMode>("FadeMode");
        #endregion

        #region Method name definitions

        /// <summary>
        /// Name of the Start method.
        /// </summary>
        public static String MethodStart = "Start";
        /// <summary>
        /// Name of the Pause method.
        /// </summary>
        public static String MethodPause = "Pause";
        /// <summary>
        /// Name of the Continue method.
        /// </summary>
        public static String MethodContinue = "Continue";
        /// <summary>
        /// Name of the Stop method.
        /// </summary>
        public static String MethodStop = "Stop";
        /// <summary>
        /// Name of the SetFinish method.
        /// </summary>
        public static String MethodSetFinish = "SetFinish";
        /// <summary>
        /// Name or the GotoPreviousCue method.
        /// </summary>
        public static String MethodGotoPrevCue = "GotoPreviousCue";
        /// <summary>
        /// Name of the GotoNextCue method.
        /// </summary>
        public static String MethodGotoNextCue = "GotoNextCue";
        /// <summary>
        /// Name of the GotoCue method.
        /// </summary>
        public static String MethodGotoCue = "GotoCue";
        /// <summary>
        /// Name of the StartCue method.
        /// </summary>
        public static String MethodStartCue = "StartCue";
        #endregion

        #region Method descriptors
        /// <summary>
        /// Descriptor of the Start method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStart =
            new ContentObjectMethodDescriptor(MethodStart, null, null,
               Methods.SequenceMethods.Start);
        /// <summary>
        /// Descriptor of the Pause method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorPause =
            new ContentObjectMethodDescriptor(MethodPause, null, null,
               Methods.SequenceMethods.Pause);
        /// <summary>
        /// Descriptor of the Continue method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorContinue =
            new ContentObjectMethodDescriptor(MethodContinue, null, null,
               Methods.SequenceMethods.Continue);
        /// <summary>
        /// Descriptor of the Stop method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStop =
            new ContentObjectMethodDescriptor(MethodStop, null, null,
               Methods.SequenceMethods.Stop);
        /// <summary>
        /// Descriptor of the SetFinish method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorSetFinish =
            new ContentObjectMethodDescriptor(MethodSetFinish,
               new[] { new ContentObjectMethodArgument(BoolProperty.Type, "flag", ContentObjectMethodArgumentDirection.In, "If true, the sequence will skip all repeats and end after the current repeat") },
               null, Methods.SequenceMethods.SetFinish);
        /// <summary>
        /// Descriptor of the GotoPreviousCue method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoPrevCue =
            new ContentObjectMethodDescriptor(MethodGotoPrevCue, null, null,
               Methods.SequenceMethods.GotoPrevCue);
        /// <summary>
        /// Descriptor of the GotoNextCue method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoNextCue =
             new ContentObjectMethodDescriptor(MethodGotoNextCue, null, null,
                 Methods.SequenceMethods.GotoNextCue);
        /// <summary>
        /// Descriptor of the GotoCue method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoCue =
            new ContentObjectMethodDescriptor(MethodGotoCue,
               new[] { new ContentObjectMethodArgument(SequenceItem.Type, "item", ContentObjectMethodArgumentDirection.In, "The reference to a/the cue within this sequence") },
               null, Methods.SequenceMethods.GotoCue);
        /// <summary>
        /// Descriptor of the StartCue method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStartCue =
            new ContentObjectMethodDescriptor(MethodStartCue,
               new[] { new ContentObjectMethodArgument(SequenceItem.Type, "item", ContentObjectMethodArgumentDirection.In, "The reference to a/the cue within this sequence") },
               null, Methods.SequenceMethods.StartCue);
        #endregion

        #region Property descriptors
        /// <summary>
        /// Desrcriptor of the Priority property.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyPriority =
            new IntPropertyDescriptor(nameof(RuntimeSequence.Priority), "Priority", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly, 0, Methods.SequenceProperties.GetPriority);
        /// <summary>
        /// Desrcriptor of the ExcludeCollection property.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyExcludeCollection = new IntPropertyDescriptor(nameof(RuntimeSequence.ExcludeCollection), "ExcludeCollection", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly, 0, Methods.SequenceProperties.GetExcludeCollection);
        /// <summary>
        /// Descriptor of the Items property.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyItems =
            new ObjectRefCollectionPropertyDescriptor(nameof(RuntimeSequence.Items), nameof(RuntimeSequence.Items), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly,
             SequenceItem.Type, new CollectionPropertyValue<Content.Model.DesignTimeContentObject>(), Methods.SequenceProperties.GetItems);
        /// <summary>
        /// Descriptor of the Cues property.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyCues =
            new ObjectRefCollectionPropertyDescriptor(nameof(RuntimeSequence.Cues), nameof(RuntimeSequence.Cues), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly,
             SequenceCue.Type, new CollectionPropertyValue<Content.Model.DesignTimeContentObject>(), Methods.SequenceProperties.GetCues);
        /// <summary>
        /// Descriptor of the TriggerPoints property.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyTriggerPoints =
            new ObjectRefCollectionPropertyDescriptor(nameof(RuntimeSequence.TriggerPoints), nameof(RuntimeSequence.TriggerPoints), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly,
             TriggerPoint.Type, new CollectionPropertyValue<Content.Model.DesignTimeContentObject>(), Methods.SequenceProperties.GetTriggerPoints);

        /// <summary>
        /// Desrcriptor of the Start property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyStart =
            new TimePropertyDescriptor(nameof(RuntimeSequence.Start), nameof(RuntimeSequence.Start), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly, 0L, Methods.SequenceProperties.GetStart);
        /// <summary>
        /// Descriptor of the LoopSegmentBegin property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLoopSegmentBegin =
            new TimePropertyDescriptor(nameof(RuntimeSequence.LoopSegmentBegin), nameof(RuntimeSequence.LoopSegmentBegin), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Constant, 0L, Methods.SequenceProperties.GetLoopSegmentBegin);
        /// <summary>
        /// Descriptor of the LoopSegmentEnd property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLoopSegmentEnd =
            new TimePropertyDescriptor(nameof(RuntimeSequence.LoopSegmentEnd), nameof(RuntimeSequence.LoopSegmentEnd), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Constant, 0L, Methods.SequenceProperties.GetLoopSegmentEnd);
        /// <summary>
        /// Descriptor of the LoopSegmentEnable property.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyLoopSegmentEnable =
               new BoolPropertyDescriptor(nameof(RuntimeSequence.LoopSegmentEnabled), nameof(RuntimeSequence.LoopSegmentEnabled), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Constant, false, Methods.SequenceProperties.GetLoopSegmentEnabled);
        /// <summary>
        /// Descriptor of the Loop property.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyLoop =
            new BoolPropertyDescriptor(nameof(RuntimeSequence.Loop), nameof(RuntimeSequence.Loop), ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly, false, Methods.SequenceProperties.GetLoop);
        /// <summary>
        /// Descriptor of the PlaybackState property.
        /// </summary>
        public static readonly EnumPropertyDescriptor<PlaybackState> PropertyPlaybackState =
            new EnumPropertyDescriptor<PlaybackState>(nameof(RuntimeSequence.PlaybackState), "PlaybackState", ContentObjectPropertyAccess.Runtime | ContentObjectPropertyAccess.ReadWrite,
                Sequence.PlaybackState, ContentModel.PlaybackState.Stopped, Methods.SequenceProperties.GetPlaybackState);
        /// <summary>
        /// Descriptor of the Finishing property.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFinishing =
            new BoolPropertyDescriptor(nameof(RuntimeSequence.Finishing), nameof(RuntimeSequence.Finishing), ContentObjectPropertyAccess.Runtime | ContentObjectPropertyAccess.WriteOnce, false, Methods.SequenceProperties.GetFinishing);
        /// <summary>
        /// Descriptor of the Stopping property.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyStopping =
             new BoolPropertyDescriptor(nameof(RuntimeSequence.Stopping), nameof(RuntimeSequence.Stopping), ContentObjectPropertyAccess.Runtime | ContentObjectPropertyAccess.WriteOnce, false);
        /// <summary>
        /// Desrcriptor of the Opacity property.
        /// </summary>
        public static readonly FloatPropertyDescriptor PropertyOpacity =
            new FloatPropertyDescriptor(nameof(RuntimeSequence.Opacity), "Opacity", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Readonly, 100F, Methods.SequenceProperties.GetOpacity);

        /// <summary>
        /// Desrcriptor of the CueFadeMode property.
        /// </summary>
        public static readonly EnumPropertyDescriptor<SequenceFadeMode> PropertyCueFadeMode =
            new EnumPropertyDescriptor<SequenceFadeMode>(nameof(RuntimeSequence.CueFadeMode), "Cue fade mode", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Constant,
                Fademode, SequenceFadeMode.DoNothing, Methods.SequenceProperties.GetCueFadeMode);
        /// <summary>
        /// Desrcriptor of the CueSkipFadeMode property.
        /// </summary>
        public static readonly EnumPropertyDescriptor<SequenceFadeMode> PropertyCueSkipFadeMode =
             new EnumPropertyDescriptor<SequenceFadeMode>(nameof(RuntimeSequence.CueSkipFadeMode), "Cue skip fade mode", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Constant,
                Fademode, SequenceFadeMode.DoNothing, Methods.SequenceProperties.GetCueSkipFadeMode);
        /// <summary>
        /// Desrcriptor of the CueFadeInTime property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyCueFadeInTime =
            new TimePropertyDescriptor(nameof(RuntimeSequence.CueFadeInTime), "Cue fade in time", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Constant, 1000000L, Methods.SequenceProperties.GetCueFadeInTime);
        /// <summary>
        /// Desrcriptor of the CueFadeOutTime property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyCueFadeOutTime =
             new TimePropertyDescriptor(nameof(RuntimeSequence.CueFadeOutTime), "Cue fade out time", ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.Constant, 1000000L, Methods.SequenceProperties.GetCueFadeOutTime);
        /// <summary>
        /// Desrcriptor of the PlayerStartOffset property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyPlayerStartOffset =
            new TimePropertyDescriptor(nameof(RuntimeSequence.PlayerStartOffset), nameof(RuntimeSequence.PlayerStartOffset), ContentObjectPropertyAccess.Runtime | ContentObjectPropertyAccess.Readonly, 0L, Methods.SequenceProperties.GetPlayerStartOffset);

        /// <summary>
        /// Desrcriptor of the PlayerPosition property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyPlayerPosition =
            new TimePropertyDescriptor(nameof(RuntimeSequence.PlayerPosition), nameof(RuntimeSequence.PlayerPosition), ContentObjectPropertyAccess.Runtime | ContentObjectPropertyAccess.ReadWrite, 0L, Methods.SequenceProperties.GetPlayerPosition);

        /// <summary>
        /// Descriptor of the SequenceFadeOutTime property.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertySequenceFadeOutTime =
            new TimePropertyDescriptor(nameof(RuntimeSequence.SequenceFadeOutTime), nameof(RuntimeSequence.SequenceFadeOutTime), ContentObjectPropertyAccess.Configurable | ContentObjectPropertyAccess.Constant, 2000000L, Methods.SequenceProperties.GetSequenceFadeOutTime);
        /// <summary>
        /// Descriptor of the SequenceFadeOutMode property.
        /// </summary>
        public static readonly EnumPropertyDescriptor<SequenceFadeMode> PropertySequenceFadeOutMode =
            new EnumPropertyDescriptor<SequenceFadeMode>(nameof(RuntimeSequence.SequenceFadeOutMode), nameof(RuntimeSequence.SequenceFadeOutMode), ContentObjectPropertyAccess.Configurable | ContentObjectPropertyAccess.Constant, Fademode, SequenceFadeMode.CrossFade, Methods.SequenceProperties.GetSequenceFadeOutMode);
        #endregion

        #region Class and type definition
        /// <summary>
        /// Class of the sequence.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(nameof(RuntimeSequence), nameof(RuntimeSequence),
                   RuntimeClassSource.Get<RuntimeSequence>(),
                   PropertyAnimator.Class,
                    new ContentObjectPropertyDescriptor[]
                   {
                       PropertyPriority.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyExcludeCollection.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyItems.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyCues.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyTriggerPoints.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyStart.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                       PropertyLoopSegmentBegin.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                       PropertyLoopSegmentEnd.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                       PropertyLoopSegmentEnable.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyLoop.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyPlaybackState.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                       PropertyFinishing.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                       PropertyOpacity.AddAttributes(
                           new ContentObjectPropertyInspectableAttribute(),
                           new ContentObjectPropertyPublishedAttribute(),
                           new ContentObjectPropertyValueRangeAttribute(0F, 100F)),
                       PropertyCueFadeMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyCueSkipFadeMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyCueFadeInTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                       PropertyCueFadeOutTime.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                       PropertyPlayerStartOffset.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                       PropertyPlayerPosition.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
                       PropertySequenceFadeOutTime.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertySequenceFadeOutMode.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                       PropertyStopping.AddAttributes(new ContentObjectPropertyPublishedAttribute())
                   },
                   new[]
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
        /// <summary>
        /// Type of the sequence.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType(nameof(RuntimeSequence), nameof(RuntimeSequence), Class);
        #endregion
    }
}
