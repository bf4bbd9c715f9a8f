/*
 * Holds the user-facing description texts for the sequencer's script methods and their arguments.
 * Each method text is a field prefixed Method, and each argument text appends Arg plus the
 * argument name. For example, MethodSetFinishArgFinish describes the finish argument of SetFinish.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Member have 'Method' perfix in order to be used as source for method descriptions.")]
	internal class SequencerMethodDescriptions
	{
		public static readonly string MethodStart = "Starts the sequence.";
		public static readonly string MethodPause = "Pauses the sequence.";
		public static readonly string MethodContinue = "Continues the paused sequence.";
		public static readonly string MethodStop = "Stops the sequence.";
		/// <summary>
		/// This description of finish mode should stay consistent with MethodSetFinishArgFinish and
		/// with the finishing text in SequencerPropertyDescriptions.
		/// </summary>
		public static readonly string MethodSetFinish = "Set the finish mode of the sequence. When in finish mode, a sequence does not loop and just plays to the end.";
		public static readonly string MethodSetFinishArgFinish = "If true, finish the running sequence. If false, the sequence behaves normally.";
		public static readonly string MethodGotoPrevCue = "Set the playback position to the beginning of the previous cue.";
		public static readonly string MethodGotoNextCue = "Set the playback position to the beginning of the next cue.";
		public static readonly string MethodGotoCue = "Set the playback position to the beginning of the given cue.";
		public static readonly string MethodGotoCueArgCue = "The cue to move to.";
		/// <summary>
		/// This text differs from MethodGotoCue only in that it also starts a sequence that is not
		/// running. Its argument text is a separate copy.
		/// </summary>
		public static readonly string MethodStartCue = "Set the playback position to the beginning of the given cue and start if not started, yet.";
		public static readonly string MethodStartCueArgCue = "The cue to move to.";
	}
}
