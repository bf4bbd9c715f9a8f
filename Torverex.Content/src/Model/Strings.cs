namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (Strings); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class Strings
    {
        public static readonly string ClassDescriptionSceneEffect = "Class Description Scene Effect";

        public static readonly string ClassDescriptionSequence = "Class Description Sequence";

        public static readonly string ClassIdentifierSceneEffect = "Class Identifier Scene Effect";

        public static readonly string ClassNameSceneEffect = "Class Name Scene Effect";

        public static readonly string FontDefaultValue = "Font Default Value";

        public static readonly string Height = "Height";

        public static readonly string IntensityGradient = "Intensity Gradient";

        public static readonly string MethodArgumentDescriptionSequenceCue = "Method Argument Description Sequence Cue";

        public static readonly string MethodArgumentDescriptionSequenceFinishing = "Method Argument Description Sequence Finishing";

        public static readonly string MethodDescriptionSequenceContinue = "Method Description Sequence Continue";

        public static readonly string MethodDescriptionSequenceGotoCue = "Method Description Sequence Goto Cue";

        public static readonly string MethodDescriptionSequenceGotoNextCue = "Method Description Sequence Goto Next Cue";

        public static readonly string MethodDescriptionSequenceGotoPrevCue = "Method Description Sequence Goto Prev Cue";

        public static readonly string MethodDescriptionSequencePause = "Method Description Sequence Pause";

        public static readonly string MethodDescriptionSequenceSetFinish = "Method Description Sequence Set Finish";

        public static readonly string MethodDescriptionSequenceStart = "Method Description Sequence Start";

        public static readonly string MethodDescriptionSequenceStartCue = "Method Description Sequence Start Cue";

        public static readonly string MethodDescriptionSequenceStop = "Method Description Sequence Stop";

        public static readonly string NameRunningTextEffect = "Name Running Text Effect";

        public static readonly string PropertyCyclesPerSecond = "Property Cycles Per Second";

        public static readonly string PropertyDescriptionSceneEffectScene = "Property Description Scene Effect Scene";

        public static readonly string PropertyDescriptionSequenceCue = "Property Description Sequence Cue";

        public static readonly string PropertyDescriptionSequenceCueFadeInTime = "Property Description Sequence Cue Fade In Time";

        public static readonly string PropertyDescriptionSequenceCueFadeMode = "Property Description Sequence Cue Fade Mode";

        public static readonly string PropertyDescriptionSequenceCueFadeOutTime = "Property Description Sequence Cue Fade Out Time";

        public static readonly string PropertyDescriptionSequenceCueIsSkipStopPosition = "Property Description Sequence Cue Is Skip Stop Position";

        public static readonly string PropertyDescriptionSequenceCueLength = "Property Description Sequence Cue Length";

        public static readonly string PropertyDescriptionSequenceCuePlaymode = "Property Description Sequence Cue Playmode";

        public static readonly string PropertyDescriptionSequenceCueRegularFadeOutMode = "Property Description Sequence Cue Regular Fade Out Mode";

        public static readonly string PropertyDescriptionSequenceCueSkipFadeMode = "Property Description Sequence Cue Skip Fade Mode";

        public static readonly string PropertyDescriptionSequenceCueSkipFadeOutMode = "Property Description Sequence Cue Skip Fade Out Mode";

        public static readonly string PropertyDescriptionSequenceCueUseSequenceFadeTimes = "Property Description Sequence Cue Use Sequence Fade Times";

        public static readonly string PropertyDescriptionSequenceCues = "Property Description Sequence Cues";

        public static readonly string PropertyDescriptionSequenceExcludeCollection = "Property Description Sequence Exclude Collection";

        public static readonly string PropertyDescriptionSequenceIsFinishing = "Property Description Sequence Is Finishing";

        public static readonly string PropertyDescriptionSequenceItems = "Property Description Sequence Items";

        public static readonly string PropertyDescriptionSequenceLoop = "Property Description Sequence Loop";

        public static readonly string PropertyDescriptionSequenceLoopSegmentBegin = "Property Description Sequence Loop Segment Begin";

        public static readonly string PropertyDescriptionSequenceLoopSegmentEnable = "Property Description Sequence Loop Segment Enable";

        public static readonly string PropertyDescriptionSequenceLoopSegmentEnd = "Property Description Sequence Loop Segment End";

        public static readonly string PropertyDescriptionSequenceMutexPosition = "Property Description Sequence Mutex Position";

        public static readonly string PropertyDescriptionSequenceOpacity = "Property Description Sequence Opacity";

        public static readonly string PropertyDescriptionSequencePlaybackState = "Property Description Sequence Playback State";

        public static readonly string PropertyDescriptionSequencePlayerPosition = "Property Description Sequence Player Position";

        public static readonly string PropertyDescriptionSequencePlayerStartOffset = "Property Description Sequence Player Start Offset";

        public static readonly string PropertyDescriptionSequencePosition = "Property Description Sequence Position";

        public static readonly string PropertyDescriptionSequencePriority = "Property Description Sequence Priority";

        public static readonly string PropertyDescriptionSequenceSequenceFadeInTime = "Property Description Sequence Sequence Fade In Time";

        public static readonly string PropertyDescriptionSequenceSequenceFadeOutMode = "Property Description Sequence Sequence Fade Out Mode";

        public static readonly string PropertyDescriptionSequenceSequenceFadeOutTime = "Property Description Sequence Sequence Fade Out Time";

        public static readonly string PropertyDescriptionSequenceStart = "Property Description Sequence Start";

        public static readonly string PropertyDescriptionSequenceTriggerPoints = "Property Description Sequence Trigger Points";

        public static readonly string PropertyGradientWidth = "Property Gradient Width";

        public static readonly string PropertyGradientWidthDescr = "Property Gradient Width Descr";

        public static readonly string PropertyInvertDirection = "Property Invert Direction";

        public static readonly string PropertyInvertDirectionDescr = "Property Invert Direction Descr";

        public static readonly string PropertyNameStartintensity = "Property Name Startintensity";

        public static readonly string PropertyNameStopintensity = "Property Name Stopintensity";

        public static readonly string PropertyVelocity = "Property Velocity";

        public static readonly string Repetition = "Repetition";

        public static readonly string Size = "Size";

        public static readonly string TextDefaultValue = "Text Default Value";
    }
}
