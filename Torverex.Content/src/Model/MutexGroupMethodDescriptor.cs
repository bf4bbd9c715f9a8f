/*
 * Holds the human-readable descriptions for the mutex group's playback methods as static read-only
 * strings.
 */
namespace Torverex.Content.Model
{
	internal class MutexGroupMethodDescriptor
	{
		public static readonly string MethodStart = "Starts the mutex group.";
		public static readonly string MethodPause = "Pauses the mutex group.";
		public static readonly string MethodContinue = "Continues the paused mutex group.";
		public static readonly string MethodStop = "Stops the mutex group.";
		/// <summary>
		/// The three Goto descriptions all move the playback position to the start of a sequence:
		/// the previous one, the next one, or a selected one.
		/// </summary>
		public static readonly string MethodGotoPrevSequence = "Set the playback position to the beginning of the previous sequence.";
		public static readonly string MethodGotoNextSequence = "Set the playback position to the beginning of the next sequence.";
		public static readonly string MethodGotoSequence = "Set the playback position to the beginning of the selected sequence.";
	}
}
