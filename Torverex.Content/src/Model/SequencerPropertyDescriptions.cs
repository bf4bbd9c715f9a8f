/*
 * Holds the user-facing description texts for sequence, cue, item and fade configuration
 * properties, one static read-only string per property. The texts are plain literals with no link
 * to the values they describe, so renaming a mode or changing a default elsewhere leaves them
 * stale until edited here. Several use embedded "\n" breaks to put each mode on its own line.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Member have 'Property' perfix in order to be used as source for property descriptions.")]
	internal class SequencerPropertyDescriptions
	{
		public static readonly string SequencePriority = "Render Priority. Sequences with higher priority are overwrite values of sequences with lower priority.";
		/// <summary>
		/// The text promises that 0 turns exclusion off. Any code that treats 0 as a real
		/// collection ID would contradict what users read.
		/// </summary>
		public static readonly string SequenceExcludeCollection = "Mutual Exclude Collection ID. Only one sequence in such a collection will be played at the same time. Use 0 to deactivate.";
		public static readonly string SequenceMutexIndex = "The position of the sequence in its mutex group.";
		public static readonly string SequenceItems = "Effects";
		public static readonly string SequenceCues = "Cues";
		public static readonly string SequenceTriggerPoints = "Trigger Points";
		public static readonly string SequenceStart = "Start position of the Sequence when triggered from the Automation or the Output Window.";
		/// <summary>
		/// The loop begin and end texts name the green and red markers in the Timeline; keep those
		/// colors in step with the display.
		/// </summary>
		public static readonly string SequenceLoopSegmentBegin = "Define a loop segment begin position.\nMarked in the Cue track in the Timeline with a green marker.\nDefault for new Cues.";
		public static readonly string SequenceLoopSegmentEnd = "Define a loop segment end. Marked in the Cue track in the Timeline with a red marker.\nDefault for new Cues.";
		/// <summary>
		/// Both loop texts defer to finishing mode, described by SequenceFinishing, which overrides
		/// them.
		/// </summary>
		public static readonly string SequenceLoopSegmentEnable = "If enabled the player loops over the time between start and end unless the sequence is in finishing mode.";
		public static readonly string SequenceLoop = "If enabled the player loops the whole sequence unless it is in finishing mode.";
		public static readonly string SequencePlaybackState = "Current playback state of the sequence.";
		public static readonly string SequenceFinishing = "Finishing mode disables all loops and plays to the end of the sequence before stopping.";
		public static readonly string SequenceOpacity = "Fader value of the sequence";
		/// <summary>
		/// The same three fade mode names, CrossFade, FadeFromLastFrame and HoldLastFrame, recur in
		/// SequenceCueSkipFadeMode, SequenceCuesSkipFadeMode and SequenceCueRegularFadeMode. Any
		/// change to the modes needs all four texts updated.
		/// </summary>
		public static readonly string SequenceCueFadeMode = "Fade mode in standard play.\nCrossFade: perform cross fade when entering next Cue.\nFadeFromLastFrame: use the last frame for fade. \nHoldLastFrame: hold the last frame for the fade out time without fading.";
		public static readonly string SequenceCueSkipFadeMode = "Fade mode when using the skip functions.\nCrossFade: perform cross fade when entering next Cue.\nFadeFromLastFrame: use the last frame for fade. \nHoldLastFrame: hold the last frame for the fade out time without fading.";
		public static readonly string SequenceCueFadeInTime = "Default fade in time for cues.";
		public static readonly string SequenceCueFadeOutTime = "Default fade out time for cues";
		public static readonly string SequencePlayerStartOffset = "Offset to player time";
		public static readonly string SequencePlayerPosition = "Sequence play position";
		/// <summary>
		/// The fade in and fade out texts for the whole sequence both say the fade is linear.
		/// SequenceFadeOutMode expands on how the fade out time is used.
		/// </summary>
		public static readonly string SequenceFadeOutTime = "The sequence fade out time is applied when stopping the sequence. The sequence will continue playing for the specified amount of time while fading out linearly using the sequence fade mode.";
		public static readonly string SequenceFadeInTime = "The sequence fade in time is applied when starting the sequence. The sequence will fade in for the specified amount of time linearly.";
		public static readonly string SequenceFadeOutMode = "The sequence fade mode is applied when stopping the sequence. The sequence will continue playing for the lenght of time specified in the sequence fade out time property while fading out linearly either continuing playing or pausing the sequence. HoldLastFrame will hold the last frame without fadeout for the length of the fade out time.";
		/// <summary>
		/// The texts from here on cover single cues: their length, the play mode at the end of the
		/// cue and the per-cue fade settings.
		/// </summary>
		public static readonly string SequenceCueLength = "Length of the Cue.";
		/// <summary>
		/// Each mode is listed on its own line as name, colon and effect, the same layout the fade
		/// mode texts use.
		/// </summary>
		public static readonly string SequenceCuePlayMode = "Play mode. Sets player behavior at end of Cue.\nContinue: continue playing.\nWait: wait at this position.\nRepeat: repeat this Cue.";
		/// <summary>
		/// The per-cue fade time texts depend on SequenceCuesUseSequenceFadeTimes: while it is
		/// enabled, the cue's own fade times are ignored.
		/// </summary>
		public static readonly string SequenceCuesFadeInTime = "Fade in time. Disable use sequence fade times to specify this value for single cues.";
		public static readonly string SequenceCuesFadeOutTime = "Fade out time. Disable use sequence fade times to specify this value for single cues.";
		public static readonly string SequenceCuesUseSequenceFadeTimes = "Ignore fade times from Cue, use fade times from Sequence properties.";
		public static readonly string SequenceCuesSkipFadeMode = "Fade mode when using skip functions.\nCrossFade: perform cross fade when entering next Cue.\nFadeFromLastFrame: use the last frame for fade. \nHoldLastFrame: hold the last frame for the fade out time without fading.";
		public static readonly string SequenceCueRegularFadeMode = "Fade mode during regular play mode.\nCrossFade: perform cross fade when entering next Cue.\nFadeFromLastFrame: use the last frame for fade. \nHoldLastFrame: hold the last frame for the fade out time without fading.";
		/// <summary>
		/// Unlike the other texts, this one names the value, false, that turns the behavior off.
		/// </summary>
		public static readonly string SequenceCueIsSkipPosition = "Set this value to false to disable the end of this cue as a possible previous/next skip position.";
		public static readonly string SequenceItemStart = "Start time in the Layer.";
		public static readonly string SequenceItemLength = "Run length in the Layer.";
		public static readonly string SequenceItemOffset = "Begin the object in the Layer at a specific offset time.";
		/// <summary>
		/// A disabled item is described as hidden but still present, so disabling is not deletion.
		/// </summary>
		public static readonly string SequenceItemIsEnabled = "Show the object in Preview and Live view. If disabled, the object is hidden, but still present.";
		public static readonly string SequenceItemFadeIn = "Fade in configuration";
		public static readonly string SequenceItemFadeOut = "Fade out configuration";
		/// <summary>
		/// The last three texts describe a single fade configuration, as used by SequenceItemFadeIn
		/// and SequenceItemFadeOut.
		/// </summary>
		public static readonly string FadeConfigurationLength = "Fade time";
		public static readonly string FadeConfigurationInterpolation = "Interpolation Curve";
		public static readonly string FadeConfigurationIsEnabled = "Enabled the fade configuration.";
	}
}
