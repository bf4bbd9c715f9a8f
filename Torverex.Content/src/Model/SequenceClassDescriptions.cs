/*
 * Holds fixed, user-facing description texts for the sequence-related content classes, one static
 * read-only string per class. Changing a string alters the text shown wherever that field is
 * referenced.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Members prefix even for description.")]
	internal class SequenceClassDescriptions
	{
		public static readonly string FadeConfiguration = "Fade Configuration Object.";
		public static readonly string MutexGroup = "The Mutex Group Object.";
		public static readonly string Sequence = "The Sequence Object.";
		public static readonly string SequenceCue = "The Sequence Cue Object.";
		public static readonly string SequenceItem = "The Sequence Item Object.";
		public static readonly string SequenceTriggerPoint = "The Sequence Trigger Point Object.";
	}
}
